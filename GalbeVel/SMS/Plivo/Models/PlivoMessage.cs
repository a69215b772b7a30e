/*
 * Plivo-specific SMS message that carries the source number, the message type and an optional url
 * beside the text and recipients. PlivoSmsPayload copies these into the JSON body, and
 * PlivoSmsSender accepts only this type.
 */
using GalbeVel.SMS.Interfaces;
using System.Collections.Generic;

namespace GalbeVel.SMS.Plivo.Models
{
    public class PlivoMessage : IMessage
    {
        #region Constructor

        public PlivoMessage(string text, List<string> recipientPhoneNumbers, string type, string source, string url = null)
        {
            this.Text = text;
            this.RecipientPhoneNumbers = recipientPhoneNumbers;
            this.Type = type;
            this.Source = source;
            this.Url = url;
        }

        #endregion

        #region Properties

        public string Text { get; set; }
        public List<string> RecipientPhoneNumbers { get; set; }
        public string Type { get; set; }
        public string Source { get; set; }
        public string Url { get; set; }

        #endregion
    }
}
