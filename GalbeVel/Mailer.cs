using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net;
using GalbeVel.Models;

namespace GalbeVel
{
    /// <summary>
    /// This class is used to instantiate and customize a mailer object.
    /// </summary>
    public class Mailer
    {
        #region "Declarations"

        /// <summary>
        /// One client is built per Mailer and reused by every Send call. The fields below keep
        /// copies of the constructor arguments.
        /// </summary>
        private SmtpClient _objClient;
        private string _strMailHost;
        private int _intPort;
        private bool _boolEnableSSL;
        private string _strUserName;
        private string _strPassword;
        private string _strFromName;
        #endregion

        /// <summary>
        /// Instantiates the mailer client with a host, port, enableSSL, userName, password, and fromName
        /// </summary>
        public Mailer(string mailHost, int port, bool enableSSL, string userName, string password, string fromName = null)
        {
            _objClient = new SmtpClient();
            _objClient.Host = _strMailHost = mailHost;
            _objClient.Port = _intPort = port;
            _objClient.EnableSsl = _boolEnableSSL = enableSSL;
            // This must come before Credentials, because setting UseDefaultCredentials resets the
            // client's credentials and would drop the user name and password.
            _objClient.UseDefaultCredentials = false;
            _objClient.Credentials = new NetworkCredential(userName, password);
            _objClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            _strUserName = userName;
            _strPassword = password;
            _strFromName = fromName;
        }

        /// <summary>
        /// Parameterized send method, which takes custom properties for the email. Accepts Custom headers as a dictionary.
        /// </summary>
        /// <param name="to">List of addresses to be set in the To header</param>
        /// <param name="mailSubject">Email Subject</param>
        /// <param name="mailBody">Email Body</param>
        /// <param name="isBodyHTML">Determines if Email body is set as HTML</param>
        /// <param name="attachments">List of attachments in the email</param>
        /// <param name="cc">List of addresses to be set in the CC address header.</param>
        /// <param name="bcc">List of addresses to be set in the BCC address header</param>
        /// <param name="replyTo">List of reply-to addresses in the email.</param>
        /// <param name="customHeaders">Sends custom headers in the email. Accepts the header in a dictionary. The dictionary key will become the header key.</param>
        public void Send(List<string> to = null, string mailSubject = null,
            string mailBody = null, bool isBodyHTML = false, List<Attachment> attachments = null, List<string> cc = null,
            List<string> bcc = null, List<string> replyTo = null, Dictionary<string, string> customHeaders = null)
        {
            EmailProperties Properties = new EmailProperties();
            // CheckParams throws ArgumentException when the user name is empty or when To, CC and
            // BCC are all null or empty.
            if (CheckParams(_strUserName, to, cc, bcc))
            {
                Properties = new EmailProperties
                {
                    FromName = _strFromName,
                    To = to,
                    MailSubject = mailSubject,
                    MailBody = mailBody,
                    IsBodyHTML = isBodyHTML,
                    Attachments = attachments,
                    Cc = cc,
                    Bcc = bcc,
                    ReplyTo = replyTo,
                    CustomHeaders = customHeaders
                };
                Send(Properties);
            }
            else
            {
                throw new NullReferenceException("Missing required properties.");
            }
        }

        /// <summary>
        /// Overloaded send method which accepts a fully configured of properties
        /// </summary>
        public void Send(EmailProperties properties)
        {
            using (MailMessage message = new MailMessage())
            {
                // The SMTP user name doubles as the sender address, so it must parse as an email
                // address or MailAddress throws FormatException.
                message.From = new MailAddress(_strUserName, properties.FromName);
                if (properties.To != null && properties.To.Count > 0)
                {
                    for (int i = 0; i < properties.To.Count; i++)
                    {
                        // Add(string) parses its entry, so one item may hold several
                        // comma-separated addresses, and an invalid one throws FormatException.
                        message.To.Add(properties.To[i]);
                    }
                }
                if (properties.Cc != null && properties.Cc.Count > 0)
                {
                    for (int i = 0; i < properties.Cc.Count; i++)
                    {
                        message.CC.Add(properties.Cc[i]);
                    }
                }

                if (properties.Bcc != null && properties.Bcc.Count > 0)
                {
                    for (int i = 0; i < properties.Bcc.Count; i++)
                    {
                        message.Bcc.Add(properties.Bcc[i]);
                    }
                }
                // A null subject or body is sent as an empty string.
                message.Subject = properties.MailSubject ?? string.Empty;
                message.Body = properties.MailBody ?? string.Empty;
                message.IsBodyHtml = properties.IsBodyHTML;
                if (properties.Attachments != null && properties.Attachments.Count > 0)
                {
                    for (int i = 0; i < properties.Attachments.Count; i++)
                    {
                        // The message owns the attachments from here. Disposing it at the end of
                        // the using block disposes them too, so callers cannot reuse them after
                        // Send.
                        message.Attachments.Add(properties.Attachments[i]);
                    }
                }
                if (properties.ReplyTo != null && properties.ReplyTo.Count != 0)
                {
                    for (int i = 0; i < properties.ReplyTo.Count; i++)
                    {
                        message.ReplyToList.Add(properties.ReplyTo[i]);
                    }
                }
                if (properties.CustomHeaders != null)
                {
                    foreach (KeyValuePair<string, string> pair in properties.CustomHeaders)
                    {
                        // Each dictionary key becomes a header name exactly as given.
                        message.Headers.Add(pair.Key, pair.Value);
                    }
                }
                // This sends synchronously. An SmtpException reaches the caller, and the message
                // is still disposed.
                _objClient.Send(message);
            }
        }

        #region "Private Helper Methods"

        /// <summary>
        /// Checks params for minimum/required values as per SMTP RFC specification.
        /// </summary>

        private bool CheckParams(string from, List<string> to, List<string> cc, List<string> bcc)
        {
            // Only null or empty is rejected, so a whitespace user name passes here.
            if (from == null || from == String.Empty)
            {
                throw new ArgumentException("From address is required");
            }
            // At least one of To, CC or BCC must be non-empty, so a BCC-only message is allowed.
            if (to == null || to.Count == 0)
            {
                if (cc == null || cc.Count == 0)
                {
                    if (bcc == null || bcc.Count == 0)
                    {
                        throw new ArgumentException("To address, CC or BCC is required.");
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
