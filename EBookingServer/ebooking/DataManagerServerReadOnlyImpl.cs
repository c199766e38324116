/*
 * Routes the booking server's data-access calls to one of two backends, a Dapper-based
 * DataManagerServerRawDapper and an older IDataManagerServerRaw implementation, both built at
 * construction over the same login, connection and cache. A configuration flag picks the backend
 * for a set of members that test useDapper. Many other members forward to the older backend
 * whatever the flag says, and some always go to the Dapper backend. Calendars, calendar groups and
 * ClickDoc info are read through the shared cache first, keyed by database id, and loaded from a
 * backend only on a miss. To-do task reads join stored resolutions with the patients' non-canceled
 * appointments, so a task can be marked DONE_AUTO or DATE_PASSED on the fly, with traces written
 * at entry and exit.
 */
using valvivex.lib;
using valvivex.lib.service;
using valvivex.servermanager;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;
using EbookingContract.ClickDoc;
using EBookingServer;
using EBookingServer.ClickDoc;
using EBookingServer.DBTypes;
using EbookingContract.WorkingHours;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using Calendar = cz.valvivex.com.EBooking.Calendar;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml;

namespace EBooking
{
    public class DataManagerServerReadOnlyImpl
    {

        /// <summary>
        /// Shared cache, the same instance handed to both backends. GetCalendars,
        /// GetCalendarsGroups and GetClickDocInfo use it as a read-through cache keyed by database
        /// id.
        /// </summary>
        protected IEBookingCache qf;
        /// <summary>
        /// Dapper backend. Flag-switched members use it when useDapper is true, and several
        /// members, such as the ClickDoc and to-do task calls, use it whatever the flag says.
        /// </summary>
        private DataManagerServerRawDapper dMSRawNew;
        /// <summary>
        /// Older backend. Flag-switched members use it when useDapper is false, and it is the only
        /// target of many members that never test the flag.
        /// </summary>
        private IDataManagerServerRaw DMSRawOld;
        /// <summary>
        /// Defaults to true, so a missing or unrecognized "useDapper" setting selects the Dapper
        /// backend. Only the exact value "0" turns it off.
        /// </summary>
        private bool useDapper = true;




        /// <summary>
        /// Builds both backends every time, whatever the flag, because many members call a fixed
        /// backend and need it to exist. Both share loginInfo, con and cache. The flag is read once
        /// here, so changing the setting has no effect on instances that already exist.
        /// </summary>
        public DataManagerServerReadOnlyImpl(ILoginInfoServerSide2 loginInfo, SqlDatabaseConnectionLazy con, IEBookingCache cache)
        {
            string useDapperlocal = System.Configuration.ConfigurationManager.AppSettings["useDapper"];
            // Compares the literal "0" with Equals on the literal, so a null setting gives false
            // without an exception and keeps Dapper on. Values like "false" or " 0" also keep it
            // on.
            if ("0".Equals(useDapperlocal))
            {
                useDapper = false;
            }

            DMSRawOld = new DataManagerServerRaw(loginInfo, con, cache);
            dMSRawNew = new DataManagerServerRawDapper(loginInfo, con, cache);

            this.qf = cache;
        }

