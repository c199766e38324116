/*
 * Serves booking data for a single tenant database: it cancels and deletes calendar entities,
 * mirrors e-services appointments into the esappointments table, maintains ClickDoc patient rows
 * and reads activity types, calendars and working-hour definitions. Each write goes through the
 * lazily obtained connection and is followed by revoking the affected cache entries keyed by dbid,
 * so later reads are rebuilt from the database. Cancellations also record a ChangeLog entry,
 * created before the row changes and logged only after the update and cache revocations. Optional
 * tables and columns are probed through the schema before use, so the same code runs against
 * databases with and without them.
 */
using System;
using System.ServiceModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Xml;
using System.Reactive.Subjects;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading;
using EbookingContract;
using valvivex.lib;
using valvivex.lib.service;
using MSQL;
using cz.valvivex.com.EBooking;
using EBooking;

namespace EBookingServer
{
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        /// <summary>
        /// All three dependencies are required; passing null for any of them fails at construction
        /// rather than at the first database or cache call.
        /// </summary>
        public DataManagerServerRaw(ILoginInfoServerSide2 loginInfo, SqlDatabaseConnectionLazy con, IEBookingCacheRevoke cache)
        {
            this.loginInfo = loginInfo ?? throw new ArgumentNullException(nameof(loginInfo));
            this.conLazy = con ?? throw new ArgumentNullException(nameof(con));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Used after every write that changes cached data; methods revoke entries by dbid or by
        /// the date segment of an appointment.
        /// </summary>
        private readonly IEBookingCacheRevoke cache;
        /// <summary>
        /// Kept unopened here; the con property asks it for a connection each time it is read.
        /// </summary>
        private readonly SqlDatabaseConnectionLazy conLazy;

        /// <summary>
        /// Each access calls GetConnection, so one method may read this property many times; it is
        /// virtual so it can be replaced in a derived class.
        /// </summary>
        public virtual SqlDatabaseConnection con { get { return conLazy.GetConnection(); } }
        /// <summary>
        /// Tenant key taken from the login info; used in trace output and as the key for cache
        /// revocations.
        /// </summary>
        public Guid dbid { get { return ((ILoginInfo)loginInfo).AisDbId; } }
        /// <summary>
        /// Settable after construction and handed to the appointment change-log adaptor in
        /// CancelAppointment, so it must be assigned before that call if notifications are
        /// expected.
        /// </summary>
        public IAppointmentThrottlingManager DelayedG2ChangeNotifier { get; set; }
        public ILoginInfoServerSide2 LoginInfo => loginInfo;

        readonly ILoginInfoServerSide2 loginInfo;


        /// <summary>
        /// Converts given DateTime to string used for Database queries
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string DateToDbFormat(DateTime date)
        {
            // Each part is built from plain ToString, so only day and month are padded below; the
            // year is written with however many digits it has.
            String D = date.Day.ToString();
            String M = date.Month.ToString();
            String Ye = date.Year.ToString();

            // Pads single-digit values: day 5 and month 3 become "05" and "03", giving year-03-05
            // 00:00:00 with the time always fixed at midnight.
            if (D.Length == 1)
            {
                D = "0" + D;
            }

            if (M.Length == 1)
            {
                M = "0" + M;
            }

            return Ye + "-" + M + "-" + D + " 00:00:00";
        }

        /// <summary>
        /// Calls AssignCalendarToEServicesCalendar on EBooking Server
        /// </summary>
        /// <param name="eServicesCalendar">Name or Id of e-calendar</param>
        /// <returns>Internal calendar Id</returns>
        public Guid? AssignCalendarToEServicesCalendar(String eServicesCalendar)
        {
            // Enter/exit traces like this one are written only when ssIntf.Enabled is true; they
            // stamp the ISO time and the managed thread id.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+AssignCalendarToEServicesCalendar|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, eServicesCalendar));

            var outId = default(Guid?);

            // First interpretation: the input is a GUID of an existing calendars row. A
            // well-formed GUID with no matching row is not rejected; it falls through to the name
            // search below.
            if (Guid.TryParse(eServicesCalendar, out Guid id) && con.Exist("calendars", new string[] { "id" }, new Object[] { id }))
            {
                outId = id;
            }

            if (!outId.HasValue)
            {
                // Second interpretation: a case-insensitive match against calendar names for this
                // dbid; the first matching entry wins and the search stops, and null is returned
                // when nothing matches.
                foreach (var c in getCallendarNames(dbid))
                {
                    if (String.Compare(eServicesCalendar, c.Value, true) == 0)
                    {
                        outId = (Guid?)c.Key;
                        break;
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-AssignCalendarToEServicesCalendar|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), outId));

            return outId;
        }

        public void CancelActivityType(Guid actId)
        {
            // The change log is created before the row is changed and written with LogChange at
            // the end, after both updates.
            var chl = new ChangeLog(ActionType.Cancel, DocType.eBooking_ActivityType, actId, new DataManagerChangeLogAdaptor(loginInfo, this));

            string[] cols = new string[] { "id", "canceled" };
            object[] vals = new object[] { actId, true };

            // Marks the activity type as canceled rather than deleting the row.
            con.Update("activity_types", cols, vals);

            // Clears the favourite flag for every calendar that had this activity, so favourite
            // lookups in GetActivityTypes no longer pick it.
            string query2 = "UPDATE  ebooking.activity_favourite SET isfavourite=false WHERE activity_id=@actid";
            con.Query(query2, new string[] { "@actid:Guid" }, new object[] { actId }); //Deleted activity cannot be favourite any more.
            
            chl.LogChange();
        }

        public void CancelAppointment(Guid AppointmentId, string reason)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+CancelAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, AppointmentId, loginInfo));

            var chl = new ChangeLog(ActionType.Cancel, DocType.eBooking_Appointment, AppointmentId, new DataManagerChangeLogAppointmentAdaptor(this.loginInfo, this ,this.DelayedG2ChangeNotifier));

            // Setting web_synchronized to false flags the cancellation for the next web
            // synchronisation pass.
            var cols = new string[] { "id", "canceled", "web_synchronized" };
            var vals = new Object[] { AppointmentId, true, false };
            // The ClickDoc flag is appended only when the appointments table has that column,
            // keeping cols and vals aligned by index.
            if (con.Database.Schema.GetIsColumnName("appointments", "clickdoc_synchronized"))
            {
                Array.Resize(ref cols, cols.Length + 1);
                cols[cols.GetUpperBound(0)] = "clickdoc_synchronized";
                Array.Resize(ref vals, vals.Length + 1);
                vals[vals.GetUpperBound(0)] = false;
            }
            con.Update("appointments", cols, vals);

            // Two caches are revoked: the tenant-wide list of unsynchronised appointments and the
            // date segment that holds this appointment.
            cache.RevokeUnsynchronizedAppointments(dbid);

            var dsr = getDateSegmentRefFromAppointment(AppointmentId);
            cache.RevokeAppointments(dsr);

            chl.LogChange();

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-CancelAppointment|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
        }

        public void ClickDocDeactivateUnVerifiedPatients(DateTime RefDate)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ClickDocDeactivateUnVerifiedPatients|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), RefDate));

            // Without the clickdoc_patients table this method does nothing but trace.
            if (con.Database.Schema.ExistsTable("clickdoc_patients"))
            {
                // Deactivates every still-active patient whose ais_verified is older than RefDate
                // and marks it for resync. ClickDocUpdatePatients and ClickDocSetVerifiedPatients
                // stamp ais_verified with the current time, so a RefDate taken before such a pass
                // deactivates only rows that the pass did not touch.
                string query2 = "UPDATE clickdoc_patients SET active=false, is_sync=false WHERE ais_verified<@ais_verified AND active=true";
                con.Query(query2, new string[] { "@ais_verified:DateTime" }, new object[] { RefDate });
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ClickDocDeactivateUnVerifiedPatients|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void ClickDocSetVerifiedPatients(EbookingContract.ClickDoc.ClickDocPatient[] clickDocPatients)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ClickDocSetVerifiedPatients|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // An empty array is skipped, which also avoids building an empty IN() list.
            if (con.Database.Schema.ExistsTable("clickdoc_patients") && clickDocPatients.Length > 0)
            {
                // Each AisId is formatted as text, its apostrophes doubled and the result quoted,
                // then joined with commas; ids A and B'C give 'A','B''C'.
                var aisIds = String.Join(",", clickDocPatients.Select(x => "'" + $"{x.AisId}".Replace("'", "''") + "'").ToArray());
                string sqlCommand = "UPDATE clickdoc_patients SET ais_verified=@dt WHERE " + $"ais_id IN({aisIds})";
                // All listed rows receive the same server-side timestamp, which is what
                // ClickDocDeactivateUnVerifiedPatients later compares against.
                con.Query(sqlCommand, new string[] { "@dt:DateTime" }, new object[] { DateTime.Now });
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ClickDocSetVerifiedPatients|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void ClickDocUpdatePatients(EbookingContract.ClickDoc.ClickDocPatient[] clickDocPatients)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ClickDocUpdatePatients|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            if (con.Database.Schema.ExistsTable("clickdoc_patients"))
            {
                foreach (var patient in clickDocPatients)
                {
                    // Writes one row per patient, stamps ais_verified with the current time and
                    // sets is_sync to false so the row is picked up for synchronisation.
                    con.Set("clickdoc_patients", new[] { "ais_id", "ais_data", "ais_extsystem", "ais_verified", "active", "blocked", "is_sync" }, new object[] { patient.AisId, patient.AisData, patient.AisExtSystem, DateTime.Now, patient.Active, patient.Blocked, false });
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ClickDocUpdatePatients|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public XmlElement CommitCreateEsAppointments(XmlElement parameters)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+CommitCreateEsAppointments|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, parameters.OuterXml));

            // Processes every direct appointment child; elements missing either id are only traced
            // and the rest of the batch continues.
            foreach (XmlElement xe in parameters.SelectNodes("appointment"))
            {
                var ar = new EBooking.EServices.AppointmentRequest(xe);

                // Serialised form of the request; this XML is stored in the appointment column of
                // esappointments.
                string serformatedEsAppoitment = ar.ToDbXml();

                // These asserts fire only in debug builds; release builds rely on the if below.
                Debug.Assert(ar.AppointmentUid != null);
                Debug.Assert(ar.AppointmentIdAis != null);


                if (ar.AppointmentUid != null && ar.AppointmentIdAis != null)
                {
                    // Queues keep column names and values in matching order while the optional
                    // columns are appended.
                    var cols = new Queue<string>(
                        new string[] { "id", "appointment_id", "vxpatientuid", "appointment" });
                    var vals = new Queue<object>(
                        new object[] { ar.AppointmentUid, new Guid(ar.AppointmentIdAis), ar.Vxpatientuid, serformatedEsAppoitment });
                    // appointmentstatus and calendarid are written only if the schema has those
                    // columns.
                    if (this.con.Database.Schema.GetIsColumnName("esappointments", "appointmentstatus"))
                    {
                        cols.Enqueue("appointmentstatus");
                        vals.Enqueue(ar.Appointmentstatus);
                    }
                    if (this.con.Database.Schema.GetIsColumnName("esappointments", "calendarid"))
                    {
                        cols.Enqueue("calendarid");
                        vals.Enqueue(ar.EServicesCalendarId);
                    }
                    con.Set("esappointments", cols.ToArray(), vals.ToArray());

                    // Marks the linked AIS appointment as not web-synchronised so the change is
                    // propagated.
                    con.Update("appointments",
                               new string[] { "id", "web_synchronized" },
                               new object[] { ar.AppointmentIdAis, false });
                    cache.RevokeUnsynchronizedAppointments(dbid);

                    //clean cache for fresh update mechanism.
                    if (Guid.TryParse(ar.AppointmentIdAis, out Guid appid))
                    {
                        var dsr = getDateSegmentRefFromAppointment(appid);
                        cache.RevokeAppointments(dsr);
                    }
                }
                else
                {
                    Trace.WriteLine(ar.ToDbXml());
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-CommitCreateEsAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));

            // Always returns null; callers get no per-appointment result.
            return null;
        }

        public XmlElement CommitDeleteEsAppointments(XmlElement parameters)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+CommitDeleteEsAppointments|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, parameters.OuterXml));

            foreach (XmlElement xe in parameters.SelectNodes("appointment"))
            {
                var ar = new EBooking.EServices.AppointmentRequest(xe);

                string serformatedEsAppoitment = ar.ToDbXml();

                // Deletion needs only AppointmentUid; AppointmentIdAis is passed on unchecked to
                // the appointments update.
                if (ar.AppointmentUid != null)
                {
                    con.Delete("esappointments", new string[] { "id" },
                                                 new object[] { ar.AppointmentUid });
                    con.Update("appointments",
                               new string[] { "id", "web_synchronized" },
                               new object[] { ar.AppointmentIdAis, false });
                    cache.RevokeUnsynchronizedAppointments(dbid);
                    //clean cache for fresh update mechanism.
                    if (Guid.TryParse(ar.AppointmentIdAis, out Guid appid))
                    {
                        var dsr = getDateSegmentRefFromAppointment(appid);
                        // The date segment is revoked only when AppointmentIdAis parses as a GUID;
                        // otherwise only the unsynchronised list is revoked.
                        cache.RevokeAppointments(dsr);
                    }
                }
                else
                {
                    Trace.WriteLine(ar.ToDbXml());
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-CommitDeleteEsAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));

            return null;
        }

        public XmlElement CommitUpdateEsAppointment(XmlElement parameters)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+CommitUpdateEsAppointment|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, parameters.OuterXml));

            // Only the first element marked updaterole='new' is used; any other appointment
            // elements in the parameters are ignored.
            var xn = parameters.SelectSingleNode("appointment[@updaterole='new']") as XmlElement;

            // A missing new-role element is reported as an ArgumentException naming parameters,
            // before anything is written.
            if (xn == null) throw new ArgumentException("Nenalezen element appointment[@updaterole='new'].", nameof(parameters));

            {
                var ar = new EBooking.EServices.AppointmentRequest(xn);

                string serformatedEsAppoitment = ar.ToDbXml();

                Debug.Assert(ar.AppointmentUid != null);
                Debug.Assert(ar.AppointmentIdAis != null);


                if (ar.AppointmentUid != null && ar.AppointmentIdAis != null)
                {
                    var cols = new Queue<string>(
                        new[] { "id", "appointment_id", "vxpatientuid", "appointment" });
                    var vals = new Queue<object>(
                        new object[] { ar.AppointmentUid, new Guid(ar.AppointmentIdAis), ar.Vxpatientuid, serformatedEsAppoitment });
                    if (this.con.Database.Schema.GetIsColumnName("esappointments", "appointmentstatus"))
                    {
                        cols.Enqueue("appointmentstatus");
                        vals.Enqueue(ar.Appointmentstatus);
                    }
                    if (this.con.Database.Schema.GetIsColumnName("esappointments", "calendarid"))
                    {
                        cols.Enqueue("calendarid");
                        vals.Enqueue(ar.EServicesCalendarId);
                    }
                    // Same write sequence as CommitCreateEsAppointments for a single element:
                    // store the request, mark the AIS appointment unsynchronised, then revoke
                    // caches.
                    con.Set("esappointments", cols.ToArray(), vals.ToArray());
                    con.Update("appointments",
                               new string[] { "id", "web_synchronized" },
                               new object[] { ar.AppointmentIdAis, false });
                    cache.RevokeUnsynchronizedAppointments(dbid);

                    //clean cache for fresh update mechanism.
                    if (Guid.TryParse(ar.AppointmentIdAis, out Guid appid))
                    {
                        var dsr = getDateSegmentRefFromAppointment(appid);
                        cache.RevokeAppointments(dsr);
                    }
                }
                else
                {
                    Trace.WriteLine(ar.ToDbXml());
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-CommitUpdateEsAppointment|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));

            return null;
        }

        public void DeleteCalendarsGroup(CalendarsGroup calendarsGroup)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+DeleteCalendarsGroup|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // When the table is absent, nothing is deleted and the cache is left as is; only a
            // trace line is written.
            if (con.Database.Schema.ExistsTable("calendarsgroups"))
            {
                string[] cols = new string[] { "id" };
                object[] vals = new object[] { calendarsGroup.Id };
                con.Delete("calendarsgroups", cols, vals);

                // Revokes the cached group list for this tenant so the deleted group disappears on
                // the next read.
                cache.RevokeCalendarsGroups(((ILoginInfo)loginInfo).AisDbId);
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|DeleteCalendarsGroup - table calendarsgroups does not exists|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+DeleteCalendarsGroup|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void DeleteNoteFromDb(DateTime date)
        {
            string[] cols = new string[] { "date" };
            // Matches on the date part only, so any time of day passed in hits the same day's
            // note.
            object[] vals = new object[] { date.Date };
            con.Delete("notes", cols, vals);

            cache.RevokeDayNote(((ILoginInfo)loginInfo).AisDbId, date);
        }

        public void DeletePatientNoteFromDb(string patientId)
        {
            // Patient notes are keyed by tenant id plus patient id, so only this tenant's note is
            // removed.
            string[] cols = new string[] { "dbid", "userid" };
            object[] vals = new object[] { ((ILoginInfo)loginInfo).AisDbId, patientId };
            con.Delete("notepatient", cols, vals);

            cache.RevokePatientNote(((ILoginInfo)loginInfo).AisDbId, patientId);
        }

        public void DeletePrintTemplate(Guid templateid)
        {
            string[] cols = new string[] { "id" };
            object[] vals = new object[] { templateid };
            // No cache is revoked here, unlike the other deletes in this class.
            con.Delete("print_templates", cols, vals);
        }

        /// <summary>
        /// Nothing to release; the connection belongs to the lazy connection object supplied to the
        /// constructor.
        /// </summary>
        public void Dispose() { }

        public int ExecuteServiceScript(ServiceScript serviceScript)
        {
            var query = serviceScript.Query;
            // This local shadows the con property and holds the underlying ADO.NET connection, so
            // the script bypasses the helper methods used elsewhere.
            var con = this.con.Connection;
            var res = 0;
            // The script runs in its own transaction; if executing throws, Commit is not reached
            // and disposing the uncommitted transaction rolls it back.
            using (var tran = con.BeginTransaction())
            using (var cmd = con.CreateCommand())
            {
                cmd.Transaction = tran;
                cmd.CommandText = query;
                // Each script parameter is bound by its ID as the parameter name, with its value
                // passed as is.
                foreach (var param in serviceScript.Params)
                {
                    var par = cmd.CreateParameter();
                    par.ParameterName = param.ID;
                    par.Value = param.Value;
                    cmd.Parameters.Add(par);
                }
                if (serviceScript.IsScalar)
                {
                    // A scalar script must return a value castable to int; otherwise the result is
                    // the affected-row count from ExecuteNonQuery.
                    res = (int)cmd.ExecuteScalar();
                }
                else
                {
                    res = cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            return res;
        }

        public bool ExistsAppointment(Guid appointmentUid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ExistsAppointment|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, appointmentUid));

            // Checks only that a row with this id exists in appointments; canceled rows still
            // count.
            var exists = con.Exist("appointments", new string[] { "id" }, new object[] { appointmentUid });

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ExistsAppointment|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), exists));

            return exists;
        }

        public bool ExistsTableConfiguser()
        {
            return con.Database.Schema.ExistsTable("configuser");
        }

        public IEnumerable<EBooking.TimeSegmentDefInfo> GenerateInfoForColumnDefinition(DateTime until)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GenerateInfoForColumnDefinition|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, until));

            // Selects non-canceled Web working hours of active e-services calendars whose resource
            // type is User and that start before the given date.
            var query2 = "SELECT " +
                "ebooking.working_hours.repetition," +
                "ebooking.working_hours.start_date," +
                "ebooking.working_hours.calendar_id," +
                "ebooking.working_hours.day_type," +
                "ebooking.working_hours.id FROM ebooking.calendars JOIN ebooking.working_hours on ebooking.working_hours.calendar_id=ebooking.calendars.id " +
                "WHERE ebooking.calendars.resource_type='User' " +
                "AND ebooking.working_hours.type='Web' " +
                "AND ebooking.working_hours.canceled=false " +
                "AND ebooking.calendars.canceled=false " +
                "AND ebooking.calendars.eservices_active=true " +
                "AND ebooking.working_hours.start_date < @stopDate";
            // Because the method is an iterator, this query runs only when enumeration begins, and
            // the exit trace appears only after the caller has read every item.
            var res = con.Query(query2, new[] { "@stopDate:Date" }, new object[] { until });

            // Column positions follow the SELECT order: repetition, start_date, calendar_id,
            // day_type, id. The repetition and day_type text is parsed case-insensitively into
            // enum values, and an unknown name throws.
            for (int ri = 0; ri < res.GetLength(0); ri++)
            {
                var wh = new EBooking.TimeSegmentDefInfo();
                wh.repeatPeriod = (RepeatPeriod)Enum.Parse(typeof(RepeatPeriod), res[ri, 0].ToString(), true);
                wh.startDate = Convert.ToDateTime(res[ri, 1]);
                wh.calendarId = new Guid(res[ri, 2].ToString());
                wh.dayType = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), res[ri, 3].ToString(), true);
                wh.TimeSegmentId = new Guid(res[ri, 4].ToString());

                yield return wh;
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GenerateInfoForColumnDefinition|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
        }

        [Obsolete("Table activity_types is replaced by wh_global_activities.")]
        public ActivityType GetActivityType(Guid activityTypeId)
        {
            // The table description supplies the column list; position 0 is filled with the id so
            // Get can locate the row and fill the remaining values.
            string[] cols = ActivityType.GetTableDescription();
            object[] vals = new Object[cols.Length];
            vals[0] = activityTypeId;

            // Returns null when no row is found.
            if (con.Get("activity_types", cols, ref vals))
            {
                return new ActivityType(vals);
            }
            else
            {
                return null;
            }
        }

        [Obsolete("Table activity_types is replaced by wh_global_activities.")]
        public ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity)
        {
            var actList = new Queue<ActivityType>();
            string[] cols = ActivityType.GetTableDescription();
            object[] vals = new Object[cols.Length];
            // Positions 1 and 9 hold the filter values, matching the calendar_id and canceled
            // names passed to NextVFirst, so only non-canceled types of this calendar are read.
            vals[1] = calenId;
            vals[9] = false; //canceled false

            object[,] data = con.NextVFirst("activity_types", cols, vals, 1024, new string[] { "calendar_id", "canceled" }); ;

            int pid = 0;
            // The same vals array is overwritten for each kept row before an ActivityType is built
            // from it.
            for (int i = 0; i < data.GetLength(0); i++)
            {
                // Column 7 decides inclusion: with noPatActivity true, only rows where it is 0 or
                // less are kept; with false, only rows where it is not 0.
                pid = (int)data[i, 7];
                if (noPatActivity && pid > 0)
                {
                    //nepridavat
                }
                else if (!noPatActivity && pid == 0)
                {
                    //nepridavat
                }
                else
                {
                    for (int j = 0; j < data.GetLength(1); j++)
                    {
                        vals[j] = data[i, j];
                    }
                    ActivityType n = new ActivityType(vals);
                    actList.Enqueue(n);
                }
            }

            // vals is reused as a three-slot array matching cols below, with only the calendar id
            // set; both are passed to SetFirstActivityAsFavourite.
            vals = new Object[3];
            vals[1] = calenId;

            cols = new string[] { "activity_id", "calendar_id", "isfavourite" };
            string query2 = "SELECT activity_id, calendar_id, isfavourite FROM activity_favourite WHERE calendar_id=@calid";
            data = con.Query(query2, new string[] { "@calid:Guid" }, new object[] { calenId });

            // With no favourite rows at all for this calendar, the fallback chooses a favourite.
            if (data.GetLength(0) == 0)
            {
                SetFirstActivityAsFavourite(actList, cols, vals);
            }
            else
            {
                bool hasNotBeenSet = false;
                // Only the first row flagged as favourite whose activity is in the filtered list
                // is applied, after which the loop stops; favourites for filtered-out activities
                // are skipped.
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    var activityId = (Guid)data[i, 0];
                    bool isfav = (bool)data[i, 2];
                    if (isfav)
                    {
                        var act = actList.Where((ActivityType a) => { return a.Id == activityId; }).FirstOrDefault();
                        if (act != null)
                        {
                            act.IsFavourite = isfav;
                            hasNotBeenSet = isfav;
                            break;
                        }
                    }
                }
                // The flag is true only if a favourite was applied above; otherwise the fallback
                // runs just as when no favourite rows exist.
                if (!hasNotBeenSet)
                {
                    SetFirstActivityAsFavourite(actList, cols, vals);
                }
            }

            return actList.ToArray();
        }

        [Obsolete("Table activity_types is replaced by wh_global_activities.")]
        public ActivityType[] GetAllActivityTypes(bool noPatActivity)
        {
            var actList = new Queue<ActivityType>();
            string[] cols = ActivityType.GetTableDescription();
            object[] vals = new Object[cols.Length];
            // Only the canceled filter is set, so non-canceled types of every calendar are
            // returned, without favourite handling.
            vals[9] = false; //canceled false

            object[,] data = con.NextVFirst("activity_types", cols, vals, 1024, new string[] { "canceled" }); ;

            int pid = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {
                // Same column 7 inclusion rule as GetActivityTypes.
                pid = (int)data[i, 7];
                if (noPatActivity && pid > 0)
                {
                    //nepridavat
                }
                else if (!noPatActivity && pid == 0)
                {
                    //nepridavat
                }
                else
                {
                    for (int j = 0; j < data.GetLength(1); j++)
                    {
                        vals[j] = data[i, j];
                    }
                    ActivityType n = new ActivityType(vals);
                    actList.Enqueue(n);
                }
            }

            return actList.ToArray();
        }

        public Calendar[] GetAllCalendars()
        {
            var cals = new Queue<Calendar>();
            string[] cols = Calendar.GetTableDescription();
            object[] vals = new Object[cols.Length];
            // No filter column is given and vals is empty, so every calendars row is read,
            // canceled ones included.
            object[,] data = con.NextVFirst("calendars", cols, vals, 1024);
            for (int i = 0; i < data.GetLength(0); i++)
            {
                // Each row is copied into the shared vals array, then a Calendar is built from it.
                for (int j = 0; j < data.GetLength(1); j++)
                {
                    vals[j] = data[i, j];
                }
                Calendar c = new Calendar(vals);
                cals.Enqueue(c);
            }
            return cals.ToArray();
        }
    }
}
