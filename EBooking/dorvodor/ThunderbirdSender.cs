/*
 * Starts the desktop client with a -compose argument built from the email. Values go inside single
 * quotes within one double-quoted argument, and stripQuotes removes double quotes so a value
 * cannot close that argument early. E.g. recipient x@y, subject Hi, body B and no attachments
 * give: -compose "to='x@y',subject='Hi',body='B',".
 */
using System.Diagnostics;
using System.Linq;
using System.Text;
using dorvodor;

namespace dorvodor
{
    public class ThunderbirdSender : EmailSenderBase
    {
        private const string thunderbirdExe = "thunderbird.exe";

        public override void SendEmail(Email email)
        {
            if (email == null)
                throw new System.ArgumentNullException("email");

            StringBuilder cmdArgs = new StringBuilder();
            cmdArgs.Append(@" -compose """);
            this.addRecipients(cmdArgs, email.Recipients);

            cmdArgs.Append(@"subject='" + stripQuotes(email.Subject) + @"',");
            cmdArgs.Append(@"body='" + stripQuotes(email.Body) + @"',");

            var atts = this.getAllAttachments(email);
            this.addAttachments(cmdArgs, atts);

            cmdArgs.Append(@"""");

            // Started by bare executable name, so the shell must be able to find it.
            Process.Start(thunderbirdExe, cmdArgs.ToString());
        }

        private static string stripQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        private void addAttachments(StringBuilder sb, string[] attachments)
        {
            if (attachments != null && attachments.Length > 0)
            {
                sb.Append(@"attachment='file:///" + string.Join(@",file:///", attachments) + @"'");
            }
        }

        private void addRecipients(StringBuilder sb, string[] recipients)
        {
            if (recipients != null && recipients.Length > 0)
            {
                if (recipients.Length == 1)
                {
                    sb.Append(@"to='" + stripQuotes(recipients[0]) + @"',");
                }
                else
                {
                    // Jeden email pro všechny
                    sb.Append(@"bcc='" + string.Join(@",", recipients.Select(stripQuotes)) + @"',");
                }
            }
        }
    }
}
