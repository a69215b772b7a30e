/*
 * JSON request body for Plivo, built from a PlivoMessage. The JsonProperty names set the wire
 * keys: src, dst, text, url and type.
 */
using Newtonsoft.Json;
using GalbeVel.SMS.Plivo.Models;

namespace GalbeVel.SMS.Plivo
{
    public class PlivoSmsPayload
    {
        #region Properties

        [JsonProperty(PropertyName = "src")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "dst")]
        public string Destination { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        #endregion
        #region Constructor

        public PlivoSmsPayload(PlivoMessage data)
        {
            Source = data.Source;
            // Recipients are joined with "<"; for example, ["111","222"] becomes "111<222". A null
            // list makes string.Join throw ArgumentNullException.
            Destination = string.Join("<", data.RecipientPhoneNumbers);
            Text = data.Text;
            Url = data.Url;
            Type = data.Type;
        }
        #endregion
    }
}
