/*
 * View-facing model for the eServices panel that passes almost every member through to an
 * EservicesModelBackground core, which may be null. Without a core, each member returns a neutral
 * value: an empty observable or array, false, Collapsed, an empty string or null. Property changes
 * from the core are relayed under the same name. A change to "UntilDateInCloud" also raises the
 * derived status, error and calendar-synchronisation properties. Whether the panel is open is
 * stored on the parent, not here, and Dispose detaches the relay handler from the core.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Documents;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;

using EBooking;
using cz.valvivex.com.EBooking;
using EsTester;

namespace EBooking.EServices
{
	public class EservicesModel : IEservicesModel, IAppointmentRequestOperation

	{
        /// <summary>
        /// The same collection instance is returned on every read, so bindings stay attached. Each
        /// read first refreshes its contents from the core's models, or empties it when there is no
        /// core.
        /// </summary>
        public ObservableCollection<AppointmentRequestOperationModel> AppointmentRequestOperationModels
        {
            get 
            {
                var res = appointmentRequestOperationModels;
                if (core != null)
                {
                    AppointmentRequestCatalog.UpdateAppointmentRequestOperationModels(core.AppointmentRequestOperationModels, appointmentRequestOperationModels);
                }
                else
                {
                    appointmentRequestOperationModels.Clear();
                }

                return res;
            }
        }

        public UploadedConfigurationOutOfDateStatus UploadedConfigurationOutOfDateStatus
        {
            get
            {
                var res = UploadedConfigurationOutOfDateStatus.Unknown;
                if (core != null)
                {
                     res = core.UploadedConfigurationOutOfDateStatus;           
                }

                return res;
            }
        }

        /// <summary>
        /// When a core is present, the relay handler is stored in a field so that Dispose can
        /// remove exactly this delegate from core.PropertyChanged.
        /// </summary>
        public EservicesModel(EservicesModelBackground core, IEservicesModelParent parent)
		{
            this.parent = parent;
            this.core = core;
		    if (this.core != null) 
            {
                // Every core notification is forwarded with this model as the sender, because the
                // view binds to this object and not to the core.
                this.propertyChangedHandler = (s, e) =>
                    {
                        if (this.PropertyChanged != null && e != null)
                            this.PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
                        // These four properties are computed from core state that depends on
                        // "UntilDateInCloud", so they are re-announced whenever it changes.
                        if (e.PropertyName == "UntilDateInCloud")
                        {
                            if (this.PropertyChanged != null && e != null)
                                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(UploadedConfigurationOutOfDateStatus)));
                            if (PropertyChanged != null && e != null)
                                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsError)));
                            if (this.PropertyChanged != null && e != null)
                                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(CalendarSynchroButtonVisibility)));
                            if (this.PropertyChanged != null && e != null)
                                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(CalendarSynchroButtonTooltip)));
                        }
                    };
			    this.core.PropertyChanged += this.propertyChangedHandler;
            }
		}


        public void PerformAppointmentRequestOperation(AppointmentRequestOperation appointmentRequestOperation)
        {
            if (core != null)
            {
                core.PerformAppointmentRequestOperation(appointmentRequestOperation);
            }
        }
        /// <summary>
        /// Flips the parent's open flag and always notifies EsPanelVisibility, which is derived
        /// from that flag.
        /// </summary>
        public void EsButtonClick()
        {
            if (parent.IsEsPanelOpen == false)
            {
                parent.IsEsPanelOpen = true;
            }
            else
            { 
                parent.IsEsPanelOpen = false;
            }
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(EsPanelVisibility)));
        }

        /// <summary>
        /// Notifies only when the state actually changes from open to closed.
        /// </summary>
        public void CloseEsPanelIfOpened()
        {
            if (parent.IsEsPanelOpen == true)
            {
                parent.IsEsPanelOpen = false;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(EsPanelVisibility)));
            }
        }

		/// <summary>
		/// Observable members fall back to Observable.Empty when there is no core, so subscribers
		/// complete at once instead of receiving null.
		/// </summary>
		public IObservable<AppointmentRequest> FocusAppoinment => core != null ?  core.FocusAppoinment : Observable.Empty<AppointmentRequest>();

        private ISubject<DateTime> untilDateInCloudReceivedObservable = new Subject<DateTime>();

		public IObservable<object> PendingAppsButtonClickedObservable
		{
            get { return core != null ? core.PendingAppsButtonClickedObservable : Observable.Empty<object>(); }		
		}

		/// <summary>
		/// Error is shown when the core reports one or when a calendar-synchronisation tooltip
		/// exists; without a core it is always false.
		/// </summary>
		public bool IsError
		{
			get 
			{
			    return core != null ? core.IsError || CalendarSynchroButtonTooltip != null : false;
			}

		}

	    public IObservable<IEnumerable<DateSegmentRef>> RefreshCalenControlDates  
        {
		    get
            {
                return core != null ? core.RefreshCalenControlDates : Observable.Empty<IEnumerable<DateSegmentRef>>();
            }
        }


	    public IEservicesError[] EservicesErrors => core != null ? core.EservicesErrors : new IEservicesError[0];

        /// <summary>
        /// The synchronisation button is visible exactly when the core supplies a tooltip document
        /// for it.
        /// </summary>
        public Visibility CalendarSynchroButtonVisibility => CalendarSynchroButtonTooltip != null ? Visibility.Visible : Visibility.Collapsed;

        public FlowDocument CalendarSynchroButtonTooltip => core != null ? core.CalendarSynchroButtonTooltip : null;

	    public bool IsPendingAppointment => core != null ? core.IsPendingAppointment : false;


        public Visibility ESButtonVisibility => core != null ? core.ESButtonVisibility : Visibility.Collapsed;        

        public string ESButtonTooltip 
        { 
            get 
            {
                return core != null ? core.ESButtonTooltip : string.Empty; 
            }
            // Assignments are discarded; the value always comes from the core.
            set {}
        }


	    public IEnumerable<Guid> AffectedEbookingCalendars => core != null ? core.AffectedEbookingCalendars : new Guid[0];

        /// <summary>
        /// Depends only on parent.IsEsPanelOpen; the methods that change that flag raise the change
        /// notification for this property.
        /// </summary>
        public Visibility EsPanelVisibility {
            get
            {
                Visibility res = Visibility.Collapsed;
                if (parent.IsEsPanelOpen == true)
                {
                    res = Visibility.Visible;
                }
                return res;
            }
        }

	    public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            if (core != null) 
            {
                core.SynchronizeCalendarClick(dispatchedMessage);
            }
        }

        public void SynchronizeCalendarAppointmentsClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            if(core != null)
            {
                core.SynchronizeCalendarAppointmentsClick(dispatchedMessage);
            }
        }
        

        public void FocusSelectedAppointment(AppointmentRequest appointmentUid)
        {
            if (core != null)
            {
				core.FocusSelectedAppointment(appointmentUid);
            }
        }
        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Detaches and clears the relay handler, so a second call does nothing; the core itself is
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this.core != null && this.propertyChangedHandler != null)
            {
                this.core.PropertyChanged -= this.propertyChangedHandler;
                this.propertyChangedHandler = null;
            }
        }

        public void EnqueueG2OpenPatientDataRequest(string g2PatientId)
        {
            parent.EnqueueG2OpenPatientDataRequest(g2PatientId);
        }

        public EsTestWindowModel CreateEsTesterModel()
        {
            EsTestWindowModel res = null;
            if (core != null)
            {
                res = core.CreateEsTesterModel();
            }
            return res;
        }

        /// <summary>
        /// Only stores the dispatcher; it must be called separately after construction.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }


        ObservableCollection<AppointmentRequestOperationModel> appointmentRequestOperationModels = new ObservableCollection<AppointmentRequestOperationModel>();
        PropertyChangedEventHandler propertyChangedHandler;
        EservicesModelBackground core;
        Dispatcher dispatcher;
	    IEservicesModelParent parent;
        
    }

    /// <summary>
    /// Pairs a dispatcher with the action that should show a message box, so the core's
    /// synchronisation methods can report results through it.
    /// </summary>
    public class DispatchedMessageBoxInfo
    {
        public DispatchedMessageBoxInfo(Dispatcher dispatcher, Action<MessageBoxInfo> msgboxinfo)
        {
            Dispatcher = dispatcher;
            MessageBoxInfoAction = msgboxinfo;
        }

        public Dispatcher Dispatcher { get; set; }

        public Action<MessageBoxInfo> MessageBoxInfoAction { get; set; }
    }

    /// <summary>
    /// Result of a calendar-definition upload or an appointment synchronisation, identified by
    /// Source, with an outcome flag, message text and title.
    /// </summary>
    public class MessageBoxInfo
    {
        public enum Sources
        {
            SendCalendarDef,
            SychronizeAppointments
        }

        public MessageBoxInfo(string message, string title, bool isSuccessful, Sources source)
        {
            Message = message;
            Title = title;
            IsSuccessful = isSuccessful;
            Source = source;
        }

        public readonly bool IsSuccessful;
        public readonly string Message;
        public readonly Sources Source;
        public readonly string Title;
    }
}
