/*
 * Owner of the embedded summary of appointments with unknown patients. It raises property changes
 * and supplies AisType, a stream of invalidated date segments, window state and presence config,
 * patient search and selected calendars. Its methods close the embedded form, queue a G2 create
 * request, find a patient id by patientRc, query appointments, list calendars, and select or save
 * an appointment.
 */
using System.ComponentModel;
namespace EBooking
{
    using System;
    using System.Collections.Generic;

    using CalendarCntl.Contract;

    using cz.valvivex.com.EBooking;
    using EbookingContract;

    public interface IUnknownPatientSummaryEmbededFormModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        string AisType { get; }

        /// <summary>
        /// Gets the invalidated date segment refs.
        /// </summary>
        /// <value>
        /// The invalidated date segment refs.
        /// </value>
        IObservable<DateSegmentRef[]> InvalidatedDateSegmentRefs { get; }

        IMainWindowStateConfig MainWindowStateConfig { get; }

        IPatientSearchDataManager PatientSearchDataManager { get; }

        IPresenceConfig PresenceConfig { get; }

        Calendar[] SelCalens
        {
            get;
        }

        #endregion

        #region Public Methods and Operators

        bool CloseOpenedEmebededForm();

        void EnqueueG2CreatePatientDataRequest(String appId);

        String GetPatientIdByRc(string patientRc);

        IObservable<Appointment[]> GetAppointmentsWithUnknownPatientObservable(Guid[] calendars, Boolean includeFutureApps);

        /// <summary>
        /// Date-bounded variant of GetAppointmentsWithUnknownPatientObservable, taking fromDate and
        /// toDate instead of includeFutureApps.
        /// </summary>
        IObservable<Appointment[]> GetAppointmentsWithUnknownPatientFilterObservable(Guid[] calendars, DateTime fromDate, DateTime toDate);

        List<Calendar> GetCalendars(bool activeOnly);

        void SelectAppointment(IAppointment appointment);

        /// <summary>
        /// Takes the new appointment first and the original second.
        /// </summary>
        void SetAppointment(IAppointment app, IAppointment origApp);

        #endregion
    }
}
