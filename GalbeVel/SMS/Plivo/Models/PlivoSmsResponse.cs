/*
 * JSON reply from Plivo. PlivoSmsSender checks only Message, which must equal "message(s) queued"
 * for success.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalbeVel.SMS.Plivo.Models
{
    public class PlivoSmsResponse
    {
        #region Properties

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "message_uuid")]
        public List<string> MessageUuid { get; set; }

        #endregion




    }
}
