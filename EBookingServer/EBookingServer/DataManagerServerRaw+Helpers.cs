/*
 * Private query helpers for the appointment data manager. They split appointment ids into blocks
 * of at most 1000 for SQL IN lists, and read presence records and participation confirmations per
 * appointment. They build the patient and external-appointment tables either with extra queries or
 * from array columns already present in a result row, and find a calendar by owner id or by
 * appointment. getEsAppointments combines several of these: it queries appointments joined to
 * their external records, adjusts the status element in each external XML, builds Appointment
 * objects, and then passes the whole batch to the presence and participation update methods.
 */
using EBookingServer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;

namespace EBookingServer
{
    public partial class DataManagerServerRaw
    {
        /// <summary>
        /// Wraps each id in single quotes and joins them with commas to form an IN-list fragment:
        /// {"a","b"} gives 'a','b', and an empty array gives an empty string.
        /// </summary>
        private string GetAggregatedIds(string[] ids)
        {
            return string.Join(",", ids.Select(id => "'" + id + "'"));
        }

        /// <summary>
        /// Same as the string overload, but each Guid is written in its default hyphenated form.
        /// </summary>
        private string GetAggregatedIds(Guid[] ids)
        {
            return string.Join(",", ids.Select(id => "'" + id.ToString() + "'"));
        }

        /// <summary>
        /// Returns one pair per presence row found, so an appointment can appear several times or
        /// not at all. Results come block by block, in reader order within each block. An empty id
        /// array returns an empty array without any database call.
        /// </summary>
        private KeyValuePair<Guid, PresenceStateCrate>[] GetAppointmentPresences(MSQL.SqlDatabaseConnection con,
            Guid[] appIds)
        {
            var result = new Queue<KeyValuePair<Guid, PresenceStateCrate>>();
            if (appIds.Length > 0)
            {
                // Each id is paired with its position so the next step can group ids by index.
                var appIdsExpr = appIds.Select((s, i) => new
                {
                    Value = s,
                    Index = i
                });
                // Integer division by 1000 splits the ids into consecutive blocks of at most 1000,
                // so each IN list stays bounded: 2500 ids give blocks of 1000, 1000 and 500.
                var blocks = appIdsExpr.GroupBy(x => x.Index / 1000).Select(grp => grp.Select(x => x.Value).ToArray());
                foreach (Guid[] subAppIDs in blocks)
                {
                    // Each id is written as a quoted 32-digit hex string (format "N") with an
                    // explicit uuid cast.
                    var presencesAppIds = String.Join(",",
                        subAppIDs.Select(appId => String.Format("'{0}'::uuid", appId.ToString("N"))));

                    var command =
                        String.Format(
                            "SELECT appointment_id,presence_state_id,created FROM ebooking.presence WHERE appointment_id IN ({0})",
                            presencesAppIds);

                    using (var rCmd = con.Connection.CreateCommand())
                    {
                        rCmd.CommandText = command;
                        using (var dataReader = rCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var appId = dataReader.GetGuid(0); // cannot use object for uuid columns
                                var stateId = dataReader.GetGuid(1); // cannot use object for uuid columns
                                var presenceCreationTime = dataReader.GetDateTime(2);
                                // The state is looked up by the string form of its id, and the
                                // crate pairs it with the row's creation time.
                                var crate = new PresenceStateCrate(
                                        PresenceConstants.GetPresenceStateById(stateId.ToString()),
                                        presenceCreationTime);
                                var pair = new KeyValuePair<Guid, PresenceStateCrate>(appId, crate);
                                result.Enqueue(pair);
                            }
                        }
                    }
                }
            }

            // The queue only collects rows, and ToArray keeps their enqueue order.
            return result.ToArray();
        }

