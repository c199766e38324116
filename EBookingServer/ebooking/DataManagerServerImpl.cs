/*
 * Extends the read-only data access with writes, a per-database cache, default-data seeding and
 * optional forwarding of appointment changes to an external calendar synchronizer. Most reads
 * check the IEBookingCache first, fall back to the base class or DMSRawNew on a miss, and store
 * the result back. Most writes go to storage first and then revoke or refresh the matching cache
 * entries. Appointment lists loaded for date segments are enriched in place: attachEventsToApps
 * merges SMS delivery and reply statuses from the emessage server or the cache and writes derived
 * events back, and attachTodoTaskEventsToApps adds in-memory task events. Config reads and writes
 * on one instance are serialized through configLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EBookingServer;
using EBookingServer.DBTypes;
using EBookingServer.EServices;
using EbookingContract;
using EBookingServer.client.eMessage;
using EBookingServer.ClickDoc;
using ECommunicationServerService.eMessage;
using ICSharpCode.SharpZipLib.Zip;
using Patient = cz.valvivex.com.EBooking.Patient;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking
{
    /// <summary>
    /// Serves the write side of the data-manager interfaces on top of the read-only base, reusing
    /// the base's storage calls and adding cache handling and side effects around them.
    /// </summary>
    public class DataManagerServerImpl : DataManagerServerReadOnlyImpl, IEServicesDataManager, IIntersectionExistServerImpl, IPermissionManagerDataManagerServerImpl,
        IWHDataManagerParent, IClickDocDataManager
    {
        /// <summary>
        /// The same cache instance is also handed to the base constructor; here it holds configs,
        /// categories, manifest values, date-segment appointment lists, reminder ids and SMS
        /// statuses.
        /// </summary>
        private IEBookingCache cache;

        /// <summary>
        /// Exposes the injected cache to callers that need to read or revoke entries themselves.
        /// </summary>
        public IEBookingCache Cache => cache;

        /// <summary>
        /// Built anew on every access from the current login's database, user and computer name;
        /// each access goes through GetConfig and so hits the config cache, not storage, once the
        /// entry is cached.
        /// </summary>
        public ConfigWrapper Config => getConfig(LoginInfo.AisDbId, LoginInfo.AisUserId, LoginInfo.CompName);

        /// <summary>
        /// Optional; it stays null when the constructor gets no synchronizer, and every method that
        /// forwards to it checks for null first.
        /// </summary>
        private IExternalCalendarSynchronizer externalCalendarSynchronizer;

        /// <summary>
        /// Per-instance lock, so it only orders getConfigRaw in GetConfig against SetConfigNew in
        /// SetConfig on the same DataManagerServerImpl object.
        /// </summary>
        private readonly object configLock = new object();
        /// <summary>
        /// Resolved under the application base directory by GetServiceScripts; a folder with this
        /// name takes precedence over the zip below.
        /// </summary>
        private string serviceScriptsFolderName = "ServiceScripts";
        /// <summary>
        /// Used only when the scripts folder does not exist.
        /// </summary>
        private string serviceScriptsZipName = "ServiceScripts.zip";

        /// <summary>
        /// The synchronizer is optional; without it appointment writes only reach storage.
        /// </summary>
        public DataManagerServerImpl(ILoginInfoServerSide2 loginInfo, SqlDatabaseConnectionLazy con, IEBookingCache cache, IExternalCalendarSynchronizer externalCalendarSynchronizer = null)
            : base(loginInfo, con, cache)
        {
            this.cache = cache;
            this.externalCalendarSynchronizer = externalCalendarSynchronizer;
        }

        /// <summary>
        /// Injects one all-day holiday appointment into each date segment whose date is a national
        /// holiday and recomputes that segment's hash so clients see the list as changed.
        /// </summary>
        public void AddNationalHolidaysApps(DateSegmentRefAppointments[] dateSegmentAppointments)
        {
            // The feature stays on when there is no config or the flag is unset; only an explicit
            // false disables it.
            if (Config == null || !Config.NationalHolidayFakeApps.HasValue || Config.NationalHolidayFakeApps.Value)
            {
                foreach (var dateSegmentAppointment in dateSegmentAppointments)
                {
                    // An empty or null name means the date is an ordinary day and the segment is
                    // left alone.
                    var nationalDay = CxLibrary.DateTimeEx.NationalDay(dateSegmentAppointment.Key.DateSegment.Date, null);
                    if (!string.IsNullOrEmpty(nationalDay))
                    {
                        // The hash input joins date, holiday name and calendar id, so every
                        // calendar gets its own key for the same holiday; the cache turns that key
                        // into the appointment id used below.
                        var fakeAppGuid = Cache.GetNationalHolidayAppointment(CryptoExtension.GetMD5Hash(string.Format("{0}{1}{2}", dateSegmentAppointment.Key.DateSegment.Date, nationalDay, dateSegmentAppointment.Key.DateSegment.CalendarId)));
                        // Segments with a null Appointments array are skipped, and a segment that
                        // already contains the holiday id is not extended again, so repeated calls
                        // add the appointment only once.
                        if (dateSegmentAppointment.Appointments != null && dateSegmentAppointment.Appointments.Where(x => x.Id == fakeAppGuid).Count() == 0)
                        {
                            // MaxPatientNum 0 and an empty patient list keep the holiday entry
                            // from offering free places.
                            var app = new Appointment { Id = fakeAppGuid,
                                Label = nationalDay,
                                Activity = string.Empty,
                                Date = dateSegmentAppointment.Key.DateSegment.Date,
                                Duration = 1439,
                                BeginTime = new TimeSpan(0, 0, 0),
                                EndTime = new TimeSpan(23, 59, 0),
                                Color = AppointmentFace.Holiday,
                                MaxPatientNum = 0,
                                CalendarId = dateSegmentAppointment.Key.DateSegment.CalendarId,
                                Patients = new List<Patient>(),
                                Canceled = false,
                                Source = AppointmentSource.EBooking,
                                PresenceState = PresenceState.Unknown,
                            };

                            // Builds a new array instead of changing the existing one; Union also
                            // drops duplicates by equality.
                            var apps = dateSegmentAppointment.Appointments.Union(new[] { app }).ToArray();
                            dateSegmentAppointment.Appointments = apps;
                            // The key hash must follow the appointment list, otherwise a client
                            // comparing hashes would not notice the added holiday.
                            dateSegmentAppointment.Key.Hash = AppointmentsForDateSegmentRef.CalculateAppointmentsHash(apps);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels in storage first, then forwards only the id to the synchronizer.
        /// </summary>
        public void CancelAppointment(Guid AppointmentId, string reason)
        {
            base.CancelAppointment(AppointmentId, reason);
            if (externalCalendarSynchronizer != null)
            {
                externalCalendarSynchronizer.CancelAppointment(AppointmentId);
            }
        }


        /// <summary>
        /// Reads whether the manifest marks eservices as off for the database
        /// </summary>
        /// <returns>true - eservices are turned off</returns>
        public bool EServicesIsOff()
        {
            bool isOn = false;

            // check the manifest (cached)
            string value = GetValueFromManifest("eservices_off", true);
            // Only the exact lowercase string true counts; null, empty or any other spelling means
            // eservices are on.
            isOn = !String.IsNullOrEmpty(value) && value == "true";

            return isOn;
        }

        /// <summary>
        /// Marks eservices as off for the database in the manifest
        /// </summary>
        public void EServicesTurnOff()
        {
            // The cached value is revoked right after the write so the next cached read in
            // EServicesIsOff fetches the new value.
            SetValueInManifest("eservices_off", "true");
            cache.RevokeManifestValue(this.dbid, "eservices_off");
        }



        /// <summary>
        /// Runs a server-side script chosen by file name; only the parameters come from the caller,
        /// while the query text is taken from the server's own copy loaded by GetServiceScripts.
        /// </summary>
        public int ExecuteServiceScript(ServiceScript serviceScript)
        {
            // Matching is by exact ScriptFileName, which GetServiceScripts sets to the bare file
            // name without any folder path.
            var sc = GetServiceScripts().Where(sc1 => sc1.ScriptFileName == serviceScript.ScriptFileName).FirstOrDefault();
            int result = -1;
            if (sc != null)
            {
                // Copies the caller's parameters onto the server's script object before handing it
                // to the base executor.
                sc.Params = serviceScript.Params;
                result = base.ExecuteServiceScript(sc);
            }
            else
                throw new FileNotFoundException("Script nebyl nalezen na servri.");
            return result;
        }

        /// <summary>
        /// When patient activities are requested and the calendar has none, seeds a default
        /// activity, saves it and returns the re-read list.
        /// </summary>
        public ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity)
        {
            ActivityType[] activityTypes = base.GetActivityTypes(calenId, noPatActivity);
            if (!noPatActivity)
            {
                // Only the patient-activity branch seeds; a request with noPatActivity set returns
                // the base result unchanged, even if empty or null.
                if (activityTypes == null || activityTypes.Length == 0)
                {
                    var defaultActivity = ActivityType.GetDefaultActivity();
                    defaultActivity.CalendarId = calenId;
                    // Using the calendar id as the activity id gives each calendar at most one
                    // default activity.
                    defaultActivity.Id = defaultActivity.CalendarId; // jen zde nechame id=CalendarId

                    SetActivityType(defaultActivity, null);

                    // Re-reads through this same method so the returned array reflects what
                    // storage now holds.
                    activityTypes = GetActivityTypes(calenId, noPatActivity);
                }
            }
            return activityTypes;
        }

        public Appointment GetAppointmentById(Guid appointmentId)
        {
            return base.GetAppointmentById(appointmentId);
        }

        /// <summary>
        /// Turns change tickets into history rows, newest first; each ticket becomes either a
        /// parsed row or a placeholder row once parsing has failed.
        /// </summary>
        public List<HistoryData> GetAppointmentHistory(Guid appid, ChangeTicket[] changes, User[] users)
        {
            var result = new List<HistoryData>();
            Appointment app = GetAppointmentById(appid);

            if (app != null)
            {
                var cals = GetCalendars();
                var cats = GetCategories(LoginInfo.AisDbId);
                // One change manager is shared by all tickets; it carries state between calls, so
                // it is cleared after each parsed ticket.
                AppointmentChangeManager acdm = new AppointmentChangeManager(app, cals, cats);

                // A null change list yields an empty history rather than an exception.
                var sortChanges = changes != null ? changes.OrderByDescending(change => change.TimeStamp).ToArray() : new ChangeTicket[] { };

                bool parsingError = false;
                foreach (ChangeTicket change in sortChanges)
                {
                    // Author ids are stored as strings, so the numeric AisId is compared in string
                    // form; an unknown author gives an empty name. users must not be null when
                    // there are tickets.
                    User user = users.FirstOrDefault(u => u.AisId.ToString() == change.AuthorId);
                    String name = user != null ? user.Name : String.Empty;
                    var actionType = change.ActionType;
                    var timeStamp = change.TimeStamp;
                    var aisAuthUserId = change.AisAuthUserId;
                    var compName = change.CompName;

                    // parsingError never resets, so after the first failing ticket every remaining
                    // ticket gets a placeholder row without parsing.
                    if (!parsingError)
                    {
                        try
                        {
                            List<ChangeItem> items = new List<ChangeItem>();
                            // Change records are pipe-separated and empty fields are dropped
                            // before parsing.
                            string[] changeRecordItems = change.ChangeRecord.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            items = acdm.GetChanges(changeRecordItems, actionType);
                            var eventTypeChanges = acdm.EventTypeChanges;
                            String tt = acdm.ShortText;

                            // skip changes without fields
                            if ((eventTypeChanges == ProtocolType.Appointment) && (actionType == ActionType.Modify) && (items.Count == 0))
                            {
                                continue;
                            }

                            var description = acdm.Description;
                            // Clear must come after reading Description and ShortText and before
                            // the next ticket, or values from this ticket would carry over.
                            acdm.Clear();
                            result.Add(new HistoryData(name, timeStamp, eventTypeChanges, tt, items, actionType, description, aisAuthUserId, compName));
                            // Skips the placeholder row below, which is only meant for tickets
                            // that were not parsed.
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Chyba pri parsovani changelogu: " + ex.Message);
                            parsingError = true;
                        }
                    }
                    // Reached for the ticket whose parsing threw and for every later ticket.
                    result.Add(new HistoryData(name, timeStamp, "informace nejsou dostupné", aisAuthUserId, compName));

                }
            }
            return result;

        }

        /// <summary>
        /// Flattens the per-segment results in the order of dateSegments, with events already
        /// attached by GetAppointmentsForDateSegmentRefs.
        /// </summary>
        public Appointment[] GetAppointments(DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps)
        {
            return GetAppointmentsForDateSegmentRefs(dateSegments, aisUserId, includeDeletedApps).SelectMany(dateSegmentRefAppointment => dateSegmentRefAppointment.Appointments).ToArray();
        }

        public Appointment[] GetAppointmentsByXml(XmlElement xmlParam, int aisUserId)
        {
 	         return base.GetAppointmentsByXml(xmlParam, aisUserId);
        }

        /// <summary>
        /// Returns the cached categories for the database, loading and caching them on a miss; an
        /// empty database is seeded with the default set first.
        /// </summary>
        public Category[] GetCategories(Guid dbid)
        {
            Category[] categories = cache.GetCategories(dbid);
            if (categories == null)
            {
                categories = base.GetCategories(dbid);
                // An empty result means a fresh database; defaults are written under the current
                // user and then read back so cached values match storage.
                if (categories.Length == 0)
                {
                    // a new database starts with the default categories
                    SetCategories(Category.GetDefaultCateries(false), null, LoginInfo.AisUserId, LoginInfo.CompName);
                    categories = base.GetCategories(dbid);
                }
                cache.SetCategories(categories, dbid);
            }

            // ToArray returns a copy, so a caller changing the returned array does not change the
            // cached one.
            return categories.ToArray();
        }

        /// <summary>
        /// Converts the cached global activity definitions into ClickDoc activity definitions.
        /// </summary>
        public ClickDocActivityDef[] GetClickDocActivities()
        {
            GlobalActivityDef[] activities = GetGlobalActivities();
            return GetClickDocActivities(activities);
        }

        /// <summary>
        /// Loads full appointments for the ids DMSRawNew reports as dirty for the given ClickDoc
        /// calendars.
        /// </summary>
        public Appointment[] GetClickDocDirtyAppointments(Guid[] clickDocCalendars)
        {
            Queue<Appointment> result = new Queue<Appointment>();
            foreach (AppointmentId appId in DMSRawNew.GetClickDocDirtyAppointmentIds(clickDocCalendars))
            {
                // Ids without a value are skipped; whatever GetAppointmentById returns for the
                // others is queued as is.
                if (appId.id.HasValue)
                {
                    Appointment app = GetAppointmentById(appId.id.Value);

                    result.Enqueue(app);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the config for a database, user and computer, keyed in the cache by all three;
        /// on a miss it is read under configLock and cached.
        /// </summary>
        public XmlElement GetConfig(Guid dbId, string userId, string computerName)
        {
            Trace.WriteLineIf(ssIntfVerbose.Enabled, String.Format("[{0}]|+GetConfig|{1}|{2}|{3}|{4}", ssIntfVerbose.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbId, userId, computerName));
            XmlElement config = null;

            // Cache hit returns without taking configLock.
            config = cache.GetConfig(dbId, userId, computerName);

            if (config == null)
            {
                try
                {
                    // getConfigRaw takes only user and computer; dbId serves as part of the cache
                    // key here.
                    lock (configLock)
                    {
                        config = getConfigRaw(userId, computerName);
                    }
                }
                catch (ArgumentException)
                {
                    throw;
                }

                // The raw result is cached even when it is null.
                cache.SetConfig(dbId, userId, computerName, config);
            }

            Trace.WriteLineIf(ssIntfVerbose.Enabled, String.Format("[{0}]|-GetConfig|{1}|{2}|{3}|{4}|{5}", ssIntfVerbose.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbId, userId, computerName, config));
            return config;
        }

        /// <summary>
        /// Fills each interval's Appointments in place and returns the same objects in input order.
        /// </summary>
        public DateIntervalAppointments[] GetDateIntervalAppointments(DateIntervalAppointments[] intervalAppointments, int aisUserId)
        {
            Queue<DateIntervalAppointments> result = new Queue<DateIntervalAppointments>();
            foreach (var intervalAppointment in intervalAppointments)
            {
                var apps = GetDateIntervalAppointments(intervalAppointment);
                intervalAppointment.Appointments = apps;
                result.Enqueue(intervalAppointment);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Vraci emessage id nezrusenych (i odlozenych) SMS/Email pro zadanou sadu appointmentu. Pokud samotny appoitment nema nastaveno emessageId, pripoji se napr: "id1;id2;id3" pokud pro nej bylo odeslano vice sms/emailu
        /// </summary>
        /// <param name="appIds"></param>
        /// <returns></returns>
        public KeyValuePair<Guid, string>[] GetReminderEmessageIdsForAppointments(Guid[] appIds, KeyValuePair<Guid, DateTime>[] appsWithRequestForNextSMS, User[] users)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetReminderEmessageIdsForAppointments|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), string.Join(",", appIds)));
            Queue<KeyValuePair<Guid, string>> result = new Queue<KeyValuePair<Guid, string>>();
            Queue<Guid> appIdsToCheck = new Queue<Guid>();
            Queue<KeyValuePair<Guid, DateTime>> appsWithRequestForNextSMSToCheck = new Queue<KeyValuePair<Guid, DateTime>>();

            foreach (var appId in appIds)
            {
                string cachedEmessId;
                // When no entry matches, FirstOrDefault yields the default pair, which the next
                // check treats as no request.
                var app = appsWithRequestForNextSMS.Where(x => x.Key == appId).FirstOrDefault();

                // A default pair, empty Guid and minimum DateTime, means no next-SMS request for
                // this appointment.
                if (app.Equals(default(KeyValuePair<Guid, DateTime>)))
                {
                    if (cache.TryGetLastReminderEmessageIdsForAppointmentId(appId, out cachedEmessId))
                    {
                        result.Enqueue(new KeyValuePair<Guid, string>(appId, cachedEmessId));
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|cached|{1}|{2}", ssIntf.DisplayName, appId, cachedEmessId));
                    }
                    else
                    {
                        appIdsToCheck.Enqueue(appId);
                    }
                }
                else
                {
                    // The next-reminder cache is keyed by appointment and requested time, so the
                    // same appointment can have different cached answers for different times.
                    if (cache.TryGetNextReminderEmessageIdsForAppointmentId(appId, app.Value, out cachedEmessId))
                    {
                        result.Enqueue(new KeyValuePair<Guid, string>(appId, cachedEmessId));
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|cached(next)|{1}|{2}", ssIntf.DisplayName, appId, cachedEmessId));
                    }
                    else
                        appsWithRequestForNextSMSToCheck.Enqueue(app);
                }
            }

            if (appIdsToCheck.Count > 0)
            {
                // One batch query for all last-reminder misses; each answer is cached so the next
                // call for the same appointment is served from the cache.
                var emessageIdForNotCache = GetLastReminderEmessageIdsForAppointments(appIdsToCheck.ToArray(), users);
                foreach (var item in emessageIdForNotCache)
                {
                    result.Enqueue(item);
                    cache.SetLastReminderEmessageIdsForAppointmentId(item);
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|from db|{1}|{2}", ssIntf.DisplayName, item.Key, item.Value));
                }
            }

            if (appsWithRequestForNextSMSToCheck.Count > 0)
            {
                // Each answer carries the appointment id plus a tuple whose first item is the time
                // the reminder was cached under and whose third item is the emessage id.
                var emessageIdForNotCacheNext = GetNextReminderEmessageIdForAppointments(appsWithRequestForNextSMSToCheck.ToArray(), users);
                foreach (var item in emessageIdForNotCacheNext)
                {
                    var appId = item.Key;
                    var timeFrom = item.Value.Item1;
                    var timeTo = item.Value.Item2;
                    var emessId = item.Value.Item3;

                    var x = new KeyValuePair<Guid, string>(appId, emessId);

                    result.Enqueue(x);
                    // Both caches are filled, so a later call without a next-SMS request also
                    // finds this id in the last-reminder cache.
                    cache.SetLastReminderEmessageIdsForAppointmentId(x);
                    cache.SetNextReminderEmessageIdsForAppointmentId(appId, timeFrom, emessId);
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|from db(next)|{appId}|{timeFrom}|{emessId}");
                }
            }


            // The result order follows cache hits first, then last-reminder and next-reminder
            // storage answers, not the order of appIds.
            var resultArr = result.ToArray();
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetReminderEmessageIdsForAppointments|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), string.Join(",", resultArr.Select(e => string.Format("{0}:{1}", e.Key, e.Value)))));
            return resultArr;
        }

        /// <summary>
        /// Pages through an already loaded patient list. With no anchor it takes the first number
        /// items forward or the last number items backward; with an anchor whose fourth pipe field
        /// is pac_todo it takes items after or before the anchor; any other anchor gives an empty
        /// page.
        /// </summary>
        public List<PatientSearchItemData> GetFilteredPatientWithTasks(string anchor, int number, bool direction, PatientSearchItemData[] pacsWithTaskItemsData)
        {
            List<PatientSearchItemData> list = new List<PatientSearchItemData>();
            if (string.IsNullOrEmpty(anchor))
            {
                if (direction)
                    list.AddRange(pacsWithTaskItemsData.Take(number));
                else
                    list.AddRange(pacsWithTaskItemsData.Skip(Math.Max((pacsWithTaskItemsData.Length) - number, 0)).Take(number));
            }
            else if (anchor.Split('|').Length > 3 && anchor.Split('|')[3] == "pac_todo")
            {
                // counter ends at the anchor's index, or at the list length when the anchor is not
                // found, in which case a forward page is empty and a backward page ends at the
                // last item.
                int counter = 0;
                foreach (PatientSearchItemData pat in pacsWithTaskItemsData)
                {
                    if (pat.Anchor == anchor)
                        break;
                    counter++;
                }
                if (direction)
                    list.AddRange(pacsWithTaskItemsData.Skip(counter + 1).Take(number));
                else
                {
                    // An anchor at index 0 has nothing before it, so a backward page is empty.
                    if (counter != 0)
                    {
                        // Walks from the end and keeps up to number items below the anchor,
                        // nearest first. Example: counter 5, number 3 gives indices 4, 3, 2.
                        for (int i = pacsWithTaskItemsData.Length - 1; i >= 0; i--)
                        {
                            if (i < counter && list.Count < number)
                                list.Add(pacsWithTaskItemsData[i]);
                        }
                        // Restores list order, turning 4, 3, 2 into 2, 3, 4.
                        list.Reverse();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns queue data per appointment from the cache, loading and caching each miss; output
        /// order matches appIds.
        /// </summary>
        public G2QueueAppointment[] GetG2QueueAppointments(Guid[] appIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetG2QueueAppointments|{1}", ssIntf.DisplayName,  string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            Queue<G2QueueAppointment> result = new Queue<G2QueueAppointment>();
            foreach (Guid appId in appIds)
            {
                G2QueueAppointment cachedG2QueueApp = cache.GetG2QueueAppointment(appId);
                if (cachedG2QueueApp == null)
                {
                    G2QueueAppointment g2QueueApp = GetG2QueueAppointment(appId);
                    result.Enqueue(g2QueueApp);
                    // Whatever GetG2QueueAppointment returns is cached and returned as is.
                    cache.SetG2QueueAppointment(g2QueueApp);
                }
                else
                {
                  result.Enqueue(cachedG2QueueApp);  
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetG2QueueAppointments|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));			
            return result.ToArray();
        }

        /// <summary>
        /// Global activities are cached per database and sorted by label once, when the cache entry
        /// is built.
        /// </summary>
        public GlobalActivityDef[] GetGlobalActivities()
        {
            GlobalActivityDef[] activities = Cache.GetGlobalActivities(LoginInfo.AisDbId);
            if (activities == null)
            {
                EsActivityDef[] activityDefs = GetEsActivities();
                activities = GetGlobalActivities(activityDefs)
                            .OrderBy(g => g.Label)
                            .ToArray();

                Cache.SetGlobalActivities(LoginInfo.AisDbId, activities);
            }

            return activities;
        }


        /// <summary>
        /// Only appointment-type document types produce history; every other type returns an empty
        /// array, although change tickets are loaded in every case.
        /// </summary>
        public HistoryData[] GetHistoryDataBySource(Guid sourceId, DocType type, User[] users)
        {
            var hDataList = new List<HistoryData>();
            var changes = GetChangeTicketsBySource(sourceId);

            switch (type)
            {
                case DocType.eBooking_Appointment:
                case DocType.al:
                    hDataList = GetAppointmentHistory(sourceId, changes, users);
                    break;
            }

            return hDataList.ToArray();
        }

        /// <summary>
        /// Returns EBooking-sourced appointments from the given date that overlap another
        /// appointment in the same calendar on the same day.
        /// </summary>
        public Appointment[] GetOverlappedEsAppointments(DateTime dateTimeFrom)
        {
            Queue<Appointment> result = new Queue<Appointment>();
            Appointment[] esApps = GetAppointmentsByTypeFromDate(AppointmentSource.EBooking, dateTimeFrom);
            // One segment per calendar and date of the EBooking appointments, so other
            // appointments are loaded only for days that can overlap.
            DateSegmentRef[] dateSegs = esApps.Select(app => new DateSegmentRef { CalendarId = app.CalendarId, Date = app.Date }).Distinct().ToArray();

            // Goes through GetAppointments, so these lists come from the segment cache and carry
            // attached events.
            Appointment[] calendarApps = GetAppointments(dateSegs, LoginInfo.AisUserId, null);

            foreach (Appointment esApp in esApps)
            {
                // Candidates share the appointment's date and calendar and exclude the appointment
                // itself.
                Appointment[] overlapedApps = calendarApps.Where(a => a.Date == esApp.Date && a.CalendarId == esApp.CalendarId && a.Id != esApp.Id).ToArray();
                if (IntersectionExist(esApp, overlapedApps))
                {
                    result.Enqueue(esApp);
                }
            }

            return result.ToArray();
        }


        /// <summary>
        /// Uses the config of the logged-in user and computer.
        /// </summary>
        public PatientPresence[] GetPatientsPresence(string[] patientIds)
        {
            return GetPatientsPresence(patientIds, getConfig(LoginInfo.AisDbId, LoginInfo.AisUserId, LoginInfo.CompName));
        }


        /// <summary>
        /// Makes sure a default template exists for the print mode: if none carries the default
        /// label, one is built from an XML file, filled with an older header from the user config,
        /// persisted and appended to the result.
        /// </summary>
        public PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanType)
        {
            var res = base.GetPrintTemplates(printPlanType);

            var defaultTemplateString = "VALVIVEX šablona";
            // Labels compare case-insensitively, so a template saved with any casing of the
            // default label stops a new one from being created.
            if (!res.Any(pt => pt.Label.ToLower() == defaultTemplateString.ToLower()))
            {
                var tmpl = new PrintTemplate();
                tmpl.ID = Guid.Empty;
                tmpl.Label = defaultTemplateString;
                tmpl.Type = printPlanType;

                string itemTypeName = string.Empty;
                switch (printPlanType)
                {
                    case PrintPlanModeEnum.day:
                    case PrintPlanModeEnum.dayWithAllCalendars:
                    case PrintPlanModeEnum.LIST:
                        itemTypeName = "daily_print_template.xml";
                        break;
                    case PrintPlanModeEnum.month:
                        itemTypeName = "monthly_print_template.xml";
                        break;
                    case PrintPlanModeEnum.patientSummary:
                    case PrintPlanModeEnum.CUSTOM:
                        itemTypeName = "patient_print_template.xml";
                        break;
                    case PrintPlanModeEnum.patientSummaryEmbeded:
                        itemTypeName = "patientSummaryEmbeded_print_template.xml";
                        break;
                    case PrintPlanModeEnum.presenceSummary:
                        itemTypeName = "presence_print_template.xml";
                        break;
                    case PrintPlanModeEnum.ESSummary:
                        itemTypeName = "esSummary_print_template.xml";
                        break;
                    case PrintPlanModeEnum.week:
                        itemTypeName = "weekly_print_template.xml";
                        break;
                    default:
                        // Print modes without a template file keep the stored list unchanged and
                        // nothing is persisted.
                        return res; // no default template for this kind of print
                }

                // The file is looked up in a PlanPrint folder next to the running executable.
                string printPlanTypeXMLPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "PlanPrint", itemTypeName);
                XDocument xdocTemplate = null;

                // A file on disk takes precedence over the resource embedded in the assembly under
                // the same name.
                using (Stream fs = System.IO.File.Exists(printPlanTypeXMLPath) ? System.IO.File.OpenRead(printPlanTypeXMLPath)
                                                       : Assembly.GetExecutingAssembly().GetManifestResourceStream("EBookingServer.PlanPrint." + itemTypeName))
                {
                    xdocTemplate = XDocument.Load(fs);
                }
                // Must run before serialization so the injected header ends up in the stored
                // template text.
                InjectOldPrintHeader(printPlanType, xdocTemplate);
                tmpl.Template = xdocTemplate.ToString();


                // The object in the returned array is the same instance updated below, so the
                // caller gets the new ID and owner as well.
                res = new List<PrintTemplate>(res) { tmpl }.ToArray();

                tmpl.ID = Guid.NewGuid();
                tmpl.OwnerID = LoginInfo.AisAuthUserId;
                // Once persisted, later calls find the template by label and skip this branch.
                SetPrintTemplate(tmpl, true, false);
            }
            return res;
        }

        /// <summary>
        /// Loads all .sql service scripts from the scripts folder, or from the zip when the folder
        /// is missing; a file that fails to parse is logged and left out.
        /// </summary>
        public ServiceScript[] GetServiceScripts()
        {
            List<ServiceScript> result = new List<ServiceScript>();

            string serviceScriptsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, serviceScriptsFolderName);
            if (Directory.Exists(serviceScriptsFolder))
            {
                foreach (string filename in Directory.GetFiles(serviceScriptsFolder, "*.sql"))
                {
                    try
                    {
                        // Each script is read separately, so one failing file does not stop the
                        // others.
                        using (StreamReader sr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
                        {
                            ServiceScript ss = LoadServiceScriptFromOpenStream(sr, Path.GetFileName(filename));
                            result.Add(ss);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Chyba pri parsovani servisneho sql scriptu \n" + ex.Message);
                    }
                }

            }
            else
            {
                string serviceScriptsZipFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, serviceScriptsZipName);
                if (File.Exists(serviceScriptsZipFilePath))
                {
                    // Entries are enumerated through the input stream while their content is read
                    // through ZipFile, so the archive is opened twice.
                    ZipInputStream s = new ZipInputStream(File.OpenRead(serviceScriptsZipFilePath));
                    ZipFile zf = new ZipFile(new FileStream(serviceScriptsZipFilePath, FileMode.Open, FileAccess.Read));
                    ZipEntry scpriptFileEntry;
                    while ((scpriptFileEntry = s.GetNextEntry()) != null)
                    {
                        // The suffix check is case-sensitive, so an entry ending in .SQL is
                        // ignored.
                        if (scpriptFileEntry.Name.EndsWith(".sql"))
                        {
                            try
                            {
                                using (StreamReader sr = new StreamReader(zf.GetInputStream(scpriptFileEntry)))
                                {
                                    ServiceScript ss = LoadServiceScriptFromOpenStream(sr, scpriptFileEntry.Name);
                                    result.Add(ss);
                                }

                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("Chyba pri parsovani servisneho sql scriptu \n" + ex.Message);
                            }

                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the SMS ids that attachEventsToApps registered in the cache because their status
        /// was neither known on the server nor cached; the result can be null.
        /// </summary>
        public Guid[] GetSmsForStatusCheckOnClient(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetSmsForStatusCheckOnClient|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid));
            var ids = cache.GetSmsForStatusCheckOnClient(dbid);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetSmsForStatusCheckOnClient|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ids?.Length ?? 0));
            return ids;
        }


        public IEnumerable<EsAppointment> GetUnsynchronizedAppointments(XmlDocument doc, int aisUserId)
        {
            return base.GetUnsynchronizedAppointments(doc, aisUserId);
        }

        public AvatarDef[] GetUsersAvatars(string[] userids)
        {
            return base.GetUsersAvatars(userids);
        }

        /// <summary>
        /// Reads a manifest property, through the cache when usecache is set; a null from the cache
        /// counts as a miss and triggers a storage read.
        /// </summary>
        public string GetValueFromManifest(string propertyname, bool usecache)
        {
            string result = null;
            if (usecache)
            {
                result = cache.GetManifestValue(propertyname, this.dbid);
            }
            if (result == null)
            {
                // Runs on a miss and also whenever usecache is false, and in both cases the cache
                // is updated, so an uncached read also refreshes the cached value.
                result = GetValueFromManifest(propertyname);
                cache.SetManifestValue(propertyname, result, this.dbid);
            }
            return result;

        }

        public void MarkAppointmentAsClickDocSynchronized(Guid appointmentUid)
        {
            DMSRawNew.MarkAppointmentAsClickDocSynchronized(appointmentUid);
        }

        public void MarkAppointmentAsClickDocUnSynchronized(Guid appointmentUid)
        {
            DMSRawNew.MarkAppointmentAsClickDocUnSynchronized(appointmentUid);
        }

        /// <summary>
        /// Walks every appointment of every calendar and rewrites an EBooking appointment's patient
        /// id when the id derived from its first eservices request differs from the stored one.
        /// </summary>
        public void RemapAllEservicesPatientIds(G2ConnectorAdaptor adaptor)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RemapAllEservicesPatientIds|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            foreach (var calendarId in GetAllCalendars().Select(c => c.Id).ToArray())
            {
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|calendarId|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), calendarId));
                // The full DateTime range loads every appointment of the calendar.
                var intervalApps = new DateIntervalAppointments(calendarId, DateTime.MinValue, DateTime.MaxValue);
                foreach (var app in GetDateIntervalAppointments(intervalApps))
                {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|appointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), app.Id));
                    // Only the first patient and the first eservices appointment are considered,
                    // and both must be present along with a non-blank patient id.
                    if (app != null && app.Source == AppointmentSource.EBooking && app.Patients != null && app.Patients.Count > 0 && app.Patients[0] != null && !String.IsNullOrWhiteSpace(app.Patients[0].PatientAisId) && app.EsAppointments != null && app.EsAppointments.Count > 0 && app.EsAppointments[0] != null)
                    {
                        AppointmentRequest g2esApp = new AppointmentRequest(app.EsAppointments[0]);

                        // The patient id is read from the request only after ValidApp has run on
                        // it with the current login.
                        adaptor.ValidApp(g2esApp, LoginInfo);

                        // Reduces the composite id to the plain uid, the same form the stored
                        // patient id is compared against.
                        var patientId = DataToolbox.ExtractUIdFromComplexUIdGetString(g2esApp.PatientAisId);

                        if (!String.IsNullOrWhiteSpace(patientId) && !String.Equals(app.Patients[0].PatientAisId, patientId))
                        {

                            Trace.WriteLine(String.Format("repair needed: {0}|{1}", app.Id, app));
                            Trace.WriteLine(String.Format("oldpacid->newpacid|{0}|{1}->{2}", app.Id, app.Patients[0].PatientAisId, patientId));

                            // Writes only the patient id; the trace lines above record the old and
                            // new values.
                            UpdatePatientId(app.Id, patientId);

                        }
                        else
                        {
                            Trace.WriteLine(String.Format("repair NOT needed: {0}", app.Id));
                        }
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RemapAllEservicesPatientIds|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Saves with this instance's login and then forwards the saved appointment to the
        /// synchronizer; imports via SetAppointmentForImport skip the synchronizer.
        /// </summary>
        public void SetAppointment(Appointment app, Appointment origApp)
        {
            SetAppointmentForImport(app, origApp, LoginInfo);
            if (externalCalendarSynchronizer != null)
            {
                externalCalendarSynchronizer.SetAppointment(app);
            }
        }
        public void SetAppointmentForImport(Appointment app, Appointment origApp, ILoginInfo loginInfo)
        {
            // A null login or one that lacks the server-side interface falls back to this
            // instance's LoginInfo.
            SetAppointmentWithLoginInfo(app, origApp, (loginInfo as ILoginInfoServerSide2) ?? LoginInfo);
        }

        /// <summary>
        /// After saving, the calendar cache for the database is revoked so the next calendar read
        /// sees the change.
        /// </summary>
        public void SetCalendar(Calendar calen, Calendar origCalen, int aisUserId, string compName)
        {
            SetCalendar(calen, origCalen, LoginInfo.AisDbId, aisUserId, compName);
            cache.RevokeCalendars(LoginInfo.AisDbId);
        }

        /// <summary>
        /// Saves a config under configLock and always returns null; the config XML is traced only
        /// when the data switch is on.
        /// </summary>
        public object SetConfig(XmlElement config, string userId, string computerName, XmlElement originalConfig = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetConfig|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), this.dbid, userId, computerName, originalConfig));
            Trace.WriteLineIf(ssIntfData.Enabled, config.OuterXml);

            lock (configLock)
            {
                try
                {
                    SetConfigNew(config, userId, computerName, originalConfig);
                }
                catch (ArgumentException)
                {
                    throw;
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetConfig|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return null;

        }

        /// <summary>
        /// Records the event under the logged-in user.
        /// </summary>
        public LogEventInfo SetEvent(EventData payload)
        {
            return SetEvent(LoginInfo.AisUserId, payload);
        }

        /// <summary>
        /// Records the events under the logged-in user.
        /// </summary>
        public LogEventInfo[] SetEvents(EventData[] events)
        {
            return SetEvents(LoginInfo.AisUserId, events);
        }

        /// <summary>
        /// Reloads the appointment after the update so the synchronizer gets the stored state.
        /// </summary>
        public void SetPreappointmentToFalse(Guid appointmentUid)
        {
            base.SetPreappointmentToFalse(appointmentUid);
            if (externalCalendarSynchronizer != null)
            {
                var app = GetAppointmentById(appointmentUid);
                externalCalendarSynchronizer.SetPreappointmentToFalse(app);
            }
        }

        /// <summary>
        /// Stores SMS statuses reported for a database in the cache, then reloads the appointments
        /// those SMS events belong to and runs attachEventsToApps so the new statuses are turned
        /// into stored events.
        /// </summary>
        public void SetSmsStatusesOnClient(Guid dbid, EmessageEventDoc[] smsStatusDocs)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetSmsStatusesOnClient|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, smsStatusDocs != null ? string.Join(",", smsStatusDocs.Select(doc => doc.Id)) : string.Empty));

            if (smsStatusDocs != null)
            {
                foreach (var smsStatDoc in smsStatusDocs)
                {
                    // A null status or any status other than 0 after trimming is stored with the
                    // flag true; for example a status of space, 0, space gives false.
                    var statusTrueSet = smsStatDoc.Status == null || smsStatDoc.Status.Trim() != "0";
                    cache.SetSmsStatusOnClient(dbid, smsStatDoc, statusTrueSet);
                }

                var idSmses = smsStatusDocs.Select(doc => doc.Id).ToArray();
                // Events are looked up by the SMS ids, which are also the event ids.
                var events = GetEvents(idSmses);


                if (events != null && events.Length != 0)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|SetSmsStatusesOnClient - events|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), string.Join(",", events.Select(a => a.Id))));

                    // Only events attached to appointments are followed, and each appointment is
                    // loaded once.
                    var appIds = events.Where(ev => ev.SourceType == "appointment").Select(ev => ev.SourceId).Distinct().ToArray();

                    var apps = new List<Appointment>();

                    foreach (var appId in appIds)
                    {
                        var fApp = GetAppointmentById(appId);
                        if (fApp != null)
                            apps.Add(fApp);
                    }

                    if (apps.Count > 0)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|SetSmsStatusesOnClient - attachEventsToApps - appointments|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), string.Join(",", apps.Select(a => a.Id))));
                        // The enriched appointments are not returned; what remains are the events
                        // attachEventsToApps writes through SetEvents.
                        attachEventsToApps(apps.ToArray());
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetSmsStatusesOnClient|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Dispatches a raw streamed call: the request is read from input with
        /// DataContractSerializer, handed to the matching overload, and the response is written to
        /// result, which is then rewound so the caller reads it from the start.
        /// </summary>
        public void StreamedInvoke(StreamedInvokes soapAction, Stream input, Stream result, out LogEventInfo[] logEventInfos, User[] users)
        {
            // Stays null for GetEventsBySource and for any action not handled below, in which case
            // result is also left untouched.
            logEventInfos = null;

           switch (soapAction)
            {
                case StreamedInvokes.SetEvent:
                    CallRequest<EventData> setEventBinding = (CallRequest<EventData>)new DataContractSerializer(typeof(CallRequest<EventData>)).ReadObject(input);
                    var setEventBindingResult = SetEvent(setEventBinding.Context, setEventBinding.Payload, out var logEventInfo);
                    logEventInfos = new[] { logEventInfo };
                    // The response is serialized with its runtime type, so any subtype the
                    // overload returns is written as that subtype.
                    new DataContractSerializer(setEventBindingResult.GetType()).WriteObject(result, setEventBindingResult);
                    // result must be seekable; it is rewound to position 0 after writing.
                    result.Seek(0, SeekOrigin.Begin);
                    break;


                case StreamedInvokes.SetEvents:
                    CallRequest<SetEventRequests> setEventsBinding = (CallRequest<SetEventRequests>)new DataContractSerializer(typeof(CallRequest<SetEventRequests>)).ReadObject(input);
                    var setEventsBindinResponse = SetEvents(setEventsBinding.Context, setEventsBinding.Payload, out logEventInfos);
                    new DataContractSerializer(setEventsBindinResponse.GetType()).WriteObject(result, setEventsBindinResponse);
                    result.Seek(0, SeekOrigin.Begin);
                    break;


                case StreamedInvokes.GetEventsBySource:
                    CallRequest<GetEventsBySourceRequest> getEventsBySourceRequest = (CallRequest<GetEventsBySourceRequest>)new DataContractSerializer(typeof(CallRequest<GetEventsBySourceRequest>)).ReadObject(input);
                    var getEventsBySourceResponse = GetEventsBySource(getEventsBySourceRequest.Context, getEventsBySourceRequest.Payload, users);
                    new DataContractSerializer(getEventsBySourceResponse.GetType()).WriteObject(result, getEventsBySourceResponse);
                    result.Seek(0, SeekOrigin.Begin);
                    break;
        }


        }

        /// <summary>
        /// Reloads the appointment after the storage change so the synchronizer gets the restored
        /// state.
        /// </summary>
        public void UnCancelAppointment(Guid appointmentId)
        {
            base.UnCancelAppointment(appointmentId);
            if (externalCalendarSynchronizer != null)
            {
                var app = GetAppointmentById(appointmentId);
                externalCalendarSynchronizer.UnCancelAppointment(app);
            }
        }

        /// <summary>
        /// Replaces each appointment's patient list: known patients are swapped for their richer
        /// version matched by PatientAisId, and the contacts read from the appointment's eservices
        /// data are added to each patient.
        /// </summary>
        public void UpdateAppointmentsPatients(Appointment[] apps, Patient[] richPacients)
        {
            foreach (Appointment app in apps)
            {
                List<Patient> newPatientsList = new List<Patient>();
                if (app.Patients != null && app.Patients.Count > 0)
                {
                    foreach (Patient pac in app.Patients)
                    {
                        Patient richPac = richPacients.FirstOrDefault(p => p.PatientAisId == pac.PatientAisId);
                        // Falls back to the appointment's own patient object when no richer one
                        // matches.
                        Patient patToUpdate = richPac != null ? richPac : pac;

                        if (patToUpdate != null && patToUpdate.Contacts == null)
                        {
                            patToUpdate.Contacts = new List<Contact>();
                        }

                        // The same contacts are appended to every patient of the appointment.
                        foreach (Contact con in EservicesToolbox.ReadContactsFromEsAppointment(app))
                        {
                            patToUpdate.Contacts.Add(con);
                        }
                        newPatientsList.Add(patToUpdate);
                    }
                }
                else
                {
                    // An appointment without patients gets an anonymous patient only when its
                    // eservices data yields at least one contact; otherwise its list ends up
                    // empty.
                    Patient patToUpdate = new Patient();
                    patToUpdate.Contacts = new List<Contact>();
                    foreach (Contact con in EservicesToolbox.ReadContactsFromEsAppointment(app))
                    {
                        patToUpdate.Contacts.Add(con);
                    }
                    if (patToUpdate.Contacts.Count > 0)
                    {
                        newPatientsList.Add(patToUpdate);
                    }
                }
                app.Patients = newPatientsList;
            }
        }

        /// <summary>
        /// Makes sure each user with role V, L or Z has a calendar, then marks every calendar whose
        /// owner is among the given users as a User resource and all others as Room, saving only
        /// calendars whose type changed.
        /// </summary>
        public void UpdateCalendarList(User[] g2Users, Guid dbid, int aisUserId, string compName)
        {
            List<Calendar> cachedCalendars = new List<Calendar>(GetCalendars(dbid));
            List<User> users = new List<User>(g2Users); 

            foreach (var u in users)
            {
                Calendar cal=null;
                // Only these three roles get a calendar created; users of other roles still count
                // as owners in the loop below.
                if (u.Role == "V" || u.Role == "L" || u.Role == "Z")
                {   
                    cal = FindCalendarByUser(cachedCalendars, u.AisId);
                    if (cal == null)
                    {
                        cal = CreateUserCalendar(aisUserId, compName, u);
                        // Adding the new calendar to the local list keeps a second user entry with
                        // the same AisId from creating another one.
                        cachedCalendars.Add(cal);
                    }
                }
            }

            foreach (var c in cachedCalendars)
            {
                bool ret = false;
                // The owner id has the form database id, underscore, user id, as built by
                // CreateUserCalendar; a value the helper cannot read gives null and the calendar
                // becomes Room.
                var auid = DataToolbox.ExtractUIdFromComplexUId(c.OwnerAisId);
                if (auid != null)
                {
                    ret = users.Any(u=> u.AisId == auid.Value);
                }
                ResourceType rt = c.ResourceType;
                if (ret)
                {
                    c.ResourceType = ResourceType.User;
                }
                else
                {
                    c.ResourceType = ResourceType.Room;
                }
                // Newly created calendars are already User and their owner is in the list, so they
                // are not saved a second time.
                if (rt != c.ResourceType)
                {
                    SetCalendar(c, null, this.dbid, aisUserId,compName);
                }
            }
        }

        /// <summary>
        /// Attaches permissions to each authorized user; a user with no stored permissions gets
        /// full permissions, which are saved first.
        /// </summary>
        public void UpdateUsersPermissions(AuthorizedUser[] g2AuthUsers)
        {
            UserPermissionsCacheWrapper[] userPermissions = cache.GetAllUserPermissions(this.dbid);
            if (userPermissions == null)
            {
                // On a cache miss all permissions for the database are loaded once and cached.
                userPermissions = GetAllUserPermissions();
                cache.SetAllUserPermissions(userPermissions, this.dbid);
            }
            foreach (AuthorizedUser user in g2AuthUsers)
            {
                UserPermissions permissions = null;
                UserPermissionsCacheWrapper perms = userPermissions.Where(u => u.AuthUserId == user.AuthUserId).FirstOrDefault();

                if (perms == null)
                {
                    permissions = UserPermissions.GetFullPermissions();
                    SetUserPermissions(user.AuthUserId, permissions);
                }
                else
                {
                    permissions = perms.UserPerm;
                }

                user.Permissions = permissions;
            }
        }

        /// <summary>
        /// Maps eservices appointment uids to appointment ids; an empty input returns an empty map
        /// without querying storage.
        /// </summary>
        internal IDictionary<string, Guid> GetAppointmentsByEs(string[] appointmentUids)
        {
            IDictionary<string, Guid> result;
            if (appointmentUids.Length != 0)
            {
            // ToDictionary throws when the same uid comes back twice, and Value throws when an
            // appointment id is null.
            result = DMSRawNew.GetAppointmentsByEs(appointmentUids).ToDictionary(map => map.vxappointmentuid, map => map.appointment_id.Value);
            }
            else
            {
                result = new Dictionary<string, Guid>();
            }
            return result;
        }

        /// <summary>
        /// Builds the appointment list and hash for each date segment. Requests that include
        /// deleted appointments always read storage and never touch the cache; other requests use
        /// the per-segment cache and fill it on a miss.
        /// </summary>
        internal DateSegmentRefAppointments[] GetAppointmentsForDateSegmentRefs(DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps)
        {
            Queue<DateSegmentRefAppointments> result = new Queue<DateSegmentRefAppointments>();
            if (includeDeletedApps.HasValue && includeDeletedApps.Value)
            {
                foreach (var dateSegmentRef in dateSegments)
                {
                    // Events and task events are attached before the lists are wrapped, so the
                    // hash is computed over the enriched appointments.
                    Appointment[] apps = GetAppointmentsForDateSegmentRef(dateSegmentRef, includeDeletedApps);
                    attachEventsToApps(apps);
                    attachTodoTaskEventsToApps(apps);

                    AppointmentsForDateSegmentRef appointmentsForDateSegmentRef = new AppointmentsForDateSegmentRef(apps);
                    DateSegmentRefAppointments dateSegmentRefAppointments = setDSRAProperties(dateSegmentRef, appointmentsForDateSegmentRef);
                    result.Enqueue(dateSegmentRefAppointments);
                }
            }
            else
            {
                foreach (var dateSegmentRef in dateSegments)
                {
                    // A cache hit returns the events as they were when the entry was built;
                    // attachEventsToApps is not run again for it.
                    AppointmentsForDateSegmentRef appointmentsForDateSegmentRef = cache.GetAppointmentsForDateSegmentRef(dateSegmentRef);
                    if (appointmentsForDateSegmentRef == null)
                    {
                        Appointment[] apps = GetAppointmentsForDateSegmentRef(dateSegmentRef, includeDeletedApps);

                        attachEventsToApps(apps);
                        attachTodoTaskEventsToApps(apps);
                        appointmentsForDateSegmentRef = new AppointmentsForDateSegmentRef(apps);
                        // Only lists without deleted appointments are cached, so a request
                        // including deleted ones never changes what normal requests see.
                        cache.SetAppointmentsForDateSegmentRef(dateSegmentRef, appointmentsForDateSegmentRef);
                    }
                    DateSegmentRefAppointments dateSegmentRefAppointments = setDSRAProperties(dateSegmentRef, appointmentsForDateSegmentRef);
                    result.Enqueue(dateSegmentRefAppointments);
                }
            }
            return result.ToArray();
        }

        internal Appointment[] GetAppointmentsWithUnknownPatient(Guid[] calendars, bool IncludeFutureApps)
        {
            // Queries storage directly, without the cache or event enrichment.
            return DMSRawNew.GetAppointmentsWithUnknownPatient(calendars,IncludeFutureApps);
        }

        public Appointment[] GetAppointmentsWithUnknownPatientFilter(Guid[] calendars, DateTime fromDate, DateTime toDate)
        {
            // Queries storage directly, without the cache or event enrichment.
            return DMSRawNew.GetAppointmentsWithUnknownPatientFilter(calendars, fromDate, toDate);
        }

        /// <summary>
        /// Loads the full appointments for the ids DMSRawNew reports as dirty for eservices; ids
        /// without a value are skipped.
        /// </summary>
        internal Appointment[] GetEsDirtyAppointments()
        {
            Queue<Appointment> result = new Queue<Appointment>();

            foreach (AppointmentId appId in DMSRawNew.GetEsDirtyAppointmentIds())
            {
                if (appId.id.HasValue)
                {
                    Appointment app = GetAppointmentById(appId.id.Value);
                    result.Enqueue(app);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Loads the full appointments for the pre-appointment ids DMSRawNew returns; ids without a
        /// value are skipped.
        /// </summary>
        internal Appointment[] GetPreAppointments()
        {
            Queue<Appointment> result = new Queue<Appointment>();

            foreach (AppointmentId appId in DMSRawNew.GetPreAppointments())
            {
                if (appId.id.HasValue)
                {
                    Appointment app = GetAppointmentById(appId.id.Value);
                    result.Enqueue(app);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// User redirects are cached globally, not per database; the returned array is a copy.
        /// </summary>
        internal UserRedirect[] GetUserRedirects()
        {
            UserRedirect[] users = cache.GetUserRedirects();
            if (users == null)
            {
                users = base.GetUserRedirects();
                cache.SetUserRedirects(users);
            }
            return users.ToArray();
        }

        /// <summary>
        /// Returns unresolved tasks in the date range that either have no calendars or share one
        /// with the given calendars.
        /// </summary>
        internal ToDoTask[] GetValidTasksByCalsAndDates(Guid[] calendars, DateTime? startDate, DateTime? endDate)
        {
            // Example: both dates null gives today at midnight through DateTime.MaxValue.
            DateTime startDateValue = startDate ?? DateTime.Now.Date;
            DateTime endDateValue = endDate ?? DateTime.MaxValue;

            return GetToDoTasks(startDateValue, endDateValue)
                .Where(t => (string.IsNullOrEmpty(t.ResolutionType) || t.ResolutionType == "NONE")
                && (t.Calendars == null || t.Calendars.Length == 0 || t.Calendars.Intersect(calendars).Any())).ToArray();
        }


        internal void UpdateEsAppointment(Guid id, AppointmentRequest[] appointmentRqs)
        {
            // Every request must actually be an AppointmentReceipt, otherwise the cast throws
            // InvalidCastException before anything is written.
            var rqNodes = appointmentRqs.Select(rq => ((AppointmentReceipt)rq).Element).ToArray();
            DMSRawNew.UpdateEsAppointment(id, rqNodes);
        }

        /// <summary>
        /// Enabled by default; it controls the entry, exit and step trace lines of most methods and
        /// is named after the class in lower case.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(DataManagerServerImpl).Name.ToLowerInvariant(), String.Format("Protokoluje rozhranni {0}", typeof(DataManagerServerImpl).ToString()), "1");
        /// <summary>
        /// Disabled by default; its name is the class name in lower case with Data appended, and it
        /// controls tracing of full config XML in SetConfig.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntfData = new System.Diagnostics.BooleanSwitch(String.Format("{0}Data", typeof(DataManagerServerImpl).Name.ToLowerInvariant()), String.Format("Protokoluje rozhranni {0} Data", typeof(DataManagerServerImpl).ToString()), "0");
        /// <summary>
        /// Disabled by default; its name ends in Verbose and it controls tracing in GetConfig,
        /// which runs for every Config access.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntfVerbose = new System.Diagnostics.BooleanSwitch(String.Format("{0}Verbose", typeof(DataManagerServerImpl).Name.ToLowerInvariant()), String.Format("Protokoluje rozhranni {0} Verbose", typeof(DataManagerServerImpl).ToString()), "0");

        /// <summary>
        /// For each status document with status 0, stamps the matching stored event with the
        /// document date, switches its type through a fixed mapping, and queues it for update.
        /// </summary>
        private static void filterNewData(EventData[] appEventsAll, EmessageEventDoc[] eventsSmsTrueStatus, Queue<EventData> evsToDelete, Queue<EventData> evsToUpdate)
        {
            foreach (var evDocItem in eventsSmsTrueStatus)
            {
                // Only status 0 after trimming is processed; other statuses leave the event as it
                // is.
                if (evDocItem.Status.Trim().ToLower() == "0")
                {
                    var eventItem = appEventsAll.Where(x => x.Id == evDocItem.Id).FirstOrDefault();
                    if (eventItem != null)
                    {
                        eventItem.Time = evDocItem.Date.ToString();
                        // Each source type in this table is listed among the preview types in
                        // attachEventsToApps, and each target type among the really-sent types, so
                        // an updated event is treated as really sent afterwards; an unlisted type
                        // gets the same target as the last case.
                        switch (eventItem.EventTypeId.ToString())
                        {
                            case "496d2a4d-2b84-4018-8f53-09d2e0463192":
                                eventItem.EventTypeId = Guid.Parse("a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96");
                                break;
                            case "a67ca977-1b1c-4d93-839a-f23341057d94":
                                eventItem.EventTypeId = Guid.Parse("269a0a20-a3f0-4e5f-9210-d3d241d72253");
                                break;
                            case "9c0661df-ee41-4ffb-840e-b69208f8815c":
                                eventItem.EventTypeId = Guid.Parse("9376ae75-7627-4e9e-9572-d1b9f660b527");
                                break;
                            case "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f":
                                eventItem.EventTypeId = Guid.Parse("5922c5d9-4e94-40f4-93c7-8e91af65469d");
                                break;
                            case "837b15a9-f6fa-43da-9157-589418dbb0f9":
                                eventItem.EventTypeId = Guid.Parse("9daa6e88-2943-4f2c-985e-faa485c6d421");
                                break;
                            case "d41e19f3-6ce6-48eb-9e96-73352a1880a9":
                                eventItem.EventTypeId = Guid.Parse("68eb9273-0595-4f41-ab22-d0d17507b529");
                                break;
                            default:
                                eventItem.EventTypeId = Guid.Parse("68eb9273-0595-4f41-ab22-d0d17507b529");
                                break;
                        }
                    }
                    evsToUpdate.Enqueue(eventItem);
                }
            }
        }

        /// <summary>
        /// For each delivered SMS with a reply id and reply text, creates a reply event on the same
        /// source as the original outgoing event, unless an event with that reply id already exists
        /// among the reply types for that source.
        /// </summary>
        private static void filterNewSmsDataWithResponse(EventData[] appEventsAll, EmessageEventDoc[] eventsSmsTrueStatusWithResponse, Queue<EventData> evsToUpdate)
        {
            foreach (var evDocItem in eventsSmsTrueStatusWithResponse)
            {
                if (evDocItem.Status.Trim().ToLower() == "0" && evDocItem.ReplySmsId != Guid.Empty && !string.IsNullOrWhiteSpace(evDocItem.ReplySmsResult))
                {
                    var originalSmsOutEvent = appEventsAll.FirstOrDefault(ev => ev.Id == evDocItem.Id);
                    if (originalSmsOutEvent != null)
                    {
                        // These three ids are the reply types listed in attachEventsToApps and
                        // used for the new events below.
                        var sourceApp = appEventsAll.Where(ev => (ev.EventTypeId.ToString() == "4af436a5-d3d1-4f2a-983d-25bf9013dfe1" ||
                                                                ev.EventTypeId.ToString() == "4f789e78-e6a6-43d7-a684-574be75a469a" ||
                                                                ev.EventTypeId.ToString() == "42347164-5abf-4a24-8050-8e0024c20849") &&
                                                                ev.SourceId == originalSmsOutEvent.SourceId).ToArray();

                        if (sourceApp.Length == 0)
                        {
                            EventData smsInEvent = new EventData();
                            var reply = evDocItem.ReplySmsResult.Trim().ToLower();
                            // The reply is classified by its first character, 0, 1 or 2; any other
                            // reply creates no event.
                            if (reply.StartsWith("0"))
                                smsInEvent.EventTypeId = new Guid("4f789e78-e6a6-43d7-a684-574be75a469a");
                            else if (reply.StartsWith("1"))
                                smsInEvent.EventTypeId = new Guid("4af436a5-d3d1-4f2a-983d-25bf9013dfe1");
                            else if (reply.StartsWith("2"))
                                smsInEvent.EventTypeId = new Guid("42347164-5abf-4a24-8050-8e0024c20849");
                            else
                                continue;

                            // Using the reply SMS id as the event id is what lets the check above
                            // recognise an already stored reply.
                            smsInEvent.Id = evDocItem.ReplySmsId;
                            smsInEvent.SourceType = "appointment";
                            smsInEvent.SourceId = originalSmsOutEvent.SourceId;
                            smsInEvent.Time = evDocItem.ReplySmsDate.ToString();
                            evsToUpdate.Enqueue(smsInEvent);
                        }
                        else if (!sourceApp.Any(ev => ev.Id == evDocItem.ReplySmsId))
                        {
                            EventData smsInEvent = new EventData();
                            var reply = evDocItem.ReplySmsResult.Trim().ToLower();
                            if (reply.StartsWith("0"))
                                smsInEvent.EventTypeId = new Guid("4f789e78-e6a6-43d7-a684-574be75a469a");
                            else if (reply.StartsWith("1"))
                                smsInEvent.EventTypeId = new Guid("4af436a5-d3d1-4f2a-983d-25bf9013dfe1");
                            else if (reply.StartsWith("2"))
                                smsInEvent.EventTypeId = new Guid("42347164-5abf-4a24-8050-8e0024c20849");
                            else
                                continue;

                            smsInEvent.Id = evDocItem.ReplySmsId;
                            smsInEvent.SourceType = "appointment";
                            smsInEvent.SourceId = originalSmsOutEvent.SourceId;
                            smsInEvent.Time = evDocItem.ReplySmsDate.ToString();
                            evsToUpdate.Enqueue(smsInEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first calendar whose owner uid equals the user id, or null when none
        /// matches.
        /// </summary>
        private static Calendar FindCalendarByUser(List<Calendar> calendars, int id)
        {
            Calendar result = null;
            
            foreach (Calendar c in calendars)
            {
                var uid = DataToolbox.ExtractUIdFromComplexUId(c.OwnerAisId);
                if (uid != null && uid == id)
                {
                    result = c;
                    break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Enriches appointments with SMS events in two passes. First, preview-sent events whose
        /// status is 0 on the emessage server or in the client-reported cache become really-sent
        /// events, are saved, and replace each appointment's Events. Then really-sent events from
        /// the last 30 days are checked for replies, and new reply events are saved and appended.
        /// </summary>
        private void attachEventsToApps(Appointment[] apps)
        {
            if (apps != null && apps.Length != 0)
            {
                var appIds = apps.Select(app => app.Id).ToArray();

                // Event types counted as really sent; filterNewData maps preview types onto
                // members of this list.
                string[] eventTypesReallySent = new string[] {
                    "a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96",
                    "269a0a20-a3f0-4e5f-9210-d3d241d72253",
                    "9376ae75-7627-4e9e-9572-d1b9f660b527",
                    "6897774c-a14e-4d3e-a3d3-303f84133020",
                    "5922c5d9-4e94-40f4-93c7-8e91af65469d",
                    "9daa6e88-2943-4f2c-985e-faa485c6d421",
                    "68eb9273-0595-4f41-ab22-d0d17507b529",
                    "8f6c8567-2cf3-415e-929e-f6cfc13156d1"
                };

                // Preview event types whose real delivery status is still to be looked up; these
                // are the keys of the mapping in filterNewData.
                string[] eventTypesPreviewSent = new string[] {
                    "496d2a4d-2b84-4018-8f53-09d2e0463192",
                    "a67ca977-1b1c-4d93-839a-f23341057d94",
                    "9c0661df-ee41-4ffb-840e-b69208f8815c",
                    "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f",
                    "837b15a9-f6fa-43da-9157-589418dbb0f9",
                    "d41e19f3-6ce6-48eb-9e96-73352a1880a9"
                };
                // Reply event types; filterNewSmsDataWithResponse creates events of exactly these
                // types.
                string[] eventTypesResponseAfterRealySent = new string[] {
                    "4af436a5-d3d1-4f2a-983d-25bf9013dfe1",
                    "4f789e78-e6a6-43d7-a684-574be75a469a",
                    "42347164-5abf-4a24-8050-8e0024c20849" };

                // Loaded once and used for all lookups below, including finding the original event
                // in the filter methods.
                var events = GetAppointmentsEvents(appIds);
                var reallySentEventsDB = events.Where(x => eventTypesReallySent.Contains(x.EventTypeId.ToString())).ToList();

                // Events og SMS, které jsou eSlotem odeslány a SMSBrána je nastaví stav doručeno/nedoručeno
                var previewSentEvents = events.Where(x => (eventTypesPreviewSent.Contains(x.EventTypeId.ToString())));

                var reallySentEventsFromSmsBrana = events.Where(x => eventTypesResponseAfterRealySent.Contains(x.EventTypeId.ToString())).ToList();
                // Stays null when there are no preview events or the server call throws.
                EmessageEventDoc[] eventsSmsTrueStatus = null;
                
                // načteme jestvující statusy z smsbrana
                if (previewSentEvents != null && previewSentEvents.Count() > 0)
                {
                    EBookingServer.client.eMessage.EmessageServer localeMsrv = new EBookingServer.client.eMessage.EmessageServer();
                    try
                    {
                        var idSmsList = previewSentEvents.Select(x => x.Id).ToArray();
                        eventsSmsTrueStatus = localeMsrv.GetEventsSmsTrueStatus(idSmsList, LoginInfo);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                    }

                }

                Queue<EventData> evsToDelete = new Queue<EventData>();
                Queue<EventData> evsToUpdate = new Queue<EventData>();

                if (eventsSmsTrueStatus != null)
                {
                    filterNewData(events, eventsSmsTrueStatus, evsToDelete, evsToUpdate);
                }

                if (previewSentEvents != null && previewSentEvents.Count() > 0)
                {
                    var eventsSentSmsTrueStatusFromServerKeys = previewSentEvents.Select(ev => ev.Id);
                    // With no server answer every preview id counts as missing from the server and
                    // is looked up in the cache.
                    var eventsSentSmsTrueStatusFromServerValues = (from ss in eventsSmsTrueStatus ?? Enumerable.Empty<EmessageEventDoc>() select ss.Id);
                    var notInFromServer = eventsSentSmsTrueStatusFromServerKeys.Except(eventsSentSmsTrueStatusFromServerValues);


                    var eventsSmsTrueStatus2 = new Queue<EmessageEventDoc>();

                    foreach (var eItem in notInFromServer)
                    {
                        EmessageEventDoc trueStatus;
                        // The cached statuses come from SetSmsStatusesOnClient; a miss is
                        // registered so GetSmsForStatusCheckOnClient returns the id.
                        if (cache.TryGetSmsStatusOnClient(this.dbid, eItem, out trueStatus))
                        {
                            eventsSmsTrueStatus2.Enqueue(trueStatus);
                        }
                        else
                        {
                            cache.SetSmsForStatusCheckOnClient(this.dbid, eItem);
                        }
                    }

                    if (eventsSmsTrueStatus2.Count > 0)
                    {
                        filterNewData(events, eventsSmsTrueStatus2.ToArray(), evsToDelete, evsToUpdate);
                    }
                }

                if (evsToUpdate.Count > 0)
                {
                    reallySentEventsDB.AddRange(evsToUpdate);
                    // Saved with user id 0, and appended to the in-memory list so the appointments
                    // get them without reloading.
                    SetEvents(0, evsToUpdate.ToArray());
                }

                // Saved with user id 0 when anything was queued.
                if (evsToDelete.Count > 0)
                {
                    SetEvents(0, evsToDelete.ToArray());
                }

                foreach (var app in apps)
                {
                    // Apps with really-sent events get their Events replaced by that set; apps
                    // without keep their Events unchanged.
                    var expr = reallySentEventsDB.Where(ev => ev.SourceId == app.Id);
                    if (expr != null && expr.Count() > 0)
                    {
                        app.Events = expr.ToArray();
                    }
                }

                var respAfterSendSmsDocs = new EmessageEventDoc[] { };
                var rawEventIdsForSmsReplyCheck = new Guid[] { };

                if (reallySentEventsDB != null && reallySentEventsDB.Count > 0)
                {
                    EBookingServer.client.eMessage.EmessageServer emsrv = new EBookingServer.client.eMessage.EmessageServer();
                    try
                    {
                        // Example: at noon on a given day, only events whose Time parses to noon
                        // thirty days earlier or later are checked; unparsable or empty times are
                        // skipped. TryParse uses the current culture.
                        var minRefDate = DateTime.Now.AddDays(-30);
                        rawEventIdsForSmsReplyCheck = reallySentEventsDB
                            .Where(x =>
                            { DateTime dt; return !string.IsNullOrEmpty(x.Time) && DateTime.TryParse(x.Time, out dt) && dt >= minRefDate; })
                            .Select(x => x.Id)
                            .ToArray();
                        // Stays an empty array when the query throws, and can be null if the
                        // server returns null, which the check below allows for.
                        respAfterSendSmsDocs = emsrv.GetEventsSmsTrueStatus(rawEventIdsForSmsReplyCheck, LoginInfo);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                    }

                }

                Queue<EventData> evsToUpdateAfterSendSms = new Queue<EventData>();

                if (respAfterSendSmsDocs != null)
                {
                    filterNewSmsDataWithResponse(events, respAfterSendSmsDocs, evsToUpdateAfterSendSms);
                }


                // Ids missing from the server answer fall back to the cache exactly as in the
                // first pass.
                if (rawEventIdsForSmsReplyCheck.Length > 0)
                {
                    var eventsSentSmsTrueStatusFromServerKeys = rawEventIdsForSmsReplyCheck;
                    var eventsSentSmsTrueStatusFromServerValues = (from ss in respAfterSendSmsDocs ?? Enumerable.Empty<EmessageEventDoc>() select ss.Id);
                    var notInFromServer = eventsSentSmsTrueStatusFromServerKeys.Except(eventsSentSmsTrueStatusFromServerValues);

                    var eventsSmsTrueStatus2 = new Queue<EmessageEventDoc>();

                    foreach (var eItem in notInFromServer)
                    {
                        EmessageEventDoc trueStatus;
                        if (cache.TryGetSmsStatusOnClient(this.dbid, eItem, out trueStatus))
                        {
                            eventsSmsTrueStatus2.Enqueue(trueStatus);
                        }
                        else
                        {
                            cache.SetSmsForStatusCheckOnClient(this.dbid, eItem);
                        }
                    }

                    if (eventsSmsTrueStatus2.Count > 0)
                    {
                        filterNewSmsDataWithResponse(events, eventsSmsTrueStatus2.ToArray(), evsToUpdateAfterSendSms);
                    }
                }

                if (evsToUpdateAfterSendSms.Count > 0)
                {
                    // The new reply events are saved with user id 0 and added to the in-memory
                    // reply list.
                    reallySentEventsFromSmsBrana.AddRange(evsToUpdateAfterSendSms);
                    SetEvents(0, evsToUpdateAfterSendSms.ToArray());
                }

                foreach (var app in apps)
                {
                    // Reply events are appended to whatever Events the first pass left, never
                    // replacing them.
                    var expr = reallySentEventsFromSmsBrana.Where(ev => ev.SourceId == app.Id);
                    if (expr != null && expr.Count() > 0)
                    {
                        if (app.Events == null || app.Events.Length == 0)
                            app.Events = expr.ToArray();
                        else
                        {
                            var eventsList = app.Events.ToList();
                            eventsList.AddRange(expr);
                            app.Events = eventsList.ToArray();
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Adds in-memory events for tasks created on an appointment and for task resolutions
        /// pointing at it; these events are not saved, and each call gives them new ids.
        /// </summary>
        private void attachTodoTaskEventsToApps(Appointment[] appointments)
        {
            if (appointments != null && appointments.Length != 0)
            {
                var appIds = appointments.Select(app => app.Id).ToArray();

                // Eventy pro TODOcka createtasku
                var tasks = GetToDoTasksByApps(appIds);
                if (tasks != null && tasks.Length != 0)
                {
                    foreach (var app in appointments)
                    {
                        var tasksForApp = tasks.Where(task => task.AppointmentId == app.Id);
                        Queue<EventData> addeventsTask = new Queue<EventData>();
                        if (tasksForApp != null && tasksForApp.Count() > 0)
                        {
                            foreach (var task in tasksForApp)
                            {
                                addeventsTask.Enqueue(new EventData
                                {
                                    AisAuthUserId = task.UserIdAuthor,
                                    EventTypeId = Guid.Parse("611cf013-082c-4104-84ca-50c0e699ac0e"),
                                    Id = Guid.NewGuid(),
                                    SourceId = app.Id,
                                    SourceType = "appointemnt"
                                }
                                );
                            }

                            // Appends to existing Events, so it can run after attachEventsToApps
                            // without losing SMS events.
                            if (app.Events == null || app.Events.Length == 0)
                                app.Events = addeventsTask.ToArray();
                            else
                            {
                                var eventsList = app.Events.ToList();
                                eventsList.AddRange(addeventsTask);
                                app.Events = eventsList.ToArray();
                            }
                        }

                    }
                }

                // Resolutions with a null appointment id are ignored; each remaining one yields an
                // event credited to the resolving user.
                var taskResolutions = GetTodoTaskResolutionsByApps(appIds);
                if (taskResolutions != null && taskResolutions.Length != 0)
                {
                    foreach (var app in appointments)
                    {
                        var taskResolutionsForApp = taskResolutions.Where(taskRes => taskRes.resolution_appointment_id != null && taskRes.resolution_appointment_id == app.Id);
                        Queue<EventData> addeventsResTask = new Queue<EventData>();
                        if (taskResolutionsForApp != null && taskResolutionsForApp.Count() > 0)
                        {
                            foreach (var task in taskResolutionsForApp)
                            {
                                addeventsResTask.Enqueue(new EventData
                                {
                                    AisAuthUserId = task.user_id_resolved,
                                    EventTypeId = Guid.Parse("4ce603e7-4265-444c-891b-cf41bcbcb9f5"),
                                    Id = Guid.NewGuid(),
                                    SourceId = app.Id,
                                    SourceType = "appointemnt"
                                }
                                );
                            }

                            if (app.Events == null || app.Events.Length == 0)
                                app.Events = addeventsResTask.ToArray();
                            else
                            {
                                var eventsList = app.Events.ToList();
                                eventsList.AddRange(addeventsResTask);
                                app.Events = eventsList.ToArray();
                            }
                        }

                    }
                }


            }
        }


        /// <summary>
        /// Creates and saves a User calendar owned by the user, makes it the only active calendar
        /// in that user's config for the computer, and adds it to the user's calendar list.
        /// </summary>
        private Calendar CreateUserCalendar(int aisUserId, string compName, User user)
        {
            Calendar c = new Calendar();
            c.Id = Guid.NewGuid();
            c.Name = user.Name;
            c.ShortName = user.ShortName;
            c.Abbrev = user.Abbrev;
            c.ResourceType = ResourceType.User;
            // Example: database id D and user 42 give owner id D_42, the format that
            // FindCalendarByUser and UpdateCalendarList parse.
            c.OwnerAisId = this.dbid.ToString() + "_" + user.AisId.ToString();
            // Uses the five-argument overload, not this class's SetCalendar, so the calendar cache
            // is not revoked here.
            SetCalendar(c, null, this.dbid, aisUserId, compName);

            var cfg = getConfig(this.dbid, user.AisId, compName);
            // Replaces any previously active calendars in that user's config with just the new
            // one.
            cfg.ActiveCalendars = new Guid[] { c.Id };
            SetConfig(cfg.Element, user.AisId.ToString(), compName, null );

            AddCalendarToUserCalendars(user.AisId.ToString(), c.Id);

            return c;
        }

        /// <summary>
        /// Formats the user id with the invariant culture so the cache key and config lookup use
        /// the same text on every machine.
        /// </summary>
        private ConfigWrapper getConfig(Guid dbId, int aisUserId, string computerName)
        {
            return new ConfigWrapper(
                GetConfig(dbId, aisUserId.ToString(CultureInfo.InvariantCulture), computerName),
                aisUserId.ToString(CultureInfo.InvariantCulture),
                computerName,
                null);
        }

        /// <summary>
        /// For day and patient-summary prints, copies the longest header found in the current
        /// user's config into the template's printoptions/printheader element; other modes and
        /// empty headers leave the template unchanged.
        /// </summary>
        private void InjectOldPrintHeader(PrintPlanModeEnum printPlanType, XDocument xdocTemplate)
        {
            string oldHeader = String.Empty;

            if ((printPlanType == PrintPlanModeEnum.day) || (printPlanType == PrintPlanModeEnum.patientSummary))
            {
                string hNodeName = string.Empty;
                if (printPlanType == PrintPlanModeEnum.day)
                    hNodeName = "user/machine/printForm/@printHeaderDailyPlan"; // pro denni plany
                if (printPlanType == PrintPlanModeEnum.patientSummary)
                    hNodeName = "user/machine/printForm/@printHeader"; // pro univerzalni plany

                try
                {
                    var uid = LoginInfo.AisUserId;
                    // Reads the raw config with an empty computer name, bypassing the config cache
                    // and configLock.
                    var cfg = getConfigRaw(uid.ToString(), string.Empty);
                    // The XPath selects attribute nodes; when several match, the longest value
                    // wins and ties keep the first one.
                    var eServSetNodes = cfg.SelectNodes(hNodeName); 
                    foreach (var node in eServSetNodes)
                    {
                        var atr = node as XmlNode;
                        if (oldHeader.Length < atr.Value.Length)
                            oldHeader = atr.Value;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Chyba pri parsovani starej tiskovej hlavicky \n" + ex.Message);
                }
            }

            if (!String.IsNullOrEmpty(oldHeader))
                xdocTemplate.Root.Element("printoptions").Element("printheader").Value = oldHeader;
        }

        /// <summary>
        /// Pokud existuje passed x passed2 - znamena to , ze ten appoitment se navzajem ma v casu prekryvat
        /// Pokud  x je nalevo a y je napravo od p => x.Left <= y.Right AND y.Left <= x.Right
        /// </summary>
        /// <param name="eSapp"></param>
        /// <param name="appointments"></param>
        /// <returns></returns>
        private bool IntersectionExist(Appointment eSapp, Appointment[] appointments)
        {
            bool result = false;

            foreach (Appointment app in appointments)
            {
                if (app.Id != eSapp.Id)
                {
                    
                    // Example: given 9:00 to 9:30, another at 9:30 to 10:00 begins later but not
                    // before 9:30, so it does not overlap; 9:15 to 9:45 does.
                    if (app.BeginTime > eSapp.BeginTime)
                    {
                        if (app.BeginTime < eSapp.EndTime)
                            result = true;
                    }
                    else if (app.EndTime > eSapp.BeginTime)
                        result = true;
                    
                    if (result)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Splits a script file into a metadata header and the query: leading lines starting with
        /// two dashes form the header, stripped of the dashes and trimmed; everything from the
        /// first other line on, including later comment lines, is the query.
        /// </summary>
        private ServiceScript LoadServiceScriptFromOpenStream(StreamReader reader, string filename)
        {
            ServiceScript ss = new ServiceScript();
            StringBuilder sb = new StringBuilder();
            StringBuilder lsSb = new StringBuilder();
            string T = string.Empty;
            while ((T = reader.ReadLine()) != null)
            {
                // Once the query has started, dashed lines stay in the query. Example: lines "--
                // <p/>", "select 1", "-- x" give header "<p/>" and query "select 1" followed by
                // "-- x".
                if (T.StartsWith("--") && lsSb.Length == 0)
                {
                    sb.AppendLine(T.Remove(0, 2).Trim());
                }
                else
                {
                    lsSb.AppendLine(T);
                }
            }

            ss.Query = lsSb.ToString();
            // The header text is parsed as XML; a file whose header does not parse throws here and
            // GetServiceScripts leaves it out.
            ss.ParseXmlString(sb.ToString());
            // Strips any folder part, so a zip entry named dir/a.sql is stored as a.sql, the name
            // ExecuteServiceScript matches against.
            ss.ScriptFileName = Path.GetFileName(filename);
            return ss;
        }

        /// <summary>
        /// Wraps a segment's appointments into the transfer object, copying the segment, the
        /// precomputed hash and the appointment array from the container.
        /// </summary>
        private DateSegmentRefAppointments setDSRAProperties(DateSegmentRef seg, AppointmentsForDateSegmentRef appointmentsForDateSegmentRef)
        {
            DateSegmentRefAppointments dateSegmentRefAppointments = new DateSegmentRefAppointments();
            dateSegmentRefAppointments.Key = new DateSegmentRefAppointmentsKey();
            dateSegmentRefAppointments.Key.DateSegment = seg;
            dateSegmentRefAppointments.Key.Hash = appointmentsForDateSegmentRef.Hash;
            dateSegmentRefAppointments.Appointments = appointmentsForDateSegmentRef.Appointments;
            return dateSegmentRefAppointments;
        }
    }

}
