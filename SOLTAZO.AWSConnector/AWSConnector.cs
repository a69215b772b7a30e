using System;
using System.Collections.Generic;
using Amazon;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Serialization;
using System.Linq;

namespace SOLTAZO.AWSConnector
{
    /// <summary>
    /// Wraps one service client for its whole lifetime; calls made after Dispose use a disposed
    /// client.
    /// </summary>
    public class AWSConnector : IDisposable
    {
        private const string MESSAGE_STRUCTURE = "json";
        private AmazonSimpleNotificationServiceClient _asnServiceClient = null;
        private bool blnDisposed = false;

        /// <summary>
        /// Initialize AWSConnector connector
        /// </summary>
        /// <param name="strAccessKeyId">AccessKeyId</param>
        /// <param name="strSecretKey">SecretKey</param>
        /// <param name="region">Region of the Topic and Endpoints</param>
        public AWSConnector(string strAccessKeyId, string strSecretKey, RegionEndpoint region)
        {
            _asnServiceClient = new AmazonSimpleNotificationServiceClient(strAccessKeyId, strSecretKey, region);
        }

        /// <summary>
        /// To create Device EndPoint of the user with given device Registration Token and Platfrom ARN and assign the UserID to the Endpoint.
        /// </summary>
        /// <param name="strToken">Registration Token from GCM/APNS/ADM</param>
        /// <param name="strAppPlatformArn">Application Platform ARN from SNS Console</param>
        /// <param name="strUserID">UserID for the device</param>
        /// <returns>EndPoint ARN</returns>
        public string CreateDeviceEndpoint(string strToken, string strAppPlatformArn, string strUserID)
        {
            try
            {
                var request = new CreatePlatformEndpointRequest();
                request.Token = strToken;
                request.PlatformApplicationArn = strAppPlatformArn;
                request.CustomUserData = strUserID;

                var response = _asnServiceClient.CreatePlatformEndpoint(request);

                // Any non-empty EndpointArn is returned even if the status is not OK; an empty
                // string comes back only when both checks fail.
                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK || !string.IsNullOrEmpty(response.EndpointArn))
                {
                    return response.EndpointArn;
                }
            }
            catch
            {
                throw;
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes the Device EndPoint
        /// </summary>
        /// <param name="strEndPointArn">EndPoint ARN</param>
        /// <returns>true if success</returns>
        public bool DeleteDeviceEndpoint(string strEndPointArn)
        {
            bool blnFlag = false;
            try
            {
                var request = new DeleteEndpointRequest();
                request.EndpointArn = strEndPointArn;

                var response = _asnServiceClient.DeleteEndpoint(request);
                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    blnFlag = true;
                }
            }
            catch
            {
                throw;
            }
            return blnFlag;
        }

        /// <summary>
        /// Returns Device EndPoint attributes
        /// </summary>
        /// <param name="strEndPointArn">EndPoint ARN</param>
        /// <returns>Attributes of the user/device</returns>
        public IDictionary<string, string> GetDeviceEndpointAttributes(string strEndPointArn)
        {
            // If the status is not OK, an empty dictionary is returned rather than null.
            IDictionary<string, string> attributes = new Dictionary<string, string>();
            try
            {
                var request = new GetEndpointAttributesRequest();
                request.EndpointArn = strEndPointArn;

                var response = _asnServiceClient.GetEndpointAttributes(request);

                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The returned dictionary is the response's own Attributes instance.
                    attributes = response.Attributes;
                }
            }
            catch
            {
                throw;
            }
            return attributes;
        }

