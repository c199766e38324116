/*
 * Forwards client edits of appointments, calendars, categories, activities, working hours and SMS
 * to the server or to eMessageManager, and keeps the local Cache in step with them. Most setters
 * call the server first, then revoke the affected cache entries. Appointment changes also push the
 * touched DateSegmentRef values onto changedDateSegmentRefs for subscribers. The wait-list methods
 * share the waitLists dictionary under a lock on it: Open starts a timed Rx poll whose results are
 * stored per frontaId, Fetch writes the latest result to a stream, and Close disposes and removes
 * the entry. A static helper copies an XML configuration element and adds dentist settings that
 * are missing from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EBooking.WorkingHours;
using System.IO;
using cz.valvivex.com.EBooking;
using EBooking.eMessage;
using EbookingContract;
using valvivex.lib;
using System.Xml.Linq;
using CxLibrary;

namespace EBooking
{
    public partial class DataManager : EBooking.eMessage.IEMessageManagerServerParent
    {
        /// <summary>
        /// The SMS members here delegate straight to eMessageManager, passing dlgOwnerHandle
        /// through unchanged and returning whatever EMessageInitializationProblems array it
        /// reports; only OpenSmsConversation adds tracing around the call.
        /// </summary>
        public EMessageInitializationProblems[] SendVirtualSms(int dlgOwnerHandle)
        {
            return eMessageManager.SendVirtualSms(dlgOwnerHandle);
        }
        public EMessageInitializationProblems[] RefreshSmsDeliveryStatus()
        {
            return eMessageManager.RefreshSmsDeliveryStatus();
        }
        public EMessageInitializationProblems[] CheckSmsStatusOnClient()
        {
            return eMessageManager.CheckSmsStatusOnClient();
        }
        public EMessageInitializationProblems[] OpenSmsConversation(cz.valvivex.com.EBooking.Patient pat, int dlgOwnerHandle)
        {
            // The entry trace records the patient's AIS id and name; the result is held in res so
            // the exit trace is written before returning.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+OpenSmsConversation|{DateTime.Now.ToString("o")}|PAC:{pat.PatientAisId}|{pat.Name}");
            var res = eMessageManager.OpenSmsConversation(pat, dlgOwnerHandle);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-OpenSmsConversation|{DateTime.Now.ToString("o")}");
            return res;
        }
        public EMessageInitializationProblems[] ViewSms(Guid smsId, int dlgOwnerHandle)
        {
            return eMessageManager.ViewSms(smsId, dlgOwnerHandle);
        }


        #region IClientPermissionManager Members
        /// <summary>
        /// Saves the permissions on the server first, then revokes cached calendars and authorized
        /// users, so later reads do not reuse lists built under the old permissions.
        /// </summary>
        public void SetUserPermissions(string aisUserId, UserPermissions perm)
        {
            server.SetUserPermissions(aisUserId, perm);
            this.Cache.RevokeCalendars();
            this.Cache.RevokeAuthUsers();
        }
        #endregion

        #region IEbookingServer Members

        /// <summary>
        /// Saves an appointment, with origApp as its previous state or null for a new one, then
        /// revokes and announces every date segment the change touches.
        /// </summary>
        public void SetAppointment(CalendarCntl.Contract.IAppointment app, CalendarCntl.Contract.IAppointment origApp)
        {
            // Client-side appointments are converted with AppCli2App first, so the label
            // shortening and the Appointment constructor below work on the converted object.
            if (app is AppointmentCli)
            {
                app = AppCli2App(app as AppointmentCli);
            }

            // Labels over 50 characters are shortened by cutting text from the end of all words
            // but the last, adding "..." and keeping the last word. Example with single spaces: a
            // 60-character label ending in "Smith" gives a 54-character final and toSlit = 50 - 60
            // - 3 = -13, so final keeps 41 characters, followed by "..." and " Smith", 50 in all.
            if (app.Label != null && app.Label.Length > 50)
            {
                string final = "";
                Int32 orgLength = app.Label.Length;
                string[] arr = app.Label.Split(' ');
                Int32 toSlit = 0;
                // Rebuilds the label without its last word; a label with no spaces leaves final
                // empty here.
                for (int i = 0; i < arr.Count() - 1; i++)
                {
                    final += arr[i] + " ";
                }
                final = final.Trim();
                // Math.Abs(toSlit) equals orgLength - 47, the number of characters to drop so that
                // the cut text, "...", a space and the last word add up to 50 for a single-spaced
                // label.
                toSlit = 50 - orgLength - 3;
                if (final.Length >= Math.Abs(toSlit))
                {
                    final = final.Substring(0, final.Length - Math.Abs(toSlit)) + "...";
                    final = final + " " + arr[arr.Count() - 1];
                }
                else
                {
                    // Reached when the text before the last word is shorter than the cut, e.g. a
                    // single 60-character word with an empty final; the label becomes its first 47
                    // characters plus "...", exactly 50.
                    final = app.Label.Substring(0, 50 - 3) + "...";
                }
                app.Label = final;
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointment|{DateTime.Now.ToString("o")}|{app.Label}");
            Appointment newEb = new Appointment(app);
            Appointment origEb = null;
            if (origApp != null)
            {
                origEb = new Appointment(origApp);
            }
            // The server call comes before any cache work, so if it throws no segment is revoked
            // or announced.
            server.SetAppointment(newEb, origEb, InitialAisUserId, Environment.MachineName, ClientId);
            var dsr = new DateSegmentRef(newEb.CalendarId, newEb.Date);
            // The cache entry is revoked before OnNext, so a subscriber that reloads on the
            // notification does not read the appointments cached before the save.
            Cache.RevokeAppointmentsForDateSegmentRef(dsr);
            this.changedDateSegmentRefs.OnNext(new[] { dsr });
            // A moved appointment may have left a different calendar or date, so the original
            // segment is revoked and announced too; when both refer to the same segment it is
            // handled twice.
            if (origApp != null)
            {
                var dsrOrig = new DateSegmentRef(origEb.CalendarId, origEb.Date);
                Cache.RevokeAppointmentsForDateSegmentRef(dsrOrig);
                this.changedDateSegmentRefs.OnNext(new[] { dsrOrig });
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointment|{DateTime.Now.ToString("o")}|{newEb.Label}|{origEb?.Label}");
        }

        /// <summary>
        /// Copies app into an AppointmentCli, changes only the presence state and saves it through
        /// SetAppointment with app as the original, so both old and new segments are revoked and
        /// announced.
        /// </summary>
        public void SetAppointmentPresence(CalendarCntl.Contract.IAppointment app, PresenceState presenceState, IConfig config)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointmentPresence|{DateTime.Now.ToString("o")}|{app.Id.ToString("n")}|{presenceState}");
            var eb = new AppointmentCli(app, config);
            // Duration is recomputed in whole minutes from the time span, with any fraction
            // truncated by the cast; 09:00 to 09:45 gives 45.
            eb.Duration = (int)(eb.EndTime - eb.BeginTime).TotalMinutes;  
            eb.PresenceState = presenceState;
            this.SetAppointment(eb, app);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointmentPresence|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Same pattern as SetAppointmentPresence, changing only ParticipationConfirmed.
        /// </summary>
        public void SetAppointmentParticipationConfirmed(CalendarCntl.Contract.IAppointment app, bool confirmed, IConfig config)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]+SetAppointmentParticipationConfirmed|{DateTime.Now.ToString("o")}|{app.Id.ToString("n")}|{confirmed}");
            var eb = new AppointmentCli(app, config);
            eb.Duration = (int)(eb.EndTime - eb.BeginTime).TotalMinutes;  
            eb.ParticipationConfirmed = confirmed;
            this.SetAppointment(eb, app);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]-SetAppointmentParticipationConfirmed|{DateTime.Now.ToString("o")}");
        }

        public void SetAppointmentToQueue(CalendarCntl.Contract.IAppointment app)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointmentToQueue|{DateTime.Now.ToString("o")}|{app.Id.ToString("n")}");
            // Uses the class-level config rather than a parameter. The appointment's segment is
            // announced on changedDateSegmentRefs, but no cache entry is revoked here.
            var eb = new AppointmentCli(app, config);
            server.SetAppointmentToQueue(AppCli2App(eb));
            this.changedDateSegmentRefs.OnNext(new[] { new DateSegmentRef(eb) });
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointmentToQueue|{DateTime.Now.ToString("o")}");
        }

        public void SetCalendar(Calendar calen, Calendar origCalen)
        {


            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCalendars|{DateTime.Now.ToString("o")}|");

            // setCalendarLogic does the saving; the calendar cache is revoked only after it
            // returns, so a throw leaves the cache as it was.
            setCalendarLogic(calen, origCalen);
            this.Cache.RevokeCalendars();

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetCalendars|{DateTime.Now.ToString("o")}|");
        }


        public void SetCalendarsGroup(CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCalendarsGroup|{DateTime.Now.ToString("o")}|");

            // Unlike SetAppointment, this passes aisUserId and the machine name but no ClientId;
            // cached calendar groups are revoked afterwards.
            server.SetCalendarsGroup(calendarsGroup, origCalendarsGroup, aisUserId, Environment.MachineName);
            this.Cache.RevokeCalendarsGroups();

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetCalendarsGroup|{DateTime.Now.ToString("o")}|");
        }

        public void SetCategories(List<Category> categories, List<Category> origCategs)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCategories|{DateTime.Now.ToString("o")}|");
            // A null or empty list sends nothing to the server. Both lists are copied into new
            // lists, and a null origCategs becomes an empty list, so the server call here never
            // gets null originals.
            if (categories != null)
            {
                if (categories.Count > 0)
                {
                    List<Category> newCategs = new List<Category>();
                    foreach (Category c in categories)
                    {
                        newCategs.Add(c);
                    }
                    List<Category> origCats = new List<Category>();
                    if (origCategs != null)
                    {
                        foreach (Category c in origCategs)
                        {
                            origCats.Add(c);
                        }
                    }
                    server.SetCategories(newCategs, origCats, aisUserId, Environment.MachineName);
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetCategories|{DateTime.Now.ToString("o")}|");
        }

        public void SetClickDocActivity(ClickDocActivityDef clickDocActivity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetClickDocActivity|{DateTime.Now.ToString("o")}|{clickDocActivity.ToString()}");
            this.Server.SetClickDocActivity(clickDocActivity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetClickDocActivity|{DateTime.Now.ToString("o")}|");
        }

        public void SetEsActivity(EsActivityDef esActivity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEsActivity|{DateTime.Now.ToString("o")}|{esActivity.ToString()}");
            this.Server.SetEsActivity(esActivity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEsActivity|{DateTime.Now.ToString("o")}|");
        }

        public void SetEvents(EventData[] eventsdata)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEvents|{DateTime.Now.ToString("o")}|");
            this.Server.SetEvents(eventsdata);
            // Events are saved first; appointment caches are revoked only when Config is set and
            // Config.EventIcons is non-null and true, otherwise the loop is skipped.
            if (this.Config != null)
            {
                if (this.Config.EventIcons != null)
                {
                    if ((bool)this.Config.EventIcons)
                    {
                        foreach (EventData evt in eventsdata)
                        {
                            // Only events whose SourceType is "appointment" are looked up, and an
                            // id that GetAppointmentById cannot resolve is skipped. The segment is
                            // revoked but not announced on changedDateSegmentRefs.
                            if (evt.SourceType == "appointment")
                            {
                                var app = GetAppointmentById(evt.SourceId);
                                if (app != null)
                                {
                                    Cache.RevokeAppointmentsForDateSegmentRef(new DateSegmentRef(app.CalendarId, app.Date));
                                }
                            }
                        }
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEvents|{DateTime.Now.ToString("o")}|");
        }

        public Guid[] GetSmsForStatusCheckOnClient()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetSmsForStatusCheckOnClient|{DateTime.Now.ToString("o")}");
            Guid[] smsGuids = server.GetSmsForStatusCheckOnClient();
            // A null result is logged as a count of 0 and returned to the caller unchanged.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetSmsForStatusCheckOnClient|{DateTime.Now.ToString("o")}|{(smsGuids != null ? smsGuids.Length : 0)}");
            return smsGuids;
        }

        public void SetSmsStatusesOnClient(XmlElement smsDataXml)
        {
            // The entry trace logs the full OuterXml of the statuses, or an empty field when the
            // element is null.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetSmsStatusesOnClient|{DateTime.Now.ToString("o")}|{smsDataXml?.OuterXml}");
            server.SetSmsStatusesOnClient(smsDataXml);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetSmsStatusesOnClient|{DateTime.Now.ToString("o")}|");
        }

        public void SetGlobalActivity(GlobalActivityDef activity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetGlobalActivity|{DateTime.Now.ToString("o")}|{activity.ToString()}");
            this.Server.SetGlobalActivity(activity);
            // Cached global activities are revoked after the save; the user, ClickDoc and Es
            // activity setters revoke nothing.
            this.Cache.RevokeGlobalActivities();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetGlobalActivity|{DateTime.Now.ToString("o")}|");
        }

        public void SetPatientNote(PatientNote patientNote)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPatientNote|{DateTime.Now.ToString("o")}|{patientNote}");
            this.Server.SetPatientNote(patientNote);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPatientNote|{DateTime.Now.ToString("o")}|");
        }

        public void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPrintTemplate|{DateTime.Now.ToString("o")}|{template.Template.ToString()}");

            // The owner is overwritten with the logged-in user's AIS id, whatever the caller set,
            // before the template is sent.
            template.OwnerID = this.loginInfo.AisUserId.ToString();
            this.Server.SetPrintTemplate(template, setTemplate, setFavourites);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPrintTemplate|{DateTime.Now.ToString("o")}|");
        }

        public void SetPropertyValueInManifest(string propertyName, string value)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPropertyValueInManifest|{DateTime.Now.ToString("o")}|{propertyName}|{value}");
            this.Server.SetPropertyValueInManifest(propertyName, value);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPropertyValueInManifest|{DateTime.Now.ToString("o")}|");
        }

        public void SetUserActivity(UserActivityDef activity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserActivity|{DateTime.Now.ToString("o")}|{activity.ToString()}");
            this.Server.SetUserActivity(activity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserActivity|{DateTime.Now.ToString("o")}|");
        }

        public ActivityGroup SetUserActivityGroup(ActivityGroup userActivity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserActivityGroup|{DateTime.Now.ToString("o")}|");
            ActivityGroup returnData = server.SetUserActivityGroup(userActivity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserActivityGroup|{DateTime.Now.ToString("o")}|");
            return returnData;
        }

        public void SetUserAvatar(AvatarDef avatarDef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserAvatar|{DateTime.Now.ToString("o")}|");
            server.SetUserAvatar(avatarDef);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserAvatar|{DateTime.Now.ToString("o")}|");
        }

        public void SetUserWHInfo(UserWHInfoDef userWHInfoDef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserWHInfo|{DateTime.Now.ToString("o")}|{userWHInfoDef.ToString()}");
            this.Server.SetUserWHInfo(userWHInfoDef);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserWHInfo|{DateTime.Now.ToString("o")}|");
        }

        public void SetWHException(WHExceptionDef whexception)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetWHException|{DateTime.Now.ToString("o")}|{whexception.ToString()}");
            this.Server.SetWHException(whexception);
            // Working-hours exceptions, rules and definitions carry no segment reference here, so
            // every cached time segment is revoked rather than just one calendar's.
            Cache.RevokeAllTimeSegments();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetWHException|{DateTime.Now.ToString("o")}|");
        }

        public ValidationResponse SetWHRule(CalendarWHDef originalCalendarDef, WHRuleDef whRuleToUpdate)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetWHRule|{DateTime.Now.ToString("o")}|");
            ValidationResponse returnData = server.SetWHRule(originalCalendarDef, whRuleToUpdate);
            // The rule is saved and all time segments revoked whatever ValidationResponse comes
            // back; ValidateWHRule below only checks and revokes nothing.
            Cache.RevokeAllTimeSegments();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetWHRule|{DateTime.Now.ToString("o")}|");
            return returnData;
        }

        public void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetWorkingHoursDefs|{DateTime.Now.ToString("o")}|");
            // Null or empty listDefs sends nothing and leaves the cache alone; origListDefs is
            // passed on even if null.
            if (listDefs != null)
            {
                if (listDefs.Count > 0)
                {
                    server.SetWorkingHoursDefs(listDefs, origListDefs, this.InitialAisUserId, Environment.MachineName, this.ClientId);
                    Cache.RevokeAllTimeSegments();
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetWorkingHoursDefs|{DateTime.Now.ToString("o")}|");
        }

        public void UpdateUrl(DataManagerProxy dataManagerProxy)
        {
            // The new proxy replaces the server only when the current server is already a
            // DataManagerProxy; any other server object is kept.
            if (this.server is DataManagerProxy)
            {
                this.server = dataManagerProxy;
            }
        }

        internal void InvalidateDateSegmentRefs(DateSegmentRef[] dateSegmentRefs)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+InvalidateDateSegmentRefs|{DateTime.Now.ToString("o") }|{string.Join<object>(",", dateSegmentRefs)}|");

            // Pushes the segments onto refreshNeededDateSegmentRefs, a separate stream from
            // changedDateSegmentRefs; the cache itself is not revoked here.
            this.refreshNeededDateSegmentRefs.OnNext(dateSegmentRefs);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-InvalidateDateSegmentRefs|{DateTime.Now.ToString("o") }|{string.Join<object>(",", dateSegmentRefs)}|");
        }
        #endregion

        public ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ValidateWHRule|{DateTime.Now.ToString("o")}|");
            ValidationResponse returnData = server.ValidateWHRule(originalCalendarDef, calendarDefForValidation, whRuleToUpdate);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ValidateWHRule|{DateTime.Now.ToString("o")}|");
            return returnData;
        }

        #region EBooking.EServices.IEservicesServer Members

        public Rs StreamedInvoke<Rq, Rs>(int userId, string function, Rq input) where Rq : class where Rs : class
        {
            // Forwards to the server with the same type arguments and returns its response
            // unchanged.
            return server.StreamedInvoke<Rq, Rs>(userId, function, input);
        }

        public void UpdateDataManager(int aisUserId, int aisCalenId, bool isWorkUnit, string activity)
        {

        }

        #endregion

        #region Load fronta

        /// <summary>
        /// Returns true only when a wait list is open for frontaId and its ToStream call reports
        /// success. The dictionary is read under the lock, but ToStream runs after releasing it, so
        /// a wait of up to timeoutMs does not block the timer callbacks that lock waitLists to
        /// store results.
        /// </summary>
        public bool WaitListTodayFetch(string frontaId, Stream fronta, int timeoutMs)
        {
            bool found = false;
            WaitListResult res;
            lock (this.waitLists)
            {
                if (!waitLists.TryGetValue(frontaId, out res))
                {
                    res = null;
                }
            }
            if (res != null)
            {
                found = res.ToStream(fronta, timeoutMs);
            }
            return found;
        }

        /// <summary>
        /// Disposes and removes the entry under the lock; closing an unknown id does nothing, since
        /// Dictionary.Remove just returns false.
        /// </summary>
        public void WaitListTodayClose(string frontaId)
        {

            lock (this.waitLists)
            {
                WaitListResult res;
                if (waitLists.TryGetValue(frontaId, out res))
                {
                    res.Dispose();
                }
                waitLists.Remove(frontaId);
            }

        }

        /// <summary>
        /// Polls the wait list for zamid: the timer fires at once and then every period
        /// milliseconds, each tick subscribes to GenerateObservableForWaitList, and each XML result
        /// is parsed into an XElement and stored with SetResult in the entry for frontaId.
        /// </summary>
        public void WaitListTodayOpen(string frontaId, int zamid, int period)
        {
            lock (this.waitLists)
            {
                // DateTime.Today is read inside the SelectMany lambda on every tick, so after
                // midnight the poll asks for the new day.
                var subscription = Observable.Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(period))

                .SelectMany(dummy => GenerateObservableForWaitList(zamid, DateTime.Today))

                .Select(xmlElement => XElement.Parse(xmlElement.OuterXml))

               .Subscribe(res =>
               {
                   // The callback looks the entry up on each result instead of capturing it, so a
                   // result arriving after Close is dropped and one arriving after a reopen goes
                   // to the current entry.
                   lock (this.waitLists)
                   {
                       WaitListResult wait;
                       if (this.waitLists.TryGetValue(frontaId, out wait))
                       {
                           wait.SetResult(res);

                       }
                   }
               }, ex => ValvivexContainer.FailException(ex));
                // The subscription is created while this lock is held, so a timer callback on
                // another thread waits until the new entry is added. An entry already open under
                // frontaId is disposed and removed first, so Add does not throw on a duplicate
                // key.
                WaitListResult currSubscr;
                if (waitLists.TryGetValue(frontaId, out currSubscr))
                {
                    currSubscr.Dispose();
                    waitLists.Remove(frontaId);
                }
                waitLists.Add(frontaId, new WaitListResult(subscription));
            }
        }

        /// <summary>
        /// Returns a deep copy of baseElement, imported into a new XmlDocument, with up to two
        /// dentist children added; baseElement itself is not modified.
        /// </summary>
        static XmlElement AddDentistExtraConfiguration(XmlElement baseElement, string dentistConnectionString, Guid? dentistGuidZZ)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+AddDentistExtraConfiguration|{DateTime.Now.ToString("o")}|{dentistConnectionString}|{dentistGuidZZ}|{baseElement?.OuterXml}");
            var returnElement = new XmlDocument();
            // A null XmlResolver keeps the new document from resolving external resources.
            returnElement.XmlResolver = null;
            XmlElement retXml = (XmlElement)returnElement.ImportNode(baseElement, true);
            var dentistCnnStrElement = retXml.SelectSingleNode(DENTISTCONNECTIONSTRING_ELEMENT) as XmlElement;
            // The connection string child is added only when a non-blank value is given and no
            // such child exists, so an existing value is kept, not overwritten.
            if (!string.IsNullOrWhiteSpace(dentistConnectionString) && dentistCnnStrElement == null)
            {
                retXml.AppendChild(returnElement.CreateElement(DENTISTCONNECTIONSTRING_ELEMENT)).InnerText = dentistConnectionString;
            }
            var dentistGuidZZelement = retXml.SelectSingleNode(DENTISTGUIDZZ_ELEMENT) as XmlElement;
            // Likewise the Guid child is added only when absent, written in the default hyphenated
            // Guid format.
            if (dentistGuidZZ != null && dentistGuidZZelement == null)
            {
                retXml.AppendChild(returnElement.CreateElement(DENTISTGUIDZZ_ELEMENT)).InnerText = ((Guid)dentistGuidZZ).ToString();
            }
            // The copy becomes the root of the new document before it is returned, so
            // retXml.OwnerDocument holds it as its document element.
            returnElement.AppendChild(retXml);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-AddDentistExtraConfiguration|{DateTime.Now.ToString("o")}|{dentistConnectionString}|{dentistGuidZZ}|{retXml.OuterXml}");
            return retXml;
        }

        #endregion
    }
}