        /// <summary>
        /// If the participat_confirm table is missing, or the array is null or empty, the returned
        /// map is empty, so callers must not assume that every key is present. Otherwise every
        /// requested id is a key: true if the table has a row for it, false if not.
        /// </summary>
        private Dictionary<Guid, bool> GetAppointmentParticipationConfirmed(MSQL.SqlDatabaseConnection con,
            Guid[] appIds)
        {
            var dict = new Dictionary<Guid, bool>();
            if (con.Database.Schema.ExistsTable("participat_confirm") && appIds != null && appIds.Length != 0)
            {
                var appIdsExpr = appIds.Select((s, i) => new
                {
                    Value = s,
                    Index = i
                });
                var blocks = appIdsExpr.GroupBy(x => x.Index / 1000).Select(grp => grp.Select(x => x.Value).ToArray());

                foreach (Guid[] subAppIDs in blocks)
                {
                    var guids = String.Join(",",
                        subAppIDs.Select(appId => "'" + appId.ToString("N") + "'::uuid"));

                    // Defaults are set before the query so that ids with no row stay false.
                    // Duplicate input ids collapse to one key.
                    foreach (Guid appId in subAppIDs)
                    {
                        dict[appId] = false;
                    }

                    var command = String.Format(
                        "SELECT appointment_id FROM {0} WHERE appointment_id IN ({1})",
                        "participat_confirm",
                        guids);
                    using (var rCmd = con.Connection.CreateCommand())
                    {
                        rCmd.CommandText = command;
                        using (var dataReader = rCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var appId = dataReader.GetGuid(0); // cannot use object for uuid columns   
                                // Several rows for one appointment just set true again.
                                dict[appId] = true;
                            }
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Builds the patient rows and external appointment rows for one appointment. When res has
        /// exactly as many columns as COMLUMS, the row carries no extra data and both tables are
        /// read with two queries on con. Otherwise the two columns right after the COMLUMS columns
        /// must hold the packed patient array and the external appointment array.
        /// </summary>
        private void GetAppointmentRelatedValues(object appid, string[] COMLUMS, string[] PAC_COLUMNS, object[,] res,
            int ri, out object[,] patients, out object[,] esAppointments)
        {
            if (COMLUMS.Length == res.GetLength(1))
            {
                patients =
                        con.Query(@"SELECT appointment_id,patient_ais_id, name, rc, forename, surname FROM appointed_patients WHERE appointment_id=@appid",
                            new[] { "@appid:Guid" }, new object[] { appid });
                esAppointments =
                        con.Query(@"SELECT appointment FROM esappointments WHERE appointment_id=@appid",
                            new[] { "@appid:Guid" }, new object[] { appid });
            }
            else
            {
                // s is the PostgreSQL array text for the patients. "{}" is an empty array and
                // yields a table with zero rows but PAC_COLUMNS.Length + 1 columns; the extra
                // first column holds the appointment id.
                var s = res[ri, COMLUMS.Length];
                if ("{}".Equals(s))
                {
                    patients = new string[0, PAC_COLUMNS.Length + 1];
                }
                else
                {
                    // Each parsed record becomes one row: column 0 gets the appointment id as a
                    // string, and the record's fields fill columns 1 onward.
                    var parsed = new List<string[]>(PgArrayParser.ToRecords((string)s));
                    patients = new string[parsed.Count, PAC_COLUMNS.Length + 1];
                    for (int i = 0; i < parsed.Count; i++)
                    {
                        patients[i, 0] = appid.ToString();
                        patients[i, 1] = parsed[i][0];
                        patients[i, 2] = parsed[i][1];
                        patients[i, 3] = parsed[i][2];
                        // Columns 4 and 5 are written only when the table is that wide and the
                        // record has that field; otherwise they stay null. For example, with 4
                        // PAC_COLUMNS the table has 5 columns, so index 4 comes from the fourth
                        // field if present and index 5 is never written.
                        if (patients.GetLength(1) > 4)
                        {
                            if (parsed[i].GetLength(0) > 3)
                            {
                                patients[i, 4] = parsed[i][3];
                            }
                        }

                        if (patients.GetLength(1) > 5)
                        {
                            if (parsed[i].GetLength(0) > 4)
                            {
                                patients[i, 5] = parsed[i][4];
                            }
                        }

                    }
                }

                // Anything other than the "{}" value must be a string array, or the cast below
                // throws. Each element becomes one single-column row.
                if ("{}".Equals(res[ri, COMLUMS.Length + 1]))
                {
                    esAppointments = new object[0, 1];
                }
                else
                {
                    var esappointmentsa = (string[])res[ri, COMLUMS.Length + 1];

                    esAppointments = new object[esappointmentsa.Length, 1];

                    for (var i = 0; i < esAppointments.GetLength(0); i++)
                    {
                        esAppointments[i, 0] = esappointmentsa[i];
                    }
                }
            }
        }

        /// <summary>
        /// Scans the calendars of the current database and returns the id of the first whose owner
        /// id, taken after the first underscore, equals aisUserId; it returns null when none
        /// matches. Every OwnerAisId needs that second segment as an integer, since the index and
        /// int.Parse throw otherwise: "x_12" and "x_12_y" both give 12.
        /// </summary>
        private Guid? getCalendarGuid(int aisUserId)
        {
            Guid? returnCalendarId = null;
            var calendars = this.GetCalendarsList(dbid);
            foreach (var calendar in calendars)
            {
                var calendarUserId = int.Parse(calendar.OwnerAisId.Split('_')[1]);
                if (calendarUserId == aisUserId)
                {
                    returnCalendarId = calendar.Id;
                    break;
                }
            }

            return returnCalendarId;
        }

        /// <summary>
        /// Yields, for every calendar row, one pair per column after the id: the calendar id with
        /// its name, short name and abbreviation in that order, so each calendar gives three pairs.
        /// Null values format as empty strings. Because of yield return, the query runs only when
        /// enumeration starts.
        /// </summary>
        private IEnumerable<KeyValuePair<Guid, string>> getCallendarNames(Guid dbid)
        {
            var res = this.con.NextVFirst(
                "calendars",
                new[] {"id", "name", "short_name", "abbrev"},
                new object[4],
                1024);

            for (int ri = 0; ri < res.GetLength(0); ri++)
            {
                for (int ci = 1; ci < res.GetLength(1); ci++)
                {
                    Guid a = (Guid)res[ri, 0];
                    string cn = string.Format("{0}", res[ri, ci]);
                    yield return new KeyValuePair<Guid, string>(a,cn);
                }
            }
        }

        /// <summary>
        /// The appointment id goes in the first slot. On success the calendar id and date read back
        /// from the other slots form the segment reference; otherwise null is returned.
        /// </summary>
        private cz.valvivex.com.EBooking.DateSegmentRef getDateSegmentRefFromAppointment(Guid appointmentId)
        {
            cz.valvivex.com.EBooking.DateSegmentRef result = null;
            object[] columns = { appointmentId, null, null };
            if (this.con.Get("appointments", new[] { "id", "calendar_id", "date" }, ref columns))
            {
                Guid calendarId = (Guid)columns[1];
                DateTime appointmentDate = (DateTime)columns[2];
                result = new DateSegmentRef(calendarId, appointmentDate);
            }

            return result;
        }

        /// <summary>
        /// The filter comes from the first startDate, endDate, status and calendar elements of
        /// xmlParam, and a missing element throws. Appointments whose source is one of the two
        /// listed values are queued one per row, newest date first.
        /// </summary>
        private void getEsAppointments(System.Xml.XmlElement xmlParam,
            out Queue<cz.valvivex.com.EBooking.Appointment> result, int aisUserId)
        {
            result = new Queue<cz.valvivex.com.EBooking.Appointment>();

            var stDate = DateTime.Parse(xmlParam.GetElementsByTagName("startDate")[0].InnerText);
            var endDate = DateTime.Parse(xmlParam.GetElementsByTagName("endDate")[0].InnerText);
            var stat = xmlParam.GetElementsByTagName("status")[0].InnerText;
            // An empty Guid means no calendar restriction: the calendar clause is then left out of
            // the query.
            var calid = Guid.Parse(xmlParam.GetElementsByTagName("calendar")[0].InnerText);

            // The status adds at most one clause. Cancelled statuses require canceled = true.
            // auto_accepted and the requested statuses match the external status to @stat, and the
            // requested ones also require pre_appointment = true. accepted matches external status
            // 'requested' with pre_appointment = false. Any other status adds nothing. The select
            // order fixes the indexes used below: 13 is pre_appointment, 17 is canceled and 19 is
            // the external XML.
            var res = this.con.Query(
                "select ebooking.appointments.id, ebooking.appointments.calendar_id, ebooking.appointments.date, ebooking.appointments.begin_time, ebooking.appointments.end_time, ebooking.appointments.label, ebooking.appointments.activity, ebooking.appointments.color, ebooking.appointments.note, ebooking.appointments.free_appointment, ebooking.appointments.source, ebooking.appointments.max_patient_num, ebooking.appointments.private_event, ebooking.appointments.pre_appointment, ebooking.appointments.web_synchronized, ebooking.appointments.primary_appointment, ebooking.appointments.duration, ebooking.appointments.canceled, ebooking.appointments.clickdoc_notify_off, ebooking.esappointments.appointment from ebooking.esappointments join ebooking.appointments on ebooking.appointments.id=ebooking.esappointments.appointment_id WHERE "
                + (stat == "cancelled" || stat == "adjusted_cancelled" ? "ebooking.appointments.canceled = true AND " : "")
                + (stat == "auto_accepted" ? "ebooking.appointments.canceled = false AND ebooking.esappointments.appointmentstatus = @stat AND " : "")
                + (stat == "requested" || stat == "adjusted_requested" ? "ebooking.appointments.pre_appointment = true AND ebooking.appointments.canceled = false AND ebooking.esappointments.appointmentstatus = @stat AND " : "")
                + (stat == "accepted" ? "ebooking.appointments.pre_appointment = false AND ebooking.appointments.canceled = false AND ebooking.esappointments.appointmentstatus = 'requested' AND " : "")
                + @"ebooking.appointments.date >= @datStart AND ebooking.appointments.date <= @datEnd AND ebooking.appointments.source  IN ('Web', 'ClickDoc') "
                + (calid == Guid.Empty ? "" : "and ebooking.appointments.calendar_id = @cal ")
                + @"order by ebooking.appointments.date desc;",
                new string[] { "@datStart:Date", "@datEnd:Date", "@stat:string", "@cal:Guid" },
                new object[] { stDate, endDate, stat, calid });

            // loop
            for (var i = 0; i < res.GetLength(0); i++)
            {
                // Patients are read with a separate query per appointment, and only four columns
                // are fetched.
                var patients =
                    this.con.Query("SELECT appointment_id, patient_ais_id, name, rc FROM appointed_patients WHERE appointment_id=@appid",
                        new[] { "@appid:Guid" }, new object[] { res[i, 0] });

                var colDescr = cz.valvivex.com.EBooking.Appointment.GetTableDescription();
                // oaApp is sized to the full column description, but only slots 0 to 18 are
                // copied. The description must therefore have at least 19 entries, and any later
                // slots stay null.
                var oaApp = new object[colDescr.Length];

                for (var q = 0; q <= 18; q++)
                {
                    oaApp[q] = res[i, q];
                }

                var txGeneric = new XmlDocument();
                txGeneric.LoadXml(res[i, 19].ToString());

                // xstat holds the stored status, or "" when the element is absent. It is read
                // once, before either change below.
                var xstat = txGeneric.GetElementsByTagName("appointmentstatus").Count == 0 ? "" : txGeneric.GetElementsByTagName("appointmentstatus")[0].InnerText;

                // A canceled row is reported as cancelled, and the element is added if it is
                // missing.
                if ((bool)res[i, 17])
                {
                    if (xstat == "")
                    {
                        var elem = txGeneric.CreateElement("appointmentstatus");
                        elem.InnerText = "cancelled";
                        txGeneric.DocumentElement.AppendChild(elem);
                    }
                    else
                    {
                        txGeneric.GetElementsByTagName("appointmentstatus")[0].InnerText = "cancelled";
                    }
                }

                // Rows that are neither canceled nor pre-appointments are reported as accepted
                // unless their stored status is auto_accepted. The two branches need opposite
                // values of the canceled column, so at most one of them runs.
                if (!(bool)res[i, 17] && !(bool)res[i, 13] && xstat != "auto_accepted")
                {
                    if (txGeneric.GetElementsByTagName("appointmentstatus").Count == 0)
                    {
                        var elem = txGeneric.CreateElement("appointmentstatus");
                        elem.InnerText = "accepted";
                        txGeneric.DocumentElement.AppendChild(elem);
                    }
                    else
                    {
                        txGeneric.GetElementsByTagName("appointmentstatus")[0].InnerText = "accepted";
                    }
                }

                // The changed XML becomes a one-row, one-column table, the shape the Appointment
                // constructor receives here.
                var esAppointments = new object[1, 1];
                esAppointments[0, 0] = txGeneric.OuterXml;
                var a = new cz.valvivex.com.EBooking.Appointment(oaApp, patients, esAppointments );
                result.Enqueue(a);
            }

            // Presence and participation are filled in for the whole batch only after every row is
            // built, and each call gets its own array copied from the queue.
            this.UpdateAppointmentPresence(result.ToArray());
            this.UpdateAppointmentParticipationConfirmed(result.ToArray());
        }

    }
}
