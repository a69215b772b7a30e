/*
 * Sends one SMS through the KapSystem HTTP API as a GET request whose query string carries the
 * credentials, sender, type, text and recipients. SendSms turns the KapMessage into a
 * KapSmsPayload, BuildUri turns that into the request URL, and the XML reply is read into
 * KapSmsResponse. Each asynchronous step is waited on synchronously. Every path either returns
 * true or throws, with the raw response body as the inner exception's message.
 */
using GalbeVel.SMS.Interfaces;
using GalbeVel.SMS.KAP.Models;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace GalbeVel.SMS.KAP
{
    public class KapSmsSender : ISmsSender
    {
        /// <summary>
        /// Default endpoint, which the constructor replaces whenever a non-empty url is passed.
        /// </summary>
        private string _kapSmsApiUrl = "http://193.105.74.159/api/v3/sendsms/plain";
        private string _username { get; set; }
        private string _password { get; set; }

        #region Constructor
        public KapSmsSender(string username, string password, string url = "")
        {
            if (!string.IsNullOrEmpty(url))
            {
                this._kapSmsApiUrl = url;
            }
            this._username = username;
            this._password = password;
        }
        #endregion

        public bool SendSms(IMessage smsData)
        {
            // The cast throws InvalidCastException unless smsData is a KapMessage.
            KapSmsPayload payload = new KapSmsPayload((KapMessage)smsData, _username, _password);
            var uri = BuildUri(payload);
            HttpResponseMessage response = null;
            Stream responseBodyAsStream = null;
            string responseBodyAsText = string.Empty;
            using (var client = new HttpClient())
            {
                response = client.GetAsync(uri).Result;
                responseBodyAsStream = response.Content.ReadAsStreamAsync().Result;
                responseBodyAsText = response.Content.ReadAsStringAsync().Result;
            }
            // Only HTTP 200 counts as success; any other code throws, including other 2xx codes.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(KapSmsResponse));
                // DTDs are refused and no resolver is set, so the reply is parsed as plain XML
                // without loading external entities.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                KapSmsResponse kapSmsResponse;
                using (XmlReader reader = XmlReader.Create(responseBodyAsStream, readerSettings))
                {
                    kapSmsResponse = (KapSmsResponse)serializer.Deserialize(reader);
                }
                var firstResult = kapSmsResponse.Results.FirstOrDefault();
                // A reply with no result elements is treated as a failure, because the All check
                // below would return true for an empty list.
                if (firstResult != null)
                {
                    // Every result's status must be the string "0"; a single differing status
                    // fails the whole send.
                    if (kapSmsResponse.Results.All(result => result.Status == "0"))
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception("The KapSystem API returned a non-success status", new Exception(responseBodyAsText));
                    }
                }
                else
                {
                    throw new Exception("The KapSystem API returned no data", new Exception(responseBodyAsText));
                }
            }
            else
            {
                throw new Exception("The KapSystem API returned non-succes HTTP status code", new Exception(responseBodyAsText));
            }
        }

        private string BuildUri(KapSmsPayload smsPayload)
        {
            UriBuilder builder = new UriBuilder(_kapSmsApiUrl);
            // A default port becomes -1 so that ToString leaves it out; for example, port 80 on an
            // http URL yields no ":80" in the result.
            builder.Port = builder.Uri.IsDefaultPort ? -1 : builder.Port;
            // Query parameters already in the endpoint are kept, the six keys below overwrite any
            // of the same name, and the collection's ToString URL-encodes the values.
            NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);
            query["username"] = smsPayload.Username;
            query["password"] = smsPayload.Password;
            query["sender"] = smsPayload.Sender;
            query["type"] = smsPayload.Type;
            query["SMSText"] = smsPayload.SmsText;
            query["GSM"] = smsPayload.Gsm;
            builder.Query = query.ToString();
            return builder.ToString();
        }

    }
}
