/*
 * Private helpers behind the data manager's booking operations. Some read ClickDoc activities, the
 * user IDs on a global activity, or a single user activity through con.Query, and first check that
 * the table exists. Others delete a user activity, parse working-hour exception rows, and revoke
 * cached activities, working hours and exceptions through cache once data changes. The nested
 * presence classes take per-patient presence state ids and turn them into two poor-presence flags.
 * The thresholds come from configuration, with PresenceConstants as the fallback. The database
 * helpers write entry and exit trace lines only when the ssIntf switch is enabled.
 */
using EbookingContract;
using EbookingContract.ClickDoc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using cz.valvivex.com.EBooking;

namespace EBookingServer
{
    ///<summary>
    ///Funkce pro spravu pouzivatelu, specializaci, pracovist.
    ///</summary>
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        /// <summary>
        /// Smaze aktivitu
        /// </summary>
        /// <param name="activity">Aktivita</param>
        private void DeleteUserActivity(UserActivityDef activity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+DeleteUserActivity|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            // The row is deleted by id alone, and then only the owner's cached activities are
            // revoked, so a later read of that user's activities reloads from the table.
            con.Delete("wh_user_activities", new[] { "id" }, new object[] { activity.ID });
            cache.RevokeUserActivities(dbid, activity.OwnerUserID);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-DeleteUserActivity|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Ziskej ClickDoc activity patricne k dane globalni aktivite
        /// </summary>
        /// <param name="globalActivity"></param>
        /// <returns>Pole aktivit patricich k dane globalni aktivite</returns>
        private ClickDocActivityDef[] GetClickDocActivityByGlobalActivity(GlobalActivityDef globalActivity)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocActivityByGlobalActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new Queue<ClickDocActivityDef>();
            // A null activity or a missing table gives an empty array, never null, so callers can
            // enumerate the result directly.
            if (globalActivity != null && con.Database.Schema.ExistsTable("wh_clickdoc_activities"))
            {
                var desc = String.Join(", ", ClickDocActivityDef.GetTableDescription());
                var sql = "SELECT " + desc + " FROM wh_clickdoc_activities WHERE global_activity_id = @globalid";
                // Column indices below follow the order of GetTableDescription. Column 1 is not
                // read, because GlobalActivity is set from the argument instead.
                var rs = con.Query(sql, new[] { "@globalid:Guid" }, new object[] { globalActivity.ID });
                for (int i = 0; i < rs.GetLength(0); i++)
                {
                    var clickdocActivity = new ClickDocActivityDef();
                    clickdocActivity.ID = (Guid)rs[i, 0];
                    clickdocActivity.GlobalActivity = globalActivity;
                    clickdocActivity.ClickDocID = (string)rs[i, 2];
                    clickdocActivity.IsEnabled = (bool)rs[i, 3];
                    clickdocActivity.IsSync = (bool)rs[i, 4];
                    result.Enqueue(clickdocActivity);
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocActivityByGlobalActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result.ToArray();
        }

        /// <summary>
        /// Ziskej uzivatele, kteri danou globalni aktivitu muzou delat i s prekryvy
        /// </summary>
        /// <param name="globalActId"></param>
        /// <returns>Pole ID uzivatelu</returns>
        private string[] GetOverrideUserIDsGlobalActivity(Guid globalActId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetOverrideUserIDsGlobalActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new Queue<string>();
            // Guid.Empty or a missing table gives an empty array. Duplicate user ids in the table
            // are returned as they are.
            if (globalActId != Guid.Empty && con.Database.Schema.ExistsTable("wh_user_activities"))
            {
                var sql = "SELECT user_id FROM wh_user_activities WHERE global_activity_id = @globalid";
                var rs = con.Query(sql, new[] { "@globalid:Guid" }, new object[] { globalActId });
                for (int i = 0; i < rs.GetLength(0); i++)
                {
                    result.Enqueue((string)rs[i, 0]);
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetOverrideUserIDsGlobalActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result.ToArray();
        }


        //zjisti z databaze informace o aktivite 
        private UserActivityDef GetUserActivity(Guid activityID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            UserActivityDef result = null;
            // Returns null when the table is missing or no row matches activityID.
            if (con.Database.Schema.ExistsTable("wh_user_activities"))
            {
                //naplni pole nazvy slupcu
                string desc = String.Join(", ", UserActivityDef.GetTableDescription());

                var sql = "SELECT " + desc + " FROM wh_user_activities WHERE id = @actid";
                object[,] rs = con.Query(sql,
                  new[] { "@actid:Guid" }, new object[] { activityID });

                // The break keeps only the first matching row. Column 1 is not mapped.
                for (int i = 0; i < rs.GetLength(0); i++)
                {
                    //prevezme hodnoty parametru
                    result = new UserActivityDef
                    {
                        ID = (Guid)rs[i, 0],
                        OwnerUserID = (string)rs[i, 2],
                        Label = (string)rs[i, 3],
                        Duration = (int)rs[i, 4],
                        Note = (string)rs[i, 5],
                        State = (ActivityState)Enum.Parse(typeof(ActivityState), (string)rs[i, 6]),
                    };
                    break;
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetUserActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return result;
        }

        /// <summary>
        /// Holds the window sizes for the two absence kinds. Limit is the larger one, so a single
        /// Take covers both windows.
        /// </summary>
        private class PatientPresenceSetup
        {
            public readonly int Limit;
            public readonly int NotPresButExcAmountLastApps;
            public readonly int NotPresNotExcAmountLastApps;

            public PatientPresenceSetup(EBooking.ConfigWrapper conf)
            {
                NotPresNotExcAmountLastApps = PresenceConstants.NOT_PRES_NOT_EXC_AMOUNT_LAST_APPS;
                if (conf.NotPresNotExcAmountLastApps.HasValue)
                    NotPresNotExcAmountLastApps = conf.NotPresNotExcAmountLastApps.Value;
                NotPresButExcAmountLastApps = PresenceConstants.NOT_PRES_BUT_EXC_AMOUNT_LAST_APPS;
                if (conf.NotPresButExcusedAmountLastApps.HasValue)
                    NotPresButExcAmountLastApps = conf.NotPresButExcusedAmountLastApps.Value;
                // For example, windows of 5 and 3 give Limit 5. Records 3 and 4 then count only
                // toward the not-presented-not-excused tally.
                Limit = NotPresNotExcAmountLastApps > NotPresButExcAmountLastApps ? NotPresNotExcAmountLastApps : NotPresButExcAmountLastApps;
            }
        }
        private class PatientPresenceBuilder
        {
            /// <summary>
            /// The config supplies the minimum absence counts that Build compares against. The
            /// setup supplies the windows.
            /// </summary>
            private readonly EBooking.ConfigWrapper conf;
            private readonly PatientPresenceSetup patientPresenceSetup;

            public PatientPresenceBuilder(EBooking.ConfigWrapper conf, PatientPresenceSetup patientPresenceSetup)
            {
                this.conf = conf;
                this.patientPresenceSetup = patientPresenceSetup;
            }

            public PatientPresence Build(IGrouping<string, PresenceInfo> group)
            {
                var patid = group.Key;
                // The window is taken from the start of the group in its enumeration order, so
                // callers must supply each patient's records already ordered the way they are
                // meant to be counted.
                var presenceStateIds = group.Take(patientPresenceSetup.Limit).Select(rec => rec.PresenceStateId).ToArray();

                return Build(patid, presenceStateIds);
            }

            public PatientPresence Build(string patid, Guid?[] presenceStateIds)
            {
                var notPresNotExc = 0;
                var notPresButExc = 0;

                // Position i is the record's place in the window. With states
                // [NotPresentedNotExcused, null, NotPresentedNotExcused, NotPresentedButExcused]
                // and windows 2 and 5, only index 0 counts toward notPresNotExc (index 2 falls
                // outside 2), giving 1, and index 3 gives notPresButExc 1.
                for (int i = 0; i < presenceStateIds.Length; i++)
                {
                    // A null state id is skipped but still uses up its position in the window.
                    if (presenceStateIds[i].HasValue)
                    {
                        var state = PresenceConstants.GetPresenceStateById(presenceStateIds[i].Value.ToString());
                        if (state == PresenceState.NotPresentedNotExcused && i < patientPresenceSetup.NotPresNotExcAmountLastApps)
                            notPresNotExc++;
                        if (state == PresenceState.NotPresentedButExcused && i < patientPresenceSetup.NotPresButExcAmountLastApps)
                            notPresButExc++;
                    }
                }
                // Each flag is set when its count reaches the configured minimum, or the constant
                // if none is configured. The comparison is >=, so a minimum of zero sets the flag
                // even with no absences.
                return new PatientPresence
                {
                    PatientAisID = patid,
                    HasPoorPresenceNotPresentedNotExcused = notPresNotExc >= (conf.NotPresNotExcMinAmountOfAbsences ?? PresenceConstants.NOT_PRES_NOT_EXC_MIN_AMOUNT),
                    HasPoorPresenceNotPresentedButExcused = notPresButExc >= (conf.NotPresButExcMinAmountOfAbsences ?? PresenceConstants.NOT_PRES_BUT_EXC_MIN_AMOUNT)
                };
            }
        }

        /// <summary>
        /// One row per appointment: the patient key the records are grouped by, and a nullable
        /// presence state id.
        /// </summary>
        private class PresenceInfo
        {
            internal string PatientAisId;
            internal Guid? PresenceStateId;
        }

        /// <summary>
        /// The switch name is the lowercased class name, and its default value "1" leaves it
        /// enabled unless configuration overrides it. The Data and Verbose switches default to "0".
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DataManagerServerRaw).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DataManagerServerRaw).ToString(), "1");
        private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(DataManagerServerRaw).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(DataManagerServerRaw).ToString() + " Data", "0");
        private static BooleanSwitch ssIntfVerbose = new BooleanSwitch(typeof(DataManagerServerRaw).Name.ToLowerInvariant() + "Verbose", "Protokoluje rozhranni " + typeof(DataManagerServerRaw).ToString() + " Verbose", "0");

        /// <summary>
        /// Expects row i laid out as id, type, start date, end date, all-day flag, start time, end
        /// time, note, colour. Enum columns are parsed case-insensitively.
        /// </summary>
        private WHExceptionDef ParseWHException(object[,] res, int i)
        {
            var exception = new WHExceptionDef
            {
                Id = (Guid)res[i, 0],
                Type = (WHExceptionType)Enum.Parse(typeof(WHExceptionType), (string)res[i, 1], true),
                StartDate = (DateTime)res[i, 2],
                EndDate = (DateTime)res[i, 3],
                IsAllDay = (bool)res[i, 4]
            };
            // All-day exceptions leave StartTime and EndTime at their defaults, so the time
            // columns are parsed only for timed exceptions.
            if (!exception.IsAllDay)
            {
                exception.StartTime = TimeSpan.Parse((string)res[i, 5]);
                exception.EndTime = TimeSpan.Parse((string)res[i, 6]);
            }
            // A database null note becomes an empty string, so callers never see DBNull or null
            // here.
            if (res[i, 7] == DBNull.Value)
                exception.Note = string.Empty;
            else
                exception.Note = (string)res[i, 7];
            exception.Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)res[i, 8], true);
            return exception;
        }

