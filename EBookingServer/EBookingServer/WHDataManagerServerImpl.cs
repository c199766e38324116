/*
 * Turns working-hour exceptions, activities, planning sources and working hours from the parent
 * server into the shapes the eServices contract returns. Most reads go through parent.Cache first
 * and fall back to parent only when the cache returns null, then store the result.
 * GetWHExceptionsV is the shared entry for exceptions: it gathers and de-duplicates them per
 * source, and both holiday builders and GetWHExceptions sit on top of it. Exceptions are expanded
 * into holidays either per calendar in the filter or per exception source. Activities are split
 * into context groups where each activity is claimed by the first matching group only.
 */
using valvivex.lib;
using valvivex.servermanager;
using valvivex.tools;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EbookingContract;
using EbookingContract.ClickDoc;
using EbookingContract.ESERVICES;
using EBookingServer.EServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EBookingServer
{
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        /// <summary>
        /// Each returned holiday gets a fresh Guid, and the template built per exception or per day
        /// keeps Guid.Empty only until it is cloned. An ALL_INSTITUTION exception yields one clone
        /// per filter ID. Any other exception yields one clone per source that is also in the
        /// filter, and none when Sources is null. Example: a timed ALL_INSTITUTION exception over
        /// three days with two calendars in the filter gives 3 × 2 = 6 holidays.
        /// </summary>
        public ClickDocHoliday[] GetClickDocHolidaysFromWHExceptions(Guid[] sourceIDfilter)
        {
            var retList = new Queue<ClickDocHoliday>();

            // The list is already de-duplicated across sources, so an exception shared by two
            // filtered calendars is handled once here and fanned out below.
            var excs = GetWHExceptionsV(sourceIDfilter);
            foreach (var weDef in excs)
            {
                // An all-day exception becomes a single holiday spanning its whole date range
                // rather than one per day.
                if (weDef.IsAllDay)
                {
                    var holiday = new ClickDocHoliday();
                    holiday.Id = Guid.Empty;
                    holiday.WHException = weDef;
                    // Time parts are dropped and forced to 00:00:00 and 23:59:59, so StartDate 3rd
                    // and EndDate 5th give 3rd 00:00:00 to 5th 23:59:59.
                    var bdate = new DateTime(weDef.StartDate.Year, weDef.StartDate.Month, weDef.StartDate.Day, 0, 0, 0);
                    var edate = new DateTime(weDef.EndDate.Year, weDef.EndDate.Month, weDef.EndDate.Day, 23, 59, 59);
                    holiday.BeginDate = bdate.Date;
                    holiday.BeginTime = bdate.TimeOfDay;
                    holiday.EndDate = edate.Date;
                    holiday.EndTime = edate.TimeOfDay;

                    if (weDef.Type == WHExceptionType.ALL_INSTITUTION)
                    {
                        // For institution-wide exceptions the exception's own Sources are ignored
                        // and every requested calendar receives a copy.
                        foreach (var item in sourceIDfilter)
                        {
                            var h = holiday.Clone();
                            h.Id = Guid.NewGuid();
                            h.CalendarId = item;
                            retList.Enqueue(h);
                        }
                    }
                    else
                    {
                        if (weDef.Sources != null)
                        {
                            foreach (var cal in weDef.Sources)
                            {
                                if (sourceIDfilter.Contains(cal.Id))
                                {
                                    var h = holiday.Clone();
                                    h.Id = Guid.NewGuid();
                                    h.CalendarId = cal.Id;
                                    retList.Enqueue(h);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A timed exception is split into one holiday per day, because its StartTime
                    // to EndTime window applies on every day of the range.
                    var datesList = new List<DateTime>();
                    // The loop steps one day at a time while still at or before EndDate. A range
                    // of the 3rd to the 5th therefore yields the 3rd, 4th and 5th.
                    for (DateTime i = weDef.StartDate; i <= weDef.EndDate; i = i.AddDays(1))
                    {
                        datesList.Add(i);
                    }
                    foreach (var day in datesList)
                    {
                        var holiday = new ClickDocHoliday();
                        holiday.Id = Guid.Empty;
                        holiday.WHException = weDef;

                        DateTime s = new DateTime(day.Year, day.Month, day.Day, weDef.StartTime.Hours, weDef.StartTime.Minutes, weDef.StartTime.Seconds);
                        DateTime e = new DateTime(day.Year, day.Month, day.Day, weDef.EndTime.Hours, weDef.EndTime.Minutes, weDef.EndTime.Seconds);

                        // An end time of exactly midnight is read as the end of that same day;
                        // otherwise the holiday would end at 00:00 on its start day. Example: a
                        // window of 08:00 to 00:00 becomes 08:00 to 23:59:59.
                        if (e.Hour == 0 && e.Minute == 0 && e.Second == 0)
                        {
                            e = new DateTime(day.Year, day.Month, day.Day, 23, 59, 59);
                        }
                        holiday.BeginDate = s.Date;
                        holiday.BeginTime = s.TimeOfDay;
                        holiday.EndDate = e.Date;
                        holiday.EndTime = e.TimeOfDay;

                        if (weDef.Type == WHExceptionType.ALL_INSTITUTION)
                        {
                            foreach (var item in sourceIDfilter)
                            {
                                var h = holiday.Clone();
                                h.Id = Guid.NewGuid();
                                h.CalendarId = item;
                                retList.Enqueue(h);
                            }
                        }
                        else
                        {
                            if (weDef.Sources != null)
                            {
                                foreach (var cal in weDef.Sources)
                                {
                                    if (sourceIDfilter.Contains(cal.Id))
                                    {
                                        var h = holiday.Clone();
                                        h.Id = Guid.NewGuid();
                                        h.CalendarId = cal.Id;
                                        retList.Enqueue(h);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Returns five groups in fixed order: current time segment, logged user, pinned calendars,
        /// active calendars, and ALL. alreadyUsedActivitiesIDs ensures an activity appears only in
        /// the first group that claims it. ALL receives every global activity left over. The
        /// time-segment group is always enqueued, even when timeSegmentWHInfo is null or matches
        /// nothing; in that case its Activities is never assigned here.
        /// </summary>
        public ActivityContextGroup[] GetCurrentContextActivities(TimeSegmentWHInfo timeSegmentWHInfo, int userid, IEnumerable<Guid> pinnedCalendars, IEnumerable<Guid> activeCalendars)
        {
            var retKontext = new Queue<ActivityContextGroup>();
            var globalActivities = GetGlobalActivities();

            var alreadyUsedActivitiesIDs = new List<Guid>();
            var tsActKontext = new ActivityContextGroup(ActivityContextType.CURRENT_TIME_SEGMENT);
            if (timeSegmentWHInfo != null)
            {
                // Only IDs present in the global activity list are kept, so time-segment
                // activities unknown globally are dropped.
                var tsActivitiesIDs = timeSegmentWHInfo.Activities.Select(a => a.ActivityID).ToArray();

                if (tsActivitiesIDs.Count() > 0)
                {
                    var items = globalActivities.Where(a => tsActivitiesIDs.Contains(a.ID));
                    if (items.Count() > 0)
                    {
                        tsActKontext.Activities = items.ToArray();
                        alreadyUsedActivitiesIDs.AddRange(items.Select(a => a.ID));
                    }
                }
            }

            retKontext.Enqueue(tsActKontext);
            var restActs = globalActivities.Where(a => !alreadyUsedActivitiesIDs.Contains(a.ID)).ToArray();

            var userCalDefs = GetCalendarWHDefinitionsByUser(userid.ToString());
            // Collects the primary-activity IDs from every day segment of every rule that the
            // user's calendar definitions hold under this user's ID string.
            var userActivitiesIDs = userCalDefs.SelectMany(caldef =>
                caldef.UsersWHRules[userid.ToString()].SelectMany(rule =>
                    rule.DaysDefinitions.SelectMany(dd =>
                        dd.DaySegments.SelectMany(ds =>
                            ds.PrimaryActivityGroup.Activities.Select(a => a.ID)
                        )
                    )
                )
            ).ToArray();
            var userActs = restActs.Where(act => userActivitiesIDs.Contains(act.ID)).ToArray();
            retKontext.Enqueue(new ActivityContextGroup(ActivityContextType.LOGGED_USER) { Activities = userActs });
            alreadyUsedActivitiesIDs.AddRange(userActs.Select(a => a.ID));
            // restActs is recomputed after each group so the next group only chooses from
            // activities not yet claimed.
            restActs = globalActivities.Where(a => !alreadyUsedActivitiesIDs.Contains(a.ID)).ToArray();

            var pinActs = GetCalendarsActivities(restActs, pinnedCalendars);

            retKontext.Enqueue(new ActivityContextGroup(ActivityContextType.PINNED_CALENDARS) { Activities = pinActs });
            alreadyUsedActivitiesIDs.AddRange(pinActs.Select(a => a.ID));
            restActs = globalActivities.Where(a => !alreadyUsedActivitiesIDs.Contains(a.ID)).ToArray();

            // Pinned calendars are removed from the active set so their activities are not sought
            // twice; the pinned group has already claimed them.
            var activeActs = GetCalendarsActivities(restActs, activeCalendars.Except(pinnedCalendars).ToArray());
            retKontext.Enqueue(new ActivityContextGroup(ActivityContextType.ACTIVE_CALENDARS) { Activities = activeActs });
            alreadyUsedActivitiesIDs.AddRange(activeActs.Select(a => a.ID));
            restActs = globalActivities.Where(a => !alreadyUsedActivitiesIDs.Contains(a.ID)).ToArray();
            retKontext.Enqueue(new ActivityContextGroup(ActivityContextType.ALL) { Activities = restActs });
            return retKontext.ToArray();
        }

        public EsActivityDef[] GetEsActivities()
        {
            return parent.GetEsActivities();
        }

        public GlobalActivityDef[] GetGlobalActivities()
        {
            return parent.GetGlobalActivities();
        }

        public GlobalActivityDef[] GetGlobalActivitiesByEsActivity(Guid esActivityId)
        {
            var acts = parent.GetEsActivities();
            // The ES activity is looked up by ID, and null is passed on when none matches.
            return parent.GetGlobalActivitiesByEsActivity(acts.Where(esact => esact.ID == esActivityId).FirstOrDefault());
        }

        /// <summary>
        /// Combines holidays generated from the database for the institution and period with
        /// holidays derived from working-hour exceptions.
        /// </summary>
        public List<Holiday> GetHolidays(string vxinstitutionId, int defPeriodYears)
        {
            var retHolidays = HolidayManagementServer.GenerateHolidays(parent.GetHolidaysFromDb(vxinstitutionId), vxinstitutionId, defPeriodYears);
            var hf = GetHolidaysFromWHExceptions(vxinstitutionId);
            if (hf != null) retHolidays.AddRange(hf);

            return retHolidays;
        }

        /// <summary>
        /// Builds holidays from all exceptions and formats their start and end as yyyyMMddHHmmss
        /// strings. Institution-wide exceptions get owner type Holidays and no OwnerId. Other
        /// exceptions get one copy per source, carrying that source's type and ID. Multi-day
        /// entries are handed to addHolidaysForMoreDaysWHDefinitions with the computed start
        /// instead of being enqueued directly.
        /// </summary>
        public Holiday[] GetHolidaysFromWHExceptions(string vxinstitutionId)
        {
            var retList = new Queue<Holiday>();

            // DateTime.MaxValue and int.MaxValue make the date and count limits of GetWHExceptions
            // include everything.
            var excs = GetWHExceptions(DateTime.MaxValue, int.MaxValue, Guid.Empty);
            foreach (var weDef in excs)
            {
                // holidays jsou pres WHExceptions
                var holiday = new Holiday();
                holiday.VxInstitutionId = vxinstitutionId;
                holiday.IsAllDay = weDef.IsAllDay;
                DateTime s = new DateTime(weDef.StartDate.Year, weDef.StartDate.Month, weDef.StartDate.Day, weDef.StartTime.Hours, weDef.StartTime.Minutes, weDef.StartTime.Seconds);
                DateTime e = new DateTime(weDef.EndDate.Year, weDef.EndDate.Month, weDef.EndDate.Day, weDef.EndTime.Hours, weDef.EndTime.Minutes, weDef.EndTime.Seconds);
                holiday.StartDate = s.ToString("yyyyMMddHHmmss");
                holiday.EndDate = e.ToString("yyyyMMddHHmmss");
                holiday.Name = weDef.Note;

                if (weDef.Type == WHExceptionType.ALL_INSTITUTION)
                {
                    holiday.HolidayOwnerType = PlanningSourceType.Holidays;
                    // For institution-wide exceptions only timed, multi-day entries are split;
                    // all-day ones stay as one holiday. Per-source exceptions below are split
                    // whenever start and end dates differ, whatever IsAllDay says.
                    if (!weDef.IsAllDay)
                    {
                        if (weDef.StartDate.Date != weDef.EndDate.Date)
                        {
                            addHolidaysForMoreDaysWHDefinitions(retList, weDef, holiday, s);
                        }
                        else
                        {
                            retList.Enqueue(holiday);
                        }
                    }
                    else
                    {
                        retList.Enqueue(holiday);
                    }
                }
                else
                {
                    if (weDef.Sources != null)
                    {
                        foreach (var cal in weDef.Sources)
                        {
                            Holiday h = holiday.Clone();
                            h.HolidayOwnerType = cal.Type;
                            // The "d" format writes the Guid as 32 hex digits with hyphens and no
                            // braces.
                            h.OwnerId = cal.Id.ToString("d");
                            if (weDef.StartDate.Date != weDef.EndDate.Date)
                            {
                                addHolidaysForMoreDaysWHDefinitions(retList, weDef, h, s);
                            }
                            else
                            {
                                retList.Enqueue(h);
                            }
                        }
                    }
                }
            }
            return retList.ToArray();
        }

        public PlanningSource[] GetPlanningSources()
        {
            // Users are keyed as "{AisDbId}_{AisId}", the same form used for calendar OwnerAisId,
            // so ownership can be checked by dictionary lookup. ToDictionary throws if two users
            // produce the same key.
            var users = g2parent.GetUsers(parent.LoginInfo.AisUserId, parent.LoginInfo.CompName);
            var usersDictionary = users.ToDictionary(user => $"{parent.LoginInfo.AisDbId}_{user.AisId}");

            var cals = parent.GetCalendars(parent.LoginInfo.AisDbId);

            // A calendar is kept if it has no owner, if its owner is a workplace, or if its owner
            // is one of the users returned for the current login. Every kept calendar is reported
            // with type CALENDAR.
            return cals
                    .Where(cal => string.IsNullOrWhiteSpace(cal.OwnerAisId) || EBooking.DataToolbox.IsWorkplaceCalendar(cal.OwnerAisId) || usersDictionary.ContainsKey(cal.OwnerAisId))
                    .Select(cal => new PlanningSource(cal.Id, cal.Name, PlanningSourceType.CALENDAR)).ToArray();
        }

        public UserActivityDef[] GetUserActivities(string userid)
        {
            // Cached per database and user. On a miss the activities are derived from the global
            // activities and stored, so later calls skip parent.
            var ret = parent.Cache.GetUserActivities(parent.LoginInfo.AisDbId, userid);
            if (ret == null)
            {
                var globActs = GetGlobalActivities();

                ret = parent.GetUserActivities(userid, globActs);

                parent.Cache.SetUserActivities(parent.LoginInfo.AisDbId, userid, ret);
            }
            return ret;
        }

        public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId)
        {
            return parent.GetUserActivitiesByGlobalActivity(globalActId);
        }

        public ActivityGroup[] GetUserActivityGroups(string userid)
        {
            var globActs = GetGlobalActivities();
            return parent.GetGlobalActivityGroups(globActs);
        }

        public UserWHInfoDef[] GetUserWHInfo(User[] users)
        {
            var data = parent.GetUserWHInfo(users);

            var retList = new Queue<UserWHInfoDef>();

            // Only calendars with eServices active count toward HasEsCalendar.
            var escals = parent.GetCalendars(parent.LoginInfo.AisDbId).Where(cal => cal.EServicesActive).ToArray();
            var escalsIDs = escals.Select(cal => cal.Id).ToArray();

            foreach (var user in users)
            {
                var usercalids = parent.GetCalendarWHDefinitionIDsByUser(user.AisId.ToString());
                bool hasesCal = false;
                if (escals != null)
                {
                    // A user has an eServices calendar if one of their calendar definition IDs is
                    // an active calendar. The user also qualifies if an active calendar's owner
                    // key, split at '_', has a second part equal to their AisId; for "7_42" that
                    // part is "42".
                    hasesCal = usercalids.Any(usercal => escalsIDs.Contains(usercal)) || escals.Any(cal => (cal.OwnerAisId?.Split('_').ElementAtOrDefault(1) == user.AisId.ToString()));
                }

                // Entries already computed by parent are reused and updated; users without one get
                // a new entry named after the user.
                var alreadyCalc = data.Where(u => u.User.AisId == user.AisId).FirstOrDefault();
                if (alreadyCalc != null)
                {
                    // An empty eServices name falls back to the user's name.
                    if (string.IsNullOrEmpty(alreadyCalc.UserEsName))
                    {
                        alreadyCalc.UserEsName = alreadyCalc.User.Name;
                    }
                    alreadyCalc.HasEsCalendar = hasesCal;
                    retList.Enqueue(alreadyCalc);
                }
                else
                {
                    retList.Enqueue(new UserWHInfoDef(user, user.Name, hasesCal));
                }
            }

            return retList.ToArray();
        }

        /// <summary>
        /// Returns up to count exceptions starting at or before date, newest start first, for one
        /// source.
        /// </summary>
        public WHExceptionDef[] GetWHExceptions(DateTime date, int count, Guid sourceIDfilter)
        {
            var excs = GetWHExceptionsV(new Guid[] { sourceIDfilter });
            return excs.Where(whe => whe.StartDate <= date).OrderByDescending(whe => whe.StartDate).Take(count).ToArray();
        }

        public WHExceptionDef[] GetWHExceptionsByDsRef(DateSegmentRef dsref)
        {
            // Uses the same per-source cache as GetWHExceptionsV. On a miss it loads the
            // exceptions with the planning-source dictionary and stores them.
            WHExceptionDef[] exDefs = parent.Cache.GetWHExceptionBySource(dsref.CalendarId);
            if (exDefs == null)
            {
                var sources = GetPlanningSources().ToDictionary(source => source.Id.ToString());
                exDefs = parent.GetWHExceptions(dsref.CalendarId, sources);
                parent.Cache.SetWHExceptionBySource(dsref.CalendarId, exDefs);
            }

            // Keeps exceptions whose range includes the reference date at both ends, and returns
            // an empty array rather than null when nothing was loaded.
            return exDefs?.Where(whe => whe.StartDate <= dsref.Date && whe.EndDate >= dsref.Date)?.ToArray() ?? new WHExceptionDef[0];
        }

        /// <summary>
        /// Returns each exception once across all requested sources. An empty filter makes no calls
        /// and returns an empty array.
        /// </summary>
        public WHExceptionDef[] GetWHExceptionsV(Guid[] sourceIDfilter)
        {
            Dictionary<string, PlanningSource> sources = null;
            var retList = new List<WHExceptionDef>();

            foreach (var src in sourceIDfilter)
            {
                // The planning-source dictionary is built lazily, at most once per call, and only
                // if at least one source is requested.
                if (sources == null) sources = GetPlanningSources().ToDictionary(source => source.Id.ToString());

                // data update/kontrola v cache
                WHExceptionDef[] exDefs = parent.Cache.GetWHExceptionBySource(src);
                if (exDefs == null)
                {
                    exDefs = parent.GetWHExceptions(src, sources);
                    parent.Cache.SetWHExceptionBySource(src, exDefs);
                }

                // filtrovani hledaneho seznamu
                if (exDefs != null && exDefs.Length > 0) retList.AddRange(exDefs);
            }
            // The comparer removes exceptions that more than one source returned, so callers do
            // not process the same exception twice.
            return retList.Distinct(new WHExceptionEqualityComparer()).ToArray();
        }

        public WHRuleDef GetWHRule(Guid ruleid)
        {
            return parent.GetWHRule(ruleid);
        }

        /// <summary>
        /// Results are appended in the order of the input references, each reference contributing
        /// its segments together.
        /// </summary>
        public TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments)
        {
            var retList = new Queue<TimeSegment>();
            foreach (var dateSegmentRef in dateSegments)
            {
                // cache
                var data = parent.Cache.GetWorkingHours(dateSegmentRef);
                if (data == null)
                {
                    // real
                    var ret = new Queue<TimeSegment>();
                    // Raw segments are collected into the queue by parent before exceptions are
                    // applied.
                    parent.GetWorkingHoursForDateSegmentRef(dateSegmentRef, ret);
                    // aplikovat WHExceptions
                    data = RemoveTSByWHExceptions(ret.ToArray(), dateSegmentRef);
                    // Results are cached only for dates inside the cache range; other dates are
                    // recomputed on every call.
                    if (isGetWorkingHoursDateInCacheRange(dateSegmentRef.Date)) //cache
                    {
                        parent.Cache.SetWorkingHours(dateSegmentRef, data);
                    }
                }

                foreach (var each in data)
                {
                    retList.Enqueue(each);
                }
            }
            return retList.ToArray();
        }
    }
}
