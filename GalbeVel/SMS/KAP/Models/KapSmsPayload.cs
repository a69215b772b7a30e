/*
 * Combines a KapMessage with the account credentials into the string values that BuildUri writes
 * as query parameters.
 */
using System.Linq;

namespace GalbeVel.SMS.KAP.Models
{
    class KapSmsPayload
    {
        #region "Properties"
        public string Username { get; set; }
        public string Password { get; set; }
        public string Sender { get; set; }
        public string Type { get; set; }
        public string SmsText { get; set; }
        public string Gsm { get; set; }
        #endregion

        #region "Constructor"
        public KapSmsPayload(KapMessage smsData, string username, string password)
        {
            this.Username = username;
            this.Password = password;
            this.Sender = smsData.SenderName;
            this.Type = smsData.Type;
            this.SmsText = smsData.Text;
            // Recipients become one comma-separated value; for example, ["111","222"] gives
            // "111,222". A null list makes string.Join throw ArgumentNullException.
            this.Gsm = string.Join(",", smsData.RecipientPhoneNumbers);
        }
        #endregion
    }
}
