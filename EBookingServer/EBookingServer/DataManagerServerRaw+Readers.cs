/*
 * Read operations of the server data manager over the connection con. Each public method builds a
 * WHERE clause with named, typed parameters, given as "@name:Type" descriptors in one list and
 * values in a parallel list. It then runs a query and maps each row of the two-dimensional result
 * into a contract object. Private query helpers share that row mapping, while the public methods
 * add the filter and trace lines. Methods on tables that may be absent check the schema first and
 * return empty or null instead of querying. Null or empty id arrays return empty results before
 * any IN list is built. To-do tasks go through a DataManagerServerRawDapper created for each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EbookingContract;
using EbookingContract.ClickDoc;
using EBookingServer.DBTypes;

namespace EBookingServer
{
    /// <summary>
    /// Reads of <see cref="IDataManagerServerRaw"/> (and the two writes that go through the Npgsql layer) on the MSQL connection.
    /// </summary>
    public partial class DataManagerServerRaw
    {
        /// <summary>
        /// The order matters. queryAppointments selects these columns first and copies them into
        /// the row in this order for the Appointment constructor. The two array columns follow at
        /// index APP_COLUMNS.Length.
        /// </summary>
        private static readonly string[] APP_COLUMNS = Appointment.GetTableDescription();
        /// <summary>
        /// The field order inside ROW(...) of the patients subquery, which
        /// GetAppointmentRelatedValues reads back.
        /// </summary>
        private static readonly string[] APP_PAT_COLUMNS = new[] { "patient_ais_id", "name", "rc", "forename", "surname" };

        // event types of SMS/e-mail reminders that are still valid (a cancel rewrites the event to its cancelled type, see SetEventInternal)
        private static readonly string[] REMINDER_EVENT_TYPES = new[]
        {
            "496d2a4d-2b84-4018-8f53-09d2e0463192",
            "a67ca977-1b1c-4d93-839a-f23341057d94",
            "9c0661df-ee41-4ffb-840e-b69208f8815c",
            "837b15a9-f6fa-43da-9157-589418dbb0f9",
            "d41e19f3-6ce6-48eb-9e96-73352a1880a9",
            "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f",
        };

        /// <summary>Builds "@p0,@p1,..." with their descriptions and values for an IN (...) list.</summary>
        private static string inList<T>(string prefix, IEnumerable<T> values, string type, List<string> names, List<object> vals)
        {
            // Each name uses names.Count as its suffix, so several calls sharing the same lists
            // never reuse a parameter name. For example, with empty lists and two Guids under
            // prefix "id", the result is "@id0,@id1" with names "@id0:Guid" and "@id1:Guid". An
            // empty sequence returns "", so callers check for values first.
            var parts = new List<string>();
            foreach (var v in values)
            {
                var name = "@" + prefix + names.Count;
                names.Add(name + ":" + type);
                vals.Add(v);
                parts.Add(name);
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// Each result row carries the APP_COLUMNS values, an array of patient rows and an array of
        /// eServices appointment XML, ordered by date and then begin time. After mapping, the whole
        /// array is passed to the presence and participation updates before it is returned.
        /// </summary>
        private Appointment[] queryAppointments(string where, List<string> names, List<object> vals)
        {
            var sql = "SELECT " + string.Join(",", APP_COLUMNS.Select(c => "appointments." + c))
                + ",ARRAY(SELECT ROW(" + string.Join(",", APP_PAT_COLUMNS) + ") FROM ebooking.appointed_patients WHERE appointment_id=appointments.id) "
                + ",ARRAY(SELECT appointment FROM ebooking.esappointments WHERE appointment_id=appointments.id) "
                + "FROM ebooking.appointments WHERE " + where + " ORDER BY appointments.date, appointments.begin_time";
            // con.Query returns an object[rows, columns] array, which is indexed as res[i, j]
            // throughout this class.
            var res = con.Query(sql, names.ToArray(), vals.ToArray());
            var result = new Queue<Appointment>();
            for (int i = 0; i < res.GetLength(0); i++)
            {
                // Only the plain appointment columns are copied. The two trailing array columns
                // stay in res for GetAppointmentRelatedValues, which receives res and the row
                // index.
                var row = new object[APP_COLUMNS.Length];
                for (int j = 0; j < APP_COLUMNS.Length; j++)
                {
                    row[j] = res[i, j];
                }
                // row[0], the first APP_COLUMNS value, is passed as the key the related values
                // belong to.
                GetAppointmentRelatedValues(row[0], APP_COLUMNS, APP_PAT_COLUMNS, res, i, out var patients, out var esApps);
                result.Enqueue(new Appointment(row, patients, esApps));
            }
            var apps = result.ToArray();
            UpdateAppointmentPresence(apps);
            UpdateAppointmentParticipationConfirmed(apps);
            return apps;
        }

        /// <summary>
        /// There is no canceled filter, so canceled appointments with the given ids are returned
        /// too. A null or empty id array gives an empty array without querying.
        /// </summary>
        public Appointment[] GetAppointmentsForIds(Guid[] appointmentUids)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetAppointmentsForIds|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{appointmentUids?.Length}");
            var result = new Appointment[0];
            if (appointmentUids != null && appointmentUids.Length > 0)
            {
                var names = new List<string>(); var vals = new List<object>();
                result = queryAppointments("appointments.id IN (" + inList("id", appointmentUids, "Guid", names, vals) + ")", names, vals);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetAppointmentsForIds|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        public Appointment[] GetDateIntervalAppointments(DateIntervalAppointments dateinterval)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetDateIntervalAppointments|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dateinterval}");
            // Both bounds are reduced to dates and are inclusive. For example, 3 May 14:00 to 5
            // May 08:00 covers all of 3, 4 and 5 May. Canceled appointments are left out.
            var names = new List<string> { "@calen:Guid", "@from:Date", "@to:Date" };
            var vals = new List<object> { dateinterval.CalendarId, dateinterval.StartDate.Date, dateinterval.EndDate.Date };
            var result = queryAppointments("appointments.calendar_id=@calen AND appointments.date>=@from AND appointments.date<=@to AND appointments.canceled=false", names, vals);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetDateIntervalAppointments|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Returns open, uncanceled ClickDoc pre-appointments dated today or later in the given
        /// calendars. Each one carries the stored ClickDoc request XML when there is one. Without
        /// calendars, or without the appointment_clickdoc table, the result is empty.
        /// </summary>
        public Appointment[] GetClickDocPendingPreAppointments(Guid[] clickDocCalendars)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocPendingPreAppointments|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new Appointment[0];
            if (clickDocCalendars != null && clickDocCalendars.Length > 0 && con.Database.Schema.ExistsTable("appointment_clickdoc"))
            {
                // Two fixed parameters come first, so inList numbers the calendar parameters from
                // @cal2.
                var names = new List<string> { "@today:Date", "@src:string" };
                var vals = new List<object> { DateTime.Today, AppointmentSource.ClickDoc.ToString() };
                result = queryAppointments("appointments.pre_appointment=true AND appointments.canceled=false AND appointments.source=@src AND appointments.date>=@today AND appointments.calendar_id IN ("
                    + inList("cal", clickDocCalendars, "Guid", names, vals) + ")", names, vals);
                foreach (var app in result)
                {
                    // One extra query per appointment. Appointments without a row or with empty
                    // XML keep ClickDocAppointmentRequest unset.
                    var xml = con.Query("SELECT appointment FROM ebooking.appointment_clickdoc WHERE appointment_id=@appid", new[] { "@appid:Guid" }, new object[] { app.Id });
                    if (xml.GetLength(0) > 0 && xml[0, 0] is string s && !string.IsNullOrEmpty(s))
                    {
                        // A null XmlResolver keeps LoadXml from resolving external entities or
                        // DTDs referenced by the stored text.
                        var doc = new XmlDocument() { XmlResolver = null };
                        doc.LoadXml(s);
                        app.ClickDocAppointmentRequest = doc.DocumentElement;
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocPendingPreAppointments|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Maps holiday rows and attaches to each holiday the working-hours exception it refers to.
        /// The code assumes the first two columns of ClickDocHoliday.GetTableDescription are the
        /// holiday id and the exception id. When the table does not exist, the result is empty.
        /// </summary>
        private ClickDocHoliday[] queryClickDocHolidays(string where, List<string> names, List<object> vals)
        {
            var result = new Queue<ClickDocHoliday>();
            if (con.Database.Schema.ExistsTable("holidays_clickdoc"))
            {
                var res = con.Query("SELECT " + string.Join(", ", ClickDocHoliday.GetTableDescription()) + " FROM holidays_clickdoc WHERE " + where, names.ToArray(), vals.ToArray());
                var calendars = new List<Guid>();
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    var rec = new object[res.GetLength(1)];
                    for (int j = 0; j < rec.Length; j++)
                    {
                        rec[j] = res[i, j];
                    }
                    var holiday = new ClickDocHoliday(rec);
                    calendars.Add(holiday.CalendarId);
                    result.Enqueue(holiday);
                }
                if (result.Count > 0)
                {
                    // the working-hours exception the holiday was made from
                    var sources = calendars.Distinct().Select(calId => new PlanningSource(calId, "-", PlanningSourceType.CALENDAR)).ToDictionary(source => source.Id.ToString());
                    // Exceptions are loaded once for all distinct calendars of the found holidays.
                    // Each calendar becomes a PlanningSource keyed by its id string.
                    var whExceptions = GetWHExceptions(Guid.Empty, sources);
                    // Maps holiday id (column 0) to exception id (column 1), so each holiday can
                    // be matched to its exception.
                    var exIds = new Dictionary<Guid, Guid>();
                    for (int i = 0; i < res.GetLength(0); i++)
                    {
                        exIds[(Guid)res[i, 0]] = (Guid)res[i, 1];
                    }
                    foreach (var holiday in result)
                    {
                        // When no loaded exception has the referenced id, WHException stays null.
                        holiday.WHException = whExceptions.FirstOrDefault(exc => exc.Id == exIds[holiday.Id]);
                    }
                }
            }
            return result.ToArray();
        }

        public ClickDocHoliday GetClickDocHolidayById(Guid clickDocHolidayId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocHolidayById|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{clickDocHolidayId}");
            // Returns null when the table is missing or no holiday has this id.
            var result = queryClickDocHolidays("id=@id", new List<string> { "@id:Guid" }, new List<object> { clickDocHolidayId }).FirstOrDefault();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocHolidayById|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            return result;
        }

        /// <summary>
        /// Holidays of the listed calendars. A null or empty array gives an empty result without
        /// querying.
        /// </summary>
        public ClickDocHoliday[] GetClickDocHolidays(Guid[] calendarId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocHolidays|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new ClickDocHoliday[0];
            if (calendarId != null && calendarId.Length > 0)
            {
                var names = new List<string>(); var vals = new List<object>();
                result = queryClickDocHolidays("calendar_id IN (" + inList("cal", calendarId, "Guid", names, vals) + ")", names, vals);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocHolidays|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Holidays created from the given working-hours exceptions, matched by exception Id.
        /// </summary>
        public ClickDocHoliday[] GetClickDocHolidays(WHExceptionDef[] whExceptionDef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocHolidays(exc)|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new ClickDocHoliday[0];
            if (whExceptionDef != null && whExceptionDef.Length > 0)
            {
                var names = new List<string>(); var vals = new List<object>();
                result = queryClickDocHolidays("exception_id IN (" + inList("exc", whExceptionDef.Select(e => e.Id), "Guid", names, vals) + ")", names, vals);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocHolidays(exc)|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Maps every column of ClickDocPatient.GetTableDescription into one ClickDocPatient per
        /// row. When the clickdoc_patients table does not exist, the result is empty.
        /// </summary>
        private ClickDocPatient[] queryClickDocPatients(string where, List<string> names, List<object> vals)
        {
            var result = new Queue<ClickDocPatient>();
            if (con.Database.Schema.ExistsTable("clickdoc_patients"))
            {
                var res = con.Query("SELECT " + string.Join(", ", ClickDocPatient.GetTableDescription()) + " FROM clickdoc_patients WHERE " + where, names.ToArray(), vals.ToArray());
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    var rec = new object[res.GetLength(1)];
                    for (int j = 0; j < rec.Length; j++)
                    {
                        rec[j] = res[i, j];
                    }
                    result.Enqueue(new ClickDocPatient(rec));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Looks patients up by their AIS ids.
        /// </summary>
        public ClickDocPatient[] GetClickDocPatients(string[] patAisIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocPatients|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new ClickDocPatient[0];
            if (patAisIds != null && patAisIds.Length > 0)
            {
                var names = new List<string>(); var vals = new List<object>();
                result = queryClickDocPatients("ais_id IN (" + inList("ais", patAisIds, "string", names, vals) + ")", names, vals);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocPatients|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Looks patients up by their ClickDoc ids instead of AIS ids.
        /// </summary>
        public ClickDocPatient[] GetClickDocPatientsByClDoc(string[] patClickDocIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocPatientsByClDoc|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new ClickDocPatient[0];
            if (patClickDocIds != null && patClickDocIds.Length > 0)
            {
                var names = new List<string>(); var vals = new List<object>();
                result = queryClickDocPatients("clickdoc_id IN (" + inList("cd", patClickDocIds, "string", names, vals) + ")", names, vals);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocPatientsByClDoc|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        public ClickDocPatient[] GetClickDocUnSyncPatients()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocUnSyncPatients|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            // The filter needs no parameters, so empty lists are passed.
            var result = queryClickDocPatients("is_sync=false", new List<string>(), new List<object>());
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocUnSyncPatients|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        public bool ClickDocActivePatientsExist()
        {
            // && short-circuits, so a database without the table returns false without running the
            // existence query.
            return con.Database.Schema.ExistsTable("clickdoc_patients") && con.Exist("clickdoc_patients", new[] { "active" }, new object[] { true });
        }

        /// <summary>
        /// Only active notes count. Days are compared by date alone, so a time part on the inputs
        /// does not matter. Days without a note produce no entry.
        /// </summary>
        public DayNote[] GetDayNotes(DateTime[] days)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetDayNotes|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new Queue<DayNote>();
            if (days != null && days.Length > 0)
            {
                var names = new List<string>(); var vals = new List<object>();
                var res = con.Query("SELECT date, note FROM notes WHERE active=true AND date IN (" + inList("d", days.Select(d => d.Date), "Date", names, vals) + ")", names.ToArray(), vals.ToArray());
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    result.Enqueue(new DayNote(new object[] { res[i, 0], res[i, 1] }));
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetDayNotes|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Count}");
            return result.ToArray();
        }

        /// <summary>
        /// Notes are limited to this database's dbid. Patients without a note produce no entry.
        /// </summary>
        public PatientNote[] GetPatientNotes(string[] pacs)
        {
            var result = new Queue<PatientNote>();
            if (pacs != null && pacs.Length > 0)
            {
                // @dbid comes first, so the patient parameters are numbered from @pac1.
                var names = new List<string> { "@dbid:Guid" }; var vals = new List<object> { dbid };
                var res = con.Query("SELECT userid, note FROM notepatient WHERE dbid=@dbid AND userid IN (" + inList("pac", pacs, "string", names, vals) + ")", names.ToArray(), vals.ToArray());
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    result.Enqueue(new PatientNote(new object[] { res[i, 0], res[i, 1] }));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The raw presence records are grouped by PatientAisId and each group is built into one
        /// PatientPresence. Patients with no records are absent from the result.
        /// </summary>
        public PatientPresence[] GetPatientsPresence(string[] patientIds, ConfigWrapper conf)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientsPresence|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var result = new PatientPresence[0];
            if (patientIds != null && patientIds.Length > 0)
            {
                var builder = new PatientPresenceBuilder(conf, new PatientPresenceSetup(conf));
                result = GetPatientPresences(patientIds).GroupBy(p => p.PatientAisId).Select(builder.Build).ToArray();
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientsPresence|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Templates of one print type, each marked as favourite globally and on this computer. The
        /// result is empty when the print_templates table is missing.
        /// </summary>
        public PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanModeEnum)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPrintTemplates|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{printPlanModeEnum}");
            var result = new Queue<PrintTemplate>();
            if (con.Database.Schema.ExistsTable("print_templates"))
            {
                // The global favourite is stored under an empty computer name, and the computer
                // favourite under loginInfo.CompName.
                var globalFav = GetFavouritePrintTemplateID(printPlanModeEnum, string.Empty);
                var compFav = GetFavouritePrintTemplateID(printPlanModeEnum, loginInfo.CompName);
                var res = con.Query("SELECT " + string.Join(", ", PrintTemplate.GetTableDescription()) + " FROM print_templates WHERE print_type=@type ORDER BY label",
                    new[] { "@type:string" }, new object[] { printPlanModeEnum.ToString() });
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    // Column 3 is not read: Type is taken from the argument, which is also the
                    // query filter.
                    var id = (Guid)res[i, 0];
                    // The Queue keeps the label order of the SQL ORDER BY.
                    result.Enqueue(new PrintTemplate
                    {
                        ID = id,
                        OwnerID = res[i, 1] as string,
                        Label = res[i, 2] as string,
                        Type = printPlanModeEnum,
                        Template = res[i, 4] as string,
                        IsFavouriteGlobally = globalFav == id,
                        IsFavouriteOnComputer = compFav == id,
                    });
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPrintTemplates|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Count}");
            // favourites first: this computer's, then everybody's, then the others by label
            return result.OrderByDescending(t => t.IsFavouriteOnComputer).ThenByDescending(t => t.IsFavouriteGlobally).ToArray();
        }

        /// <summary>
        /// Returns null when the permissionsuser table is missing, when the user has no row for
        /// this dbid, or when the value is not a string.
        /// </summary>
        public UserPermissions GetUserPermissions(string authUserId)
        {
            UserPermissions result = null;
            if (con.Database.Schema.ExistsTable("permissionsuser"))
            {
                var res = con.Query("SELECT permissions FROM permissionsuser WHERE dbid=@dbid AND userid=@userid", new[] { "@dbid:Guid", "@userid:string" }, new object[] { dbid, authUserId });
                if (res.GetLength(0) > 0 && res[0, 0] is string json)
                {
                    result = UserPermissions.GetUserPermissionsFromJson(json);
                }
            }
            return result;
        }

        /// <summary>
        /// Avatars of the given users within this dbid. The result is empty for no users or when
        /// the user_avatar table is missing.
        /// </summary>
        public AvatarDef[] GetUsersAvatars(string[] userids)
        {
            var result = new Queue<AvatarDef>();
            if (userids != null && userids.Length > 0 && con.Database.Schema.ExistsTable("user_avatar"))
            {
                var names = new List<string> { "@dbid:Guid" }; var vals = new List<object> { dbid };
                var res = con.Query("SELECT " + string.Join(", ", AvatarDef.GetTableDescription()) + " FROM user_avatar WHERE dbid=@dbid AND user_id IN (" + inList("u", userids, "string", names, vals) + ")", names.ToArray(), vals.ToArray());
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    // The type is parsed case-insensitively from its stored name. An unknown or
                    // missing name makes Enum.Parse throw.
                    result.Enqueue(new AvatarDef
                    {
                        DBID = (Guid)res[i, 0],
                        UserID = res[i, 1] as string,
                        Type = (AvatarType)Enum.Parse(typeof(AvatarType), (string)res[i, 2], true),
                        AvatarString = res[i, 3] as string,
                        MD5Hash = res[i, 4] as string,
                    });
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Every stored redirect, with no dbid filter. The result is empty when the user_redirects
        /// table does not exist.
        /// </summary>
        public UserRedirect[] GetUserRedirects()
        {
            var result = new Queue<UserRedirect>();
            if (con.Database.Schema.ExistsTable("user_redirects"))
            {
                var res = con.Query("SELECT original_user_id, target_user_id FROM user_redirects", new string[0], new object[0]);
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    result.Enqueue(new UserRedirect { OriginalUserId = res[i, 0] as string, TargetUserId = res[i, 1] as string });
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns one XML element: the global configuration of this dbid, with the user's own
        /// configuration appended as a child when there is one.
        /// </summary>
        public XmlElement getConfigRaw(string userId, string computerName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+getConfigRaw|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{userId}|{computerName}");
            var grec = con.Query("SELECT config FROM config WHERE dbid=@dbid", new[] { "@dbid:Guid" }, new object[] { dbid });
            string globalConfig = grec.GetLength(0) > 0 ? grec[0, 0] as string : null;
            // With no global row, or with an empty one, ConfigManipulator gets null.
            var cfg = new ConfigManipulator(string.IsNullOrEmpty(globalConfig) ? null : globalConfig);
            if (ExistsTableConfiguser())
            {
                // global part lives in config, the user's part in configuser (see SetConfigNew)
                var urec = con.Query("SELECT configuser FROM configuser WHERE dbid=@dbid AND userid=@userid", new[] { "@dbid:Guid", "@userid:string" }, new object[] { dbid, userId });
                if (urec.GetLength(0) > 0 && urec[0, 0] is string userConfig && !string.IsNullOrEmpty(userConfig))
                {
                    var udoc = new XmlDocument() { XmlResolver = null };
                    udoc.LoadXml(userConfig);
                    // The user document's root is deep-imported first, because XmlDocument refuses
                    // to append a node owned by another document.
                    cfg.Element.AppendChild(cfg.Element.OwnerDocument.ImportNode(udoc.DocumentElement, true));
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-getConfigRaw|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            return cfg.Element;
        }

        /// <summary>
        /// One queue item per appointment_g2queue row for the appointment. The result is an empty
        /// item array when there are none.
        /// </summary>
        public G2QueueAppointment GetG2QueueAppointment(Guid appId)
        {
            var items = new Queue<G2QueueItem>();
            var res = con.Query("SELECT id FROM appointment_g2queue WHERE appointment_id=@appid", new[] { "@appid:Guid" }, new object[] { appId });
            for (int i = 0; i < res.GetLength(0); i++)
            {
                var item = new G2QueueItem { EnqueueId = (Guid)res[i, 0] };
                // the queue record has no own time: it was enqueued by the change logged for the appointment
                var log = con.Query("SELECT MAX(time_stamp) FROM ebooking.change_log WHERE doc_id=@appid", new[] { "@appid:Guid" }, new object[] { appId });
                // The query depends only on appId, so every item gets the same newest change-log
                // time. Without change-log entries, EnqueueDate keeps its default.
                if (log.GetLength(0) > 0 && log[0, 0] is DateTime t)
                {
                    item.EnqueueDate = t;
                }
                items.Enqueue(item);
            }
            return new G2QueueAppointment { AppointmentId = appId, QueueItems = items.ToArray() };
        }

        /// <summary>
        /// Takes the newest change-log entry of the document. Both outputs stay null when the
        /// document has no entry.
        /// </summary>
        public void GetLastDocumentAuditEntry(Guid oldAppointmentId, out int? oldUserId, out DateTime? oldTimestamp)
        {
            oldUserId = null;
            oldTimestamp = null;
            var res = con.Query("SELECT author_id, time_stamp FROM ebooking.change_log WHERE doc_id=@docid ORDER BY time_stamp DESC LIMIT 1", new[] { "@docid:Guid" }, new object[] { oldAppointmentId });
            if (res.GetLength(0) == 1)
            {
                oldUserId = DataToolbox.ExtractUIdFromComplexUId(res[0, 0] as string);
                oldTimestamp = res[0, 1] as DateTime?;
            }
        }

        /// <summary>
        /// Takes the oldest change-log entry, so it gives the document's creator. It stays null
        /// without entries.
        /// </summary>
        public void GetFirstDocumentAuditEntry(Guid oldAppointmentId, out int? authorUserId)
        {
            authorUserId = null;
            var res = con.Query("SELECT author_id FROM ebooking.change_log WHERE doc_id=@docid ORDER BY time_stamp LIMIT 1", new[] { "@docid:Guid" }, new object[] { oldAppointmentId });
            if (res.GetLength(0) == 1)
            {
                authorUserId = DataToolbox.ExtractUIdFromComplexUId(res[0, 0] as string);
            }
        }

        #region events

        /// <summary>
        /// Rows are ordered by time. Time is kept as an ISO 8601 "o" string when the column is a
        /// DateTime, and then ProtocolDateTime is set as well. A database null user gives a null
        /// UserId, and a non-Guid source gives Guid.Empty. Author is set only when users contains
        /// one with a matching AisId, so a null users array leaves every Author unset.
        /// </summary>
        private EventData[] queryEvents(string where, List<string> names, List<object> vals, User[] users)
        {
            var result = new Queue<EventData>();
            var res = con.Query("SELECT id, time, userid, sourceid, sourcetype, eventtypeid FROM ebooking.events WHERE " + where + " ORDER BY time", names.ToArray(), vals.ToArray());
            for (int i = 0; i < res.GetLength(0); i++)
            {
                var ev = new EventData
                {
                    Id = (Guid)res[i, 0],
                    Time = res[i, 1] is DateTime t ? t.ToString("o") : Convert.ToString(res[i, 1]),
                    UserId = res[i, 2] == DBNull.Value ? (int?)null : Convert.ToInt32(res[i, 2]),
                    SourceId = res[i, 3] is Guid source ? source : Guid.Empty,
                    SourceType = res[i, 4] as string,
                    EventTypeId = (Guid)res[i, 5],
                };
                if (res[i, 1] is DateTime pt)
                {
                    ev.ProtocolDateTime = pt;
                }
                var user = users?.FirstOrDefault(u => ev.UserId.HasValue && u.AisId == ev.UserId.Value);
                if (user != null)
                {
                    ev.Author = user.Name;
                }
                result.Enqueue(ev);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Passes null for users, so the returned events have no Author.
        /// </summary>
        public EventData[] GetEvents(Guid[] eventIds)
        {
            if (eventIds == null || eventIds.Length == 0)
            {
                return new EventData[0];
            }
            var names = new List<string>(); var vals = new List<object>();
            return queryEvents("id IN (" + inList("ev", eventIds, "Guid", names, vals) + ")", names, vals, null);
        }

        public EventData[] GetEventsBySource(Guid sourceId, User[] users)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetEventsBySource|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{sourceId}");
            var result = queryEvents("sourceid=@src", new List<string> { "@src:Guid" }, new List<object> { sourceId }, users);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetEventsBySource|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{result.Length}");
            return result;
        }

        /// <summary>
        /// Reads only payload.SourceId; the call context is not consulted.
        /// </summary>
        public GetEventsBySourceResponse GetEventsBySource(CallContext context, GetEventsBySourceRequest payload, User[] users)
        {
            return new GetEventsBySourceResponse { events = GetEventsBySource(payload.SourceId, users) };
        }

        /// <summary>Valid reminder events (id = eMessage id, time) of the appointments, oldest first.</summary>
        private IEnumerable<Tuple<Guid, Guid, DateTime>> queryReminderEvents(Guid[] appIds)
        {
            var names = new List<string>(); var vals = new List<object>();
            // The appointment parameters are numbered first. For two appointments they are @app0
            // and @app1, then the six event types follow as @et2 to @et7.
            var sql = "SELECT sourceid, id, time FROM ebooking.events WHERE sourcetype='appointment' AND sourceid IN (" + inList("app", appIds, "Guid", names, vals)
                + ") AND eventtypeid IN (" + inList("et", REMINDER_EVENT_TYPES.Select(Guid.Parse), "Guid", names, vals) + ") ORDER BY time";
            var res = con.Query(sql, names.ToArray(), vals.ToArray());
            for (int i = 0; i < res.GetLength(0); i++)
            {
                yield return Tuple.Create((Guid)res[i, 0], (Guid)res[i, 1], Convert.ToDateTime(res[i, 2]));
            }
        }

        /// <summary>
        /// Returns null when the appointment has no valid reminder event.
        /// </summary>
        public string GetLastReminderEmessageIdForAppointment(Guid appointmentId, User[] users)
        {
            return GetLastReminderEmessageIdsForAppointments(new[] { appointmentId }, users).Select(kv => kv.Value).FirstOrDefault();
        }

        /// <summary>
        /// For each appointment that has reminders, joins all its valid reminder event ids with
        /// ";", oldest first. For example, events e1 at 9:00 and e2 at 10:00 give "e1;e2".
        /// Appointments without reminders are absent.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, string>> GetLastReminderEmessageIdsForAppointments(Guid[] appIds, User[] users)
        {
            if (appIds == null || appIds.Length == 0)
            {
                return new KeyValuePair<Guid, string>[0];
            }
            return queryReminderEvents(appIds).GroupBy(e => e.Item1)
                .Select(g => new KeyValuePair<Guid, string>(g.Key, string.Join(";", g.Select(e => e.Item2.ToString()))))
                .ToArray();
        }

        /// <summary>
        /// Returns null when no reminder was recorded at or after appChangeRef.
        /// </summary>
        public Tuple<DateTime, DateTime, string> GetNextReminderEmessageIdForAppointment(Guid appointmentId, DateTime appChangeRef, User[] users)
        {
            return GetNextReminderEmessageIdForAppointments(new[] { new KeyValuePair<Guid, DateTime>(appointmentId, appChangeRef) }, users).Select(kv => kv.Value).FirstOrDefault();
        }

        /// <summary>
        /// Each result tuple holds the reference time, the time of the latest reminder since then,
        /// and those reminders' ids joined with ";". For example, reference 10:00 with events e1 at
        /// 9:00, e2 at 11:00 and e3 at 12:00 gives (10:00, 12:00, "e2;e3").
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, Tuple<DateTime, DateTime, string>>> GetNextReminderEmessageIdForAppointments(KeyValuePair<Guid, DateTime>[] appIdsWithChangeRef, User[] users)
        {
            var result = new Queue<KeyValuePair<Guid, Tuple<DateTime, DateTime, string>>>();
            if (appIdsWithChangeRef == null || appIdsWithChangeRef.Length == 0)
            {
                return result;
            }
            // One query covers all distinct appointments. Repeated keys in the input are still
            // answered pair by pair below.
            var events = queryReminderEvents(appIdsWithChangeRef.Select(kv => kv.Key).Distinct().ToArray()).ToArray();
            foreach (var app in appIdsWithChangeRef)
            {
                // reminders sent since the appointment change the client refers to
                var next = events.Where(e => e.Item1 == app.Key && e.Item3 >= app.Value).ToArray();
                if (next.Length > 0)
                {
                    // next is in time order from the query, so Last() is the latest reminder.
                    result.Enqueue(new KeyValuePair<Guid, Tuple<DateTime, DateTime, string>>(app.Key,
                        Tuple.Create(app.Value, next.Last().Item3, string.Join(";", next.Select(e => e.Item2.ToString())))));
                }
            }
            return result.ToArray();
        }

        #endregion

        #region eServices

        /// <summary>
        /// The XML of eServices requests for uncanceled appointments in the calendar from the given
        /// date on, inclusive, in appointment order. Null or empty XML rows are skipped.
        /// </summary>
        public IEnumerable<AppointmentRequest> GetEsAppointments(Guid calendarId, DateTime from)
        {
            var result = new Queue<AppointmentRequest>();
            var res = con.Query("SELECT esappointments.appointment FROM ebooking.esappointments JOIN ebooking.appointments ON appointments.id=esappointments.appointment_id "
                + "WHERE appointments.calendar_id=@cal AND appointments.date>=@from AND appointments.canceled=false ORDER BY appointments.date, appointments.begin_time",
                new[] { "@cal:Guid", "@from:Date" }, new object[] { calendarId, from.Date });
            for (int i = 0; i < res.GetLength(0); i++)
            {
                if (res[i, 0] is string xml && !string.IsNullOrEmpty(xml))
                {
                    result.Enqueue(new AppointmentRequest(xml));
                }
            }
            return result.ToArray();
        }

        /// <summary>eServices requests whose appointment no longer exists.</summary>
        public IEnumerable<AppointmentRequest> GetOpharedEsAppointments()
        {
            var result = new Queue<AppointmentRequest>();
            // The LEFT JOIN with appointments.id IS NULL keeps only requests whose appointment_id
            // matches no appointment row.
            var res = con.Query("SELECT esappointments.appointment FROM ebooking.esappointments LEFT OUTER JOIN ebooking.appointments ON appointments.id=esappointments.appointment_id WHERE appointments.id IS NULL",
                new string[0], new object[0]);
            for (int i = 0; i < res.GetLength(0); i++)
            {
                if (res[i, 0] is string xml && !string.IsNullOrEmpty(xml))
                {
                    result.Enqueue(new AppointmentRequest(xml));
                }
            }
            return result.ToArray();
        }

        /// <summary>Open eServices pre-appointments that have lost their eServices request.</summary>
        public IEnumerable<Guid> GetOpharedPreAppointmentIds()
        {
            var result = new Queue<Guid>();
            // Only Web-sourced, uncanceled pre-appointments with no esappointments row are
            // returned.
            var res = con.Query("SELECT appointments.id FROM ebooking.appointments LEFT OUTER JOIN ebooking.esappointments ON esappointments.appointment_id=appointments.id "
                + "WHERE appointments.pre_appointment=true AND appointments.canceled=false AND appointments.source=@src AND esappointments.id IS NULL",
                new[] { "@src:string" }, new object[] { AppointmentSource.Web.ToString() });
            for (int i = 0; i < res.GetLength(0); i++)
            {
                result.Enqueue((Guid)res[i, 0]);
            }
            return result.ToArray();
        }

        /// <summary>Open pre-appointments with the eServices appointment uid they wait for.</summary>
        public IEnumerable<KeyValuePair<Guid, string>> GetPendingPreAppointmentIds()
        {
            var result = new Queue<KeyValuePair<Guid, string>>();
            // The inner join returns one pair for each linked esappointments row, of any source.
            // The value is null when that id column is not a string.
            var res = con.Query("SELECT appointments.id, esappointments.id FROM ebooking.appointments JOIN ebooking.esappointments ON esappointments.appointment_id=appointments.id "
                + "WHERE appointments.pre_appointment=true AND appointments.canceled=false",
                new string[0], new object[0]);
            for (int i = 0; i < res.GetLength(0); i++)
            {
                result.Enqueue(new KeyValuePair<Guid, string>((Guid)res[i, 0], res[i, 1] as string));
            }
            return result.ToArray();
        }

        public IEnumerable<EsAppointment> GetUnsynchronizedAppointments(XmlDocument doc, int aisUserId)
        {
            // ToArray runs the inner sequence once here, so the caller gets a finished result.
            return GetUnsynchronizedAppointmentsInner(doc, aisUserId).ToArray();
        }

        #endregion

        #region to-do tasks (Npgsql layer)

        public ToDoTask[] GetToDoTasks(DateTime startDate, DateTime endDate)
        {
            // The resolutions and calendars are fetched in bulk for all task ids, and only when
            // there are tasks.
            var dap = new DataManagerServerRawDapper(loginInfo, conLazy, cache);
            var tasks = dap.GetToDoTasks(startDate, endDate);
            var ids = tasks.Select(t => t.id).ToArray();
            var resolutions = ids.Length > 0 ? dap.GetToDoTaskResolution(ids) : new ToDoTaskResolutionDB[0];
            var calendars = ids.Length > 0 ? dap.GetToDoTaskCalendars(ids) : new ToDoTaskCalendarDB[0];
            return tasks.Select(t =>
            {
                // Each task gets the first resolution with its id, or null when there is none, and
                // the calendar ids linked to the built task's Id.
                var task = ToDoTaskBuilder.GetToDoTask(t, resolutions.FirstOrDefault(r => r.task_id == t.id));
                task.Calendars = calendars.Where(c => c.todo_task_id == task.Id).Select(c => c.calendar_id).ToArray();
                return task;
            }).ToArray();
        }

        public void SetToDoTask(ToDoTask toDoTask)
        {
            // A new DataManagerServerRawDapper is created for each write, with the same login,
            // lazy connection and cache.
            new DataManagerServerRawDapper(loginInfo, conLazy, cache).SetToDoTasks(toDoTask);
        }

        #endregion
    }
}
