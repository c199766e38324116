/*
 * Reads and writes working-hours configuration (rules, day definitions, activity groups, global,
 * ES and ClickDoc activities, user-calendar links), plus a few appointment and print-template
 * details, through the shared connection con. After a write, the code revokes the matching cache
 * entries so later reads load fresh data. Deletes cascade through the methods: DeleteWHRule calls
 * DeleteDayDefinition for each day, which calls DeleteActivityGroup for each segment's group, and
 * link rows are removed before the rows they point to. Reads turn the object[,] grids returned by
 * con.Query into definition objects by column position. Most methods write a Trace line on entry
 * and exit when ssIntf.Enabled is set.
 */
using cz.valvivex.com.EBooking;
using MSQL;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;

namespace EBookingServer
{
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        #region Interface implementation

        #region IDataManagerServerRaw

        /// <summary>
        /// Fetches presence data for all the given appointments in one lookup and keys it by
        /// appointment id. ToDictionary throws if the lookup returns the same id twice.
        /// Appointments with no entry keep their current PresenceState and PresenceStateDate.
        /// </summary>
        private void UpdateAppointmentPresence(Appointment[] appointments)
        {
            var appointmentIds = appointments.Select(appointment => appointment.Id).ToArray();
            var appointmentPresences = GetAppointmentPresences(con, appointmentIds).ToDictionary(appointmentPresence => appointmentPresence.Key, appointmentPresence => appointmentPresence.Value);

            foreach (var appointment in appointments)
            {
                if (appointmentPresences.TryGetValue(appointment.Id, out var presenceStateCrate))
                {
                    appointment.PresenceState = presenceStateCrate.PresenceState;
                    // The date is overwritten only when one is stored, so a null date leaves the
                    // earlier PresenceStateDate in place while the state itself is still updated.
                    if (presenceStateCrate.PresenceStateDate != null)
                    {
                        appointment.PresenceStateDate = (DateTime)presenceStateCrate.PresenceStateDate;
                    }
                }
            }
        }
        /// <summary>
        /// When the lookup returns null, no appointment is touched. Otherwise every appointment is
        /// set: ids found in the dictionary take the stored flag, and ids not found get false. For
        /// example, with ids A and B and a result holding only A=true, A becomes true and B becomes
        /// false.
        /// </summary>
        private void UpdateAppointmentParticipationConfirmed(Appointment[] appointments)
        {
            var appointmentIds = appointments.Select(appointment => appointment.Id).ToArray();
            var appointmentParticipationConfirmeds = GetAppointmentParticipationConfirmed(con, appointmentIds);
            if (appointmentParticipationConfirmeds != null)
            {
                foreach (var appointment in appointments)
                {
                    appointment.ParticipationConfirmed = appointmentParticipationConfirmeds.TryGetValue(appointment.Id, out var PresenceStateCrate) && PresenceStateCrate;
                }
            }
        }

        /// <summary>
        /// Keeps two kinds of favourite rows per print type: a global one with an empty comp_name,
        /// and one per computer keyed by loginInfo.CompName.
        /// </summary>
        private void SetPrintTemplateFavourite(PrintTemplate template)
        {
            if (template.IsFavouriteGlobally)
            {
                // The delete filters only on print_type, so it removes every favourite row of this
                // type, including per-computer rows, before the single global row is inserted.
                var sql = "DELETE FROM print_templates_favourites WHERE print_type = @printtype";
                _ = con.Query(sql, new string[] { "@printtype:string" }, new object[] { template.Type.ToString() });
                var cols = new string[] { "id", "print_type", "template_id", "comp_name" };
                var objs = new object[] { Guid.NewGuid(), template.Type, template.ID, string.Empty };
                _ = con.Set("print_templates_favourites", cols, objs);
            }

            if (template.IsFavouriteOnComputer)
            {
                // A computer-level favourite is inserted when this computer has none for the type,
                // and otherwise the existing row is repointed to this template.
                if (GetFavouritePrintTemplateID(template.Type, loginInfo.CompName) == null)
                {
                        var cols = new string[] { "id", "print_type", "template_id", "comp_name" };
                        var objs = new object[] { Guid.NewGuid(), template.Type, template.ID, loginInfo.CompName };
                        _ = con.Set("print_templates_favourites", cols, objs);
                }
                else
                {
                    var sql = "UPDATE  print_templates_favourites SET template_id = @templateid WHERE print_type = @printtype AND comp_name = @compname";
                    _ = con.Query(sql,
                        new string[] { "@templateid:Guid", "@printtype:string", "@compname:string" },
                        new object[] { template.ID, template.Type.ToString(), loginInfo.CompName });
                }
            }
            else
            {
                // When the template is not marked for this computer, the row is removed only if it
                // points to this template. Unmarking one template therefore leaves another
                // template's computer favourite in place.
                var templateid = GetFavouritePrintTemplateID(template.Type, loginInfo.CompName);
                if (templateid != null && templateid == template.ID)
                {
                    var sql = "DELETE FROM print_templates_favourites WHERE print_type = @printtype AND comp_name = @compname";
                    _ = con.Query(sql,
                            new string[] { "@printtype:string", "@compname:string" },
                            new object[] { template.Type.ToString(), loginInfo.CompName });
                }
            }
        }

