/*
 * Declares the contracts between the booking server's data layer, its caches and its external
 * connectors; nothing here has behaviour of its own. The document and change-log interfaces give
 * audit code lookups by id plus SetDocumentLog. IDataManagerServerRaw repeats those members with
 * identical signatures alongside working-hours, calendar, appointment, ClickDoc, e-services, G2,
 * event and note operations. IEBookingCache combines several cache contracts with per-item Get/Set
 * pairs, most keyed by a Guid dbid, while IEBookingCacheRevoke supplies the matching invalidation
 * calls. Several Set methods take both the new and the original object, and the argument order
 * differs between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using EBooking;
using valvivex.lib;
using ixberen;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EbookingContract.ClickDoc;
using EbookingContract.WorkingHours;

using EBooking.EServices;

using SessionsManager = valvivex.lib.service;

namespace EBookingServer
{
    #region Data Cache Interfaces

    /// <summary>
    /// Bundles a change-log data manager, the current login info and an untyped document lookup
    /// into one object.
    /// </summary>
    public interface IDataManagerDocument
    {
        IDataManagerChangeLog DataManager { get; }
        SessionsManager.ILoginInfoServerSide2 LoginInfo { get; }

        /// <summary>
        /// Returns object, so callers must cast the result to the type that matches docType; a
        /// direct cast to the wrong type throws InvalidCastException at run time.
        /// </summary>
        object GetDocument(DocType docType, Guid docId);
    }


    /// <summary>
    /// Adds the appointment-specific change-log interface and the throttling manager; an
    /// implementer must still supply every member inherited from IDataManagerDocument.
    /// </summary>
    public interface IDataManagerDocumentAppointment : IDataManagerDocument
    {
        IChangeLogAppointmentConfig DataManagerAppointment { get; }

        /// <summary>
        /// Read-only here, while IDataManagerServerRaw declares a property of the same name and
        /// type with a setter, so through this interface it can only be read.
        /// </summary>
        IAppointmentThrottlingManager DelayedG2ChangeNotifier { get; }
    }


    /// <summary>
    /// Minimal surface for building change logs: fetch an appointment, calendar or activity type by
    /// id and write a log entry.
    /// </summary>
    public interface IDataManagerChangeLog
    {
        Appointment GetAppointmentById(Guid appointmentId);

        Calendar GetCalendar(Guid calendarId);

        ActivityType GetActivityType(Guid activityTypeId);

        /// <summary>
        /// Login info is passed per call rather than read from a property, so each entry is
        /// attributed to whichever session the caller hands in.
        /// </summary>
        void SetDocumentLog(Guid DocId, DocType docType, ActionType actionType, string changeRecord, SessionsManager.ILoginInfoServerSide2 loginInfo);
    }

    
    /// <summary>
    /// IDataManagerServerRaw declares these members with identical signatures, so one class
    /// implementing both interfaces can satisfy each pair with a single public method.
    /// </summary>
    public interface IChangeLogAppointmentConfig : IDataManagerChangeLog
    {
        /// <summary>
        /// Returns two values through out parameters instead of a result; C# requires the
        /// implementation to assign both before it returns.
        /// </summary>
        void GetCalendarNameById(Guid calId, out string calendarName, out string calendarOwnerAisId);

        // Next methods return Appointment Document values, needed for Audit
        void GetLastDocumentAuditEntry(Guid oldAppointmentId, out int? oldUserId, out DateTime? oldTimestamp);

        /// <summary>
        /// The nullable out value lets an implementation report that no author was found by
        /// returning null rather than a user id.
        /// </summary>
        void GetFirstDocumentAuditEntry(Guid oldAppointmentId, out int? authorUserId);
    }


    /// <summary>
    /// Internal, so it is visible only inside this assembly; it gathers the server's database-level
    /// operations, grouped by region.
    /// </summary>
    internal interface IDataManagerServerRaw
    {
        SessionsManager.ILoginInfoServerSide2 LoginInfo { get; }

        /// <summary>
        /// Exposes the connection and database id the implementation works against; through this
        /// interface they can be read but not replaced.
        /// </summary>
        MSQL.SqlDatabaseConnection con { get; }
        Guid dbid { get; }

        /// <summary>
        /// Settable here but read-only on IDataManagerDocumentAppointment; a single public get/set
        /// property on a class satisfies both declarations.
        /// </summary>
        IAppointmentThrottlingManager DelayedG2ChangeNotifier { get; set; }




        #region Changelog methods
        Appointment GetAppointmentById(Guid appointmentId);

        Calendar GetCalendar(Guid calendarId);

        /// <summary>
        /// Calls through this interface raise a compiler warning from the Obsolete attribute, while
        /// the matching member on IDataManagerChangeLog has no attribute and compiles without one.
        /// </summary>
        [Obsolete("Table activity_types is replaced by wh_global_activities.")]
        ActivityType GetActivityType(Guid activityTypeId);

        // Next methods return Appointment Document values, needed for Audit
        void GetLastDocumentAuditEntry(Guid oldAppointmentId, out int? oldUserId, out DateTime? oldTimestamp);

        void GetFirstDocumentAuditEntry(Guid oldAppointmentId, out int? authorUserId);

        void SetDocumentLog(Guid DocId, DocType docType, ActionType actionType, string changeRecord, SessionsManager.ILoginInfoServerSide2 loginInfo);
        #endregion


        #region WorkingHours

        /// <summary>
        /// Takes the user id as a string, while SetWorkingHoursDefs and SetCalendar take an integer
        /// AIS user id, so the two id forms must not be confused.
        /// </summary>
        WHRuleDef CreateWHRule(Guid calenidarID
                             , string userID
                             , DateTime startDate
                             , WHRuleType type );

        /// <summary>
        /// Array form returns all segments at once; GetWorkingHoursForDateSegmentRef handles one
        /// DateSegmentRef and has no return value.
        /// </summary>
        TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments);

        /// <summary>
        /// Returns nothing, so its results reach the caller through the supplied queue; the caller
        /// creates and owns that queue and may pass the same one across several calls.
        /// </summary>
        void GetWorkingHoursForDateSegmentRef(DateSegmentRef ds, Queue<TimeSegment> result);

        void DeleteWholeWorkingHours();

        string GetWHRuleOwnerIDByRuleID(Guid ruleid);

        /// <summary>
        /// Takes both a DayOfWeek and a full DateTime as separate arguments, so nothing in the
        /// signature forces them to agree.
        /// </summary>
        TimeSegmentDef[] GetWorkingHoursDefs(DayOfWeek day, Guid calenId, DateTime date, bool validOnly);

        TimeSegmentDef[] GetAllActiveTimeSegmentsFromAllCalendars();

        /// <summary>
        /// Omitting the argument passes null. Default values come from the declaration a call is
        /// compiled against, so a call through this interface passes null even if an implementing
        /// class declares another default.
        /// </summary>
        CalendarWHTimeSegment[] GetCalendarWHTimeSegments(Guid[] calendarsId = null);

        WHRuleDef GetWHRule(Guid ruleid);

        /// <summary>
        /// Takes the edited list and the original list side by side, new first, followed by the AIS
        /// database id, user id, computer name and client id.
        /// </summary>
        void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, Guid aisDbId, int aisUserId, string compName, string clientId);

        UserWHInfoDef[] GetUserWHInfo(User[] users);

        void DeleteNoteFromDb(DateTime date);

        /// <summary>
        /// Takes several days at once and returns one array; nothing in the signature ties the
        /// result's order or length to the input.
        /// </summary>
        DayNote[] GetDayNotes(DateTime[] days);

        // parameter ruleId is parent id of this DayDefinition (could be both CalendarsGroupID or CalendarID)
        DayDefinition[] GetDaysDefinitionsByRuleId(Guid ruleID, ActivityGroup[] activityGroups);

        /// <summary>
        /// Takes a DateTime besides the calendar id, whereas IEBookingCache.GetCalendarWHDefinition
        /// is keyed by calendar id alone, so that cache holds one value per calendar regardless of
        /// this DateTime.
        /// </summary>
        CalendarWHDef GetCalendarWHDefinition(Guid calendarId, DateTime historyPoint);

        Guid[] GetCalendarWHDefinitionIDsByUser(string userid);

        /// <summary>
        /// The original comes first and the new value second, here and in SetDayDefinition;
        /// SetCalendar, SetCalendarsGroup, SetActivityType and SetAppointmentWithLoginInfo take the
        /// new object first.
        /// </summary>
        void SetWHRule(WHRuleDef origRule, WHRuleDef newRule);

        void SetDayDefinition(Guid parentRuleID, DayDefinition origDayDef, DayDefinition newDayDef);

        void DeleteDayDefinition(Guid dayDefID);

        void SetUserWHInfo(UserWHInfoDef userinfo);

        /// <summary>
        /// Sources arrive as a dictionary keyed by string here, but as an array in SetWHException
        /// and DeleteWHException.
        /// </summary>
        WHExceptionDef[] GetWHExceptions(Guid sourceIDfilter, Dictionary<string, PlanningSource> sources);

        void SetWHException(WHExceptionDef whexception, PlanningSource[] sources);

        void DeleteWHException(WHExceptionDef wHExceptionDef, PlanningSource[] sources);

        void DeleteWHRule(Guid ruleId);

        IEnumerable<TimeSegmentDefInfo> GenerateInfoForColumnDefinition(DateTime until);
        #endregion


        #region Calendar
        Calendar[] GetCalendars();

        Calendar[] GetAllCalendars();

        /// <summary>
        /// The AIS database id is passed explicitly even though dbid is also a property of this
        /// interface.
        /// </summary>
        void SetCalendar(Calendar calen, Calendar origCalen, Guid aisDbId, int aisUserId, string compName);

        CalendarsGroup[] GetCalendarsGroups();

        void SetCalendarsGroup(CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup, Guid aisDbId, int aisUserId, string compName);

        void DeleteCalendarsGroup(CalendarsGroup calendarsGroup);

        /// <summary>
        /// Takes a dbid argument, while GetCalendars and GetCalendarsGroups take none.
        /// </summary>
        Category[] GetCategories(Guid dbid);

        void SetCategories(List<Category> categories, List<Category> origCategs, Guid aisDbId, int aisUserId, string compName);
        #endregion

        #region Users
        UserPermissions GetUserPermissions(string authUserId);

        void RemoveCalendarFromUserCalendars(string userid, Guid calenid);

        void AddCalendarToUserCalendars(string userid, Guid calenid);

        AvatarDef[] GetUsersAvatars(string[] userids);

        Dictionary<string, string> GetUsersAvatarsHashes(string[] userids);

        void SetUserAvatar(AvatarDef avatarDef);

        UserPermissionsCacheWrapper[] GetAllUserPermissions();
        #endregion


        #region PrintTemplate
        // returns favourites too
        PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanModeEnum);

        void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites);

        void DeletePrintTemplate(Guid templateid);

        #endregion


        #region Appointments

        /// <summary>
        /// includeDeletedApps is a nullable bool, so callers have three values to choose from; this
        /// declaration does not fix what null selects.
        /// </summary>
        Appointment[] GetAppointmentsForDateSegmentRef(DateSegmentRef seg, bool? includeDeletedApps);

        Appointment[] GetAppointmentsByXml(XmlElement xmlParam, int aisUserId);

        Appointment[] GetAppointmentsByTypeFromDate(AppointmentSource appointmentSource, DateTime dateTimeFrom);

        /// <summary>
        /// Looks up by two string keys and answers through a bool plus three out values; like any
        /// out parameters, they are assigned even when the method returns false.
        /// </summary>
        bool TryLookupAppointmentId(string vxAppointmentUid, string appointmentIdA, out Guid appointmentId, out bool canceled, out bool preAppointment);

        void UpdatePatientId(Guid appointmentId, string patientid);

        /// <summary>
        /// Cancel takes a reason string while UnCancelAppointment takes only an id, so undoing a
        /// cancellation carries no reason in its signature.
        /// </summary>
        void CancelAppointment(Guid AppointmentId, string reason);
        void UnCancelAppointment(Guid appointmentUid);


        bool ExistsAppointment(Guid appointmentUid);
        
        Appointment[] GetDateIntervalAppointments(DateIntervalAppointments dateinterval);


        /// <summary>
        /// Pairs the new appointment with the original, new first, and takes the session as an
        /// argument instead of reading the LoginInfo property.
        /// </summary>
        void SetAppointmentWithLoginInfo(Appointment app, Appointment origApp, SessionsManager.ILoginInfoServerSide2 loginInfo);

        #endregion

        #region Clickdoc sync
        /// <summary>
        /// Two overloads, one taking working-hours exception definitions and one taking calendar
        /// ids; overload resolution chooses by the array's element type.
        /// </summary>
        ClickDocHoliday[] GetClickDocHolidays(WHExceptionDef[] whExceptionDef);

        ClickDocHoliday[] GetClickDocHolidays(Guid[] calendarId);

        ClickDocHoliday[] GetClickDocDirtyHolidays(Guid[] clickDocCalendars);

        Appointment[] GetClickDocPendingPreAppointments(Guid[] clickDocCalendars);

        ClickDocHoliday GetClickDocHolidayById(Guid clickDocHolidayId);

        ClickDocPatient[] GetClickDocPatients(String[] patAisIds);

        bool ClickDocActivePatientsExist();

        ClickDocPatient[] GetClickDocPatientsByClDoc(String[] patClickDocIds);

        ClickDocPatient[] GetClickDocUnSyncPatients();

        void ClickDocSetVerifiedPatients(ClickDocPatient[] clickDocPatients);

        void ClickDocUpdatePatients(ClickDocPatient[] clickDocPatients);

        void ClickDocDeactivateUnVerifiedPatients(DateTime RefDate);

        void SetClickDocHolidays(ClickDocHoliday[] clickDocHolidays);

        #endregion

        #region EServices

        Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps);

        EsActivityDef GetEsActivity(Guid esActId);

        EsActivityDef[] GetEsActivities();

        void SetEsActivity(EsActivityDef esActivity);

        void DeleteEsActivity(Guid esActivityID);

        GlobalActivityDef[] GetGlobalActivitiesByEsActivity(EsActivityDef esActivity);

        /// <summary>
        /// Manifest values are plain strings keyed by property name; IEBookingCache has matching
        /// Get, Set and Revoke members keyed by the same name plus a dbid.
        /// </summary>
        string GetValueFromManifest(string propertyname);

        void SetValueInManifest(string propertyname, string value);

        void SetPreappointmentToFalse(Guid appointmentUid);

        void SetEsAppointment(Appointment appointment, AppointmentRequest rq);

        Appointment[] GetAppointmentsForIds(Guid[] appointmentUids);
        void GetCalendarNameById(Guid calId, out string calendarName, out string calendarOwnerAisId);

        #endregion

        #region Eservices calendars synchro

        // This method is used for getting list of calendars for synchronization through XML
        List<Calendar> GetCalendarsList(Guid dbid);

        /// <summary>
        /// Returns a nullable Guid, so a miss can be reported as null rather than as a calendar id.
        /// </summary>
        Guid? AssignCalendarToEServicesCalendar(string eServicesCalendar);
        #endregion

        #region Global activities
        ActivityType[] GetAllActivityTypes(bool noPatActivity);

        ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity);

        void SetActivityType(ActivityType act, ActivityType origAct);

        void CancelActivityType(Guid actId);

        /// <summary>
        /// Returns an ActivityGroup, while the other Set methods in this region return void.
        /// </summary>
        ActivityGroup SetActivityGroup(ActivityGroup userActivityGroup);

        void DeleteActivityGroup(Guid groupid);

        // vrací všechny globální aktivity
        GlobalActivityDef[] GetGlobalActivities(EsActivityDef[] esActivities);

        void SetGlobalActivity(GlobalActivityDef activity);

        void DeleteGlobalActivity(Guid globalActivityID);

        /// <summary>
        /// Fills global activities w/ esActivityDef
        /// </summary>
        /// <param name="globalActivities"></param>
        /// <returns></returns>
        ActivityGroup[] GetGlobalActivityGroups(GlobalActivityDef[] globalActivities);

        GlobalActivityDef[] GetGlobalActivitiesByIds(Guid[] globalActIds);

        #endregion

        #region Click Doc Activities
        ClickDocActivityDef[] GetClickDocActivities(GlobalActivityDef[] globalActivities);

        void SetClickDocActivity(ClickDocActivityDef clickDocActivity);

        void DeleteClickDocActivity(Guid clickDocActivityId);
        #endregion

        #region G2
        void MarkAppointmentAsWebSynchronized(Guid appointmentUid);

        /// <summary>
        /// Same signature as IEBookingCache.GetG2QueueAppointment, which RevokeG2QueueAppointment
        /// pairs with under the same appointment id.
        /// </summary>
        G2QueueAppointment GetG2QueueAppointment(Guid appId);

        IEnumerable<KeyValuePair<Guid, string>> GetPendingPreAppointmentIds();

        void SetAppointmentQueueItem(Guid appId);

        /// <summary>
        /// IEnumerable results such as this may be produced lazily; materialise them with ToList
        /// before walking the sequence more than once.
        /// </summary>
        IEnumerable<EsAppointment> GetUnsynchronizedAppointments(XmlDocument doc, int aisUserId);

        IEnumerable<AppointmentRequest> GetOpharedEsAppointments();

        IEnumerable<Guid> GetOpharedPreAppointmentIds();

        string GetLastReminderEmessageIdForAppointment(Guid appointmentId, User[] users);

        IEnumerable<KeyValuePair<Guid, string>> GetLastReminderEmessageIdsForAppointments(Guid[] appIds, User[] users);

        /// <summary>
        /// The tuple's items are unnamed, so callers read two DateTimes and a string as Item1,
        /// Item2 and Item3. The change reference is passed alongside the appointment id, and the
        /// cache's Set and TryGet for this value take the same two keys.
        /// </summary>
        Tuple<DateTime, DateTime, string> GetNextReminderEmessageIdForAppointment(Guid appointmentId, DateTime appChangeRef, User[] users);

        /// <summary>
        /// Batch form: each input pair couples an appointment id with its change reference, and
        /// each output pair keys the same tuple by appointment id.
        /// </summary>
        IEnumerable<KeyValuePair<Guid, Tuple<DateTime, DateTime, string>>> GetNextReminderEmessageIdForAppointments(KeyValuePair<Guid, DateTime>[] appIdsWithChangeRef, User[] users);

        #endregion


        #region Events Online Game Controller

        /// <summary>
        /// SetEvent and SetEvents each have two overloads. These take an integer user id and return
        /// the log info directly, while the CallContext forms return a Response and hand the log
        /// info back through an out parameter.
        /// </summary>
        LogEventInfo SetEvent(int userid, EventData payload);

        LogEventInfo[] SetEvents(int userid, EventData[] events);

        /// <summary>
        /// res.eventData are ont nested inside aps, are only top level, we attach the aps
        /// use the comparer and hashset here, to remove duplicities
        /// </summary>
        /// <param name="apps"></param>
        /// <returns></returns>
        EventData[] GetAppointmentsEvents(Guid[] apps);

        Response SetEvent(CallContext context, EventData payload, out LogEventInfo logEventInfo);

        Response SetEvents(CallContext context, SetEventRequests payload, out LogEventInfo[] logEventInfos);

        /// <summary>
        /// GetEventsBySource likewise has a plain form returning EventData[] and a CallContext form
        /// returning a response object; both take the users array.
        /// </summary>
        EventData[] GetEventsBySource(Guid sourceId, User[] users);

        EventData[] GetEvents(Guid[] eventIds);

        GetEventsBySourceResponse GetEventsBySource(CallContext context, GetEventsBySourceRequest payload, User[] users);

        #endregion

        #region PatientsNote
        PatientNote[] GetPatientNotes(String[] pacs);

        void SetPatientNote(PatientNote patNote);
        #endregion

        #region UserActivity
        UserActivityDef[] GetUserActivities(string userid, GlobalActivityDef[] globalActivities);

        void SetUserActivity(UserActivityDef activity);

        void DeleteUserActivity(Guid activityID);

        UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId);
        #endregion

        #region AuthorizedUser

        /// <summary>
        /// Keyed by the string authorised-user id, the same key GetUserPermissions reads with.
        /// </summary>
        void SetUserPermissions(string authUserId, UserPermissions permissions);

        UserRedirect[] GetUserRedirects();
        #endregion

        #region EServices
        /// <summary>
        /// Takes an institution id string rather than the Guid dbid used by most members here.
        /// </summary>
        List<EbookingContract.ESERVICES.Holiday> GetHolidaysFromDb(string vxinstitutionId);

        bool ExistsTableConfiguser();

        /// <summary>
        /// The three Commit methods take and return raw XmlElement values, so the signatures do not
        /// fix their structure.
        /// </summary>
        System.Xml.XmlElement CommitUpdateEsAppointment(System.Xml.XmlElement parameters);

        System.Xml.XmlElement CommitCreateEsAppointments(System.Xml.XmlElement parameters);

        System.Xml.XmlElement CommitDeleteEsAppointments(System.Xml.XmlElement parameters);

        void SaveNoteToDb(DayNote dayNote);

        void DeletePatientNoteFromDb(string patientId);

        void SaveHolidayToDb(EbookingContract.ESERVICES.Holiday holiday);

        /// <summary>
        /// Get change tickets for particular object (e.q. calendar)
        /// ChangeTicket is an object explaining the reason of sending G2 emeskind.LOGGING..P_ CHANGED
        /// </summary>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        ChangeTicket[] GetChangeTicketsBySource(Guid sourceId);
        #endregion


        int ExecuteServiceScript(ServiceScript serviceScript);

        ToDoTask[] GetToDoTasks(DateTime startDate, DateTime endDate);

        void SetToDoTask(ToDoTask toDoTask);

        IEnumerable<AppointmentRequest> GetEsAppointments(Guid calendarId, DateTime from);

        /// <summary>
        /// Configuration is keyed by user id and computer name, the same pair
        /// IEBookingCache.RevokeConfig takes with a dbid; omitting originalConfig in SetConfigNew
        /// passes null.
        /// </summary>
        XmlElement getConfigRaw(string userId, string computerName);

        void SetConfigNew(XmlElement config, string userId, string computerName, XmlElement originalConfig = null);


        // PrintManagementserver
        PatientPresence[] GetPatientsPresence(string[] patientIds, ConfigWrapper conf);
    }


    /// <summary>
    /// Adds reads and writes of the whole catalog and of single entries on top of the resolver; the
    /// matching invalidation is RevokeDatabaseAisInfo on IEBookingCacheRevoke.
    /// </summary>
    public interface IDatabaseAisInfoCache : IDatabaseAisInfoResolver
    {
        DatabaseAisInfosCatalog GetDatabaseAisInfos();

        void SetDatabaseAisInfo(IDatabaseAisInfo databaseAisInfo);

        void SetDatabaseAisInfos(DatabaseAisInfosCatalog x);
    }


    /// <summary>
    /// IDatabaseAisInfoResolver is listed both directly and through IDatabaseAisInfoCache, which C#
    /// accepts. RevokeUsers(Guid) appears on both IEBookingCacheRevoke and
    /// ICachedG2ConnectorAdaptorCache, so one public method covers both.
    /// </summary>
    public interface IEBookingCache : IEBookingCacheRevoke, IEBookingCacheMapUsrAVro, EBooking.IConfigCache, IDatabaseAisInfoCache, IDatabaseAisInfoResolver, MSQL.ISchemaReaderCache, ICachedG2ConnectorAdaptorCache
    {
        /// <summary>
        /// The array Get members have no separate miss flag, unlike the TryGet members further
        /// down, so a miss can only show through the returned value.
        /// </summary>
        UserPermissionsCacheWrapper[] GetAllUserPermissions(Guid dbid);

        void SetAllUserPermissions(UserPermissionsCacheWrapper[] ups, Guid dbid);

        Appointment[] GetAppointments(DateSegmentRef dateSegmentRef);

        void SetAppointments(DateSegmentRef dateSegmentRef, Appointment[] appointments);

        AppointmentsForDateSegmentRef GetAppointmentsForDateSegmentRef(DateSegmentRef dateSegmentRef);

        void SetAppointmentsForDateSegmentRef(DateSegmentRef seg, AppointmentsForDateSegmentRef appointmentsForDateSegmentRef);

        AuthorizedUser[] GetAuthUsers(Guid dbid);

        void SetAuthUsers(AuthorizedUser[] authusers, Guid dbid);

        Calendar[] GetCalendars(Guid dbid);

        void SetCalendars(Calendar[] calendars, Guid dbid);

        CalendarsGroup[] GetCalendarsGroups(Guid dbid);

        void SetCalendarsGroups(CalendarsGroup[] calendarsGroups, Guid dbid);

        CalendarWHDef GetCalendarWHDefinition(Guid calendarId);

        void SetCalendarWHDefinition(Guid calendarId, CalendarWHDef result);

        Category[] GetCategories(Guid dbid);

        void SetCategories(Category[] categories, Guid dbid);

        ClickDocCorrelators GetClickDocCorrelators(Guid dbid);

        /// <summary>
        /// onlyShortStorage is a per-call flag that SetSmsStatusOnClient also takes; the matching
        /// getters have no such argument.
        /// </summary>
        void SetClickDocCorrelators(ClickDocCorrelators clickDocCorrelators, Guid dbid, bool onlyShortStorage);

        ClickDocInfo GetClickDocInfo(Guid dbid);

        void SetClickDocInfo(ClickDocInfo clickDocInfo, Guid dbid);

        G2QueueAppointment GetG2QueueAppointment(Guid appId);

        void SetG2QueueAppointment(G2QueueAppointment g2QueueAppointment);

        GlobalActivityDef[] GetGlobalActivities(Guid dbid);

        void SetGlobalActivities(Guid dbid, GlobalActivityDef[] result);

        string GetManifestValue(string propertyname, Guid dbid);

        void SetManifestValue(string propertyname, string value, Guid dbid);

        /// <summary>
        /// Returns a non-nullable Guid, so it cannot answer null when no entry matches the hash;
        /// GetWHBlockedAppointment has the same shape.
        /// </summary>
        Guid GetNationalHolidayAppointment(string hash);

        Guid GetWHBlockedAppointment(string hash);

        Patient GetPatient(string patientsId, Guid dbid);

        void SetPatient(Patient patient, Guid dbid);

        UserActivityDef[] GetUserActivities(Guid dbid, string userid);

        void SetUserActivities(Guid dbid, string userid, UserActivityDef[] userActivities);

        UserRedirect[] GetUserRedirects();

        void SetUserRedirects(UserRedirect[] result);

        User[] GetUsers(Guid dbid);

        void SetUsers(User[] users, Guid dbid);

        /// <summary>
        /// Keyed by a source id with no dbid, unlike most entries here; its revoke counterparts are
        /// RevokeWHExceptionBySource and RevokeAllWHExceptions.
        /// </summary>
        WHExceptionDef[] GetWHExceptionBySource(Guid id);

        void SetWHExceptionBySource(Guid id, WHExceptionDef[] sourceExc);

        /// <summary>
        /// Keyed by a single DateSegmentRef, the same key RevokeWorkingHours takes.
        /// </summary>
        TimeSegment[] GetWorkingHours(DateSegmentRef dateSegment);

        void SetWorkingHours(DateSegmentRef dateSegment, TimeSegment[] timeSegments);

        void SetDayNote(Guid dbid, DateTime dateTime, DayNote dayNote);

        /// <summary>
        /// The bool result says whether the out value was found; C# requires the out parameter to
        /// be assigned either way.
        /// </summary>
        bool TryGetDayNote(Guid dbid, DateTime day, out DayNote dayNote);

        void SetPatientNote(Guid dbid, string patId, PatientNote patNote);

        bool TryGetPatientNote(Guid dbid, string patId, out PatientNote patNote);

        void SetLastReminderEmessageIdsForAppointmentId(KeyValuePair<Guid, string> entry);

        bool TryGetLastReminderEmessageIdsForAppointmentId(Guid appId, out string emessageId);

        void SetNextReminderEmessageIdsForAppointmentId(Guid appId, DateTime appChangeRef, string eMessageId);

        bool TryGetNextReminderEmessageIdsForAppointmentId(Guid appId, DateTime appChangeRef, out string eMessageId);

        /// <summary>
        /// Set takes one SMS id per call, while Get returns an array of ids for the dbid.
        /// </summary>
        void SetSmsForStatusCheckOnClient(Guid dbid, Guid smsId);

        Guid[] GetSmsForStatusCheckOnClient(Guid dbid);

        void SetSmsStatusOnClient(Guid dbid, ECommunicationServerService.eMessage.EmessageEventDoc smsStatusDoc, bool onlyShortStorage);

        bool TryGetSmsStatusOnClient(Guid dbid, Guid smsId, out ECommunicationServerService.eMessage.EmessageEventDoc smsStatusDoc);
    }
    #endregion

    #region Cache servers


    /// <summary>
    /// Implementations are IDisposable, so their owner must dispose them when done, for example
    /// with a using statement.
    /// </summary>
    public interface IExternalCalendarSynchronizer : IDisposable
    {
        void SetAppointment(Appointment app);
        /// <summary>
        /// Takes only an id, while the other three members take the whole Appointment.
        /// </summary>
        void CancelAppointment(Guid appId);
        void UnCancelAppointment(Appointment app);
        void SetPreappointmentToFalse(Appointment app);
    }


    // interface for printmanagementserver (parenting server requests)
    public interface IPrintManagementServerParent
    {
        Calendar[] GetCalendars();
        /// <summary>
        /// Takes the AIS user id and computer name. GetPatientsInfo takes integer patient ids,
        /// whereas the presence, note and Info2 lookups take strings.
        /// </summary>
        User[] GetUsers(int aisUserId, string compName);
        Appointment[] GetAppointmentsByPatient(string patId);
        Appointment[] GetAppointments(DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps);

        TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments);
        Patient[] GetPatientsInfo(int[] patientIds);
        XmlElement GetConfig(string userId, string compName);

        // PatientsPresence
        PatientPresence[] GetPatientsPresence(string[] patientIds);

        // GetPatientsNote
        PatientNote[] GetPatientsNote(string[] patientAisIds);
        Appointment[] GetWHBlockedFakeAppointments(DateSegmentRef[] resultDateSegments);

        // GetPatientsInfo2 
        PaciCrate[] GetPatientsInfo2(string[] patientAisIds, string[] requestedInfo);
        
    }


    /// <summary>
    /// Invalidation counterparts of the cache setters, each keyed like its entry; for example,
    /// RevokeCalendars(dbid) matches Get/SetCalendars. RevokeManifestValue takes dbid first, while
    /// Get/SetManifestValue take the property name first.
    /// </summary>
    public interface IEBookingCacheRevoke
    {
        void RevokePatientNote(Guid dbid, string patId);

        void RevokeClickDocInfo(Guid dbid);

        void RevokeUsers(Guid dbid);

        void RevokeUserPermissions(Guid dbid);

        void RevokeUserActivities(Guid dbid, string userid);

        void RevokeCalendars(Guid dbid);

        void RevokeCalendarWHDefinition(Guid calendarId);

        void RevokeGlobalActivities(Guid dbid);

        void RevokeCategories(Guid dbid);

        void RevokeClickDocCorrelators(Guid dbid);

        void RevokeCalendarsGroups(Guid dbid);

        void RevokeWorkingHours(DateSegmentRef dateSegment);

        void RevokeAppointments(DateSegmentRef dateSegmentRef);

        void RevokeAuthUsers(Guid dbid);

        /// <summary>
        /// Takes no key, unlike RevokeWHExceptionBySource, which takes one source id.
        /// </summary>
        void RevokeAllWHExceptions();
        
        void RevokeWHExceptionBySource(Guid sourceid);

        void RevokeDayNote(Guid dbid, DateTime day);

        void RevokeUnsynchronizedAppointments(Guid dbid);

        void RevokeConfig(Guid dbId, string aisUserId, string computerName);

        void RevokeConfigAllUsr(Guid dbId);

        void RevokeSmsStatusOnClient(Guid dbid, Guid smsId);

        void RevokeG2QueueAppointment(Guid appId);

        void RevokeDatabaseAisInfo(Guid dbid);

        void RevokeManifestValue(Guid dbid, string propertyname);
    }


    /// <summary>
    /// Holds an institution-key entry with Set and TryGet, and a user list with Get, Set and
    /// Revoke, using the fully qualified User type.
    /// </summary>
    public interface ICachedG2ConnectorAdaptorCache
    {
        void SetVxInstitutionKey(Guid guid, cz.valvivex.com.EBooking.EServicesInfo result);

        bool TryGetVxInstitutionKey(Guid guid, out cz.valvivex.com.EBooking.EServicesInfo result);


        cz.valvivex.com.EBooking.User[] GetUsers(Guid dbid);

        void SetUsers(cz.valvivex.com.EBooking.User[] users, Guid dbid);

        void RevokeUsers(Guid dbid);
    }


    /// <summary>
    /// Declares the same GetUsers(int, string) signature as IPrintManagementServerParent, so one
    /// class can implement both with a single public method.
    /// </summary>
    public interface G2WHDataManager
    {
        User[] GetUsers(int aisUserId, string compName);
    }


    /// <summary>
    /// Defines service for translating your AIS souce type and URL to ems DB ID.
    /// </summary>
    public interface IAisDbIdLookupService
    {
        /// <summary>
        /// Performs join for caller, because DB id is not included in e-mails and events.
        /// </summary>
        /// <returns>Null if no AIS source type/URL match is found.</returns>
        Guid? LookupAisId(string aisType, string aisUrl);
    }

    #endregion
}
