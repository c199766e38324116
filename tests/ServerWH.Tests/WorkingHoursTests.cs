/*
 * Supplies FakeParent, an in-memory data layer for one practice with one calendar, and tests of
 * WHDataManagerServerImpl on top of it: blocking a day by an all-day exception, assigning a
 * calendar to a user when rules are created, parsing a default activity from an XML element, and
 * splitting a multi-day exception into per-day holidays. Rules, user-calendar pairs and exceptions
 * live in public collections that tests fill before building the manager and inspect afterwards.
 * Members the tests do not need throw NotSupportedException, so a test that makes the manager
 * reach one of them fails with that exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBookingServer;
using valvivex.lib.service;
using Xunit;

namespace ServerWH.Tests
{
    /// <summary>In-memory data layer of one practice for the working-hours manager.</summary>
    internal class FakeParent : IWHDataManagerParent, G2WHDataManager
    {
        /// <summary>
        /// Static, so every FakeParent in a run shares the database id used by LoginInfo and by the
        /// calendar owner id; CalendarId instead is new per instance.
        /// </summary>
        public static readonly Guid Db = Guid.NewGuid();
        public readonly Guid CalendarId = Guid.NewGuid();
        public readonly Dictionary<Guid, WHRuleDef> Rules = new Dictionary<Guid, WHRuleDef>();
        public readonly List<Tuple<string, Guid>> UserCalendars = new List<Tuple<string, Guid>>();
        public readonly List<WHExceptionDef> Exceptions = new List<WHExceptionDef>();
        /// <summary>
        /// Ids passed to DeleteWHRule, kept even when no rule with that id was stored.
        /// </summary>
        public readonly List<Guid> DeletedRules = new List<Guid>();

        /// <summary>
        /// A real EBookingCache instance, which LegacyParent casts to IEBookingCacheRevoke when a
        /// rule is stored.
        /// </summary>
        public IEBookingCache Cache { get; } = new EBookingCache();
        /// <summary>
        /// Built from Db and the numbers 5 and "5", which match the user returned by GetUsers and
        /// the owner id built in GetCalendars.
        /// </summary>
        public ILoginInfoServerSide2 LoginInfo { get; } = new EBookingServer.LoginInfo(Db, 5, "5", "PC", "client", string.Empty, "1", "PCDOKTOR", "cache://x");

        public void AddCalendarToUserCalendars(string userid, Guid calenid) => UserCalendars.Add(Tuple.Create(userid, calenid));
        /// <summary>
        /// Stores the rule with a fresh id and an empty, non-null DaysDefinitions; it does not
        /// touch UserCalendars, so any calendar assignment after CreateWHRule comes from the
        /// manager.
        /// </summary>
        public WHRuleDef CreateWHRule(Guid calenidarID, string userID, DateTime startDate, WHRuleType type)
        {
            var rule = new WHRuleDef(calenidarID, userID, Guid.NewGuid(), startDate, type) { DaysDefinitions = new DayDefinition[0] };
            Rules[rule.Id] = rule;
            return rule;
        }
        /// <summary>
        /// Removing an unknown id is a no-op for Rules but is still recorded.
        /// </summary>
        public void DeleteWHRule(Guid ruleId) { DeletedRules.Add(ruleId); Rules.Remove(ruleId); }
        /// <summary>
        /// Built anew on every call: the calendar's rules grouped by user id; a calendar without
        /// rules gives an empty dictionary.
        /// </summary>
        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId) => new CalendarWHDef
        {
            CalendarId = calendarId,
            UsersWHRules = Rules.Values.Where(r => r.CalendarId == calendarId).GroupBy(r => r.UserID).ToDictionary(g => g.Key, g => g.ToArray()),
        };
        /// <summary>
        /// Distinct turns duplicate user-calendar pairs into one id, so this alone cannot show
        /// whether a pair was added twice.
        /// </summary>
        public Guid[] GetCalendarWHDefinitionIDsByUser(string userid) => UserCalendars.Where(uc => uc.Item1 == userid).Select(uc => uc.Item2).Distinct().ToArray();
        /// <summary>
        /// The same single calendar is returned for any dbid; its owner id joins Db and 5 with an
        /// underscore.
        /// </summary>
        public Calendar[] GetCalendars(Guid dbid) => new[] { new Calendar { Id = CalendarId, Name = "Ordinace", OwnerAisId = $"{Db}_5" } };
        /// <summary>
        /// Every stored exception is returned, whatever sourceID or sources are asked for.
        /// </summary>
        public WHExceptionDef[] GetWHExceptions(Guid sourceID, Dictionary<string, PlanningSource> sources) => Exceptions.ToArray();
        /// <summary>
        /// null for an unknown rule id.
        /// </summary>
        public WHRuleDef GetWHRule(Guid ruleid) => Rules.TryGetValue(ruleid, out var rule) ? rule : null;
        /// <summary>
        /// One user, whatever the arguments.
        /// </summary>
        public User[] GetUsers(int aisUserId, string compName) => new[] { new User { AisId = 5, Name = "MUDr. Test", Role = "L" } };

        /// <summary>
        /// From here on every member throws NotSupportedException; LegacyParent hides several of
        /// them with working versions.
        /// </summary>
        public void DeleteActivityGroup(Guid groupid) => throw new NotSupportedException();
        public void DeleteEsActivity(Guid esActivityID) => throw new NotSupportedException();
        public void DeleteGlobalActivity(Guid globalActivityID) => throw new NotSupportedException();
        public void DeleteUserActivity(Guid activityID) => throw new NotSupportedException();
        public void DeleteWHException(WHExceptionDef wHExceptionDef, PlanningSource[] sources) => throw new NotSupportedException();
        public void DeleteWholeWorkingHours() => throw new NotSupportedException();
        public ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity) => throw new NotSupportedException();
        public TimeSegmentDef[] GetAllActiveTimeSegmentsFromAllCalendars() => throw new NotSupportedException();
        public ActivityType[] GetAllActivityTypes(bool noPatActivities) => throw new NotSupportedException();
        public Appointment[] GetAppointments(DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps) => throw new NotSupportedException();
        public ClickDocActivityDef[] GetClickDocActivities(GlobalActivityDef[] globalActivities) => throw new NotSupportedException();
        public ClickDocActivityDef[] GetClickDocActivities() => throw new NotSupportedException();
        public EsActivityDef[] GetEsActivities() => throw new NotSupportedException();
        public GlobalActivityDef[] GetGlobalActivities(EsActivityDef[] esActivities) => throw new NotSupportedException();
        public GlobalActivityDef[] GetGlobalActivities() => throw new NotSupportedException();
        public GlobalActivityDef[] GetGlobalActivitiesByEsActivity(EsActivityDef esActivity) => throw new NotSupportedException();
        public ActivityGroup[] GetGlobalActivityGroups(GlobalActivityDef[] globalactivities) => throw new NotSupportedException();
        public List<EbookingContract.ESERVICES.Holiday> GetHolidaysFromDb(string vxinstitutionId) => throw new NotSupportedException();
        public UserActivityDef[] GetUserActivities(string userid, GlobalActivityDef[] globalActivities) => throw new NotSupportedException();
        public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId) => throw new NotSupportedException();
        public UserWHInfoDef[] GetUserWHInfo(User[] users) => throw new NotSupportedException();
        public string GetValueFromManifest(string name, bool usecache) => throw new NotSupportedException();
        public void GetWorkingHoursForDateSegmentRef(DateSegmentRef ds, Queue<TimeSegment> result) => throw new NotSupportedException();
        public void RemoveCalendarFromUserCalendars(string userid, Guid calenid) => throw new NotSupportedException();
        public ActivityGroup SetActivityGroup(ActivityGroup userActivity) => throw new NotSupportedException();
        public void SetClickDocActivity(ClickDocActivityDef clickDocActivity) => throw new NotSupportedException();
        public void SetEsActivity(EsActivityDef esActivity) => throw new NotSupportedException();
        public void SetGlobalActivity(GlobalActivityDef activity) => throw new NotSupportedException();
        public void SetUserActivity(UserActivityDef uadefs) => throw new NotSupportedException();
        public void SetUserWHInfo(UserWHInfoDef userinfo) => throw new NotSupportedException();
        public void SetValueInManifest(string propertyname, string value) => throw new NotSupportedException();
        public void SetWHException(WHExceptionDef whexception, PlanningSource[] sources) => throw new NotSupportedException();
        public void SetWHRule(WHRuleDef origRule, WHRuleDef newRule) => throw new NotSupportedException();
        public void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, Guid aisDbId, int aisUserId, string compName, string clientId) => throw new NotSupportedException();
    }

    public class WorkingHoursTests
    {
        /// <summary>
        /// A fixed Monday later than the start of the rule below, so the weekly Monday definition
        /// applies to it.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        /// <summary>
        /// xUnit creates a new test-class instance for every test, so each test gets its own
        /// activity id.
        /// </summary>
        private readonly GlobalActivityDef checkup = new GlobalActivityDef { ID = Guid.NewGuid(), Label = "Kontrola", RecommendedDuration = 20 };

        /// <summary>A weekly rule of user 5 from 2026-01-05: Monday 8:00-12:00 offering the check-up.</summary>
        private FakeParent practiceWithMondayRule()
        {
            var parent = new FakeParent();
            var rule = new WHRuleDef(parent.CalendarId, "5", Guid.NewGuid(), new DateTime(2026, 1, 5), WHRuleType.NORMAL)
            {
                DaysDefinitions = new[]
                {
                    new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.PONDELI, new[]
                    {
                        new DaySegmentDef(Guid.NewGuid(), new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0), new ActivityGroup(Guid.NewGuid(), "g", new[] { checkup }), TimeSegmentType.Timed, AppointmentFace.Face1),
                    }),
                },
            };
            // The rule is stored directly rather than through CreateWHRule, so the user-calendar
            // pair has to be added by hand next.
            parent.Rules[rule.Id] = rule;
            // Links user 5 to the calendar, as GetCalendarWHDefinitionIDsByUser reads it.
            parent.UserCalendars.Add(Tuple.Create("5", parent.CalendarId));
            return parent;
        }

        [Fact]
        public void AnAllDayExceptionBlocksTheDayAndShowsAsABlockedAppointment()
        {
            var parent = practiceWithMondayRule();
            // EndDate equal to StartDate with IsAllDay set blocks only that Monday; Note and Color
            // are what the blocked appointment should show.
            parent.Exceptions.Add(new WHExceptionDef { Id = Guid.NewGuid(), Type = WHExceptionType.ALL_INSTITUTION, StartDate = Monday, EndDate = Monday, IsAllDay = true, Note = "Dovolená", Color = AppointmentFace.Face3 });
            var wh = new WHDataManagerServerImpl(parent, parent);
            var segment = new[] { new DateSegmentRef(parent.CalendarId, Monday) };

            // The Monday rule would give 8:00-12:00, so an empty result means the exception
            // removed the whole segment.
            Assert.Empty(wh.GetWorkingHours2(segment));
            var blocked = Assert.Single(wh.GetWHBlockedFakeAppointments(segment));
            Assert.Equal(AppointmentSource.WhBlockedException, blocked.Source);
            Assert.Equal("Dovolená", blocked.Label);
            Assert.Equal(TimeSpan.Zero, blocked.BeginTime);
            // A second call must give the same Id, so the fake appointment id stays stable for the
            // same exception and day.
            Assert.Equal(blocked.Id, wh.GetWHBlockedFakeAppointments(segment)[0].Id);
            // The day after EndDate has no blocked appointment.
            Assert.Empty(wh.GetWHBlockedFakeAppointments(new[] { new DateSegmentRef(parent.CalendarId, Monday.AddDays(1)) }));
        }

        [Fact]
        public void CreatingARuleAssignsTheCalendarToTheUserOnce()
        {
            var parent = new FakeParent();
            var wh = new WHDataManagerServerImpl(parent, parent);

            // Two rules of user 7 in the same calendar; the second, a ONE_WEEK rule, starts a week
            // later.
            wh.CreateWHRule(parent.CalendarId, "7", Monday, WHRuleType.NORMAL);
            wh.CreateWHRule(parent.CalendarId, "7", Monday.AddDays(7), WHRuleType.ONE_WEEK);

            // FakeParent.AddCalendarToUserCalendars adds duplicates to the list, so a single pair
            // shows the manager assigned the calendar only once.
            Assert.Single(parent.UserCalendars, uc => uc.Item1 == "7" && uc.Item2 == parent.CalendarId);
            Assert.Equal(2, parent.Rules.Count);
            Assert.Single(wh.GetCalendarWHDefinitionsByUser("7"));
        }

        [Fact]
        public void DefaultActivityIsReadFromItsElement()
        {
            // label, duration and color come from child elements; the text of eservices names the
            // ES activity and its enabled attribute sets IsEservicesEnabled.
            var act = ActivityConvertor.ConvertStringToActivityDef("<a><label>Očkování</label><duration>15</duration><color>Face4</color><eservices enabled='false'>Vakcína</eservices></a>");

            Assert.Equal("Očkování", act.Label);
            Assert.Equal(15, act.RecommendedDuration);
            Assert.Equal(AppointmentFace.Face4, act.Color);
            // The single color element sets both Color and ColorEvent.
            Assert.Equal(AppointmentFace.Face4, act.ColorEvent);
            Assert.Equal("Vakcína", act.EsActivity.Label);
            Assert.False(act.IsEservicesEnabled);
        }

        [Fact]
        public void AnExceptionOverSeveralDaysEndingAtMidnightGivesOneHolidayForEachDay()
        {
            var parent = practiceWithMondayRule();
            // Runs Monday 12:00 to Wednesday with EndTime zero and IsAllDay false, which the test
            // expects to be read as the end of Wednesday rather than its start.
            parent.Exceptions.Add(new WHExceptionDef { Id = Guid.NewGuid(), Type = WHExceptionType.ALL_INSTITUTION, StartDate = Monday, EndDate = Monday.AddDays(2), StartTime = new TimeSpan(12, 0, 0), EndTime = TimeSpan.Zero, IsAllDay = false, Note = "Školení" });
            var wh = new WHDataManagerServerImpl(parent, parent);

            var holidays = wh.GetClickDocHolidaysFromWHExceptions(new[] { parent.CalendarId });

            // Start and end dates are both included, so three days give three holidays.
            Assert.Equal(new[] { Monday, Monday.AddDays(1), Monday.AddDays(2) }, holidays.Select(h => h.BeginDate).OrderBy(d => d));
            // Each holiday ends on its own day at 23:59:59, also the first one that begins at noon
            // and the last one whose exception ends at 0:00.
            Assert.All(holidays, h => Assert.Equal((h.BeginDate, new TimeSpan(23, 59, 59)), (h.EndDate, h.EndTime)));
        }
    }
}