        /// <summary>
        /// Sets default empty XML config to DB if it's empty
        /// </summary>
        private void SetEmptyGlobalConfigToDb()
        {
            // Each trace line holds the display name, a '+' or '-' marker with the method name, an
            // ISO 8601 round-trip timestamp, 'R' with the managed thread id, and here the dbid.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEmptyGlobalConfigToDb|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{dbid}");

            // Inserts only when no config row exists for dbid, so an existing configuration is
            // never overwritten.
            if (!con.Exist("config", new string[] { "dbid" }, new object[] { dbid }))
            {
                var emptydoc = new XmlDocument();
                // With no resolver, the document never loads external resources.
                emptydoc.XmlResolver = null;
                var xr = emptydoc.AppendChild(emptydoc.CreateElement("config"));
                _ = xr.AppendChild(emptydoc.CreateElement("global"));
                // The stored text is the root element's markup, a config element wrapping an empty
                // global element.
                var emptyconfig = emptydoc.DocumentElement.OuterXml;
                // These are the values for the insert, in the same order as the column names
                // passed to Set.
                var wheres = new object[] { dbid, emptyconfig };
                _ = con.Set("config", new string[] { "dbid", "config" }, wheres);

                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|SetEmptyGlobalConfigToDb - Empty global config saved to DB|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{dbid}");
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEmptyGlobalConfigToDb|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Inserts the user-calendar link, then drops both the cached working-hours definition for
        /// that calendar and the cached calendar list for this dbid, so both are reloaded on the
        /// next read.
        /// </summary>
        public void AddCalendarToUserCalendars(string userid, Guid calenid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+AddCalendarToUserCalendars|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{userid}|{calenid.ToString("d")}");

            var cols = new string[] { "calendar_id", "user_id" };
            var vals = new object[] { calenid, userid };
            _ = con.Set("wh_users_calendars", cols, vals);
            cache.RevokeCalendarWHDefinition(calenid);
            cache.RevokeCalendars(dbid);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-AddCalendarToUserCalendars|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Gives the rule a fresh Guid and writes it using the column list from GetTableDescription
        /// and the values from CreateDbRecord, whose orders must match. The returned object carries
        /// the new id, and the calendar's cached definition is revoked.
        /// </summary>
        public WHRuleDef CreateWHRule(Guid calenidarID, string userID, DateTime startDate, WHRuleType type)
        {
            var newrule = new WHRuleDef(calenidarID, userID, Guid.NewGuid(), startDate, type);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+CreateWHRule|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{newrule.ToString()}");
            var cols = WHRuleDef.GetTableDescription();
            var vals = newrule.CreateDbRecord();
            _ = con.Set("wh_rules", cols, vals);
            cache.RevokeCalendarWHDefinition(newrule.CalendarId);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-CreateWHRule|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
            return newrule;
        }

        /// <summary>
        /// The group's activities are removed before the group row itself.
        /// </summary>
        public void DeleteActivityGroup(Guid groupid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteUserActivityGroup|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            DeleteAllActivitiesFromActivityGroup(groupid);

            var sql = "DELETE FROM wh_activity_groups WHERE id = @groupid";
            _ = con.Query(sql, new string[] { "@groupid:Guid" }, new object[] { groupid });

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteUserActivityGroup|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public void DeleteClickDocActivity(Guid clickDocActivityId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteClickDocActivity|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            // When the ClickDoc table is not in the schema, the method does nothing beyond
            // tracing.
            if (con.Database.Schema.ExistsTable("wh_clickdoc_activities"))
            {
                var vals = new object[] { clickDocActivityId };
                var cols = new string[] { "id" };
                _ = con.Delete("wh_clickdoc_activities", cols, vals);
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteClickDocActivity|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public void DeleteDayDefinition(Guid dayDefID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteDayDefinition|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            // The activity group ids are read before the segments are deleted, because they are
            // reachable only through those segment rows. The order is segments, then their groups,
            // then the day definition.
            var sql = "SELECT global_activity_group_id FROM wh_day_segments WHERE day_def_id = @daydefid";
            var res = con.Query(sql, new string[] { "@daydefid:Guid" }, new object[] { dayDefID });
            var activityIds = new Queue<Guid>();

            for (var i = 0; i < res.GetLength(0); i++)
            {
                // Expects each segment to reference a group; a DBNull value in this column would
                // fail the Guid cast.
                var activityGroupId = (Guid)res[i, 0];
                activityIds.Enqueue(activityGroupId);
            }

            sql = "DELETE FROM wh_day_segments WHERE day_def_id = @ddid";
            _ = con.Query(sql, new string[] { "@ddid:Guid" }, new object[] { dayDefID });

            foreach (var activityGroupId in activityIds)
            {
                DeleteActivityGroup(activityGroupId);
            }

            var cols = new string[] { "id" };
            var objs = new object[] { dayDefID };
            _ = con.Delete("wh_day_definitions", cols, objs);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteDayDefinition|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public void DeleteEsActivity(Guid esActivityID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteEsActivity|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            // cols and vals serve only the final delete. The link rows are removed first by the
            // query below.
            var cols = new string[] { "id" };
            var vals = new object[] { esActivityID };

            var sql = "DELETE FROM wh_global_activities_es_activities WHERE es_activity_id = @actid";
            _ = con.Query(sql, new string[] { "@actid:Guid" }, new object[] { esActivityID });

            _ = con.Delete("wh_es_activities", cols, vals);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteEsActivity|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Cascades in this order: user activities based on this global activity, references from
        /// ClickDoc activities, the group and ES link rows, and finally the activity row. It then
        /// revokes the global-activity cache for loginInfo.AisDbId. Unlike its neighbours, it
        /// writes no trace lines.
        /// </summary>
        public void DeleteGlobalActivity(Guid globalActivityID)
        {
            var userActivties = GetUserActivitiesByGlobalActivity(globalActivityID);

            foreach (var userActivity in userActivties)
            {
                DeleteUserActivity(userActivity);
            }

            var globalActivities = GetGlobalActivitiesByIds(new Guid[] { globalActivityID });
            // For an unknown id the ClickDoc step is skipped, but the deletes below still run and
            // simply match no rows.
            if (globalActivities.Length > 0)
            {
                var globalActivity = globalActivities.First();
                var clickDocActivities = GetClickDocActivityByGlobalActivity(globalActivity);

                foreach (var clickDocActivity in clickDocActivities)
                {
                    DeleteGlobalActivityRefFromClickDocActivity(clickDocActivity);
                }
            }

            var objs = new object[] { globalActivityID };

            var sql = "DELETE FROM wh_activity_groups_global_activities WHERE global_activity_id = @actid";
            _ = con.Query(sql, new string[] { "@actid:Guid" }, objs);

            sql = "DELETE FROM wh_global_activities_es_activities WHERE global_activity_id = @globalactid";
            _ = con.Query(sql, new string[] { "@globalactid:Guid" }, objs);

            sql = "DELETE FROM wh_global_activities WHERE id = @globalactid";
            _ = con.Query(sql, new string[] { "@globalactid:Guid" }, objs);

            cache.RevokeGlobalActivities(loginInfo.AisDbId);
        }

        public void DeleteUserActivity(Guid activityID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteUserActivity|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            // Looks the activity up by id and passes it to the overload that takes the activity
            // object.
            var userActivity = GetUserActivity(activityID);
            DeleteUserActivity(userActivity);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteUserActivity|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public void DeleteWHException(WHExceptionDef wHExceptionDef, PlanningSource[] sources)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWHException|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            // The exception's source rows are removed before the exception row. The caches are
            // revoked only after both deletes, using the definition and the sources the caller
            // passed.
            var cols = new string[] { "exception_id" };
            var objs = new object[] { wHExceptionDef.Id };
            var sql = "DELETE FROM wh_exceptions_sources WHERE exception_id = @whexcid";
            _ = con.Query(sql, new string[] { "@whexcid:Guid" }, objs);
            _ = con.Delete("wh_exceptions", cols, objs);

            RevokeWHByWHException(wHExceptionDef, sources);
            RevokeWHExceptions(wHExceptionDef, sources);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWHException|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public void DeleteWholeWorkingHours()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWholeWorkingHours|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|");

            // Clears all working-hours tables in one batch and removes the manifest property
            // 'wh_migrated'. Link and child tables are cleared before their parents. Unlike the
            // other queries here, the table names carry the ebooking schema.
            var sql = " delete from ebooking.wh_activity_groups_global_activities; " +
                        " delete from ebooking.wh_day_segments; " +
                        " delete from ebooking.wh_activity_groups; " +
                        " delete from ebooking.wh_day_definitions; " +
                        " delete from ebooking.wh_rules; " +
                        " delete from ebooking.wh_users_calendars; " +
                        " delete from ebooking.wh_global_activities_es_activities; " +
                        " delete from ebooking.wh_es_activities; " +
                        " delete from ebooking.wh_user_activities; " +
                        " delete from ebooking.wh_global_activities; " +
                        " delete from ebooking.manifest where property = 'wh_migrated';";

            _ = con.Query(sql, new string[0], new object[0]);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteWholeWorkingHours|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public void DeleteWHRule(Guid ruleId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWHRule|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            // An unknown rule id does nothing beyond tracing.
            var rule = GetWHRule(ruleId);
            if (rule != null)
            {
                try
                {
                    // Day definitions, and through them their segments and groups, are deleted
                    // before the rule row.
                    foreach (var dayDef in rule.DaysDefinitions)
                    {
                        DeleteDayDefinition(dayDef.ID);
                    }

                    var vals = new object[] { rule.Id };
                    var cols = new string[] { "id" };

                    _ = con.Delete("wh_rules", cols, vals);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                    // The rethrow keeps the original stack trace. Because of it, a failure skips
                    // the cache revocation below.
                    throw;
                }

                cache.RevokeCalendarWHDefinition(rule.CalendarId);
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWHRule|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        public TimeSegmentDef[] GetAllActiveTimeSegmentsFromAllCalendars()
        {
            var result = new Queue<TimeSegmentDef>();
            // Column names from TimeSegmentDef are prefixed with the working_hours table, so the
            // join returns only working-hours columns, in the order the TimeSegmentDef constructor
            // reads them.
            var cols = TimeSegmentDef.GetTableDescription().Select(columnName => "working_hours." + columnName).ToArray();
            // Only segments that are not canceled and belong to calendars that are not canceled
            // are returned. An empty result gives an empty array.
            var sql = "SELECT " + string.Join(",", cols) + " FROM ebooking.calendars " +
                      " JOIN ebooking.working_hours on ebooking.working_hours.calendar_id=ebooking.calendars.id " +
                      " WHERE ebooking.working_hours.canceled=false " +
                      " AND ebooking.calendars.canceled=false ";
            object[,] objs = con.Query(sql, new string[] { }, new object[] { });
            for (var i = 0; i < objs.GetLength(0); i++)
            {
                // Each row of the two-dimensional result is copied into its own one-dimensional
                // array for the constructor.
                var row = new object[objs.GetLength(1)];

                for (var j = 0; j < objs.GetLength(1); j++)
                {
                    row[j] = objs[i, j];
                }

                var item = new TimeSegmentDef(row);
                result.Enqueue(item);
            }
            return result.ToArray();
        }

        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId, DateTime historyPoint)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetCalendarWHDefinition|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{calendarId.ToString("d")}");

            var result = new CalendarWHDef();
            // The left join keeps users linked to the calendar who have no rules, which is why
            // rule_type may be null. ONE_DAY and ONE_WEEK rules are kept only when they start
            // after historyPoint, and rules of any other type are always kept. For example, a
            // ONE_WEEK rule starting on or before historyPoint is dropped.
            var sql = "SELECT wh_users_calendars.calendar_id, wh_users_calendars.user_id, wh_rules.id, wh_rules.start_date, wh_rules.rule_type " +
                      "FROM wh_users_calendars " +
                      "LEFT OUTER JOIN wh_rules ON wh_users_calendars.calendar_id = wh_rules.calendar_id AND wh_users_calendars.user_id  = wh_rules.user_id " +
                      "WHERE wh_users_calendars.calendar_id=@calId " +
                      "AND (wh_rules.rule_type NOT IN ('ONE_DAY','ONE_WEEK') OR (wh_rules.rule_type IN ('ONE_DAY','ONE_WEEK') AND wh_rules.start_date>@historypoint) OR (wh_rules.rule_type is null))";
            var res = con.Query(sql, new string[] { "@calId:Guid", "@historypoint:Date" }, new object[] { calendarId, historyPoint });

            // All activity groups are built once before the loop and shared by each rule's
            // day-definition lookup.
            var activityGroups = GetGlobalActivityGroups(GetGlobalActivities(GetEsActivities()));
            var userWHRules = new Dictionary<string, Queue<WHRuleDef>>();

            for (var i = 0; i < res.GetLength(0); i++)
            {
                var userID = (string)res[i, 1];
                WHRuleDef newRuleDef = null;

                // A DBNull rule id marks a user with no rules. That user still gets a key below,
                // with an empty rule array.
                if (res[i, 2] != DBNull.Value)
                {
                    var cId = (Guid)res[i, 0];
                    var uId = (string)res[i, 1];
                    var id = (Guid)res[i, 2];
                    var startDate = (DateTime)res[i, 3];
                    // The rule_type text must name a WHRuleType member; Enum.Parse throws on any
                    // other value.
                    var type = (WHRuleType)Enum.Parse(typeof(WHRuleType), (string)res[i, 4]);
                    newRuleDef = new WHRuleDef(cId, uId, id, startDate, type);
                    newRuleDef.DaysDefinitions = GetDaysDefinitionsByRuleId(id, activityGroups);
                }

                if (!userWHRules.ContainsKey(userID))
                {
                    userWHRules.Add(userID, new Queue<WHRuleDef>());
                }

                if (newRuleDef != null && userWHRules.TryGetValue(userID, out var userrules))
                {
                    userrules.Enqueue(newRuleDef);
                }
            }

            result.CalendarId = calendarId;
            // The queues become arrays, keeping the row order of the query for each user.
            var tempUsersWHRules = new Dictionary<string, WHRuleDef[]>();
            foreach (var userRulesPair in userWHRules)
            {
                tempUsersWHRules.Add(userRulesPair.Key, userRulesPair.Value.ToArray());
            }
            result.UsersWHRules = tempUsersWHRules;

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetCalendarWHDefinition|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
            return result;
        }

        public Guid[] GetCalendarWHDefinitionIDsByUser(string userid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetCalendarWHDefinitionIDsByUser|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{userid}");

            var calendarWHsIds = new Queue<Guid>();
            var sql = "SELECT calendar_id FROM wh_users_calendars WHERE user_id=@userid";
            // Unlike the other parameter specs, this one has no ':type' suffix.
            var res = con.Query(sql, new string[] { "@userid" }, new object[] { userid });
            for (var i = 0; i < res.GetLength(0); i++)
            {
                var newCalendarId = (Guid)res[i, 0];
                calendarWHsIds.Enqueue(newCalendarId);
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetCalendarWHDefinitionIDsByUser|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
            return calendarWHsIds.ToArray();
        }

        public ClickDocActivityDef[] GetClickDocActivities(GlobalActivityDef[] globalActivities)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetClickDocActivities|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|");

            var activities = new Queue<ClickDocActivityDef>();
            if (con.Database.Schema.ExistsTable("wh_clickdoc_activities"))
            {
                // The row is read by position, so GetTableDescription must list id, global
                // activity id, ClickDoc id, enabled flag and sync flag in that order.
                var selectColumns = string.Join(", ", ClickDocActivityDef.GetTableDescription());
                var sql = "SELECT " + selectColumns + " FROM wh_clickdoc_activities";
                var res = con.Query(sql, new string[] { }, new object[] { });
                for (var i = 0; i < res.GetLength(0); i++)
                {
                    var currentActivity = new ClickDocActivityDef();
                    currentActivity.ID = (Guid)res[i, 0];
                    // Convert.ToString turns DBNull into an empty string, so a missing global
                    // activity id becomes a null Guid?.
                    var globalActID = Convert.ToString(res[i, 1]) != string.Empty ? (Guid?)res[i, 1] : default(Guid?);
                    // Links to the matching entry in the array the caller passed. A null id, or an
                    // id not in that array, leaves GlobalActivity null.
                    currentActivity.GlobalActivity = globalActivities.Where(ga => ga.ID == globalActID).FirstOrDefault();
                    currentActivity.ClickDocID = (string)res[i, 2];
                    currentActivity.IsEnabled = (bool)res[i, 3];
                    currentActivity.IsSync = (bool)res[i, 4];
                    activities.Enqueue(currentActivity);
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetClickDocActivities|{string.Format(@"{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|");
            return activities.ToArray();
        }

        #endregion IDataManagerServerRaw

        #endregion Interface implementation
    }
}
