/*
 * View model contract for the e-services UI that raises property change notifications, is
 * disposable and extends ICreateEsTestWindowModel. It exposes visibility and tooltip values for
 * the ES button, the ES panel and the calendar synchronization button, plus the error list, an
 * error flag and a pending appointment flag. Several IObservable streams push appointment focus
 * requests, pending button clicks and calendar dates to refresh. The Init summary says it sets up
 * the asynchronous parts synchronously and uses the given dispatcher for callbacks.
 */
namespace EBooking.EServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Threading;

    using EsTester;
    using cz.valvivex.com.EBooking;

    public interface IEservicesModel : IDisposable, INotifyPropertyChanged, ICreateEsTestWindowModel
    {
        #region Public Properties

        IEnumerable<Guid> AffectedEbookingCalendars { get; }

        /// <summary>
        /// An ObservableCollection, so bound views are notified when operation models are added or
        /// removed.
        /// </summary>
        ObservableCollection<AppointmentRequestOperationModel> AppointmentRequestOperationModels { get; }

        FlowDocument CalendarSynchroButtonTooltip { get; }

        Visibility CalendarSynchroButtonVisibility { get; }

        string ESButtonTooltip { get; set; }

        Visibility ESButtonVisibility { get; }

        IEservicesError[] EservicesErrors { get; }

        Visibility EsPanelVisibility { get; }

        IObservable<AppointmentRequest> FocusAppoinment { get; }

        bool IsError { get; }

        Boolean IsPendingAppointment { get; }

        IObservable<Object> PendingAppsButtonClickedObservable { get; }

        /// <summary>
        /// Each notification carries a sequence of DateSegmentRef values, while
        /// IEservicesModelCoreParent.ChangedDateSegmentRefs delivers arrays of the same type.
        /// </summary>
        IObservable<IEnumerable<DateSegmentRef>> RefreshCalenControlDates { get; }

        UploadedConfigurationOutOfDateStatus UploadedConfigurationOutOfDateStatus { get; }

        #endregion

        #region Public Methods and Operators

        void CloseEsPanelIfOpened();

        EsTestWindowModel CreateEsTesterModel();

        void EsButtonClick();

        void FocusSelectedAppointment(AppointmentRequest appointmentUid);

        /// <summary>
        /// Synchronously inits Eservices Model asynchronous components using passed dispatcher to call back.
        /// </summary>
        /// <param name="dispatcher"></param>
        void Init(Dispatcher dispatcher);

        void PerformAppointmentRequestOperation(AppointmentRequestOperation appointmentRequestOperation);

        /// <summary>
        /// Both synchronization clicks take a DispatchedMessageBoxInfo, and the same calendar
        /// variant appears on IWHExceptionsModelParent.
        /// </summary>
        void SynchronizeCalendarAppointmentsClick(DispatchedMessageBoxInfo dispatchedMessage);

        void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage);

        #endregion
    }
}
