/*
 * Tests send mail through Mailer to the local SMTP server on port 2525 and then find the delivered
 * raw file in the Maildir. Each test puts a Guid in the subject so that it matches only its own
 * message, even when files from earlier runs remain. A small parser splits the header block into a
 * name-to-value dictionary, and assertions check addresses, custom headers, the body and the
 * attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using GalbeVel;
using GalbeVel.Models;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs against aiosmtpd (stubs/start.sh), which keeps each message in its Maildir.
    /// </summary>
    public class MailerTests
    {
        private const string MAILDIR = "/tmp/backend-stubs/mail/new";
        /// <summary>
        /// The fourth argument appears as the From address and the last one as its display name.
        /// </summary>
        private readonly Mailer _mailer = new Mailer("127.0.0.1", 2525, false, "sender@example.com", "secret", "Back End");

        /// <summary>
        /// The raw message whose subject is the given one, or null when none arrived.
        /// </summary>
        private static string Received(string subject)
        {
            // Matching the trailing "\n" keeps a subject from matching a longer one that starts
            // with it, and SingleOrDefault throws if two files match.
            return Directory.GetFiles(MAILDIR).Select(File.ReadAllText).SingleOrDefault(m => m.Contains("Subject: " + subject + "\n"));
        }

        /// <summary>
        /// The header fields of a raw message, by name.
        /// </summary>
        private static Dictionary<string, string> Headers(string message)
        {
            // Assumes one header per line with unique names: ToDictionary throws on a repeated
            // name. For "X-Campaign: winter", the key is "X-Campaign" and the value begins two
            // characters after the colon, giving "winter".
            return message.Substring(0, message.IndexOf("\n\n")).Split('\n').ToDictionary(l => l.Substring(0, l.IndexOf(':')), l => l.Substring(l.IndexOf(':') + 2));
        }

        [Fact]
        public void Send_DeliversAllParts()
        {
            string subject = "Parts " + Guid.NewGuid().ToString("N");
            byte[] content = Encoding.ASCII.GetBytes("attached text");

            // Arguments in order: recipients, subject, body, an HTML flag, attachments, Cc, Bcc,
            // Reply-To and extra headers.
            _mailer.Send(new List<string> { "to1@example.com", "to2@example.com" }, subject, "<p>Hello <b>there</b></p>", true,
                new List<Attachment> { new Attachment(new MemoryStream(content), "notes.txt") }, new List<string> { "cc@example.com" },
                new List<string> { "bcc@example.com" }, new List<string> { "reply@example.com" }, new Dictionary<string, string> { { "X-Campaign", "winter" } });

            string message = Received(subject);
            var headers = Headers(message);
            Assert.Equal("\"Back End\" <sender@example.com>", headers["From"]);
            Assert.Equal("to1@example.com, to2@example.com", headers["To"]);
            Assert.Equal("cc@example.com", headers["Cc"]);
            Assert.Equal("reply@example.com", headers["Reply-To"]);
            Assert.Equal("winter", headers["X-Campaign"]);
            // The Bcc address reaches the server as an envelope recipient, which the server writes
            // into X-RcptTo.
            Assert.Contains("bcc@example.com", headers["X-RcptTo"]);
            // No other header may reveal the Bcc address.
            Assert.DoesNotContain(headers, h => h.Key != "X-RcptTo" && h.Value.Contains("bcc@example.com"));
            Assert.Contains("content-type: text/html", message);
            Assert.Contains("<p>Hello <b>there</b></p>", message);
            Assert.Contains("filename=notes.txt", message);
            // The attachment bytes travel base64-encoded inside the message.
            Assert.Contains(Convert.ToBase64String(content), message);
        }

        [Fact]
        public void Send_DeliversEmailProperties()
        {
            string subject = "Properties " + Guid.NewGuid().ToString("N");

            // FromName replaces the display name that the constructor set, while the From address
            // is unchanged.
            _mailer.Send(new EmailProperties { FromName = "Other Name", To = new List<string> { "to@example.com" }, MailSubject = subject, MailBody = "Plain body" });

            string message = Received(subject);
            var headers = Headers(message);
            Assert.Equal("\"Other Name\" <sender@example.com>", headers["From"]);
            Assert.Equal("to@example.com", headers["To"]);
            Assert.StartsWith("text/plain", headers["Content-Type"]);
            // With no HTML flag the body is plain text and is the last content after the blank
            // line.
            Assert.EndsWith("\n\nPlain body", message.TrimEnd());
        }

        [Fact]
        public void Send_WithoutRecipientOrFromAddress_ThrowsAndSendsNothing()
        {
            string subject = "Refused " + Guid.NewGuid().ToString("N");
            var noUserName = new Mailer("127.0.0.1", 2525, false, "", "secret");

            // Empty To and Cc lists with a null Bcc leave no recipient, so Send must throw.
            Assert.Throws<ArgumentException>(() => _mailer.Send(new List<string>(), subject, "body", cc: new List<string>(), bcc: null));
            Assert.Throws<ArgumentException>(() => noUserName.Send(new List<string> { "to@example.com" }, subject, "body"));

            // Neither refused call may have delivered anything.
            Assert.Null(Received(subject));
        }
    }
}
