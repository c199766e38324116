/*
 * Server-side data access for the booking database: it reads and writes appointments, calendars,
 * eServices and ClickDoc appointment documents, to-do tasks, events, change-log rows and the
 * property/value settings in clickdoc_info. It reaches the same store by two routes: the con
 * wrapper, used for generic Set/Get/Update/Delete/Exist/Query calls and for schema probes, and
 * conNpgsql, used for Dapper and Dapper.Contrib queries mapped onto the *DB types. Many writes are
 * followed by revocations on the injected cache. Those are keyed either by database id, for
 * ClickDoc info, correlators and unsynchronized appointments, or by the calendar-and-day segment
 * that getDateSegmentRefFromAppointment finds for an appointment. Optional tables and columns are
 * checked through con.Database.Schema before use, so against a schema without them a call writes
 * less or returns empty data instead of failing. Many methods write entry and exit trace lines
 * gated by the ssIntf switch.
 */
using CalendarCntl;
using CalendarCntl.Contract;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using Dapper;
using Dapper.Contrib.Extensions;
using EBooking;
using EbookingContract;
using EbookingContract.ClickDoc;
using EBookingServer.ClickDoc;
using EBookingServer.DBTypes;
using EBookingServer.EServices;
using MSQL;
using Newtonsoft.Json;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace EBookingServer
{
    public partial class DataManagerServerRawDapper
    {
        /// <summary>
        /// Receives the revocations made after writes; entries are keyed by database id (ClickDoc
        /// info, correlators, unsynchronized appointments, notes) or by a DateSegmentRef of
        /// calendar and day for appointments.
        /// </summary>
        private readonly IEBookingCacheRevoke cache;

        /// <summary>
        /// Source of both connection kinds: con and conNpgsql ask it again on every access instead
        /// of keeping a connection in a field.
        /// </summary>
        private readonly SqlDatabaseConnectionLazy conLazy;

        /// <summary>
        /// Supplies AisDbId, used as cache key and as the dbid property, plus the database and user
        /// ids of the current login that SetToDoTasks writes into each task.
        /// </summary>
        private readonly ILoginInfoServerSide2 loginInfo;

        /// <summary>
        /// Gates every entry and exit trace line in this class. The switch name is the lower-cased
        /// name of DataManagerServerRaw, and its default value "1" turns it on unless configuration
        /// overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DataManagerServerRaw).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DataManagerServerRaw), "1");

        /// <summary>
        /// The two switches below reuse the same base name with "Data" and "Verbose" appended, and
        /// default to off ("0").
        /// </summary>
        private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(DataManagerServerRaw).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(DataManagerServerRaw) + " Data", "0");

        private static BooleanSwitch ssIntfVerbose = new BooleanSwitch(typeof(DataManagerServerRaw).Name.ToLowerInvariant() + "Verbose", "Protokoluje rozhranni " + typeof(DataManagerServerRaw) + " Verbose", "0");

        /// <summary>
        /// All three dependencies are required: a null argument throws ArgumentNullException before
        /// any field is assigned, so a constructed instance never holds a null dependency.
        /// </summary>
        public DataManagerServerRawDapper(ILoginInfoServerSide2 loginInfo, SqlDatabaseConnectionLazy con, IEBookingCacheRevoke cache)
        {
            if (loginInfo == null)
            {
                throw new ArgumentNullException("loginInfo");
            }
            if (con == null)
            {
                throw new ArgumentNullException("con");
            }
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }
            this.conLazy = con;
            this.loginInfo = loginInfo;
            this.cache = cache;
        }

        /// <summary>
        /// Asks conLazy on every access. Code that stores the returned object keeps that one, while
        /// each new read of con goes back to the lazy wrapper.
        /// </summary>
        public virtual SqlDatabaseConnection con => this.conLazy.GetConnection();

        public Guid dbid => this.loginInfo.AisDbId;

        public IAppointmentThrottlingManager DelayedG2ChangeNotifier { get; set; }

        public ILoginInfoServerSide2 LoginInfo => this.loginInfo;

        /// <summary>
        /// Npgsql connection behind every Dapper and Dapper.Contrib call here. Like con it is
        /// virtual, so a subclass can supply its own connection.
        /// </summary>
        protected virtual NpgsqlConnection conNpgsql => this.conLazy.GetConnectionNpgsql();

        /// <summary>
        /// Builds the "yyyy-MM-dd 00:00:00" text by hand: day and month are padded to two digits,
        /// so day 5 of month 3 ends in "-03-05 00:00:00". The year is not padded, and the time of
        /// day is always replaced by midnight.
        /// </summary>
        public static string DateToDbFormat(DateTime date)
        {
            var day = date.Day.ToString();
            var month = date.Month.ToString();
            var year = date.Year.ToString();
            if (day.Length == 1)
            {
                day = "0" + day;
            }
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            return year + "-" + month + "-" + day + " 00:00:00";
        }

        /// <summary>
        /// Resolves an eServices calendar reference to a local calendar id in two steps: first as a
        /// GUID that must exist in calendars, then as a case-insensitive match on a calendar's
        /// name, short name or abbreviation. Returns null when neither step finds a calendar.
        /// </summary>
        public Guid? AssignCalendarToEServicesCalendar(string eServicesCalendar)
        {
            // Entry trace layout: the switch name in brackets, '+' and the method name, the
            // round-trip timestamp and 'R' with the managed thread id, then the arguments. The
            // matching exit line uses '-' and the result.
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+AssignCalendarToEServicesCalendar|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, eServicesCalendar));
            Guid? result = null;
            {
                // Guid.TryParse returns false for null or non-GUID text, so the existence query
                // runs only for well-formed ids. A GUID with no calendars row falls through to the
                // name match.
                if (Guid.TryParse(eServicesCalendar, out Guid calendarGuid) && con.Exist("calendars", new[] { "id" }, new object[] { calendarGuid }))
                {
                    result = calendarGuid;
                }
            }

            // exact match of esCalendar with calendar name from database
            if (result == null)
            {
                // getCallendarNames yields three pairs per calendar row (name, short name,
                // abbreviation), so the text may match any of them. The first hit in row order
                // wins and the loop stops.
                foreach (var item in getCallendarNames(this.dbid))
                {
                    // ignoreCase makes "Room A" equal "ROOM a"; a null eServicesCalendar never
                    // compares equal to a name.
                    if (string.Compare(eServicesCalendar, item.Value, ignoreCase: true) == 0)
                    {
                        result = item.Key;
                        break;
                    }
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-AssignCalendarToEServicesCalendar|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result));
            return result;
        }

        /// <summary>
        /// Stores the environment, client id and client secret as three property/value rows of
        /// clickdoc_info, then drops both the cached ClickDoc info and the correlators so the next
        /// read sees the new credentials. When the table is absent the call does nothing and raises
        /// no error.
        /// </summary>
        public void ClickDocActivation(ClickDocEnvironment environment, Guid clientId, Guid clientSecret)
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "environment", environment });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "client_id", clientId });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "client_secrect", clientSecret });

                cache.RevokeClickDocInfo(this.dbid);
                cache.RevokeClickDocCorrelators(this.dbid);
            }
        }

        /// <summary>
        /// Writes empty strings to gpl_lastpatient, gpl_end and gpl_start, the same value
        /// ClickDocSetGplStatus stores for a missing timestamp or patient. It then revokes the
        /// cached info so readers see the reset at once.
        /// </summary>
        public void ClickDocPatientsRunUpdate()
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "gpl_lastpatient", string.Empty });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "gpl_end", string.Empty });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "gpl_start", string.Empty });

                cache.RevokeClickDocInfo(this.dbid);
            }
        }

        /// <summary>
        /// Null timestamps are stored as empty strings and present ones as 14-digit yyyyMMddHHmmss
        /// text, so a value at 14:05:09 ends in "140509". Both properties are written before the
        /// cache is revoked.
        /// </summary>
        public void ClickDocSetAppConsistStatus(DateTime? appconsist_start, DateTime? appconsist_checkedto)
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                var date_start = appconsist_start.HasValue ? appconsist_start.Value.ToString("yyyyMMddHHmmss") : string.Empty;
                var date_end = appconsist_checkedto.HasValue ? appconsist_checkedto.Value.ToString("yyyyMMddHHmmss") : string.Empty;

                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "appconsist_start", date_start });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "appconsist_checkedto", date_end });
                cache.RevokeClickDocInfo(this.dbid);
            }
        }

        /// <summary>
        /// Writes four status properties in one pass. Each timestamp becomes yyyyMMddHHmmss text,
        /// or an empty string when null, and a null gpl_lastpatient is stored as an empty string as
        /// well. The cached ClickDoc info is revoked only after all four writes.
        /// </summary>
        public void ClickDocSetGplStatus(DateTime? gpl_start, DateTime? gpl_end, string gpl_lastpatient, DateTime? pats_updcheck_start)
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                var date_start = gpl_start.HasValue ? gpl_start.Value.ToString("yyyyMMddHHmmss") : string.Empty;
                var date_end = gpl_end.HasValue ? gpl_end.Value.ToString("yyyyMMddHHmmss") : string.Empty;
                var date_pats_updcheck_start = pats_updcheck_start.HasValue ? pats_updcheck_start.Value.ToString("yyyyMMddHHmmss") : string.Empty;

                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "gpl_start", date_start });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "gpl_end", date_end });

                var param1 = gpl_lastpatient != null ? gpl_lastpatient : string.Empty;
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "gpl_lastpatient", param1 });

                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "pats_updcheck_start", date_pats_updcheck_start });
                cache.RevokeClickDocInfo(this.dbid);
            }
        }

        /// <summary>
        /// Passes the sync mode enum and the external system name to con.Set unchanged. How the
        /// enum value and a null name end up in the value column is left to con.Set.
        /// </summary>
        public void ClickDocSetPatientsSync(ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem)
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "pats_sync_mode", pats_sync_mode });
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "pats_sync_extsystem", pats_sync_extsystem });

                cache.RevokeClickDocInfo(this.dbid);
            }
        }

        /// <summary>
        /// Records each eServices appointment carried in parameters as a row of esappointments,
        /// then flags the linked local appointment for web re-synchronization and drops the
        /// affected caches.
        /// </summary>
        public XmlElement CommitCreateEsAppointments(XmlElement parameters)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+CommitCreateEsAppointments|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, parameters.OuterXml));
            // Only direct child elements named appointment are processed; a parameters element
            // with none only produces the two trace lines.
            foreach (XmlElement appointmentElem in parameters.SelectNodes("appointment"))
            {
                var req = new EBooking.EServices.AppointmentRequest(appointmentElem);
                var appointmentXml = req.ToDbXml();
                string[] collumnNames;
                object[] values;
                // Both ids are needed: AppointmentUid keys the esappointments row and
                // AppointmentIdAis links it to the appointments row. new Guid throws
                // FormatException for an AppointmentIdAis that is not a GUID, which ends the whole
                // batch at that element.
                if (req.AppointmentUid != null && req.AppointmentIdAis != null)
                {
                    collumnNames = new[] { "id", "appointment_id", "vxpatientuid", "appointment" };
                    values = new object[] { req.AppointmentUid, new Guid(req.AppointmentIdAis), req.Vxpatientuid, appointmentXml };
                    // Optional columns are appended to names and values in the same order, which
                    // keeps the two arrays index-aligned. On a schema without them, the row is
                    // written with the four base columns only.
                    if (con.Database.Schema.GetIsColumnName("esappointments", "appointmentstatus"))
                    {
                        collumnNames = collumnNames.Concat(new string[] { "appointmentstatus" }).ToArray();
                        values = values.Concat(new object[] { req.Appointmentstatus }).ToArray();
                    }
                    if (con.Database.Schema.GetIsColumnName("esappointments", "calendarid"))
                    {
                        collumnNames = collumnNames.Concat(new string[] { "calendarid" }).ToArray();
                        values = values.Concat(new object[] { req.EServicesCalendarId }).ToArray();
                    }

                    con.Set("esappointments", collumnNames, values);
                    // Clearing web_synchronized on the linked appointment makes
                    // GetEsDirtyAppointmentIds list it again (when it is dated today or later).
                    // The unsynchronized-appointments cache is revoked so that list is rebuilt.
                    con.Update("appointments", new[] { "id", "web_synchronized" }, new object[] { req.AppointmentIdAis, false });
                    this.cache.RevokeUnsynchronizedAppointments(this.dbid);
                    Guid appId;
                    // The calendar and date of the appointment are read back from its row so that
                    // only the cached day segment holding it is revoked.
                    if (Guid.TryParse(req.AppointmentIdAis, out appId))
                    {
                        var dateSegment = this.getDateSegmentRefFromAppointment(appId);
                        this.cache.RevokeAppointments(dateSegment);
                    }
                }
                else
                {
                    // A request missing either id is only traced, with its DB XML, and skipped; it
                    // does not stop the loop.
                    Trace.WriteLine(req.ToDbXml());
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-CommitCreateEsAppointments|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid));
            // Always returns null; the outcome shows only in the database and cache changes.
            return null;
        }

        /// <summary>
        /// Removes each listed esappointments row by AppointmentUid and flags the linked
        /// appointment for re-synchronization, the same way the create path does.
        /// </summary>
        public XmlElement CommitDeleteEsAppointments(XmlElement parameters)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+CommitDeleteEsAppointments|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, parameters.OuterXml));
            foreach (XmlElement appointmentElem in parameters.SelectNodes("appointment"))
            {
                var req = new EBooking.EServices.AppointmentRequest(appointmentElem);
                req.ToDbXml();
                if (req.AppointmentUid != null)
                {
                    con.Delete("esappointments", new[] { "id" }, new object[] { req.AppointmentUid });
                    con.Update("appointments", new[] { "id", "web_synchronized" }, new object[] { req.AppointmentIdAis, false });
                    this.cache.RevokeUnsynchronizedAppointments(this.dbid);
                    Guid appId;
                    // TryParse guards the cache step: a request without a parsable
                    // AppointmentIdAis still has its row deleted, but no day segment is revoked.
                    if (Guid.TryParse(req.AppointmentIdAis, out appId))
                    {
                        var dateSegment = this.getDateSegmentRefFromAppointment(appId);
                        this.cache.RevokeAppointments(dateSegment);
                    }
                }
                else
                {
                    Trace.WriteLine(req.ToDbXml());
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-CommitDeleteEsAppointments|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid));
            return null;
        }

        /// <summary>
        /// Applies one eServices appointment change, using only the element that describes the new
        /// state, and writes it exactly as CommitCreateEsAppointments writes a new request.
        /// </summary>
        public XmlElement CommitUpdateEsAppointment(XmlElement parameters)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+CommitUpdateEsAppointment|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, parameters.OuterXml));
            // Elements with any other updaterole are ignored. When several carry 'new',
            // SelectSingleNode returns the first in document order.
            XmlElement newReqElem = parameters.SelectSingleNode("appointment[@updaterole='new']") as XmlElement;
            if (newReqElem == null)
            {
                throw new ArgumentException("Nenalezen element appointment[@updaterole='new'].", "parameters");
            }
            var req = new EBooking.EServices.AppointmentRequest(newReqElem);
            var appointmentXml = req.ToDbXml();
            // Same write as in CommitCreateEsAppointments, for this single request; requests
            // missing an id are traced and skipped.
            if (req.AppointmentUid != null && req.AppointmentIdAis != null)
            {
                string[] collumnNames = new[] { "id", "appointment_id", "vxpatientuid", "appointment" };
                object[] values = new object[] { req.AppointmentUid, new Guid(req.AppointmentIdAis), req.Vxpatientuid, appointmentXml };
                if (con.Database.Schema.GetIsColumnName("esappointments", "appointmentstatus"))
                {
                    collumnNames = collumnNames.Concat(new string[] { "appointmentstatus" }).ToArray();
                    values = values.Concat(new object[] { req.Appointmentstatus }).ToArray();
                }
                if (con.Database.Schema.GetIsColumnName("esappointments", "calendarid"))
                {
                    collumnNames = collumnNames.Concat(new string[] { "calendarid" }).ToArray();
                    values = values.Concat(new object[] { req.EServicesCalendarId }).ToArray();
                }
                con.Set("esappointments", collumnNames, values);
                con.Update("appointments", new[] { "id", "web_synchronized" }, new object[] { req.AppointmentIdAis, false });
                this.cache.RevokeUnsynchronizedAppointments(this.dbid);
                Guid appId;
                if (Guid.TryParse(req.AppointmentIdAis, out appId))
                {
                    var dateSegment = this.getDateSegmentRefFromAppointment(appId);
                    this.cache.RevokeAppointments(dateSegment);
                }
            }
            else
            {
                Trace.WriteLine(req.ToDbXml());
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-CommitUpdateEsAppointment|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid));
            return null;
        }

        /// <summary>
        /// Notes are keyed by day: date.Date drops the time part, so any time on that day deletes
        /// the same row. The cache revoke receives the date exactly as passed in.
        /// </summary>
        public void DeleteNoteFromDb(DateTime date)
        {
            var columnNames = new[] { "date" };
            var values = new object[] { date.Date };
            con.Delete("notes", columnNames, values);
            cache.RevokeDayNote(this.loginInfo.AisDbId, date);
        }

        /// <summary>
        /// Deletes the note stored under this database id and patient id, then revokes the same key
        /// in the cache.
        /// </summary>
        public void DeletePatientNoteFromDb(string patientId)
        {
            var columnNames = new[] { "dbid", "userid" };
            var values = new object[] { this.loginInfo.AisDbId, patientId };
            con.Delete("notepatient", columnNames, values);
            cache.RevokePatientNote(this.loginInfo.AisDbId, patientId);
        }

        /// <summary>
        /// Removes the template row by id; there is no cache entry to revoke for templates.
        /// </summary>
        public void DeletePrintTemplate(System.Guid templateid)
        {
            string[] coumnNames = new string[] { "id" };
            object[] values = new object[] { templateid };
            con.Delete("print_templates", coumnNames, values);
        }

        /// <summary>
        /// Releases nothing: connections are fetched from conLazy on each access and are not closed
        /// here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Runs one parameterized script inside its own transaction and returns either its scalar
        /// result or its affected-row count.
        /// </summary>
        public int ExecuteServiceScript(ServiceScript serviceScript)
        {
            var cmdTxt = serviceScript.Query;
            var connection = con.Connection;
            var returnvalue = 0;

            // The command and the transaction share the connection from con.Connection. If
            // execution throws, the using blocks dispose the transaction without Commit, so its
            // changes are rolled back.
            using (var trans = connection.BeginTransaction())
            using (var cmd = connection.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = cmdTxt;

                // Each script parameter is bound under its ID as the name, so the IDs must match
                // the placeholders in the query text.
                foreach (ServiceScriptParam p in serviceScript.Params)
                {
                    var param = cmd.CreateParameter();
                    param.ParameterName = p.ID;
                    param.Value = p.Value;
                    cmd.Parameters.Add(param);
                }

                if (serviceScript.IsScalar)
                {
                    // The scalar is unboxed straight to int, so the query must yield a 32-bit
                    // integer. Any other type throws InvalidCastException and a null throws
                    // NullReferenceException, both before the commit.
                    returnvalue = (int)cmd.ExecuteScalar();
                }
                else
                {
                    // Non-scalar scripts return the number of affected rows reported by
                    // ExecuteNonQuery.
                    returnvalue = cmd.ExecuteNonQuery();
                }

                trans.Commit();
            }
            return returnvalue;
        }

        /// <summary>
        /// Checks only for an appointments row with this id; canceled appointments count as
        /// existing.
        /// </summary>
        public bool ExistsAppointment(Guid appointmentUid)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+ExistsAppointment|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, appointmentUid));
            bool result = con.Exist("appointments", new[] { "id" }, new object[] { appointmentUid });
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-ExistsAppointment|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result));
            return result;
        }

        /// <summary>
        /// Schema probe only; no configuser rows are read.
        /// </summary>
        public bool ExistsTableConfiguser()
        {
            return con.Database.Schema.ExistsTable("configuser");
        }

        /// <summary>
        /// Yields one TimeSegmentDefInfo per web working-hours definition that starts before until.
        /// Only working hours of active, non-canceled 'User' calendars with eservices_active set,
        /// and which are themselves not canceled, are included.
        /// </summary>
        public IEnumerable<TimeSegmentDefInfo> GenerateInfoForColumnDefinition(DateTime until)
        {
            // Because of yield return, nothing in this method, this trace included, runs until the
            // caller starts enumerating.
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GenerateInfoForColumnDefinition|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, until));

            const string SELECT_DATE = @"SELECT 
                         ebooking.working_hours.repetition
                        ,ebooking.working_hours.start_date
                        ,ebooking.working_hours.calendar_id
                        ,ebooking.working_hours.day_type
                        ,ebooking.working_hours.id
                         FROM ebooking.calendars JOIN ebooking.working_hours on ebooking.working_hours.calendar_id=ebooking.calendars.id 
                   WHERE ebooking.calendars.resource_type='User' AND ebooking.working_hours.type='Web'
                     AND ebooking.working_hours.canceled=false
                     AND ebooking.calendars.canceled=false AND ebooking.calendars.eservices_active=true AND ebooking.working_hours.start_date < @stopDate";
            // The parameter spec names @stopDate and gives its type, Date, after the colon.
            Object[,] res = con.Query(SELECT_DATE, new string[] { "@stopDate:Date" }, new Object[] { until });
            // Columns are read by position in SELECT order: 0 repetition, 1 start date, 2 calendar
            // id, 3 day type, 4 working-hours id. Changing the SELECT means changing these
            // indexes.
            for (int ri = 0; ri < res.GetLength(0); ri++)
            {
                var result = new TimeSegmentDefInfo();
                // Both enums are parsed case-insensitively from their stored text, so 'monday'
                // becomes DayOfWeek.Monday. Text with no matching name throws ArgumentException in
                // the middle of enumeration.
                result.repeatPeriod = (RepeatPeriod)Enum.Parse(typeof(RepeatPeriod), res[ri, 0].ToString(), true);
                result.startDate = Convert.ToDateTime(res[ri, 1]);
                result.calendarId = new Guid(res[ri, 2].ToString());
                result.dayType = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), res[ri, 3].ToString(), ignoreCase: true);
                result.TimeSegmentId = new Guid(res[ri, 4].ToString());
                yield return result;
            }
            // Reached only after the caller has consumed every row; an enumeration that is
            // abandoned early never writes this line.
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GenerateInfoForColumnDefinition|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid));
        }

        [Obsolete("Table activity_types is replaced by wh_global_activities.")]
        public ActivityType GetActivityType(Guid activityTypeId)
        {
            // The table description lists the columns. values holds the key in slot 0, and con.Get
            // fills the remaining slots by reference when the row exists; a missing row gives
            // null.
            string[] tableDescription = ActivityType.GetTableDescription();
            var values = new object[tableDescription.Length];
            values[0] = activityTypeId;
            ActivityType result;
            if (con.Get("activity_types", tableDescription, ref values))
            {
                result = new ActivityType(values);
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Reads every calendars row through NextVFirst and builds one Calendar per row from its
        /// column values, in the order the rows come back.
        /// </summary>
        public Calendar[] GetAllCalendars()
        {
            var result = new Queue<Calendar>();
            string[] tableDescription = Calendar.GetTableDescription();
            var values = new object[tableDescription.Length];
            Object[,] res = con.NextVFirst("calendars", tableDescription, values, 1024L);
            for (int ri = 0; ri < res.GetLength(0); ri++)
            {
                // The same values array is refilled column by column for each row before the
                // Calendar constructor receives it.
                for (int ci = 0; ci < res.GetLength(1); ci++)
                {
                    values[ci] = res[ri, ci];
                }
                var cal = new Calendar(values);
                result.Enqueue(cal);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Loads one appointment with all its attachments: patients, presence, participation
        /// confirmation, eServices documents, the eServices request and, when that table exists,
        /// the ClickDoc request.
        /// </summary>
        public Appointment GetAppointmentById(Guid appointmentId)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentById|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), appointmentId));
            Appointment result = null;
            var dummyGuid = Guid.Empty;
            // Guid.Empty returns null without touching the database.
            if (!dummyGuid.Equals(appointmentId))
            {
                // MatchNamesWithUnderscores is a static Dapper setting for the whole process. It
                // lets snake_case columns such as appointment_id map onto properties like
                // AppointmentId, and setting it here also affects every other Dapper query in the
                // process.
                DefaultTypeMap.MatchNamesWithUnderscores = true;
                // Dapper.Contrib's Get looks the row up by the key of AppointmentDB and returns
                // null when there is none, which leaves result null.
                var appointmentDB = conNpgsql.Get<AppointmentDB>(appointmentId);
                if (appointmentDB != null)
                {
                    result = AppointmentBuilder.GetAppointment(appointmentDB);
                    {
                        // surname is aliased to surename so the column matches the name Dapper
                        // maps onto PatientDB.
                        string command = @"SELECT appointment_id, patient_ais_id, name, rc, forename, surname as surename FROM ebooking.appointed_patients WHERE appointment_id=@appointmentId";
                        IEnumerable<PatientDB> patients = conNpgsql.Query<PatientDB>(command, new { appointmentId });
                        // When no patient row is linked, Patients keeps whatever
                        // AppointmentBuilder set.
                        if (patients != null && patients.Count() > 0)
                        {
                            List<Patient> patientsDBResult = patients.Select(x => new Patient((IPatient)x)).ToList();
                            result.Patients = patientsDBResult;
                        }
                    }

                    //// get presence
                    {
                        var presences = this.GetPresencesByAppIds(new Guid[] { appointmentDB.Id });
                        // The presence state and its timestamp come from the first presence row
                        // returned for this appointment.
                        if (presences != null && presences.Length > 0)
                        {
                            result.PresenceState = EbookingContract.PresenceConstants.GetPresenceStateById(presences[0].presence_state_id.ToString());
                            result.PresenceStateDate = presences[0].created;
                        }
                    }

                    //// get participation confirmation
                    {
                        var participationConfirmed = this.GetParticipationConfirmedByAppIds(new Guid[] { appointmentDB.Id });
                        // A missing entry means not confirmed. This covers both an appointment
                        // with no confirmation row and an empty dictionary because the
                        // participat_confirm table does not exist.
                        if (participationConfirmed != null && participationConfirmed.TryGetValue(appointmentDB.Id, out bool confirms))
                        {
                            result.ParticipationConfirmed = confirms;
                        }
                        else
                        {
                            result.ParticipationConfirmed = false;
                        }
                    }

                    // added es appointments
                    {
                        string command = @"SELECT appointment FROM ebooking.esappointments WHERE appointment_id=@appointmentId";
                        var esAppointmentsDB = conNpgsql.Query<EsAppointmentDB>(command, new { appointmentId });
                        List<XmlElement> esAppointments = esAppointmentsDB.Select(x => x.appointment.DocumentElement).ToList();
                        // EsAppointments is always a list afterwards, empty when no esappointments
                        // rows are linked.
                        if (esAppointments != null && esAppointments.Count > 0)
                        {
                            result.EsAppointments = esAppointments;
                        }
                        else
                        {
                            result.EsAppointments = new List<XmlElement>();
                        }
                    }

                    // added es appointment request
                    {
                        string command = @"SELECT appointment FROM ebooking.appointment_eservices WHERE appointment_id=@appointmentId";
                        var esAppointmentsDB = conNpgsql.Query<AppointmentEservicesDB>(command, new { appointmentId });
                        List<XmlElement> esAppointments = esAppointmentsDB.Select(x => x.AppointmentXmlDoc.DocumentElement).ToList();
                        // Only the first appointment_eservices document is kept as the request.
                        if (esAppointments != null && esAppointments.Count > 0)
                        {
                            result.EsAppointmentRequest = esAppointments[0];
                        }
                    }

                    // added ClickdDocAppointments
                    if (con.Database.Schema.ExistsTable("appointment_clickdoc"))
                    {
                        string command = "SELECT appointment FROM ebooking.appointment_clickdoc WHERE appointment_id=@appointmentId";
                        var esAppointmentsDB = conNpgsql.Query<AppointmentClickDocDB>(command, new { appointmentId });
                        List<XmlElement> esAppointments = esAppointmentsDB.Select(x => x.AppointmentXmlDoc.DocumentElement).ToList();
                        if (esAppointments != null && esAppointments.Count > 0)
                        {
                            result.ClickDocAppointmentRequest = esAppointments[0];
                        }
                    }
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentById|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result));
            return result;
        }

        /// <summary>
        /// Finds appointments that have no appointed patient and whose label contains the fragment,
        /// optionally only from today on and only in the given calendars.
        /// </summary>
        public Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByLabel|{1}|{2}|{3}|{4}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), labelFragment, onlyFutureApps, calendars == null ? string.Empty : string.Join(",", calendars)));
            var result = new Appointment[0];
            {
                string schemaId = string.Join(",", Appointment.GetTableDescription());
                string command = string.Empty;
                // Matches the whole input against any uppercase prefix of "NEZALOŽEN", written
                // with Ž or Z, from "N" up to the full word. Matching is case-sensitive, so "NEZ"
                // matches and "nez" does not.
                Regex reg = new Regex("^N$|^NE$|^NEZ$|^NEZA$|^NEZAL$|^NEZALO$|^NEZALO[ŽZ]$|^NEZALO[ŽZ]E$|^NEZALO[ŽZ]EN$", RegexOptions.Multiline);
                if (reg.Match(labelFragment).Success)
                {
                    // In this branch the label is not filtered, so every patientless appointment
                    // from @date on is returned, whatever its label.
                    command = $@"SELECT {schemaId}, appointed_patients.appointment_id FROM appointments LEFT JOIN appointed_patients ON appointed_patients.appointment_id=appointments.id WHERE appointed_patients.appointment_id IS NULL AND date >= @date";
                }
                else
                {
                    // ILIKE makes the label match case-insensitive. The LEFT JOIN with
                    // appointment_id IS NULL keeps only appointments that have no appointed
                    // patient.
                    command = $@"SELECT {schemaId}, appointed_patients.appointment_id FROM appointments LEFT JOIN appointed_patients ON appointed_patients.appointment_id=appointments.id WHERE label ILIKE @labelFragment AND appointed_patients.appointment_id IS NULL AND date >= @date";
                }

                // DateTime.MinValue lets every date pass date >= @date. With onlyFutureApps the
                // bound becomes midnight today, so anything dated today still qualifies.
                DateTime date = DateTime.MinValue;
                if (onlyFutureApps)
                {
                    date = DateTime.Now.Date;
                }
                // Wrapped in % for a substring match, so "kon" becomes "%kon%". This happens after
                // the regex test, so the test sees the raw input.
                labelFragment = $"%{labelFragment}%";
                IEnumerable<AppointmentDB> appointments = this.conNpgsql.Query<AppointmentDB>(command, new { labelFragment, date });
                if (appointments != null && appointments.Count() > 0)
                {
                    result = appointments.Select(x => AppointmentBuilder.GetAppointment(x)).ToArray();
                }

                // Calendar filtering happens in memory after the query; null or empty calendars
                // means no calendar filter.
                if (calendars != null && calendars.Length > 0)
                {
                    result = result.Where(x => calendars.Contains(x.CalendarId)).ToArray();
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByLabel|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result == null ? "null" : result.Length.ToString()));
            return result;
        }

        /// <summary>
        /// Lists every appointment of one patient, canceled ones included, with its patients,
        /// presence state, participation confirmation and eServices documents.
        /// </summary>
        public Appointment[] GetAppointmentsByPatient(string patId)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByPatient|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patId));
            var result = new Appointment[0];

            {
                DefaultTypeMap.MatchNamesWithUnderscores = true;
                string command = @"SELECT appointment_id, patient_ais_id, name, rc FROM ebooking.appointed_patients WHERE patient_ais_id=@patId";
                IEnumerable<PatientDB> patients = conNpgsql.Query<PatientDB>(command, new { patId });
                if (patients != null && patients.Count() > 0)
                {
                    // Gives one appointment id per appointed_patients row, so the same appointment
                    // can appear twice in the list. The IN list accepts the repeat, and each row
                    // is loaded once.
                    Guid[] appoActivIds = patients.Select(x => x.Appointment_Id).ToArray();
                    // excludeCanceled is false here, unlike in GetAppointmentsByPatientIV.
                    result = this.GetAppointmentByIdIV(appoActivIds, false);

                    //// get presence
                    {
                        var presences = this.GetPresencesByAppIds(appoActivIds);
                        foreach (var app in result)
                        {
                            // Each appointment gets every row of this patient linked to it,
                            // converted through the IPatient interface.
                            app.Patients = patients.Where(x => x.Appointment_Id == app.Id).Select(x => new Patient((IPatient)x)).ToList();

                            var presencesActivit = presences.Where(x => x.appointment_id == app.Id);
                            if (presencesActivit != null && presencesActivit.Count() > 0)
                            {
                                // When several presence rows belong to one appointment, the first
                                // one returned sets the state. Appointments without any keep the
                                // state the builder gave them.
                                app.PresenceState = new PresenceStateCrate(EbookingContract.PresenceConstants.GetPresenceStateById(presencesActivit.First().presence_state_id.ToString()), null).PresenceState;
                            }
                        }
                    }

                    //// get participation confirmation
                    {
                        var participationConfirmed = this.GetParticipationConfirmedByAppIds(appoActivIds);
                        if (participationConfirmed != null)
                        {
                            foreach (var app in result)
                            {
                                // True only when the dictionary holds the id with the value true.
                                // A missing key, for example when participat_confirm does not
                                // exist, gives false for every appointment.
                                app.ParticipationConfirmed = participationConfirmed.TryGetValue(app.Id, out bool confirms) && confirms;
                            }
                        }
                    }
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByPatient|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patId));
            return result;
        }

        /// <summary>
        /// Batch form for several patients. Canceled appointments are left out, and each
        /// appointment gets its patients rebuilt from the fetched rows, with only name, rc and
        /// patient AIS id set.
        /// </summary>
        public Appointment[] GetAppointmentsByPatientIV(string[] patIds)
        {
            var result = new Appointment[0];

            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // Each id becomes a quoted SQL literal: embedded quotes are doubled and null becomes
            // empty, so ab'c gives 'ab''c' and [x, null] gives 'x',''.
            string aggregeatedPatIds = string.Join(",", patIds.Select(x => string.Format(@"'{0}'", (x ?? string.Empty).Replace("'", "''"))));
            string command = string.Format(@"SELECT appointment_id, patient_ais_id, name, rc FROM ebooking.appointed_patients WHERE patient_ais_id IN ({0})", aggregeatedPatIds);
            PatientDB[] appointedPatients = conNpgsql.Query<PatientDB>(command).ToArray();
            Guid[] appoActivIds = appointedPatients.Select(x => x.Appointment_Id).ToArray();
            return this.GetAppointmentByIdIV(appoActivIds, true).Select(x =>
            {
                x.Patients =
                             appointedPatients
                            .Where(appPac => appPac.Appointment_Id == x.Id)
                            .Select(appPac => new Patient() { Name = appPac.Name, Rc = appPac.Rc, PatientAisId = appPac.PatientAisId })
                            .ToList();
                return x;
            }).ToArray();
        }

        /// <summary>
        /// Returns non-canceled appointments of one source dated at or after dateTimeFrom.
        /// </summary>
        public Appointment[] GetAppointmentsByTypeFromDate(AppointmentSource appointmentSource, DateTime dateTimeFrom)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByTypeFromDate|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dateTimeFrom.ToString("o"), appointmentSource));
            var result = new Appointment[0];

            string schemaId = string.Join(",", Appointment.GetTableDescription());
            string command = string.Format(@"SELECT {0} FROM appointments WHERE source = @appointmentSourceString AND date >= @dateTimeFrom AND canceled = false", schemaId);

            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // The source column is compared as text with the enum member's name, as ToString
            // produces it.
            var tmp1 = appointmentSource.ToString();
            IEnumerable<AppointmentDB> appointments = conNpgsql.Query<AppointmentDB>(command, new { appointmentSourceString = tmp1, dateTimeFrom });
            if (appointments != null && appointments.Count() > 0)
            {
                result = appointments.Select(x => AppointmentBuilder.GetAppointment(x)).ToArray();
            }

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByTypeFromDate|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result.Count()));
            return result.ToArray();
        }

        /// <summary>
        /// Returns the events of the listed appointments, restricted to a fixed set of event type
        /// ids. Null or empty input returns an empty array without a query.
        /// </summary>
        public EventData[] GetAppointmentsEvents(Guid[] apps)
        {
            var result = new EventData[0];
            if (apps != null && apps.Length > 0)
            {
                string[] eventTypeIds = new string[]
                {
                    "a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96",
                    "269a0a20-a3f0-4e5f-9210-d3d241d72253",
                    "9376ae75-7627-4e9e-9572-d1b9f660b527",
                    "6897774c-a14e-4d3e-a3d3-303f84133020",
                    "5922c5d9-4e94-40f4-93c7-8e91af65469d",
                    "9daa6e88-2943-4f2c-985e-faa485c6d421",
                    "68eb9273-0595-4f41-ab22-d0d17507b529",
                    "8f6c8567-2cf3-415e-929e-f6cfc13156d1",
                    "496d2a4d-2b84-4018-8f53-09d2e0463192",
                    "a67ca977-1b1c-4d93-839a-f23341057d94",
                    "9c0661df-ee41-4ffb-840e-b69208f8815c",
                    "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f",
                    "837b15a9-f6fa-43da-9157-589418dbb0f9",
                    "d41e19f3-6ce6-48eb-9e96-73352a1880a9",
                     "4f789e78-e6a6-43d7-a684-574be75a469a",
                    "4af436a5-d3d1-4f2a-983d-25bf9013dfe1",
                    "42347164-5abf-4a24-8050-8e0024c20849"
                };

                // Both id lists are inlined as quoted literals, and sourcetype='appointment'
                // limits matches to events whose source is an appointment.
                string command = string.Format("select eventtypeid,sourceid,userid,time,id,sourcetype from ebooking.events where sourceid in ({0}) and sourcetype='appointment' and eventtypeid in ({1})",
                                                GetAggregatedIds(apps),
                                                GetAggregatedIds(eventTypeIds));

                DefaultTypeMap.MatchNamesWithUnderscores = true;
                IEnumerable<EventDataDB> eventData = conNpgsql.Query<EventDataDB>(command);
                if (eventData != null && eventData.Count() > 0)
                {
                    result = eventData.Select(x => x.GetEventData()).ToArray();
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches one calendar by key through Dapper.Contrib and converts it with GetCalendar;
        /// returns null when the id is unknown.
        /// </summary>
        public Calendar GetCalendar(Guid calendarId)
        {
            Calendar result = null;
            CalendarDB calendarDB = conNpgsql.Get<CalendarDB>(calendarId);
            if (calendarDB != null)
            {
                result = calendarDB.GetCalendar();
            }

            return result;
        }

        /// <summary>
        /// Both out values are null when the calendar does not exist, so a caller can test either
        /// one.
        /// </summary>
        public void GetCalendarNameById(Guid calId, out string calendarName, out string calendarOwnerAisId)
        {
            CalendarDB calendar = conNpgsql.Get<CalendarDB>(calId);
            if (calendar != null)
            {
                calendarName = calendar.Name;
                calendarOwnerAisId = calendar.OwnerAisId;
            }
            else
            {
                calendarName = null;
                calendarOwnerAisId = null;
            }
        }

        /// <summary>
        /// Loads every calendars row without a filter, selecting the columns listed by
        /// Calendar.GetTableDescription.
        /// </summary>
        public Calendar[] GetCalendars()
        {
            var result = new Calendar[0];
            DefaultTypeMap.MatchNamesWithUnderscores = true;

            string schemaId = string.Join(",", Calendar.GetTableDescription());
            string command = string.Format("SELECT {0} FROM ebooking.calendars", schemaId);
            IEnumerable<CalendarDB> calendars = conNpgsql.Query<CalendarDB>(command);
            if (calendars != null && calendars.Count() > 0)
            {
                result = calendars.Select(x => x.GetCalendar()).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Keeps the calendars whose owner belongs to the given database and returns them sorted by
        /// ShortName.
        /// </summary>
        public List<Calendar> GetCalendarsList(Guid dbid)
        {
            Calendar[] allCals = this.GetCalendars();
            var result = new List<Calendar>();
            for (int i = 0; i < allCals.Length; i++)
            {
                Calendar cal = allCals[i];
                // OwnerAisId must begin with a GUID followed by '_'. For "<guid>_12" the part
                // before the first '_' is parsed and compared with dbid; a value without a GUID
                // prefix throws FormatException.
                if (Guid.Parse(cal.OwnerAisId.Split(new char[] { '_' })[0]) == dbid)
                {
                    result.Add(cal);
                }
            }
            // string.Compare is culture-sensitive here, and a null ShortName sorts before any
            // text. List.Sort does not keep the original order of equal names.
            result.Sort(delegate (Calendar x, Calendar y)
            {
                return string.Compare(x.ShortName, y.ShortName);
            });
            return result;
        }

        /// <summary>
        /// Reads every row mapped by CategoryDB through Dapper.Contrib's GetAll and converts each
        /// one to a Category.
        /// </summary>
        public Category[] GetCategories(Guid dbid)
        {
            Category[] result = new Category[0];
            IEnumerable<CategoryDB> categoryDB = conNpgsql.GetAll<CategoryDB>();
            if (categoryDB != null && categoryDB.Count() > 0)
            {
                result = categoryDB.Select(x => x.GetCategory()).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Loads the ClickDoc settings from the clickdoc_info property rows, tagged with this
        /// database id.
        /// </summary>
        public ClickDocInfo GetClickDocInfo()
        {
            var result = new ClickDocInfo();

            // The appSettings key clickdocoff set to "1" turns the feature off, and the default
            // ClickDocInfo is returned without reading the table. Any other value, or no key at
            // all, lets the read go ahead.
            if (ConfigurationManager.AppSettings["clickdocoff"] != "1")
            {
                if (con.Database.Schema.ExistsTable("clickdoc_info"))
                {
                    string schemaCommand = string.Join(",", ClickDocInfo.GetTableDescription());
                    string command = string.Format("SELECT {0} FROM clickdoc_info", schemaCommand);
                    IEnumerable<ClickDocInfoItem> clickDocInfoItems = conNpgsql.Query<ClickDocInfoItem>(command);
                    // An existing but empty table also yields the default instance.
                    if (clickDocInfoItems != null && clickDocInfoItems.Count() > 0)
                    {
                        result = new ClickDocInfo(clickDocInfoItems.ToArray(), dbid.ToString());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns all events with this source id in time order, each with its author name filled
        /// from the given users where one matches.
        /// </summary>
        public EventData[] GetEventsBySource(Guid sourceId, User[] users)
        {
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            var result = conNpgsql.Query<EventDataDB>("select eventtypeid,sourceid,userid,time,id,sourcetype from ebooking.events where sourceid=@sourceId order by time", new { sourceId })
                .Select(x => x.GetEventData()).ToArray();
            foreach (var ev in result)
            {
                // Authors are matched by AisId against the event's UserId. When users is null, or
                // the event has no UserId, Author stays unset.
                var user = users?.FirstOrDefault(u => ev.UserId.HasValue && u.AisId == ev.UserId.Value);
                if (user != null)
                {
                    ev.Author = user.Name;
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps the array overload into the contract response; only payload.SourceId is read from
        /// the request.
        /// </summary>
        public GetEventsBySourceResponse GetEventsBySource(EbookingContract.CallContext context, GetEventsBySourceRequest payload, User[] users)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetEventsBySource|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            GetEventsBySourceResponse result = new GetEventsBySourceResponse();
            result.events = this.GetEventsBySource(payload.SourceId, users);

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetEventsBySource|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        /// <summary>
        /// Finds who first logged a change to a document by reading its earliest change_log entry.
        /// </summary>
        public void GetFirstDocumentAuditEntry(Guid oldAppointmentId, out int? authorUserId)
        {
            authorUserId = null;
            // The earliest row by time_stamp is the first entry. author_id holds the composite
            // "<dbid>_<userid>" text that SetDocumentLog writes.
            string command = "SELECT author_id FROM ebooking.change_log WHERE doc_id=@oldAppointmentId ORDER BY time_stamp LIMIT 1";
            var change_rows = conNpgsql.Query<string>(command, new { oldAppointmentId }).ToArray();

            // With no row, authorUserId stays null; otherwise the user part is extracted by
            // ExtractUIdFromComplexUId.
            if (change_rows != null && change_rows.Length == 1)
            {
                authorUserId = EBooking.DataToolbox.ExtractUIdFromComplexUId(change_rows[0]);
            }
        }

        /// <summary>
        /// Returns the calendar links of the given tasks, with ids quoted and escaped as in
        /// GetAppointmentsByPatientIV. updateToDoTaskCalendars uses it to learn which links already
        /// exist.
        /// </summary>
        public ToDoTaskCalendarDB[] GetToDoTaskCalendars(string[] taskIds)
        {
            var result = new ToDoTaskCalendarDB[0];
            string aggregatedTaskIds = string.Join(",", taskIds.Select(x => string.Format(@"'{0}'", (x ?? string.Empty).Replace("'", "''"))));
            string schemaId = string.Join(",", new ToDoTaskCalendarDB().GetTableDescription());
            string tabName = ToDoTaskCalendarDB.TableName;
            string command = string.Format(@"SELECT {0} FROM {1} WHERE todo_task_id IN ({2})", schemaId, tabName, aggregatedTaskIds);

            return conNpgsql.Query<ToDoTaskCalendarDB>(command).ToArray();
        }

        /// <summary>
        /// Null or empty taskIds return an empty array without a query.
        /// </summary>
        public ToDoTaskResolutionDB[] GetToDoTaskResolution(string[] taskIds)
        {
            var result = new ToDoTaskResolutionDB[0];

            if (taskIds != null && taskIds.Length > 0)
            {
                string schemaId = string.Join(",", new ToDoTaskResolutionDB().GetTableDescription());
                string aggregatedTaskIds = string.Join(",", taskIds.Select(x => string.Format(@"'{0}'", (x ?? string.Empty).Replace("'", "''"))));
                string command = string.Format(@"SELECT {0} FROM {1} WHERE task_id IN ({2})", schemaId, ToDoTaskResolutionDB.TableName, aggregatedTaskIds);

                result = conNpgsql.Query<ToDoTaskResolutionDB>(command).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Finds the resolutions that point at the given appointments through
        /// resolution_appointment_id. Each GUID's text is simply wrapped in quotes.
        /// </summary>
        public ToDoTaskResolutionDB[] GetTodoTaskResolutionByApp(Guid[] appIds)
        {
            var result = new ToDoTaskResolutionDB[0];

            if (appIds != null && appIds.Length > 0)
            {
                string schemaId = string.Join(",", new ToDoTaskResolutionDB().GetTableDescription());
                string[] appIds1 = appIds.Select(x => string.Format(@"'{0}'", x.ToString())).ToArray();
                string aggregatedTaskIds = string.Join(",", appIds1);
                string command = string.Format(@"SELECT {0} FROM {1} WHERE resolution_appointment_id IN ({2})", schemaId, ToDoTaskResolutionDB.TableName, aggregatedTaskIds);

                result = conNpgsql.Query<ToDoTaskResolutionDB>(command).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Returns the tasks whose date span overlaps the range from startDate to endDate, where a
        /// missing start or end counts as open.
        /// </summary>
        public ToDoTaskDB[] GetToDoTasks(DateTime startDate, DateTime endDate)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasks(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new ToDoTaskDB[0];
            string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
            // Leaves out a task only when it ends on or before startDate with its start at or
            // before it (or missing), or when it starts on or after endDate with its end at or
            // after it (or missing). With a range from day 10 to day 20, a task from day 5 to day
            // 8 and one starting on day 22 with no end are left out. A task with no start that
            // ends on day 15 is kept.
            string command = string.Format("SELECT {0} FROM {1} WHERE NOT((" +
                                                    "    ( (start_date <= @startDate) OR (start_date IS NULL) )" +
                                                    "        AND (end_date <= @startDate) AND (end_date IS NOT NULL)" +
                                                   ")OR(" +
                                                    "    ((start_date >= @endDate) AND (start_date IS NOT NULL)) " +
                                                    "        AND ((end_date >= @endDate) OR (end_date IS NULL))" +
                                                   "))", schemaId, ToDoTaskDB.TableName);

            result = conNpgsql.Query<ToDoTaskDB>(command, new { startDate, endDate }).ToArray();
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasks(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        public ToDoTask[] GetToDoTasksByApps(Guid[] appIds)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasksByApps|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new ToDoTask[0];
            string aggregatedIds = string.Join(", ", appIds.Select(x => string.Format("'{0}'", x.ToString())).ToArray());
            string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
            string command = string.Format("SELECT {0} FROM {1} WHERE appointment_id IN ({2})", schemaId, ToDoTaskDB.TableName, aggregatedIds);
            result = conNpgsql.Query<ToDoTaskDB>(command).ToArray().Select(x => ToDoTaskBuilder.GetToDoTask(x, null)).ToArray();

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasksByApps|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        /// <summary>
        /// Returns the tasks of one patient, either all of them or only those still relevant from
        /// today on.
        /// </summary>
        public ToDoTaskDB[] GetToDoTasksByPatient(int patId, bool includeInactive)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasksByPatient(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new ToDoTaskDB[0];
            string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
            // patId is an int, written as a quoted literal and compared with pac_id.
            string command = string.Format("SELECT {0} FROM {1} WHERE pac_id = '{2}'", schemaId, ToDoTaskDB.TableName, patId.ToString());

            if (!includeInactive)
            {
                DateTime minDate = DateTime.Now.Date;
                DateTime maxDate = DateTime.MaxValue;

                // The upper bound is DateTime.MaxValue's date, so every comparison against it
                // holds for non-null values. The four branches then reduce to: start today or
                // later or missing, or start on or before today with end today or later or
                // missing. A task that started five days ago and ended yesterday is dropped.
                command = string.Format("{0} AND(((start_date >= '{1}' OR start_date IS NULL) AND (end_date <= '{2}' OR end_date IS NULL) AND (start_date <= '{2}' OR start_date IS NULL)) OR ((start_date >= '{1}' OR start_date IS NULL) AND (end_date >= '{2}' OR end_date IS NULL) AND (start_date <= '{2}' OR start_date IS NULL)) OR ((start_date <= '{1}' OR start_date IS NULL) AND (end_date <= '{2}' OR end_date IS NULL) AND (end_date >= '{1}' OR end_date IS NULL)) OR ((start_date <= '{1}' OR start_date IS NULL) AND (end_date >= '{2}' OR end_date IS NULL)) )", command, minDate.ToString("yyyy-MM-dd"), maxDate.ToString("yyyy-MM-dd"));
            }

            result = conNpgsql.Query<ToDoTaskDB>(command).ToArray();

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasksByPatient(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }
        /// <summary>
        /// Null or empty tasksId returns an empty array without a query. The tasks come back
        /// without resolution data.
        /// </summary>
        public ToDoTask[] GetToDoTasksByTaskIds(Guid[] tasksId)
        {
            var result = new ToDoTask[0];

            if (tasksId != null && tasksId.Length > 0)
            {
                string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
                string[] tids = tasksId.Select(x => string.Format("'{0}'", x.ToString())).ToArray();
                string aggregatedIds = string.Join(",", tids);

                string command = string.Format("SELECT {0} FROM {1} WHERE id IN ({2})", schemaId, ToDoTaskDB.TableName, aggregatedIds);
                result = conNpgsql.Query<ToDoTaskDB>(command).Select(x => ToDoTaskBuilder.GetToDoTask(x, null)).ToArray();
            }
            return result;
        }

        /// <summary>
        /// 'Create' is the text SetDocumentLog stores for ActionType.Create, so this returns the
        /// creation entries of the listed tasks.
        /// </summary>
        public ChangeLogDB[] GetToDoTasksCreatedChangeLogDB(Guid[] toDoTaskIds)
        {
            var result = new ChangeLogDB[0];

            if (toDoTaskIds != null && toDoTaskIds.Length > 0)
            {
                string schemaId = string.Join(",", new ChangeLogDB().GetTableDescription());
                string aggregatedIds = string.Join(",", toDoTaskIds.Select(x => string.Format("'{0}'", x.ToString())).ToArray());
                string command = string.Format("SELECT {0} FROM {1} WHERE doc_id IN ({2}) AND action_type = 'Create'", schemaId, ChangeLogDB.TableName, aggregatedIds);

                result = conNpgsql.Query<ChangeLogDB>(command).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Marks an appointment as synchronized with ClickDoc, then drops the unsynchronized list
        /// and the appointment's cached day segment.
        /// </summary>
        public void MarkAppointmentAsClickDocSynchronized(Guid appointmentUid)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+MarkAppointmentAsClickDocSynchronized|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, appointmentUid));

            // The update runs only when appointments has the clickdoc_synchronized column; the
            // cache revocations below run either way.
            if (con.Database.Schema.GetIsColumnName("appointments", "clickdoc_synchronized"))
            {
                con.Update("appointments", new string[] { "id", "clickdoc_synchronized" }, new object[] { appointmentUid, true });
            }

            this.cache.RevokeUnsynchronizedAppointments(this.dbid);
            // Reads the calendar and date of the appointment so that only its day segment is
            // dropped from the cache.
            DateSegmentRef dateSegment = this.getDateSegmentRefFromAppointment(appointmentUid);
            this.cache.RevokeAppointments(dateSegment);

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-MarkAppointmentAsClickDocSynchronized|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Counterpart of the method above. Setting clickdoc_synchronized to false lets
        /// GetClickDocDirtyAppointmentIds list the appointment again, when it is dated within that
        /// method's window.
        /// </summary>
        public void MarkAppointmentAsClickDocUnSynchronized(Guid appointmentUid)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+ MarkAppointmentAsClickDocUnSynchronized|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, appointmentUid));

            if (con.Database.Schema.GetIsColumnName("appointments", "clickdoc_synchronized"))
            {
                con.Update("appointments", new string[] { "id", "clickdoc_synchronized" }, new object[] { appointmentUid, false });
            }

            this.cache.RevokeUnsynchronizedAppointments(this.dbid);
            DateSegmentRef dateSegment = this.getDateSegmentRefFromAppointment(appointmentUid);
            this.cache.RevokeAppointments(dateSegment);

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|- MarkAppointmentAsClickDocUnSynchronized|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Sets is_sync to false so the holiday shows as not synchronized; nothing happens when
        /// holidays_clickdoc is absent, and no cache is revoked.
        /// </summary>
        public void MarkClickDocHolidayAsUnsynchronized(Guid clickDocHolidayId)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+MarkClickDocHolidayAsUnsynchronized|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbid, clickDocHolidayId));

            if (con.Database.Schema.ExistsTable("holidays_clickdoc"))
            {
                con.Update("holidays_clickdoc", new string[] { "id", "is_sync" }, new object[] { clickDocHolidayId, false });
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-MarkClickDocHolidayAsUnsynchronized|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Each version counter is written only when it has a value, so null keeps the stored one.
        /// The cache is revoked whenever the table exists, even if all three are null.
        /// </summary>
        public void SetClickDocRowVersions(int? app_row_version, int? person_row_version, int? label_row_version)
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                if (app_row_version.HasValue)
                {
                    con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "app_row_version", app_row_version });
                }

                if (person_row_version.HasValue)
                {
                    con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "person_row_version", person_row_version });
                }
                if (label_row_version.HasValue)
                {
                    con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "label_row_version", label_row_version });
                }
                cache.RevokeClickDocInfo(this.dbid);
            }
        }

        /// <summary>
        /// A null agendaData keeps the previous backup, while the timestamp is always written as
        /// yyyyMMddHHmmss text.
        /// </summary>
        public void SetClickDocCorrelatorsAgenda(string agendaData, DateTime dtstamp)
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                if (agendaData != null)
                {
                    con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "correlators_agenda_backup", agendaData });
                }
                var dt = dtstamp.ToString("yyyyMMddHHmmss");
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "correlators_agenda_dtstamp", dt });
                cache.RevokeClickDocInfo(this.dbid);
            }
        }

        /// <summary>
        /// Stores an empty string as the agenda timestamp, replacing the value
        /// SetClickDocCorrelatorsAgenda writes, and drops both the info cache and the correlators
        /// cache.
        /// </summary>
        public void ClickDocCorrelatorsRunUpdate()
        {
            if (con.Database.Schema.ExistsTable("clickdoc_info"))
            {
                con.Set("clickdoc_info", new string[] { "property", "value" }, new object[] { "correlators_agenda_dtstamp", string.Empty });
                this.cache.RevokeClickDocInfo(this.dbid);
                this.cache.RevokeClickDocCorrelators(this.dbid);
            }
        }

        /// <summary>
        /// Appends one change_log row for a document action. author_id joins database id and user
        /// id with '_', the form GetFirstDocumentAuditEntry later splits. Login data comes from the
        /// loginInfo argument, not the field, so the caller chooses whose name is logged.
        /// </summary>
        public void SetDocumentLog(Guid DocId, DocType docType, ActionType actionType, string changeRecord, ILoginInfoServerSide2 loginInfo)
        {
            /// change_log table
            var changeLog = new ChangeLogDB()
            {
                doc_id = DocId,
                doc_type = docType.ToString(),
                action_type = actionType.ToString(),
                time_stamp = DateTime.Now,
                author_id = $"{loginInfo.AisDbId}_{loginInfo.AisUserId}",
                comp_name = loginInfo.CompName,
                change_record = changeRecord,
                ais_auth_user_id = loginInfo.AisAuthUserId
            };

            // A single insert in its own ReadCommitted transaction; if the insert throws, disposal
            // without Commit rolls it back.
            using (NpgsqlTransaction trans = conNpgsql.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                conNpgsql.Insert(changeLog, trans);

                trans.Commit();
            }
        }

        /// <summary>
        /// Inserts or updates a task with its calendar links, then saves its resolution and writes
        /// a change-log entry.
        /// </summary>
        public void SetToDoTasks(ToDoTask toDoTask)
        {
            var toDoTaskDB = new ToDoTaskDB(toDoTask);
            toDoTaskDB.ais_id = LoginInfo.AisDbId.ToString();
            toDoTaskDB.user_id_author = LoginInfo.AisAuthUserId;

            string crtChangeRec = string.Empty;
            // Serializable isolation treats the existence check and the insert or update that
            // follows as one unit, together with the calendar-link writes that join the
            // transaction.
            using (NpgsqlTransaction trans = conNpgsql.BeginTransaction(IsolationLevel.Serializable))
            {
                var taskDB = conNpgsql.Get<ToDoTaskDB>(toDoTaskDB.id, trans);
                if (taskDB == null)
                {
                    conNpgsql.Insert<ToDoTaskDB>(toDoTaskDB, trans);
                    this.SetToDoTaskCalendar(toDoTask.Id, toDoTask.Calendars, trans);
                }
                else
                {
                    var resolution = conNpgsql.Get<ToDoTaskResolutionDB>(toDoTask.Id, trans);
                    ToDoTask beforeChangeRec = ToDoTaskBuilder.GetToDoTask(taskDB, resolution);
                    crtChangeRec = toDoTask.CrearteChangeRec(beforeChangeRec);
                    conNpgsql.Update<ToDoTaskDB>(toDoTaskDB, trans);
                    this.updateToDoTaskCalendars(toDoTask, trans);
                }

                trans.Commit();
            }

            // The resolution is saved in its own transaction after the task commits, and only when
            // ResolutionType is set and not "NONE". A failure there leaves the task row already
            // saved.
            if (!string.IsNullOrEmpty(toDoTask.ResolutionType) && toDoTask.ResolutionType != "NONE")
            {
                this.SetToDoTaskResolution(toDoTask);
            }

            Guid toDoId = Guid.Empty;
            // A log entry is written only when the task id is a GUID. Create is chosen whenever
            // crtChangeRec is empty, which includes every insert; otherwise the entry is Modify
            // with the change record.
            if (Guid.TryParse(toDoTask.Id, out toDoId))
            {
                this.SetDocumentLog(toDoId, DocType.eBooking_ToDoTask, string.IsNullOrEmpty(crtChangeRec) ? ActionType.Create : ActionType.Modify, crtChangeRec, loginInfo);
            }
        }

        /// <summary>
        /// Returns the tasks active today that are tied to a patient: start on or before today or
        /// missing, and end on or after today or missing.
        /// </summary>
        internal ToDoTaskDB[] GetAllActiveToDoTasks()
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAllActiveToDoTasks(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new ToDoTaskDB[0];

            string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
            // The @today parameter receives today's date at midnight.
            DateTime theDayAfter = DateTime.Now.Date;
            string command = string.Format("SELECT {0} FROM {1} WHERE (end_date >= @today or end_date is null) AND (start_date <= @today or start_date is null) AND pac_id is not NULL", schemaId, ToDoTaskDB.TableName);
            result = conNpgsql.Query<ToDoTaskDB>(command, new { today = theDayAfter }).ToArray();
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAllActiveToDoTasks(DB)|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result == null ? "" : result.Count().ToString()));

            return result;
        }

        internal ToDoTaskDB[] GetAllActiveToDoTasks2()
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAllActiveToDoTasks2|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new ToDoTaskDB[0];

            string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
            DateTime theDayAfter = DateTime.Now.Date;
            string command = string.Format("SELECT {0} FROM {1} LEFT JOIN ebooking.todo_task_resolution ON todo_task.id = todo_task_resolution.task_id WHERE (end_date >= @today OR end_date is null) AND (start_date <= @today OR start_date is null) AND (pac_id IS NOT NULL) AND ((todo_task_resolution.resolution_type IS NULL) OR (todo_task_resolution.resolution_type = 'DATE_PASSED') OR (todo_task_resolution.resolution_type = 'DONE_AUTO') OR (todo_task_resolution.resolution_type = 'NONE'))", schemaId, ToDoTaskDB.TableName);
            result = conNpgsql.Query<ToDoTaskDB>(command, new { today = theDayAfter }).ToArray();

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAllActiveToDoTasks2|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result == null ? "" : result.Count().ToString()));
            return result;
        }

        internal ClickDocAppointmentMap[] GetAppointmentsByClickDoc(string[] appointmentUids)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByClickDoc|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), appointmentUids.Length));

            string aggregatedApps = string.Join(", ", appointmentUids.Select(x => string.Format("'{0}'", x.ToString())).ToArray());
            string command = string.Format(@"SELECT appointment_clickdoc.appointment_id,appointment_clickdoc.appointment_clickdoc_id " +
                                " FROM ebooking.appointment_clickdoc " +
                                " JOIN ebooking.appointments ON appointments.id=appointment_clickdoc.appointment_id " +
                                " WHERE appointments.canceled=false AND appointment_clickdoc.appointment_clickdoc_id IN ({0});", aggregatedApps);
            ClickDocAppointmentMap[] result = new ClickDocAppointmentMap[0];
            con.Database.Schema.ExistsTable("appointment_clickdoc");
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByClickDoc|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        /// <summary>
        /// Maps eServices appointment uids to local appointment ids, for appointments that are not
        /// canceled; uids are quoted with embedded quotes doubled.
        /// </summary>
        internal EsAppointmentMap[] GetAppointmentsByEs(string[] appointmentUids)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByEs|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), appointmentUids.Length));

            string aggregatedApps = string.Join(", ", appointmentUids.Select(x => string.Format("'{0}'", x.ToString().Replace("'", "''"))).ToArray());
            string command = string.Format(@"SELECT appointment_eservices.appointment_id,appointment_eservices.vxappointmentuid " +
                                " FROM ebooking.appointment_eservices " +
                                " JOIN ebooking.appointments ON appointments.id=appointment_eservices.appointment_id " +
                                " WHERE appointments.canceled=false AND appointment_eservices.vxappointmentuid IN ({0});", aggregatedApps);

            var result = conNpgsql.Query<EsAppointmentMap>(command).ToArray();
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByEs|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        /// <summary>
        /// Returns appointments without an appointed patient, optionally limited to calendars, with
        /// their eServices documents attached.
        /// </summary>
        internal Appointment[] GetAppointmentsWithUnknownPatient(Guid[] calendars, bool includeFutureApps)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsWithUnknownPatient|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), includeFutureApps, calendars == null ? string.Empty : string.Join(",", calendars)));
            var result = new Appointment[0];

            {
                string schemaId = string.Join(",", Appointment.GetTableDescription());
                string command = string.Empty;
                // Keeps appointments with no appointed patient that can hold at least one patient
                // (max_patient_num > 0).
                command = string.Format("SELECT {0}, appointed_patients.appointment_id FROM appointments LEFT JOIN appointed_patients ON appointed_patients.appointment_id=appointments.id WHERE appointed_patients.appointment_id IS NULL AND date <= @date AND max_patient_num > 0", schemaId);
                // By default only appointments dated up to today pass. includeFutureApps lifts the
                // bound to DateTime.MaxValue so every date passes.
                var date = DateTime.Now.Date;
                if (includeFutureApps)
                {
                    date = DateTime.MaxValue;
                }
                IEnumerable<AppointmentDB> appointments = conNpgsql.Query<AppointmentDB>(command, new { date });
                if (appointments != null && appointments.Count() > 0)
                {
                    result = appointments.Select(x => AppointmentBuilder.GetAppointment(x)).ToArray();
                }

                if (calendars != null && calendars.Length > 0)
                {
                    result = result.Where(x => calendars.Contains(x.CalendarId)).ToArray();
                }

                // eServices documents for all remaining ids are fetched in one extra query. When
                // there are none, EsAppointments stays as the builder left it.
                if (result != null && result.Length > 0)
                {
                    Guid[] appsIds = result.Select(x => x.Id).ToArray();
                    var aggregatedIds = GetAggregatedIds(appsIds);
                    string commandEs = string.Format("SELECT {0} FROM ebooking.esappointments WHERE appointment_id IN ({1})", string.Join(",", EsAppointmentDB.GetTableDescription()), aggregatedIds);
                    EsAppointmentDB[] esApps = conNpgsql.Query<EsAppointmentDB>(commandEs).ToArray();
                    addEsAppsToApps(result, esApps);
                }
            }
            return result;
        }

        /// <summary>
        /// Patientless appointments between fromDate and toDate, both inclusive, optionally limited
        /// to the given calendars. They are enriched with eServices documents and, when
        /// appointment_clickdoc exists, with ClickDoc requests.
        /// </summary>
        internal Appointment[] GetAppointmentsWithUnknownPatientFilter(Guid[] calendars, DateTime fromDate, DateTime toDate)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsWithUnknownPatientFilter|{1}|{2}|{3}|{4}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), calendars == null ? string.Empty : string.Join(",", calendars), fromDate, toDate));
            var result = new Appointment[0];

            {
                string schemaId = string.Join(",", Appointment.GetTableDescription());
                string command = string.Empty;
                command = string.Format("SELECT {0}, appointed_patients.appointment_id FROM appointments LEFT JOIN appointed_patients ON appointed_patients.appointment_id=appointments.id WHERE appointed_patients.appointment_id IS NULL AND date >= @fromDate AND date <= @toDate AND max_patient_num > 0", schemaId);
                IEnumerable<AppointmentDB> appointments = conNpgsql.Query<AppointmentDB>(command, new { fromDate, toDate });
                if (appointments != null && appointments.Count() > 0)
                {
                    result = appointments.Select(x => AppointmentBuilder.GetAppointment(x)).ToArray();
                }

                if (calendars != null && calendars.Length > 0)
                {
                    result = result.Where(x => calendars.Contains(x.CalendarId)).ToArray();
                }

                if (result != null && result.Length > 0)
                {
                    Guid[] appsIds = result.Select(x => x.Id).ToArray();
                    var aggregatedIds = GetAggregatedIds(appsIds);
                    string commandEs = string.Format("SELECT {0} FROM ebooking.esappointments WHERE appointment_id IN ({1})", string.Join(",", EsAppointmentDB.GetTableDescription()), aggregatedIds);
                    EsAppointmentDB[] esApps = conNpgsql.Query<EsAppointmentDB>(commandEs).ToArray();
                    addEsAppsToApps(result, esApps);

                    if (con.Database.Schema.ExistsTable("appointment_clickdoc"))
                    {
                        string commandCD = string.Format("SELECT {0} FROM ebooking.appointment_clickdoc WHERE appointment_id IN ({1})", string.Join(",", AppointmentClickDocDB.GetTableDescription()), aggregatedIds);
                        AppointmentClickDocDB[] cdApps = conNpgsql.Query<AppointmentClickDocDB>(commandCD).ToArray();
                        addClickDocAppsToApps(result, cdApps);
                    }
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsWithUnknownPatientFilter|{1}|count:{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result.Count()));
            return result;
        }

        /// <summary>
        /// Lists the ids of appointments in the given calendars that are still flagged as not
        /// synchronized with ClickDoc.
        /// </summary>
        internal AppointmentId[] GetClickDocDirtyAppointmentIds(Guid[] calendars)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetClickDocDirtyAppointmentIds|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new AppointmentId[0];

            if (calendars != null && calendars.Length > 0)
            {
                // The window starts seven days before today's midnight, so recent past
                // appointments still marked unsynchronized are listed along with future ones.
                DateTime oneWeekAgo = DateTime.Today.AddDays(-7);
                var aggrCalendars = string.Join(",", calendars.Select(x => string.Format(@"'{0}'", x)));
                string command = string.Format("SELECT appointments.id FROM ebooking.appointments WHERE appointments.clickdoc_synchronized=false AND appointments.date>=@oneWeekAgo AND calendar_id IN({0})", aggrCalendars);
                // The query names clickdoc_synchronized, so it runs only after that column is
                // confirmed. Without the column, or with no calendars, the result is empty.
                if (con.Database.Schema.GetIsColumnName("appointments", "clickdoc_synchronized"))
                {
                    result = conNpgsql.Query<AppointmentId>(command, new { oneWeekAgo }).ToArray();
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetClickDocDirtyAppointmentIds|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result.Length, string.Join(",", result.Select(a => a.id).ToArray())));
            return result;
        }

        /// <summary>
        /// Lists appointments dated today or later whose web_synchronized flag is false, for
        /// example after one of the CommitXxxEsAppointment methods cleared it.
        /// </summary>
        internal AppointmentId[] GetEsDirtyAppointmentIds()
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetEsDirtyAppointmentIds|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            string command = "SELECT appointments.id FROM ebooking.appointments WHERE appointments.web_synchronized=false AND appointments.date>=@today ;";
            DateTime today = DateTime.Today;
            AppointmentId[] result = conNpgsql.Query<AppointmentId>(command, new { today }).ToArray();
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetEsDirtyAppointmentIds|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result.Length, string.Join(",", result.Select(a => a.id).ToArray())));
            return result;
        }

        /// <summary>
        /// Ids of all non-canceled appointments flagged pre_appointment, whatever their date.
        /// </summary>
        internal AppointmentId[] GetPreAppointments()
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetPreAppointments|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            string command = "SELECT appointments.id FROM ebooking.appointments WHERE appointments.pre_appointment=true AND appointments.canceled=false ;";
            var today = DateTime.Now.Date;
            AppointmentId[] result = conNpgsql.Query<AppointmentId>(command).ToArray();
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetPreAppointments|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result.Length, string.Join(",", result.Select(a => a.id).ToArray())));
            return result;
        }

        /// <summary>
        /// Returns the raw task rows tied to one appointment, using a bound parameter for the id.
        /// </summary>
        internal ToDoTaskDB[] GetToDoTasksByApp(Guid appId)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasksByApp(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new ToDoTaskDB[0];

            string schemaId = string.Join(",", ToDoTaskDB.GetTableDescription());
            string command = string.Format("SELECT {0} FROM {1} WHERE appointment_id = @appId", schemaId, ToDoTaskDB.TableName);

            result = conNpgsql.Query<ToDoTaskDB>(command, new { appId }).ToArray();

            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasksByApp(DB)|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        /// <summary>
        /// Stores the remote ClickDoc id for a local holiday and marks it synchronized, provided
        /// the holiday row exists.
        /// </summary>
        internal void SetClickDocConfirmationHolidaysCheck(HolidayLocalRemoteIdPair holidayLocalRemoteIdPair)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+SetClickDocConfirmationHolidaysCheck|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), holidayLocalRemoteIdPair.Local_holiday_id, holidayLocalRemoteIdPair.Remote_holiday_id));

            if (con.Database.Schema.ExistsTable("holidays_clickdoc"))
            {
                string schemaId = string.Join(", ", ClickDocHoliday.GetTableDescription());
                string command = "SELECT " + schemaId + " FROM holidays_clickdoc WHERE id = @id";
                // new Guid throws FormatException when Local_holiday_id is not a GUID. The SELECT
                // only establishes that the row exists; its columns are not read.
                var rowDB = con.Query(command, new string[] { "@id:Guid" }, new object[] { new Guid(holidayLocalRemoteIdPair.Local_holiday_id) });
                if (rowDB.GetLength(0) > 0)
                {
                    // Sets is_sync to true, the reverse of MarkClickDocHolidayAsUnsynchronized,
                    // together with the remote id.
                    string cmd = "UPDATE holidays_clickdoc SET clickdoc_id = @clickdoc_id, is_sync = @is_sync  WHERE id = @id";
                    con.Query(cmd, new string[] { "@clickdoc_id:string", "@is_sync:Boolean", "@id:Guid" }, new object[] { holidayLocalRemoteIdPair.Remote_holiday_id, true, new Guid(holidayLocalRemoteIdPair.Local_holiday_id) });
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-SetClickDocConfirmationHolidaysCheck|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Same confirmation step as for holidays, applied to wh_clickdoc_activities rows keyed by
        /// the local label id.
        /// </summary>
        internal void SetClickDocConfirmationLabelsCheck(LabelLocalRemoteIdPair labelLocalRemoteIdPair)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+SetClickDocConfirmationLabelsCheck|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), labelLocalRemoteIdPair.local_label_id, labelLocalRemoteIdPair.remote_label_id));

            if (con.Database.Schema.ExistsTable("wh_clickdoc_activities"))
            {
                string schemaId = string.Join(", ", ClickDocActivityDef.GetTableDescription());
                string command = "SELECT " + schemaId + " FROM wh_clickdoc_activities WHERE id = @id";
                var rowDB = con.Query(command, new string[] { "@id:Guid" }, new object[] { new Guid(labelLocalRemoteIdPair.local_label_id) });
                if (rowDB.GetLength(0) > 0)
                {
                    string cmd = "UPDATE wh_clickdoc_activities SET clickdoc_id = @clickdoc_id, is_sync = @is_sync  WHERE id = @id";
                    con.Query(cmd, new string[] { "@clickdoc_id:string", "@is_sync:Boolean", "@id:Guid" }, new object[] { labelLocalRemoteIdPair.remote_label_id, true, new Guid(labelLocalRemoteIdPair.local_label_id) });
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-SetClickDocConfirmationLabelsCheck|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        internal void SetClickDocConfirmationPatientsCheck(PatientLocalRemoteIdPair patientLocalRemoteIdPair)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+SetClickDocConfirmationPatientsCheck|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patientLocalRemoteIdPair.local_patient_id, patientLocalRemoteIdPair.remote_patient_id));
            if (con.Database.Schema.ExistsTable("clickdoc_patients"))
            {
                string schemaId = string.Join(", ", ClickDocPatient.GetTableDescription());
                string command = "SELECT " + schemaId + " FROM clickdoc_patients WHERE ais_id = @ais_id";
                var rowDB = con.Query(command, new string[] { "@ais_id" }, new object[] { patientLocalRemoteIdPair.local_patient_id });
                if (rowDB.GetLength(0) > 0)
                {
                    string cmd = "UPDATE clickdoc_patients SET clickdoc_id = @clickdoc_id, is_sync = @is_sync  WHERE ais_id = @ais_id";
                    con.Query(cmd, new string[] { "@clickdoc_id:string", "@is_sync:Boolean", "@ais_id" }, new object[] { patientLocalRemoteIdPair.remote_patient_id, true, patientLocalRemoteIdPair.local_patient_id });
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-SetClickDocConfirmationPatientsCheck|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Sets appointment_id_sync to true only when appointment_clickdoc exists and already holds
        /// a row for this appointment; otherwise nothing is written.
        /// </summary>
        internal void SetConfirmationcheck(AppLocalRemoteIdPair appLocalRemoteIdPair)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+SetConfirmationcheck|{1}|{2}|{3}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), appLocalRemoteIdPair.local_appointment_id, appLocalRemoteIdPair.remote_appointment_id));
            if (
                con.Database.Schema.ExistsTable("appointment_clickdoc") &&
                con.Exist("appointment_clickdoc", new[] { "appointment_id" }, new object[] { appLocalRemoteIdPair.local_appointment_id })
               )
            {
                con.Update("appointment_clickdoc", new[] { "appointment_id", "appointment_id_sync" }, new object[] { appLocalRemoteIdPair.local_appointment_id, true });
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-SetConfirmationcheck|{1}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Replaces all eServices documents of one appointment with the given XML elements, inside
        /// one Serializable transaction.
        /// </summary>
        internal void UpdateEsAppointment(Guid id, System.Xml.XmlElement[] appointmentXmls)
        {
            using (NpgsqlTransaction trans = conNpgsql.BeginTransaction(IsolationLevel.Serializable))
            {
                // The current rows of this appointment are removed first, so the given list fully
                // replaces them; an empty list leaves none.
                conNpgsql.Execute("DELETE FROM ebooking.esappointments WHERE appointment_id=@appointment_id;", new { appointment_id = id }, trans);
                foreach (System.Xml.XmlElement appointmentXml in appointmentXmls)
                {
                    var req = new EBooking.EServices.AppointmentRequest(appointmentXml);
                    // A row that still has this eServices id after the first delete belongs to
                    // another appointment. It is removed and traced, and the id ends up linked to
                    // this appointment.
                    if (conNpgsql.Execute("DELETE FROM ebooking.esappointments WHERE id=@id;", new { id = req.AppointmentUid }, trans) > 0)
                    {
                        Trace.WriteLine(string.Format("Appointment with esid {0} already present in db", req.AppointmentUid));
                    }

                    using (NpgsqlCommand comm = conNpgsql.CreateCommand())
                    {
                        comm.Transaction = trans;
                        comm.CommandText = @"INSERT INTO ebooking.esappointments (id,appointment_id,vxpatientuid,appointment,appointmentstatus,calendarid) values (@id,@appointment_id,@vxpatientuid,@appointment,@appointmentstatus,@calendarid);";
                        NpgsqlParameter pId = comm.CreateParameter();
                        NpgsqlParameter pAppId = comm.CreateParameter();
                        NpgsqlParameter pPatientId = comm.CreateParameter();
                        NpgsqlParameter pXml = comm.CreateParameter();
                        NpgsqlParameter pAppointmentStatus = comm.CreateParameter();
                        NpgsqlParameter pCalendarId = comm.CreateParameter();

                        pXml.ParameterName = "@appointment";
                        pXml.DbType = DbType.Xml;
                        pXml.Value = appointmentXml.OuterXml;

                        pAppointmentStatus.ParameterName = "@appointmentstatus";
                        pAppointmentStatus.DbType = DbType.String;
                        pAppointmentStatus.Value = req.Appointmentstatus;

                        pAppId.ParameterName = "@appointment_id";
                        pAppId.DbType = DbType.Guid;
                        pAppId.Value = id;

                        pCalendarId.ParameterName = "@calendarid";
                        pCalendarId.DbType = DbType.Guid;

                        // Calendar precedence: an EServicesCalendarId that parses as a GUID wins,
                        // then EbookingCalendarId, then NULL. For example, "abc" does not parse,
                        // so EbookingCalendarId is used when set.
                        if (!string.IsNullOrWhiteSpace(req.EServicesCalendarId) && Guid.TryParse(req.EServicesCalendarId, out Guid calendarId))
                        {
                            pCalendarId.Value = calendarId;
                        }
                        else if (req.EbookingCalendarId != null)
                        {
                            pCalendarId.Value = req.EbookingCalendarId.Value;
                        }
                        else
                        {
                            pCalendarId.Value = DBNull.Value;
                        }

                        pId.ParameterName = "@id";
                        // The eServices id is stored as text, not as a uuid.
                        pId.DbType = DbType.String;
                        pId.Value = req.AppointmentUid;
                        pPatientId.ParameterName = "@vxpatientuid";
                        pPatientId.DbType = DbType.String;
                        pPatientId.Value = (object)req.Vxpatientuid ?? DBNull.Value;   // a request or appointment without a portal patient

                        comm.Parameters.Add(pId);
                        comm.Parameters.Add(pAppId);
                        comm.Parameters.Add(pPatientId);
                        comm.Parameters.Add(pXml);
                        comm.Parameters.Add(pAppointmentStatus);
                        comm.Parameters.Add(pCalendarId);
                        comm.ExecuteNonQuery();
                    }
                }

                // One commit covers the whole replacement. An exception before it leaves the old
                // rows in place once the transaction is disposed.
                trans.Commit();
            }
        }

        /// <summary>
        /// Attaches to each appointment the eServices documents whose appointment_id matches its
        /// Id. When esApps is null or empty, nothing is changed, so existing lists are not reset.
        /// </summary>
        private static void addEsAppsToApps(Appointment[] result, EsAppointmentDB[] esApps)
        {
            if (esApps != null && esApps.Length > 0)
            {
                foreach (Appointment app in result)
                {
                    EsAppointmentDB[] esAppsForApp = esApps.Where(x => x.appointment_id == app.Id).ToArray();
                    if (esAppsForApp.Length > 0)
                    {
                        app.EsAppointments = esAppsForApp.Select(x => x.appointment.DocumentElement).ToList();
                    }
                    else
                    {
                        app.EsAppointments = new List<XmlElement>();
                    }
                }
            }
        }

        /// <summary>
        /// Sets each appointment's ClickDoc request from the first matching row with a document.
        /// Appointments without a match keep their current value.
        /// </summary>
        private static void addClickDocAppsToApps(Appointment[] result, AppointmentClickDocDB[] clickDocApps)
        {
            if (clickDocApps != null && clickDocApps.Length > 0)
            {
                foreach (Appointment app in result)
                {
                    var clickDocAppsForApp = clickDocApps.Where(x => x.appointment_id == app.Id).FirstOrDefault();
                    if (clickDocAppsForApp != null && clickDocAppsForApp.AppointmentXmlDoc != null)
                    {
                        app.ClickDocAppointmentRequest = clickDocAppsForApp.AppointmentXmlDoc.DocumentElement;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each id in single quotes and joins them with commas for an IN list, so ["a","b"]
        /// gives 'a','b'. Embedded quotes are left as they are.
        /// </summary>
        private string GetAggregatedIds(string[] ids)
        {
            return string.Join(",", ids.Select(id => "'" + id + "'"));
        }

        /// <summary>
        /// GUID overload; the default format gives 'xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx' literals.
        /// </summary>
        private string GetAggregatedIds(Guid[] ids)
        {
            return string.Join(",", ids.Select(id => "'" + id + "'"));
        }

        /// <summary>
        /// Loads appointments by id in one query, optionally without canceled ones, and attaches
        /// their eServices documents with a second query. A null or empty id list returns an empty
        /// array without querying.
        /// </summary>
        private Appointment[] GetAppointmentByIdIV(Guid[] appointmentIds, bool excludeCanceled)
        {
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentByIdIV|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), string.Join(", ", appointmentIds)));
            var result = new Appointment[0];
            if (appointmentIds != null && appointmentIds.Length > 0)
            {
                DefaultTypeMap.MatchNamesWithUnderscores = true;

                string aggregatedIds = GetAggregatedIds(appointmentIds);
                string appointmentSchemaId = string.Join(",", AppointmentDB.GetTableDescription());
                string command = string.Format(excludeCanceled ? "SELECT {0} FROM {1} WHERE canceled = false AND id IN ({2})" : "SELECT {0} FROM {1} WHERE id IN ({2})", appointmentSchemaId, AppointmentDB.TableName, aggregatedIds);
                IEnumerable<AppointmentDB> appointments = conNpgsql.Query<AppointmentDB>(command);
                if (appointments != null && appointments.Count() > 0)
                {
                    result = appointments.Select(x => AppointmentBuilder.GetAppointment(x)).ToArray();

                    string commandEs = string.Format("SELECT {0} FROM ebooking.esappointments WHERE appointment_id IN ({1})", string.Join(",", EsAppointmentDB.GetTableDescription()), aggregatedIds);
                    EsAppointmentDB[] esApps = conNpgsql.Query<EsAppointmentDB>(commandEs).ToArray();
                    addEsAppsToApps(result, esApps);
                }
            }
            Trace.WriteLineIf(DataManagerServerRawDapper.ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentByIdIV|{1}|{2}", DataManagerServerRawDapper.ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result));
            return result;
        }

        /// <summary>
        /// Supplies the patient rows and eServices documents of one result row of res. They come
        /// either from two extra queries or from two aggregated array columns placed right after
        /// the COMLUMS columns.
        /// </summary>
        private void GetAppointmentRelatedValues(object appid, string[] COMLUMS, string[] PAC_COLUMNS, Object[,] res, int ri, out Object[,] patients, out Object[,] esAppointments)
        {
            // When res has exactly the COMLUMS columns, no aggregated columns were selected, so
            // both sets are queried for this appointment instead.
            if (COMLUMS.Length == res.GetLength(1))
            {
                patients = this.con.Query("SELECT appointment_id,patient_ais_id, name, rc, forename, surname FROM appointed_patients WHERE appointment_id=@appid", new String[] { "@appid:Guid" }, new Object[] { appid });
                esAppointments = this.con.Query("SELECT appointment FROM esappointments WHERE appointment_id=@appid", new String[] { "@appid:Guid" }, new Object[] { appid });
                return;
            }
            // Otherwise the column right after COMLUMS holds the patients as PostgreSQL array
            // text, and the literal "{}" stands for none.
            Object patcell = res[ri, COMLUMS.Length];
            if ("{}".Equals(patcell))
            {
                patients = new string[0, PAC_COLUMNS.Length + 1]; // A {} string -> array of length 0
            }
            else
            {
                var parser = EBooking.PgArrayParser.ToRecords((string)patcell);
                List<string[]> patientsList = new List<string[]>(parser);

                // The width is PAC_COLUMNS.Length + 1 because column 0 holds the appointment id.
                // Forename and surname are filled only when both that width and the parsed record
                // are long enough.
                patients = new string[patientsList.Count, PAC_COLUMNS.Length + 1];
                for (int i = 0; i < patientsList.Count; i++)
                {
                    patients[i, 0] = appid.ToString();   // Save appointment id
                    patients[i, 1] = patientsList[i][0]; // patient_ais_id
                    patients[i, 2] = patientsList[i][1]; // name
                    patients[i, 3] = patientsList[i][2]; // rc
                    if (patients.GetLength(1) > 4 && patientsList[i].GetLength(0) > 3)
                    {
                        patients[i, 4] = patientsList[i][3]; // forename
                    }
                    if (patients.GetLength(1) > 5 && patientsList[i].GetLength(0) > 4)
                    {
                        patients[i, 5] = patientsList[i][4]; // surname
                    }
                }
            }
            // The next column carries the eServices documents, again with "{}" for none.
            var essapcell = res[ri, COMLUMS.Length + 1];
            if ("{}".Equals(essapcell))
            {
                esAppointments = new Object[0, 1];
            }
            else
            {
                // A non-empty cell is expected to be a string array, one XML document per element.
                string[] parsedVal = (string[])essapcell;
                esAppointments = new Object[parsedVal.Length, 1];
                for (int i = 0; i < esAppointments.GetLength(0); i++)
                {
                    esAppointments[i, 0] = parsedVal[i];
                }
            }
        }

        /// <summary>
        /// Finds the calendar owned by an AIS user of this database. The part after the first '_'
        /// of OwnerAisId is parsed as the user id, so "&lt;guid&gt;_12" gives 12. The search runs
        /// in ShortName order, returns the first match or null, and a part that is not an int
        /// throws FormatException.
        /// </summary>
        private Guid? getCalendarGuid(int aisUserId)
        {
            Guid? result = null;
            Calendar[] calendarList = this.GetCalendarsList(this.dbid).ToArray();
            foreach (Calendar calendar in calendarList)
            {
                int userId = int.Parse(calendar.OwnerAisId.Split(new char[] { '_' })[1]);
                if (userId == aisUserId)
                {
                    result = new Guid?(calendar.Id);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Yields three (id, text) pairs per calendars row, for name, short_name and abbrev.
        /// string.Format turns a null cell into an empty string. Being an iterator, it reads the
        /// table only once enumerated.
        /// </summary>
        private IEnumerable<KeyValuePair<Guid, string>> getCallendarNames(Guid dbid)
        {
            Object[,] res = this.con.NextVFirst("calendars", new string[] { "id", "name", "short_name", "abbrev" }, new Object[] { null, null, null, null }, 1024L);
            for (int ri = 0; ri < res.GetLength(0); ri++)
            {
                for (int ci = 1; ci < res.GetLength(1); ci++)
                {
                    Guid calId = (Guid)(res[ri, 0]);
                    string calName = string.Format("{0}", res[ri, ci]);
                    yield return new KeyValuePair<Guid, string>(calId, calName);
                }
            }
        }

        /// <summary>
        /// Reads the calendar and date of an appointment and wraps them as the cache key of its day
        /// segment. Returns null when the appointment row does not exist.
        /// </summary>
        private DateSegmentRef getDateSegmentRefFromAppointment(Guid appointmentId)
        {
            DateSegmentRef dateSegment = null;
            var vals = new object[] { appointmentId, null, null };
            if (this.con.Get("appointments", new[] { "id", "calendar_id", "date" }, ref vals))
            {
                var calendarId = (Guid)vals[1];
                var date = (DateTime)vals[2];
                dateSegment = new DateSegmentRef(calendarId, date);
            }
            return dateSegment;
        }

        /// <summary>
        /// Returns the template id stored as favourite for a print mode and computer name, taking
        /// the first row when there are several, or null when there are none.
        /// </summary>
        private Guid? GetFavouritePrintTemplateID(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum, string compname)
        {
            Guid? resultId = null;
            string command = "SELECT template_id FROM print_templates_favourites WHERE print_type = @type AND comp_name = @compname";
            var resultDB = this.con.Query(command, new[] { "@type:string", "@compname:string" }, new object[] { printPlanModeEnum.ToString(), compname });
            if (resultDB.GetLength(0) > 0)
            {
                resultId = (Guid)resultDB[0, 0];
            }
            return resultId;
        }
        /// <summary>
        /// Loads the presence rows of the given appointments. Both callers here pass a non-empty id
        /// array.
        /// </summary>
        private PresenceDB[] GetPresencesByAppIds(Guid[] appointmentIds)
        {
            string aggregeatedAppointmentIds = GetAggregatedIds(appointmentIds);
            string commandPresence = string.Format("SELECT {0} FROM {1} WHERE appointment_id IN ({2})", string.Join(",", PresenceDB.GetTableDescription()), PresenceDB.TableName, aggregeatedAppointmentIds);
            return conNpgsql.Query<PresenceDB>(commandPresence).ToArray();
        }

        /// <summary>
        /// Maps each requested appointment id to whether a participat_confirm row exists for it.
        /// When the table is absent, or the ids are null or empty, the dictionary is empty.
        /// </summary>
        private Dictionary<Guid, bool> GetParticipationConfirmedByAppIds(Guid[] appointmentIds)
        {
            const string tableParticipationConfirm = "participat_confirm";
            var resultPerApp = new Dictionary<Guid, bool>();

            if (this.con.Database.Schema.ExistsTable(tableParticipationConfirm) && appointmentIds != null && appointmentIds.Length > 0)
            {
                // The "N" format writes 32 hex digits without hyphens, and the ::uuid cast turns
                // each literal into a uuid for the comparison.
                string aggregeatedAppointmentIds = string.Join(",", appointmentIds.Select(appId => "'" + appId.ToString("N") + "'::uuid"));
                string command = string.Format("SELECT appointment_id FROM {0} WHERE appointment_id IN ({1})", tableParticipationConfirm, aggregeatedAppointmentIds);
                var appointmentConfirmedIds = new HashSet<Guid>(conNpgsql.Query<Guid>(command));
                foreach (var appId in appointmentIds)
                {
                    // Every requested id gets an entry, true when a confirmation row exists. A
                    // repeated id just overwrites the same key.
                    resultPerApp[appId] = appointmentConfirmedIds.Contains(appId);
                }
            }

            return resultPerApp;
        }

        /// <summary>
        /// Returns a queue holding one placeholder Appointment whose Label carries the file version
        /// of the running process's main module.
        /// </summary>
        private void getServerVersion(out Queue<Appointment> result)
        {
            string version = Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
            string label = "Verze sestavení server: " + version;
            result = new Queue<Appointment>();
            result.Enqueue(new Appointment() { Label = label });
        }

        private void SetToDoTaskCalendar(string taskId, Guid[] calsId, NpgsqlTransaction trans)
        {
            if (calsId != null && calsId.Length > 0)
            {
                ToDoTaskCalendarDB[] taskCalendars = calsId.Select(x => new ToDoTaskCalendarDB() { todo_task_id = taskId, calendar_id = x }).ToArray();
                foreach (var item in taskCalendars)
                {
                    conNpgsql.Insert(item, trans);
                }
            }
        }

        /// <summary>
        /// Inserts the task's resolution or updates the existing one, keyed by task id, in its own
        /// Serializable transaction.
        /// </summary>
        private void SetToDoTaskResolution(ToDoTask toDoTask)
        {
            var taskResolutionDB = new ToDoTaskResolutionDB(toDoTask);

            using (NpgsqlTransaction trans = conNpgsql.BeginTransaction(IsolationLevel.Serializable))
            {
                if (conNpgsql.Get<ToDoTaskResolutionDB>(toDoTask.Id, trans) == null)
                {
                    conNpgsql.Insert<ToDoTaskResolutionDB>(taskResolutionDB, trans);
                }
                else
                {
                    conNpgsql.Update<ToDoTaskResolutionDB>(taskResolutionDB, trans);
                }

                trans.Commit();
            }
        }

        private void updateToDoTaskCalendars(ToDoTask toDoTask, NpgsqlTransaction trans)
        {
            ToDoTaskCalendarDB[] tdtc = GetToDoTaskCalendars(new string[] { toDoTask.Id });
            Guid[] tdtcId = new Guid[0];
            Guid[] tdcCalendars = new Guid[0];

            if (tdtc != null)
            {
                tdtcId = tdtc.Select(x => x.calendar_id).ToArray();  //// id netasksu, co uz v db jsou    [A B C]
            }

            if (toDoTask.Calendars != null)
            {
                tdcCalendars = toDoTask.Calendars;  //// id, co se ma ulozit       [B C D]
            }

            Queue<Guid> newItems = new Queue<Guid>();   //// [D]
            Queue<Guid> commonItems = new Queue<Guid>(); //// [B C]
            Queue<Guid> deleteItems = new Queue<Guid>();  //// [A]

            foreach (Guid taskCal in tdcCalendars)
            {
                if (tdtcId.Contains(taskCal))
                {
                    commonItems.Enqueue(taskCal);
                }
                else
                {
                    newItems.Enqueue(taskCal);
                }
            }

            IEnumerable<Guid> presentsItems = newItems.Concat(commonItems); //// [D B C]

            foreach (Guid taskCalDB in tdtcId)
            {
                if (!presentsItems.Contains(taskCalDB))
                {
                    deleteItems.Enqueue(taskCalDB);
                }
            }

            // Links no longer wanted are deleted in one statement that matches the task id and an
            // inlined list of calendar ids.
            if (deleteItems.Count > 0)
            {
                string command = $@"DELETE FROM ebooking.todo_task_calendar WHERE todo_task_id = @Id AND calendar_id IN ({GetAggregatedIds(deleteItems.ToArray())})";
                con.Query(command, new[] { "@Id:string" }, new object[] { toDoTask.Id });
            }

            // Only calendars not linked before are inserted, inside the caller's transaction;
            // links that are already present are left untouched.
            if (newItems.Count > 0)
            {
                SetToDoTaskCalendar(toDoTask.Id, newItems.ToArray(), trans);
            }
        }
    }
}
