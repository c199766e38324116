/*
 * Serves a calendar control's requests to the booking server, adding a local cache in front of the
 * server for user avatars and per-day working-hour segments. The cached paths work in three steps:
 * they split requested keys into cache hits and misses, fetch only the misses in one server call,
 * write the results back to the cache, and merge them with the hits. Other members pass calls
 * straight to the server or the eMessage manager, or gate features on the server version and
 * configuration. MigrateWorkingHours, Login and SaveNoteToDb revoke cache entries, so later reads
 * do not reuse data from before the change.
 */
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reactive.Linq;
namespace EBooking
{
    /// <summary>
    /// DataManager for EBooking calendar control. Handles all communication
    /// with EBooking Server.
    /// </summary>
    public partial class DataManager : ICalendarsManagement,
                               IClientPermissionManager,
                               IPatientSummaryDataManager,
                               IPatientSearchDataManager,
                               EBooking.eMessage.IEMessageManagerParent,
                               EBooking.eMessage.IEMessageManagerServerParent,
                               IImplementationFormModelDataManager,
                               EBooking.EServices.IEservicesServer,
                               IServerVersion,
                               IClickDocDataManager,
                               IEsSummaryDataManager,
                               ISummaryEmbededDataManager,
                               IAppointmentEmbededDataManager,
                               IAppointmentEventsDataManager,
                               ICategoryTypesDataManager,
                               EBooking.EServices.IHolidayServer,
                               IHolidayDefinitionDataManager,
                               IDayNoteModelDataManager,
                               IDayNoteFormModelDataManager,
                               IPatientNoteModelDataManager,
                               IPatientNoteFormModelDataManager,
                               EBooking.EServices.IEservicesModelCoreParent,
                               IWorkingHoursDataManager,
                               IServiceFunctionsDataManager,
                               ICursorLabelControlDataManager,
                               IPrintDataManager,
                               IWHExceptionsModelDataManager,
                               EBooking.WorkingHours.IWHMainModelDataManager,
                               EBooking.WorkingHours.IWorkingHoursModelDataManager,
                               EBooking.WorkingHours.IActivityModelDataManager,
                               EBooking.WorkingHours.IEsUsersModelDatamanager,
                               EBooking.WorkingHours.IClickDocCalsModelDatamanager,
                               IPermissionManagerWrapperAisInfo,
                               EBooking.G2Contract.IPrehledTerminuPacientaBuilderParent,
                               System.IDisposable,
                               IAvatarsModelDataManager,
                               EBooking.WorkingHours.IMigrationModelDatamanager,
                               IActivePatientAppSummaryDataManager
                               ,EBooking.Import.IImportModelDataManager,
                               ICalendarsGroupsManagement
    {
        #region Implemented Interfaces (3)

        #region IAvatarsModelDataManager

        // Gets avatars for the given user ids, reusing a cached avatar only while its MD5Hash
        // still equals the AvatarHash on the matching entry in users. Cached avatars that pass
        // come first in the result, followed by avatars loaded from the server. For example, with
        // ids "5" and "7", where "5" is cached with a matching hash and "7" is not cached, only
        // "7" is sent to the server.
        public cz.valvivex.com.EBooking.AvatarDef[] GetUsersAvatars(List<cz.valvivex.com.EBooking.User> users, string[] userids)
        {


            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUsersAvatars|{DateTime.Now:o}");
            Queue<cz.valvivex.com.EBooking.AvatarDef> avatarDefs = new Queue<cz.valvivex.com.EBooking.AvatarDef>();
            Queue<string> userWoAvatars = new Queue<string>();
            foreach (var userid in userids)
            {
                var avatarDef = Cache.GetUserAvatarDef(userid);
                if (avatarDef != null)
                {
                    // Users are matched by the string form of AisId, so each id in userids has to
                    // match that format exactly.
                    var user = users.FirstOrDefault(u => u.AisId.ToString() == userid);


                    if (user.AvatarHash == avatarDef.MD5Hash)
                        avatarDefs.Enqueue(avatarDef);
                    else
                    {
                        // A cached avatar whose hash no longer matches is evicted and fetched
                        // again, rather than returned stale.
                        Cache.RevokeUserAvatar(userid);
                        userWoAvatars.Enqueue(userid);
                    }
                }
                else
                {
                    userWoAvatars.Enqueue(userid);
                }
            }
            var newAvatarDefs = avatarDefs.ToArray();
            if (userWoAvatars.Count > 0)
            {
                // A single server call covers every id that missed or failed the hash check. Each
                // avatar it returns is stored in the cache, so the next call gets a cache hit.
                var loadedAvatarDefs = server.GetUsersAvatars(userWoAvatars.ToArray());
                foreach (var loadedAvatarDef in loadedAvatarDefs)
                    Cache.SetUserAvatarDef(loadedAvatarDef);
                // Union also drops any loaded avatar that is equal, under AvatarDef's equality, to
                // one already taken from the cache.
                newAvatarDefs = newAvatarDefs.Union(loadedAvatarDefs).ToArray();
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUsersAvatars|{DateTime.Now:o}|");
            return newAvatarDefs;
        }

        #endregion

        #region CalendarCntl.Contract.IWorkingHoursDataManager

        /// <summary>
        /// Retrieves the time-segments that are configured for Working
        /// hours for each time-section given.
        /// </summary>
        /// <param name="dateSegments">the list of time sectioins between
        /// which the time-segments should be retrieved</param>
        /// <returns>All the time-segments for the given
        /// time-sections</returns>
        public List<CalendarCntl.Contract.ITimeSegment> GetWorkingHours (IEnumerable<CalendarCntl.Contract.IDateSegmentRef> dateSegments)
        {
            // Returns the segments from GetWorkingHours2 in the same order, each wrapped as a
            // contract ITimeSegment.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetWorkingHours|{DateTime.Now:o}|");
            List<CalendarCntl.Contract.ITimeSegment> tsl = new List<CalendarCntl.Contract.ITimeSegment>();
            cz.valvivex.com.EBooking.TimeSegment[] timeSegments = GetWorkingHours2(dateSegments);
            foreach (var timeSegment in timeSegments)
            {
                // Each wrapper is built with null as its first argument and only the raw server
                // segment.
                tsl.Add(new TimeSegmentWrapper(null, timeSegment));
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetWorkingHours|{DateTime.Now:o}|");
            return tsl;
        }

        // Returns working-hour segments for the given calendar and date references, asking the
        // server only for the references that have no cache entry. Segments found in the cache
        // come first in the result, then the server's segments in the order the server returned
        // them.
        public cz.valvivex.com.EBooking.TimeSegment[] GetWorkingHours2(IEnumerable<CalendarCntl.Contract.IDateSegmentRef> dateSegments)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetWorkingHours2|{DateTime.Now:o}|");
            var notCachedDateSegments = new Queue<cz.valvivex.com.EBooking.DateSegmentRef>();
            Queue<cz.valvivex.com.EBooking.TimeSegment> cashedSegments = new Queue<cz.valvivex.com.EBooking.TimeSegment>();

            foreach (var dateSegment in dateSegments)
            {
                // The cache is keyed by a DateSegmentRef built from the contract reference. A null
                // result means the cache has no entry for that reference. A non-null entry that
                // holds no segments counts as a cache hit.
                var timeSegments = Cache.GetTimeSegmentsForDateSegmentRef(new cz.valvivex.com.EBooking.DateSegmentRef(dateSegment));
                if (timeSegments != null)
                {
                    foreach (var ts in timeSegments.TimeSegments)
                        cashedSegments.Enqueue(ts);

                }
                else
                {
                    notCachedDateSegments.Enqueue(new cz.valvivex.com.EBooking.DateSegmentRef(dateSegment));
                }
            }
            // Logs how many date segments will be requested from the server on this call.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|GetWorkingHours2.notCachedDateSegments.Count|{DateTime.Now:o}|{notCachedDateSegments.Count}");

            if (notCachedDateSegments.Count > 0)
            {
                var ts = Server.GetWorkingHours(notCachedDateSegments.ToArray());
                // Groups the server's segments by a DateSegmentRef built from each segment's
                // CalendarId and Date, so they can be matched back to the requested references.
                Dictionary<cz.valvivex.com.EBooking.DateSegmentRef, cz.valvivex.com.EBooking.TimeSegment[]> tss =
                    ts.GroupBy(ts2 => new cz.valvivex.com.EBooking.DateSegmentRef(ts2.CalendarId, ts2.Date))
                    .ToDictionary(g => g.Key, g => g.ToArray());

                foreach (var dsr in notCachedDateSegments)
                {
                    cz.valvivex.com.EBooking.TimeSegment[] tsss;
                    // A requested reference with no segments from the server is cached with an
                    // empty array. That empty entry is a hit on later calls, so the same day is
                    // not fetched from the server again.
                    if (!tss.TryGetValue(dsr, out tsss))
                        tsss = new cz.valvivex.com.EBooking.TimeSegment[0];
                    Cache.SetTimeSegmentsForDateSegmentRef(dsr, new TimeSegmentsForDateSegmentRef(tsss));
                }

                // Every segment the server returned is added to the result, including any whose
                // calendar and date did not match a requested reference.
                foreach (var t in ts)
                    cashedSegments.Enqueue(t);
            }

            var timeSegments2 = cashedSegments.ToArray();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetWorkingHours2|{DateTime.Now:o}|{timeSegments2.Length}");
            return timeSegments2;
        }

        #endregion

        #region EBooking.WorkingHours.IWorkingHoursModelDataManager

        // Asks the server for the working-hour definitions of a calendar for the given day of week
        // and date, with validOnly passed through. Each returned definition is copied through the
        // TimeSegmentDef copy constructor into a new list.
        public List<cz.valvivex.com.EBooking.TimeSegmentDef> GetWorkingHoursDefs(DayOfWeek day, Guid calenId, DateTime date, bool validOnly)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetWorkingHoursDefs|{DateTime.Now:o}|");
            cz.valvivex.com.EBooking.TimeSegmentDef[] workingHoursDefs = server.GetWorkingHoursDefs(day, calenId, date,validOnly);
            List<cz.valvivex.com.EBooking.TimeSegmentDef> tsdl = new List<cz.valvivex.com.EBooking.TimeSegmentDef>();
            foreach (var def in workingHoursDefs)
            {
                tsdl.Add(new cz.valvivex.com.EBooking.TimeSegmentDef(def));
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetWorkingHoursDefs|{DateTime.Now:o}|");

            return tsdl;
        }

        #endregion

        #endregion Implemented Interfaces 

        #region Methods (120) 

        // Public Methods (75) 

        public cz.valvivex.com.EBooking.FreeTimeBlock[] GetUserSelectedFreeTimeBlocks()
        {
            // Without a Config the result is an empty array, and no blocks are loaded.
            cz.valvivex.com.EBooking.FreeTimeBlock[] ftbs = new cz.valvivex.com.EBooking.FreeTimeBlock[0];
            if (Config != null)
            {
                ftbs = GetAllFreeTimeBlocks();
                // Keeps only the blocks whose ID appears in the user's SelectedFreeTimeBlocks, in
                // the order GetAllFreeTimeBlocks returned them.
                ftbs = ftbs.Where(item => Config.SelectedFreeTimeBlocks.Contains(item.ID)).ToArray();
            }
            return ftbs;
        }

        public Activity[] GetUserSelectedFreeTimeBlocksAsActivities()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUserSelectedFreeTimeBlocksAsActivities|{DateTime.Now:o}|");
            cz.valvivex.com.EBooking.FreeTimeBlock[] ftbs = GetUserSelectedFreeTimeBlocks();
            var d = new List<Activity>();
            foreach (cz.valvivex.com.EBooking.FreeTimeBlock ftb in ftbs)
            {
                // Each free-time block becomes an activity definition that carries only its ID and
                // Label. The Activity is then created with null as its second argument.
                var n = new cz.valvivex.com.EBooking.GlobalActivityDef
                {
                    ID = ftb.ID,
                    Label = ftb.Label
                };
                d.Add(new Activity(n, null));
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUserSelectedFreeTimeBlocksAsActivities|{DateTime.Now:o}|");
            return d.ToArray();
        }
        public cz.valvivex.com.EBooking.UserWHInfoDef[] GetUsersWHInfo()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUsersWHInfo|{DateTime.Now:o}|");

            // Passes the call through to the server, adding trace entries around it.
            var r = server.GetUserWHInfo();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUsersWHInfo|{DateTime.Now:o}|");
            return r;
        }

        // Writes the daily patient queue, as namespace-free XML, for the calendar of the given
        // user id and date into the stream. If no calendar matches, an empty queue is written
        // instead, so the stream always receives a document.
        public void GetWaitListForDay(int zamid, System.IO.Stream fronta, DateTime dat)
        {
            cz.valvivex.com.EBooking.Calendar[] calens = Server.GetCalendars();
            var users = GetUsers();
            // The user id first goes through LookupRealRedirectedUserAisId, so the calendar found
            // may belong to a different user than zamid.
            cz.valvivex.com.EBooking.Calendar calen = GetCalendarFromCalendarsByAisId(LookupRealRedirectedUserAisId(zamid), calens);
            DailyPatientQueue dpq = new DailyPatientQueue();
            if (calen != null)
            {
                // Appointments are loaded for that single calendar and date, on behalf of the
                // logged-in AisUserId.
                cz.valvivex.com.EBooking.Appointment[] aps = Server.GetAppointments(new cz.valvivex.com.EBooking.DateSegmentRef[] { new cz.valvivex.com.EBooking.DateSegmentRef {
                    CalendarId = calen.Id, Date = dat
                } }, AisUserId, false);

                // The generated XmlDocument is reparsed as an XElement so that RemoveAllNamespaces
                // can strip namespaces before the result is saved to the stream.
                RemoveAllNamespaces(
                    XElement.Parse(
                        GenerateDailyPatientQueue(new cz.valvivex.com.EBooking.DateSegmentRef[] { new cz.valvivex.com.EBooking.DateSegmentRef { CalendarId = calen.Id, Date = dat } }, AppToAppCli(aps, Config), calens,null,null).DocumentElement.OuterXml
                        )
                    )
                    .Save(fronta);
            }
            else
            {
                RemoveAllNamespaces(XElement.Parse(dpq.GenerateEmpty().DocumentElement.OuterXml)).Save(fronta);
            }
        }
              
        // Gets up to count working-hour exceptions from the server, filtered by date and source. A
        // null reply becomes an empty array.
        public cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptions(DateTime startBeforeDate, int count, Guid sourceIDfilter)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetWHExceptions|{DateTime.Now:o}|{startBeforeDate:d}|{count}");

            var el = server.GetWHExceptions(startBeforeDate, count, sourceIDfilter);
            if (el == null) el = new cz.valvivex.com.EBooking.WHExceptionDef[]{};  // sa nemelo stavat ale s clearCachem asi uz je to lepsi, ze se nebude snazit neustale basovat vyjimky, pokus s otocenim to taky resil, ale moc to nezmenilo, gui to nebasovalo, ale dal se hluci
            // Sorts by StartDate, newest first, no matter what order the server used.
            el = el.OrderByDescending(whe => whe.StartDate).ToArray();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetWHExceptions|{DateTime.Now:o}|");

            return el;
        }

