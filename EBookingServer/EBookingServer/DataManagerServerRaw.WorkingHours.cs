/*
 * Reads and writes the booking server's working-hours data through the shared connection `con`:
 * working-hour exceptions and their planning-source links, working-hour rules with their day
 * definitions and segments, activity groups and activities, manifest values and per-weekday time
 * segment definitions. Read paths query tables and rebuild contract objects, and
 * `GetWorkingHoursForDateSegmentRef` picks which stored definitions apply to one calendar date by
 * a fixed priority. Write paths assign a new Guid to records whose ID is `Guid.Empty`, write rows,
 * then rewrite link tables. Several of them then revoke entries in `cache`, so that cached
 * calendars, activities and manifest values are rebuilt from the new rows.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using EbookingContract.ESERVICES;
using valvivex.lib.service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MSQL;

namespace EBookingServer
{
    public partial class DataManagerServerRaw : IDataManagerChangeLog, IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
        /// <summary>
        /// Returns working-hour exceptions, newest StartDate first; `sources` maps a source id
        /// string to a PlanningSource and is used only to fill each exception's Sources. When
        /// `sourceIDfilter` is `Guid.Empty` every row is read. When it is
        /// `PlanningSource.ALL_ORG_WHEXC_ID` only institution-wide rows are read. Any other id
        /// returns exceptions linked to that source plus every institution-wide one. If the
        /// `wh_exceptions` table is missing, an empty array is returned and a trace line is
        /// written.
        /// </summary>
        public cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptions(Guid sourceIDfilter, Dictionary<string, PlanningSource> sources)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|+GetWHExceptions|{1}",
                                                ssIntfVerbose.DisplayName,
                                                string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            List<WHExceptionDef> whExceptions = new List<WHExceptionDef>();

            if (con.Database.Schema.ExistsTable("wh_exceptions"))
            {
                string sql = string.Empty;
                var param = new string[] { }; // used in query(..)
                var vals = new object[] { }; // used in query(..)
                // The same column list drives the SELECT and `ParseWHException`, which reads the
                // row columns in this order.
                string whExcColDesc = string.Join(", ", WHExceptionDef.GetTableDescription());
                if (sourceIDfilter == Guid.Empty)
                {
                    // get all
                    sql = "SELECT " + whExcColDesc + " FROM wh_exceptions";
                }
                else if (sourceIDfilter == PlanningSource.ALL_ORG_WHEXC_ID) // svátky pro všechny kalendáře vyřadím jinak přibudou dvakrát
                {
                    // get whexceptions
                    sql = "SELECT " + whExcColDesc + " FROM wh_exceptions WHERE exception_type = @typeAll";
                    param = new string[] { "@typeAll" };
                    vals = new object[] { WHExceptionType.ALL_INSTITUTION };
                }
                else
                {
                    // Columns are prefixed with the table name because the join brings in
                    // `wh_exceptions_sources`, which also has an `exception_id` column.
                    string whexseColDesc = "wh_exceptions." + string.Join(", wh_exceptions.", WHExceptionDef.GetTableDescription());
                    // get whexceptions by sourceIDfilter
                    sql = "SELECT " + whexseColDesc + " "
                        + "FROM wh_exceptions "
                        + "LEFT OUTER JOIN wh_exceptions_sources ON wh_exceptions.exception_id = wh_exceptions_sources.exception_id "
                        + " WHERE (wh_exceptions_sources.source_id = @sourceIDfilter OR wh_exceptions.exception_type = @typeAll)";
                    param = new string[] { "@sourceIDfilter", "@typeAll" };
                    vals = new object[] { sourceIDfilter, WHExceptionType.ALL_INSTITUTION };
                }
                // Result is a rows × columns array; a query that matches nothing yields zero rows,
                // and the loop below does not run.
                object[,] result = con.Query(sql, param, vals);
                for (int i = 0; i < result.GetLength(0); i++)
                {
                    var csj = ParseWHException(result, i);
                    Queue<PlanningSource> newPSources = new Queue<PlanningSource>();
                    
                    // Institution-wide exceptions have no link rows (`SetWHException` writes none
                    // for them), so they get the single all-organisation source instead of a
                    // lookup.
                    if (csj.Type != WHExceptionType.ALL_INSTITUTION)
                    {

                        #region připojím zdroje z dictionary k whexceptions

                        // One extra query per non-institution exception, so the cost grows with
                        // the number of rows returned above.
                        string sqlGetSourcesID = "select source_id from wh_exceptions_sources where exception_id = @excid";
                        object[,] PsourcesresultID = con.Query(sqlGetSourcesID,
                                    new string[] { "@excid:Guid" },
                                    new object[] { csj.Id });
                        for (int j = 0; j < PsourcesresultID.GetLength(0); j++)
                        {
                            string sid = Convert.ToString(PsourcesresultID[j, 0]);
                            PlanningSource addP;
                            // Linked source ids that are missing from `sources` are dropped
                            // silently, so the Sources array only contains sources the caller
                            // passed in.
                            if (sources.TryGetValue(sid, out addP))
                                newPSources.Enqueue(addP);
                        }
                        #endregion
                    }
                    else
                    {
                        newPSources.Enqueue(PlanningSource.GetAllOrgPlanningSource());
                    }
                    csj.Sources = newPSources.ToArray();
                    whExceptions.Add(csj);


                } // end for
            } // end if
            else
            {

                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|GetWHExceptions-Table wh_exceptions does not exists|{1}|",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntfVerbose.Enabled, string.Format("[{0}]|-GetWHExceptions|{1}",
                                                                                     ssIntfVerbose.DisplayName,
                                                                                     string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            // Sorted in memory after all rows are built, so the database row order does not
            // matter.
            return whExceptions.OrderByDescending(whexc => whexc.StartDate).ToArray();
        }

        /// <summary>
        /// Loads one rule by id, or returns null when `wh_rules` has no such row. `con.Get` takes
        /// the key in `values[0]` and fills the rest of the array in `GetTableDescription` column
        /// order. The casts below depend on that order: id, user id, secondary id, date, then the
        /// rule type stored as an enum name.
        /// </summary>
        public WHRuleDef GetWHRule(Guid ruleid)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetWHRule|{1}|{2}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ruleid.ToString("d")));

            WHRuleDef rule = null;

            object[] values = new object[WHRuleDef.GetTableDescription().Length];
            values[0] = ruleid;
            if (con.Get("wh_rules", WHRuleDef.GetTableDescription(), ref values))
            {
                Guid rid = (Guid)values[0], userId = (Guid)values[1];
                string UserSecondaryId = (string)values[2];
                // `Enum.Parse` throws if the stored type string is not a `WHRuleType` member name.
                rule = new WHRuleDef(userId,  UserSecondaryId, rid, (DateTime)values[3], (WHRuleType)Enum.Parse(typeof(WHRuleType), (string)values[4]));
                // The activity-group lookup is built once here and passed to every day definition,
                // rather than being rebuilt for each one.
                ActivityGroup[] globalActGroupsCache = GetGlobalActivityGroups(GetGlobalActivities(GetEsActivities()));

                rule.DaysDefinitions = GetDaysDefinitionsByRuleId(ruleid, globalActGroupsCache);
            }
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetWHRule|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return rule;
        }

        /// <summary>
        /// Returns the `user_id` of the rule, or an empty string when no rule with that id exists.
        /// </summary>
        public string GetWHRuleOwnerIDByRuleID(Guid ruleid)
        {
            string ownerId = string.Empty;
            object[] values = new object[] { ruleid, null };
            if (con.Get("wh_rules", new string[] { "id", "user_id" }, ref values))
            {
                ownerId = (string)values[1];
            }
            return ownerId;
        }



        /// <summary>
        /// Gathers the segments for every requested date into one queue, so the output follows the
        /// input order and, within each date, the order chosen by
        /// `GetWorkingHoursForDateSegmentRef`.
        /// </summary>
        public cz.valvivex.com.EBooking.TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments)
        {
            Queue<TimeSegment> result = new Queue<TimeSegment>();
            foreach (var item in dateSegments)
            {
                GetWorkingHoursForDateSegmentRef(item, result);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Loads the non-cancelled (when `validOnly` is true) `working_hours` rows for one calendar
        /// and weekday. `values` is used first as the lookup key: index 1 is the calendar id, 3 the
        /// weekday name and 12 the cancelled flag, so `validOnly = true` asks for `canceled =
        /// false`. It is then reused as the buffer for each row.
        /// </summary>
        public TimeSegmentDef[] GetWorkingHoursDefs(DayOfWeek day, Guid calenId, DateTime date, bool validOnly)
        {
            Queue<TimeSegmentDef> result = new Queue<TimeSegmentDef>();

            // get for day
            var TimeSegmentDefDesc = TimeSegmentDef.GetTableDescription();
            var values = new object[TimeSegmentDefDesc.Length];
            values[1] = calenId;
            values[3] = day.ToString();
            values[12] = !validOnly; // canceled

            // The three column names tell `NextVFirst` which positions of `values` to match on;
            // the other entries stay null.
            object[,] results = con.NextVFirst("working_hours", TimeSegmentDefDesc, values, 1024, new string[] { "calendar_id", "day_type", "canceled" });
            for (int i = 0; i < results.GetLength(0); i++)
            {
                for (int j = 0; j < results.GetLength(1); j++)
                {
                    // Copies one result row back into `values`, in `TimeSegmentDef` column order,
                    // before the definition is built from it.
                    values[j] = results[i, j];
                }
                TimeSegmentDef timeSegment = new TimeSegmentDef(values);
                result.Enqueue(timeSegment);
            }



            return result.ToArray();
        }




        /// <summary>
        /// Appends to `result` the segments that apply to `ds.Date`, taking only the first stage
        /// that yields anything. The order is: one-off definitions dated exactly on that day; then,
        /// in weeks where `isWeekParit` returns true, Even series; in other weeks, Odd series; and
        /// last, Weekly series. Within a series stage only definitions sharing the newest
        /// qualifying StartDate are taken. For example, with Weekly rows starting on two different
        /// dates, only those with the later start date are used, and an Even row overrides both in
        /// a week where parity is true.
        /// </summary>
        public void GetWorkingHoursForDateSegmentRef(DateSegmentRef ds, Queue<TimeSegment> result)
        {
            Queue<TimeSegment> timeSegsTemp = new Queue<TimeSegment>();
            var currentDS = ds.Date;
            // Lower bound for StartDate: definitions starting 100 or more years before the date
            // are ignored by every stage.
            var lowestDateForTimeSegemnt = currentDS.AddYears(-100);
            bool isDateParity = EBooking.DateToolbox.isWeekParit(currentDS);
            // Data prichazi serazena s vypustenim data, nejvyssiho bodu a nejnizsiho bodu jinak se musi seradit.
            var allWorkingHoursForDate = GetWorkingHoursDefs(currentDS.DayOfWeek, ds.CalendarId, currentDS, true).ToArray();
            if (allWorkingHoursForDate == null && allWorkingHoursForDate.Length < 0)
                return;
            List<TimeSegmentDef> allWorkingHoursForDateList = new List<TimeSegmentDef>();
            foreach (var item in allWorkingHoursForDate)
            {
                allWorkingHoursForDateList.Add(item);
            }
            // Newest StartDate first, so the first qualifying definition in each series stage
            // fixes `lastWeekUsedDate` to the most recent series.
            allWorkingHoursForDateList.Sort((x, y) => DateTime.Compare(y.StartDate, x.StartDate));
            allWorkingHoursForDate = allWorkingHoursForDateList.ToArray();

            // every
            foreach (var var in allWorkingHoursForDate)
            {
                // Shared filter for all stages: started after the lower bound, not later than the
                // date, and either repeating or dated exactly on the day. DateTime equality
                // compares the time part too.
                if (var.StartDate > lowestDateForTimeSegemnt && var.StartDate <= currentDS
                  && ((var.Repetition != RepeatPeriod.None) ||
                      (var.StartDate == currentDS)))
                {
                    if (var.Repetition == RepeatPeriod.None && var.StartDate == currentDS)
                        timeSegsTemp.Enqueue(new TimeSegment(ds, var, var.Id));
                }
            }
            #region week segmenty ukončim jejich vrácením 
            // A one-off definition for the exact day replaces every repeating series, so the
            // method returns here.
            if (timeSegsTemp.Count != 0)
            {
                foreach (var item in timeSegsTemp)
                {
                    result.Enqueue(item);
                }
                timeSegsTemp.Clear();
                return;
            }
            #endregion

            // Weeks
            var lastWeekUsedDate = new DateTime(1, 1, 1, 0, 0, 0);
            foreach (var tsegdef in allWorkingHoursForDate)
            {
                // Even series are considered only when `isWeekParit` returned true for this date.
                if (!isDateParity)
                    break; // nebudeme hledat nic když jsme v lichem tydnu

                if (tsegdef.StartDate > lowestDateForTimeSegemnt && tsegdef.StartDate <= currentDS
                  && ((tsegdef.Repetition != RepeatPeriod.None) ||
                      (tsegdef.StartDate == currentDS)))
                {
                    // Taking a row only while `lastWeekUsedDate` is unset or equal to its
                    // StartDate keeps every segment of the newest Even series, which can have
                    // several segments with the same start. Rows from older series are skipped.
                    if (tsegdef.Repetition == RepeatPeriod.Even)
                        // pokud jsme se nikdy nepokusili dostat neco co muze byt lichy predtim ( objeveni nove rady)
                        if ((lastWeekUsedDate == new DateTime(1, 1, 1, 0, 0, 0)) || (lastWeekUsedDate == tsegdef.StartDate))
                        {
                            lastWeekUsedDate = tsegdef.StartDate;
                            timeSegsTemp.Enqueue(new TimeSegment(ds, tsegdef, tsegdef.Id));
                        }
                }
            }
            #region sudy ukončím jejich vrácením 
            if (timeSegsTemp.Count != 0)
            {
                foreach (var item in timeSegsTemp)
                {
                    result.Enqueue(item);
                }
                timeSegsTemp.Clear();
                // `lastWeekUsedDate` is reset only here, when the stage returns; if no Even row
                // matched it is still unset, so the Odd and Weekly stages can start fresh.
                lastWeekUsedDate = new DateTime(1, 1, 1, 0, 0, 0);
                return;
            }
            #endregion
            // Weeks
            foreach (var tsegdef in allWorkingHoursForDate)
            {
                // Odd series are considered only when `isWeekParit` returned false, so at most one
                // of the Even and Odd stages can add segments.
                if (isDateParity)
                    break; // nebudeme hledat nic když jsme v sudym tydnu

                if (tsegdef.StartDate > lowestDateForTimeSegemnt && tsegdef.StartDate <= currentDS
                  && ((tsegdef.Repetition != RepeatPeriod.None) ||
                      (tsegdef.StartDate == currentDS)))
                {
                    // Same newest-series rule as the Even stage, applied to Odd definitions.
                    if (tsegdef.Repetition == RepeatPeriod.Odd)
                        // pokud jsme se nikdy nepokusili dostat neco co muze byt lichy predtim ( objeveni nove rady)
                        if ((lastWeekUsedDate == new DateTime(1, 1, 1, 0, 0, 0)) || (lastWeekUsedDate == tsegdef.StartDate))
                        {
                            lastWeekUsedDate = tsegdef.StartDate;
                            timeSegsTemp.Enqueue(new TimeSegment(ds, tsegdef, tsegdef.Id));
                        }
                }
            }
            #region admin ukončim jejich vrácením 
            if (timeSegsTemp.Count != 0)
            {
                foreach (var item in timeSegsTemp)
                {
                    result.Enqueue(item);
                }
                timeSegsTemp.Clear();
                lastWeekUsedDate = new DateTime(1, 1, 1, 0, 0, 0);
                return;
            }
            #endregion



            // Days
            foreach (var tsegdef in allWorkingHoursForDate)
            {
                if (tsegdef.StartDate > lowestDateForTimeSegemnt && tsegdef.StartDate <= currentDS
                  && ((tsegdef.Repetition != RepeatPeriod.None) ||
                      (tsegdef.StartDate == currentDS)))
                {
                    // Weekly series are the fallback, reached only when no one-off, Even or Odd
                    // definition matched. If none matches here either, nothing is appended for
                    // this date.
                    if (tsegdef.Repetition == RepeatPeriod.Weekly)
                        // pokud jsme se nikdy nepokusili dostat neco co muze byt lichy predtim ( objeveni nove rady)
                        if ((lastWeekUsedDate == new DateTime(1, 1, 1, 0, 0, 0)) || (lastWeekUsedDate == tsegdef.StartDate))
                        {
                            lastWeekUsedDate = tsegdef.StartDate;
                            timeSegsTemp.Enqueue(new TimeSegment(ds, tsegdef, tsegdef.Id));
                        }
                }
            }
            #region Day  ukončím jejich vrácením 
            if (timeSegsTemp.Count != 0)
            {
                foreach (var item in timeSegsTemp)
                {
                    result.Enqueue(item);
                }
                timeSegsTemp.Clear();
                lastWeekUsedDate = new DateTime(1, 1, 1, 0, 0, 0);
                return;
            }
            #endregion
        }

        /// <summary>
        /// Detaches a calendar from a user: deletes that user's rules for the calendar, then the
        /// user–calendar link row, then drops the cached calendar definition so the next read
        /// reloads it from the database.
        /// </summary>
        public void RemoveCalendarFromUserCalendars(string userid, Guid calenid)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RemoveCalendarFromUserCalendars|{1}|{2}|{3}",
                                                                                     ssIntf.DisplayName,
                                                                                     string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), userid, calenid.ToString("d")));

            string[] param = new string[] { "calendar_id", "user_id" };
            object[] val = new object[] { calenid, userid };

            string sql = "DELETE FROM wh_rules WHERE calendar_id = @calid AND user_id = @userid";

            con.Query(sql, new string[] { "@calid:Guid", "@userid" }, val);
            con.Delete("wh_users_calendars", param, val);
            cache.RevokeCalendarWHDefinition(calenid);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RemoveCalendarFromUserCalendars|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Writes the holiday's own `CreateDbRecord` values under the column list of
        /// `Holiday.GetTableDescription`; the two must stay in the same order.
        /// </summary>
        public void SaveHolidayToDb(Holiday holiday)
        {
            var holidayColumns = Holiday.GetTableDescription();
            object[] holidayValues = holiday.CreateDbRecord();
            con.Set("holidays", holidayColumns, holidayValues);
        }

        /// <summary>
        /// Saves an activity group and returns the same instance, or null when given null. An
        /// existing group (non-empty GroupID) first has all its activity links deleted, and a new
        /// one is given a fresh Guid. The group row is then written and its links rebuilt. Only
        /// activities whose ID matches a global activity are linked; others are skipped without
        /// error.
        /// </summary>
        public ActivityGroup SetActivityGroup(ActivityGroup userActivityGroup)
        {
            ActivityGroup ret = userActivityGroup;
            if (userActivityGroup != null)
            {
                if (userActivityGroup.GroupID != Guid.Empty)
                {
                    DeleteAllActivitiesFromActivityGroup(userActivityGroup.GroupID);
                }
                else
                {
                    userActivityGroup.GroupID = Guid.NewGuid();
                }

                string[] colAG = ActivityGroup.GetTableDescription();
                object[] valuesAG = userActivityGroup.CreateDbRecord();
                con.Set("wh_activity_groups", colAG, valuesAG);
                var globalacts = GetGlobalActivities(GetEsActivities());
                // The global activity list is fetched once, and each group member is checked
                // against it with `Any`.
                foreach (var act in userActivityGroup.Activities.Where(ug => globalacts.Any(g => g.ID == ug.ID)))
                {
                    AddActivityToGroup(act.ID, userActivityGroup.GroupID);
                }
            }
            return ret;
        }

        /// <summary>
        /// Saves a ClickDoc activity only if no other record already points at the same global
        /// activity. If one does, nothing is written and no error is raised. The ID is still set to
        /// a new Guid when empty. Nothing happens when the `wh_clickdoc_activities` table is
        /// absent.
        /// </summary>
        public void SetClickDocActivity(ClickDocActivityDef clickDocActivity)
        {
            if (con.Database.Schema.ExistsTable("wh_clickdoc_activities"))
            {
                if (clickDocActivity.ID == Guid.Empty)
                    clickDocActivity.ID = Guid.NewGuid();

                string sql = "SELECT " +
                             "id " +
                             "FROM wh_clickdoc_activities " +
                             "WHERE id != @id AND global_activity_id = @global_activity_id ";
                object[,] results = con.Query(sql, new string[] { "@id:Guid", "@global_activity_id:Guid" }, new object[] { clickDocActivity.ID, clickDocActivity.GlobalActivityID });
                // `id != @id` leaves out this record itself, so re-saving a record with its
                // current global activity still passes.
                if (results.GetLength(0) <= 0)
                {
                    // Each save clears `IsSync` before the record is written.
                    clickDocActivity.IsSync = false;
                    string[] colsClickDocActivity = ClickDocActivityDef.GetTableDescription();
                    object[] valuesClicDocActivity = clickDocActivity.CreateDbRecord();
                    con.Set("wh_clickdoc_activities", colsClickDocActivity, valuesClicDocActivity);
                }
            }
        }

        /// <summary>
        /// Saves one day definition of rule `parentRuleID`; a null `newDayDef` does nothing. If
        /// there is no original or the new ID is empty, a fresh ID is assigned. Otherwise segment
        /// rows present in the original but absent from the new definition (matched by ID) are
        /// deleted first. The definition row is then written with its segments.
        /// </summary>
        public void SetDayDefinition(Guid parentRuleID, DayDefinition origDayDef, DayDefinition newDayDef)
        {


            if (newDayDef != null)
            {
                if (origDayDef == null || newDayDef.ID == Guid.Empty)
                {
                    newDayDef.ID = Guid.NewGuid();
                }
                else
                {
                    // `ToArray` gathers the segments to delete before any delete runs.
                    foreach (var del in origDayDef.DaySegments.Except(newDayDef.DaySegments, new DaySegmentsIDComparer()).ToArray())
                    {
                        con.Delete("wh_day_segments", new string[] { "id" }, new object[] { del.ID });
                    }
                }
                string[] colsDD = DayDefinition.GetTableDescription();
                // Values are given in the order of `DayDefinition.GetTableDescription`: id, rule
                // id, weekday.
                object[] valuesDD = new object[] { newDayDef.ID, parentRuleID, newDayDef.DayOfWeek };
                con.Set("wh_day_definitions", colsDD, valuesDD);
                string[] colsDS = DaySegmentDef.GetTableDescription();
                foreach (var ds in newDayDef.DaySegments)
                {
                    // Every segment is written under a freshly generated ID, replacing any ID it
                    // carried in.
                    ds.ID = Guid.NewGuid();
                    // `PrimaryActivityGroup` must be non-null: `SetActivityGroup` returns its
                    // argument, and `GroupID` is read from the result on the next line.
                    ActivityGroup newActGroup = SetActivityGroup(ds.PrimaryActivityGroup);
                    // Times, color and type are stored as their `ToString` forms, in
                    // `DaySegmentDef.GetTableDescription` order.
                    object[] valuesDS = new object[] { ds.ID, newDayDef.ID, newActGroup.GroupID, ds.StartTime.ToString(), ds.EndTime.ToString(), ds.Color.ToString(), ds.Type.ToString() };
                    con.Set("wh_day_segments", colsDS, valuesDS);
                }
            }
        }

        /// <summary>
        /// Saves an ES activity, giving it a new Guid when its ID is empty; a null argument does
        /// nothing.
        /// </summary>
        public void SetEsActivity(EsActivityDef esActivity)
        {
            if (esActivity != null)
            {
                if (esActivity.ID == Guid.Empty)
                {
                    esActivity.ID = Guid.NewGuid();
                }
                string[] cols = EsActivityDef.GetTableDescription();
                object[] values = esActivity.CreateDbRecord();
                con.Set("wh_es_activities", cols, values);
            }
        }

        /// <summary>
        /// Saves a global activity and keeps its single ES-activity link in step. A set
        /// `EsActivity` writes the link row, and a null one deletes any existing link. Afterwards
        /// the cached global activities for the login's database are dropped, and so are the cached
        /// activities of every user who overrides this activity.
        /// </summary>
        public void SetGlobalActivity(GlobalActivityDef activity)
        {
            if (activity.ID == Guid.Empty)
            {
                activity.ID = Guid.NewGuid();
            }
            string[] cols = GlobalActivityDef.GetTableDescription();
            object[] values = activity.CreateDbRecord();
            con.Set("wh_global_activities", cols, values);
            if (activity.EsActivity != null)
            {
                string[] colsESAct = new string[] { "global_activity_id", "es_activity_id" };
                object[] valesAct = new object[] { activity.ID, activity.EsActivity.ID };
                con.Set("wh_global_activities_es_activities", colsESAct, valesAct);
            }
            else
            {
                con.Delete("wh_global_activities_es_activities", new string[] { "global_activity_id" }, new object[] { activity.ID });
            }

            cache.RevokeGlobalActivities(((ILoginInfo)loginInfo).AisDbId);

            // Runs after the writes, so the users found are those overriding the activity at that
            // point.
            foreach (var userId in GetOverrideUserIDsGlobalActivity(activity.ID))
            {
                cache.RevokeUserActivities(dbid, userId);
            }
        }

        /// <summary>
        /// Saves a user activity, assigning a new Guid when its ID is empty; no cache entry is
        /// revoked here.
        /// </summary>
        public void SetUserActivity(UserActivityDef activity)
        {
            if (activity.ID == Guid.Empty)
            {
                activity.ID = Guid.NewGuid();
            }
            string[] cols = UserActivityDef.GetTableDescription();
            object[] values = activity.CreateDbRecord();
            con.Set("wh_user_activities", cols, values);
        }

        /// <summary>
        /// Records without a User are ignored without error.
        /// </summary>
        public void SetUserWHInfo(UserWHInfoDef userinfo)
        {
            if (userinfo.User == null)
            {
                return;
            }
            string[] cols = UserWHInfoDef.GetTableDescription();
            object[] values = userinfo.CreateDbRecord();
            con.Set("wh_user_info", cols, values);
        }

        /// <summary>
        /// Stores one manifest property and then drops its cached value for this database, so
        /// readers get the new value.
        /// </summary>
        public void SetValueInManifest(string propertyname, string value)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetValueInManifest|{1}|{2}|{3}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), propertyname, value));
            string[] col = new string[] { "property", "value" };
            object[] val = new object[] { propertyname, value };
            con.Set("manifest", col, val);
            cache.RevokeManifestValue(dbid, propertyname);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SetValueInManifest|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Saves an exception and replaces all of its source links. Throws `ArgumentNullException`
        /// for a null exception and a plain Exception when `wh_exceptions` is missing. In both
        /// cases nothing is written and no cache is revoked. The links come from
        /// `whexception.Sources`; the `sources` parameter is only passed to the two revoke calls.
        /// </summary>
        public void SetWHException(WHExceptionDef whexception, PlanningSource[] sources)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetWHExceptions|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            // Insert or update if we are doing editing of WHException (WHException.ID != null)
            if (whexception == null)
                throw new ArgumentNullException("whexception null");

            if (con.Database.Schema.ExistsTable("wh_exceptions"))
            {
                if (whexception.Id == Guid.Empty)
                {
                    whexception.Id = Guid.NewGuid();
                }

                string[] col = WHExceptionDef.GetTableDescription();
                var val = whexception.CreateDbRecord();
                
                con.Set("wh_exceptions", col, val);

                // not efficient when alter whexception, usually -> delete and reinsert

                string sqlDelSource = "DELETE FROM wh_exceptions_sources WHERE exception_id = @exid";
                // All existing links are removed first, so sources dropped from the exception do
                // not stay linked.
                con.Query(sqlDelSource, new string[] { "@exid:Guid" }, new object[] { whexception.Id });

                // insert PlanningSources
                if (whexception.Type != WHExceptionType.ALL_INSTITUTION)
                {
                    // `Sources` must be non-null for other exception types, or this loop throws
                    // after the exception row has already been written.
                    foreach (var planSource in whexception.Sources)
                    {
                        string[] col_psources = new string[] { "exception_id", "source_id", "source_type" };
                        object[] val_psources = new object[] { whexception.Id, planSource.Id, planSource.Type };

                        con.Set("wh_exceptions_sources", col_psources, val_psources);
                    }
                }
            }
            else
            {
                string msg = "SetWHException; Table wh_exceptions do not exists";
                System.Diagnostics.Trace.WriteLine(msg);
                throw new System.Exception(msg);
            }
            // get Revoke wh exp
            RevokeWHExceptions(whexception, sources);
            RevokeWHByWHException(whexception, sources);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetWHExceptions|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Replaces a rule's day definitions. Every original day definition is deleted first, then
        /// each new one is saved through `SetDayDefinition`, together with the original that has
        /// the same ID (or null). Both rules must be non-null. The cached calendar definition is
        /// then revoked using the original rule's CalendarId.
        /// </summary>
        public void SetWHRule(WHRuleDef origRule, WHRuleDef newRule)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetWHRule|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            foreach (DayDefinition daydef in origRule.DaysDefinitions)
            {
                DeleteDayDefinition(daydef.ID);
            }
            foreach (DayDefinition dayDefToSet in newRule.DaysDefinitions)
            {
                // The matching original decides in `SetDayDefinition` whether the ID is kept or
                // regenerated, and which old segment rows are deleted.
                DayDefinition origDayDefInCurRule = origRule.DaysDefinitions.Where(dd => dd.ID == dayDefToSet.ID).FirstOrDefault();
                SetDayDefinition(newRule.Id, origDayDefInCurRule, dayDefToSet);
            }
            cache.RevokeCalendarWHDefinition(origRule.CalendarId);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SetWHRule|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }



        /// <summary>
        /// Compares new definitions with the original ones by Id. Example: original {A, B} and new
        /// {A', C} updates A if A' differs from A, adds C, and marks B as cancelled. Each change
        /// gets a ChangeLog entry. Rows are cancelled rather than deleted, so `GetWorkingHoursDefs`
        /// with `validOnly` no longer returns them. The nested loops cost new × original
        /// comparisons.
        /// </summary>
        public void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, Guid aisDbId, int aisUserId, string compName, string clientId)
        {
            string[] tabledescription = TimeSegmentDef.GetTableDescription();

            foreach (TimeSegmentDef tsd in listDefs)
            {
                bool contained = false;
                foreach (TimeSegmentDef otsd in origListDefs)
                {
                    if (tsd.Id == otsd.Id)
                    {
                        contained = true;
                        // A non-empty change record means at least one field differs; unchanged
                        // definitions are neither written nor logged.
                        if (tsd.CrearteChangeRec(otsd) != "")
                        {
                            // vysledek je ruzny, update

                            ChangeLog change = new ChangeLog(ActionType.Modify, DocType.eBooking_TimeSegmentDef, tsd.Id, new DataManagerChangeLogAdaptor(loginInfo, this));
                            object[] values = tsd.CreateDbRecord();

                            con.Update("working_hours", tabledescription, values);
                            change.LogChange();

                        }
                        // Stops at the first Id match, so duplicate Ids in `origListDefs` are
                        // compared only once.
                        break;
                    }
                }
                if (!contained)
                {
                    // je to nova, neni v tabulce
                    ChangeLog change = new ChangeLog(ActionType.Modify, DocType.eBooking_TimeSegmentDef, tsd.Id, new DataManagerChangeLogAdaptor(loginInfo, this));
                    object[] values = tsd.CreateDbRecord();

                    con.Set("working_hours", tabledescription, values);
                    change.LogChange();

                }
            }
            // One `{id, canceled}` pair is reused: only the id slot changes per row, and
            // `canceled` stays true.
            string[] tabledes = new string[] { "id", "canceled" };
            object[] val = new object[] { null, true };
            foreach (TimeSegmentDef otsd in origListDefs)
            {
                bool contained = false;

                foreach (TimeSegmentDef tsd in listDefs)
                {
                    if (tsd.Id == otsd.Id)
                    {
                        contained = true;
                        break;
                    }
                }
                if (!contained)
                {
                    // je v tabulce, odstran
                    ChangeLog change = new ChangeLog(ActionType.Modify, DocType.eBooking_TimeSegmentDef, otsd.Id, new DataManagerChangeLogAdaptor(loginInfo, this));
                    val[0] = otsd.Id;

                    con.Update("working_hours", tabledes, val);
                    change.LogChange();
                }
            }
            // With an empty new list `repairWorkDefs` is skipped, even if rows were cancelled
            // above. Otherwise the calendar of the first definition is used for all of them.
            if (listDefs.Count == 0)
                return;

            repairWorkDefs(listDefs[0].CalendarId);
        }

        #region privatd
        /// <summary>
        /// Adds one link row between an activity group and a global activity.
        /// </summary>
        private void AddActivityToGroup(Guid globalActivityID, Guid activityGroupID)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AddActivityToGroup|{1}|{2}|{3}",
                                                                                   ssIntf.DisplayName,
                                                                                   string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), globalActivityID.ToString("d"), activityGroupID.ToString("d")));
            string[] cols = new string[] { "activity_group_id", "global_activity_id" };
            object[] vals = new object[] { activityGroupID, globalActivityID };
            con.Set("wh_activity_groups_global_activities", cols, vals);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AddActivityToGroup|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Removes every global-activity link of the group, leaving the group row itself.
        /// </summary>
        private void DeleteAllActivitiesFromActivityGroup(Guid groupid)
        {
            string sql = "DELETE FROM wh_activity_groups_global_activities WHERE activity_group_id = @groupid";
            con.Query(sql, new string[] { "@groupid:Guid" }, new object[] { groupid });
        }

        /// <summary>
        /// Clears the global-activity reference of a ClickDoc activity and resets its sync flag;
        /// nothing happens when the table is absent.
        /// </summary>
        private void DeleteGlobalActivityRefFromClickDocActivity(ClickDocActivityDef clickDocActivity)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+DeleteGlobalActivityRefFromClickDocActivity|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            if (con.Database.Schema.ExistsTable("wh_clickdoc_activities"))
            {
                string[] cols = new string[] { "id", "global_activity_id", "is_sync" };
                object[] vals = new object[] { clickDocActivity.ID, null, false };
                con.Update("wh_clickdoc_activities", cols, vals);
            }
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-DeleteGlobalActivityRefFromClickDocActivity|{1}",
                                                                                    ssIntf.DisplayName,
                                                                                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        #endregion

    }
}
