/*
 * Sends one SMS through the Plivo REST API as a JSON POST with HTTP Basic credentials. SendSms
 * builds a PlivoSmsPayload, posts it to the account's message endpoint, waits for the reply and
 * reads the body as PlivoSmsResponse. It returns true or throws, with the raw body as the inner
 * exception's message.
 */
using Newtonsoft.Json;
using GalbeVel.SMS.Interfaces;
using GalbeVel.SMS.Plivo.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace GalbeVel.SMS.Plivo
{
    public class PlivoSmsSender : ISmsSender
    {
        private string _plivoApiUrl = "https://api.plivo.com";
        private string _authId { get; set; }
        private string _authToken { get; set; }
        /// <summary>
        /// Recomputed on each read: the account id is placed in the path after whichever base URL
        /// the constructor kept.
        /// </summary>
        private string _url { get { return this._plivoApiUrl + "/v1/Account/" + this._authId + "/Message/"; } }

        public PlivoSmsSender(string authId, string authToken, string url = "")
        {
            if (!string.IsNullOrEmpty(url))
            {
                this._plivoApiUrl = url;
            }
            _authId = authId;
            _authToken = authToken;
        }

        public bool SendSms(IMessage smsData)
        {
            // The cast throws InvalidCastException unless smsData is a PlivoMessage.
            PlivoSmsPayload smsPayload = new PlivoSmsPayload((PlivoMessage)smsData);
            HttpResponseMessage response = null;
            string responseBodyAsText = string.Empty;
            using (var client = new HttpClient())
            {
                // The Basic credentials are the base64 encoding of the ASCII text
                // "authId:authToken".
                string authCredentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(_authId + ":" + _authToken));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authCredentials);
                var data = new StringContent(JsonConvert.SerializeObject(smsPayload), Encoding.UTF8, "application/json");
                response = client.PostAsync(_url, data).Result;
                responseBodyAsText = response.Content.ReadAsStringAsync().Result;
            }

            // Only 202 Accepted counts as success; any other code throws, including 200.
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                PlivoSmsResponse plivoSmsResponse = JsonConvert.DeserializeObject<PlivoSmsResponse>(responseBodyAsText);
                // DeserializeObject returns null for an empty or "null" body, and that case is
                // reported as no data.
                if (plivoSmsResponse != null)
                {
                    // The comparison is exact and case-sensitive.
                    if (plivoSmsResponse.Message == "message(s) queued")
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception("The Plivo SMS API returned a non-success status", new Exception(responseBodyAsText));
                    }
                }
                else
                {
                    throw new Exception("The Plivo SMS API returned no data", new Exception(responseBodyAsText));
                }
            }
            else
            {
                throw new Exception("The Plivo SMS API returned non-succes HTTP status code", new Exception(responseBodyAsText));
            }
        }
    }
}
