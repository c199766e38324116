/*
 * Reads appointments from the ebooking schema for several views: web-sourced requests, one
 * patient's bookings, a calendar summary and the unsynchronized set. Each database row, together
 * with its patients and its stored esappointments XML, is turned into an Appointment object. Most
 * readers take their filters from an XmlElement and run one main query on the shared connection
 * con. They then run per-row queries for patients and stored documents, and pass the collected
 * appointments to UpdateAppointmentPresence and UpdateAppointmentParticipationConfirmed. Other
 * methods realign free appointments to web working-hour segments with change logging and cache
 * revocation, record events and remap some event types, fill in creators from change_log, and
 * store favourites.
 */
using valvivex.lib.service;
using Dapper;
using EbookingContract;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using MSQL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using System.ServiceModel;


namespace EBookingServer
{
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        /// <summary>
        /// Collects appointments whose source is 'Web' or 'ClickDoc' in two passes: first through
        /// the join table read by the first query, then through esappointments. The second pass
        /// skips any id already taken in the first. The status element narrows each query
        /// differently. For example, status "accepted" selects non-canceled, non-pre-appointments
        /// whose stored esappointments status is still 'requested', and the second pass then
        /// rewrites that stored status to "accepted".
        /// </summary>
        private void getWebAppointments(XmlElement xmlParam, out Queue<Appointment> result, int aisUserId)
        {
            result = new Queue<Appointment>();
            List<Guid> clickDocAppointmentIds = new List<Guid>();
            // A missing startDate, endDate, status or calendar element throws here, because the
            // XmlNodeList indexer returns null for an empty list.
            DateTime startDate = DateTime.Parse(xmlParam.GetElementsByTagName("startDate")[0].InnerText);
            DateTime endDate = DateTime.Parse(xmlParam.GetElementsByTagName("endDate")[0].InnerText);
            string status = xmlParam.GetElementsByTagName("status")[0].InnerText;
            // Guid.Empty means no calendar filter: the calendar clause is left out of the SQL
            // while @cal is still passed as a parameter.
            Guid calendarId = Guid.Parse(xmlParam.GetElementsByTagName("calendar")[0].InnerText);
            // Columns 0 to 18 follow the Appointment table layout and column 19 carries the stored
            // request XML. In this pass 'auto_accepted' only requires canceled=false, and a status
            // value not listed here adds no status clause at all.
            object[,] clickDocRows = con.Query("select ebooking.appointments.id, ebooking.appointments.calendar_id, ebooking.appointments.date, ebooking.appointments.begin_time, ebooking.appointments.end_time, ebooking.appointments.label, ebooking.appointments.activity, ebooking.appointments.color, ebooking.appointments.note, ebooking.appointments.free_appointment, ebooking.appointments.source, ebooking.appointments.max_patient_num, ebooking.appointments.private_event, ebooking.appointments.pre_appointment, ebooking.appointments.web_synchronized, ebooking.appointments.primary_appointment, ebooking.appointments.duration, ebooking.appointments.canceled, ebooking.appointments.clickdoc_notify_off, ebooking.appointment_clickdoc.appointment from ebooking.appointment_clickdoc join ebooking.appointments on ebooking.appointments.id=ebooking.appointment_clickdoc.appointment_id WHERE " + ((status == "cancelled" || status == "adjusted_cancelled") ? "ebooking.appointments.canceled = true AND " : "") + ((status == "auto_accepted") ? "ebooking.appointments.canceled = false AND " : "") + ((status == "requested" || status == "adjusted_requested") ? "ebooking.appointments.pre_appointment = true AND ebooking.appointments.canceled = false AND " : "") + ((status == "accepted") ? "ebooking.appointments.pre_appointment = false AND ebooking.appointments.canceled = false AND " : "") + "ebooking.appointments.date >= @datStart AND ebooking.appointments.date <= @datEnd AND ebooking.appointments.source  IN ('Web', 'ClickDoc') " + ((calendarId == Guid.Empty) ? "" : "AND ebooking.appointments.calendar_id = @cal ") + "order by ebooking.appointments.date desc;", new string[3]
            {
            "@datStart:Date",
            "@datEnd:Date",
            "@cal:Guid"
            }, startDate, endDate, calendarId);
            for (int i = 0; i < clickDocRows.GetLength(0); i++)
            {
                // Each appointment costs one extra query for its patients, which here include
                // forename and surname.
                object[,] clickDocPatients = con.Query("SELECT appointment_id, patient_ais_id, name, rc, forename, surname FROM appointed_patients WHERE appointment_id=@appid", new string[1]
                {
                "@appid:Guid"
                }, clickDocRows[i, 0]);
                // The array is sized to the full table description, but only the first 19 columns
                // are copied, so any further slots stay null.
                object[] clickDocAppointmentValues = new object[cz.valvivex.com.EBooking.Appointment.GetTableDescription().Length];
                for (int j = 0; j <= 18; j++)
                {
                    clickDocAppointmentValues[j] = clickDocRows[i, j];
                }
                XmlDocument clickDocRequest = new XmlDocument();
                // A request that does not parse is only traced; the document stays empty, so the
                // request element set below becomes null and the appointment is still returned.
                try
                {
                    clickDocRequest.LoadXml(clickDocRows[i, 19].ToString());
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|getWebAppointments-Exception|{$"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}"}|{ex.ToString()}");
                }
                // The empty external-data array means appointments from this pass carry no
                // esappointments data; the request XML is attached separately on the next line.
                Appointment appointment = new Appointment(clickDocAppointmentValues, clickDocPatients, new object[0, 0]);
                appointment.ClickDocAppointmentRequest = clickDocRequest.DocumentElement;
                // Ids are remembered so the second pass cannot return the same appointment twice.
                clickDocAppointmentIds.Add(appointment.Id);
                result.Enqueue(appointment);
            }
            // Unlike the first pass, 'auto_accepted', 'requested' and 'adjusted_requested' also
            // match esappointments.appointmentstatus against @stat, and 'accepted' matches the
            // literal 'requested'. The cancelled statuses add no status clause.
            object[,] esRows = con.Query("select ebooking.appointments.id, ebooking.appointments.calendar_id, ebooking.appointments.date, ebooking.appointments.begin_time, ebooking.appointments.end_time, ebooking.appointments.label, ebooking.appointments.activity, ebooking.appointments.color, ebooking.appointments.note, ebooking.appointments.free_appointment, ebooking.appointments.source, ebooking.appointments.max_patient_num, ebooking.appointments.private_event, ebooking.appointments.pre_appointment, ebooking.appointments.web_synchronized, ebooking.appointments.primary_appointment, ebooking.appointments.duration, ebooking.appointments.canceled, ebooking.appointments.clickdoc_notify_off, ebooking.esappointments.appointment from ebooking.esappointments join ebooking.appointments on ebooking.appointments.id=ebooking.esappointments.appointment_id WHERE " + ((status == "cancelled" || status == "adjusted_cancelled") ? "ebooking.appointments.canceled = true AND " : "") + ((status == "auto_accepted") ? "ebooking.appointments.canceled = false AND ebooking.esappointments.appointmentstatus = @stat AND " : "") + ((status == "requested" || status == "adjusted_requested") ? "ebooking.appointments.pre_appointment = true AND ebooking.appointments.canceled = false AND ebooking.esappointments.appointmentstatus = @stat AND " : "") + ((status == "accepted") ? "ebooking.appointments.pre_appointment = false AND ebooking.appointments.canceled = false AND ebooking.esappointments.appointmentstatus = 'requested' AND " : "") + "ebooking.appointments.date >= @datStart AND ebooking.appointments.date <= @datEnd AND ebooking.appointments.source  IN ('Web', 'ClickDoc') " + ((calendarId == Guid.Empty) ? "" : "and ebooking.appointments.calendar_id = @cal ") + "order by ebooking.appointments.date desc;", new string[4]
            {
            "@datStart:Date",
            "@datEnd:Date",
            "@stat:string",
            "@cal:Guid"
            }, startDate, endDate, status, calendarId);
            for (int k = 0; k < esRows.GetLength(0); k++)
            {
                // A hit means the first pass already returned this appointment with its request
                // XML.
                if (clickDocAppointmentIds.Contains((Guid)esRows[k, 0]))
                {
                    continue;
                }
                object[,] esPatients = con.Query("SELECT appointment_id, patient_ais_id, name, rc, forename, surname FROM appointed_patients WHERE appointment_id=@appid", new string[1]
                {
                "@appid:Guid"
                }, esRows[k, 0]);
                object[] esAppointmentValues = new object[cz.valvivex.com.EBooking.Appointment.GetTableDescription().Length];
                for (int l = 0; l <= 18; l++)
                {
                    esAppointmentValues[l] = esRows[k, l];
                }
                XmlDocument esAppointmentXml = new XmlDocument();
                // Parsing is not guarded here, so an invalid stored document throws out of the
                // method.
                esAppointmentXml.LoadXml(esRows[k, 19].ToString());
                // The status is read once, before either rewrite, so the condition further down
                // tests the stored value rather than one set here; an absent element reads as an
                // empty string.
                string appointmentStatus = (esAppointmentXml.GetElementsByTagName("appointmentstatus").Count == 0) ? "" : esAppointmentXml.GetElementsByTagName("appointmentstatus")[0].InnerText;
                // Index 17 is canceled: a canceled appointment always gets status 'cancelled', and
                // the element is added under the root when it is missing.
                if ((bool)esRows[k, 17])
                {
                    if (appointmentStatus == "")
                    {
                        XmlElement statusElement = esAppointmentXml.CreateElement("appointmentstatus");
                        statusElement.InnerText = "cancelled";
                        esAppointmentXml.DocumentElement.AppendChild(statusElement);
                    }
                    else
                    {
                        esAppointmentXml.GetElementsByTagName("appointmentstatus")[0].InnerText = "cancelled";
                    }
                }
                // Index 13 is pre_appointment. A non-canceled appointment that is not a
                // pre-appointment is shown as 'accepted' unless it was stored as 'auto_accepted';
                // for example, stored 'requested' with pre_appointment false becomes 'accepted'.
                // This block and the one above never both apply, since one needs canceled true and
                // the other false.
                if (!(bool)esRows[k, 17] && !(bool)esRows[k, 13] && appointmentStatus != "auto_accepted")
                {
                    // The element count is checked afresh instead of using appointmentStatus, so
                    // an element that exists with empty text is updated in place.
                    if (esAppointmentXml.GetElementsByTagName("appointmentstatus").Count == 0)
                    {
                        XmlElement statusElement = esAppointmentXml.CreateElement("appointmentstatus");
                        statusElement.InnerText = "accepted";
                        esAppointmentXml.DocumentElement.AppendChild(statusElement);
                    }
                    else
                    {
                        esAppointmentXml.GetElementsByTagName("appointmentstatus")[0].InnerText = "accepted";
                    }
                }
                // The rewritten XML is passed as a one-by-one array, the same shape as a single
                // esappointments row read from the database.
                object[,] esValues = new object[1, 1]
                {
                { esAppointmentXml.OuterXml }
                };
                Appointment item = new Appointment(esAppointmentValues, esPatients, esValues);
                result.Enqueue(item);
            }
            // The arrays hold the same Appointment instances as the queue, so whatever these calls
            // set on them is visible through result.
            UpdateAppointmentPresence(result.ToArray());
            UpdateAppointmentParticipationConfirmed(result.ToArray());
        }

