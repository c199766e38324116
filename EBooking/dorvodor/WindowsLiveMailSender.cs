/*
 * Reuses the mailto URL from MailtoSender, prefixes it with /mailurl: and passes it as the only
 * argument to wlmail.exe, started by bare name.
 */
using System;
using System.Diagnostics;

namespace dorvodor
{
    public class WindowsLiveMailSender : EmailSenderBase
    {
        public override void SendEmail(Email email)
        {
            MailtoSender mailtoSender = new MailtoSender();
            var sb = mailtoSender.CreateMailtoCommand(email);
            sb.Insert(0, @"/mailurl:");
            const String EXE_NAME = "wlmail.exe";
            Process.Start(EXE_NAME, sb.ToString());
        }
    }
}
