/*
 * Write side of the server data manager: each public method turns a domain object or request into
 * record arrays laid out by the matching table description, stores them through con.Set, Update,
 * Delete or Query, and then revokes the matching entries in the shared cache so later reads reload
 * from the database. Several writes first check the schema for an optional table or column and
 * skip that part when it is absent. Activity types, appointments, calendars, calendar groups and
 * categories also get change log entries, either through a ChangeLog built before the write and
 * flushed with LogChange after it, or directly through SetDocumentLog. Appointment writes reset
 * the synchronized flags and revoke both the old and the new date segment. Event writes go through
 * SetEventInternal and are then enriched with appointment and calendar data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using valvivex.lib;
using valvivex.lib.service;
using valvivex.tools;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EbookingContract.ClickDoc;
using EBooking;
using EBooking.ClickDoc;
using EBooking.EServices;
using MSQL;

// ReSharper disable SpecifyStringComparison

namespace EBookingServer
{
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        /// <summary>
        /// Returns one hash per distinct user id: the stored md5hash from user_avatar for this
        /// database when a row exists, otherwise the MD5 hash of an empty string. For example, ids
        /// "a","a","b" with only "a" stored give "a" mapped to its stored hash and "b" mapped to
        /// the default.
        /// </summary>
        public Dictionary<string, string> GetUsersAvatarsHashes(string[] userids)
        {
            // Duplicates are removed first because the default loop below adds one entry per id,
            // and result.Add throws on a repeated key.
            userids = userids.Distinct().ToArray();

            var result = new Dictionary<string, string>();
            string defaulthash;

            // If the table does not exist, the query is skipped and every id falls through to the
            // default hash.
            if (con.Database.Schema.ExistsTable("user_avatar"))
            {
                // One placeholder per id, so three ids give "@uid0,@uid1,@uid2"; an empty id array
                // yields an empty string, and the query is skipped because IN () would not be
                // valid SQL.
                var str = string.Join(",", userids.Select((id, index) => "@uid" + index));
                if (str != string.Empty)
                {
                    string query = $"SELECT user_id, md5hash FROM user_avatar WHERE dbid = @dbid AND user_id IN ({str})";
                    // Parameter names and values are paired by position: @dbid typed as Guid with
                    // dbid first, then each @uidN with the Nth distinct id.
                    var paramDescr = new[] { "@dbid:Guid" }.Concat(userids.Select((id, index) => "@uid" + index)).ToArray();
                    var paramValues = new object[] { dbid }.Concat(userids).ToArray();
                    object[,] data = con.Query(query, paramDescr, paramValues);
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        string userid = (string)data[i, 0];
                        string hash = (string)data[i, 1];
                        result.Add(userid, hash);
                    }
                }
            }

            // Ids that got no stored hash; the query is lazy and runs while the loop below adds
            // the defaults, which is harmless because every id is already distinct.
            var ids = userids.Where(id => result.Keys.FirstOrDefault(userid => userid == id) == null);

            defaulthash = string.Empty.GetMD5Hash();
            foreach (var id in ids)
            {
                result.Add(id, defaulthash);
            }

            return result;
        }

        /// <summary>
        /// Sets web_synchronized to true, then revokes the database's list of unsynchronized
        /// appointments and the appointment's date segment so both are reloaded on next read.
        /// </summary>
        public void MarkAppointmentAsWebSynchronized(Guid appointmentUid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+MarkAppointmentAsWebSynchronized|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{appointmentUid}");
            // Column names and values are paired by position: id is matched with appointmentUid
            // and web_synchronized receives true.
            con.Update("appointments", new[] { "id", "web_synchronized" }, appointmentUid, true);

            cache.RevokeUnsynchronizedAppointments(dbid);
            // The date segment is not passed in; it is derived from the appointment id by
            // getDateSegmentRefFromAppointment.
            var dateSegmentRef = getDateSegmentRefFromAppointment(appointmentUid);
            cache.RevokeAppointments(dateSegmentRef);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-MarkAppointmentAsWebSynchronized|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Upserts the note and revokes the cached note for its date, keyed by the login's database
        /// id rather than dbid.
        /// </summary>
        public void SaveNoteToDb(DayNote dayNote)
        {
            var descr = DayNote.GetTableDescription();
            var rec = dayNote.CreateDbRecord();
            con.Set("notes", descr, rec);
            cache.RevokeDayNote(loginInfo.AisDbId, dayNote.Date);
        }

        /// <summary>
        /// A null origAct means the type is new, so the change log records Create, otherwise
        /// Modify. The ChangeLog is created before any write and LogChange runs last, after the
        /// type and any favourite rows are stored.
        /// </summary>
        public void SetActivityType(ActivityType act, ActivityType origAct)
        {
            var chLog = new ChangeLog((origAct == null) ? ActionType.Create : ActionType.Modify, DocType.eBooking_ActivityType, act.Id, new DataManagerChangeLogAdaptor(loginInfo, this));
            var descr = ActivityType.GetTableDescription();
            var rec = act.CreateDbRecord();
            con.Set("activity_types", descr, rec);

            // Favourites are kept per calendar in two groups: types with max_patient_number 0 and
            // types with a positive limit. Marking this type as favourite first clears isfavourite
            // for every type of the same group in its calendar, then sets it for this type, so
            // this path leaves it as the only favourite of its group.
            if (act.IsFavourite)
            {
                string query = "UPDATE  ebooking.activity_favourite " +
                    "SET isfavourite=false " +
                    "FROM ebooking.activity_types WHERE activity_favourite.calendar_id=@calid" +
                        " AND activity_types.id = activity_favourite.activity_id";
                // Example: MaxPatientNum 0 limits the reset to types whose max_patient_number is
                // 0, while MaxPatientNum 3 limits it to types with a positive limit.
                if (act.MaxPatientNum == 0)
                {
                    query += "  AND activity_types.max_patient_number = 0";
                }
                else
                {
                    query += "  AND activity_types.max_patient_number > 0";
                }
                con.Query(query, new[] { "@calid:Guid" }, act.CalendarId);

                var descr2 = new[] { "activity_id", "calendar_id", "isfavourite" };
                var rec2 = new object[] { act.Id, act.CalendarId, true };

                // Runs after the reset, so this type's row ends up true even if the reset has just
                // cleared it.
                con.Set("activity_favourite", descr2, rec2);
            }
            chLog.LogChange();
        }

        /// <summary>
        /// Adds a row to appointment_g2queue that links the appointment to a newly generated id,
        /// then revokes the cached queue entry for that appointment.
        /// </summary>
        public void SetAppointmentQueueItem(Guid appId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointmentQueueItem|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{appId}");
            var descr = new[] { "id", "appointment_id" };
            var rec = new object[] { Guid.NewGuid(), appId };
            con.Set("appointment_g2queue", descr, rec);

            cache.RevokeG2QueueAppointment(appId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointmentQueueItem|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Stores an appointment and its dependent rows in a fixed order: the appointment record,
        /// its patients, presence state, participation confirmation, and the eServices and ClickDoc
        /// request XML. It then resets the synchronized flags, revokes the caches and finally
        /// writes the change log. The origApp argument is replaced by a fresh database read, and
        /// that read decides Create versus Modify and which dependent rows change.
        /// </summary>
        public void SetAppointmentWithLoginInfo(Appointment app, Appointment origApp, ILoginInfoServerSide2 loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointmentWithLoginInfo|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{app}|{origApp}|{loginInfo}");

            // Fetch origApp so that we are sure we have the newest data not cached in app calling this function
            origApp = GetAppointmentById(app.Id);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|origApp|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{origApp}");
            // An Id of Guid.Empty from the read also counts as a new appointment; this change log
            // uses the appointment adaptor, which is given DelayedG2ChangeNotifier.
            var chLog = new ChangeLog((origApp == null || origApp.Id == Guid.Empty) ? ActionType.Create : ActionType.Modify, DocType.eBooking_Appointment, app.Id, new DataManagerChangeLogAppointmentAdaptor(loginInfo,this,DelayedG2ChangeNotifier));
            var descr = Appointment.GetTableDescription();
            // The flag passed to CreateDbRecord is true only when both the stored appointment and
            // the new one are canceled.
            var rec = app.CreateDbRecord(origApp != null && origApp.Canceled && app.Canceled);
            con.Set("appointments", descr, rec); // Insert for new, update for exiting one

            // Write patients
            if (app.Patients != null && app.Patients.Count > 0)
            {
                // All patient rows share one record array: slot 0 holds the appointment id and
                // slots 1 to 5 are overwritten for each patient before its con.Set.
                descr = Patient.GetTableDescription();
                // appointment_id,patient_ais_id,name,rc,"+
                // "forename, surname"  - see Patient.GetCreateTableDdl()
                rec = new object[descr.Length];
                rec[0] = app.Id.ToString();
                foreach (var patient in app.Patients)
                {
                    rec[1] = patient.PatientAisId;
                    rec[2] = patient.Name;
                    rec[3] = patient.Rc;
                    rec[4] = patient.ForeName;
                    rec[5] = patient.SureName;
                    con.Set("appointed_patients", descr, rec); // insert with primary key - if error('duplicite key') then update
                }

                // After the current patients are upserted, any stored row for this appointment
                // whose patient_ais_id is not in app.Patients is deleted, so stored A, B, C with a
                // new list A, C removes B. This clean-up runs only inside the non-empty branch, so
                // a null or empty list leaves the stored patient rows untouched.
                const string sql = "SELECT appointment_id, patient_ais_id, name, rc FROM appointed_patients WHERE appointment_id=@appid";
                object[,] patResult = con.Query(sql, new[] { "@appid:Guid" }, app.Id);
                for (int iPatient = 0; iPatient < patResult.GetLength(0); iPatient++)
                {
                    var patAisId = (string)patResult[iPatient, 1];

                    if (app.Patients.Where(itm => itm.PatientAisId == patAisId).FirstOrDefault() == null)
                    {
                        const string deleteQuery = "DELETE FROM appointed_patients WHERE appointment_id=@appid AND patient_ais_id = @pataisid";
                        con.Query(deleteQuery, new[] { "@appid:Guid", "@pataisid" }, app.Id, patAisId);
                    }
                }
            }

            // Write presence state
            // Only when new appointment is made with precence state current or some other than none or when origApp.PresenceState != app.PresenceState
            if (((origApp == null) && (app.PresenceState != PresenceState.Unknown)) || ((origApp != null) && (origApp.PresenceState != app.PresenceState)))
            {
                // Presence is written once per patient with the same state id, or once with an
                // empty patient id when the appointment has no patients.
                descr = PresenceConstants.GetTableDescription();
                rec = new object[descr.Length];
                rec[0] = app.Id.ToString();

                if (app.Patients != null && app.Patients.Count > 0)
                {
                    foreach (var patient in app.Patients)
                    {
                        rec[1] = patient.PatientAisId;
                        rec[2] = PresenceConstants.GetPresenceStateID(app.PresenceState);
                        con.Set("presence", descr, rec);
                    }
                }
                else
                {
                    rec[1] = string.Empty;
                    rec[2] = PresenceConstants.GetPresenceStateID(app.PresenceState);

                    con.Set("presence", descr, rec);
                }
            }

            // Confirmation is stored as the existence of a row: confirming inserts the appointment
            // id and unconfirming deletes it. Nothing happens when the flag is unchanged or the
            // table does not exist.
            if (con.Database.Schema.ExistsTable("participat_confirm"))
            {
                if ((origApp == null) || (origApp.ParticipationConfirmed != app.ParticipationConfirmed))
                {
                    if (app.ParticipationConfirmed)
                        con.Set("participat_confirm", new string[] { "appointment_id" }, new object[] { app.Id.ToString() });
                    else
                        con.Delete("participat_confirm", new[] { "appointment_id" }, new object[] { app.Id.ToString() });
                }
            }

            // Write appointment and request
            if (app.Source == AppointmentSource.EBooking && app.EsAppointmentRequest != null)
            {
                // Only eBooking-sourced appointments that carry a request keep an
                // appointment_eservices row, holding the request's appointment uid and full XML.
                // Every other appointment has that row deleted, so changing the source or dropping
                // the request removes it.
                var rq = new AppointmentRequest(app.EsAppointmentRequest);
                var rec2 = new object[] { app.Id, rq.AppointmentUid, app.EsAppointmentRequest.OuterXml };

                con.Set("appointment_eservices", new[] { "appointment_id", "vxappointmentuid", "appointment" }, rec2);
            }
            else
            {
                con.Delete("appointment_eservices", new[] { "appointment_id" }, app.Id);
            }

            if (con.Database.Schema.ExistsTable("appointment_clickdoc"))
            {
                // Web or ClickDoc appointments with a request get a row whose appointment_id_sync
                // is true when the request has a non-empty AIS appointment id. Unlike the
                // eServices branch, nothing is deleted otherwise.
                if ((app.Source == AppointmentSource.Web || app.Source == AppointmentSource.ClickDoc) && app.ClickDocAppointmentRequest != null)
                {
                    var rq = new ClickDocAppointmentRequest(app.ClickDocAppointmentRequest);
                    var rec2 = new object[] { app.Id, rq.AppointmentIdClickDoc, !string.IsNullOrEmpty(rq.AppointmentIdAis), app.ClickDocAppointmentRequest.OuterXml };

                    con.Set("appointment_clickdoc", new[] { "appointment_id", "appointment_clickdoc_id", "appointment_id_sync", "appointment" }, rec2);
                }
            }

            // Mark appointment as un-synchronized
            con.Update("appointments", new[] { "id", "web_synchronized" }, app.Id, false);
            // clickdoc_synchronized is reset only when that column exists in this schema.
            if (con.Database.Schema.GetIsColumnName("appointments", "clickdoc_synchronized"))
                con.Update("appointments", new[] { "id", "clickdoc_synchronized" }, app.Id, false);

            // Invalidate cache
            cache.RevokeUnsynchronizedAppointments(dbid);
            if (origApp != null) // Appointment has changed, so mark its previous segment to invalidate it in the cache
            {
                var origDateSegment = new DateSegmentRef(origApp.CalendarId, origApp.Date);
                cache.RevokeAppointments(origDateSegment);
            }
            // Revokes the segment derived from the stored appointment after the write and the one
            // built from app's own calendar and date, so together with the original segment above,
            // both the old and the new day are reloaded when an appointment moves.
            var dateSegRef = getDateSegmentRefFromAppointment(app.Id);
            cache.RevokeAppointments(dateSegRef);
            cache.RevokeAppointments(new DateSegmentRef(app.CalendarId, app.Date));

            // Logged only after every write above has completed; an exception earlier means no
            // change log entry is written.
            chLog.LogChange();

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointmentWithLoginInfo|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Upserts the calendar record and logs Create when origCalen is null, otherwise Modify.
        /// </summary>
        public void SetCalendar(Calendar calen, Calendar origCalen, Guid aisDbId, int aisUserId, string compName)
        {
            var chLog = new ChangeLog((origCalen == null) ? ActionType.Create : ActionType.Modify, DocType.eBooking_Calendar, calen.Id, new DataManagerChangeLogAdaptor(loginInfo, this));
            var descr = Calendar.GetTableDescription();
            var rec = calen.CreateDbRecord();
            con.Set("calendars", descr, rec);
            chLog.LogChange();
        }

        /// <summary>
        /// When the calendarsgroups table is missing, the write and its change log are skipped and
        /// only a trace line is written. The groups cache for aisDbId is revoked in both cases.
        /// </summary>
        public void SetCalendarsGroup(CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup, Guid aisDbId, int aisUserId, string compName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCalendarsGroup|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            
            if (con.Database.Schema.ExistsTable("calendarsgroups"))
            {
                var chLog = new ChangeLog((origCalendarsGroup == null) ? ActionType.Create : ActionType.Modify, DocType.eBooking_CalendarsGroup, calendarsGroup.Id, new DataManagerChangeLogAdaptor(loginInfo, this));
                var descr = CalendarsGroup.GetTableDescription();
                var rec = calendarsGroup.CreateDbRecord();
                con.Set("calendarsgroups", descr, rec);
                chLog.LogChange();
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|SetCalendarsGroup - table calendarsgroups does not exists|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            }

            cache.RevokeCalendarsGroups(aisDbId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCalendarsGroup|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Upserts each category and writes one change log entry per category. An entry counts as
        /// Modify only when an original with the same Id exists and CrearteChangeRec returns a
        /// non-empty text; no original, a null origCategs or an empty description gives Create.
        /// </summary>
        public void SetCategories(List<Category> categories, List<Category> origCategs, Guid aisDbId, int aisUserId, string compName)
        {
            var descr = Category.GetTableDescription();
            var rec = new object[descr.Length];
            string changeDesr = "";

            foreach (var item in categories)
            {
                changeDesr = "";
                if (origCategs == null)
                    changeDesr = "";
                else
                {
                    foreach (var origItem in origCategs)
                    {
                        if (item.Id == origItem.Id)
                        {
                            changeDesr = item.CrearteChangeRec(origItem);
                            break;
                        }
                    }
                }

                rec = item.CreateDbRecord();
                con.Set("categories", descr, rec);

                var actionType = (changeDesr == "") ? ActionType.Create : ActionType.Modify;
                // Category ids are not Guids, so the id's text replaces the same number of
                // trailing characters of the empty Guid's text to form a document id. For example,
                // Id 42 overwrites the last two characters and leaves the rest unchanged.
                var tempId = Guid.Empty.ToString();
                tempId = tempId.Substring(0, tempId.Length - item.Id.ToString().Length) + item.Id.ToString();
                var newGuid = Guid.Parse(tempId);
                SetDocumentLog(newGuid, DocType.eBooking_Category, actionType, changeDesr, loginInfo);
            }

            // Revoked once, after the whole list has been stored.
            cache.RevokeCategories(aisDbId);
        }

        /// <summary>
        /// Upserts each holiday when holidays_clickdoc exists; otherwise nothing is stored and only
        /// a trace line records the skip.
        /// </summary>
        public void SetClickDocHolidays(ClickDocHoliday[] clickDocHolidays)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetClickDocHolidays|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");

            if (con.Database.Schema.ExistsTable("holidays_clickdoc"))
            {
                foreach (var clickDocHoliday in clickDocHolidays)
                {
                    var descr = ClickDocHoliday.GetTableDescription();
                    var rec = clickDocHoliday.CreateDbRecord();
                    con.Set("holidays_clickdoc", descr, rec);
                }
            }
            else 
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|SetClickDocHolidays - table holidays_clickdoc does not exists|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            }
            
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetClickDocHolidays|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Splits the posted config into a global part and the part for one user. If a global
        /// element exists, it is wrapped in a new config root and stored in config. The user
        /// element whose id attribute equals userId is stored in configuser; if there is no such
        /// element, null is stored.
        /// </summary>
        public void SetConfigNew(XmlElement config, string userId, string computerName, XmlElement originalConfig = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetConfigNew|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{userId}|{computerName}");
            Trace.WriteLineIf(ssIntfVerbose.Enabled, config.OuterXml);
            string globalconfig = null;
            string userconfig = null;
            bool setglobal = false;

            var global = config.SelectSingleNode("global");
            if (global != null)
            {
                var gl = new XmlDocument();
                // With a null resolver the temporary document does not resolve external resources.
                gl.XmlResolver = null;
                gl.AppendChild(gl.CreateElement("config")).AppendChild(gl.ImportNode(global, true));
                globalconfig = gl.DocumentElement.OuterXml;
                setglobal = true;
            }

            // Elements with no id attribute yield null through the null-conditional chain and are
            // skipped instead of throwing.
            var usr = config.SelectNodes("user").Cast<XmlNode>().FirstOrDefault(node => node.Attributes?["id"]?.Value == userId);
            if (usr != null)
            {
                userconfig = usr.OuterXml;
            }

            var glblrec = new object[] { dbid, globalconfig };
            var userrec = new object[] { dbid, userId, userconfig };

            if (setglobal)
            {
                // config data
                con.Set("config", new [] { "dbid", "config" }, glblrec);
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|SetConfigNew - Global config saved to DB|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}");
            }


            // configuser updated
            try
            {
                con.Set("configuser", new[] { "dbid", "userid", "configuser" }, userrec);
            }
            catch (Exception exception)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|SetConfigNew - Exception|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{exception.ToString()}");

                // The failure is recognised by the constraint name configuser_config_id_fkey in
                // the exception text. In that case an empty global config is written through
                // SetEmptyGlobalConfigToDb and the user write is retried once, and a second
                // failure propagates. setglobal is also set so that the cached configs of all
                // users are revoked. Any other exception is rethrown unchanged.
                if (exception.ToString().Contains("configuser_config_id_fkey"))
                {
                    SetEmptyGlobalConfigToDb();
                    setglobal = true;
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|SetConfigNew - retry saving configuser data|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
                    con.Set("configuser", new[] { "dbid", "userid", "configuser" }, userrec);
                }
                else
                {
                    throw;
                }
            }

            if (setglobal)
            {
                // invalidate cache for all user since global setting is changed
                cache.RevokeConfigAllUsr(dbid);
            }

            // invalidate cache for the user
            cache.RevokeConfig(dbid, userId, computerName);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetConfigNew|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{userId}|{computerName}");
        }

        /// <summary>
        /// Merges the posted config into the single complete config stored under dbid. It reads
        /// that config (null if no row exists), lets ConfigManipulator apply the changes for the
        /// user and computer, and writes the whole result back. The user's cache is revoked only
        /// when userId parses as an integer, and the method always returns null.
        /// </summary>
        public object SetConfigOld(XmlElement config, string userId, string computerName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetConfigOld|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{userId}|{computerName}");
            Trace.WriteLineIf(ssIntfVerbose.Enabled,config.OuterXml);

            // ConfigStr contains complete config merged from global and user-specific configs
            var rec = new object[] { dbid, null };
            string configStr = null;
            // con.Get fills rec in place using dbid as the key; the same array is then reused for
            // the save, so its dbid slot still names the row.
            if (con.Get("config", new string[] { "dbid", "config" }, ref rec))
                configStr = rec[1] as string;

            var cfg = new ConfigManipulator(configStr);
            cfg.UpdateConfig(config, userId, computerName);

            rec[1] = cfg.ConfigXml;

            // Save new complete config
            con.Set("config", new string[] { "dbid", "config" }, rec);

            int retVal;
            if (int.TryParse(userId, out retVal))
                cache.RevokeConfig(dbid, userId, computerName);
            else
                retVal = 0;

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetConfigOld|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{userId}|{computerName}");
            return null;
        }

        /// <summary>
        /// This function set document record in database
        /// </summary>
        public void SetDocumentLog(Guid DocId, DocType docType, ActionType actionType, string changeRecord, ILoginInfoServerSide2 loginInfo)
        {
            // Slot positions must follow ChangeTicket.GetTableDescription(). The user slot joins
            // the database and user ids with an underscore, so user 7 gives "<AisDbId>_7", and a
            // null computer name is stored as an empty string.
            var descr = ChangeTicket.GetTableDescription();
            var rec = new object[descr.Length];
            rec[0] = DocId.ToString();
            rec[1] = docType.ToString();
            rec[2] = actionType.ToString();
            rec[3] = DateTime.Now;
            rec[4] = $"{loginInfo.AisDbId}_{loginInfo.AisUserId}";
            rec[5] = loginInfo.CompName ?? String.Empty;
            rec[6] = changeRecord;
            rec[7] = loginInfo.AisAuthUserId;
            con.Set("change_log", descr, rec);
        }

        /// <summary>
        /// Stores an eServices request keyed by its appointment uid. The two queues keep column
        /// names and values in the same order, and appointmentstatus and calendarid are appended
        /// only when the schema has those columns. The appointment named by rq.AppointmentIdAis is
        /// then marked web-unsynchronized, and the caches for the passed appointment's calendar and
        /// date are revoked.
        /// </summary>
        public void SetEsAppointment(Appointment appointment, AppointmentRequest rq)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEsAppointment|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{dbid}|{appointment}|{rq.ToDbXml()}");
            var xmlDb = rq.ToDbXml();
            var columns = new Queue<string>(new[] { "id", "appointment_id", "vxpatientuid", "appointment" });
            var items = new Queue<object>(new object[] { rq.AppointmentUid, appointment.Id, rq.Vxpatientuid, xmlDb });

            if (con.Database.Schema.GetIsColumnName("esappointments", "appointmentstatus"))
            {
                columns.Enqueue("appointmentstatus");
                items.Enqueue(rq.Appointmentstatus);
            }

            if (con.Database.Schema.GetIsColumnName("esappointments", "calendarid"))
            {
                columns.Enqueue("calendarid");
                items.Enqueue(rq.EServicesCalendarId);
            }

            con.Set("esappointments", columns.ToArray(), items.ToArray());
            con.Update("appointments", new[] { "id", "web_synchronized" }, rq.AppointmentIdAis, false);

            cache.RevokeUnsynchronizedAppointments(dbid);
            cache.RevokeAppointments(new DateSegmentRef(appointment.CalendarId, appointment.Date));
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEsAppointment|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Stores the event through SetEventInternal and returns null when that returns null.
        /// Otherwise its event data, login info and SMS detail are copied into a new LogEventInfo.
        /// For events whose SourceType is "appointment", SourceId is read as an appointment id, and
        /// the appointment and its calendar are attached when the appointment is found.
        /// </summary>
        public LogEventInfo SetEvent(int userid, EventData payload)
        {
            var logEventInfoStumb = SetEventInternal(userid, payload);
            LogEventInfo logEventInfo = null;
            if (logEventInfoStumb != null)
            {
                logEventInfo = new LogEventInfo();
                logEventInfo.EventData = logEventInfoStumb.EventData;
                logEventInfo.LoginInfo = logEventInfoStumb.LoginInfo;
                logEventInfo.SmsDetail = logEventInfoStumb.SmsDetail;

                if (payload.SourceType == "appointment")
                {
                    logEventInfo.Appointment = GetAppointmentById(payload.SourceId);
                    if (logEventInfo.Appointment != null)
                    {
                        logEventInfo.Calendar = GetCalendar(logEventInfo.Appointment.CalendarId);
                    }
                }
            }

            return logEventInfo;
        }

        /// <summary>
        /// Contract wrapper that passes the caller's user id on and returns a newly created
        /// Response; the event details come back through the out parameter.
        /// </summary>
        public EbookingContract.Response SetEvent(CallContext context, EventData payload, out LogEventInfo logEventInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEvent|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            var ret = new EbookingContract.Response();
            logEventInfo = SetEvent(context.UserId, payload);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEvent|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            return ret;
        }

        /// <summary>
        /// Stores events one by one in order and collects only non-null results, so the returned
        /// array can be shorter than events and its indexes need not match. A null events array
        /// returns null.
        /// </summary>
        public LogEventInfo[] SetEvents(int userid, EventData[] events)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEvents_New|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            LogEventInfo[] logEventInfo = null;
            if (events != null)
            {
                var queue = new Queue<LogEventInfo>();
                foreach (var row in events)
                {
                    var eventInfo = SetEvent(userid, row);
                    if (eventInfo != null)
                    {
                        queue.Enqueue(eventInfo);
                    }

                }
                logEventInfo = queue.ToArray();

                // A second pass, run after all events are stored, revokes the cached date segment
                // of the source appointment for appointment events whose type is in the list
                // below. Other event types leave the cache as it is.
                foreach (var @event in events)
                {
                    // Revoke cache for updated appointments
                    if (@event.SourceType == "appointment")
                    {
                        // Matching uses the text form of EventTypeId, so the case labels must be
                        // written in exactly that format.
                        switch (@event.EventTypeId.ToString())
                        {
                            case "8f6c8567-2cf3-415e-929e-f6cfc13156d1":
                            case "9daa6e88-2943-4f2c-985e-faa485c6d421":
                            case "4af436a5-d3d1-4f2a-983d-25bf9013dfe1":
                            case "a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96":
                            case "496d2a4d-2b84-4018-8f53-09d2e0463192":
                            case "269a0a20-a3f0-4e5f-9210-d3d241d72253":
                            case "a67ca977-1b1c-4d93-839a-f23341057d94":
                            case "9376ae75-7627-4e9e-9572-d1b9f660b527":
                            case "9c0661df-ee41-4ffb-840e-b69208f8815c":
                            case "6897774c-a14e-4d3e-a3d3-303f84133020":
                            case "5922c5d9-4e94-40f4-93c7-8e91af65469d":
                            case "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f":
                            case "837b15a9-f6fa-43da-9157-589418dbb0f9":
                            case "68eb9273-0595-4f41-ab22-d0d17507b529":
                            case "d41e19f3-6ce6-48eb-9e96-73352a1880a9":
                            case "42347164-5abf-4a24-8050-8e0024c20849":
                            case "4f789e78-e6a6-43d7-a684-574be75a469a":
                                var appId = @event.SourceId;
                                var segRef = getDateSegmentRefFromAppointment(appId);
                                cache.RevokeAppointments(segRef);
                                break;
                        }
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEvents_New|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}");
            return logEventInfo;
        }
    }
}
