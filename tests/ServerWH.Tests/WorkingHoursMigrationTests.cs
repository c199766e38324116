/*
 * Tests the move from old (v1) repeating time-segment definitions to working-hours rules, and the
 * one-time loading of default activities, through WHDataManagerServerImpl over an in-memory
 * LegacyParent. LegacyParent extends FakeParent with a manifest dictionary and lists of old
 * definitions and activities, so each write of the manager (manifest flags, activities, rules,
 * user calendars) can be read back after a call. The tests expect the manifest keys wh_migrated
 * and wh_activities_initialized to make a repeated Migrate or SetDefaultActivitiesIfNeeded create
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using cz.valvivex.com.EBooking;
using EBookingServer;
using Xunit;

namespace ServerWH.Tests
{
    /// <summary>The in-memory practice with a manifest, activities and old (v1) working-hours definitions.</summary>
    internal class LegacyParent : FakeParent, IWHDataManagerParent
    {
        /// <summary>
        /// Listing IWHDataManagerParent again in the base list makes calls through that interface
        /// map to the new members below instead of to FakeParent's, which throw
        /// NotSupportedException; a FakeParent-typed reference still reaches the hidden versions.
        /// </summary>
        public readonly Dictionary<string, string> Manifest = new Dictionary<string, string>();
        public readonly List<TimeSegmentDef> OldDefinitions = new List<TimeSegmentDef>();
        public readonly List<GlobalActivityDef> Activities = new List<GlobalActivityDef>();
        public readonly List<EsActivityDef> EsActivities = new List<EsActivityDef>();

        /// <summary>
        /// A missing key gives string.Empty and usecache is ignored, so each read sees the latest
        /// SetValueInManifest.
        /// </summary>
        public new string GetValueFromManifest(string name, bool usecache) => Manifest.TryGetValue(name, out var value) ? value : string.Empty;
        public new void SetValueInManifest(string propertyname, string value) => Manifest[propertyname] = value;
        /// <summary>
        /// Every old definition is returned, whatever calendar it belongs to.
        /// </summary>
        public new TimeSegmentDef[] GetAllActiveTimeSegmentsFromAllCalendars() => OldDefinitions.ToArray();
        public new ActivityType[] GetAllActivityTypes(bool noPatActivities) => new ActivityType[0];
        public new ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity) => new ActivityType[0];
        /// <summary>
        /// Clears rules and global activities only; EsActivities, UserCalendars and Manifest keep
        /// their content.
        /// </summary>
        public new void DeleteWholeWorkingHours() { Rules.Clear(); Activities.Clear(); }
        public new GlobalActivityDef[] GetGlobalActivities() => Activities.ToArray();
        public new void SetGlobalActivity(GlobalActivityDef activity) => Activities.Add(activity);
        public new void SetEsActivity(EsActivityDef esActivity) => EsActivities.Add(esActivity);
        /// <summary>
        /// origRule is ignored: newRule replaces whatever is stored under its Id, then the
        /// working-hours definition of its calendar is revoked from the shared Cache.
        /// </summary>
        public new void SetWHRule(WHRuleDef origRule, WHRuleDef newRule)
        {
            Rules[newRule.Id] = newRule;
            ((IEBookingCacheRevoke)Cache).RevokeCalendarWHDefinition(newRule.CalendarId);
        }
    }

    public class WorkingHoursMigrationTests
    {
        /// <summary>
        /// Days since Monday are (DayOfWeek + 6) % 7, so the offset is 1 to 7 and the result is
        /// always a later Monday: on a Wednesday 7 - 2 = 5 days ahead, on a Sunday 1, on a Monday
        /// itself 7.
        /// </summary>
        private static readonly DateTime NextMonday = DateTime.Today.AddDays(7 - ((int)DateTime.Today.DayOfWeek + 6) % 7);

        /// <summary>
        /// Week numbers start on Monday and week 1 is the first week with at least four days in the
        /// new year; the parity of that number decides the Even repetition below.
        /// </summary>
        private static bool IsEvenWeek(DateTime date) =>
            CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) % 2 == 0;

        /// <summary>
        /// DayType is taken from the start date, so the definition repeats on that weekday; from
        /// and to are whole hours and unit becomes UnitTime.
        /// </summary>
        private static TimeSegmentDef OldDefinition(Guid calendarId, DateTime start, int from, int to, RepeatPeriod repetition, string label, int unit) => new TimeSegmentDef
        {
            Id = Guid.NewGuid(), CalendarId = calendarId, StartDate = start, DayType = start.DayOfWeek, BeginTime = TimeSpan.FromHours(from), EndTime = TimeSpan.FromHours(to),
            UnitTime = unit, Repetition = repetition, Type = TimeSegmentType.Timed, Label = label, Color = TimeSegmentFace.Face1, Note = string.Empty,
        };

        [Fact]
        public void Migration_turns_weekly_and_even_week_definitions_into_rules_with_activities()
        {
            var parent = new LegacyParent();
            // Six weeks before NextMonday, still a Monday, so both old definitions start in the
            // past, on a Monday and on a Wednesday.
            var started = NextMonday.AddDays(-42);
            parent.OldDefinitions.Add(OldDefinition(parent.CalendarId, started, 8, 12, RepeatPeriod.Weekly, "Ordinace", 15));
            parent.OldDefinitions.Add(OldDefinition(parent.CalendarId, started.AddDays(2), 13, 15, RepeatPeriod.Even, "Odběry", 10));
            var wh = new WHDataManagerServerImpl(parent, parent);
            // Before Migrate the manifest has no wh_migrated value, and the manager reports a
            // migration as needed.
            Assert.True(wh.GetWorkingHoursInfo().MigrationNeeded);

            Assert.True(wh.Migrate(false).IsValid);

            Assert.Equal("true", parent.Manifest["wh_migrated"]);
            Assert.False(wh.GetWorkingHoursInfo().MigrationNeeded);
            // One global activity per distinct old label.
            Assert.Equal(new[] { "Odběry", "Ordinace" }, parent.Activities.Select(a => a.Label).OrderBy(l => l));
            Assert.All(parent.Rules.Values, r => Assert.Equal(WHRuleType.NORMAL, r.Type));
            // User "5" is the user of FakeParent.LoginInfo, so the migrated calendar is assigned
            // to the logged-in user.
            Assert.Contains(Tuple.Create("5", parent.CalendarId), parent.UserCalendars);

            var monday = Assert.Single(wh.GetWorkingHours2(new[] { new DateSegmentRef(parent.CalendarId, NextMonday) }));
            Assert.Equal((TimeSpan.FromHours(8), TimeSpan.FromHours(12)), (monday.BeginTime, monday.EndTime));
            var ordinace = parent.Activities.Single(a => a.Label == "Ordinace");
            // The old UnitTime of 15 becomes the activity's recommended duration.
            Assert.Equal(15, ordinace.RecommendedDuration);
            Assert.Equal(ordinace.ID, Assert.Single(monday.Activities).ActivityID);
            // Takes NextMonday if its week number is even, otherwise the Monday a week later, then
            // moves two days on to the Wednesday of an even week.
            var evenWednesday = (IsEvenWeek(NextMonday) ? NextMonday : NextMonday.AddDays(7)).AddDays(2);
            Assert.Equal(TimeSpan.FromHours(13), Assert.Single(wh.GetWorkingHours2(new[] { new DateSegmentRef(parent.CalendarId, evenWednesday) })).BeginTime);
            // A week later the week number is odd, so the Even definition yields no segment.
            Assert.Empty(wh.GetWorkingHours2(new[] { new DateSegmentRef(parent.CalendarId, evenWednesday.AddDays(7)) }));
        }

        [Fact]
        public void Migration_marked_only_creates_nothing_and_runs_once()
        {
            var parent = new LegacyParent();
            parent.OldDefinitions.Add(OldDefinition(parent.CalendarId, NextMonday.AddDays(-7), 8, 12, RepeatPeriod.Weekly, "Ordinace", 15));
            var wh = new WHDataManagerServerImpl(parent, parent);

            // Migrate(true) only records the migration as done; the following Migrate(false) must
            // then find nothing left to migrate.
            Assert.True(wh.Migrate(true).IsValid);
            Assert.True(wh.Migrate(false).IsValid);

            Assert.Empty(parent.Rules);
            Assert.Empty(parent.Activities);
        }

        [Fact]
        public void Default_activities_are_loaded_once_from_the_shipped_document()
        {
            var parent = new LegacyParent();
            var wh = new WHDataManagerServerImpl(parent, parent);
            var users = new[] { new User { AisId = 5, Name = "MUDr. Test", Specialty = "001" } };

            // The first call fills the activities; clearing them and calling again checks that the
            // manifest flag, not the presence of activities, stops a second load.
            wh.SetDefaultActivitiesIfNeeded(users);
            var loaded = parent.Activities.Select(a => a.Label).ToArray();
            parent.Activities.Clear();
            wh.SetDefaultActivitiesIfNeeded(users);

            Assert.Contains("Kontrola", loaded);
            // EsActivities is not cleared between the calls, so Single also proves the second call
            // added no ES activity.
            Assert.Equal("Očkování", Assert.Single(parent.EsActivities).Label);
            Assert.Empty(parent.Activities);
            Assert.Equal("true", parent.Manifest["wh_activities_initialized"]);
        }
    }
}
