/*
 * KAP-specific SMS message that adds a sender name and message type to the text and recipients.
 * KapSmsPayload copies all four values, and KapSmsSender accepts only this type.
 */
using GalbeVel.SMS.Interfaces;
using System.Collections.Generic;

namespace GalbeVel.SMS.KAP.Models
{
    public class KapMessage : IMessage
    {
        #region Constructor
        public KapMessage(string text, List<string> recipientPhoneNumbers, string senderName, string type)
        {
            Text = text;
            SenderName = senderName;
            RecipientPhoneNumbers = recipientPhoneNumbers;
            Type = type;
        }
        #endregion

        #region Properties
        public string Text { get; set; }
        public string SenderName { get; set; }
        public List<string> RecipientPhoneNumbers { get; set; }
        public string Type { get; set; }
        #endregion
    }
}
