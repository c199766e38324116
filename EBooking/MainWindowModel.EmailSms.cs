/*
 * The e-mail and SMS helpers of the main model that the send methods (SendEmailByApp(s),
 * SendEmailByRequest, SendSmsByRequest) and the SMS status timer call: choosing the mail program,
 * finding the appointments whose patients have an e-mail address, loading the patients' contacts,
 * logging the sent e-mail as an event of the appointment, sending SMS for whole days and checking
 * the state of sent SMS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using cz.valvivex.com.EBooking;
using dorvodor;
using EbookingContract;

namespace EBooking
{
    public partial class MainWindowModel
    {
        /// <summary>
        /// The sender of the user's mail program (DefaultEmailClientType), else of the practice's
        /// preferred one (PrefferedEmailClientType), else of the best registered one. Throws
        /// EmailClientNotFoundException when no program can send, which the send methods report.
        /// </summary>
        private IEmailSender getEmailSender()
        {
            EmailClientType clientType = DefaultEmailClientType;
            if (clientType == EmailClientType.NONE && !string.IsNullOrEmpty(PrefferedEmailClientType))
            {
                Enum.TryParse(PrefferedEmailClientType, true, out clientType);
            }

            var builder = new EmailSenderBuilder();
            builder.BuildEmailSender(clientType == EmailClientType.NONE ? null : new EmailClient(clientType));
            if (builder.EmailSender == null)
            {
                throw new EmailClientNotFoundException("Nebyl nalezen odpovídajíci emailový program.");
            }

            return builder.EmailSender;
        }

        /// <summary>The appointments with a patient that has a personal or work e-mail address (the ones EbEmailBuilder sends to).</summary>
        private IEnumerable<AppointmentCli> getAppsWithEmail(IEnumerable<AppointmentCli> apps)
        {
            return apps.Where(app => app != null && app.Patients != null && app.Patients.Any(p => p != null && p.Contacts != null &&
                p.Contacts.Any(c => (c.Type == ContactType.PersonalEmail || c.Type == ContactType.WorkEmail) && !string.IsNullOrEmpty(c.ContactValue))));
        }

        /// <summary>Replaces the patients of the appointments by the patients with their contacts read from the AIS.</summary>
        private void tryToLoadContactsForApps(IEnumerable<AppointmentCli> apps)
        {
            try
            {
                List<AppointmentCli> richApps = dataManager.GetAppointmentsWithContact(apps.Where(app => app != null).Select(app => app.Id).ToList());
                foreach (AppointmentCli app in apps.Where(app => app != null))
                {
                    AppointmentCli richApp = richApps.FirstOrDefault(a => a != null && a.Id == app.Id);
                    if (richApp != null && richApp.Patients != null)
                    {
                        app.Patients = richApp.Patients;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|tryToLoadContactsForApps|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
            }
        }

        /// <summary>Logs an event of the given type (e.g. EventConstants.EVENT_TYPE_EMAIL_SEND) to the appointment; the server adds time and user.</summary>
        private void setEventToApp(AppointmentCli app, string eventTypeId)
        {
            var eventData = new EventData
            {
                Id = Guid.NewGuid(),
                SourceId = app.Id,
                SourceType = "appointment",
                EventTypeId = Guid.Parse(eventTypeId)
            };
            dataManager.SetEvents(new[] { eventData });
        }

        private EMessageInitializationProblems[] SendSmsByDate(DateSegmentRef[] dateRef, bool smsForAbsencesToo)
        {
            return dataManager.SendSmsByDate(dateRef, windowHandle.ToInt32(), smsForAbsencesToo);
        }

        // Like RefreshSmsDeliveryStatus, problems end up only in the trace output.
        public void CheckSmsStatusOnClient()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CheckSmsStatusOnClient|{1}",
                ssIntf.DisplayName, DateTime.Now.ToString("o")));
            EMessageInitializationProblems[] problems = dataManager.CheckSmsStatusOnClient();
            string errorMsg = GetEMessageErrorLabelString(problems);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CheckSmsStatusOnClient|{1}|{2}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), errorMsg));
        }
    }
}