        private void RevokeWHByWHException(WHExceptionDef wHExceptionDef, PlanningSource[] sources)
        {
            var uniqueAffectedSources = new List<Guid>();
            // An institution-wide exception affects every source passed in. Otherwise it affects
            // only the exception's own sources, and a null Sources list revokes nothing.
            if (wHExceptionDef.Type == WHExceptionType.ALL_INSTITUTION)
            {
                uniqueAffectedSources.AddRange(sources.Select(item => item.Id).ToArray());
            }
            else if (wHExceptionDef.Sources != null)
            {
                uniqueAffectedSources.AddRange(wHExceptionDef.Sources.Select(item => item.Id).ToArray());
            }
            foreach (var item in uniqueAffectedSources)
            {
                // Days run inclusively from StartDate to EndDate. From the 1st to the 3rd gives
                // three revocations per source. An EndDate before StartDate gives none.
                for (DateTime t = wHExceptionDef.StartDate; t <= wHExceptionDef.EndDate; t = t.AddDays(1))
                {
                    cache.RevokeWorkingHours(new DateSegmentRef(item, t));
                }
            }
        }

        private void RevokeWHExceptions(WHExceptionDef whexception, PlanningSource[] sources)
        {
            if (whexception.Type == WHExceptionType.ALL_INSTITUTION)
            {
                // An institution-wide exception clears the whole exception cache, so the
                // per-source revocations below are not needed and are skipped by the return.
                cache.RevokeAllWHExceptions();
                return;
            }
            // Otherwise only the cache entries of the sources passed in are revoked.
            foreach (var source in sources)
            {
                cache.RevokeWHExceptionBySource(source.Id);
            }
            cache.RevokeWHExceptionBySource(Guid.Empty);
        }
    }
}
