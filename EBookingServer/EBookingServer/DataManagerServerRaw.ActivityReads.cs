/*
 * Reads booking configuration from the database through the shared connection `con` and turns the
 * result rows into contract objects: ES activities, global activities, activity groups, day
 * definitions, user activities, user working-hours info, holidays and manifest values. Most
 * readers first check that their table exists and return an empty array, null or an empty string
 * when it does not. Several readers link rows to objects the caller loaded earlier, matched by ID,
 * so callers load in order: ES activities, then global activities, then activity groups, and only
 * then the day definitions and user activities that refer to them. Entry and exit trace lines,
 * stamped with time and managed thread id, bracket most methods when the `ssIntf` switch (or
 * `ssIntfData` for the manifest) is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using cz.valvivex.com.EBooking;
using EbookingContract.ESERVICES;

namespace EBookingServer {
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw {
        #region Methods

        /// <summary>
        /// Builds the day definitions of one rule from a left join of definitions with their
        /// segments, grouping segment rows by the pair (definition id, day type); the variable
        /// `ruleId` actually holds the definition id from column 1. Segment rows are grouped in a
        /// dictionary and emitted after the loop, while definitions with no segment are enqueued at
        /// once, so they come first. Example: rows (D1, Monday, S1), (D1, Monday, S2), (D2,
        /// Tuesday, no segment) give D2 with an empty array, then D1 with [S1, S2]. The groups in
        /// `activityGroups` must already be loaded.
        /// </summary>
        public DayDefinition[] GetDaysDefinitionsByRuleId(Guid ruleID, ActivityGroup[] activityGroups) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetDaysDefinitionsByRuleId|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<DayDefinition>();
            // Without the definitions table the method returns an empty array rather than failing.
            if (con.Database.Schema.ExistsTable("wh_day_definitions")) {
                // The order here fixes the indices read below: 0 day type, 1 definition id, 2
                // segment id, 3 activity group id, 4 start, 5 end, 6 segment type, 7 colour.
                string[] tableColumns = new string[] { "wh_day_definitions.day_type", "wh_day_definitions.id", "wh_day_segments.id", "global_activity_group_id",
                "start_time", "end_time", "type", "color" };
                string tableName = "wh_day_definitions LEFT OUTER JOIN wh_day_segments ON wh_day_definitions.id = wh_day_segments.day_def_id";
                string whereClause = "rule_id = @ruleid";
                // Values are bound by position, so `ruleID` in the values array pairs with this
                // single name; the `:Guid` suffix is written the same way on other Guid parameters
                // in this file.
                string[] parameters = new string[] { "@ruleid:Guid" };
                var results = con.Query("SELECT " + string.Join(", ", tableColumns) + " FROM " + tableName + " WHERE " + whereClause, parameters, new object[] { ruleID });
                Dictionary<Tuple<Guid, DayOfWeekInIdentifier>, Queue<DaySegmentDef>> dayDefinitions = new Dictionary<Tuple<Guid, DayOfWeekInIdentifier>, Queue<DaySegmentDef>>();
                for (int i = 0; i < results.GetLength(0); i++) {
                    // Day type is stored as the enum member name; Enum.Parse throws
                    // ArgumentException for text that names no member, which aborts the whole
                    // read.
                    var dayType = (DayOfWeekInIdentifier)Enum.Parse(typeof(DayOfWeekInIdentifier), (string)results[i, 0]);
                    var ruleId = (Guid)results[i, 1];
                    // A DBNull segment id means the outer join found no segment row for this
                    // definition.
                    if (results[i, 2] != DBNull.Value) {
                        var daySegmentId = (Guid)results[i, 2];
                        var activityGroupId = (Guid)results[i, 3];
                        // Left null when the group id is not in the array passed in; the segment
                        // is then kept with no primary group.
                        var activityGroup = activityGroups.Where(ag => ag.GroupID == activityGroupId).FirstOrDefault();
                        // Times are stored as text and parsed, so "08:30" becomes 8 h 30 min; text
                        // TimeSpan cannot parse throws FormatException.
                        var starTime = TimeSpan.Parse((string)results[i, 4]);
                        var endTime = TimeSpan.Parse((string)results[i, 5]);
                        var segmentType = (TimeSegmentType)Enum.Parse(typeof(TimeSegmentType), (string)results[i, 6]);
                        var face = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)results[i, 7]);
                        Queue<DaySegmentDef> dayQueque;
                        // Tuple equality compares its items, so every row with the same definition
                        // id and day type reaches the same queue.
                        var key = Tuple.Create(ruleId, dayType);
                        if (!dayDefinitions.TryGetValue(key, out dayQueque)) {
                            dayQueque = new Queue<DaySegmentDef>();
                            dayDefinitions.Add(key, dayQueque);
                        }

                        // Segments keep the order in which the query returned them, since no ORDER
                        // BY is given.
                        var sd = new DaySegmentDef(daySegmentId, starTime, endTime, segmentType, face);
                        sd.PrimaryActivityGroup = activityGroup;
                        dayQueque.Enqueue(sd);
                    } else queue.Enqueue(new DayDefinition(ruleId, dayType, new DaySegmentDef[0]));
                }

                // Each grouped key becomes one DayDefinition carrying all of its collected
                // segments.
                foreach (var kvp in dayDefinitions) queue.Enqueue(new DayDefinition(kvp.Key.Item1, kvp.Key.Item2, kvp.Value.ToArray()));
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetDaysDefinitionsByRuleId|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // ToArray keeps the enqueue order: segmentless definitions first, then the grouped
            // ones.
            return queue.ToArray();
        }

        /// <summary>
        /// Returns every ES activity with no filter on IsEnabled, so disabled ones are included; an
        /// empty array when the table is missing.
        /// </summary>
        public EsActivityDef[] GetEsActivities() {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetEsActivities|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<EsActivityDef>();
            if (con.Database.Schema.ExistsTable("wh_es_activities")) {
                var tableName = "wh_es_activities";
                // The column list must yield id, label and enabled flag at positions 0, 1 and 2,
                // as the casts below assume.
                string[] tableColumns = EsActivityDef.GetTableDescription();
                // No WHERE clause, so empty name and value arrays are passed.
                var results = con.Query("SELECT " + string.Join(", ", tableColumns) + " FROM " + tableName, new string[0], new object[0]);
                for (int i = 0; i < results.GetLength(0); i++) {
                    var esAct = new EsActivityDef {
                        ID = (Guid)results[i, 0],
                        Label = (string)results[i, 1],
                        IsEnabled = (bool)results[i, 2]
                    };

                    queue.Enqueue(esAct);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetEsActivities|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Looks up a single ES activity by id; returns null when the table is missing or `con.Get`
        /// reports no match.
        /// </summary>
        public EsActivityDef GetEsActivity(Guid esActId) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetEsActivity|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), esActId.ToString("d")));
            EsActivityDef esAct = null;
            if (con.Database.Schema.ExistsTable("wh_es_activities")) {
                var tableName = "wh_es_activities";
                string[] columns;
                columns = EsActivityDef.GetTableDescription();
                // Slot 0 carries the id to look up and the remaining slots are left null; when Get
                // returns true the three slots are read back as id, label and enabled flag.
                var attributes = new object[] { esActId, null, null };
                if (con.Get(tableName, columns, ref attributes))
                    esAct = new EsActivityDef() {
                        ID = (Guid)attributes[0],
                        Label = (string)attributes[1],
                        IsEnabled = (bool)attributes[2]
                    };
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetEsActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return esAct;
        }

        /// <summary>
        /// Reads all global activities that are not canceled, each joined with its link to an ES
        /// activity. The left join gives one row per link, so an activity linked to two ES
        /// activities yields two GlobalActivityDef objects with the same ID, and an unlinked one
        /// yields a single object with EsActivity unset.
        /// </summary>
        public GlobalActivityDef[] GetGlobalActivities(EsActivityDef[] esActivities) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetGlobalActivities|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<GlobalActivityDef>();
            if (con.Database.Schema.ExistsTable("wh_global_activities")) {
                string tableName = "wh_global_activities LEFT OUTER JOIN wh_global_activities_es_activities ON wh_global_activities.id = wh_global_activities_es_activities.global_activity_id";
                string whereClause = "state != @state";
                string[] parameters = new string[] { "@state" };
                // `es_activity_id` is appended after the description columns, which puts it at
                // index 8.
                string tableColumns = string.Join(", ", GlobalActivityDef.GetTableDescription()) + ", es_activity_id";

                // ActivityState.CANCELED is bound to `@state` so that canceled rows are excluded.
                var ga_results = con.Query("SELECT " + tableColumns + " FROM " + tableName + " WHERE " + whereClause, parameters, new object[] { ActivityState.CANCELED });
                for (int i = 0; i < ga_results.GetLength(0); i++) {
                    var ga = new GlobalActivityDef();
                    ga.ID = (Guid)ga_results[i, 0];
                    ga.Label = (string)ga_results[i, 1];
                    // Unboxing with (int) needs the stored value to be exactly an int; a value of
                    // any other numeric type throws InvalidCastException.
                    ga.RecommendedDuration = (int)ga_results[i, 2];
                    ga.Note = (string)ga_results[i, 3];
                    ga.State = (ActivityState)Enum.Parse(typeof(ActivityState), (string)ga_results[i, 4]);
                    ga.Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)ga_results[i, 5]);
                    ga.IsNoPatEvent = (bool)ga_results[i, 6];
                    ga.ColorEvent = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)ga_results[i, 7]);
                    // DBNull here means the activity has no row in the link table.
                    if (ga_results[i, 8] != DBNull.Value) {
                        var esId = (Guid)ga_results[i, 8];
                        // Resolved against the caller's ES activities; null when the id is not
                        // among them.
                        ga.EsActivity = esActivities.Where(esact => esact.ID == esId).FirstOrDefault();
                    }
                    queue.Enqueue(ga);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetGlobalActivities|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Returns the non-canceled global activities linked to one ES activity, each pointing back
        /// to the object passed in. A null argument or a missing link table gives an empty array.
        /// </summary>
        public GlobalActivityDef[] GetGlobalActivitiesByEsActivity(EsActivityDef esActivity) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetGlobalActivitiesByEsActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<GlobalActivityDef>();
            // Casting to object makes this a plain reference check that bypasses any == operator
            // EsActivityDef may define.
            if (((object)esActivity != null) && (con.Database.Schema.ExistsTable("wh_global_activities_es_activities"))) {
                // The ES activity filter sits in the inner join's ON clause, so only linked rows
                // for that id survive the join.
                string tableName = "wh_global_activities_es_activities JOIN wh_global_activities ON wh_global_activities_es_activities.global_activity_id = wh_global_activities.id AND es_activity_id = @esactid";
                string whereClause = "state != @state";
                string[] parameters = new string[] { "@esactid:Guid", "@state" };
                string[] tableColumns = GlobalActivityDef.GetTableDescription();

                // Values line up with the names by position: the ES activity id for `@esactid`,
                // CANCELED for `@state`.
                var ga_results = con.Query("SELECT " + string.Join(", ", tableColumns) + " FROM " + tableName + " WHERE " + whereClause, parameters, new object[] { esActivity.ID, ActivityState.CANCELED });
                for (int i = 0; i < ga_results.GetLength(0); i++) {
                    var ga = new GlobalActivityDef();
                    ga.ID = (Guid)ga_results[i, 0];
                    ga.Label = (string)ga_results[i, 1];
                    ga.RecommendedDuration = (int)ga_results[i, 2];
                    ga.Note = (string)ga_results[i, 3];
                    ga.State = (ActivityState)Enum.Parse(typeof(ActivityState), (string)ga_results[i, 4]);
                    ga.Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)ga_results[i, 5]);
                    ga.IsNoPatEvent = (bool)ga_results[i, 6];
                    ga.ColorEvent = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)ga_results[i, 7]);
                    ga.EsActivity = esActivity;
                    queue.Enqueue(ga);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetGlobalActivitiesByEsActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Loads global activities by explicit ids. Unlike the two readers above it applies no
        /// state filter, so canceled activities are returned too, and EsActivity is never set. A
        /// null or empty id array gives an empty array without querying.
        /// </summary>
        public GlobalActivityDef[] GetGlobalActivitiesByIds(Guid[] globalActIds) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetGlobalActivitiesByIds|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<GlobalActivityDef>();
            if (((globalActIds != null) && (globalActIds.Length > 0)) && (con.Database.Schema.ExistsTable("wh_global_activities"))) {
                // Each Guid is formatted with its default hyphenated form and wrapped in quotes,
                // e.g. two ids give "'…','…'" for the IN list; an id repeated in the input still
                // matches its row only once.
                var queryStringBuilder = string.Join(",", globalActIds.Select(x => string.Format("'{0}'", x)).ToArray());

                string tableColumns = string.Join(", ", GlobalActivityDef.GetTableDescription());
                string query = string.Format("SELECT {0} FROM wh_global_activities WHERE id IN  ({1})", tableColumns, queryStringBuilder);
                var ga_results = con.Query(query, new string[0], new object[0]);
                for (int i = 0; i < ga_results.GetLength(0); i++) {
                    var ga = new GlobalActivityDef();
                    ga.ID = (Guid)ga_results[i, 0];
                    ga.Label = (string)ga_results[i, 1];
                    ga.RecommendedDuration = (int)ga_results[i, 2];
                    ga.Note = (string)ga_results[i, 3];
                    ga.State = (ActivityState)Enum.Parse(typeof(ActivityState), (string)ga_results[i, 4]);
                    ga.Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)ga_results[i, 5]);
                    ga.IsNoPatEvent = (bool)ga_results[i, 6];
                    ga.ColorEvent = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), (string)ga_results[i, 7]);
                    queue.Enqueue(ga);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetGlobalActivitiesByIds|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Builds activity groups keyed by (group id, label) from a left join of groups with their
        /// member links; a null label becomes an empty string. Links to activities missing from
        /// `globalActivities` are dropped, and a group whose links all point to such activities is
        /// not emitted at all, since only a row with no link creates an empty group. Example: G1
        /// linked to A (known) and B (unknown) gives G1 [A]; G2 with no links gives G2 []; G3
        /// linked only to B is absent.
        /// </summary>
        public ActivityGroup[] GetGlobalActivityGroups(GlobalActivityDef[] globalActivities) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserActivityGroups|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new List<ActivityGroup>();
            if (con.Database.Schema.ExistsTable("wh_activity_groups")) {
                string tableName = "wh_activity_groups LEFT OUTER JOIN wh_activity_groups_global_activities ON wh_activity_groups.id = wh_activity_groups_global_activities.activity_group_id";
                string[] parameters = new string[0];
                // Index 0 is the group id, 1 the member activity id (DBNull when the group has no
                // links) and 2 the label.
                string[] tableColumns = new string[] { "wh_activity_groups.id", "global_activity_id", "wh_activity_groups.label" };
                var ag_results = con.Query("SELECT " + string.Join(", ", tableColumns) + " FROM " + tableName, parameters, new object[0]);
                Dictionary<Tuple<Guid, string>, Queue<GlobalActivityDef>> activityGroups = new Dictionary<Tuple<Guid, string>, Queue<GlobalActivityDef>>();
                for (int i = 0; i < ag_results.GetLength(0); i++) {
                    var groupId = (Guid)ag_results[i, 0];
                    var groupLabel = (ag_results[i, 2] != DBNull.Value) ? ((string)ag_results[i, 2]) : String.Empty;
                    // The label is part of the key, so two rows with the same group id and
                    // different labels form separate groups.
                    var key = Tuple.Create(groupId, groupLabel);
                    if (ag_results[i, 1] != DBNull.Value) {
                        var activityID = (Guid)ag_results[i, 1];
                        var activty = globalActivities.Where(ua => ua.ID == activityID).FirstOrDefault();
                        if ((object)activty != null) {
                            // An existing entry gets the activity appended; otherwise a new queue
                            // is started with it.
                            if (activityGroups.ContainsKey(key)) {
                                Queue<GlobalActivityDef> activitiesDef;
                                if (activityGroups.TryGetValue(key, out activitiesDef)) {
                                    activitiesDef.Enqueue(activty);
                                }
                            }
                            else {
                                var ga_queue = new Queue<GlobalActivityDef>();
                                ga_queue.Enqueue(activty);
                                activityGroups.Add(key, ga_queue);
                            }
                        }
                    }
                    else {
                        // Only adds an empty entry, so a group already filled by earlier rows
                        // keeps its activities.
                        if (!activityGroups.ContainsKey(key)) {
                            Queue<GlobalActivityDef> activitiesDef = new Queue<GlobalActivityDef>();
                            activityGroups.Add(key, activitiesDef);
                        }
                    }
                }

                // Each key becomes one ActivityGroup, with members in the order their rows
                // arrived.
                foreach (var kvp in activityGroups) {
                    var actGrp = new ActivityGroup();
                    actGrp.GroupID = kvp.Key.Item1;
                    actGrp.Label = kvp.Key.Item2;
                    actGrp.Activities = kvp.Value.ToArray();
                    queue.Add(actGrp);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetUserActivityGroups|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Returns the holidays of one institution ordered by date; unlike the other readers it
        /// neither checks that the table exists nor writes trace lines.
        /// </summary>
        public List<Holiday> GetHolidaysFromDb(string vxinstitutionId) {
            List<Holiday> holidays = new List<Holiday>();
            // One buffer sized from the Holiday column description is refilled for every row; the
            // loop below copies as many values as the query returns (three), so a longer
            // description leaves trailing slots null and a shorter one throws
            // IndexOutOfRangeException.
            object[] attrVals = new object[Holiday.GetTableDescription().Length];
            var table = con.Query("SELECT vxinstitutionid, date, name FROM holidays WHERE vxinstitutionid=@id order by date", new string[] { "@id" }, new object[] { vxinstitutionId });
            for (int i = 0; i < table.GetLength(0); i++) {
                for (int j = 0; j < table.GetLength(1); j++)
                    attrVals[j] = table[i, j];

                holidays.Add(new Holiday(attrVals));
            }
            return holidays;
        }

        /// <summary>
        /// Returns the non-canceled activities owned by one user, each linked to its global
        /// activity from the array passed in, or null when that id is not in it.
        /// </summary>
        public UserActivityDef[] GetUserActivities(string userid, GlobalActivityDef[] globalActivities) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserActivities|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<UserActivityDef>();
            if (con.Database.Schema.ExistsTable("wh_user_activities")) {
                var tableName = "wh_user_activities";
                string[] columns;
                // The column order must give id, global activity id, owner, label, duration, note
                // and state at indices 0 to 6.
                columns = UserActivityDef.GetTableDescription();
                string whereClause = "user_id = @userid AND state != @state";
                string[] parameters = new string[] { "@userid", "@state" };
                var ua_results = con.Query("SELECT " + string.Join(", ", columns) + " FROM " + tableName + " WHERE " + whereClause, parameters, new object[] { userid, ActivityState.CANCELED});
                for (int i = 0; i < ua_results.GetLength(0); i++) {
                    var ua = new UserActivityDef();
                    ua.ID = (Guid)ua_results[i, 0];
                    Guid globalActID = (Guid)ua_results[i, 1];
                    ua.GlobalActivity = globalActivities.Where(ga => ga.ID == globalActID).FirstOrDefault();
                    ua.OwnerUserID = (string)ua_results[i, 2];
                    ua.Label = (string)ua_results[i, 3];
                    ua.Duration = (int)ua_results[i, 4];
                    ua.Note = (string)ua_results[i, 5];
                    ua.State = (ActivityState)Enum.Parse(typeof(ActivityState), (string)ua_results[i, 6]);
                    queue.Enqueue(ua);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetUserActivities|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Returns every user activity built on one global activity. There is no state filter here,
        /// so canceled ones are included, and column 1 is skipped, leaving GlobalActivity unset.
        /// Guid.Empty or a missing table gives an empty array.
        /// </summary>
        public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserActivitiesByGlobalActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<UserActivityDef>();
            if ((globalActId != Guid.Empty) && (con.Database.Schema.ExistsTable("wh_user_activities"))) {
                var tableName = "wh_user_activities";
                var columns = UserActivityDef.GetTableDescription();
                var whereClause = "global_activity_id = @globalid";
                var parameters = new string[] { "@globalid:Guid" };
                var ua_results = con.Query("SELECT " + string.Join(", ", columns) + " FROM " + tableName + " WHERE " + whereClause, parameters, new object [] { globalActId });
                
                for (int i = 0; i < ua_results.GetLength(0); i++) {
                    var ua = new UserActivityDef();
                    ua.ID = (Guid)ua_results[i, 0];
                    ua.OwnerUserID = (string)ua_results[i, 2];
                    ua.Label = (string)ua_results[i, 3];
                    ua.Duration = (int)ua_results[i, 4];
                    ua.Note = (string)ua_results[i, 5];
                    ua.State = (ActivityState)Enum.Parse(typeof(ActivityState), (string)ua_results[i, 6]);
                    queue.Enqueue(ua);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetGlobalActivitiesByEsActivity|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Pairs each stored working-hours text with a user from the array passed in. The stored id
        /// is compared with AisId.ToString(), so the two must match as strings exactly. Rows whose
        /// user is not in the array are dropped, and when several users share one id string the
        /// first one wins.
        /// </summary>
        public UserWHInfoDef[] GetUserWHInfo(User[] users) {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserWHInfo|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            var queue = new Queue<UserWHInfoDef>();
            if (con.Database.Schema.ExistsTable("wh_user_info")) {
                var tableName = "wh_user_info";
                string[] tableColumns;
                tableColumns = UserWHInfoDef.GetTableDescription();
                var userInfo_results = con.Query("SELECT " + string.Join(", ", tableColumns) + " FROM " + tableName, new string[0], new object[0]);
                for (int i = 0; i < userInfo_results.GetLength(0); i++) {
                    var userID = (string)userInfo_results[i, 0];
                    // Linear search for each row, so the cost grows with rows times users.
                    var user = users.FirstOrDefault(u => u.AisId.ToString() == userID);
                    if ((object)user != null) {
                        var userInfo = (string)userInfo_results[i, 1];
                        queue.Enqueue(new UserWHInfoDef(user, userInfo));
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetUserWHInfo|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return queue.ToArray();
        }

        /// <summary>
        /// Reads one value by property name from the manifest key/value table; returns an empty
        /// string when `con.Get` finds no row. It does not check that the table exists, and the
        /// exit trace logs the value returned.
        /// </summary>
        public string GetValueFromManifest(string propertyname){
            Trace.WriteLineIf(ssIntfData.Enabled, String.Format("[{0}]|+GetValueFromManifest|{1}|{2}", ssIntfData.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), propertyname));
            string[] columns = new string[] {
                    "property",
                    "value"
                };
            // Slot 0 is the lookup key; slot 1 is filled with the value when Get succeeds.
            object[] attributes = new object[] {
                    propertyname,
                    null
                };

            string selectedValue = string.Empty;
            if (con.Get("manifest", columns, ref attributes))
                selectedValue = (string)attributes[1];

            Trace.WriteLineIf(ssIntfData.Enabled, String.Format("[{0}]|-GetValueFromManifest|{1}|{2}", ssIntfData.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), selectedValue));
            return selectedValue;
        }

        #endregion //Methods
    }
}
