/*
 * WorkingHoursJobsTests exercises working-hours rules, exceptions, activities and calendar
 * settings through JobsClient against the service started by RunningServer, acting as user 3 of
 * the practice database. xUnit builds a new instance for each test, so the constructor's
 * MigrateWorkingHours call runs before every test. Dispose deletes the global activities that
 * NewActivity recorded for that test. Rules are saved through SaveRule (create, read the current
 * calendar definition, set days, SetWHRule), read back with GetWorkingHours and similar calls, and
 * deleted in finally blocks. Dates come from AppointmentJobsTests.SomeFutureDay, and labels carry
 * random suffixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;
using EbookingContract;
using Xunit;

namespace Server.Tests
{
    /// <summary>Working-hours rules, activities and exceptions against the running server.</summary>
    public class WorkingHoursJobsTests : IClassFixture<RunningServer>, IDisposable
    {
        /// <summary>
        /// User ids in the practice data: Nurse is the acting user and the calendar owner, while
        /// Physician only serves as a second rule owner in the overlap test.
        /// </summary>
        private const int Nurse = 3, Physician = 2;
        private readonly JobsClient client;
        /// <summary>
        /// IDs of global activities created during the current test, deleted in Dispose.
        /// </summary>
        private readonly List<Guid> activities = new List<Guid>();

        public WorkingHoursJobsTests(RunningServer server)
        {
            client = new JobsClient(server.Dbid, Nurse, "emala");
            client.Call("MigrateWorkingHours", ("onlyMarkAsMigrated", true));   // the calendar shows the rules (v2), not the old definitions
        }

        /// <summary>A Monday of its own for each test run, far enough apart from other runs' rules.</summary>
        private static DateTime SomeFutureMonday()
        {
            var day = AppointmentJobsTests.SomeFutureDay();
            // Steps back to that week's Monday: with Sunday = 0, (d + 6) % 7 is the days since
            // Monday, so Monday (1) gives 0, Wednesday (3) gives 2 and Sunday (0) gives 6.
            return day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
        }

        private static bool IsEvenWeek(DateTime date) =>
            System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) % 2 == 0;

        private GlobalActivityDef NewActivity(string label)
        {
            // A six-hex-digit suffix from a new GUID makes the label unique per run.
            var activity = new GlobalActivityDef { ID = Guid.NewGuid(), Label = label + " " + Guid.NewGuid().ToString("N").Substring(0, 6), RecommendedDuration = 20, State = ActivityState.ENABLED, Color = AppointmentFace.Face2, ColorEvent = AppointmentFace.Face2 };
            client.Call("SetGlobalActivity", ("activity", activity));
            // Recorded only after SetGlobalActivity returned, so a failed save leaves nothing for
            // Dispose to delete.
            activities.Add(activity.ID);
            return activity;
        }

        public void Dispose()
        {
            foreach (var id in activities)
                client.Call("DeleteGlobalActivity", ("globalActivityID", id));
        }

        /// <summary>
        /// Whole hours only; each segment gets a new unnamed group, the Timed type and Face1, the
        /// colour the segment-colour test expects back.
        /// </summary>
        private static DaySegmentDef Segment(int from, int to, params GlobalActivityDef[] activities) =>
            new DaySegmentDef(Guid.NewGuid(), TimeSpan.FromHours(from), TimeSpan.FromHours(to), new ActivityGroup(Guid.NewGuid(), string.Empty, activities), TimeSegmentType.Timed, AppointmentFace.Face1);

        /// <summary>Creates a weekly rule of <paramref name="userId"/> in the calendar and saves its days; returns it with the answer.</summary>
        private (WHRuleDef Rule, ValidationResponse Response) SaveRule(Guid calendarId, string userId, DateTime start, params DayDefinition[] days)
        {
            var rule = client.Call<WHRuleDef>("CreateWHRule", ("calenidarID", calendarId), ("userID", userId), ("startDate", start), ("type", WHRuleType.NORMAL));
            // The definition read before the change is sent as originalCalendarDef; a call with no
            // days saves a rule with an empty day list.
            var original = client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", calendarId));
            rule.DaysDefinitions = days;
            // The rule is returned even when validation fails, so callers can still delete it in
            // their finally blocks.
            return (rule, client.Call<ValidationResponse>("SetWHRule", ("originalCalendarDef", original), ("whRuleToUpdate", rule)));
        }

        /// <summary>
        /// One day of one calendar per call.
        /// </summary>
        private TimeSegment[] WorkingHours(Guid calendarId, DateTime day) =>
            client.Call<TimeSegment[]>("GetWorkingHours", ("dateSegments", new[] { new DateSegmentRef(calendarId, day) }));

        [Fact]
        public void A_weekly_rule_gives_the_segments_of_odd_and_even_weeks_and_is_deleted()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var checkup = NewActivity("Kontrola");
            var monday = SomeFutureMonday();
            // even is the Monday of an even-numbered week, odd the Monday after it; if monday
            // falls in week 14, even is monday and odd is in week 15.
            var even = IsEvenWeek(monday) ? monday : monday.AddDays(7);
            var odd = even.AddDays(7);

            // Monday gets 8–12 under PONDELI_S and 13–17 under PONDELI_L, and Wednesday gets two
            // segments; the asserts expect PONDELI_S in even weeks and PONDELI_L in odd ones.
            var (rule, response) = SaveRule(calendarId, Nurse.ToString(), monday,
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.PONDELI_S, new[] { Segment(8, 12, checkup) }),
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.PONDELI_L, new[] { Segment(13, 17, checkup) }),
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.STREDA, new[] { Segment(7, 9, checkup), Segment(10, 11, checkup) }));
            try
            {
                Assert.True(response.IsValid, string.Join("; ", response.Errors.Select(e => e.Message)));
                // UsersWHRules is keyed by the user id as a string.
                var stored = client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", calendarId)).UsersWHRules[Nurse.ToString()].Single(r => r.Id == rule.Id);
                Assert.Equal(3, stored.DaysDefinitions.Length);

                var evenMonday = Assert.Single(WorkingHours(calendarId, even));
                Assert.Equal((TimeSpan.FromHours(8), TimeSpan.FromHours(12)), (evenMonday.BeginTime, evenMonday.EndTime));
                Assert.Equal(checkup.ID, Assert.Single(evenMonday.Activities).ActivityID);
                Assert.Equal(Nurse.ToString(), evenMonday.UserID);
                var oddMonday = Assert.Single(WorkingHours(calendarId, odd));
                Assert.Equal((TimeSpan.FromHours(13), TimeSpan.FromHours(17)), (oddMonday.BeginTime, oddMonday.EndTime));
                // Wednesday of the odd week gives segments starting at 7 and 10; they are sorted
                // because the reply order is not relied on.
                Assert.Equal(new[] { 7, 10 }, WorkingHours(calendarId, odd.AddDays(2)).Select(ts => ts.BeginTime.Hours).OrderBy(h => h));
                // Thursday has no definition and yields no segments.
                Assert.Empty(WorkingHours(calendarId, odd.AddDays(1)));
            }
            finally
            {
                // Deletion is asserted in finally, so a failed delete is reported even after a
                // failed check.
                Assert.True(client.Call<ValidationResponse>("DeleteWHRule", ("ruleid", rule.Id)).IsValid);
            }
            Assert.DoesNotContain(client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", calendarId)).UsersWHRules[Nurse.ToString()], r => r.Id == rule.Id);
            // Deleting an id that no longer exists must be rejected.
            Assert.False(client.Call<ValidationResponse>("DeleteWHRule", ("ruleid", rule.Id)).IsValid);
        }

        [Fact]
        public void An_exception_of_the_calendar_removes_its_day_until_it_is_deleted()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var monday = SomeFutureMonday();
            // A rule with one Tuesday segment, 8–12.
            var (rule, response) = SaveRule(calendarId, Nurse.ToString(), monday,
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.UTERY, new[] { Segment(8, 12, NewActivity("Odběry")) }));
            // The exception refers to the calendar through its planning source.
            var source = client.Call<PlanningSource[]>("GetPlanningSources").Single(s => s.Id == calendarId);
            var exception = new WHExceptionDef
            {
                Id = Guid.NewGuid(), Type = WHExceptionType.ONE_SOURCE, StartDate = monday.AddDays(1), EndDate = monday.AddDays(1),
                IsAllDay = true, Note = "Dovolená", Color = AppointmentFace.Face3, Sources = new[] { source },
            };
            try
            {
                Assert.True(response.IsValid);
                // monday + 8 is the next week's Tuesday, checked before and after the exception is
                // set to show it stays untouched.
                Assert.Single(WorkingHours(calendarId, monday.AddDays(8)));
                client.Call("SetWHException", ("whexception", exception));

                // The all-day exception on monday + 1 removes that Tuesday's segment.
                Assert.Empty(WorkingHours(calendarId, monday.AddDays(1)));
                Assert.Single(WorkingHours(calendarId, monday.AddDays(8)));
                var stored = client.Call<WHExceptionDef[]>("GetWHExceptionsV", ("sourceIDfilter", new[] { calendarId })).Single(e => e.Id == exception.Id);
                Assert.Equal("Dovolená", stored.Note);
                // The exception starts on monday + 1, so a cut-off of monday + 2 lists it and a
                // cut-off of monday excludes it.
                Assert.Contains(client.Call<WHExceptionDef[]>("GetWHExceptions", ("startBeforeDate", monday.AddDays(2)), ("count", 1000), ("sourceIDfilter", calendarId)), e => e.Id == exception.Id);
                Assert.DoesNotContain(client.Call<WHExceptionDef[]>("GetWHExceptions", ("startBeforeDate", monday), ("count", 1000), ("sourceIDfilter", calendarId)), e => e.Id == exception.Id);
            }
            finally
            {
                // The exception is deleted before the rule it shadows.
                client.Call("DeleteWHException", ("wHExceptionDef", exception));
                client.Call("DeleteWHRule", ("ruleid", rule.Id));
            }
            Assert.DoesNotContain(client.Call<WHExceptionDef[]>("GetWHExceptionsV", ("sourceIDfilter", new[] { calendarId })), e => e.Id == exception.Id);
        }

        [Fact]
        public void Validation_refuses_a_rule_overlapping_another_users_rule_in_the_calendar()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var activity = NewActivity("Převazy");
            var monday = SomeFutureMonday();
            // The nurse holds Thursday 8–12 and the physician asks for 10–14 in the same calendar,
            // overlapping 10–12.
            var (nurseRule, nurseResponse) = SaveRule(calendarId, Nurse.ToString(), monday,
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.CTVRTEK, new[] { Segment(8, 12, activity) }));
            var (physicianRule, physicianResponse) = SaveRule(calendarId, Physician.ToString(), monday,
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.CTVRTEK, new[] { Segment(10, 14, activity) }));
            try
            {
                Assert.True(nurseResponse.IsValid);
                Assert.False(physicianResponse.IsValid);
                Assert.Contains(physicianResponse.Errors, e => e.ErrorType == ValidationErrorType.DAYSEGMENT_OVERLAPS);

                var original = client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", calendarId));
                // 12–14 only touches the nurse's end at 12; ValidateWHRule checks it without
                // saving, using the current definition as both original and candidate.
                physicianRule.DaysDefinitions = new[] { new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.CTVRTEK, new[] { Segment(12, 14, activity) }) };
                Assert.True(client.Call<ValidationResponse>("ValidateWHRule", ("originalCalendarDef", original), ("calendarDefForValidation", original), ("whRuleToUpdate", physicianRule)).IsValid);
            }
            finally
            {
                client.Call("DeleteWHRule", ("ruleid", nurseRule.Id));
                client.Call("DeleteWHRule", ("ruleid", physicianRule.Id));
                // The physician's link to the calendar is removed, and the assertion after finally
                // checks it is gone.
                client.Call("RemoveCalendarFromUserCalendars", ("userid", Physician.ToString()), ("calenid", calendarId));
            }
            Assert.DoesNotContain(client.Call<CalendarWHDef[]>("GetCalendarWHDefinitionsByUser", ("userid", Physician.ToString())), c => c.CalendarId == calendarId);
        }

        [Fact]
        public void The_calendar_lists_the_colours_of_its_rules_segments()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var (rule, _) = SaveRule(calendarId, Nurse.ToString(), SomeFutureMonday(),
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.SOBOTA, new[] { Segment(8, 10, NewActivity("Sobota")) }));
            try
            {
                // Asks for one calendar only, so every returned segment must belong to it; Face1
                // comes from the Segment helper.
                var segments = client.Call<EbookingContract.WorkingHours.CalendarWHTimeSegment[]>("GetCalendarWHTimeSegments", ("calendarsId", new[] { calendarId }));

                Assert.Contains(segments, s => s.CalendarId == calendarId && s.Color == TimeSegmentFace.Face1);
                Assert.All(segments, s => Assert.Equal(calendarId, s.CalendarId));
            }
            finally
            {
                client.Call("DeleteWHRule", ("ruleid", rule.Id));
            }
        }

        [Fact]
        public void Old_activity_types_of_a_calendar_are_stored_and_cancelled()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            // Old-style activity type tied to the calendar, lasting 25 minutes.
            var type = new ActivityType { Id = Guid.NewGuid(), CalendarId = calendarId, Label = "Typ " + Guid.NewGuid().ToString("N").Substring(0, 6), Duration = 25, Color = AppointmentFace.Face4, MaxPatientNum = 1, Note = string.Empty };

            // A null origAct saves a new type.
            client.Call("SetActivityType", ("act", type), ("origAct", null), ("aisUserId", Nurse), ("compName", "TESTPC"));
            Assert.Equal(25, client.Call<ActivityType[]>("GetActivityTypes", ("calenId", calendarId), ("noPatActivity", false)).Single(a => a.Id == type.Id).Duration);
            client.Call("CancelActivityType", ("actId", type.Id), ("aisUserId", Nurse), ("compName", "TESTPC"));

            Assert.DoesNotContain(client.Call<ActivityType[]>("GetActivityTypes", ("calenId", calendarId), ("noPatActivity", false)), a => a.Id == type.Id);
        }

        [Fact]
        public void A_rules_days_are_copied_to_another_rule()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var monday = SomeFutureMonday();
            // from starts on monday with Friday 9–11; to starts two weeks later with no days.
            var (from, _) = SaveRule(calendarId, Nurse.ToString(), monday,
                new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.PATEK, new[] { Segment(9, 11, NewActivity("Očkování")) }));
            var (to, _) = SaveRule(calendarId, Nurse.ToString(), monday.AddDays(14));
            try
            {
                var original = client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", calendarId));
                var response = client.Call<ValidationResponse>("CopyRuleDefinitionToAnotherRule", ("originalCalendarDef", original), ("whRuleFromId", from.Id), ("whRuleToId", to.Id));

                Assert.True(response.IsValid, string.Join("; ", response.Errors.Select(e => e.Message)));
                client.Call("DeleteWHRule", ("ruleid", from.Id));   // the copy keeps its own segments and activities
                // monday + 18 is the Friday of to's first week; from is already deleted, so the
                // segment there can only come from the copied days.
                var copied = Assert.Single(WorkingHours(calendarId, monday.AddDays(18)));
                Assert.Equal(TimeSpan.FromHours(9), copied.BeginTime);
                Assert.Single(copied.Activities);
            }
            finally
            {
                client.Call("DeleteWHRule", ("ruleid", from.Id));
                client.Call("DeleteWHRule", ("ruleid", to.Id));
            }
        }

        [Fact]
        public void Activities_global_per_user_grouped_eServices_and_ClickDoc_are_stored_and_deleted()
        {
            var activity = NewActivity("Konzultace");
            Assert.Contains(client.Call<GlobalActivityDef[]>("GetGlobalActivities"), a => a.ID == activity.ID && a.Label == activity.Label);

            var own = new UserActivityDef { ID = Guid.NewGuid(), GlobalActivity = activity, OwnerUserID = Nurse.ToString(), Label = "Moje konzultace", Duration = 30 };
            client.Call("SetUserActivity", ("activity", own));
            Assert.Equal(30, client.Call<UserActivityDef[]>("GetUserActivities", ("userid", Nurse.ToString())).Single(a => a.ID == own.ID).Duration);
            Assert.Contains(client.Call<UserActivityDef[]>("GetUserActivitiesByGlobalActivity", ("globalActId", activity.ID)), a => a.ID == own.ID);
            client.Call("DeleteUserActivity", ("activityID", own.ID));
            Assert.DoesNotContain(client.Call<UserActivityDef[]>("GetUserActivities", ("userid", Nurse.ToString())), a => a.ID == own.ID);

            // The returned group supplies the id used for the checks and deletion.
            var group = client.Call<ActivityGroup>("SetUserActivityGroup", ("userActivity", new ActivityGroup(Guid.NewGuid(), "Skupina", new[] { activity })));
            Assert.Contains(client.Call<ActivityGroup[]>("GetUserActivityGroups", ("userid", Nurse.ToString())), g => g.GroupID == group.GroupID && g.Activities.Any(a => a.ID == activity.ID));
            client.Call("DeleteUserActivityGroup", ("groupid", group.GroupID));
            Assert.DoesNotContain(client.Call<ActivityGroup[]>("GetUserActivityGroups", ("userid", Nurse.ToString())), g => g.GroupID == group.GroupID);

            var es = new EsActivityDef { ID = Guid.NewGuid(), Label = "Web " + activity.Label, IsEnabled = true };
            client.Call("SetEsActivity", ("esActivity", es));
            // The web activity is linked by saving the global activity again with EsActivity set.
            activity.EsActivity = es;
            client.Call("SetGlobalActivity", ("activity", activity));
            Assert.Contains(client.Call<EsActivityDef[]>("GetEsActivities"), e => e.ID == es.ID);
            Assert.Equal(es.ID, client.Call<GlobalActivityDef[]>("GetGlobalActivities").Single(a => a.ID == activity.ID).EsActivity.ID);

            var clickDoc = new ClickDocActivityDef { ID = Guid.NewGuid(), GlobalActivity = activity, ClickDocID = "cd-" + activity.ID.ToString("N"), IsEnabled = true };
            client.Call("SetClickDocActivity", ("clickDocActivity", clickDoc));
            Assert.Equal(activity.ID, client.Call<ClickDocActivityDef[]>("GetClickDocActivities").Single(c => c.ID == clickDoc.ID).GlobalActivity.ID);

            // The activity stays in the list Dispose walks, so it receives a second delete after
            // the test.
            client.Call("DeleteGlobalActivity", ("globalActivityID", activity.ID));
            Assert.DoesNotContain(client.Call<GlobalActivityDef[]>("GetGlobalActivities"), a => a.ID == activity.ID);
            client.Call("DeleteEsActivity", ("esActivityID", es.ID));
            Assert.DoesNotContain(client.Call<EsActivityDef[]>("GetEsActivities"), e => e.ID == es.ID);
        }

        [Fact]
        public void The_calendar_offers_the_activities_of_the_time_segment_first()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var inSegment = NewActivity("Kontrola tlaku");
            var other = NewActivity("Jiná");
            // Describes a time segment of an arbitrary rule id that offers only inSegment.
            var info = new TimeSegmentWHInfo { RuleID = Guid.NewGuid(), UserID = Nurse.ToString(), Activities = new[] { new ActivityInfo { ActivityID = inSegment.ID, Duration = 20 } } };

            var groups = client.Call<ActivityContextGroup[]>("GetCurrentContextActivities", ("timeSegmentsWHInfo", info), ("userid", Nurse), ("pinnedCalendars", new[] { calendarId }), ("activeCalendars", new[] { calendarId }));

            // The CURRENT_TIME_SEGMENT group must hold exactly the segment's activity, while other
            // activities show up in the last group.
            Assert.Equal(inSegment.ID, Assert.Single(groups.First(g => g.ContextType == ActivityContextType.CURRENT_TIME_SEGMENT).Activities).ID);
            Assert.Contains(groups.Last().Activities, a => a.ID == other.ID);
        }

        [Fact]
        public void Users_working_hours_info_and_their_calendars_are_kept()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var name = "Sestra " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Single throws unless exactly one entry has AisId 3.
            var nurse = client.Call<UserWHInfoDef[]>("GetUserWHInfo").Single(u => u.User.AisId == Nurse);

            // Keeps the user and its HasEsCalendar flag and replaces only the name, which gets a
            // random suffix.
            client.Call("SetUserWHInfo", ("userinfo", new UserWHInfoDef(nurse.User, name, nurse.HasEsCalendar)));
            client.Call("AddCalendarToUserCalendars", ("userid", Nurse.ToString()), ("calenid", calendarId));

            Assert.Equal(name, client.Call<UserWHInfoDef[]>("GetUserWHInfo").Single(u => u.User.AisId == Nurse).UserEsName);
            Assert.Contains(client.Call<CalendarWHDef[]>("GetCalendarWHDefinitionsByUser", ("userid", Nurse.ToString())), c => c.CalendarId == calendarId);
            Assert.Contains(client.Call<CalendarWHDef[]>("GetCalendarWHDefinitions", ("calendarIds", new[] { calendarId })), c => c.UsersWHRules.ContainsKey(Nurse.ToString()));
            client.Call("PrepareCalendarsWHDefinitions");
            Assert.Contains(client.Call<PlanningSource[]>("GetPlanningSources"), s => s.Id == calendarId && s.Type == PlanningSourceType.CALENDAR);
            // The constructor's migration call makes the server report no pending migration.
            Assert.False(client.Call<WorkingHoursInfo>("GetWorkingHoursInfo").MigrationNeeded);
        }

        [Fact]
        public void The_old_editor_stores_and_reads_its_working_hours_definitions()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, Nurse);
            var day = AppointmentJobsTests.SomeFutureDay();
            // A weekly 7–11 definition with 15-minute units on the weekday of the chosen day.
            var def = new TimeSegmentDef
            {
                Id = Guid.NewGuid(), CalendarId = calendarId, StartDate = day, DayType = day.DayOfWeek, BeginTime = TimeSpan.FromHours(7),
                EndTime = TimeSpan.FromHours(11), UnitTime = 15, Repetition = RepeatPeriod.Weekly, Type = TimeSegmentType.Timed, Label = "Ordinace",
            };

            // With an empty original list the definition is added.
            client.Call("SetWorkingHoursDefs", ("listDefs", new List<TimeSegmentDef> { def }), ("origListDefs", new List<TimeSegmentDef>()), ("aisUserId", Nurse), ("compName", "TESTPC"), ("clientId", client.ClientId));
            var read = client.Call<TimeSegmentDef[]>("GetWorkingHoursDefs", ("day", day.DayOfWeek), ("calenId", calendarId), ("date", day), ("validOnly", true)).Single(d => d.Id == def.Id);
            Assert.Equal(TimeSpan.FromHours(7), read.BeginTime);

            // Passing the stored definition as original with an empty new list removes it.
            client.Call("SetWorkingHoursDefs", ("listDefs", new List<TimeSegmentDef>()), ("origListDefs", new List<TimeSegmentDef> { read }), ("aisUserId", Nurse), ("compName", "TESTPC"), ("clientId", client.ClientId));
            Assert.DoesNotContain(client.Call<TimeSegmentDef[]>("GetWorkingHoursDefs", ("day", day.DayOfWeek), ("calenId", calendarId), ("date", day), ("validOnly", true)), d => d.Id == def.Id);
        }
    }
}
