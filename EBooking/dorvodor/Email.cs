/*
 * Carries one message for any sender: recipients, subject, body, attachment file paths and an
 * optional VCalendar, whose file EmailSenderBase attaches ahead of the other paths.
 */
namespace dorvodor
{
    public class Email
    {
        public string[] Attachments
        {
            get;
            set;
        }

        public string Body
        {
            get;
            set;
        }

        public string[] Recipients
        {
            get;
            set;
        }

        public string Subject
        {
            get;
            set;
        }

        /// <summary>
        /// Zamestnancovi muze zaslat pozadavek pomoci vCalendar
        /// </summary>
        public VCalendar VCalendar
        {
            get;
            set;
        }
    }
}
