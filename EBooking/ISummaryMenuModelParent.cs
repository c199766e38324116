/*
 * Owner of the summary menu. It raises property changes and supplies the cursor reference,
 * selected calendars, streams of changed date segments and to-do task clicks, and observable to-do
 * task queries, and it takes refreshed tasks back through RefreshPatientInfoTodoTasks.
 */
namespace EBooking
{
    using CalendarCntl.Contract;

    using cz.valvivex.com.EBooking;

    using EbookingContract;

    using System;
    using System.ComponentModel;

    public interface ISummaryMenuModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        IObservable<DateSegmentRef[]> ChangedDateSegmentRefs { get; }

        IDateTimeSegmentRef CurrentCursorRef { get;}

        Calendar[] SelCalens { get; }

        IObservable<Object> ToDoTaskClickedObservable { get; }

        Boolean ClickDocIsImplemented { get; }

        #endregion

        /// <summary>
        /// Start and end dates are nullable here, unlike GetToDoTasksObservable below.
        /// </summary>
        IObservable<ToDoTaskSatisfactionSugest[]> GetSatisfactoryToDoTasksObservable(Guid[] calendars, DateTime? startDate, DateTime? endDate);

        IObservable<ToDoTask[]> GetToDoTasksObservable(DateTime startDate, DateTime endDate);

        void RefreshPatientInfoTodoTasks(ToDoTask[] tasks);
    }
}
