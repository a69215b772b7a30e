/*
 * Tests send one SMS through each of the KAP and Plivo senders to the local SMS API. That API
 * appends a JSON record for each accepted message, and the tests find their record by its unique
 * text. The record's API name, numbers and sender fields are then compared with what was sent. A
 * final test uses wrong credentials and checks that each sender surfaces the server's rejection as
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalbeVel.SMS.KAP;
using GalbeVel.SMS.KAP.Models;
using GalbeVel.SMS.Plivo;
using GalbeVel.SMS.Plivo.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs against stubs/sms_api.py (stubs/start.sh), which records each accepted message in a JSON line.
    /// </summary>
    public class SmsTests
    {
        private const string KAP_URL = "http://127.0.0.1/api/v3/sendsms/plain";
        private const string PLIVO_URL = "http://127.0.0.1";
        /// <summary>
        /// One number has a leading "+" and one does not, and the records must list both exactly as
        /// given.
        /// </summary>
        private readonly List<string> _numbers = new List<string> { "+38761000001", "38761000002" };

        /// <summary>
        /// The stand-in's record of the message with the given text.
        /// </summary>
        private static JObject Received(string text)
        {
            // Rereads the whole file on each call; Single throws if the text is missing or was
            // recorded twice.
            return File.ReadAllLines("/tmp/backend-stubs/sms.jsonl").Select(JObject.Parse).Single(r => (string)r["text"] == text);
        }

        [Fact]
        public void Kap_SendSms_DeliversToEveryNumber()
        {
            // The "&" must arrive intact for the text lookup at the end to find the record.
            string text = "Hello & welcome " + Guid.NewGuid();

            Assert.True(new KapSmsSender("kap-user", "kap-password", KAP_URL).SendSms(new KapMessage(text, _numbers, "GalbeVel", "text")));

            var record = Received(text);
            Assert.Equal("kap", (string)record["api"]);
            Assert.Equal(_numbers, record["numbers"].ToObject<List<string>>());
            Assert.Equal("GalbeVel", (string)record["sender"]);
            Assert.Equal("text", (string)record["type"]);
        }

        [Fact]
        public void Plivo_SendSms_DeliversToEveryNumber()
        {
            string text = "Hello " + Guid.NewGuid();

            Assert.True(new PlivoSmsSender("PLIVOAUTHID", "plivo-token", PLIVO_URL).SendSms(new PlivoMessage(text, _numbers, "sms", "GalbeVel")));

            var record = Received(text);
            Assert.Equal("plivo", (string)record["api"]);
            Assert.Equal(_numbers, record["numbers"].ToObject<List<string>>());
        }

        [Fact]
        public void SendSms_WithWrongCredentials_Throws()
        {
            // Assert.Throws demands the exact type Exception, not a subclass.
            var kapError = Assert.Throws<Exception>(() => new KapSmsSender("kap-user", "wrong", KAP_URL).SendSms(new KapMessage("Hi", _numbers, "GalbeVel", "text")));
            var plivoError = Assert.Throws<Exception>(() => new PlivoSmsSender("PLIVOAUTHID", "wrong", PLIVO_URL).SendSms(new PlivoMessage("Hi", _numbers, "sms", "GalbeVel")));

            // KAP's error carries the server's XML reply, with status -5, in its inner exception,
            // while Plivo's reason is in the outer message.
            Assert.Contains("<status>-5</status>", kapError.InnerException.Message);
            Assert.Contains("non-succes HTTP status code", plivoError.Message);
        }
    }
}
