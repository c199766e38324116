using System;
using System.Collections.Generic;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Working-hours models without a server: the vacation list.
    /// </summary>
    public class WorkingHoursModelsTests
    {
        private class Server : IWHExceptionsModelDataManager, IWHExceptionsModelParent
        {
            public readonly List<WHExceptionDef> Saved = new List<WHExceptionDef>();
            public IEservicesModel Eservices => null;
            public Calendar[] ActiveCalendars => new Calendar[0];
            public List<Category> GetCategories() => new List<Category>();
            public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage) { }
            public void DeleteWHException(WHExceptionDef wHExceptionDef) { }
            public PlanningSource[] GetPlanningSources() => new PlanningSource[0];
            public WHExceptionDef[] GetWHExceptions(DateTime startBeforeDate, int count, Guid sourceID) => new WHExceptionDef[0];
            public void SetWHException(WHExceptionDef whexception) => Saved.Add(whexception);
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
    }
}
