/*
 * Backs the appointment events panel: it holds the protocol records of one appointment, filters
 * them by a set of check-box flags, and exposes counts, labels and a computed scroll-area height
 * for binding. Init subscribes to the parent's data manager for the appointment. On each delivery
 * it replaces the record list and raises change notifications for the list and every count label.
 * Reading a count label refreshes that category's visibility flag and recomputes the height, which
 * depends on those flags and on the parent's window geometry. Close writes the chosen flags back
 * to the parent's config, and Dispose drops the subscription and the layout listener.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Reactive.Linq;

namespace EBooking
{
    public class AppointmentEventsModel : INotifyPropertyChanged, IAppointmentEventModelParent
    {
        /// <summary>
        /// Kept in a field so Dispose can detach exactly this handler from the parent.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;
        /// <summary>
        /// The setters keep All mode and the individual category flags apart: turning All on clears
        /// the others, and setting any individual flag turns All off.
        /// </summary>
        private bool _allChecked = true;
        private bool _ClickDocChecked;
        private bool _EmailChecked;
        private bool _eServicesChecked;

        /// <summary>
        /// Raw records as delivered by the data manager; items that are not ProtocolInfo are
        /// ignored by Events and by the per-category counts.
        /// </summary>
        private List<object> _events;

        private bool _historyChecked;

        private bool _SMSChecked;

        private bool _ToDoTaskChecked;

        /// <summary>
        /// Current data subscription from Init; disposed before a new one is made and in Dispose.
        /// </summary>
        private IDisposable appProtocolSubscription;

        /// <summary>
        /// Each visibility flag is updated only when the matching count-label getter runs, so it
        /// stays stale until a binding reads that label.
        /// </summary>
        private bool clickDocEventsVisible;
        private bool emailEventsVisible;
        private bool eServicesEventsVisible;

        private IAppointmentEventsParent parent;

        private bool sMSEventsVisible;
        private bool toDoTaskVisible;

        public AppointmentEventsModel(IAppointmentEventsParent parent)
        {
            this.parent = parent;
            _events = new List<object>();
            if (this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.Appointment)
                && this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.AppHistory)
                && this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.SMS)
                && this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.AppEServices)
                && this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.AppClickDoc))
            {
                _allChecked = true;
                _historyChecked = _SMSChecked = _eServicesChecked = _EmailChecked = _ToDoTaskChecked = _ClickDocChecked = false;
            }
            else
            {
                // Otherwise each category check box is restored from its own bit of the stored
                // flags.
                _allChecked = false;
                _historyChecked = this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.AppHistory);
                _SMSChecked = this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.SMS);
                _eServicesChecked = this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.AppEServices);
                _EmailChecked = this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.Email);
                _ToDoTaskChecked = this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.ToDoTask);
                _ClickDocChecked = this.parent.Config.LastDisplayedProtocolTypes.HasFlag(ProtocolType.AppClickDoc);
            }

            // With a parent, the height follows the main window: it is computed now and again
            // whenever the parent reports a MainWindowLayout change.
            if (parent != null)
            {
                setScrollViewerHeight();

                propertyChangedHandler = (s, e) =>
                {
                    if (e.PropertyName == "MainWindowLayout")
                    {
                        setScrollViewerHeight();
                    }
                };

                parent.PropertyChanged += propertyChangedHandler;
            }
            else
            {
                // Without a parent a fixed height of 300 is used.
                ScrollViewerHeight = 300;
                OnPropertyChanged("ScrollViewerHeight");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting true clears every category flag and notifies each one so the check boxes update;
        /// setting false leaves the categories as they are. Either way Events is re-queried.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public bool AllChecked
        {
            get
            {
                return _allChecked;
            }
            set
            {
                _allChecked = value;
                if (_allChecked)
                {
                    _historyChecked = false;
                    _SMSChecked = false;
                    _eServicesChecked = false;
                    _EmailChecked = false;
                    _ToDoTaskChecked = false;
                    _ClickDocChecked = false;
                    OnPropertyChanged("HistoryChecked");
                    OnPropertyChanged("SMSChecked");
                    OnPropertyChanged("EServicesChecked");
                    OnPropertyChanged("EmailChecked");
                    OnPropertyChanged("ToDoTaskChecked");
                    OnPropertyChanged("ClickDocChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string AllEventsText
        {
            get
            {
                // Counts every stored item whatever its type, unlike the per-category counts.
                return String.Format("Všechny({0})", _events.Count());
            }
        }

        [System.ComponentModel.Bindable(true)]
        public bool ClickDocChecked
        {
            get
            {
                return _ClickDocChecked;
            }
            set
            {
                // Like the other category setters, changing this turns All mode off so both never
                // show as active, then re-queries Events.
                _ClickDocChecked = value;
                if (_allChecked)
                {
                    _allChecked = false;
                    OnPropertyChanged("AllChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string ClickDocEventsText
        {
            get
            {
                // Reading this label has side effects: it updates the ClickDoc visibility flag,
                // recomputes the scroll height and raises ClickDocEventsVisible, so the label
                // binding is what keeps visibility current.
                int count = GetEventsCount(ProtocolType.AppClickDoc);
                if (count > 0)
                {
                    clickDocEventsVisible = true;
                }
                else
                {
                    clickDocEventsVisible = false;
                }
                setScrollViewerHeight();
                var text = String.Format("CLICKDOC({0})", count);
                OnPropertyChanged("ClickDocEventsVisible");
                return text;
            }
        }

        public bool ClickDocEventsVisible
        {
            get
            {
                return clickDocEventsVisible;
            }
        }

        /// <summary>
        /// Builds the filter mask. All mode yields ProtocolType.Default alone. Otherwise
        /// Appointment is always included and each checked category adds its bit: SMS and Email
        /// checked give Appointment | SMS | Email, and nothing checked gives Appointment only.
        /// </summary>
        public ProtocolType DisplayedEventTypes
        {
            get
            {
                ProtocolType result = ProtocolType.Appointment;
                if (_allChecked)
                {
                    result = ProtocolType.Default;
                }
                else
                {
                    if (_SMSChecked)
                    {
                        result |= ProtocolType.SMS;
                    }
                    if (_historyChecked)
                    {
                        result |= ProtocolType.AppHistory;
                    }
                    if (_eServicesChecked)
                    {
                        result |= ProtocolType.AppEServices;
                    }
                    if (_EmailChecked)
                    {
                        result |= ProtocolType.Email;
                    }
                    if (_ToDoTaskChecked)
                    {
                        result |= ProtocolType.ToDoTask;
                    }
                    if (_ClickDocChecked)
                    {
                        result |= ProtocolType.AppClickDoc;
                    }
                }
                return result;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public bool EmailChecked
        {
            get
            {
                return _EmailChecked;
            }
            set
            {
                _EmailChecked = value;
                if (_allChecked)
                {
                    _allChecked = false;
                    OnPropertyChanged("AllChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string EmailEventsText
        {
            get
            {
                // Same side effects as the ClickDoc label: the email visibility flag and the
                // height are updated before the notification.
                int count = GetEventsCount(ProtocolType.Email);
                if (count > 0)
                {
                    emailEventsVisible = true;
                }
                else
                {
                    emailEventsVisible = false;
                }
                setScrollViewerHeight();
                OnPropertyChanged("EmailEventsVisible");
                return String.Format("Email({0})", count);
            }
        }

        public bool EmailEventsVisible
        {
            get
            {
                return emailEventsVisible;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public bool EServicesChecked
        {
            get
            {
                return _eServicesChecked;
            }
            set
            {
                _eServicesChecked = value;
                if (_allChecked)
                {
                    _allChecked = false;
                    OnPropertyChanged("AllChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string EServicesEventsText
        {
            get
            {
                int count = GetEventsCount(ProtocolType.AppEServices);
                if (count > 0)
                {
                    eServicesEventsVisible = true;
                }
                else
                {
                    eServicesEventsVisible = false;
                }
                setScrollViewerHeight();
                var text = String.Format("eSERVICES({0})", count);
                OnPropertyChanged("EServicesEventsVisible");
                return text;
            }
        }

        public bool EServicesEventsVisible
        {
            get
            {
                return eServicesEventsVisible;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public List<AppointmentEventModel> Events
        {
            get
            {
                // Builds a new list on every read. It keeps ProtocolInfo items whose type bits are
                // all contained in DisplayedEventTypes and orders them newest first by
                // ProtocolDateTime. Each is wrapped in a new AppointmentEventModel with this model
                // as parent, so double-clicks reach ViewSms here. A null record list yields an
                // empty list.
                return _events == null ? new List<AppointmentEventModel>() :
                    _events.Where(item => item is ProtocolInfo && DisplayedEventTypes.HasFlag(((ProtocolInfo)item).ProtocolType))
                    .OrderByDescending(item => ((ProtocolInfo)item).ProtocolDateTime)
                    .Select<object, AppointmentEventModel>(pi => new AppointmentEventModel(this, (ProtocolInfo)pi))
                    .ToList();
            }
        }

        [System.ComponentModel.Bindable(true)]
        public bool HistoryChecked
        {
            get
            {
                return _historyChecked;
            }
            set
            {
                _historyChecked = value;
                if (_allChecked)
                {
                    _allChecked = false;
                    OnPropertyChanged("AllChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string HistoryEventsText
        {
            get
            {
                // Unlike the other labels, this one touches no visibility flag and does not
                // recompute the height.
                return String.Format("Historie({0})", GetEventsCount(ProtocolType.AppHistory));
            }
        }

        /// <summary>
        /// Stored directly in the parent's config, so the expanded state lives beyond this model.
        /// </summary>
        public bool IsEventsExpanded
        {
            get { return parent.Config.IsExpanded; }
            set { parent.Config.IsExpanded = value; }
        }

        /// <summary>
        /// Within this class it is assigned only by setScrollViewerHeight or the no-parent
        /// constructor path, each followed by a ScrollViewerHeight notification.
        /// </summary>
        public double ScrollViewerHeight { get; set; }

        [System.ComponentModel.Bindable(true)]
        public bool SMSChecked
        {
            get
            {
                return _SMSChecked;
            }
            set
            {
                _SMSChecked = value;
                if (_allChecked)
                {
                    _allChecked = false;
                    OnPropertyChanged("AllChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string SMSEventsText
        {
            get
            {
                // The SMS flag set here is one of the four that setScrollViewerHeight checks.
                int count = GetEventsCount(ProtocolType.SMS);
                if (count > 0)
                {
                    sMSEventsVisible = true;
                }
                else
                {
                    sMSEventsVisible = false;
                }
                setScrollViewerHeight();
                OnPropertyChanged("SMSEventsVisible");
                return String.Format("SMS({0})", count);
            }
        }

        public bool SMSEventsVisible
        {
            get
            {
                return sMSEventsVisible;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public bool ToDoTaskChecked
        {
            get
            {
                return _ToDoTaskChecked;
            }
            set
            {
                _ToDoTaskChecked = value;
                if (_allChecked)
                {
                    _allChecked = false;
                    OnPropertyChanged("AllChecked");
                }
                OnPropertyChanged("Events");
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string ToDoTaskEventsText
        {
            get
            {
                int count = GetEventsCount(ProtocolType.ToDoTask);
                if (count > 0)
                {
                    toDoTaskVisible = true;
                }
                else
                {
                    toDoTaskVisible = false;
                }
                OnPropertyChanged("ToDoTaskVisible");
                setScrollViewerHeight();
                return String.Format("Úkoly({0})", count);
            }
        }

        /// <summary>
        /// The only visibility property with a public setter; assigning it raises no notification.
        /// </summary>
        public bool ToDoTaskVisible
        {
            get
            {
                return toDoTaskVisible;
            }
            set
            {
                toDoTaskVisible = value;
            }
        }

        /// <summary>
        /// Saves the current filter mask into the parent's config, where the constructor of a later
        /// model reads its check boxes from.
        /// </summary>
        public void Close()
        {
            parent.Config.LastDisplayedProtocolTypes = DisplayedEventTypes;
        }

        /// <summary>
        /// Disposes the data subscription so no later delivery replaces the records, then detaches
        /// the layout handler so the parent stops calling into this model.
        /// </summary>
        public void Dispose()
        {
            if (appProtocolSubscription != null)
            {
                appProtocolSubscription.Dispose();
                appProtocolSubscription = null;
            }
            parent.PropertyChanged -= propertyChangedHandler;
        }

        public void Init(System.Windows.Threading.Dispatcher dispatcher)

        {
            // Disposing any earlier subscription first keeps repeated Init calls from stacking
            // deliveries.
            if (appProtocolSubscription != null)
            {
                appProtocolSubscription.Dispose();
                appProtocolSubscription = null;
            }
            // ObserveOn moves each delivery onto the given dispatcher, so the list is replaced and
            // notifications raised on that dispatcher's thread. Each delivery replaces the whole
            // list rather than merging.
            appProtocolSubscription = parent.AppointmentEventsDataManager.GetAppointmentProtocolDocument(parent.AppointmentID).ObserveOn(dispatcher).Subscribe(events =>
            {
                _events = events;
                OnPropertyChanged("Events");
                OnPropertyChanged("AllEventsText");
                OnPropertyChanged("HistoryEventsText");
                OnPropertyChanged("SMSEventsText");
                OnPropertyChanged("EServicesEventsText");
                OnPropertyChanged("EmailEventsText");
                OnPropertyChanged("ToDoTaskEventsText");
                OnPropertyChanged("ClickDocEventsText");
            });
        }

        public void ViewSms(Guid smsId)
        {
            parent.ViewSms(smsId);
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Counts ProtocolInfo items whose type bits are all contained in the requested mask; a
        /// null record list counts as 0. The HasFlag direction is the reverse of the Events filter.
        /// </summary>
        private int GetEventsCount(ProtocolType type)
        {
            int count = 0;
            if (_events != null)
            {
                count = _events.Where(item => item is ProtocolInfo && type.HasFlag(((ProtocolInfo)item).ProtocolType)).Count();
            }
            return count;
        }

        /// <summary>
        /// Derives the panel height from the window. In fullscreen with known monitor bounds it is
        /// the working-area height minus 645. Otherwise, when both window edges are known, it is
        /// the window height minus 605; else the previous height is kept. Example: WindowY1 100 and
        /// WindowY2 800 give 800 - 100 - 605 = 95.
        /// </summary>
        private void setScrollViewerHeight()
        {
            double newHeight = ScrollViewerHeight;
            double minHeight = 90;
            if (parent.MainWindowStateConfig.IsFullscreen == true
                && parent.MainWindowStateConfig.MonitorWorkingAreaY1 != null
                && parent.MainWindowStateConfig.MonitorWorkingAreaY2 != null)
            {
                newHeight = (double)parent.MainWindowStateConfig.MonitorWorkingAreaY2 - (double)parent.MainWindowStateConfig.MonitorWorkingAreaY1 - 645;
            }
            else if (parent.MainWindowStateConfig.WindowY2 != null
                && parent.MainWindowStateConfig.WindowY1 != null)
            {
                newHeight = (double)parent.MainWindowStateConfig.WindowY2 -
                    (double)parent.MainWindowStateConfig.WindowY1 - 605;
            }
            // Floors the result at 90, so a window 650 tall (650 - 605 = 45) still gets 90.
            if (newHeight < minHeight)
            {
                newHeight = minHeight;
            }
            // When the email, SMS, eServices and to-do labels are all visible, 25 more is taken
            // off after the floor, so 90 becomes 65; the ClickDoc flag is not part of this check.
            if (EmailEventsVisible && SMSEventsVisible && EServicesEventsVisible && ToDoTaskVisible)
            {
                newHeight -= 25;
            }
            // Assigned and notified even when the value did not change.
            ScrollViewerHeight = newHeight;
            OnPropertyChanged("ScrollViewerHeight");
        }
    }
}