        /// <summary>
        /// Exposes the connection object of whichever backend the flag selects.
        /// </summary>
        public MSQL.SqlDatabaseConnection con
        {
            get
            {
                MSQL.SqlDatabaseConnection retVal = null;
                if (useDapper)
                {
                    retVal = dMSRawNew.con;
                }
                else
                {
                    retVal = DMSRawOld.con;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Database id of the backend the flag selects. GetCalendar and the parameterless
        /// GetCalendars use it as the cache key.
        /// </summary>
        public Guid dbid { get { 
            Guid dbid; 
            if (useDapper)
            {
                dbid = dMSRawNew.dbid;
            }
            else
            {
                dbid = DMSRawOld.dbid;
            }
                return dbid; 
        } }

        /// <summary>
        /// Always reads and writes the older backend's notifier, whatever useDapper says, so a
        /// notifier set here is not seen by the Dapper backend.
        /// </summary>
        public IAppointmentThrottlingManager DelayedG2ChangeNotifier
        {
            get { return DMSRawOld.DelayedG2ChangeNotifier; }
            set { DMSRawOld.DelayedG2ChangeNotifier = value; }
        }

        /// <summary>
        /// The setter swaps the Dapper backend after construction. Every later call routed to the
        /// Dapper backend, including the flag-switched ones, uses the new instance, while the older
        /// backend stays as built.
        /// </summary>
        public DataManagerServerRawDapper DMSRawNew
        {
            get { return dMSRawNew; }
            set { dMSRawNew = value; }
        }

        /// <summary>
        /// Login info of the flag-selected backend. SetCalendarsGroup and SetCategories read
        /// AisDbId from it, so those writes take their database id from the backend the flag
        /// selects even though the write itself goes to the older backend.
        /// </summary>
        public ILoginInfoServerSide2 LoginInfo { get {
                ILoginInfoServerSide2 retval = null;
                if(useDapper)
                {
                    retval = dMSRawNew.LoginInfo;
                } else
                {
                    retval = DMSRawOld.LoginInfo;
                }
                return retval;
            } }

        public void AddCalendarToUserCalendars(string userid, Guid calenid)
        {
            DMSRawOld.AddCalendarToUserCalendars(userid, calenid);
        }

        public Guid? AssignCalendarToEServicesCalendar(string eServicesCalendar)
        {
            return DMSRawOld.AssignCalendarToEServicesCalendar(eServicesCalendar);
        }

        public void CancelActivityType(Guid actId)
        {
            DMSRawOld.CancelActivityType(actId);
        }

        public void CancelAppointment(Guid AppointmentId, string reason)
        {
            DMSRawOld.CancelAppointment(AppointmentId, reason);
        }

        /// <summary>
        /// Every ClickDoc activation and status setter from here on goes to the Dapper backend
        /// whatever the flag says. The patient verify and update calls below go to the older one.
        /// </summary>
        public void ClickDocActivation(ClickDocEnvironment environment, Guid clientId, Guid clientSecret)
        {
            dMSRawNew.ClickDocActivation(environment, clientId, clientSecret);
        }

        public void ClickDocDeactivateUnVerifiedPatients(DateTime RefDate)
        {
            DMSRawOld.ClickDocDeactivateUnVerifiedPatients(RefDate);
        }

        public void ClickDocPatientsRunUpdate()
        {
            dMSRawNew.ClickDocPatientsRunUpdate();
        }

        public void ClickDocCorrelatorsRunUpdate()
        {
            dMSRawNew.ClickDocCorrelatorsRunUpdate();
        }

        public void ClickDocSetAppConsistStatus(DateTime? appconsist_start, DateTime? appconsist_checkedto)
        {
            dMSRawNew.ClickDocSetAppConsistStatus(appconsist_start, appconsist_checkedto);
        }

        public void ClickDocSetGplStatus(DateTime? gpl_start, DateTime? gpl_end, string gpl_lastpatient, DateTime? pats_updcheck_start)
        {
            dMSRawNew.ClickDocSetGplStatus(gpl_start, gpl_end, gpl_lastpatient, pats_updcheck_start);
        }

        public void ClickDocSetPatientsSync(ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem)
        {
            dMSRawNew.ClickDocSetPatientsSync(pats_sync_mode, pats_sync_extsystem);
        }

        public void ClickDocSetVerifiedPatients(ClickDocPatient[] clickDocPatients)
        {
            DMSRawOld.ClickDocSetVerifiedPatients(clickDocPatients);
        }

        public void ClickDocUpdatePatients(ClickDocPatient[] clickDocPatients)
        {
            DMSRawOld.ClickDocUpdatePatients(clickDocPatients);
        }

        /// <summary>
        /// The three ES appointment commit calls pass XML parameters and results through unchanged
        /// to the older backend.
        /// </summary>
        public XmlElement CommitCreateEsAppointments(XmlElement parameters)
        {
            return DMSRawOld.CommitCreateEsAppointments(parameters);
        }

        public XmlElement CommitDeleteEsAppointments(XmlElement parameters)
        {
            return DMSRawOld.CommitDeleteEsAppointments(parameters);
        }

        public XmlElement CommitUpdateEsAppointment(XmlElement parameters)
        {
            return DMSRawOld.CommitUpdateEsAppointment(parameters);
        }

        public WHRuleDef CreateWHRule(Guid calenidarID, string userID, DateTime startDate, WHRuleType type)
        {
            return DMSRawOld.CreateWHRule(calenidarID, userID, startDate, type);
        }

        public void DeleteActivityGroup(Guid groupid)
        {
            DMSRawOld.DeleteActivityGroup(groupid);
        }

        public void DeleteCalendarsGroup(CalendarsGroup calendarsGroup)
        {
            DMSRawOld.DeleteCalendarsGroup(calendarsGroup);
        }

        public void DeleteClickDocActivity(Guid ClickDocActivityId)
        {
            DMSRawOld.DeleteClickDocActivity(ClickDocActivityId);
        }

        public void DeleteDayDefinition(Guid dayDefID)
        {
            DMSRawOld.DeleteDayDefinition(dayDefID);
        }

        public void DeleteEsActivity(Guid esActivityID)
        {
            DMSRawOld.DeleteEsActivity(esActivityID);
        }

        public void DeleteGlobalActivity(Guid globalActivityID)
        {
            DMSRawOld.DeleteGlobalActivity(globalActivityID);
        }

        public void DeleteNoteFromDb(DateTime date)
        {
            DMSRawOld.DeleteNoteFromDb(date);
        }

        public void DeletePatientNoteFromDb(string patientId)
        {
            DMSRawOld.DeletePatientNoteFromDb(patientId);
        }

        public void DeletePrintTemplate(Guid templateid)
        {
            DMSRawOld.DeletePrintTemplate(templateid);
        }

        public void DeleteUserActivity(Guid activityID)
        {
            DMSRawOld.DeleteUserActivity(activityID);
        }

        public void DeleteWHException(WHExceptionDef wHExceptionDef, PlanningSource[] sources)
        {
            DMSRawOld.DeleteWHException(wHExceptionDef, sources);
        }

        public void DeleteWholeWorkingHours()
        {
            DMSRawOld.DeleteWholeWorkingHours();
        }

        public void DeleteWHRule(Guid ruleId)
        {
            DMSRawOld.DeleteWHRule(ruleId);
        }

        public int ExecuteServiceScript(ServiceScript serviceScript)
        {
            return DMSRawOld.ExecuteServiceScript(serviceScript);
        }

        public bool ExistsAppointment(Guid appointmentUid)
        {
            return DMSRawOld.ExistsAppointment(appointmentUid);
        }

        public bool ExistsTableConfiguser()
        {
            return DMSRawOld.ExistsTableConfiguser();
        }

        public IEnumerable<TimeSegmentDefInfo> GenerateInfoForColumnDefinition(DateTime until)
        {
            return DMSRawOld.GenerateInfoForColumnDefinition(until);
        }

        /// <summary>
        /// First of the flag-switched reads. The same pattern of calling dMSRawNew when useDapper
        /// is true and DMSRawOld otherwise repeats in the other switched members.
        /// </summary>
        public ActivityType GetActivityType(Guid activityTypeId)
        {
            ActivityType retVal = null;
            if (useDapper)
            {
                retVal = dMSRawNew.GetActivityType(activityTypeId);
            }
            else
            {
                retVal = DMSRawOld.GetActivityType(activityTypeId);
            }
            return retVal;
        }

        /// <summary>
        /// Goes to the older backend regardless of useDapper, unlike GetActivityType just above.
        /// </summary>
        public ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity)
        {
            return DMSRawOld.GetActivityTypes(calenId, noPatActivity);
        }

        public TimeSegmentDef[] GetAllActiveTimeSegmentsFromAllCalendars()
        {
            return DMSRawOld.GetAllActiveTimeSegmentsFromAllCalendars();
        }

        public ActivityType[] GetAllActivityTypes(bool noPatActivity)
        {
            return DMSRawOld.GetAllActivityTypes(noPatActivity);
        }

        public Calendar[] GetAllCalendars()
        {
            Calendar[] retVal;
            if (useDapper)
            {
                retVal = dMSRawNew.GetAllCalendars();
            }
            else
            {
                retVal = DMSRawOld.GetAllCalendars();
            }
            return retVal;
        }

        public UserPermissionsCacheWrapper[] GetAllUserPermissions()
        {
            return DMSRawOld.GetAllUserPermissions();
        }

        public Appointment GetAppointmentById(Guid appointmentId)
        {
            Appointment retVal = null;
            if (useDapper)
            {
                retVal = dMSRawNew.GetAppointmentById(appointmentId);
            }
            else
            {
                retVal = DMSRawOld.GetAppointmentById(appointmentId);
            }
            return retVal;
        }

        /// <summary>
        /// Maps ClickDoc appointment ids to local appointment ids. An empty array returns a new
        /// empty dictionary without touching the database. A null array throws on Length.
        /// ToDictionary throws if two rows share a ClickDoc id, and .Value throws if a row has no
        /// local id. For example, rows ("A", g1) and ("B", g2) give {A: g1, B: g2}.
        /// </summary>
        public IDictionary<string, Guid> GetAppointmentsByClickDoc(string[] appointmentUids)
        {
            if (appointmentUids.Length > 0)
            {
                return dMSRawNew.GetAppointmentsByClickDoc(appointmentUids)
                    .ToDictionary(map => map.AppointmentIdClickDoc, map => map.AppointmentIdAis.Value);
            }
            else
            {
                return new Dictionary<string, Guid>();
            }

        }

        public Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps)
        {
            Appointment[] retVal;
            if (useDapper)
            {
                retVal = dMSRawNew.GetAppointmentsByLabel(labelFragment, calendars, onlyFutureApps);
            }
            else
            {
                retVal = DMSRawOld.GetAppointmentsByLabel(labelFragment, calendars, onlyFutureApps);
            }
            return retVal;
        }

        /// <summary>
        /// Uses the Dapper backend whatever the flag says, while GetAppointmentsByLabel above is
        /// flag-switched.
        /// </summary>
        public Appointment[] GetAppointmentsByPatient(string patId)
        {
            return dMSRawNew.GetAppointmentsByPatient(patId);
        }

        public Appointment[] GetAppointmentsByTypeFromDate(AppointmentSource appointmentSource, DateTime dateTimeFrom)
        {
            Appointment[] retVal;
            if (useDapper)
            {
                retVal = dMSRawNew.GetAppointmentsByTypeFromDate(appointmentSource, dateTimeFrom);
            }
            else

            {
                retVal = DMSRawOld.GetAppointmentsByTypeFromDate(appointmentSource, dateTimeFrom);
            }
            return retVal;
        }

        public Appointment[] GetAppointmentsByXml(XmlElement xmlParam, int aisUserId)
        {
            return DMSRawOld.GetAppointmentsByXml(xmlParam, aisUserId);
        }

        public EventData[] GetAppointmentsEvents(Guid[] apps)
        {
            EventData[] retVal;
            if (useDapper)
            {
                retVal = dMSRawNew.GetAppointmentsEvents(apps);
            }
            else
            {
                retVal = DMSRawOld.GetAppointmentsEvents(apps);
            }
            return retVal;
        }

        public Appointment[] GetAppointmentsForDateSegmentRef(DateSegmentRef seg, bool? includeDeletedApps)
        {
            return DMSRawOld.GetAppointmentsForDateSegmentRef(seg, includeDeletedApps);
        }

        /// <summary>
        /// Searches the cached calendar list of the current database, keyed by this.dbid, in order
        /// and returns the first calendar with a matching Id, or null when none matches. The lookup
        /// never queries one calendar directly, so a stale cache entry can hide a new calendar.
        /// </summary>
        public Calendar GetCalendar(Guid calendarId)
        {
            return GetCalendars(this.dbid).Where(cal => cal.Id == calendarId).FirstOrDefault();
        }

        public void GetCalendarNameById(Guid calId, out string calendarName, out string calendarOwnerAisId)
        {
            if (useDapper)
            {
                dMSRawNew.GetCalendarNameById(calId, out calendarName, out calendarOwnerAisId);
            } else { 
                DMSRawOld.GetCalendarNameById(calId, out calendarName, out calendarOwnerAisId);
            }
        }

        /// <summary>
        /// Read-through cache: the cache is checked first and a backend is queried only when it
        /// returns null. The fetched array is written back under the same dbid. The backend call
        /// takes no id, so dbid serves only as the cache key and the data comes from the backend's
        /// own database.
        /// </summary>
        public Calendar[] GetCalendars(Guid dbid)
        {
            var value = qf.GetCalendars(dbid);
            if (value == null)
            {
                if (useDapper)
                {
                    value = dMSRawNew.GetCalendars();
                }
                else
                {
                    value = DMSRawOld.GetCalendars();
                }
                qf.SetCalendars(value, dbid);
            }
            return value;
        }

        /// <summary>
        /// Takes the flag-selected backend's dbid and delegates to GetCalendars(Guid), so the
        /// result goes through the same cache entry that GetCalendar uses.
        /// </summary>
        public Calendar[] GetCalendars()
        {
            Guid dbid;
            if (useDapper)
            {
                dbid = dMSRawNew.dbid;
            }
            else
            {
                dbid = DMSRawOld.dbid;
            }
                
            return GetCalendars(dbid);
        }

        /// <summary>
        /// Same read-through caching as GetCalendars, except the load always goes to the older
        /// backend whatever useDapper says.
        /// </summary>
        public CalendarsGroup[] GetCalendarsGroups(Guid dbid)
        {
            var value = qf.GetCalendarsGroups(dbid);
            if (value == null)
            {
                value = DMSRawOld.GetCalendarsGroups();
                qf.SetCalendarsGroups(value, dbid);
            }
            return value;
        }

        /// <summary>
        /// Unlike GetCalendars, this passes dbid to the backend and does not use the cache.
        /// </summary>
        public List<Calendar> GetCalendarsList(Guid dbid)
        {
            List<Calendar> retVal;
            if (useDapper)
            {
                retVal = dMSRawNew.GetCalendarsList(dbid);
            }
            else
            {
                retVal = DMSRawOld.GetCalendarsList(dbid);
            }
            return retVal;
        }

        /// <summary>
        /// Loads working-hour definitions from a cutoff 21 days before today, with the time at
        /// midnight. For example, on day 30 of a month the cutoff is day 9 of that month.
        /// </summary>
        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId)
        {
            DateTime SqlMinimumDateTime = DateTime.Today.Subtract(TimeSpan.FromDays(21));
            return DMSRawOld.GetCalendarWHDefinition(calendarId, SqlMinimumDateTime);
        }

