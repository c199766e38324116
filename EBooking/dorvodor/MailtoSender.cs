/*
 * Turns an email into a mailto URL and lets the shell open it with the registered handler.
 * CreateMailtoCommand returns the StringBuilder so WindowsLiveMailSender can prefix it.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace dorvodor
{
    public class MailtoSender : EmailSenderBase
    {
        public StringBuilder CreateMailtoCommand(Email email)
        {
            if (email == null)
                throw new ArgumentNullException("email");

            StringBuilder emailUrlSb = new StringBuilder();
            emailUrlSb.Append("mailto:");
            this.addRecipients(emailUrlSb, email.Recipients);
            emailUrlSb.Append("&subject=" + Uri.EscapeDataString(email.Subject ?? String.Empty));
            emailUrlSb.Append("&body=" + Uri.EscapeDataString(email.Body ?? String.Empty));

            var atts = getAllAttachments(email);
            addAttachments(emailUrlSb, atts);

            return emailUrlSb;
        }

        public override void SendEmail(Email email)
        {
            Process.Start(CreateMailtoCommand(email).ToString(), "");
        }

        private void addAttachments(StringBuilder sb, string[] attachments)
        {
            if (attachments != null && attachments.Length > 0)
            {
                sb.Append(getEscapedString(string.Format(@"&attachment=""{0}""",
                    String.Join(@""",""", attachments))));
            }
        }

        private void addRecipients(StringBuilder sb, string[] recipients)
        {
            if (recipients != null && recipients.Length > 0)
            {
                if (recipients.Length == 1)
                {
                    sb.Append(@"?to=" + getEscapedString(recipients[0]));
                }
                else
                {
                    // Jeden email pro všechny
                    sb.Append(@"?bcc=" + getEscapedString(String.Join(@"&bcc=", recipients)));
                }
            }
            else
            {
                // An empty to parameter still opens the query with ?, so the &subject and &body
                // parameters that follow stay well formed.
                sb.Append(@"?to=");
            }
        }

        private string getEscapedString(string input)
        {
            // Null or empty input gives an empty string, so a missing subject or body still
            // appends its bare parameter name.
            string str = String.Empty;
            if (!String.IsNullOrEmpty(input))
            {
                str = Uri.EscapeUriString(input);
            }
            return str;
        }
    }
}
