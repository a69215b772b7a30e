/*
 * Holds the settings of one email as plain settable properties with no validation. Mailer's Send
 * overload adds each list item to a MailMessage, skips null or empty lists, turns a null subject
 * or body into an empty string, and adds every custom header pair.
 */
using System.Collections.Generic;
using System.Net.Mail;


namespace GalbeVel.Models
{
    public class EmailProperties
    {
        #region "Propeties"

        public string FromName{get;set;}
        
        public List<string> To{get;set;}

        public string MailSubject{get;set;}

        public string MailBody{get;set;}

        public List<Attachment> Attachments{get;set;}

        public List<string> Cc { get; set; }

        public List<string> Bcc { get; set; }

        public bool IsBodyHTML { get; set; }

        public List<string> ReplyTo { get; set; }

        public Dictionary<string,string> CustomHeaders{get;set;}
        #endregion

        #region "Constructor"
        /// <summary>
        /// Initialize an email object
        /// </summary>
        public EmailProperties()
        {
            
        }
        #endregion
    }

    
}
