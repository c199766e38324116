/*
 * Migrates working-hour data taken from sample time segments into ebooking working-hour rules, one
 * calendar at a time. MigrateWorkingHours groups the active segments by calendar and resolves the
 * owning user, or a universal user if none matches. It then ensures the calendar is listed for
 * that user and builds ONE_DAY rules for one-time segments and NORMAL rules for each date on which
 * the repeating pattern changes. Every rule it builds goes through CheckProblematicRule and is
 * then saved with parent.SetWHRule next to a clone of its unmodified state. RemoveTSByWHExceptions
 * trims or splits time segments that overlap working-hour exceptions, and RuleToString formats a
 * Czech description of a rule.
 */
using valvivex.lib.service;
using valvivex.servermanager;
using cz.valvivex.com;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;
using EbookingContract.WorkingHours;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EBookingServer
{
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        #region First WH definition migration

        /// <summary>
        /// Migrate working hours of users based on calendars in ebooking and aby sample.
        /// </summary>
        /// <param name="activeTSs">Active time segments from sample.</param>
        /// <param name="oldWHActivities">Old WH activities from sample.</param>
        /// <param name="calendarActivities">Activities assigned to calendar in ebooking.</param>
        /// <returns></returns>
        private MigrationEsInvalidRuleInfo[] MigrateWorkingHours(TimeSegmentDef[] activeTSs, GlobalActivityDef[] oldWHActivities, Dictionary<Guid, GlobalActivityDef[]> calendarActivities)
        {
            // Open end date given to any group that has no later group to close it.
            DateTime whDefaultEnd = WHRuleAbstract.END_DATE;
            ILoginInfoServerSide2 liss = parent.LoginInfo;
            Calendar[] loginInfoCalendars = parent.GetCalendars(liss.AisDbId);
            // Each key is a calendar id, so the loop below does one full migration pass per
            // calendar.
            var tsByCalendar = activeTSs.GroupBy(ts => ts.CalendarId, ts => ts);
            User[] loginInfoUsers = g2parent.GetUsers(liss.AisUserId, liss.CompName);
            Queue<MigrationEsInvalidRuleInfo> problematicRules = new Queue<MigrationEsInvalidRuleInfo>();
            foreach (var calendarTss in tsByCalendar)
            {
                Calendar calendar = loginInfoCalendars.FirstOrDefault(c => c.Id == calendarTss.Key);
                // The user id is the second underscore-separated part of OwnerAisId, so "a_42_b"
                // yields "42". It is null when OwnerAisId is null or has no underscore.
                string userid = calendar.OwnerAisId?.Split('_').ElementAtOrDefault(1);
                User user = loginInfoUsers.FirstOrDefault(usr => usr.AisId.ToString() == userid);
                bool esWasActive = calendar.EServicesActive;
                bool isArtificial = false;
                // With no matching user, the rules are written for the universal user instead, and
                // isArtificial records that for CheckProblematicRule.
                if (user == null)
                {
                    user = UniversalWHUser.GetUser();
                    userid = user.AisId.ToString();
                    isArtificial = true;
                }
                // Starts empty so that a calendar with no assigned activities still converts its
                // segments.
                GlobalActivityDef[] currentCalendarActs = new GlobalActivityDef[0];

                if (calendarActivities.ContainsKey(calendar.Id))
                {
                    currentCalendarActs = calendarActivities[calendar.Id];
                }

                // The calendar is added to the user's calendars only when no WH definition of that
                // user points to it, which avoids a duplicate entry.
                if (GetCalendarWHDefinitionsByUser(userid).FirstOrDefault(it => it.CalendarId == calendar.Id) == null)
                {
                    AddCalendarToUserCalendars(userid, calendar.Id);
                }
                // Segments that share day type, start date and repetition form one group. Sorting
                // by StartDate lets the end-date loop below look only forward for the group that
                // closes each one.
                var groupedData = calendarTss.GroupBy(ts => new { day = ts.DayType, startdate = ts.StartDate, repetition = ts.Repetition }, ts => ts)
                                    .Select(g => new MigrationTSGroup
                                    {
                                        DayOfWeek = g.Key.day,
                                        StartDate = g.Key.startdate,
                                        RepType = g.Key.repetition,
                                        TimeSegments = g.ToArray()
                                    }).OrderBy(g => g.StartDate).ToArray();
                List<MigrationTSGroup> result = new List<MigrationTSGroup>();
                // Day types come from all active segments, not just this calendar's, so a day this
                // calendar lacks simply yields an empty group array.
                foreach (DayOfWeek dayOfWeek in activeTSs.Select(ts => ts.DayType).Distinct())
                {
                    // One-time groups (RepeatPeriod.None) are left out here; they become ONE_DAY
                    // rules further down.
                    MigrationTSGroup[] groups = groupedData.Where(mg => mg.RepType != RepeatPeriod.None && mg.DayOfWeek == dayOfWeek).ToArray();
                    for (int i = 0; i < groups.Length; i++)
                    {
                        MigrationTSGroup groupedData1 = groups[i];
                        // The break is needed because the last group has no successor to take an
                        // end date from.
                        if (i == groups.Length - 1) // poslední element
                        {
                            groupedData1.EndDate = whDefaultEnd;
                            break;
                        }
                        // A weekly group ends where the next weekly group for the same day starts,
                        // and even/odd groups in between do not end it. With weekly groups
                        // starting at A and C and an even group at B, the first weekly group ends
                        // at C.
                        if (groupedData1.RepType == RepeatPeriod.Weekly)
                        {
                            MigrationTSGroup forever = groups.Skip(i + 1).FirstOrDefault(mg => mg.RepType == RepeatPeriod.Weekly);
                            if (forever == null)
                            {
                                groupedData1.EndDate = whDefaultEnd;
                            }
                            else
                            {
                                groupedData1.EndDate = forever.StartDate;
                            }
                        }
                        else
                        {
                            // An even/odd group ends at the earlier of two dates: the start of the
                            // next weekly group with a different start date, or the start of the
                            // next group with the same repetition type. For Even at A, Odd at B
                            // and Even at C, the first Even group ends at C.
                            MigrationTSGroup foreverMg = groups.Skip(i + 1).FirstOrDefault(mg => mg.StartDate != groupedData1.StartDate && mg.RepType == RepeatPeriod.Weekly);
                            MigrationTSGroup nextOneTime = groups.Skip(i + 1).FirstOrDefault(mg => mg.RepType == groupedData1.RepType);
                            if (foreverMg == null && nextOneTime == null) // v časové ose není konec pravidla
                            {
                                groupedData1.EndDate = whDefaultEnd;
                            }
                            else
                            {
                                // DateTime.MaxValue marks a missing candidate, so the comparison
                                // below picks the other one.
                                DateTime foreverTimeOut = (foreverMg != null ? foreverMg.StartDate : DateTime.MaxValue);
                                DateTime oneTimeOut = (nextOneTime != null ? nextOneTime.StartDate : DateTime.MaxValue);
                                groupedData1.EndDate = (foreverTimeOut < oneTimeOut ? foreverTimeOut : oneTimeOut);
                            }
                        }
                    }
                    // EndDate was set on the same objects that groupedData holds, so the
                    // StartDate/EndDate window in the NORMAL-rule loop depends on this pass
                    // running first.
                    result.AddRange(groups);
                }

                // One-time segments are kept only when their day type equals the weekday of their
                // start date. They are then regrouped by start date, so each date produces a
                // single ONE_DAY rule.
                foreach (var onesDays2Add in groupedData.Where(d => d.RepType == RepeatPeriod.None).ToArray().Where(data => data.DayOfWeek == data.StartDate.DayOfWeek).SelectMany(mg => mg.TimeSegments).GroupBy(ts => ts.StartDate, ts => ts))
                {
                    var ts = onesDays2Add.First();
                    DateTime changeDate = ts.StartDate;
                    WHRuleDef whRuleDef = CreateWHRule(calendar.Id, userid, changeDate, WHRuleType.ONE_DAY);
                    // The clone keeps the rule as created, before its days are replaced, because
                    // SetWHRule receives both the original and the changed rule.
                    WHRuleDef originalWHRuleDef = whRuleDef.CloneUsingDataContractSerializer();
                    // Each segment is converted alone and only its first day segment is used. Day
                    // segments of any type other than Lunch, Timed or Other are dropped.
                    whRuleDef.DaysDefinitions = new DayDefinition[] { new DayDefinition(ts.DayType.ConvertFromDayOfWeek()){ID = Guid.NewGuid(), DaySegments = onesDays2Add.Select(x => GetDaysegmentsFromMigrationGroup(oldWHActivities, currentCalendarActs, new MigrationTSGroup { TimeSegments = new[] { x } }).First()).Where(ds => ( ds.Type == TimeSegmentType.Lunch || ds.Type == TimeSegmentType.Timed || ds.Type == TimeSegmentType.Other)).ToArray() }}; 
                    CheckProblematicRule(problematicRules, isArtificial, esWasActive, whRuleDef, calendar);
                    parent.SetWHRule(originalWHRuleDef, whRuleDef);
                }

                // One NORMAL rule is built per distinct start date, and it describes every
                // repeating group in force on that date.
                foreach (DateTime changeDate in result.Select(mg => mg.StartDate).Distinct().OrderBy(dt => dt)) //Date of creating/changing rule
                {
                    WHRuleDef whRuleDef = CreateWHRule(calendar.Id, userid, changeDate, WHRuleType.NORMAL);
                    WHRuleDef originalWHRuleDef = whRuleDef.CloneUsingDataContractSerializer();
                    // The end is exclusive: a group whose EndDate equals changeDate is already
                    // replaced and is not included.
                    MigrationTSGroup[] forDate = result.Where(mg => mg.StartDate <= changeDate && mg.EndDate > changeDate).ToArray();

                    // All seven weekdays start empty, so a weekday with no segments still appears
                    // as an empty day in the rule. The keys may later be replaced by split
                    // variants.
                    var dayDictionary = new Dictionary<DayOfWeekInIdentifier, List<DaySegmentDef>>();
                    dayDictionary.Add(DayOfWeekInIdentifier.PONDELI, new List<DaySegmentDef>());
                    dayDictionary.Add(DayOfWeekInIdentifier.UTERY, new List<DaySegmentDef>());
                    dayDictionary.Add(DayOfWeekInIdentifier.STREDA, new List<DaySegmentDef>());
                    dayDictionary.Add(DayOfWeekInIdentifier.CTVRTEK, new List<DaySegmentDef>());
                    dayDictionary.Add(DayOfWeekInIdentifier.PATEK, new List<DaySegmentDef>());
                    dayDictionary.Add(DayOfWeekInIdentifier.SOBOTA, new List<DaySegmentDef>());
                    dayDictionary.Add(DayOfWeekInIdentifier.NEDELE, new List<DaySegmentDef>());

                    foreach (MigrationTSGroup daySegmentsByDate in forDate)
                    {
                        DaySegmentDef[] daySegments = GetDaysegmentsFromMigrationGroup(oldWHActivities, currentCalendarActs, daySegmentsByDate);
                        var day = daySegmentsByDate.DayOfWeek.ConvertFromDayOfWeek();

                        if (daySegmentsByDate.RepType == RepeatPeriod.Weekly)
                        {
                            if (dayDictionary.ContainsKey(day))
                            {
                                // Union merges the new segments into the existing list and drops
                                // any duplicates by equality.
                                dayDictionary[day] = dayDictionary[day].Union(daySegments).ToList();
                            }
                            else
                            {
                                // When the weekday key was already replaced by split variants, the
                                // weekly segments go into each variant still present.
                                foreach (DayOfWeekInIdentifier splitedDay in day.SplitDayOfWeekInIdentifier())
                                {
                                    if (dayDictionary.ContainsKey(splitedDay))
                                    {
                                        dayDictionary[splitedDay] = dayDictionary[splitedDay].Union(daySegments).ToList();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For an even/odd group, the plain weekday key is first replaced by
                            // its split variants, each holding copies of the weekly segments
                            // gathered so far, so that those segments stay in both variants. The
                            // group's own segments then go only into the variant chosen by
                            // RepType.
                            DayOfWeekInIdentifier irregularlyDay = day.GetNormalDayOfWeekByDay();
                            if (dayDictionary.ContainsKey(irregularlyDay))
                            {
                                List<DaySegmentDef> origTS = dayDictionary[irregularlyDay];
                                dayDictionary.Remove(irregularlyDay);
                                foreach (DayOfWeekInIdentifier d in irregularlyDay.SplitDayOfWeekInIdentifier())
                                {
                                    dayDictionary.Add(d, origTS.Select(ds => ds.Copy(true)).ToList());
                                }
                            }

                            DayOfWeekInIdentifier newDay = DayOfWeekInIdentifier.PONDELI;

                            if (daySegmentsByDate.RepType == RepeatPeriod.Even)
                            {
                                newDay = irregularlyDay.GetSplittedDayOfWeek(true);
                            }
                            else
                            {
                                newDay = irregularlyDay.GetSplittedDayOfWeek(false);
                            }

                            dayDictionary[newDay] = dayDictionary[newDay].Union(daySegments).ToList();
                        }
                    }

                    // Each dictionary key becomes a DayDefinition with a fresh id, including any
                    // split variants created above.
                    whRuleDef.DaysDefinitions = dayDictionary.Select(kv => new DayDefinition(Guid.NewGuid(), kv.Key, kv.Value.ToArray())).ToArray();
                    CheckProblematicRule(problematicRules, isArtificial, esWasActive, whRuleDef, calendar);
                    parent.SetWHRule(originalWHRuleDef, whRuleDef);
                }
            }
            // Holds whatever CheckProblematicRule queued across all calendars, in the order the
            // rules were built.
            return problematicRules.ToArray();
        }

        /// <summary>
        /// Filter migrated time segments with week except.
        /// </summary>
        /// <param name="timeSegments"></param>
        /// <param name="ds">Date segment where migration samples are.</param>
        /// <returns>Filtered collection of time segments.</returns>
        private TimeSegment[] RemoveTSByWHExceptions(TimeSegment[] timeSegments, DateSegmentRef ds)
        {
            // With no exceptions, the result holds the same segments as the input. The segments
            // themselves may be changed in place further down.
            List<TimeSegment> resultTs = new List<TimeSegment>(timeSegments);
            WHExceptionDef[] exceptions = GetWHExceptionsByDsRef(ds);
            if (exceptions != null && exceptions.Length > 0)
            {
                // A single all-day exception removes every segment.
                if (exceptions.Where(whex => whex.IsAllDay).FirstOrDefault() != null)
                {
                    resultTs.Clear();
                }
                else
                {
                    List<TimeSegment> filteredTs = new List<TimeSegment>();
                    // A queue is used because splitting a segment enqueues its remaining piece,
                    // which then gets checked against all exceptions again.
                    Queue<TimeSegment> queuedTss = new Queue<TimeSegment>(timeSegments);
                    while (queuedTss.Count > 0)
                    {
                        TimeSegment timeSegment = queuedTss.Dequeue();
                        bool TSaddable = true;
                        foreach (WHExceptionDef whException in exceptions)
                        {
                            TimeSpan exeptionStart = whException.StartTime;
                            TimeSpan exceptionEnd = whException.EndTime;
                            // The ranges overlap only if the exception starts before the segment
                            // ends and ends after it begins. Ranges that merely touch, such as
                            // 8:00–12:00 and 12:00–13:00, are left alone.
                            if (!(exeptionStart >= timeSegment.EndTime) && !(exceptionEnd <= timeSegment.BeginTime))
                            {
                                // An exception that covers the segment start either covers the
                                // whole segment, which drops it, or moves its begin to the
                                // exception end. With a segment of 8:00–12:00 and an exception of
                                // 7:00–9:00, the segment becomes 9:00–12:00.
                                if (exeptionStart <= timeSegment.BeginTime)
                                {
                                    if (exceptionEnd >= timeSegment.EndTime)
                                    {
                                        TSaddable = false;
                                        break;
                                    }
                                    else if (exceptionEnd <= timeSegment.EndTime)
                                    {
                                        timeSegment.BeginTime = exceptionEnd;
                                    }
                                }
                                else
                                {
                                    // An exception strictly inside the segment splits it. With a
                                    // segment of 8:00–16:00 and an exception of 12:00–13:00, the
                                    // segment keeps 8:00–12:00 and a copy with a new Id covering
                                    // 13:00–16:00 is queued. Otherwise the exception runs past the
                                    // end, and the end is cut back to its start.
                                    if (exceptionEnd < timeSegment.EndTime)
                                    {
                                        TimeSegmentDef tsDef = timeSegment.GetTimeSegmentDefClone();
                                        tsDef.Id = Guid.NewGuid();
                                        TimeSegment newts = new TimeSegment(ds, tsDef);
                                        newts.BeginTime = exceptionEnd;
                                        queuedTss.Enqueue(newts);
                                        timeSegment.EndTime = exeptionStart;
                                    }
                                    else
                                    {
                                        timeSegment.EndTime = exeptionStart;
                                    }
                                }
                            }
                        }
                        // Segments trimmed to zero or negative length are discarded as well as
                        // dropped ones.
                        if (TSaddable && timeSegment.EndTime > timeSegment.BeginTime)
                        {
                            filteredTs.Add(timeSegment);
                        }
                    }
                    resultTs = filteredTs;
                }
            }
            return resultTs.ToArray();
        }

        /// <summary>
        /// Create a string representing a working hours rule.
        /// </summary>
        /// <param name="type">Type of rule</param>
        /// <param name="startDate">StartDate of rule</param>
        /// <param name="endDate">ENdDate of rule</param>
        /// <returns>String representing a working hours rule</returns>
        private string RuleToString(WHRuleType type, DateTime startDate, DateTime endDate)
        {
            string result = string.Empty;
            // NORMAL and ONE_WEEK show the start and end dates, ONE_DAY shows only the start date,
            // and any other type returns an empty string. The quoted dots make the date format
            // day.month.four-digit-year without leading zeros, regardless of culture.
            switch (type)
            {
                case WHRuleType.NORMAL:
                    result = string.Format("pravidlo od {0} do {1}", startDate.ToString(@"d'.'M'.'yyyy"), endDate.ToString(@"d'.'M'.'yyyy"));
                    break;
                case WHRuleType.ONE_WEEK:
                    result = string.Format("týdenní výjimka od {0} do {1}", startDate.ToString(@"d'.'M'.'yyyy"), endDate.ToString(@"d'.'M'.'yyyy"));
                    break;
                case WHRuleType.ONE_DAY:
                    result = string.Format("jednodenní výjimka na {0}", startDate.ToString(@"d'.'M'.'yyyy"));
                    break;
            }
            return result;
        }
        #endregion
    }
}