        public Guid[] GetCalendarWHDefinitionIDsByUser(string userid)
        {
            return DMSRawOld.GetCalendarWHDefinitionIDsByUser(userid);
        }

        public CalendarWHTimeSegment[] GetCalendarWHTimeSegments(Guid[] calendarsId = null)
        {
            return DMSRawOld.GetCalendarWHTimeSegments(calendarsId);
        }

        public Category[] GetCategories(Guid dbid)
        {
            Category[] retVal;
            if (useDapper)
            {
                retVal = dMSRawNew.GetCategories(dbid);
            }
            else
            {
                retVal = DMSRawOld.GetCategories(dbid);
            }
            return retVal;
        }

        public ChangeTicket[] GetChangeTicketsBySource(Guid sourceId)
        {
            return DMSRawOld.GetChangeTicketsBySource(sourceId);
        }

        public ClickDocActivityDef[] GetClickDocActivities(GlobalActivityDef[] globalActivities)
        {
            return DMSRawOld.GetClickDocActivities(globalActivities);
        }

        public ClickDocHoliday[] GetClickDocDirtyHolidays(Guid[] clickDocCalendars)
        {
            return DMSRawOld.GetClickDocDirtyHolidays(clickDocCalendars);
        }

        public ClickDocHoliday GetClickDocHolidayById(Guid clickDocHolidayId)
        {
            return DMSRawOld.GetClickDocHolidayById(clickDocHolidayId);
        }

        public ClickDocHoliday[] GetClickDocHolidays(Guid[] calendarId)
        {
            return DMSRawOld.GetClickDocHolidays(calendarId);
        }

