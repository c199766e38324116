using System;
using System.Collections.Generic;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EBooking.WorkingHours;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Working-hours models without a server: the vacation list and the calendar picker of a user's working hours.
    /// </summary>
    public class WorkingHoursModelsTests
    {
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
            var model = new WHExceptionsModel(server, server, null) { ErrorMessageService = errors.Add };
            model.NewWHExcCommand.Execute(null);
            model.SelectedItem.Sources = new[] { new PlanningSource(Guid.NewGuid(), "Ordinace", PlanningSourceType.NONE) };
            model.SelectedItem.StartDate = new DateTime(2025, 1, 1);
            model.SelectedItem.EndDate = new DateTime(2025, 12, 31);
            model.SaveWHExcCommand.Execute(null);

            Assert.Empty(errors);
            Assert.Single(server.Saved);
        }

        [Fact]
        public void Adding_a_calendar_with_none_chosen_adds_nothing()
        {
            var server = new Server();
            var model = new NewCalendarModel(server);
            model.NewCalendarCommand.Execute(null);
            model.AddCalendarCommand.Execute(null);

            Assert.Empty(server.Added);
        }
    }
}
