/*
 * Each test checks one AWSConnector operation against the SNS server that the SDK reaches on the
 * local machine. xUnit builds a new class instance for every test, so each test gets its own
 * connector and disposes it through IDisposable. Tests create fresh endpoints and then verify the
 * outcome in one of two ways. Some read it back through the connector itself. The push tests
 * instead read the server's own state dump over HTTP to see exactly what payload was stored for
 * the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Amazon;
using Amazon.SimpleNotificationService.Model;
using Newtonsoft.Json.Linq;
using SOLTAZO.AWSConnector;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs against moto's server (stubs/start.sh), which the SDK reaches through AWS_ENDPOINT_URL_SNS.
    /// </summary>
    public class AWSConnectorTests : IDisposable
    {
        private const string GCM_APP_ARN = "arn:aws:sns:us-east-1:123456789012:app/GCM/backend-gcm";
        private const string APNS_APP_ARN = "arn:aws:sns:us-east-1:123456789012:app/APNS/backend-apns";
        private const string TOPIC_ARN = "arn:aws:sns:us-east-1:123456789012:backend-topic";
        /// <summary>
        /// Created once per test instance and released in Dispose.
        /// </summary>
        private readonly AWSConnector _connector = new AWSConnector("test", "test", RegionEndpoint.USEast1);

        public void Dispose()
        {
            _connector.Dispose();
        }

        /// <summary>
        /// With no token given, the Guid's "N" format yields 32 hex digits without hyphens, so
        /// every endpoint gets a distinct token; passing one lets a test check it afterwards.
        /// </summary>
        private string CreateEndpoint(string strAppPlatformArn, string strToken = null)
        {
            return _connector.CreateDeviceEndpoint(strToken ?? Guid.NewGuid().ToString("N"), strAppPlatformArn, "user-1");
        }

        /// <summary>
        /// The messages that the stand-in received for the endpoint, oldest first.
        /// </summary>
        private static List<JObject> ReceivedMessages(string strEndPointArn)
        {
            // Downloads the whole state dump from port 5000 on every call, so it reflects all
            // messages published so far.
            var data = JObject.Parse(new WebClient().DownloadString("http://127.0.0.1:5000/moto-api/data.json"));
            // Single throws if no endpoint, or more than one, has this ARN.
            var endpoint = data["sns"]["PlatformEndpoint"].Single(e => (string)e["arn"] == strEndPointArn);
            // "messages" is an object whose property values are JSON strings, each parsed into its
            // own JObject.
            return ((JObject)endpoint["messages"]).Properties().Select(p => JObject.Parse((string)p.Value)).ToList();
        }

        [Fact]
        public void CreateDeviceEndpoint_ReturnsArnHoldingToken()
        {
            string strToken = Guid.NewGuid().ToString("N");

            string strEndPointArn = CreateEndpoint(GCM_APP_ARN, strToken);

            // The endpoint ARN is expected to reuse the application ARN with "app" replaced by
            // "endpoint": "...:app/GCM/backend-gcm" becomes "...:endpoint/GCM/backend-gcm/"
            // followed by an id.
            Assert.StartsWith("arn:aws:sns:us-east-1:123456789012:endpoint/GCM/backend-gcm/", strEndPointArn);
            Assert.Equal(strToken, _connector.GetDeviceEndpointAttributes(strEndPointArn)["Token"]);
        }

        [Fact]
        public void SetDeviceEndpointAttributes_AreReadBack()
        {
            string strEndPointArn = CreateEndpoint(GCM_APP_ARN);

            // Attribute values are strings, so "false" is stored and read back as the string
            // "false".
            Assert.True(_connector.SetDeviceEndpointAttributes(strEndPointArn, new Dictionary<string, string> { { "CustomUserData", "user-2" }, { "Enabled", "false" } }));

            var attributes = _connector.GetDeviceEndpointAttributes(strEndPointArn);
            Assert.Equal("user-2", attributes["CustomUserData"]);
            Assert.Equal("false", attributes["Enabled"]);
        }

        [Fact]
        public void DeleteDeviceEndpoint_RemovesEndpoint()
        {
            string strEndPointArn = CreateEndpoint(GCM_APP_ARN);

            Assert.True(_connector.DeleteDeviceEndpoint(strEndPointArn));

            // Once the endpoint is deleted, reading its attributes raises the SDK's
            // NotFoundException.
            Assert.Throws<NotFoundException>(() => _connector.GetDeviceEndpointAttributes(strEndPointArn));
        }

        [Fact]
        public void PushNotification_SendsPlatformPayloadWithDefault()
        {
            var objMessage = new { Message = "Hello", Badge = 3, Sound = "ping" };
            // The keys are lower case (Message becomes message, Badge becomes badge), so the test
            // expects the connector to rename the anonymous object's properties.
            var expectedPayload = JObject.Parse("{'message':'Hello','badge':3,'sound':'ping'}");
            string strGcmArn = CreateEndpoint(GCM_APP_ARN);
            string strApnsArn = CreateEndpoint(APNS_APP_ARN);

            Assert.True(_connector.PushNotification(strGcmArn, "Subject", SNSDevicePlatfrom.GCM, objMessage));
            Assert.True(_connector.PushNotification(strApnsArn, "Subject", SNSDevicePlatfrom.APNS, objMessage));

            var gcm = ReceivedMessages(strGcmArn).Single();
            // Comparing sequences checks both the key set and the order: the platform key comes
            // first, then "default".
            Assert.Equal(new[] { "GCM", "default" }, gcm.Properties().Select(p => p.Name));
            // The platform value is itself a JSON string; for GCM the payload sits under "data",
            // and for APNS (below) under "aps".
            Assert.True(JToken.DeepEquals(new JObject { { "data", expectedPayload } }, JObject.Parse((string)gcm["GCM"])));
            // "default" carries only the Message property's value.
            Assert.Equal("Hello", (string)gcm["default"]);
            var apns = ReceivedMessages(strApnsArn).Single();
            Assert.Equal(new[] { "APNS", "default" }, apns.Properties().Select(p => p.Name));
            Assert.True(JToken.DeepEquals(new JObject { { "aps", expectedPayload } }, JObject.Parse((string)apns["APNS"])));
            Assert.Equal("Hello", (string)apns["default"]);
        }

        [Fact]
        public async Task PushNotificationAsync_SendsMessage()
        {
            string strEndPointArn = CreateEndpoint(GCM_APP_ARN);

            // A null subject is expected to still publish successfully.
            Assert.True(await _connector.PushNotificationAsync(strEndPointArn, null, SNSDevicePlatfrom.GCM, new { Message = "Async" }));

            Assert.Equal("Async", (string)ReceivedMessages(strEndPointArn).Single()["default"]);
        }

        [Fact]
        public void SubscribeTopic_ThenUnSubscribeTopic()
        {
            string strEndPointArn = CreateEndpoint(GCM_APP_ARN);

            // The "application" protocol subscribes the endpoint; the subscription ARN is expected
            // to be the topic ARN plus ":" and an id.
            string strSubscriptionArn = _connector.SubscribeTopic(TOPIC_ARN, "application", strEndPointArn);

            Assert.StartsWith(TOPIC_ARN + ":", strSubscriptionArn);
            Assert.True(_connector.UnSubscribeTopic(strSubscriptionArn));
        }
    }
}
