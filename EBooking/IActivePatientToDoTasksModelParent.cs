namespace EBooking
{
    using System;
    using System.ComponentModel;

    using CalendarCntl.Contract;

    using EbookingContract;

    public interface IActivePatientToDoTasksModelParent : INotifyPropertyChanged
    {
        AbstractPatient ActivePatientAbstract { get; }

        bool ActivePatientToDoTasksExpanded { get; set; }

        double LeftInfoPannelItemWidth { get; }

        /// <summary> Gets the refresh active patient tasks observer.</summary>
        /// <value>
        /// The refresh active patient tasks observer.
        /// </value>
        IObservable<object> RefreshActivePatientTasksObserver { get; }

        IObservable<ToDoTask[]> GetToDoTasksByPatientObservable(int patId, bool includeInactive);

        void OpenToDoTasksSummaryAndFocusTask(ToDoTask task);
    }
}