        // Same handling as GetWHExceptions, but filtered by several source ids and with no date or
        // count limit. Its trace entries use the name GetWHExceptions.
        public cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptionsV(Guid[] sourceIDfilter)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetWHExceptions|{DateTime.Now:o}");

            var el = server.GetWHExceptionsV(sourceIDfilter);
            if (el == null) el = new cz.valvivex.com.EBooking.WHExceptionDef[] { };  // sa nemelo stavat ale s clearCachem asi uz je to lepsi, ze se nebude snazit neustale basovat vyjimky, pokus s otocenim to taky resil, ale moc to nezmenilo, gui to nebasovalo, ale dal se hluci
            el = el.OrderByDescending(whe => whe.StartDate).ToArray();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetWHExceptions|{DateTime.Now:o}|");

            return el;
        }

        public cz.valvivex.com.EBooking.WorkingHoursInfo GetWorkingHoursInfo()
        {
            return Server.GetWorkingHoursInfo();
        }
        // Sends AIS data to the server for import together with the user id, computer name and
        // client id, and waits for the call to finish.
        public void ImportDataFromAIS(XmlElement g2Data, int aisUserId, string compName, string clientId)
        {
            Server.ImportDataFromAIS(g2Data, aisUserId, compName, clientId);
        }
        // Starts the server's asynchronous import with only the data element. The trace entries
        // show when the call is made, not when the import finishes.
        public void ImportDataFromAISAsync(XmlElement g2data)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ImportDataFromAISAsync|{DateTime.Now:o}");
            Server.ImportDataFromAISAsync(g2data);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ImportDataFromAISAsync|{DateTime.Now:o}");
        }

        /// <summary>
        /// Initializes the data manager.
        /// </summary>
        /// <param name="InitializeEl">
        /// Parameters set by AIS when the control is created.</param>
        public void Initialize(XmlElement InitializeEl)
        {
            // Only stores the element here. No server call is made in this method.
            initializeElement = InitializeEl;            
        }
        IObservable<List<PatientPresence>> IPatientSearchDataManager.GetPatientsPresence(string[] patientIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientsParesence|{DateTime.Now:o}|");
            IObservable<List<PatientPresence>> result;
            // Version.CompareTo returns a value of 0 or less only when ServerVersion is at least
            // 1.1.827.0. A null ServerVersion compares as lower, so servers that are older or
            // unknown get an empty presence list.
            if (new Version("1.1.827.0").CompareTo(this.ServerVersion) <= 0)
            {
                // Defer holds off the server call until someone subscribes, and runs it again for
                // each new subscriber. The Begin/End pair is wrapped as an observable, and its
                // array is turned into a list.
                result = Observable.Defer<PatientPresence[]>(() => Observable.FromAsyncPattern<string[], PatientPresence[]>(Server.BeginGetPatientsPresence, Server.EndGetPatientsPresence)(patientIds.ToArray())).Select(x => x.ToList());
            }
            else
            {
                result = Observable.Return(new List<PatientPresence>());
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientsParesence|{DateTime.Now:o}|");
            return result;
        }

        public bool IsCheckUserPermissionsOn()
        {
            bool result = new System.Version("1.1.657.0").CompareTo(this.ServerVersion) <= 0;
            if (result)
            {
                string val = System.Configuration.ConfigurationManager.AppSettings["usePermissions"];
                // Since && binds tighter than ||, checks are turned off when usePermissions is set
                // to "0", or when the setting is blank and the server is older than 1.1.687.0. For
                // example, a server at 1.1.670 with no setting gives false, a server at 1.1.700
                // with no setting gives true, and "0" gives false on any version.
                if (string.IsNullOrWhiteSpace(val) && (this.ServerVersion?.CompareTo(new Version("1.1.687.0")) ?? -1) < 0 || "0".Equals(val))
                {
                    result = false;
                }
            }
            return result;
        }

        public EbookingContract.PermissionResponse IsLoggedUserInRole(
            EbookingContract.PermissionRole role, cz.valvivex.com.EBooking.AppointmentCli origApp, cz.valvivex.com.EBooking.AppointmentCli newApp, Guid calendarID)
        {
            // When permission checks are off, every role counts as granted and no permission
            // request is made.
            if (!IsCheckUserPermissionsOn())
            {
                return new EbookingContract.PermissionResponse() { Successful = true };
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+CheckPermissions|{DateTime.Now:o}|{role}");
            // This manager is wrapped so it can act as the data source for the permission check.
            // Both client appointments are converted with AppCli2App before being passed on.
            var wrapper = new PermissionManagerDataManagerWrapper(this, this.Config, this);
            var response = this.permissionAdmin.IsUserInRole(wrapper, wrapper, this.loginInfo, role, 
                AppCli2App(origApp), AppCli2App(newApp), calendarID);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-CheckPermissions|{DateTime.Now:o}|{role}");
            return response;
        }

        public void Login()
        {
            // Login only clears the cached calendars.
            this.Cache.RevokeCalendars();
        }

        /// <summary>
        /// Gets a <see cref="cz.valvivex.com.EBooking.Calendar"/> by its ID.
        /// </summary>
        /// <param name="id">ID of the calendar to load</param>
        /// <returns>the <see cref="cz.valvivex.com.EBooking.Calendar"/> for given id, if found.</returns>
        public cz.valvivex.com.EBooking.Calendar LookupCalendarById(Guid id)
        {
            // Returns the first calendar with a matching Id, or null if none matches.
            return Calendars.Where<cz.valvivex.com.EBooking.Calendar>((c) => { return c.Id == id; } ).FirstOrDefault<cz.valvivex.com.EBooking.Calendar>();
        }

        public cz.valvivex.com.EBooking.ValidationResponse MigrateWorkingHours(bool onlyMarkAsMigrated)
        {
            cz.valvivex.com.EBooking.ValidationResponse resp = server.MigrateWorkingHours(onlyMarkAsMigrated);
            // All cached working-hour segments are revoked after migration. Otherwise
            // GetWorkingHours2 could keep returning segments cached before the migration.
            Cache.RevokeAllTimeSegments();
            return resp;
        }

        public void PutPatientToStream(AppToPatientWrapper patientWrapper, Stream newPatientStream)
        {
            XmlDocument xd = new XmlDocument();
            // The wrapper's string form is loaded as XML and then reparsed as an XElement so that
            // namespaces can be removed before saving.
            xd.LoadXml(patientWrapper.ToString());
            RemoveAllNamespaces(XElement.Parse(xd.DocumentElement.OuterXml)).Save(newPatientStream);
        }

        public void RemapAllEservicesPatientIds()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+RemapAllEservicesPatientIds|{DateTime.Now:o}");
            server.RemapAllEservicesPatientIds();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-RemapAllEservicesPatientIds|{DateTime.Now:o}");
        }

        public void RemoveCalendarFromUserCalendars(string userid, Guid calendarID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+RemoveCalendarFromUserCalendars|{DateTime.Now:o}|");
            server.RemoveCalendarFromUserCalendars(userid, calendarID);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-RemoveCalendarFromUserCalendars|{DateTime.Now:o}|");
        }

        // Saves the new appointment first and the task second. Only when Repetition is 1 does it
        // then cancel the appointment that the task pointed to, if that appointment still exists.
        public void ResolveTaskAndSetAppointment(ToDoTask toDoTask, cz.valvivex.com.EBooking.Appointment app)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ResolveTaskAndSetAppointment|{DateTime.Now:o}|");
            this.SetAppointment(app, null);
            server.SetToDoTask(toDoTask);
            if (toDoTask.Repetition == 1)
            {
                if (toDoTask.AppointmentId != null)
                {
                    var oldApp = GetAppointmentById(toDoTask.AppointmentId.Value);
                    if (oldApp != null)
                    {
                        CancelAppointment(oldApp);
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ResolveTaskAndSetAppointment|{DateTime.Now:o}|");
        }

        public void RevokeCalendars()
        {
            this.Cache.RevokeCalendars();
        }

        public void RevokeCalendarsGroup()
        {
            this.Cache.RevokeCalendarsGroups();
        }

        /// <summary>
        /// Saves the changes on the configuration. If the <see cref="IConfig"/> is
        /// <see cref="ConfigWrapper"/> then this method only signals the change and
        /// the configuration is supposed to be saved by the Application frontend.
        /// </summary>
        public void SaveConfiguration()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SaveConfiguration|{DateTime.Now:o}|");
            if (this.config is ConfigWrapper)
            {
                // The subject publishes the current time. For any other config type, this method
                // saves nothing.
                this.saveConfigurationSubject.OnNext(DateTime.Now);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SaveConfiguration|{DateTime.Now:o}|");
        }

        public void SaveHolidayToDb(EbookingContract.ESERVICES.Holiday svatek)
        {
            server.SaveHolidayToDb(svatek);
        }

        public void SaveNoteToDb(EbookingContract.DayNote dayNote) 
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SaveNoteToDb|{DateTime.Now:o}|");
            // Evicts the cached note for that date before the server save. The date is then
            // published on invalidatedDayNotesSubject so that subscribers can reload it.
            this.Cache.RevokeDayNote(dayNote.Date);
            server.SaveNoteToDb(dayNote);
            DateTime[] dtt = {dayNote.Date};
            invalidatedDayNotesSubject.OnNext(dtt);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SaveNoteToDb|{DateTime.Now:o}|");
        }

        // Works out whether SMS should be sent in automatic mode, then hands everything to the
        // eMessage manager. The default is false, and a value set in Config replaces it only for
        // the matching action type.
        public EMessageInitializationProblems[] SendSmsByAppId(System.Guid[] appsID, System.Guid eventType, int dlgOwnerHandle, bool smsForAbsencesToo, SmsForActionTypeEnum smsTypeAction)
        {
            var smsInAutoMode = false;
            // For CreateApp, SmsInAutoMode applies whenever it has a value.
            if(smsTypeAction==SmsForActionTypeEnum.CreateApp)
                if (Config != null)
                {
                    if(Config.SmsInAutoMode.HasValue)
                        smsInAutoMode = Config.SmsInAutoMode.Value;
                }

            // For CancelApp, SmsInAutoModeAfterChDate is read here. The next check reads
            // SmsInAutoModeAfterStorno for the same action type, so when both are set the Storno
            // value wins.
            if (smsTypeAction == SmsForActionTypeEnum.CancelApp)
                if (Config != null)
                {
                    if (Config.SmsInAutoModeAfterChDate.HasValue)
                        smsInAutoMode = Config.SmsInAutoModeAfterChDate.Value;
                }

            if (smsTypeAction == SmsForActionTypeEnum.CancelApp)
                if (Config != null)
                {
                    if (Config.SmsInAutoModeAfterStorno.HasValue)
                        smsInAutoMode = Config.SmsInAutoModeAfterStorno.Value;
                }

            return eMessageManager.SendSmsByAppId(appsID, eventType, dlgOwnerHandle, smsForAbsencesToo, smsTypeAction, smsInAutoMode);
        }

        public EMessageInitializationProblems[] SendSmsByDate(cz.valvivex.com.EBooking.DateSegmentRef[] dateRef, int dlgOwnerHandle, bool smsForAbsencesToo)
        {
            return eMessageManager.SendSmsByDate(dateRef, dlgOwnerHandle, smsForAbsencesToo);
        }

        public EMessageInitializationProblems[] SendSmsByNumber(cz.valvivex.com.EBooking.Patient pat, string phoneNumber, int dlgOwnerHandle)
        {
            // The trace entry records the patient's AIS id, name and phone number.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SendSmsByNumber|{DateTime.Now:o}|PAC:{pat.PatientAisId}|{pat.Name}|{phoneNumber}");
            var result = eMessageManager.SendSmsByNumber(pat, phoneNumber, dlgOwnerHandle);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SendSmsByNumber|{DateTime.Now:o}");
            return result;
        }
        #endregion Methods 
    }
}
