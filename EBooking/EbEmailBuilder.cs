/*
 * Builds outgoing email objects for appointments. BuildEmailByApp reloads the appointment with its
 * contacts through the parent's data manager. It fills the subject and body from the parent's
 * default XML template via getRichMessage. It collects recipients from patient contacts, falling
 * back to addresses found in the note, and it can attach an iCalendar event with an optional
 * alarm. BuildEmailByEmail only sets a single recipient with an empty subject and body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;
using System.Text.RegularExpressions;
using EBooking.eMessage;
using EBooking;

namespace EBooking
{
    /// <summary>
    /// Třída Sestavující email podle dané šablony
    /// </summary>
    public class EbEmailBuilder
    {
        /// <summary>
        /// Parent
        /// </summary>
        private IEbEmailBuilderParent parent;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent">Parent</param>
        public EbEmailBuilder(IEbEmailBuilderParent parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Postavení objektu pro zaslání emailu prostřednictvím schránky
        /// </summary>
        /// <param name="app">Appointment.</param>
        /// <param name="attachments">Attachments.</param>
        public dorvodor.Email BuildEmailByApp(AppointmentCli app, string[] attachments = null)
        {
            dorvodor.Email email = null;
            AppointmentCli richApp = null;
            // A missing appointment, parent or data manager leaves richApp null, so the method
            // returns null.
            if (app != null && parent != null && parent.DataManager != null)
            {
                List<AppointmentCli> applist = parent.DataManager.GetAppointmentsWithContact(new List<Guid> { app.Id });
                // When the lookup returns nothing usable, the passed appointment is used as is.
                // When it returns items but none with the same Id, richApp becomes null and no
                // email is built.
                if (applist != null && applist.Count > 0 && applist.LastOrDefault() != null)
                {
                    richApp = applist.Where(a => a.Id == app.Id).FirstOrDefault();
                }
                else
                {
                    richApp = app;
                }
            }
            if (richApp != null)
            {
                // The default template must contain template/subject and template/body nodes,
                // because InnerText is read straight from the selected node.
                string subject = getRichMessage(richApp, parent.DefaultEmailTemplate.SelectSingleNode("template/subject").InnerText);
                string body = getRichMessage(richApp, parent.DefaultEmailTemplate.SelectSingleNode("template/body").InnerText);

                dorvodor.Email e = new dorvodor.Email();

                // Each patient contributes one address, preferring a personal email over a work
                // email. Patients with neither yield an empty string, which the filter below
                // drops. For example, one patient with a work email and one with no email give a
                // single recipient.
                List<string> emailaddrs = richApp.Patients.Select(p =>
                {
                    string contactEmail = string.Empty;
                    Contact cont = p.Contacts.Where(c => c.Type == ContactType.PersonalEmail).FirstOrDefault();
                    if (cont == null)
                    {
                        cont = p.Contacts.Where(c => c.Type == ContactType.WorkEmail).FirstOrDefault();
                    }
                    if (cont != null)
                    {
                        contactEmail = cont.ContactValue;
                    }
                    return contactEmail;
                }).Where(addr => !string.IsNullOrEmpty(addr)).ToList();
                // The note fallback reads the originally passed appointment, not the reloaded one.
                // Every regex match is added in order, so a note with two addresses yields two
                // recipients.
                if (emailaddrs.Count() == 0 && !string.IsNullOrEmpty(app.Note))
                {
                    Regex rx = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
                    MatchCollection matches = rx.Matches(app.Note);

                    foreach (Match m in matches)
                    {
                        emailaddrs.Add(m.Value);
                    }
                }
                e.Recipients = emailaddrs == null ? new string[] { string.Empty } : emailaddrs.ToArray();
                e.Subject = subject;
                e.Body = body;
                e.Attachments = attachments;
                if (parent.CreateICSFile)
                {
                    dorvodor.VCalendar vEvent = new dorvodor.VCalendar();
                    dorvodor.VAlarm valarm = null;

                    if (parent.EmailAlarmAlowed)
                    {
                        valarm = new dorvodor.VAlarm()
                        {
                            AlarmTime = parent.EmailAlarmRemindTime,
                            Summary = e.Subject,
                            AlarmType = dorvodor.VAlarmType.BEFORE_START
                        };
                    }

                    // Start and end are the appointment day at midnight plus the begin and end
                    // offsets. For example, a date with BeginTime 9:30 gives 9:30 on that day.
                    vEvent.Events.Add(new dorvodor.VEvent(richApp.Date.Date + richApp.BeginTime, richApp.Date.Date + richApp.EndTime, e.Subject, e.Body, string.Empty, valarm));

                    e.VCalendar = vEvent;
                }

                email = e;
            }
            return email;
        }

        /// <summary>
        /// Postavení emailu pro poslání mailu
        /// </summary>
        /// <param name="pat">Patient.</param>
        /// <param name="emailAdderss">Email: adresa</param>
        public dorvodor.Email BuildEmailByEmail(Patient pat, string emailAdderss)
        {
            dorvodor.Email email = new dorvodor.Email();

            email.Recipients = new string[] { emailAdderss };
            email.Subject = string.Empty;
            email.Body = string.Empty;

            return email;
        }

        /// <summary>
        /// Náhradí na textu zástupné znaky
        /// </summary>
        /// <param name="richApp">Appointment s výplněmi</param>
        /// <param name="message">Message s mezerníky</param>
        private string getRichMessage(AppointmentCli richApp, string message)
        {
            string retval = string.Empty;
            // The email text is wrapped in an SMSTemplate so the placeholder substitution of
            // EMessageManager can be reused. A new manager is created on every call.
            SMSTemplate st = new SMSTemplate();
            st.Content = message;
            EMessageManager ema = new EMessageManager(this.parent.DataManager);
            retval = ema.GetRichMessageFromTemplate(st, richApp);

            return retval;
        }
    }
}