        /// <summary>
        /// Matches on the enum member's name and the computer name. Returns the template id from
        /// the first row, or null when no row matches; with several rows, the database decides
        /// which comes first, because there is no ORDER BY.
        /// </summary>
        private Guid? GetFavouritePrintTemplateID(PrintPlanModeEnum printPlanModeEnum, string compname)
        {
            Guid? result = null;
            string commandText = "SELECT template_id FROM print_templates_favourites WHERE print_type = @type AND comp_name = @compname";
            object[,] rows = con.Query(commandText, new string[2]
            {
            "@type:string",
            "@compname:string"
            }, printPlanModeEnum.ToString(), compname);
            if (rows.GetLength(0) > 0)
            {
                result = (Guid)rows[0, 0];
            }
            return result;
        }

        /// <summary>
        /// Returns non-canceled appointments in the date range that list the given patient id,
        /// newest date first, optionally limited to one calendar (Guid.Empty means all calendars).
        /// </summary>
        private void getPatientAppointments(XmlElement xmlParam, out Queue<Appointment> result, int aisUserId)
        {
            result = new Queue<Appointment>();
            DateTime startDate = DateTime.Parse(xmlParam.GetElementsByTagName("startDate")[0].InnerText);
            DateTime endDate = DateTime.Parse(xmlParam.GetElementsByTagName("endDate")[0].InnerText);
            Guid calendarId = Guid.Parse(xmlParam.GetElementsByTagName("calendar")[0].InnerText);
            // The patient id is kept as a string and compared with patient_ais_id as text.
            string patientId = xmlParam.GetElementsByTagName("patient")[0].InnerText;
            object[,] rows = con.Query("select ebooking.appointments.id, ebooking.appointments.calendar_id, ebooking.appointments.date, ebooking.appointments.begin_time, ebooking.appointments.end_time, ebooking.appointments.label, ebooking.appointments.activity, ebooking.appointments.color, ebooking.appointments.note, ebooking.appointments.free_appointment, ebooking.appointments.source, ebooking.appointments.max_patient_num, ebooking.appointments.private_event, ebooking.appointments.pre_appointment, ebooking.appointments.web_synchronized, ebooking.appointments.primary_appointment, ebooking.appointments.duration, ebooking.appointments.canceled, ebooking.appointments.clickdoc_notify_off from ebooking.appointments join ebooking.appointed_patients on ebooking.appointments.id=ebooking.appointed_patients.appointment_id where ebooking.appointments.date >= @datStart and ebooking.appointments.date <= @datEnd and ebooking.appointments.canceled = false " + ((calendarId == Guid.Empty) ? "" : "and ebooking.appointments.calendar_id = @cal ") + "and ebooking.appointed_patients.patient_ais_id = @pat order by ebooking.appointments.date desc;", new string[4]
            {
            "@datStart:Date",
            "@datEnd:Date",
            "@cal:Guid",
            "@pat:string"
            }, startDate, endDate, calendarId, patientId);
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                // Each row triggers two more queries: one for all patients of the appointment, and
                // one for its esappointments documents, which become the third constructor
                // argument.
                object[,] patients = con.Query("SELECT appointment_id, patient_ais_id, name, rc, forename, surname FROM appointed_patients WHERE appointment_id=@appid", new string[1]
                {
                "@appid:Guid"
                }, rows[i, 0]);
                object[] appointmentValues = new object[cz.valvivex.com.EBooking.Appointment.GetTableDescription().Length];
                for (int j = 0; j <= 18; j++)
                {
                    appointmentValues[j] = rows[i, j];
                }
                object[,] esValues = con.Query("SELECT appointment FROM esappointments WHERE appointment_id=@appid", new string[1]
                {
                "@appid:Guid"
                }, rows[i, 0]);
                Appointment item = new Appointment(appointmentValues, patients, esValues);
                result.Enqueue(item);
            }
            UpdateAppointmentPresence(result.ToArray());
            UpdateAppointmentParticipationConfirmed(result.ToArray());
        }

        /// <summary>
        /// Returns non-canceled appointments for the date range in ascending date and begin time,
        /// excluding the sources 'WhException' and 'WhBlockedException'.
        /// </summary>
        private void getCalendarSummaryAppointments(XmlElement xmlParam, out Queue<Appointment> result, int aisUserId)
        {
            result = new Queue<Appointment>();
            DateTime startDate = DateTime.Parse(xmlParam.GetElementsByTagName("startDate")[0].InnerText);
            DateTime endDate = DateTime.Parse(xmlParam.GetElementsByTagName("endDate")[0].InnerText);
            Guid calendarId = Guid.Parse(xmlParam.GetElementsByTagName("calendar")[0].InnerText);
            object[,] rows = con.Query("select ebooking.appointments.id, ebooking.appointments.calendar_id, ebooking.appointments.date, ebooking.appointments.begin_time, ebooking.appointments.end_time, ebooking.appointments.label, ebooking.appointments.activity, ebooking.appointments.color, ebooking.appointments.note, ebooking.appointments.free_appointment, ebooking.appointments.source, ebooking.appointments.max_patient_num, ebooking.appointments.private_event, ebooking.appointments.pre_appointment, ebooking.appointments.web_synchronized, ebooking.appointments.primary_appointment, ebooking.appointments.duration, ebooking.appointments.canceled, ebooking.appointments.clickdoc_notify_off from ebooking.appointments where ebooking.appointments.date >= @datStart and ebooking.appointments.date <= @datEnd and ebooking.appointments.canceled = false and ebooking.appointments.source not in ('WhException', 'WhBlockedException') " + ((calendarId == Guid.Empty) ? "" : "and ebooking.appointments.calendar_id = @cal ") + "order by ebooking.appointments.date, ebooking.appointments.begin_time;", new string[3]
            {
            "@datStart:Date",
            "@datEnd:Date",
            "@cal:Guid"
            }, startDate, endDate, calendarId);
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                // This patient query reads only four columns, without forename and surname, unlike
                // the other readers in this class.
                object[,] patients = con.Query("SELECT appointment_id, patient_ais_id, name, rc FROM appointed_patients WHERE appointment_id=@appid", new string[1]
                {
                "@appid:Guid"
                }, rows[i, 0]);
                object[] appointmentValues = new object[cz.valvivex.com.EBooking.Appointment.GetTableDescription().Length];
                for (int j = 0; j <= 18; j++)
                {
                    appointmentValues[j] = rows[i, j];
                }
                object[,] esValues = con.Query("SELECT appointment FROM esappointments WHERE appointment_id=@appid", new string[1]
                {
                "@appid:Guid"
                }, rows[i, 0]);
                result.Enqueue(new Appointment(appointmentValues, patients, esValues));
            }
            UpdateAppointmentPresence(result.ToArray());
            UpdateAppointmentParticipationConfirmed(result.ToArray());
        }

        private PresenceInfo[] GetPatientPresences(string[] patientIds)
        {
            Queue<PresenceInfo> queue = new Queue<PresenceInfo>();
            string arg = string.Join(",", patientIds.Select((string patientId, int index) => $"@p{index}"));
            // The LEFT OUTER JOIN keeps appointments without a presence row, and their
            // PresenceStateId is left unassigned. Ordering by patient and then by newest date and
            // time puts each patient's latest appointment first within that patient's group.
            string commandText = $"SELECT appointed_patients.patient_ais_id, presence.presence_state_id FROM ebooking.appointments JOIN ebooking.appointed_patients ON appointed_patients.appointment_id = appointments.id AND appointed_patients.patient_ais_id IN ({arg}) AND appointments.canceled = FALSE  LEFT OUTER JOIN ebooking.presence ON presence.appointment_id = appointments.id ORDER BY appointed_patients.patient_ais_id, appointments.date DESC, appointments.begin_time DESC";
            using (IDbCommand dbCommand = con.Connection.CreateCommand())
            {
                dbCommand.CommandText = commandText;
                for (int i = 0; i < patientIds.Length; i++)
                {
                    IDbDataParameter parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = $"@p{i}";
                    // A null id is bound as DBNull.Value instead of a null reference.
                    parameter.Value = (object)patientIds[i] ?? DBNull.Value;
                    dbCommand.Parameters.Add(parameter);
                }
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        PresenceInfo presenceInfo = new PresenceInfo();
                        presenceInfo.PatientAisId = dataReader.GetString(0);
                        if (!dataReader.IsDBNull(1))
                        {
                            presenceInfo.PresenceStateId = dataReader.GetGuid(1);
                        }
                        queue.Enqueue(presenceInfo);
                    }
                    // Returning inside both using blocks still disposes the reader and then the
                    // command.
                    return queue.ToArray();
                }
            }
        }

        /// <summary>
        /// Produces a single placeholder Appointment whose Label holds a fixed prefix followed by
        /// the file version of the running process's main module.
        /// </summary>
        private void getServerVersion(out Queue<Appointment> result)
        {
            var versionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            string labelVer = "Verze sestavení server: " + versionInfo.FileVersion;
            result = new Queue<Appointment>();
            result.Enqueue(new Appointment() { Label = labelVer });
        }

        /// <summary>
        /// Forces the lazy row iterator with ToArray, so the whole database read finishes before
        /// presence and participation data are filled in. The returned sequence is a deferred
        /// projection, so each enumeration wraps the same appointments in new EsAppointment objects
        /// tagged with dbid.
        /// </summary>
        private IEnumerable<EsAppointment> GetUnsynchronizedAppointmentsInner(XmlDocument doc, int aisUserId)
        {
            Appointment[] appointments = GetUnsynchronizedAppointmentsInner1(doc, aisUserId).ToArray();
            UpdateAppointmentPresence(appointments);
            UpdateAppointmentParticipationConfirmed(appointments);
            // The check skips the per-appointment loop entirely when the data trace switch is off.
            if (ssIntfData.Enabled)
            {
                foreach (Appointment appointment in appointments)
                {
                    Trace.WriteLineIf(ssIntfData.Enabled, $"UnsynchronizedAppointments|{appointment}");
                }
            }
            return from appointment in appointments
                   select new EsAppointment(dbid, appointment);
        }

        /// <summary>
        /// This is an iterator, so nothing is queried until the caller enumerates. It reads
        /// appointments that are not web-synchronized, not free and not pre-appointments, dated
        /// from today on. It selects every table-description column in order, plus two PostgreSQL
        /// ARRAY subqueries: one of patient rows and one of esappointments documents. With n table
        /// columns, these two land at positions n and n+1.
        /// </summary>
        private IEnumerable<Appointment> GetUnsynchronizedAppointmentsInner1(XmlDocument doc, int aisUserId)
        {
            string[] PAC_COLUMNS = new string[3] { "patient_ais_id", "name", "rc" };
            object[] appointmentValues = new object[Appointment.GetTableDescription().Length];
            string text = "SELECT " + string.Join(",", Array.ConvertAll(Appointment.GetTableDescription(), (string c) => $"ebooking.appointments.{c}")) + ",ARRAY(SELECT ROW(" + string.Join(",", PAC_COLUMNS) + ") FROM ebooking.appointed_patients WHERE appointment_id=appointments.id) ,ARRAY(SELECT appointment FROM ebooking.esappointments WHERE appointment_id=appointments.id)  FROM ebooking.appointments WHERE ebooking.appointments.web_synchronized=false AND ebooking.appointments.free_appointment=false AND ebooking.appointments.pre_appointment=false AND ebooking.appointments.date >= @startDate";
            string[] parameterNames;
            object[] values;
            // When essynchrodays parses as an integer, it adds an exclusive upper bound; with 7,
            // the window runs from today up to but not including today plus 7 days. A missing or
            // non-numeric value leaves the range open-ended.
            string cfgDays = ConfigurationManager.AppSettings["essynchrodays"];
            int intDays = 0;
            if (!string.IsNullOrWhiteSpace(cfgDays) && Int32.TryParse(cfgDays, out intDays))
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|essynchrodaysCount|{cfgDays}");
                text += " AND ebooking.appointments.date < @endDate";
                parameterNames = new string[2] { "@startDate:Date", "@endDate:Date" };
                values = new object[2] { DateTime.Today, DateTime.Today.AddDays(intDays) };
            }
            else
            {
                parameterNames = new[] { "@startDate:Date" };
                values = new[] { DateTime.Today as object };
            }
            // The parameter names and values arrays are built as a pair above, so their lengths
            // always match: one entry without the setting, two with it.
            object[,] res = con.Query(text, parameterNames, values);
            for (int ri = 0; ri < res.GetLength(0); ri++)
            {
                // Copies the first n columns, which follow the table description order used in the
                // SELECT list.
                for (int di = 0; di < appointmentValues.Length; di++)
                {
                    appointmentValues[di] = res[ri, di];
                }
                object patientsRawData = res[ri, appointmentValues.Length];
                string[,] patientsArray;
                // "{}" is the text PostgreSQL gives for an empty array; the result then has zero
                // rows but keeps its four columns.
                if ("{}".Equals(patientsRawData))
                {
                    patientsArray = new string[0, PAC_COLUMNS.Length + 1];
                }
                else
                {
                    // A non-empty patient array arrives as text and is split into records by
                    // PgArrayParser. Each result row gets the appointment id in column 0, followed
                    // by patient_ais_id, name and rc in PAC_COLUMNS order.
                    List<string[]> source = new List<string[]>(PgArrayParser.ToRecords((string)patientsRawData));
                    patientsArray = new string[source.Count, PAC_COLUMNS.Length + 1];
                    for (int pi = 0; pi < source.Count; pi++)
                    {
                        patientsArray[pi, 0] = appointmentValues[0].ToString();
                        patientsArray[pi, 1] = source[pi][0];
                        patientsArray[pi, 2] = source[pi][1];
                        patientsArray[pi, 3] = source[pi][2];
                    }
                }
                object[,] eSValues;
                // The document array sits one position after the patient array, and its empty form
                // is detected the same way.
                if ("{}".Equals(res[ri, appointmentValues.Length + 1]))
                {
                    eSValues = new object[0, 1];
                }
                else
                {
                    // A non-empty document array is read as string[], giving one document per row
                    // of the single-column result.
                    string[] esAppointments = (string[])res[ri, appointmentValues.Length + 1];
                    eSValues = new object[esAppointments.Length, 1];
                    for (int ei = 0; ei < esAppointments.GetLength(0); ei++)
                    {
                        eSValues[ei, 0] = esAppointments[ei];
                    }
                }
                Appointment appointment = new Appointment(appointmentValues, patientsArray, eSValues);
                yield return appointment;
            }
        }

        /// <summary>
        /// Fills AuthorUserID on the queued appointments from the 'Create' entries of change_log
        /// for their ids. The ids are inlined as quoted literals, so the query is run with empty
        /// parameter arrays.
        /// </summary>
        private void InsertAppointmentsCreators(Queue<Appointment> result)
        {
            Guid[] appIds = result.Select((Appointment app) => app.Id).ToArray();
            // An empty queue returns before any query is built, which would otherwise produce an
            // empty IN list.
            if (appIds.Length == 0)
            {
                return;
            }
            string idList = string.Join(",", from id in appIds
                                           select "'" + id + "'");
            string commandText = $"SELECT doc_id, author_id FROM ebooking.change_log WHERE action_type='Create' AND doc_id IN ({idList})";
            object[,] rows = con.Query(commandText,new string[0], new object[0]);
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                Guid appID = (Guid)rows[i, 0];
                // An author id that cannot be extracted is stored as -1. Appointments with no
                // Create entry keep their previous AuthorUserID, and when an id has several
                // entries, the last row read wins.
                int? authorUserId = DataToolbox.ExtractUIdFromComplexUId((string)rows[i, 1]);
                // A linear search of the queue for each row; a doc_id that is not in the queue is
                // ignored.
                Appointment appointment = result.FirstOrDefault((Appointment app) => app.Id == appID);
                if (appointment != null)
                {
                    if (authorUserId.HasValue)
                    {
                        appointment.AuthorUserID = authorUserId.Value;
                    }
                    else
                    {
                        appointment.AuthorUserID = -1;
                    }

                }
            }
        }

        /// <summary>
        /// Realigns free, non-canceled appointments of one calendar to the working-hour segments of
        /// days that have a web segment. It walks 400 consecutive days starting 31 days before now:
        /// the first step moves from now minus 32 days to minus 31, and the last step lands on now
        /// plus 368 days.
        /// </summary>
        private void repairWorkDefs(Guid calendarId)
        {
            DateTime dateTime = DateTime.Now.AddDays(-32.0);
            // Never changes inside the loop, so only free appointments are ever examined.
            bool freeApp = true;
            for (int i = 0; i < 400; i++)
            {
                dateTime = dateTime.AddDays(1.0);
                // Calendar, date and canceled are prefilled, but each examined row's columns
                // overwrite these slots before the Appointment is built.
                object[] values = new object[Appointment.GetTableDescription().Length];
                values[1] = calendarId;
                values[2] = dateTime;
                values[17] = false;
                object[,] rows;
                // When the appointments table has a created column, rows come ordered by creation;
                // otherwise the same query runs unordered after a trace line.
                if (con.Database.Schema.GetIsColumnName("appointments", "created"))
                {
                    rows = con.Query("SELECT id, calendar_id, date, begin_time, end_time, label, activity, color, note, free_appointment, source, max_patient_num, private_event, pre_appointment, web_synchronized, primary_appointment, duration, canceled, clickdoc_notify_off FROM appointments WHERE calendar_id=@calen AND date=@dat AND canceled=false AND free_appointment=@freeApp ORDER BY created", new string[3]
                    {
                    "@calen:Guid",
                    "@dat:Date",
                    "@freeApp:Boolean"
                    }, calendarId, dateTime, freeApp);
                }
                else
                {
                    Trace.WriteLine("Nepovedl se dotaz do Appointments s ORDER BY - spatna verze DTB?");
                    rows = con.Query("SELECT id, calendar_id, date, begin_time, end_time, label, activity, color, note, free_appointment, source, max_patient_num, private_event, pre_appointment, web_synchronized, primary_appointment, duration, canceled, clickdoc_notify_off FROM appointments WHERE calendar_id=@calen AND date=@dat AND canceled=false AND free_appointment=@freeApp", new string[3]
                    {
                    "@calen:Guid",
                    "@dat:Date",
                    "@freeApp:Boolean"
                    }, calendarId, dateTime, freeApp);
                }
                // Length counts all elements, so zero means no rows for that day.
                if (rows.Length == 0)
                {
                    continue;
                }
                DateSegmentRef[] dateSegments = new DateSegmentRef[1]
                {
                new DateSegmentRef()
                };
                dateSegments[0].CalendarId = calendarId;
                dateSegments[0].Date = dateTime;
                // Looks up the working hours for this calendar and day; only a day with at least
                // one Web segment goes on to the adjustment below.
                TimeSegment[] workingHours = GetWorkingHours(dateSegments);
                bool hasWebSegment = false;
                for (int j = 0; j < workingHours.Length; j++)
                {
                    if (workingHours[j].Type == TimeSegmentType.Web)
                    {
                        hasWebSegment = true;
                        break;
                    }
                }
                if (!hasWebSegment || workingHours.Length == 0)
                {
                    continue;
                }
                for (int k = 0; k < rows.GetLength(0); k++)
                {
                    for (int l = 0; l < rows.GetLength(1); l++)
                    {
                        values[l] = rows[k, l];
                    }
                    Appointment appointment = new Appointment(values);
                    appointment.CloneUsingDataContractSerializer();
                    bool matchesSegment = false;
                    // An appointment that already equals some segment exactly is left alone.
                    for (int m = 0; m < workingHours.Length; m++)
                    {
                        if (workingHours[m].BeginTime == appointment.BeginTime && workingHours[m].EndTime == appointment.EndTime)
                        {
                            matchesSegment = true;
                            break;
                        }
                    }
                    if (matchesSegment)
                    {
                        continue;
                    }
                    // There is no break here: every overlapping segment overwrites the times, and
                    // later tests compare against times already changed. For example, an
                    // appointment at 9:00–9:45 with segments 8:00–9:30 and 9:30–10:00: the first
                    // segment overlaps its start and sets 8:00–9:30, then the second no longer
                    // overlaps that range, so 8:00–9:30 stays. A segment ending exactly at the
                    // begin time does not count.
                    for (int n = 0; n < workingHours.Length; n++)
                    {
                        bool segmentCoversApp = workingHours[n].BeginTime <= appointment.BeginTime && workingHours[n].EndTime >= appointment.EndTime;
                        bool appCoversSegment = workingHours[n].BeginTime >= appointment.BeginTime && workingHours[n].EndTime <= appointment.EndTime;
                        bool segmentOverlapsAppBegin = workingHours[n].BeginTime < appointment.BeginTime && workingHours[n].EndTime > appointment.BeginTime;
                        bool segmentBeginsInApp = workingHours[n].BeginTime > appointment.BeginTime && workingHours[n].BeginTime < appointment.EndTime;
                        if (segmentCoversApp || appCoversSegment || segmentOverlapsAppBegin || segmentBeginsInApp)
                        {
                            matchesSegment = true;
                            appointment.BeginTime = workingHours[n].BeginTime;
                            appointment.EndTime = workingHours[n].EndTime;
                        }
                    }
                    if (matchesSegment)
                    {
                        // The change-log entry is built before the update and is logged only after
                        // the row is written and both caches are revoked.
                        ChangeLog changeLog = new ChangeLog(ActionType.Modify, DocType.eBooking_Appointment, appointment.Id, new DataManagerChangeLogAppointmentAdaptor(loginInfo, this, DelayedG2ChangeNotifier));
                        string[] columns = new string[4] { "id", "begin_time", "end_time", "web_synchronized" };
                        // Begin and end times are written as text, and web_synchronized is reset
                        // to false in the same update.
                        object[] updateValues = new object[4] { appointment.Id, appointment.BeginTime.ToString(), appointment.EndTime.ToString(), false };
                        con.Update("appointments", columns, updateValues);
                        // Both the unsynchronized list for this database and the cached
                        // appointments of the affected date segment are revoked, so later reads
                        // see the new times.
                        cache.RevokeUnsynchronizedAppointments(dbid);
                        DateSegmentRef dateSegmentRefFromAppointment = getDateSegmentRefFromAppointment(appointment.Id);
                        cache.RevokeAppointments(dateSegmentRefFromAppointment);
                        changeLog.LogChange();
                    }
                }
            }
        }

        /// <summary>
        /// Stores an event and, for certain event types, returns a LogEventInfoStumb carrying the
        /// payload and the current loginInfo; other types return null. For one trigger type, the
        /// event stored under payload.Id is first read back: its source id replaces the payload's,
        /// and its type is remapped through six fixed pairs. A stored type outside those pairs
        /// leaves the trigger type in place.
        /// </summary>
        private LogEventInfoStumb SetEventInternal(int userid, EventData payload)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEvent|{$"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}"}");
            LogEventInfoStumb result = null;
            if (payload.EventTypeId.ToString() == "6897774c-a14e-4d3e-a3d3-303f84133020")
            {
                string[] eventColumns = new string[3] { "id", "sourceid", "eventtypeid" };
                object[] eventValues = new object[eventColumns.Length];
                eventValues[0] = payload.Id;
                // If no stored event is found, the payload keeps the trigger type, which is not in
                // the result list below, so null is returned.
                if (con.Get("events", eventColumns, ref eventValues))
                {
                    object value = eventValues[1];
                    switch (eventValues[2].ToString())
                    {
                        case "496d2a4d-2b84-4018-8f53-09d2e0463192":
                            payload.EventTypeId = new Guid("a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96");
                            break;
                        case "a67ca977-1b1c-4d93-839a-f23341057d94":
                            payload.EventTypeId = new Guid("269a0a20-a3f0-4e5f-9210-d3d241d72253");
                            break;
                        case "9c0661df-ee41-4ffb-840e-b69208f8815c":
                            payload.EventTypeId = new Guid("9376ae75-7627-4e9e-9572-d1b9f660b527");
                            break;
                        case "837b15a9-f6fa-43da-9157-589418dbb0f9":
                            payload.EventTypeId = new Guid("9daa6e88-2943-4f2c-985e-faa485c6d421");
                            break;
                        case "d41e19f3-6ce6-48eb-9e96-73352a1880a9":
                            payload.EventTypeId = new Guid("68eb9273-0595-4f41-ab22-d0d17507b529");
                            break;
                        case "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f":
                            payload.EventTypeId = new Guid("5922c5d9-4e94-40f4-93c7-8e91af65469d");
                            break;
                    }
                    // The source id is replaced whenever the stored event was found, even when its
                    // type matched none of the cases.
                    payload.SourceId = new Guid(value.ToString());
                }
            }
            // The event time is the server's local time at the moment of writing, not a time taken
            // from the payload.
            DateTime dateTime = DateTime.Now;
            string[] columns = new string[6] { "id", "time", "userid", "sourceid", "sourcetype", "eventtypeid" };
            object[] values = new object[6] { payload.Id, dateTime, userid, payload.SourceId, payload.SourceType, payload.EventTypeId };
            Trace.WriteLineIf(ssIntf.Enabled, string.Join("|", values));
            con.Set("events", columns, values);
            // All six remap targets appear in this list, so a remapped event always produces a
            // result.
            switch (payload.EventTypeId.ToString())
            {
                case "a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96":
                case "269a0a20-a3f0-4e5f-9210-d3d241d72253":
                case "9376ae75-7627-4e9e-9572-d1b9f660b527":
                case "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f":
                case "9daa6e88-2943-4f2c-985e-faa485c6d421":
                case "68eb9273-0595-4f41-ab22-d0d17507b529":
                case "5922c5d9-4e94-40f4-93c7-8e91af65469d":
                case "4f789e78-e6a6-43d7-a684-574be75a469a":
                case "4af436a5-d3d1-4f2a-983d-25bf9013dfe1":
                case "42347164-5abf-4a24-8050-8e0024c20849":
                    result = new LogEventInfoStumb();
                    result.EventData = payload;
                    result.LoginInfo = loginInfo;
                    // SmsDetail is built only when detail data is present; otherwise it is not
                    // set.
                    if (payload.EventDetailData != null)
                    {
                        result.SmsDetail = new SmsDetail(payload.EventDetailData);
                    }
                    break;
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEvent|{$"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}"}");
            return result;
        }

        /// <summary>
        /// Marks the first activity in the queue as a favourite and writes it to activity_favourite
        /// using the caller's columns and values. Slot 0 takes the activity id and slot 2 takes
        /// true, while other slots keep the caller's values. An empty queue writes nothing.
        /// </summary>
        private void SetFirstActivityAsFavourite(Queue<ActivityType> result, string[] columns, object[] values)
        {
            ActivityType activityType = result.FirstOrDefault();
            if (activityType != null)
            {
                values[0] = activityType.Id;
                values[2] = true;
                con.Set("activity_favourite", columns, values);
                activityType.IsFavourite = true;
            }
        }
    }
}
