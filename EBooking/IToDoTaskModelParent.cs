/*
 * Owner contract for editing a single to-do task. It raises property changes and supplies the
 * task, calendar label, edit permission, presence and window state config and patient search. Its
 * methods look up appointments, calendars and context activities, report whether the current task
 * was modified, save it, select an appointment or call Storno.
 */
using System.ComponentModel;
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using CalendarCntl.Contract;
    using cz.valvivex.com.EBooking;
    using EbookingContract;

    public interface IToDoTaskModelParent : INotifyPropertyChanged
    {
        #region Public Properties
        int AnimationTime
        {
            get;
        }


        string CalendarLabel { get; }

        Boolean IsEditEnabled { get; }

        IMainWindowStateConfig MainWindowStateConfig { get; }

        IPatientSearchDataManager PatientSearch
        {
            get;
        }

        IPresenceConfig PresenceConfig { get; }

        /// <summary>
        /// Gets the todoTask.
        /// </summary>
        /// <value>The todoTask.</value>
        ToDoTask ToDoTask { get; }

        #endregion

        #region Public Methods and Operators

        AppointmentCli GetAppointmentById(Guid appointmentId);

        List<Calendar> GetCalendars(bool activeOnly);

        /// <summary>
        /// Activities come grouped by ActivityContextType, one array per context.
        /// </summary>
        Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities();

        Boolean IsCurrentToDoTaskModified();

        /// <summary>
        /// Saves the todoTask to database.
        /// </summary>
        void SaveToDoTask();

        void SelectAppointment(IAppointment appointment);

        void Storno();

        #endregion
    }
}
