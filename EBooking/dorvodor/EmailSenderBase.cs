/*
 * Common base for the senders: each implements SendEmail, and getAllAttachments merges the
 * VCalendar file path, first, with Attachments in their order. When both are null the result is an
 * empty array, never null.
 */
using System.Collections.Generic;

namespace dorvodor
{
    public abstract class EmailSenderBase : IEmailSender
    {
        public abstract void SendEmail(Email email);

        protected string[] getAllAttachments(Email email)
        {
            List<string> attachmentsList = new List<string>();
            if (email.VCalendar != null)
            {
                string calendarFilepath = email.VCalendar.GetActualFilePath();
                attachmentsList.Add(calendarFilepath);
            }
            if (email.Attachments != null)
            {
                attachmentsList.AddRange(email.Attachments);
            }
            return attachmentsList.ToArray();
        }
    }
}
