/*
 * Private helpers for the working-hours data manager. They pick which old time segments to
 * migrate, turn groups of them into day segments with matching activities, and find the activities
 * the calendars use. They also split overlapping day segments into non-overlapping pieces, work
 * out where a rule ends, test whether a date falls in the cached window, and load the default
 * activities XML. GetDaysegmentsFromMigrationGroup calls GetGlobalActivityByTimeSegmnet, which
 * builds its match label through GetActivityLabel. Only GetActiveTimeSegmentsFromOldWH reads
 * shared state, through the parent field; the others work on their arguments, a calendar
 * definition or the file system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Dapper;
using EBooking.EServices;
using cz.valvivex.com.EBooking;
using System.Data;
using System.IO;
using EbookingContract;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Runtime.Caching;
using Npgsql;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Reflection;

namespace EBookingServer
{
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        /// <summary>
        /// Returns a queue-ordered array of time segments taken from all calendars, grouped per
        /// calendar and per weekday of their start. Within each weekday it keeps every segment
        /// starting after migrateFromDate, then those starting exactly at it, then a selection of
        /// earlier ones.
        /// </summary>
        TimeSegmentDef[] 
            GetActiveTimeSegmentsFromOldWH(DateTime migrateFromDate)
        {
            // Grouping by CalendarId first keeps one calendar's segments together in the output,
            // because each calendar's groups are fully enqueued before the next calendar starts.
            var calendarsTimeSegments = 
                from ts 
                in parent.GetAllActiveTimeSegmentsFromAllCalendars()
                group ts by ts.CalendarId
                into calGroup
                select calGroup;
            var calTSGroups = new Queue<TimeSegmentDef>();
            foreach(var calTSs in calendarsTimeSegments)
            {
                // The weekday comes from TimeStarts, so segments on the same weekday but in
                // different weeks land in one group.
                var repTypeGroups = 
                    from ts in calTSs
                    group ts by ts.TimeStarts.DayOfWeek
                    into repTypeGroup
                    select repTypeGroup;
                foreach(var withRepType in repTypeGroups)
                {
                    var tempEnumToArray =
                        (from ts in withRepType
                         orderby ts.TimeStarts
                         select ts).ToArray();
                    // Later segments are enqueued in ascending start order, because
                    // tempEnumToArray is already sorted by TimeStarts; equal-start segments follow
                    // them.
                    foreach(var migTS in
                        from fromEnd in tempEnumToArray
                        where fromEnd.TimeStarts > migrateFromDate
                        select fromEnd)
                    {
                        calTSGroups.Enqueue(migTS);
                    }
                    foreach(var migTS in
                        from fromStart in tempEnumToArray
                        where fromStart.TimeStarts == migrateFromDate
                        select fromStart)
                    {
                        calTSGroups.Enqueue(migTS);
                    }
                    // Earlier segments are ordered descending by MigrationTimeSegmentDefComparer;
                    // the loop below consumes them from the head of this list.
                    var migTSTempList = tempEnumToArray
                        .Where(ts => ts.TimeStarts < migrateFromDate)
                        .OrderByDescending(ts => ts, new MigrationTimeSegmentDefComparer())
                        .ToList();
                    // These flags are reset for every weekday group, so the Wintertime/Summertime
                    // pairing is judged separately per weekday.
                    bool hasRangeStart = false;
                    bool hasRangeEnd = false;
                    while (migTSTempList.Count > 0)
                    {
                        var current = migTSTempList.First();
                        migTSTempList.Remove(current);
                        calTSGroups.Enqueue(current);
                        // All remaining earlier segments with the same Repetition as the head are
                        // taken with it, so each repetition kind is enqueued as one batch and
                        // never seen again in this loop.
                        foreach (var other in migTSTempList.Where(r => r.Repetition == current.Repetition).ToArray())
                        {
                            migTSTempList.Remove(other);
                            calTSGroups.Enqueue(other);
                        }
                        // The loop ends after a Weekly batch, or once both a Wintertime and a
                        // Summertime batch have been taken, in either order. Other repetition
                        // kinds let it continue. For example, the batch order Summertime,
                        // Wintertime sets hasRangeEnd on the first and stops on the second.
                        if (current.Repetition == RepeatPeriod.Weekly)
                        {
                            break;
                        }

                        if (current.Repetition == RepeatPeriod.Wintertime)
                        {
                            if (hasRangeEnd)
                            {
                                break;
                            }
                            else
                            {
                                hasRangeStart = true;
                            }
                        }
                        else if(current.Repetition == RepeatPeriod.Summertime)
                        {
                            if (hasRangeStart)
                            {
                                break;
                            }
                            else
                            {
                                hasRangeEnd = true;
                            }
                        }
                    }


                }
            }
            return calTSGroups.ToArray();
        }

        /// <summary>
        /// Builds the label used for matching activities: a non-empty label is returned as is,
        /// while a null or empty one becomes a default text with the unit time in minutes. For
        /// example, a null label with 30 gives "Činnost (30 min.)".
        /// </summary>
        string
            GetActivityLabel(string label, int unittime)
        {
            string resultActLabel = label;
            if (string.IsNullOrEmpty(label))
            {
                resultActLabel = string.Format("Činnost ({0} min.)", unittime);
            }

            return resultActLabel;
        }

        GlobalActivityDef[]
            GetCalendarsActivities(GlobalActivityDef[] activities, IEnumerable<Guid> calIds)
        {
            // GetCalendarWHDefinition is called once per calendar id; the result is enumerated
            // only once, through the SelectMany below.
            var calendarDefs = calIds.Select(pc => GetCalendarWHDefinition(pc));
            // Collects the ids of every activity in the primary activity group of every day
            // segment, across all users' rules and day definitions. A null PrimaryActivityGroup or
            // null Activities contributes no ids instead of failing.
            var calendarsActivitiesIDs = calendarDefs.SelectMany(
                caldef => caldef.UsersWHRules.SelectMany(
                    userrule => userrule.Value.SelectMany(
                        rule => rule.DaysDefinitions.SelectMany(
                            dd => dd.DaySegments.SelectMany(ds => ds.PrimaryActivityGroup?.Activities?.Select(a => a.ID) ?? Enumerable.Empty<Guid>())
                            )
                        )
                    )
                ).ToArray(); 

            // Filters the given activities, keeping their input order; an activity used several
            // times is still returned once, since the filter runs over the activities array, not
            // over the collected ids.
            return activities.Where(act => calendarsActivitiesIDs.Contains(act.ID)).ToArray();
        }
        DaySegmentDef[]
            GetDaysegmentsFromMigrationGroup(GlobalActivityDef[] oldWHActivities, GlobalActivityDef[] currentCalendarActs, MigrationTSGroup ruleGroup)
        {
            // Produces one day segment per time segment in the group, in the same order, each with
            // fresh Guids for the segment and its activity group.
            return ruleGroup.TimeSegments.Select(timeseg =>
            {
                // the activity migrated from the time segment, then those of the calendar's old activity types
                var globalActivityByTimeSegmnet = GetGlobalActivityByTimeSegmnet(oldWHActivities, timeseg);
                // The activity that matches the time segment comes first, followed by the
                // calendar's activities; Union drops any duplicates, so a matched activity that is
                // also a calendar activity appears once.
                var activities = (globalActivityByTimeSegmnet == null ? new GlobalActivityDef[0] : new[] { globalActivityByTimeSegmnet }).Union(currentCalendarActs);
                return new DaySegmentDef(Guid.NewGuid(), timeseg.BeginTime, timeseg.EndTime,
                    new ActivityGroup(Guid.NewGuid(), string.Empty, activities.ToArray()),
                    timeseg.Type, (AppointmentFace)timeseg.Color);
            }).ToArray();
        }

        GlobalActivityDef
            GetGlobalActivityByTimeSegmnet(GlobalActivityDef[] globalActivities, TimeSegmentDef ts)
        {
            // Picks the first activity whose label equals the time segment's effective label,
            // whose e-services flag is true exactly when the segment is of Web type, and whose
            // recommended duration equals the unit time. It returns null when none match.
            return globalActivities.FirstOrDefault(ga => ga.Label == GetActivityLabel(ts.Label, ts.UnitTime) && ga.IsEservicesEnabled == (ts.Type == TimeSegmentType.Web) &&
                ga.RecommendedDuration == ts.UnitTime);
        }

        /// <summary>
        /// Returns the intersected rules that still apply given the user's other rules. ONE_WEEK
        /// rules always pass through; any other rule passes through unchanged only when no ONE_DAY
        /// rule in the second array overlaps its date range.
        /// </summary>
        WHRuleDefWrapper[]
            GetRealIntersectedRules(WHRuleDefWrapper[] rulesIntersected, WHRuleDefWrapper[] userRuleWrapperperWithoutCurrent)
        {
            var realIntersectedDef = new Queue<WHRuleDefWrapper>();
            foreach (var ruleIntersected in rulesIntersected)
            {
                if (ruleIntersected.Type == WHRuleType.ONE_WEEK)
                {
                    realIntersectedDef.Enqueue(ruleIntersected);
                }
                else
                {
                    var sameWholeWeekRules = userRuleWrapperperWithoutCurrent.Where(
                        r =>
                        {
                            // Two ranges overlap unless one ends strictly before the other starts,
                            // so ranges that merely touch count as overlapping. For example, a
                            // rule ending on day 10 overlaps one starting on day 10.
                            bool isABeforeB = r.EndDate < ruleIntersected.StartDate;
                            bool isAAfterB = r.StartDate > ruleIntersected.EndDate;
                            return !(isABeforeB || isAAfterB) && r.Type == WHRuleType.ONE_DAY;
                        }
                        ).ToArray();

                    var sameWeekDayRules = userRuleWrapperperWithoutCurrent.Where(
                        r =>
                        {
                            bool isABeforeB = r.EndDate < ruleIntersected.StartDate;
                            bool isAAfterB = r.StartDate > ruleIntersected.EndDate;
                            return !(isABeforeB || isAAfterB) && r.Type == WHRuleType.ONE_DAY;
                        }
                        ).ToArray();

                    if (sameWholeWeekRules.Count() == 0 && sameWeekDayRules.Count() == 0)
                    {
                        realIntersectedDef.Enqueue(ruleIntersected);
                    }
                    else if (ruleIntersected.Type != WHRuleType.ONE_DAY && sameWeekDayRules.Count() <= 0)
                    {
                        var wouldBeRealRule = new WHRuleDefWrapper(ruleIntersected.Rule.CloneUsingDataContractSerializer(), ruleIntersected.EndDate);
                        foreach (var weekRule in sameWholeWeekRules)
                        {
                            List<DayOfWeekInIdentifier> allpossibleDayOfWeekTypes = new List<DayOfWeekInIdentifier>();

                            var dayDef = weekRule.DaysDefinitions.FirstOrDefault();

                            if (dayDef != null)
                            {
                                allpossibleDayOfWeekTypes.Add(dayDef.DayOfWeek);
                                allpossibleDayOfWeekTypes.AddRange(dayDef.DayOfWeek.SplitDayOfWeekInIdentifier());

                                wouldBeRealRule.DaysDefinitions = wouldBeRealRule.DaysDefinitions.Where(dd => !allpossibleDayOfWeekTypes.Contains(dd.DayOfWeek)).ToArray();
                            }
                        }
                        realIntersectedDef.Enqueue(wouldBeRealRule);
                    }

                }
            }

            return realIntersectedDef.ToArray();
        }

        /// <summary>
        /// Turns a day's segments into a list of non-overlapping pieces. Wherever segments overlap,
        /// the overlapping piece carries the activity groups of both. Segments with zero or
        /// negative length are discarded, and a null day or null segment array gives an empty list.
        /// </summary>
        List<DaySegmentDefWrapper> GetUserDaySegsReadyToBeTimeSegments(DayDefinition dayDef)
        {
            var cleanedUserDaySegs = new Queue<DaySegmentDefWrapper>();

            if (dayDef != null && dayDef.DaySegments != null)
            {
                // Sorting by start time means any later segment starts no earlier than the current
                // head, so checking whether its start is before the head's end is enough to detect
                // an overlap.
                var daySegsToBeProcessed = new List<DaySegmentDefWrapper>(
                    dayDef.DaySegments
                    .Where(
                        daySegm => daySegm.EndTime > daySegm.StartTime
                        )
                        .OrderBy(daySegm => daySegm.StartTime)
                        .Select(daySegm => new DaySegmentDefWrapper(daySegm))
                        .ToArray()
                    );
                while (daySegsToBeProcessed.Count > 0)
                {
                    var daySeg = daySegsToBeProcessed.First();
                    daySegsToBeProcessed.RemoveAt(0);

                    // Only the first overlapping segment is handled per pass. The pieces produced
                    // are pushed back into the pending list, so any further overlaps are resolved
                    // in later passes and can add more activity groups.
                    var secondDaySeg = daySegsToBeProcessed.FirstOrDefault(ds => ds.StartTime < daySeg.EndTime);
                    if (secondDaySeg == null)
                    {
                        cleanedUserDaySegs.Enqueue(daySeg);
                    }
                    else
                    {
                        daySegsToBeProcessed.Remove(secondDaySeg);

                        // pokud chybí začátek dennního rozvrhu
                        if (daySeg.StartTime < secondDaySeg.StartTime)
                        {
                            var firstDaySeg = new DaySegmentDefWrapper((DaySegmentDef)daySeg);
                            firstDaySeg.EndTime = secondDaySeg.StartTime;
                            cleanedUserDaySegs.Enqueue(firstDaySeg);
                        }

                        // Example with A from 8 to 12 and B from 10 to 11: the 8–10 part of A is
                        // emitted above. Because B ends inside A, the else branch queues 10–11
                        // with the groups of A and B, plus 11–12 with A's groups alone.
                        if (secondDaySeg.EndTime >= daySeg.EndTime)
                        {
                            /* první rozvrh začínající na stejný čas, druhý kratší a pro rozdíl je 
                             * bez ActivityGroup
                             */
                            var firstDaySeg = new DaySegmentDefWrapper((DaySegmentDef)daySeg);
                            firstDaySeg.StartTime = secondDaySeg.StartTime;
                            firstDaySeg.ActivityGroups.AddRange(secondDaySeg.ActivityGroups);
                            daySegsToBeProcessed.Insert(0, firstDaySeg);

                            if (secondDaySeg.EndTime > daySeg.EndTime)
                            {
                                /* druhy delsi, zbytek se ulozi do fronty 
                                 */
                                firstDaySeg = new DaySegmentDefWrapper((DaySegmentDef)secondDaySeg);
                                firstDaySeg.StartTime = daySeg.EndTime;
                                daySegsToBeProcessed.Insert(0, firstDaySeg);
                            }
                        }
                        else
                        {
                            /* první začínající na stejný a končící na stejný kvůli aplikaci ActivityGroups
                             */
                            var firstDaySeg = new DaySegmentDefWrapper((DaySegmentDef)daySeg);
                            firstDaySeg.StartTime = secondDaySeg.StartTime;
                            firstDaySeg.EndTime = secondDaySeg.EndTime;
                            firstDaySeg.ActivityGroups.AddRange(secondDaySeg.ActivityGroups);
                            daySegsToBeProcessed.Insert(0, firstDaySeg);

                            /* zbytek 
                             */
                            firstDaySeg = new DaySegmentDefWrapper((DaySegmentDef)daySeg);
                            firstDaySeg.StartTime = secondDaySeg.EndTime;
                            daySegsToBeProcessed.Insert(0, firstDaySeg);
                        }
                        // Re-sorting after the inserts at index 0 restores the order the overlap
                        // check above depends on.
                        daySegsToBeProcessed.Sort(new DaySegmentDefWrapperComparer());
                    }
                }
            }

            return cleanedUserDaySegs.ToList();
        }

        /// <summary>
        /// Works out where a rule stops applying. Its user's list is looked up in the given
        /// calendar definition by the rule's UserID.
        /// </summary>
        DateTime
            GetWHRuleEndDate(WHRuleDef whRule, CalendarWHDef currentCalendarDef)
        {
            // END_DATE is the fallback when nothing later limits the rule.
            DateTime endDate = WHRuleAbstract.END_DATE;
            if (whRule.Type == WHRuleType.ONE_DAY)
            {
                // A ONE_DAY rule covers exactly one day from its start date.
                endDate = whRule.StartDate.AddDays(1);
            }
            else if (whRule.Type == WHRuleType.ONE_DAY)
            {
                endDate = whRule.StartDate.AddDays(7);
            }
            else
            {
                WHRuleDef[] userWHRules;
                // Any other rule type ends where the same user's next ONE_WEEK rule begins,
                // meaning the earliest one starting strictly after it. If the user has no rules in
                // this calendar, or there is no later weekly rule, END_DATE is kept.
                if (currentCalendarDef.UsersWHRules.TryGetValue(whRule.UserID, out userWHRules))
                {
                    var nextWeekRule = userWHRules.OrderBy(r => r.StartDate).FirstOrDefault(r => r.StartDate > whRule.StartDate && r.Type == WHRuleType.ONE_WEEK);
                    if (nextWeekRule != null)
                    {
                        endDate = nextWeekRule.StartDate;
                    }

                }
            }

            return endDate;
        }

        bool
            isGetWorkingHoursDateInCacheRange(DateTime date)
        {
            // The window runs from today, inclusive, to 186 days later, exclusive (6 × 31),
            // measured from the local date. Any time of day on today counts as inside the window.
            DateTime calendarSixMonthLimit = DateTime.Today.AddDays(6 * 31);
            return (date >= DateTime.Today) && (date < calendarSixMonthLimit);
        }

        System.Xml.Linq.XDocument LoadDefaultActivitiesXDoc()
        {
            string xmlFileName = "default_activities.xml";
            // The file is looked up in a WorkingHours folder next to the running process's
            // executable, not in the current working directory.
            string pathToWHFile = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "WorkingHours", xmlFileName);
            System.Xml.Linq.XDocument defaultActivitiesXDoc = null;
            // A file on disk takes precedence over the copy embedded in the assembly. If the
            // resource is also missing, GetManifestResourceStream returns null and loading throws.
            // The stream is disposed as soon as the document has been parsed.
            using (Stream resStream = File.Exists(pathToWHFile) ?
                File.OpenRead(pathToWHFile) :
                (Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("EBookingServer.WorkingHours.{0}", xmlFileName))))
            {
                defaultActivitiesXDoc = System.Xml.Linq.XDocument.Load(resStream);
            }

            return defaultActivitiesXDoc;
        }
    }
}
