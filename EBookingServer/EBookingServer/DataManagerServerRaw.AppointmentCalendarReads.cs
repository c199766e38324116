/*
 * Reads booking data through the connection held in con and turns raw result rows into contract
 * objects: user permissions, appointments, appointment events, calendars, calendar groups,
 * categories, working-hour segments, change log entries and holiday rows. Most readers take a
 * column list from the target type's GetTableDescription, query with con.Query, con.Get or
 * con.NextVFirst, copy each result row into an object array in that column order and hand it to
 * the type's row constructor. The single-appointment and date-segment readers then pass the built
 * appointments to UpdateAppointmentPresence and UpdateAppointmentParticipationConfirmed. Several
 * readers check the schema first, returning an empty result or running a narrower query when a
 * table or column is missing. Entry and exit of many readers are traced when ssIntf is enabled.
 */
using EbookingContract;
using EbookingContract.ClickDoc;
using MSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.Caching;
using System.Xml;

namespace EBookingServer
{
    /// <summary>
    /// raw deserialized data returned by database, including user permissions cache wrapper
    /// </summary>
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        /// <summary>
        /// Returns one wrapper per permissionsuser row of this database, pairing the userid column
        /// with permissions parsed from the JSON text in the second column. When the table does not
        /// exist, the trace notes it and an empty array is returned.
        /// </summary>
        public cz.valvivex.com.EBooking.UserPermissionsCacheWrapper[] GetAllUserPermissions()
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAllUserPermissions|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            List<cz.valvivex.com.EBooking.UserPermissionsCacheWrapper> returnValue = new List<cz.valvivex.com.EBooking.UserPermissionsCacheWrapper>();
            if (con.Database.Schema.ExistsTable("permissionsuser"))
            {
                // Rows are limited to the instance field dbid, so permissions of other databases
                // sharing the table are not returned.
                object[,] data = con.Query("SELECT userid, permissions FROM permissionsuser WHERE dbid=@dbid", new string[] { "@dbid:Guid" }, new object[] { dbid });
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    // A row whose cast or JSON parse throws is traced and skipped, so one
                    // malformed record does not drop the others; the result simply lacks that
                    // user.
                    try
                    {
                        string userId = (string)data[i, 0];
                        cz.valvivex.com.EBooking.UserPermissions perms = cz.valvivex.com.EBooking.UserPermissions.GetUserPermissionsFromJson(data[i, 1] as string);
                        returnValue.Add(new cz.valvivex.com.EBooking.UserPermissionsCacheWrapper(userId, perms));
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("[{0}]|GetAllUserPermissions-zaznam s uzivatelovymi pravami nie je v spravnom formate;|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId));
                        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, message);
                        System.Diagnostics.Trace.TraceError(ex.Message);
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|GetAllUserPermissions-Table permissionsuser do not exists;|{1}|", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            }
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAllUserPermissions|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return returnValue.ToArray();
        }

        /// <summary>
        /// Loads one appointment with its patients and linked entries, or returns null when the id
        /// is Guid.Empty or no appointments row matches it.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment GetAppointmentById(System.Guid appointmentId)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentById|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appointmentId));
            cz.valvivex.com.EBooking.Appointment returnValue = null;
            if (!Guid.Empty.Equals(appointmentId))
            {
                string[] appDesc = cz.valvivex.com.EBooking.Appointment.GetTableDescription();
                // con.Get receives the row by ref with only slot 0, the id, set, and its return
                // value tells whether a record was found; the array is sized from the column
                // description so every column has a slot.
                object[] row = new object[appDesc.Length];
                row[0] = appointmentId;
                if (con.Get("appointments", appDesc, ref row))
                {
                    // Both related queries are keyed by row[0], the same id used for the lookup,
                    // and their raw rows go straight into the three-argument Appointment
                    // constructor.
                    object[,] appPatients = con.Query("SELECT appointment_id, patient_ais_id, name, rc, forename, surname FROM appointed_patients WHERE appointment_id=@appid", new string[] { "@appid:Guid" }, new object[] { row[0] });
                    object[,] appEsEvents = con.Query("SELECT appointment FROM esappointments WHERE appointment_id=@appid", new string[] { "@appid:Guid" }, new object[] { row[0] });

                    returnValue = new cz.valvivex.com.EBooking.Appointment(
                        row,
                        appPatients,
                        appEsEvents);
                    // Presence and participation flags are filled in afterwards through
                    // one-element arrays, using the same helpers the date-segment reader applies
                    // to a whole day.
                    UpdateAppointmentPresence(new cz.valvivex.com.EBooking.Appointment[] { returnValue });
                    UpdateAppointmentParticipationConfirmed(new cz.valvivex.com.EBooking.Appointment[] { returnValue });
                }
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentById|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), returnValue));
            return returnValue;
        }

        /// <summary>
        /// Finds appointments whose label contains labelFragment case-insensitively (ILIKE) and
        /// that have no appointed_patients row, optionally from today on, then narrows them to the
        /// given calendars.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps)
        {
            // A null calendars array becomes empty, which later means no calendar filter rather
            // than no results.
            if (calendars == null)
                calendars = new Guid[0];

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByLabel|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), labelFragment, onlyFutureApps, (calendars == null ? string.Empty : string.Join(",", calendars))));
            Queue<cz.valvivex.com.EBooking.Appointment> returnValue = new Queue<cz.valvivex.com.EBooking.Appointment>();

            string[] appDesc = cz.valvivex.com.EBooking.Appointment.GetTableDescription();
            string appDescColumns = string.Join(",", cz.valvivex.com.EBooking.Appointment.GetTableDescription());
            string commandText = string.Empty;
            // The LEFT JOIN with IS NULL keeps only appointments without any patient; the extra
            // appointment_id column at the end is never read, because rows are copied only up to
            // appDesc.Length.
            commandText = string.Format(@"SELECT {0}, appointed_patients.appointment_id FROM appointments LEFT JOIN appointed_patients ON appointed_patients.appointment_id=appointments.id WHERE label ILIKE @labelFragment AND appointed_patients.appointment_id IS NULL AND date >= @date", appDescColumns);

            // With onlyFutureApps false, DateTime.MinValue as the lower bound effectively drops
            // the date limit; with true, today's date at midnight is the earliest date kept.
            DateTime fromDate = DateTime.MinValue;
            if (onlyFutureApps)
                fromDate = DateTime.Now.Date;
            // Wrapping in percent signs turns the fragment into a contains pattern, e.g. "ab"
            // becomes "%ab%" and matches labels such as "Xaby".
            labelFragment = string.Format("%{0}%", labelFragment);
            object[,] results = con.Query(commandText, new string[] { "@labelFragment", "@date:Date" }, new object[] { labelFragment, fromDate });

            for (int i = 0; i < results.GetLength(0); i++)
            {
                object[] row = new object[appDesc.Length];
                for (int j = 0; j < appDesc.Length; j++)
                {
                    row[j] = results[i, j];
                }
                // Only the row is passed to this constructor, without patient or linked-entry
                // rows, and no presence or participation update follows.
                returnValue.Enqueue(new cz.valvivex.com.EBooking.Appointment(row));
            }

            // The calendar filter runs in memory after the query and keeps queue order; an empty
            // calendars array leaves every match in place.
            if (calendars != null && calendars.Length > 0)
                returnValue = new Queue<cz.valvivex.com.EBooking.Appointment>(returnValue.Where(x => calendars.Contains(x.CalendarId)));
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByLabel|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), returnValue.Count));
            return returnValue.ToArray();
        }


        /// <summary>
        /// Returns appointments with the given source value that are not canceled and are dated on
        /// or after dateTimeFrom, built from the appointment columns alone.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByTypeFromDate(cz.valvivex.com.EBooking.AppointmentSource appointmentSource, DateTime dateTimeFrom)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByTypeFromDate|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateTimeFrom.ToString("o"), appointmentSource));
            Queue<cz.valvivex.com.EBooking.Appointment> returnValue = new Queue<cz.valvivex.com.EBooking.Appointment>();

            string[] appDesc = cz.valvivex.com.EBooking.Appointment.GetTableDescription();
            string appDescColumns = string.Join(",", cz.valvivex.com.EBooking.Appointment.GetTableDescription());

            object[,] results = con.Query("SELECT " + appDescColumns
                + " FROM appointments"
                + " WHERE source=@source AND date >= @datefrom AND canceled = false",
                new string[] { "@source", "@datefrom:Date" }, new object[] { appointmentSource, dateTimeFrom });
            // Each result row is copied into a fresh array, so every Appointment is built from its
            // own row.
            for (int i = 0; i < results.GetLength(0); i++)
            {
                object[] row = new object[appDesc.Length];
                for (int j = 0; j < appDesc.Length; j++)
                {
                    row[j] = results[i, j];
                }
                returnValue.Enqueue(new cz.valvivex.com.EBooking.Appointment(row));
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByTypeFromDate|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), returnValue.Count()));
            return returnValue.ToArray();
        }

        /// <summary>
        /// Dispatches on the text of the first requestType element; a matching value fills the
        /// result through its helper, and the two history request types also get creators added by
        /// InsertAppointmentsCreators. A value matching none of the four returns an empty array,
        /// and the requestType element must be present for the lookups to succeed.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByXml(XmlElement xmlParam, int aisUserId)
        {
            Queue<cz.valvivex.com.EBooking.Appointment> returnValue = new Queue<cz.valvivex.com.EBooking.Appointment>();

            // ES appointment
            if (xmlParam.GetElementsByTagName("requestType")[0].InnerText == "esHistoryAppointments")
            {
                // The out parameter replaces the empty queue created above, so the helper alone
                // decides what is returned.
                getWebAppointments(xmlParam, out returnValue, aisUserId);
                InsertAppointmentsCreators(returnValue);
            }

            // documentation appointment
            if (xmlParam.GetElementsByTagName("requestType")[0].InnerText == "patientHistoryAppointments")
            {
                getPatientAppointments(xmlParam, out returnValue, aisUserId);
                InsertAppointmentsCreators(returnValue);
            }

            // Summary and server version requests skip InsertAppointmentsCreators and return what
            // their helper produced.
            if (xmlParam.GetElementsByTagName("requestType")[0].InnerText == "calendarSummaryAppointments")
            {
                getCalendarSummaryAppointments(xmlParam, out returnValue, aisUserId);
            }

            if (xmlParam.GetElementsByTagName("requestType")[0].InnerText == "serverVersion")
            {
                getServerVersion(out returnValue);
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Returns the ebooking.events records whose source is one of the given appointment ids,
        /// whose sourcetype is appointment and whose event type is in a fixed id list. Null or
        /// empty input returns an empty array without querying.
        /// </summary>
        public EventData[] GetAppointmentsEvents(System.Guid[] apps)
        {
            Queue<EventData> returnValue = new Queue<EventData>();

            if (apps != null && apps.Length != 0)
            {
                // Fixed set of event type ids the query accepts; events of any other type are left
                // out of the result.
                string[] ids =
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

                // Both id lists are inlined into IN clauses through GetAggregatedIds, so the query
                // is sent with empty parameter name and value arrays.
                string commandText = $"select eventtypeid,sourceid,userid,time,id,sourcetype from ebooking.events where sourceid in ({GetAggregatedIds(apps)}) and sourcetype='appointment' and eventtypeid in ({GetAggregatedIds(ids)})";
                object[,] result = con.Query(commandText, new string[] { }, new object[] { });

                if (result != null)
                {
                    for (int i = 0; i < result.GetLength(0); i++)
                    {
                        // A row whose column cannot be cast to the expected type, such as a NULL
                        // user id hitting the int cast, is traced and skipped instead of failing
                        // the whole call.
                        try
                        {
                            returnValue.Enqueue(new EventData()
                            {
                                EventTypeId = (System.Guid)result[i, 0],
                                SourceId = (System.Guid)result[i, 1],
                                UserId = (int)result[i, 2],
                                Time = result[i, 3].ToString(),
                                Id = (Guid)result[i, 4],
                                SourceType = result[i, 5].ToString(),
                            });
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]||{1}|GetAppointmentEvents-Exception:{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), ex.ToString()));
                        }
                    }
                }
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Loads the appointments of one calendar on one date, then updates presence and
        /// participation flags. Only includeDeletedApps equal to true includes canceled
        /// appointments; false and null both filter them out.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsForDateSegmentRef(cz.valvivex.com.EBooking.DateSegmentRef seg, bool? includeDeletedApps)
        {
            Queue<cz.valvivex.com.EBooking.Appointment> returnValue = new Queue<cz.valvivex.com.EBooking.Appointment>();
            // One row array serves every result row. The presets in slots 1, 2 and 17 are
            // overwritten by the copy loop whenever rows exist, because appCols covers slots 0 to
            // 18, and the same array instance is passed to each Appointment constructor.
            object[] appRow = new object[cz.valvivex.com.EBooking.Appointment.GetTableDescription().Length];
            appRow[1] = seg.CalendarId;
            appRow[2] = DateToDbFormat(seg.Date);
            appRow[17] = false;

            // Column order here is the order copied into appRow, so it must line up with the slot
            // layout the Appointment row constructor reads; appPatCols gives the field order
            // inside each patient ROW.
            string[] appCols = new string[] { "id", "calendar_id", "date", "begin_time", "end_time", "label", "activity", "color", "note", "free_appointment", "source", "max_patient_num", "private_event", "pre_appointment", "web_synchronized", "primary_appointment", "duration", "canceled", "clickdoc_notify_off" };
            string[] appPatCols = new string[] { "patient_ais_id", "name", "rc", "forename", "surname" };

            object[,] appRras;

            // The created column serves as the schema check: only then are rows ordered by
            // creation time and the patient and esappointments sub-arrays selected as two extra
            // columns after appCols.
            if (con.Database.Schema.GetIsColumnName("appointments", "created"))
            {
                if (includeDeletedApps == true)
                {
                    appRras = con.Query("SELECT " + string.Join(",", appCols)
                        + ",ARRAY(SELECT ROW(" + string.Join(",", appPatCols) + ") FROM ebooking.appointed_patients WHERE appointment_id=appointments.id) "
                        + ",ARRAY(SELECT appointment FROM ebooking.esappointments WHERE appointment_id=appointments.id) "
                        + "FROM appointments WHERE calendar_id=@calen AND date=@dat" + " ORDER BY created",
                        new string[] { "@calen:Guid", "@dat:Date" }, new object[] { seg.CalendarId, seg.Date });
                }
                else
                {
                    appRras = con.Query("SELECT " + string.Join(",", appCols)
                        + ",ARRAY(SELECT ROW(" + string.Join(",", appPatCols) + ") FROM ebooking.appointed_patients WHERE appointment_id=appointments.id) "
                        + ",ARRAY(SELECT appointment FROM ebooking.esappointments WHERE appointment_id=appointments.id) "
                        + "FROM appointments WHERE calendar_id=@calen AND date=@dat AND canceled=false" + " ORDER BY created",
                        new string[] { "@calen:Guid", "@dat:Date" }, new object[] { seg.CalendarId, seg.Date });
                }
            }
            else
            {
                // This branch selects only appCols, with neither ordering nor the two ARRAY
                // columns.
                System.Diagnostics.Trace.WriteLine("Nepovedl se dotaz do Appointments s ORDER BY - spatna verze DTB?");
                if (includeDeletedApps == true)
                {
                    appRras = con.Query("SELECT " + string.Join(", ", appCols)
                        + " FROM appointments WHERE calendar_id=@calen AND date=@dat",
                        new string[] { "@calen:Guid", "@dat:Date" }, new object[] { seg.CalendarId, seg.Date });
                }
                else
                {
                    appRras = con.Query("SELECT " + string.Join(", ", appCols)
                        + " FROM appointments WHERE calendar_id=@calen AND date=@dat AND canceled=false",
                        new string[] { "@calen:Guid", "@dat:Date" }, new object[] { seg.CalendarId, seg.Date });
                }
            }

            for (int i = 0; i < appRras.GetLength(0); i++)
            {
                for (int j = 0; j < appCols.Length; j++)
                {
                    appRow[j] = appRras[i, j];
                }
                object[,] appPatRras, appEsRras;
                // Receives the appointment id, both column lists, the whole raw result and the row
                // index, and yields the patient and linked-entry rows for row i through the two
                // out arrays.
                GetAppointmentRelatedValues(appRow[0], appCols, appPatCols, appRras, i, out appPatRras , out appEsRras);
                cz.valvivex.com.EBooking.Appointment app = new cz.valvivex.com.EBooking.Appointment(appRow, appPatRras, appEsRras);
                returnValue.Enqueue(app);
            }

            // The snapshot arrays hold the same appointment objects as the queue, so updates made
            // by these helpers show in the array returned below.
            UpdateAppointmentPresence(returnValue.ToArray());
            UpdateAppointmentParticipationConfirmed(returnValue.ToArray());

            return returnValue.ToArray();
        }

        /// <summary>
        /// Looks up one calendars row by id through con.Get, with the id in slot 0, and builds a
        /// Calendar from the filled row, or returns null when no row matches.
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar GetCalendar(Guid calendarId)
        {
            cz.valvivex.com.EBooking.Calendar returnValue;
            string[] calDesc = cz.valvivex.com.EBooking.Calendar.GetTableDescription();


            object[] row = new object[calDesc.Length];
            row[0] = calendarId;
            if (con.Get("calendars", calDesc, ref row))
            {
                returnValue = new cz.valvivex.com.EBooking.Calendar(row);
            }
            else
            {
                returnValue = null;// neexistuje kalendar s id
            }

            return returnValue;
        }

        /// <summary>
        /// Reads name and owner_ais_id of the calendar calId from the first matching row; both
        /// outputs are null when no row matches. A database NULL in either column comes back as an
        /// empty string, since DBNull.ToString returns String.Empty.
        /// </summary>
        public void GetCalendarNameById(Guid calId, out string calendarName,out string calendarOwnerAisId)
        {
            string query = @"SELECT name,owner_ais_id FROM ebooking.calendars WHERE id=@id";

            object[,] results = con.Query(query, new string[] { "@id:Guid" }, new object[] { calId });
            int rows = results.GetLength(0);
            int cols = results.GetLength(1);

            if (rows > 0)
            {
                calendarName = results[0, 0].ToString();
                calendarOwnerAisId = results[0, 1].ToString();
            }
            else
            {
                calendarName = null;
                calendarOwnerAisId = null;
            }
        }

        /// <summary>
        /// Builds calendars from the rows con.NextVFirst returns for the calendars table; the call
        /// receives the column description, a template row whose slot 8 is false, 1024L and the
        /// column name canceled.
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar[] GetCalendars()
        {
            Queue<cz.valvivex.com.EBooking.Calendar> returnValue = new Queue<cz.valvivex.com.EBooking.Calendar>();
            string[] calDesc = cz.valvivex.com.EBooking.Calendar.GetTableDescription();
            object[] row = new object[calDesc.Length];
            row[8] = false;

            object[,] results = con.NextVFirst("calendars", calDesc, row, 1024L, new string[] { "canceled" });
            for (int i = 0; i < results.GetLength(0); i++)
            {
                // The row array is reused and overwritten for each result, up to the result's own
                // column count rather than calDesc.Length.
                for (int j = 0; j < results.GetLength(1); j++)
                {
                    row[j] = results[i, j];
                }
                cz.valvivex.com.EBooking.Calendar cal = new cz.valvivex.com.EBooking.Calendar(row);
                returnValue.Enqueue(cal);
            }
            return returnValue.ToArray();
        }

        /// <summary>
        /// Builds calendar groups from calendarsgroups rows, parsing column 3 from JSON into the
        /// selected calendars; when the table does not exist an empty array is returned.
        /// </summary>
        public cz.valvivex.com.EBooking.CalendarsGroup[] GetCalendarsGroups()
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarsGroups|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            Queue<cz.valvivex.com.EBooking.CalendarsGroup> returnValue = new Queue<cz.valvivex.com.EBooking.CalendarsGroup>();

            if (con.Database.Schema.ExistsTable("calendarsgroups"))
            {
                string[] calGroupDesc = cz.valvivex.com.EBooking.CalendarsGroup.GetTableDescription();
                object[] row = new object[calGroupDesc.Length];

                object[,] results = con.NextVFirst("calendarsgroups", calGroupDesc, row, 1024L);
                for (int i = 0; i < results.GetLength(0); i++)
                {
                    for (int j = 0; j < results.GetLength(1); j++)
                    {
                        if (j == 3) // selected_calendars
                        {
                            object sc = results[i, j];
                            // When the JSON parse fails, the error is traced and row[3] keeps what
                            // the previous group left there, or null for the first row, and the
                            // group is still created.
                            try
                            {
                                row[j] = cz.valvivex.com.EBooking.CalendarsGroup.GetSelectedCalendarsFromJson(sc as string);
                            }
                            catch (Exception ex)
                            {
                                string message = string.Format("[{0}]|GetCalendarsGroups - zaznam neni ve spravnem tvaru|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), results[i, j]);
                                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, message);
                                System.Diagnostics.Trace.TraceError(ex.Message);
                            }
                        }
                        else
                        {
                            row[j] = results[i, j];
                        }
                    }
                    cz.valvivex.com.EBooking.CalendarsGroup calg = new cz.valvivex.com.EBooking.CalendarsGroup(row);
                    returnValue.Enqueue(calg);
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|GetCalendarsGroups - table calendarsgroups does not exists|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarsGroups|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return returnValue.ToArray();
        }

        /// <summary>
        /// Filters GetCalendars to calendars whose OwnerAisId, up to its first underscore, parses
        /// to the dbid parameter, which shadows the instance field, and sorts them by ShortName.
        /// For example an owner id "&lt;guid&gt;_5" is compared by its guid part; a prefix that is
        /// not a GUID makes Guid.Parse throw and the whole call fails.
        /// </summary>
        public List<cz.valvivex.com.EBooking.Calendar> GetCalendarsList(System.Guid dbid)
        {
            cz.valvivex.com.EBooking.Calendar[] calendars = GetCalendars();

            List<cz.valvivex.com.EBooking.Calendar> calsInDb = new List<cz.valvivex.com.EBooking.Calendar>();

            for (int i = 0; i < calendars.Length; i++)
            {
                cz.valvivex.com.EBooking.Calendar cal = calendars[i];
                if (System.Guid.Parse(cal.OwnerAisId.Split('_')[0]) != dbid)
                    continue;
                calsInDb.Add(cal);
            }
            // string.Compare here uses the current culture's rules, so the order can differ
            // between machines with different culture settings.
            calsInDb.Sort((x, y) => { return string.Compare(x.ShortName, y.ShortName); });
            return calsInDb;
        }

        /// <summary>
        /// Returns one entry per wh_day_segments row joined through its day definition to its rule,
        /// carrying the selected calendar_id and color. A null calendarsId reads segments of all
        /// calendars; otherwise only the listed ids are kept.
        /// </summary>
        public EbookingContract.WorkingHours.CalendarWHTimeSegment[] GetCalendarWHTimeSegments(System.Guid[] calendarsId = null)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarWHTimeSegments|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            Queue<EbookingContract.WorkingHours.CalendarWHTimeSegment> returnValue = new Queue<EbookingContract.WorkingHours.CalendarWHTimeSegment>();

            string commandText = string.Empty;

            if (calendarsId == null)
            {
                commandText = string.Format(@"SELECT calendar_id, color 
                                            FROM wh_day_segments JOIN wh_day_definitions ON wh_day_definitions.id = wh_day_segments.day_def_id 
                                            JOIN wh_rules ON wh_rules.id = wh_day_definitions.rule_id",
                                            "");
            }
            else
            {
                // ToString("D") gives the hyphenated form, and each id is wrapped in single quotes
                // to form the IN list text.
                string calendarStr = string.Join(",", calendarsId.Select(id => "'" + id.ToString("D") + "'"));
                commandText = string.Format(@"SELECT calendar_id, color
                                            FROM wh_day_segments JOIN wh_day_definitions ON wh_day_definitions.id = wh_day_segments.day_def_id 
                                            JOIN wh_rules ON wh_rules.id = wh_day_definitions.rule_id 
                                            WHERE calendar_id IN ({0})",
                                            calendarStr);
            }

            object[,] results = con.Query(commandText, new string[] { }, new object[] { });
            for (int i = 0; i < results.GetLength(0); i++)
            {
                EbookingContract.WorkingHours.CalendarWHTimeSegment calTmSeg = new EbookingContract.WorkingHours.CalendarWHTimeSegment()
                {
                    CalendarId = Guid.Parse(results[i, 0].ToString()),
                    Color = EbookingContract.WorkingHours.CalendarWHTimeSegment.GetTimeSegmentFaceEnumFromString(results[i, 1].ToString())
                };
                returnValue.Enqueue(calTmSeg);
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarWHTimeSegments|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return returnValue.ToArray();
        }

        /// <summary>
        /// Builds categories from the rows con.NextVFirst returns for the categories table, given
        /// an empty template row and 100L, reusing one row array across results.
        /// </summary>
        public cz.valvivex.com.EBooking.Category[] GetCategories(System.Guid dbid)
        {
            Queue<cz.valvivex.com.EBooking.Category> returnValue = new Queue<cz.valvivex.com.EBooking.Category>();
            string[] catDesc = cz.valvivex.com.EBooking.Category.GetTableDescription();
            object[] row = new object[catDesc.Length];

            object[,] results = con.NextVFirst("categories", catDesc, row, 100L);
            for (int i = 0; i < results.GetLength(0); i++)
            {
                for (int j = 0; j < results.GetLength(1); j++)
                {
                    row[j] = results[i, j];
                }
                cz.valvivex.com.EBooking.Category cat = new cz.valvivex.com.EBooking.Category(row) ;
                returnValue.Enqueue(cat);
            }
            return returnValue.ToArray();
        }

        /// <summary>
        /// Returns the change_log entries of one document id, newest first by time_stamp.
        /// </summary>
        public EBooking.ChangeTicket[] GetChangeTicketsBySource(Guid sourceId)
        {
            List<EBooking.ChangeTicket> returnValue = new List<EBooking.ChangeTicket>();

            string commandText = "SELECT  doc_id, doc_type, action_type, time_stamp, author_id, comp_name, change_record, ais_auth_user_id FROM ebooking.change_log WHERE doc_id=@doc_id ORDER BY time_stamp DESC";
            object[,] results = con.Query(commandText, new string[] { "@doc_id:Guid" }, new object[] { sourceId });
            for (int i = 0; i < results.GetLength(0); i++)
            {
                EBooking.ChangeTicket ticket = new EBooking.ChangeTicket();
                ticket.DocId = (Guid)results[i, 0];
                // doc_type and action_type are stored as enum names; Enum.Parse throws on a name
                // that is not defined, which fails the whole call rather than one ticket.
                ticket.DocType = (EbookingContract.DocType)Enum.Parse(typeof(EbookingContract.DocType), (string)results[i, 1]);
                ticket.ActionType = (EbookingContract.ActionType)Enum.Parse(typeof(EbookingContract.ActionType), (string)results[i, 2]);
                ticket.TimeStamp = (DateTime)results[i, 3];
                // author_id is split on underscores and the second part kept, e.g. "x_42" yields
                // "42"; a value without an underscore makes the index throw.
                ticket.AuthorId = ((string)results[i, 4]).Split('_')[1];
                ticket.CompName = (string)results[i, 5];
                ticket.ChangeRecord = (string)results[i, 6];
                // ais_auth_user_id may be NULL; such rows get an empty string instead of failing
                // the string cast.
                if (DBNull.Value.Equals(results[i, 7]))
                    ticket.AisAuthUserId = string.Empty;
                else
                    ticket.AisAuthUserId = (string)results[i, 7];

                returnValue.Add(ticket);
            }
            return returnValue.ToArray();
        }

        /// <summary>
        /// Returns unsynced holiday rows (is_sync=false) for the given calendars that end no
        /// earlier than one calendar month before today, each linked to its working-hours
        /// exception. Null or empty input, or a missing holiday table, gives an empty array.
        /// </summary>
        public ClickDocHoliday[] GetClickDocDirtyHolidays(Guid[] clickDocCalendars)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocDirtyHolidays|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            Queue<ClickDocHoliday> returnValue = new Queue<ClickDocHoliday>();

            if (clickDocCalendars != null && clickDocCalendars.Length > 0 && con.Database.Schema.ExistsTable("holidays_clickdoc"))
            {
                // Each calendar id becomes a calendar-type PlanningSource with the name "-", keyed
                // by its id string, as input for GetWHExceptions; a duplicate id in the input
                // makes ToDictionary throw.
                Dictionary<string, cz.valvivex.com.EBooking.PlanningSource> allCalendars = clickDocCalendars.Select(calId => new cz.valvivex.com.EBooking.PlanningSource(calId, "-", cz.valvivex.com.EBooking.PlanningSourceType.CALENDAR)).ToArray().ToDictionary(source => source.Id.ToString());

                // Exceptions for all these calendars are loaded once here and then matched in
                // memory to each holiday row, avoiding one query per holiday.
                cz.valvivex.com.EBooking.WHExceptionDef[] whExceptions = GetWHExceptions(Guid.Empty, allCalendars);

                // Calendar ids are inlined as quoted strings into the IN clause, while the date
                // bound goes in as a parameter.
                string calendarIdsSQL = string.Join(",", clickDocCalendars.Select(x => string.Format("'{0}'", x.ToString())).ToArray());

                string[] columns = EbookingContract.ClickDoc.ClickDocHoliday.GetTableDescription();

                string commandText = @"SELECT " + string.Join(", ", columns) + " FROM holidays_clickdoc WHERE calendar_id IN(" + calendarIdsSQL + ") and is_sync=false and end_date>=@oneMonthAgo";

                DateTime oneMonthAgo = DateTime.Today.AddMonths(-1);
                object[,] results = con.Query(commandText, new string[] { "@oneMonthAgo:Date" }, new object[] { oneMonthAgo });
                for (int i = 0; i < results.GetLength(0); i++) //mame radky
                {
                    // Each holiday gets its own array sized by the result's column count, copied
                    // in the order of the holiday table description.
                    object[] pat = new object[results.GetLength(1)];
                    for (int j = 0; j < results.GetLength(1); j++)//mame sloupce
                    {
                        pat[j] = results[i, j];
                    }
                    ClickDocHoliday exceptionHoliday = new ClickDocHoliday(pat);

                    // najde whException holiday k holidays
                    Guid whExceptionID = (Guid)results[i, 1];
                    // Column 1 of that description holds the exception id; FirstOrDefault leaves
                    // WHException null when no loaded exception has that id.
                    exceptionHoliday.WHException = whExceptions.Where(exc => exc.Id == whExceptionID).FirstOrDefault();

                    returnValue.Enqueue(exceptionHoliday);
                }
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocDirtyHolidays|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return returnValue.ToArray();
        }
    }
}