        /// <summary>
        /// Cached per dbid like calendars. A miss always loads from the Dapper backend, whatever
        /// the flag says.
        /// </summary>
        public ClickDocInfo GetClickDocInfo(Guid dbid)
        {
            var value = qf.GetClickDocInfo(dbid);
            if (value == null)
            {
                value = this.dMSRawNew.GetClickDocInfo();
                qf.SetClickDocInfo(value, dbid);
            }
            return value;
        }

        public ClickDocPatient[] GetClickDocPatients(string[] patAisIds)
        {
            return DMSRawOld.GetClickDocPatients(patAisIds);
        }

        public bool ClickDocActivePatientsExist()
        {
            return DMSRawOld.ClickDocActivePatientsExist();
        }

        public ClickDocPatient[] GetClickDocPatientsByClDoc(string[] patClickDocIds)
        {
            return DMSRawOld.GetClickDocPatientsByClDoc(patClickDocIds);
        }

        /// <summary>
        /// Copies the older backend's sequence through a queue into a new array. Enumeration order
        /// is kept, so the array lists appointments in the order the backend yielded them.
        /// </summary>
        public Appointment[] GetClickDocPendingPreAppointments(Guid[] clickDocCalendars)
        {
            Queue<Appointment> apps = new Queue<Appointment>();
            foreach (Appointment app in DMSRawOld.GetClickDocPendingPreAppointments(clickDocCalendars))
            {
                apps.Enqueue(app);
            }
            return apps.ToArray();
        }

        public ClickDocPatient[] GetClickDocUnSyncPatients()
        {
            return DMSRawOld.GetClickDocUnSyncPatients();
        }

        public XmlElement getConfigRaw(string userId, string computerName)
        {
            return DMSRawOld.getConfigRaw(userId, computerName);
        }

        public Appointment[] GetDateIntervalAppointments(DateIntervalAppointments dateinterval)
        {
            return DMSRawOld.GetDateIntervalAppointments(dateinterval);
        }

        public DayNote[] GetDayNotes(DateTime[] days)
        {
            return DMSRawOld.GetDayNotes(days);
        }

        public DayDefinition[] GetDaysDefinitionsByRuleId(Guid ruleID, ActivityGroup[] activityGroups)
        {
            return DMSRawOld.GetDaysDefinitionsByRuleId(ruleID, activityGroups);
        }

        public IEnumerable<KeyValuePair<Guid, string>> GetLastReminderEmessageIdsForAppointments(Guid[] appIds, User[] users)
        {
            return DMSRawOld.GetLastReminderEmessageIdsForAppointments(appIds, users);
        }

        public Tuple<DateTime, DateTime, string> GetNextReminderEmessageIdForAppointment(Guid appointmentId, DateTime appChangeRef, User[] users)
        {
            return DMSRawOld.GetNextReminderEmessageIdForAppointment(appointmentId, appChangeRef, users);
        }

        public IEnumerable<KeyValuePair<Guid, Tuple<DateTime, DateTime, string>>> GetNextReminderEmessageIdForAppointments(KeyValuePair<Guid, DateTime>[] appIdsWithChangeRef, User[] users)
        {
            return DMSRawOld.GetNextReminderEmessageIdForAppointments(appIdsWithChangeRef, users);
        }

        public EsActivityDef[] GetEsActivities()
        {
            return DMSRawOld.GetEsActivities();
        }

        public EsActivityDef GetEsActivity(Guid esActId)
        {
            return DMSRawOld.GetEsActivity(esActId);
        }

        public IEnumerable<AppointmentRequest> GetEsAppointments(Guid calendarId, DateTime from)
        {
            return DMSRawOld.GetEsAppointments(calendarId, from);
        }

        public GetEventsBySourceResponse GetEventsBySource(CallContext context, GetEventsBySourceRequest payload, User[] users)
        {
            return DMSRawOld.GetEventsBySource(context, payload, users);
        }

        public EventData[] GetEventsBySource(Guid sourceId, User[] users)
        {
            return DMSRawOld.GetEventsBySource(sourceId, users);
        }

        public EventData[] GetEvents(Guid[] eventIds)
        {
            return DMSRawOld.GetEvents(eventIds);
        }

        public void GetFirstDocumentAuditEntry(Guid oldAppointmentId, out int? authorUserId)
        {
            if (useDapper)
            {
                dMSRawNew.GetFirstDocumentAuditEntry(oldAppointmentId, out authorUserId);
            } else
            {
                DMSRawOld.GetFirstDocumentAuditEntry(oldAppointmentId, out authorUserId);
            }
        }

        public G2QueueAppointment GetG2QueueAppointment(Guid appId)
        {
            return DMSRawOld.GetG2QueueAppointment(appId);
        }

        public GlobalActivityDef[] GetGlobalActivities(EsActivityDef[] esActivities)
        {
            return DMSRawOld.GetGlobalActivities(esActivities);
        }

        public GlobalActivityDef[] GetGlobalActivitiesByEsActivity(EsActivityDef esActivity)
        {
            return DMSRawOld.GetGlobalActivitiesByEsActivity(esActivity);
        }

        public GlobalActivityDef[] GetGlobalActivitiesByIds(Guid[] globalActIds)
        {
            return DMSRawOld.GetGlobalActivitiesByIds(globalActIds);
        }

        public ActivityGroup[] GetGlobalActivityGroups(GlobalActivityDef[] globalActivities)
        {
            return DMSRawOld.GetGlobalActivityGroups(globalActivities);
        }

        public List<EbookingContract.ESERVICES.Holiday> GetHolidaysFromDb(string vxinstitutionId)
        {
            return DMSRawOld.GetHolidaysFromDb(vxinstitutionId);
        }

        public void GetLastDocumentAuditEntry(Guid oldAppointmentId, out int? oldUserId, out DateTime? oldTimestamp)
        {
            DMSRawOld.GetLastDocumentAuditEntry(oldAppointmentId, out oldUserId, out oldTimestamp);
        }

        public IEnumerable<AppointmentRequest> GetOpharedEsAppointments()
        {
            return DMSRawOld.GetOpharedEsAppointments();
        }

        public IEnumerable<Guid> GetOpharedPreAppointmentIds()
        {
            return DMSRawOld.GetOpharedPreAppointmentIds();
        }

        public PatientNote[] GetPatientNotes(string[] pacs)
        {
            return DMSRawOld.GetPatientNotes(pacs);
        }

        public PatientPresence[] GetPatientsPresence(string[] patientIds, ConfigWrapper conf)
        {
            return DMSRawOld.GetPatientsPresence(patientIds, conf);
        }

        public IEnumerable<KeyValuePair<Guid, string>> GetPendingPreAppointmentIds()
        {
            return DMSRawOld.GetPendingPreAppointmentIds();
        }