        /// <summary>
        /// Sets the Attributes for device endpoint
        /// </summary>
        /// <param name="strEndPointArn">EndPoint ARN</param>
        /// <param name="dictAttributes">Key/Value attributes</param>
        /// <returns>true if success</returns>
        public bool SetDeviceEndpointAttributes(string strEndPointArn, Dictionary<string, string> dictAttributes)
        {
            bool blnFlag = false;
            try
            {
                var request = new SetEndpointAttributesRequest();
                request.EndpointArn = strEndPointArn;
                request.Attributes = dictAttributes;

                var response = _asnServiceClient.SetEndpointAttributes(request);

                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    blnFlag = true;
                }
            }
            catch
            {
                throw;
            }
            return blnFlag;
        }

        /// <summary>
        /// Send push notification to specified device
        /// </summary>
        /// <param name="strEndPointArn">EndPoint ARN</param>
        /// <param name="strSubject">Optional message subject</param>
        /// <param name="devicePlatform">Platform Type</param>
        /// <param name="objMessage">Major message object</param>
        /// <returns>true if success</returns>
        public bool PushNotification(string strEndPointArn, string strSubject, SNSDevicePlatfrom devicePlatform, object objMessage)
        {
            bool isSent = false;
            try
            {
                var request = new PublishRequest();
                request.Subject = strSubject;
                request.TargetArn = strEndPointArn;
                request.Message = GetFormattedMessage(devicePlatform, objMessage);
                // With the "json" structure, the message body must be a JSON object keyed by
                // platform, as GetFormattedMessage builds.
                request.MessageStructure = MESSAGE_STRUCTURE; //Required to specify platform type

                var response = _asnServiceClient.Publish(request);

                // A send counts as successful only with an OK status and a non-empty message id.
                if (response.HttpStatusCode.Equals(System.Net.HttpStatusCode.OK) && !string.IsNullOrEmpty(response.MessageId))
                {
                    isSent = true;
                }
            }
            catch
            {
                throw;
            }
            return isSent;
        }

        /// <summary>
        /// Format the Message for Platform type
        /// </summary>
        /// <param name="devicePlatform">Platform type</param>
        private string GetFormattedMessage(SNSDevicePlatfrom devicePlatform, object objMessage)
        {
            string strMessageString = string.Empty;
            var serializerSettings = new JsonSerializerSettings();
            // Every property name in the message object is lowercased before serialization, so a
            // property named Alert or Badge is sent as alert or badge.
            serializerSettings.ContractResolver = new LowercaseContractResolver();

            try
            {
                var jsonMessageObj = new Dictionary<string, string>();
                // The platform key is the enum member name, so each name must match the key the
                // notification service expects for that platform; the inner payload is itself
                // serialized to a JSON string because the service takes each platform value as a
                // string.
                jsonMessageObj.Add(devicePlatform.ToString(), JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { GetMessagePropertyName(devicePlatform), objMessage }
                }, serializerSettings));
                // The "default" entry is required when the message structure is JSON; it is read
                // from a property named "Message" (any case) on the message object and is null if
                // no such property exists.
                jsonMessageObj.Add("default", GetPropertyValue<string>(objMessage, "Message"));
                strMessageString = JsonConvert.SerializeObject(jsonMessageObj);
            }
            catch
            {
                throw;
            }
            return strMessageString;
        }

        /// <summary>
        /// Return Main property name
        /// </summary>
        private string GetMessagePropertyName(SNSDevicePlatfrom devicePlatform)
        {
            string strPropertyName = string.Empty;
            switch (devicePlatform)
            {
                case SNSDevicePlatfrom.GCM:
                    strPropertyName = "data";
                    break;
                case SNSDevicePlatfrom.APNS:
                case SNSDevicePlatfrom.APNS_SANDBOX:
                    strPropertyName = "aps";
                    break;
                case SNSDevicePlatfrom.ADM:
                    strPropertyName = "data";
                    break;
            }
            return strPropertyName;
        }

        /// <summary>
        /// Gets property value from Object using reflection 
        /// </summary>
        /// <typeparam name="T">Type of property to return</typeparam>
        /// <param name="reqObj">Current Object which contain property</param>
        /// <param name="propertyName">property name</param>
        private T GetPropertyValue<T>(object reqObj, string propertyName)
        {
            // Throws NullReferenceException when the message object is null.
            var reqObjType = reqObj.GetType();
            var propInfoList = new List<PropertyInfo>(reqObjType.GetProperties());
            for (int index = 0; index < propInfoList.Count; index++)
            {
                // Property names match regardless of case; if two properties differ only by case,
                // the first one reflection returns wins.
                if (propInfoList[index].Name.ToLower().Equals(propertyName.ToLower()))
                {
                    // The cast throws InvalidCastException when the property's value is not of
                    // type T; a null value comes back as null for reference types.
                    return (T)propInfoList[index].GetValue(reqObj);
                }
            }
            return default(T);
        }

        /// <summary>
        /// Send push notification to specified device
        /// </summary>
        /// <param name="strEndPointArn">EndPoint ARN</param>
        /// <param name="strSubject">Optional message subject</param>
        /// <param name="devicePlatform">Platform Type</param>
        /// <param name="objMessage">Major message object</param>
        /// <returns>true if success</returns>
        public async Task<bool> PushNotificationAsync(string strEndPointArn, string strSubject, SNSDevicePlatfrom devicePlatform, object objMessage)
        {
            bool isSent = false;
            try
            {
                var request = new PublishRequest();
                request.Subject = strSubject;
                request.TargetArn = strEndPointArn;
                request.Message = GetFormattedMessage(devicePlatform, objMessage);
                request.MessageStructure = MESSAGE_STRUCTURE; //Required to specify platform type

                // Same request as PushNotification, but the publish call is awaited; formatting
                // errors are still thrown before any network call.
                var response = await _asnServiceClient.PublishAsync(request);

                if (response.HttpStatusCode.Equals(System.Net.HttpStatusCode.OK) && !string.IsNullOrEmpty(response.MessageId))
                {
                    isSent = true;
                }
            }
            catch
            {
                throw;
            }
            return isSent;
        }

        /// <summary>
        /// This method Subscribes the specified device endpoint to Amazon topic
        /// </summary>
        /// <param name="strTopicArn">Topic ARN provided by AWS Console</param>
        /// <param name="strProtocal">Message Protocol Type (application, mobile etc.)</param>
        /// <param name="strDeviceEndPointArn">The Device EndPoint ARN</param>
        /// <returns>Subscription ARN For given endpoint, if Subscription fails then Empty string is returned</returns>
        public string SubscribeTopic(string strTopicArn, string strProtocal, string strDeviceEndPointArn)
        {
            string strSubscriptionArn = string.Empty;
            try
            {
                var request = new SubscribeRequest();
                request.TopicArn = strTopicArn;
                request.Endpoint = strDeviceEndPointArn;
                // The protocol string goes to the service unchecked, so it must be a protocol name
                // the service accepts.
                request.Protocol = strProtocal;

                var response = _asnServiceClient.Subscribe(request);
                if (response.HttpStatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    // Stays empty when the status is not OK; service errors surface as exceptions
                    // instead.
                    strSubscriptionArn = response.SubscriptionArn;
                }
            }
            catch
            {
                throw;
            }
            return strSubscriptionArn;
        }

        /// <summary>
        /// To Unsubscribe the endpoint with AWS topic
        /// </summary>
        /// <param name="strSubscriptionArn">Subscription ARN for the endpoint</param>
        /// <returns>true if success</returns>
        public bool UnSubscribeTopic(string strSubscriptionArn)
        {
            bool blnFlag = false;
            try
            {
                var request = new UnsubscribeRequest();
                request.SubscriptionArn = strSubscriptionArn;

                var response = _asnServiceClient.Unsubscribe(request);

                if (response.HttpStatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    blnFlag = true;
                }
            }
            catch
            {
                throw;
            }
            return blnFlag;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are ignored after the first.
            if (blnDisposed)
                return;

            // The managed client is released only on an explicit Dispose, not from a finalizer
            // path.
            if (disposing)
            {
                _asnServiceClient.Dispose();
            }
            blnDisposed = true;
        }
    }

    public class LowercaseContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Lowercases the whole name, so CamelCase becomes camelcase, not camelCase.
        /// </summary>
        protected override string ResolvePropertyName(string propertyName)
        {
            return propertyName.ToLower();
        }
    }
}
