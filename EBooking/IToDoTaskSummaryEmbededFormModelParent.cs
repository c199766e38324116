/*
 * Owner contract for the embedded to-do task summary form. It raises property changes and supplies
 * the active patient, the embedded appointment data manager, the calendar view start and end, the
 * cursor, login, window state config, selected calendars and the SummaryMenuModel. Its methods
 * close an open embedded form, queue a G2 patient data request, find free time for an activity,
 * look up appointments, calendars, activities, patients and tasks, move the cursor, save or
 * resolve tasks and select appointments.
 */
using System.ComponentModel;
namespace EBooking
{
    using System;
    using System.Collections.Generic;

    using CalendarCntl.Contract;

    using valvivex.lib.service;

    using cz.valvivex.com.EBooking;
    using EbookingContract;

    public interface IToDoTaskSummaryEmbededFormModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets the active patient.
        /// </summary>
        /// <value>
        /// The active patient.
        /// </value>
        Patient ActivePatient
        {
            get;
        }

        int AnimationTime
        {
            get;
        }

        IAppointmentEmbededDataManager AppointmentEmbededDataManager { get; }

        DateTime CalendarViewEndDate { get; }

        DateTime CalendarViewStartDate { get; }

        IDateTimeSegmentRef CurrentCursorRef { get; }

        

        ILoginInfo LoginInfo { get; }

        IMainWindowStateConfig MainWindowStateConfig
        {
            get;
        }

        Calendar[] SelCalens { get; }

        SummaryMenuModel SummaryMenuModel { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns a bool rather than void, so callers get a result from the close attempt.
        /// </summary>
        bool CloseOpenedEmebededForm();

        /// <summary>
        /// Asynchronously asks for patient data of last visited patient in G2
        /// </summary>
        /// <param name="g2PatientId"></param>
        void EnqueueG2OpenPatientDataRequest(String g2PatientId);

        /// <summary>
        /// Searches the given calendars for an activity from startDate, with the direction passed
        /// as an int, and returns DateSegmentRef values.
        /// </summary>
        DateSegmentRef[] FindFreeTimeForActivity(Guid activityID, Guid[] calendarIDs, DateTime startDate, int direction);

        AppointmentCli GetAppointmentById(Guid appointmentId);

        List<Calendar> GetCalendars(bool activeOnly);

        Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities();

        Patient GetPatientInfo(int aisPatId);

        /// <summary>
        /// Unlike the summary menu query, both dates are required here.
        /// </summary>
        IObservable<ToDoTask[]> GetToDoTasksObservable(DateTime startDate, DateTime endDate);

        void MoveCursorToDateSegmentRef(DateSegmentRef dsr);

        /// <summary>
        /// Not for BreakTmeTodoTask
        /// </summary>
        void ResolveTaskAndSetAppointment(ToDoTask toDoTask, Appointment app);

        void SelectAppointment(IAppointment appointment);

        void SetToDoTaskData(ToDoTask toDoTaskData);

        #endregion
    }
}