        public PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanModeEnum)
        {
            return DMSRawOld.GetPrintTemplates(printPlanModeEnum);
        }

        /// <summary>
        /// Resolution rows for the given appointments come straight from the Dapper backend without
        /// the DONE_AUTO or DATE_PASSED inference that addResolutionsToTodoTasks applies.
        /// </summary>
        public ToDoTaskResolutionDB[] GetTodoTaskResolutionsByApps(Guid[] appIds)
        {
            return dMSRawNew.GetTodoTaskResolutionByApp(appIds);
        }

        /// <summary>
        /// Returns the tasks in the date range with their resolutions resolved, then attaches each
        /// task's calendar ids. A second query loads the calendar rows for all task ids at once and
        /// filters them per task in memory.
        /// </summary>
        public ToDoTask[] GetToDoTasks(DateTime startDate, DateTime endDate)
        {
            List<ToDoTask> retVal = new List<ToDoTask>();

            var tasks = dMSRawNew.GetToDoTasks(startDate, endDate);
            this.addResolutionsToTodoTasks(retVal, tasks);

            if (retVal != null && retVal.Count > 0)
            {
                string[] ids = tasks.Select(x => x.id).ToArray();
                ToDoTaskCalendarDB[] calendars = this.dMSRawNew.GetToDoTaskCalendars(ids);
                if (calendars != null && calendars.Length > 0)
                {
                    foreach (ToDoTask tdt in retVal)
                    {
                        tdt.Calendars = calendars.Where(x => x.todo_task_id == tdt.Id).Select(x => x.calendar_id).ToArray();
                    }
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// All active tasks from the Dapper backend, resolved through addResolutionsToTodoTasks,
        /// with only the open ones kept. Entry and exit are traced with "+" and "-" markers when
        /// the ssIntf switch is enabled.
        /// </summary>
        public EbookingContract.ToDoTask[] GetToDoTasksActiveWithPatient()
        {

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "GetToDoTasksActiveWithPatient", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            List<ToDoTask> retVal = new List<ToDoTask>();

            var tasks = dMSRawNew.GetAllActiveToDoTasks();

            addResolutionsToTodoTasks(retVal, tasks);
            // Keeps only tasks whose resolution type is null or "NONE". Tasks that the helper
            // resolved as DONE_AUTO from matching appointments, or as DATE_PASSED because the end
            // date is before today, drop out along with tasks that have a stored resolution.
            retVal = retVal.Where(x => x.ResolutionType == null || x.ResolutionType == "NONE").ToList();

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "GetToDoTasksActiveWithPatient", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return retVal.ToArray();
        }

        /// <summary>
        /// Trace switch named after the lower-cased class name. Its default value "1" turns
        /// interface tracing on unless configuration overrides it. Its DisplayName is the first
        /// field of every trace line.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DataManagerServerReadOnlyImpl).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DataManagerServerReadOnlyImpl).ToString(), "1");
        /// <summary>
        /// Verbose switch with a "Verbose" suffix on its name and a default of "0", so the
        /// step-by-step traces in addResolutionsToTodoTasks are off unless configuration enables
        /// them.
        /// </summary>
        private static BooleanSwitch ssIntfVerbose = new BooleanSwitch(typeof(DataManagerServerReadOnlyImpl).Name.ToLowerInvariant() + "Verbose", "Protokoluje rozhranni " + typeof(DataManagerServerReadOnlyImpl).ToString() + " Verbose", "0");

        /// <summary>
        /// Variant of GetToDoTasksActiveWithPatient that never loads stored resolutions. It takes
        /// the tasks from GetAllActiveToDoTasks2 and drops only those that matching appointments
        /// complete. Every task it returns is built with a null resolution.
        /// </summary>
        public EbookingContract.ToDoTask[] GetToDoTasksActiveWithPatient2()
        {

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "GetToDoTasksActiveWithPatient2", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            List<ToDoTask> retVal = new List<ToDoTask>();

            List<string> newCompletedTaskIds = new List<string>();

                var tasks = this.dMSRawNew.GetAllActiveToDoTasks2();

                // Setting "skipTaskAutoCompletionAnalysisInSeaPats" set to exactly "1" skips the
                // appointment matching. Every fetched task is then returned, and the two extra
                // queries are not made.
                var skipTaskAutoCompletionAnalysis = System.Configuration.ConfigurationManager.AppSettings["skipTaskAutoCompletionAnalysisInSeaPats"];

                if (!"1".Equals(skipTaskAutoCompletionAnalysis))
                {

                    // Distinct patient ids of all fetched tasks. When there are none, for example
                    // no tasks at all, no appointment or calendar query is made.
                    string[] pacIds = tasks.Select(x => x.pac_id).Distinct().ToArray();


                    if (pacIds.Count() > 0)
                    {
                        // Loads appointments once for all these patients and removes canceled ones
                        // in memory, so matching below runs against this single list.
                        var apps = this.dMSRawNew.GetAppointmentsByPatientIV(pacIds).Where(app => !app.Canceled).ToArray();

                        var taskCals = this.dMSRawNew.GetToDoTaskCalendars(tasks.Select(task => task.id).ToArray());

                        foreach (var item in tasks)
                        {
                            var itemCals = taskCals.Where(cal => cal.todo_task_id == item.id);


                            // An appointment counts for the task when its first patient is the
                            // task's patient, its Activity equals the label exactly without
                            // trimming, its date lies from start_date inclusive to end_date
                            // exclusive, and the task has no calendars or lists the appointment's
                            // calendar. A missing start or end date leaves that side open.
                            // Patients[0] needs every fetched appointment to have at least one
                            // patient.
                            var itemApps = apps
                                .Where(app => app.Patients[0].PatientAisId == item.pac_id && app.Activity == item.label &&
                                app.Date.Date < (item.end_date.HasValue ? item.end_date.Value.Date : DateTime.MaxValue) &&
                                app.Date.Date >= (item.start_date.HasValue ? item.start_date.Value.Date : DateTime.MinValue) &&
                                (itemCals.Count() == 0 || (itemCals.Where(cal => cal.calendar_id == app.CalendarId).Count() > 0))).ToArray();



                            // Completed when at least one appointment matches and the count
                            // reaches repetition. For example, with repetition 2, one match keeps
                            // the task and three matches drop it. With repetition 0, one match
                            // drops the task, but zero matches never do.
                            if (itemApps.Length > 0 && itemApps.Length >= item.repetition)
                            {
                                newCompletedTaskIds.Add(item.id);
                            }
                        }
                    }
                }

            // Walks the original task order and builds a contract task with a null resolution for
            // each id not marked completed, so the result keeps the backend's order.
            foreach (var item in tasks)
            {
                if (!newCompletedTaskIds.Contains(item.id))
                {
                    EbookingContract.ToDoTask toDoTask = EBookingServer.DBTypes.ToDoTaskBuilder.GetToDoTask(item, null);
                    retVal.Add(toDoTask);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "GetToDoTasksActiveWithPatient2", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return retVal.ToArray();
        }

        public ToDoTask[] GetToDoTasksByApp(Guid appId)
        {
            List<ToDoTask> retVal = new List<ToDoTask>();

            var retdb = dMSRawNew.GetToDoTasksByApp(appId);
            return retdb.Select(db => EBookingServer.DBTypes.ToDoTaskBuilder.GetToDoTask(db, null)).ToList().ToArray();
        }

        /// <summary>
        /// Returns contract tasks built by the Dapper backend itself, not through
        /// addResolutionsToTodoTasks.
        /// </summary>
        public ToDoTask[] GetToDoTasksByApps(Guid[] appIds)
        {
            return dMSRawNew.GetToDoTasksByApps(appIds);
        }

        /// <summary>
        /// When includeInactive is false, the same open-only filter as
        /// GetToDoTasksActiveWithPatient is applied after resolutions are inferred. When true,
        /// resolved, auto-completed and date-passed tasks are all returned.
        /// </summary>
        public ToDoTask[] GetToDoTasksByPatient(int patId, bool includeInactive)
        {
            List<ToDoTask> retVal = new List<ToDoTask>();

            var tasks = dMSRawNew.GetToDoTasksByPatient(patId, includeInactive);
            this.addResolutionsToTodoTasks(retVal, tasks);

            if (!includeInactive)
            {
                retVal = retVal.Where(x => x.ResolutionType == null || x.ResolutionType == "NONE").ToList();
            }

            return retVal.ToArray();
        }

        private void addResolutionsToTodoTasks(List<ToDoTask> result, ToDoTaskDB[] toDoTaskDBs)
        {
            Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntfVerbose.DisplayName, "addResolutionsToTodoTasks", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
           
            string[] ids = toDoTaskDBs.Select(x => x.id).ToArray();

            List<ToDoTaskResolutionDB> resolutions;

            // One query loads the stored resolutions for all task ids. It is converted to a list
            // because inferred DONE_AUTO rows are appended to it later.
            resolutions = dMSRawNew.GetToDoTaskResolution(ids).ToList();


            // Drops stored DATE_PASSED and DONE_AUTO rows so these states are worked out again
            // from the current appointments and date, not taken from an older stored value.
            resolutions = resolutions.Where(x => x.resolution_type != "DATE_PASSED" && x.resolution_type != "DONE_AUTO").ToList();

            Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|*{1}|{2}", ssIntfVerbose.DisplayName, "addResolutionsToTodoTasks -> pos 1.", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            // Patient ids of tasks that have no effective resolution. The queue can hold the same
            // patient more than once, once per task.
            Queue<string> noResolutionPats = new Queue<string>();
            foreach (var item in toDoTaskDBs)
            {
                ToDoTaskResolutionDB resol = resolutions.Where(x => x.task_id == item.id).FirstOrDefault();
                // DONE_AUTO and DATE_PASSED rows were removed above, so in practice this finds
                // tasks with no stored row or a stored "NONE" row.
                if (resol == null || resol.resolution_type == "NONE" || resol.resolution_type == "DONE_AUTO" || resol.resolution_type == "DATE_PASSED")
                {
                    noResolutionPats.Enqueue(item.pac_id);
                }
            }

            Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|*{1}|{2}", ssIntfVerbose.DisplayName, "addResolutionsToTodoTasks -> pos 2.", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            // Mapa pro záznamy nesplněných úkolů podle id tohoto úkolu
            var resolutionAppointmentsIds = new Dictionary<string, Guid[]>();

            // The appointment and calendar queries run only when some task is still unresolved.
            if (noResolutionPats.Count > 0)
            {
                // Only patients with unresolved tasks are queried, and canceled appointments are
                // removed in memory.
                var apps = this.dMSRawNew.GetAppointmentsByPatientIV(noResolutionPats.ToArray()).Where(app => !app.Canceled).ToArray();
                var taskCals = this.dMSRawNew.GetToDoTaskCalendars(toDoTaskDBs.Select(task => task.id).ToArray());

                foreach (var item in toDoTaskDBs)
                {
                    var resol = resolutions.Where(x => x.task_id == item.id).FirstOrDefault();

                    var itemCals = taskCals.Where(cal => cal.todo_task_id == item.id);

                    // Repeats the unresolved test for each task, because the patient queue does
                    // not record which task each entry came from.
                    if (resol == null || resol.resolution_type == "NONE" || resol.resolution_type == "DONE_AUTO" || resol.resolution_type == "DATE_PASSED")
                    {
                        // Stahneme vsechny appointemnty kteryt sediji na PACID a Activitu z tasku
                        // Filtrujeme podle kalendare
                        var currentItemApps = apps.Where(app => app.Patients[0].PatientAisId == item.pac_id &&
                            app.Activity.Trim() == item.label.Trim() &&
                            app.Date.Date < (item.end_date.HasValue ? item.end_date.Value.Date : DateTime.MaxValue) &&
                            app.Date.Date >= (item.start_date.HasValue ? item.start_date.Value.Date : DateTime.MinValue) &&
                            (itemCals.Count() == 0 || (itemCals.Where(cal => cal.calendar_id == app.CalendarId).Count() > 0))).ToArray();


                        if (currentItemApps.Length > 0)
                        {
                            resolutionAppointmentsIds.Add(item.id, currentItemApps.Select(app => app.Id).ToArray());
                        }

                        if (currentItemApps.Length > 0 && currentItemApps.Length >= item.repetition)
                        {
                            //Nemá rozlišení , ale existuje appointment který se sem trefuje.
                            resolutions.Add(new ToDoTaskResolutionDB()
                            {
                                resolution_type = "DONE_AUTO",
                                task_id = item.id,
                                resolution_date = currentItemApps.OrderBy(a => a.Date).Last().Date,
                                resolution_note = string.Join("\n", currentItemApps.Select(a => string.Format("{0:d.M.yyyy}  {1:0}:{2:00}  {3}", a.Date, a.BeginTime.Hours, a.BeginTime.Minutes, a.Patients[0].Name)))
                            });
                        }
                    }
                }
            }
            Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|*{1}|{2}", ssIntfVerbose.DisplayName, "addResolutionsToTodoTasks -> pos 3.", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            // Builds the contract tasks. FirstOrDefault returns the first resolution row for the
            // task, and stored rows come before the appended DONE_AUTO rows. So a task with a
            // stored "NONE" row keeps NONE even when a DONE_AUTO row was appended for it.
            foreach (var item in toDoTaskDBs)
            {
                ToDoTaskResolutionDB resol = resolutions.Where(x => x.task_id == item.id).FirstOrDefault();

                // Pokud nemá rozlišení úlohy a bylo by datum, poznamename si to tam
                if (resol == null)
                {
                    // DATE_PASSED is added only when no resolution row exists at all and the end
                    // date is before today. For example, an end date of yesterday qualifies, while
                    // an end date of today does not, because the comparison is strict.
                    if (item.end_date != null && item.end_date < System.DateTime.Now.Date) resol = new ToDoTaskResolutionDB() { resolution_type = "DATE_PASSED", task_id = item.id, resolution_date = item.end_date.Value };
                }

                EbookingContract.ToDoTask toDoTask = EBookingServer.DBTypes.ToDoTaskBuilder.GetToDoTask(item, resol);

                // The matched appointment ids are attached whenever any appointment matched,
                // whatever resolution the task ends up with.
                if (resolutionAppointmentsIds.ContainsKey(item.id))
                {
                    //Pokud docasne vznikly po rozliseni _AUTO
                    toDoTask.ResolutionAppointmentsIds = resolutionAppointmentsIds[item.id];
                }
                result.Add(toDoTask);
            }

            Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntfVerbose.DisplayName, "addResolutionsToTodoTasks", string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }



        /// <summary>
        /// Goes straight to the Dapper backend, so stored resolutions are not combined with
        /// DONE_AUTO or DATE_PASSED inference.
        /// </summary>
        public ToDoTask[] GetToDoTasksByTaskIds(Guid[] tasksIds)
        {
            return dMSRawNew.GetToDoTasksByTaskIds(tasksIds);
        }

        /// <summary>
        /// Forwards to the Dapper backend's change-log query for the "created" entries of the given
        /// tasks.
        /// </summary>
        public ChangeLogDB[] GetToDoTasksChangeLogData(Guid[] toDoTaskIds)
        {
            return dMSRawNew.GetToDoTasksCreatedChangeLogDB(toDoTaskIds);
        }

        public IEnumerable<EServices.EsAppointment> GetUnsynchronizedAppointments(XmlDocument doc, int aisUserId)
        {
            return DMSRawOld.GetUnsynchronizedAppointments(doc, aisUserId);
        }

        public UserActivityDef[] GetUserActivities(string userid, GlobalActivityDef[] globalActivities)
        {
            return DMSRawOld.GetUserActivities(userid, globalActivities);
        }

        public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId)
        {
            return DMSRawOld.GetUserActivitiesByGlobalActivity(globalActId);
        }

        public UserPermissions GetUserPermissions(string authUserId)
        {
            return DMSRawOld.GetUserPermissions(authUserId);
        }

        public UserRedirect[] GetUserRedirects()
        {
            return DMSRawOld.GetUserRedirects();
        }

        public AvatarDef[] GetUsersAvatars(string[] userids)
        {
            return DMSRawOld.GetUsersAvatars(userids);
        }

        public Dictionary<string, string> GetUsersAvatarsHashes(string[] userids)
        {
            return DMSRawOld.GetUsersAvatarsHashes(userids);
        }

        public UserWHInfoDef[] GetUserWHInfo(User[] users)
        {
            return DMSRawOld.GetUserWHInfo(users);
        }

        public string GetValueFromManifest(string propertyname)
        {
            return DMSRawOld.GetValueFromManifest(propertyname);
        }

        public WHExceptionDef[] GetWHExceptions(Guid sourceIDfilter, Dictionary<string, PlanningSource> sources)
        {
            return DMSRawOld.GetWHExceptions(sourceIDfilter, sources);
        }

        public WHRuleDef GetWHRule(Guid ruleid)
        {
            return DMSRawOld.GetWHRule(ruleid);
        }

        public string GetWHRuleOwnerIDByRuleID(Guid ruleid)
        {
            return DMSRawOld.GetWHRuleOwnerIDByRuleID(ruleid);
        }

        public TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments)
        {
            return DMSRawOld.GetWorkingHours(dateSegments);
        }

        public TimeSegmentDef[] GetWorkingHoursDefs(DayOfWeek day, Guid calenId, DateTime date, bool validOnly)
        {
            return DMSRawOld.GetWorkingHoursDefs(day, calenId, date, validOnly);
        }

        public void GetWorkingHoursForDateSegmentRef(DateSegmentRef ds, Queue<TimeSegment> result)
        {
            DMSRawOld.GetWorkingHoursForDateSegmentRef(ds, result);
        }

        public void MarkAppointmentAsWebSynchronized(Guid appointmentUid)
        {
            DMSRawOld.MarkAppointmentAsWebSynchronized(appointmentUid);
        }

        /// <summary>
        /// Always goes to the Dapper backend, while the other ClickDoc holiday reads and
        /// SetClickDocHolidays go to the older one.
        /// </summary>
        public void MarkClickDocHolidayAsUnsynchronized(Guid clickDocHolidayId)
        {
            
            dMSRawNew.MarkClickDocHolidayAsUnsynchronized(clickDocHolidayId);

        }

        public void RemoveCalendarFromUserCalendars(string userid, Guid calenid)
        {
            DMSRawOld.RemoveCalendarFromUserCalendars(userid, calenid);
        }

        public void SaveHolidayToDb(EbookingContract.ESERVICES.Holiday holiday)
        {
            DMSRawOld.SaveHolidayToDb(holiday);
        }

        public void SaveNoteToDb(DayNote dayNote)
        {
            DMSRawOld.SaveNoteToDb(dayNote);
        }

        public ActivityGroup SetActivityGroup(ActivityGroup userActivityGroup)
        {
            return DMSRawOld.SetActivityGroup(userActivityGroup);
        }

        public void SetActivityType(ActivityType act, ActivityType origAct)
        {
            DMSRawOld.SetActivityType(act, origAct);
        }

        public void SetAppointmentQueueItem(Guid appId)
        {
            DMSRawOld.SetAppointmentQueueItem(appId);
        }


        /// <summary>
        /// The loginInfo argument is passed through as given, not the instance's LoginInfo
        /// property.
        /// </summary>
        public void SetAppointmentWithLoginInfo(Appointment app, Appointment origApp, ILoginInfoServerSide2 loginInfo)
        {
            DMSRawOld.SetAppointmentWithLoginInfo(app, origApp, loginInfo);
        }

        public void SetCalendar(Calendar calen, Calendar origCalen, Guid aisDbId, int aisUserId, string compName)
        {
            DMSRawOld.SetCalendar(calen, origCalen, aisDbId, aisUserId, compName);
        }

        public void SetCalendarsGroup(CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup, int aisUserId, string compName)
        {
            // The database id is taken from LoginInfo, which follows the flag, while the write
            // itself always goes to the older backend.
            DMSRawOld.SetCalendarsGroup(calendarsGroup, origCalendarsGroup, LoginInfo.AisDbId, aisUserId, compName);
        }

        public void SetCategories(List<Category> categories, List<Category> origCategs, int aisUserId, string compName)
        {
            // Same split as SetCalendarsGroup: AisDbId comes from the flag-selected login, and the
            // write goes to the older backend.
            DMSRawOld.SetCategories(categories, origCategs, LoginInfo.AisDbId, aisUserId, compName);
        }

        public void SetClickDocActivity(ClickDocActivityDef clickDocActivity)
        {
            DMSRawOld.SetClickDocActivity(clickDocActivity);
        }

        public void SetClickDocConfirmationLabelsCheck(LabelLocalRemoteIdPair labelLocalRemoteIdPair)
        {
            dMSRawNew.SetClickDocConfirmationLabelsCheck(labelLocalRemoteIdPair);
        }

        public void SetClickDocConfirmationPatientsCheck(
            PatientLocalRemoteIdPair patientLocalRemoteIdPair)
        {
            dMSRawNew.SetClickDocConfirmationPatientsCheck(patientLocalRemoteIdPair);
        }

        public void SetClickDocHolidays(ClickDocHoliday[] clickDocHolidays)
        {
            DMSRawOld.SetClickDocHolidays(clickDocHolidays);
        }

        public void SetClickDocHolidaysConfirmationCheck(HolidayLocalRemoteIdPair holidayLocalRemoteIdPair)
        {
            // Forwards to the Dapper method SetClickDocConfirmationHolidaysCheck, whose name
            // orders its words differently from this wrapper's.
            dMSRawNew.SetClickDocConfirmationHolidaysCheck(holidayLocalRemoteIdPair);
        }

        public void SetClickDocRowVersions(int? app_row_version, int? person_row_version, int? label_row_version)
        {
            dMSRawNew.SetClickDocRowVersions(app_row_version, person_row_version, label_row_version);
        }

        public void SetClickDocCorrelatorsAgenda(string agendaData, DateTime dtstamp)
        {
            dMSRawNew.SetClickDocCorrelatorsAgenda(agendaData, dtstamp);
        }

        public void SetConfigNew(XmlElement config, string userId, string computerName, XmlElement originalConfig = null)
        {
            DMSRawOld.SetConfigNew(config, userId, computerName, originalConfig);
        }

        public void SetConfirmationcheck(AppLocalRemoteIdPair appLocalRemoteIdPair)
        {
            // Appointment confirmation check goes to the Dapper backend, like the label, patient
            // and holiday checks above.
            dMSRawNew.SetConfirmationcheck(appLocalRemoteIdPair);
        }

        public void SetDayDefinition(Guid parentRuleID, DayDefinition origDayDef, DayDefinition newDayDef)
        {
            DMSRawOld.SetDayDefinition(parentRuleID, origDayDef, newDayDef);
        }

        public void SetDocumentLog(Guid DocId, DocType docType, ActionType actionType, string changeRecord, ILoginInfoServerSide2 loginInfo)
        {
            DMSRawOld.SetDocumentLog(DocId, docType, actionType, changeRecord, loginInfo);
        }
        public void SetEsActivity(EsActivityDef esActivity)
        {
            DMSRawOld.SetEsActivity(esActivity);
        }

        public void SetEsAppointment(Appointment appointment, EServices.AppointmentRequest rq)
        {
            DMSRawOld.SetEsAppointment(appointment, rq);
        }

        public LogEventInfo SetEvent(int userid, EventData payload)
        {
            return DMSRawOld.SetEvent(userid, payload);
        }

        public Response SetEvent(CallContext context, EventData payload, out LogEventInfo logEventInfo)
        {
            return DMSRawOld.SetEvent(context, payload, out logEventInfo);
        }

        public LogEventInfo[] SetEvents(int userid, EventData[] events)
        {
            return DMSRawOld.SetEvents(userid, events);
        }

        public Response SetEvents(CallContext context, SetEventRequests payload, out LogEventInfo[] logEventInfos)
        {
            return DMSRawOld.SetEvents(context, payload, out logEventInfos);
        }

        public void SetGlobalActivity(GlobalActivityDef activity)
        {
            DMSRawOld.SetGlobalActivity(activity);
        }

        public void SetPatientNote(PatientNote patNote)
        {
            DMSRawOld.SetPatientNote(patNote);
        }

        public void SetPreappointmentToFalse(Guid appointmentUid)
        {
            DMSRawOld.SetPreappointmentToFalse(appointmentUid);
        }

        public void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites)
        {
            DMSRawOld.SetPrintTemplate(template, setTemplate, setFavourites);
        }

        /// <summary>
        /// Saves one task through the Dapper backend's SetToDoTasks. None of the resolution
        /// inference done by the to-do reads happens here.
        /// </summary>
        public void SetToDoTask(ToDoTask toDoTask)
        {
            dMSRawNew.SetToDoTasks(toDoTask);
        }

        public void SetUserActivity(UserActivityDef activity)
        {
            DMSRawOld.SetUserActivity(activity);
        }

        public void SetUserAvatar(AvatarDef avatarDef)
        {
            DMSRawOld.SetUserAvatar(avatarDef);
        }

        public void SetUserPermissions(string authUserId, UserPermissions permissions)
        {
            DMSRawOld.SetUserPermissions(authUserId, permissions);
        }

        public void SetUserWHInfo(UserWHInfoDef userinfo)
        {
            DMSRawOld.SetUserWHInfo(userinfo);
        }

        public void SetValueInManifest(string propertyname, string value)
        {
            DMSRawOld.SetValueInManifest(propertyname, value);
        }

        public void SetWHException(WHExceptionDef whexception, PlanningSource[] sources)
        {
            DMSRawOld.SetWHException(whexception, sources);
        }

        public void SetWHRule(WHRuleDef origRule, WHRuleDef newRule)
        {
            DMSRawOld.SetWHRule(origRule, newRule);
        }

        public void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, Guid aisDbId, int aisUserId, string compName, string clientId)
        {
            DMSRawOld.SetWorkingHoursDefs(listDefs, origListDefs, aisDbId, aisUserId, compName, clientId);
        }

        /// <summary>
        /// The out values are whatever the older backend sets, and the boolean result comes
        /// straight from it.
        /// </summary>
        public bool TryLookupAppointmentId(string vxAppointmentUid, string appointmentIdA, out Guid appointmentId, out bool canceled, out bool preAppointment)
        {
            return DMSRawOld.TryLookupAppointmentId(vxAppointmentUid, appointmentIdA, out appointmentId, out canceled, out preAppointment);
        }

        public void UnCancelAppointment(Guid appointmentUid)
        {
            DMSRawOld.UnCancelAppointment(appointmentUid);
        }

        /// <summary>
        /// Working-hour, note and appointment writes from SetWHException down to here all go to the
        /// older backend whatever useDapper says.
        /// </summary>
        public void UpdatePatientId(Guid appointmentId, string patientid)
        {
            DMSRawOld.UpdatePatientId(appointmentId, patientid);
        }



    }

}
