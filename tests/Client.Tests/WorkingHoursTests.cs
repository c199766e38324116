/*
 * Checks the working-hours editor's models without a server, through fakes that record what the
 * models send out. Copying tests build a one-day rule and watch which rules reach validation; the
 * exceptions and calendar tests drive the models' commands and inspect what was saved or added.
 * Each test creates fresh fakes, so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EBooking.WorkingHours;
using EbookingContract.WorkingHours;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The working-hours editor's models without a server: a rule copied to a doctor's calendar and dates, the vacation list and the calendar picker of a user's working hours.
    /// </summary>
    public class WorkingHoursTests
    {
        /// <summary>
        /// Fake parent with one calendar, one doctor and user "1" without rules; it records each
        /// rule sent for validation and accepts every call.
        /// </summary>
        private class Editor : ICopyRulesModelParent, IWHRuleModelParent
        {
            public readonly User Doctor = new User("10000001", "MUDr. Jana Dvořáková", "L", 1, "001", "Dvořáková J.", "JD", false);
            public readonly Calendar Calendar = new Calendar { Id = Guid.NewGuid(), Name = "Ordinace" };
            public readonly List<WHRuleDef> Validated = new List<WHRuleDef>();
            public Calendar[] Calendars => new[] { Calendar };
            public ICopyRulesModelParent CopyRuleDataManager => this;
            public bool IsEditMode => false;
            public Subject<RuleSelectInfo> SelectedRule { get; } = new Subject<RuleSelectInfo>();
            public ValidationResponse CopyRuleDefinitionToAnotherRule(Guid calendarToCreateRulesID, string userid, Guid whRuleFromId, Guid[] whRulesToId) => new ValidationResponse(true);
            public void CopyRuleToUser(User user, WHRuleDefPresenter wHRuleDefPresenter) { }
            public WHRuleDef CreateWHRule(Guid calendarid, string p, DateTime dateTime, WHRuleType type) => new WHRuleDef(calendarid, p, Guid.NewGuid(), dateTime, type);
            public ValidationResponse DeleteRule(WHRuleDef rule) => new ValidationResponse(true);
            /// <summary>
            /// Any calendar id maps to the single definition the fake holds.
            /// </summary>
            public CalendarWHDef GetCalendarWHDefinition(Guid calendarId) => GetCalendarWHDefinitionsByUser("1")[0];
            public CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid) => new[] { new CalendarWHDef { CalendarId = Calendar.Id, UsersWHRules = new Dictionary<string, WHRuleDef[]> { { "1", new WHRuleDef[0] } } } };
            public List<User> GetUsers() => new List<User> { Doctor };
            User[] IWHRuleModelParent.GetUsers() => GetUsers().ToArray();
            public bool HasUserWHEditPermission(Guid calendarID) => true;
            public ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate)
            {
                Validated.Add(whRuleToUpdate);
                return new ValidationResponse(true);
            }
        }

        /// <summary>
        /// A date that falls on a Monday, matching the Monday day definition of the test rule.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2031, 3, 3);

        /// <summary>
        /// A one-day rule of the given user with a single Monday day definition and no time
        /// segments.
        /// </summary>
        private static WHRuleDefPresenter OneDayRule(Editor editor, string userId) => new WHRuleDefPresenter(
            new WHRuleDef(editor.Calendar.Id, userId, Guid.NewGuid(), Monday, WHRuleType.ONE_DAY)
            {
                DaysDefinitions = new[] { new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.PONDELI, new DaySegmentDef[0]) }
            }, null, editor);

        [Fact]
        public void A_rule_of_the_universal_working_hours_is_offered_for_copying_to_the_first_doctor()
        {
            var editor = new Editor();

            // The universal user is not in the fake's user list, so the model falls back to the
            // first doctor and his only calendar.
            var model = new CopyRulesModel(editor, OneDayRule(editor, UniversalWHUser.ID.ToString()));

            Assert.Equal(editor.Doctor.AisId, model.SelectedUser.AisId);
            Assert.Equal(editor.Calendar.Id, model.SelectedCalendar.CalendarId);
        }

        [Fact]
        public void A_one_day_exception_copied_to_a_wednesday_keeps_its_own_monday()
        {
            var editor = new Editor();
            var rule = OneDayRule(editor, "1");
            var model = new CopyRulesModel(editor, rule);

            // Two days after the Monday is a Wednesday; adding that date sends a copy of the rule
            // to validation.
            model.AddDate(Monday.AddDays(2));

            Assert.Equal(DayOfWeekInIdentifier.STREDA, editor.Validated.Single().DaysDefinitions.Single().DayOfWeek);
            // The source rule still has its Monday, so the copy got its own day definitions
            // instead of sharing the source's.
            Assert.Equal(DayOfWeekInIdentifier.PONDELI, rule.DaysDefinitions.Single().DayOfWeek);
        }

        /// <summary>
        /// Fake data source that records saved exceptions and added calendars and otherwise returns
        /// empty lists.
        /// </summary>
        private class Server : IWHExceptionsModelDataManager, IWHExceptionsModelParent, INewCalendarModelParent
        {
            public readonly List<WHExceptionDef> Saved = new List<WHExceptionDef>();
            public readonly List<Guid> Added = new List<Guid>();
            public IEservicesModel Eservices => null;
            public Calendar[] ActiveCalendars => new Calendar[0];
            public List<Category> GetCategories() => new List<Category>();
            public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage) { }
            public void DeleteWHException(WHExceptionDef wHExceptionDef) { }
            public PlanningSource[] GetPlanningSources() => new PlanningSource[0];
            public WHExceptionDef[] GetWHExceptions(DateTime startBeforeDate, int count, Guid sourceID) => new WHExceptionDef[0];
            public void SetWHException(WHExceptionDef whexception) => Saved.Add(whexception);
            public void AddCalendarToUserCalendars(Guid calendarID) => Added.Add(calendarID);
            public Calendar[] GetCalendars() => new Calendar[0];
            public Guid[] GetUserCaledars() => new Guid[0];
            public bool HasUserWHEditPermission(Guid calendarID) => true;
        }

        [Fact]
        public void A_vacation_over_a_whole_calendar_year_is_saved()
        {
            var server = new Server();
            var errors = new List<string>();
            // Errors are collected into a list instead of being shown, so the test can assert
            // there were none.
            var model = new WHExceptionsModel(server, server, null) { ErrorMessageService = errors.Add };
            // The new-exception command creates the item that SelectedItem then exposes for
            // editing.
            model.NewWHExcCommand.Execute(null);
            model.SelectedItem.Sources = new[] { new PlanningSource(Guid.NewGuid(), "Ordinace", PlanningSourceType.NONE) };
            // The exception spans the first to the last day of one year, the full span this test
            // expects to be accepted.
            model.SelectedItem.StartDate = new DateTime(2025, 1, 1);
            model.SelectedItem.EndDate = new DateTime(2025, 12, 31);
            model.SaveWHExcCommand.Execute(null);

            Assert.Empty(errors);
            Assert.Single(server.Saved);
            Assert.True(model.Modified);
        }

        [Fact]
        public void Adding_a_calendar_with_none_chosen_adds_nothing()
        {
            var server = new Server();
            var model = new NewCalendarModel(server);
            model.NewCalendarCommand.Execute(null);
            // Adding right after opening the new-calendar dialog, with no calendar chosen, must
            // not reach the server.
            model.AddCalendarCommand.Execute(null);

            Assert.Empty(server.Added);
        }
    }
}
