/*
 * Core of MainWindowModel: the constructor that creates the child models of the main window, the
 * fields and properties the other partial files share, the window layouts and the periods of the
 * background timers started in Init.
 */
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking
{
    public partial class MainWindowModel : IDayNoteFormModelParent
    {
        #region layouts and timer periods

        /// <summary>
        /// Layouts of the main window, chosen by its width (see MainWindowLayout).
        /// </summary>
        public enum MainWindowLayouts
        {
            CompressedHidden,
            L1_DisabledActivityAndCalendar,
            L2_DisabledCalendarControl,
            L3_ChangedDescriptionCalendars,
            L4_FullLayoutWithoutCalendarSelect,
            L4_ShortActivitySelection,
            L5_FullLayout,
            Wide259x162,
            Wide259x192,
            Wide261x119,
        }

        // periods (seconds) of the timers started in Init: first tick, next ticks
        private const int CHECKCLICKDOCPENDINGAPPS_PERIOD_FIRST = 15;
        /// <summary>
        /// With these values the first check runs 15 s after start, and then every 90 s.
        /// </summary>
        private const int CHECKCLICKDOCPENDINGAPPS_PERIOD_NEXT = 90;
        private const int SENDVIRTUALSMS_PERIOD_FIRST = 60;
        /// <summary>
        /// Virtual SMS sending first runs after 60 s, then once an hour (3600 s).
        /// </summary>
        private const int SENDVIRTUALSMS_PERIOD_NEXT = 3600;
        private const int CHECKSMSSTATUS_PERIOD_FIRST = 120;
        /// <summary>
        /// The SMS status check first runs after 2 minutes, then every 30 minutes.
        /// </summary>
        private const int CHECKSMSSTATUS_PERIOD_NEXT = 1800;

        #endregion

        #region fields

        /// <summary>
        /// A per-instance trace switch, on by default through the "1" default value.
        /// </summary>
        private BooleanSwitch ssIntf = new BooleanSwitch(typeof(MainWindowModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(MainWindowModel).ToString(), "1");

        /// <summary>
        /// The data source that all the partial files of this model share; the constructor takes
        /// it.
        /// </summary>
        private DataManager dataManager;

        private CalendarsPanelModel calPanelModel;
        private CalMatrixModel calMatrixModel;
        /// <summary>
        /// Null until the shared e-services core arrives (see the constructor), so every use checks
        /// for null.
        /// </summary>
        private IEservicesModel eservices;
        private MainFormEmbededModel _embededFormsModel;
        private CursorLabelControlModel cursorLabelControlModel;
        private DayNoteModel dayNoteModel;
        private PatientNoteModel patientNoteModel;
        private ActivePatientModel activePatientModel;
        private ActiveCalendarModel activeCalendarModel;
        private ActiveActivityModel activeActivityModel;
        private ActivePatientAppSummaryModel activePatientAppSummaryModel;
        private ActivePatientInfoModel activePatientInfoModel;
        private ActivePatientContactsModel activePatientContactsModel;
        private ActivePatientToDoTasksModel activePatientToDoTasksModel;
        private SelectorSwitchModel selectorSwitchModel;
        private OrientationSwitchModel orientationSwitchModel;
        private GroupingSwitchModel groupingSwitchModel;
        private LoggedUserCapabilities _loggedUserCapabilities;

        /// <summary>
        /// A plain Subject keeps nothing, so a subscriber sees only commands pushed after it
        /// subscribed, unlike the two ReplaySubjects below.
        /// </summary>
        private readonly Subject<CalendarControlCommand> calendarControlCommandSubject = new Subject<CalendarControlCommand>();
        private readonly Subject<CalendarControlCommand> calendarControlReinitNeeded = new Subject<CalendarControlCommand>();
        private readonly Subject<CalendarControlCommand> refreshCalenControlDates = new Subject<CalendarControlCommand>();
        // the host may ask to open before the configuration is loaded: the last request waits
        private readonly ReplaySubject<G2OpenRequest> openRequestSubject = new ReplaySubject<G2OpenRequest>(1);
        private readonly Subject<List<DateSegmentDescription>> dateSegmentsDescriptionsSubject = new Subject<List<DateSegmentDescription>>();
        private readonly Subject<object> focusCalendar = new Subject<object>();
        /// <summary>
        /// Pushed by SetToDoTaskData after a task is saved.
        /// </summary>
        private readonly Subject<object> refreshActivePatientTasks = new Subject<object>();
        private readonly Subject<object> toDoTaskClickedObservable = new Subject<object>();
        // the patient the host names on the first Open arrives before Init subscribes: the last one waits
        private readonly ReplaySubject<int> selectPatientObserver = new ReplaySubject<int>(1);
        private IObservable<FlowDocument> eSERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver;

        private IDisposable configLoadSubscription;
        private IDisposable getDateSegmentNoteSubscription;
        private IDisposable refreshSubscription;
        private IDisposable showHelpSubscription;
        private IDisposable openRequestObserverSubscription;
        private IDisposable selectPatientSubscription;
        private IDisposable invalidatedDateSegmentRefsSubscriprion;
        private IDisposable refreshToDoTasksSubscription;
        private IDisposable eservicesModelCoreSharedSubscription;
        private IDisposable sendVirtualSms;
        private IDisposable checkSmsStatusOnClient;
        private IDisposable checkClickDocPendingPreAppointments;

        /// <summary>
        /// The handlers live in fields because a lambda can be unsubscribed only through the same
        /// delegate instance.
        /// </summary>
        private PropertyChangedEventHandler calPanelModelPropertyChangedHandler;
        private PropertyChangedEventHandler embededFormsModelPropertyChangedHandler;
        private PropertyChangedEventHandler propertyChangedHandler;
        private EventHandler currentModelIsReadyHandler;
        private EventHandler currentModelClosedHandler;

        /// <summary>
        /// Last hash of the appointments of each calendar-day; GenerateDateSegmentRefForInvalidate
        /// reads and updates it only while holding cachedHashesLock.
        /// </summary>
        private readonly Dictionary<DateSegmentRef, string> cachedHashes = new Dictionary<DateSegmentRef, string>();
        private readonly object cachedHashesLock = new object();

        private List<DateSegmentDescription> visibleDateSegmentDescriptions;
        private CalendarControlSnapshot calendarControlSnapshot;
        private IDateTimeSegmentRef currentCursorRef;
        private IAppointment selectedAppointment;
        private IEnumerable<ITimeSegment> selectedTimesegments;
        private Calendar _requestedCalendar;
        private DateTime firstDayForDisplayRange = DateTime.Today;
        private DisplayRangeTypeEx? displayRangeOpenEmbedForm;
        /// <summary>
        /// Guid.Empty means no active activity.
        /// </summary>
        private Guid activeActivityID = Guid.Empty;

        private IntPtr windowHandle;
        private Size mainWindowSize;
        private bool savingWindowPositionIsOn;
        private double calendarsPanelCntlHeight;
        private bool isEsPanelOpen;
        private bool leftInfoPannelScrollVisible;
        private bool clickDocPendingPreAppExist;

        private bool disposed;
        private bool closed;
        private bool userRequestedCloseWindow;

        #endregion

        #region constructor

        /// <summary>
        /// Creates the model of the main window over a connected data manager. When the host gives
        /// the shared e-services core, the e-services model is created as soon as the core arrives.
        /// </summary>
        public MainWindowModel(DataManager dataManager, IObservable<EServices.EservicesModelCore> eservicesModelCoreShared = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+MainWindowModel|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            this.dataManager = dataManager;

            // Every child model gets this model as its parent, so the child models talk back
            // through these members.
            this.AvatarsModel = new AvatarsModel(dataManager);
            calPanelModel = new CalendarsPanelModel(this, this, dataManager);
            calMatrixModel = new CalMatrixModel(this);
            selectorSwitchModel = new SelectorSwitchModel(this);
            orientationSwitchModel = new OrientationSwitchModel(this);
            groupingSwitchModel = new GroupingSwitchModel(this);
            cursorLabelControlModel = new CursorLabelControlModel(this);
            activeActivityModel = new ActiveActivityModel(this);
            activeCalendarModel = new ActiveCalendarModel(this);
            activePatientModel = new ActivePatientModel(this);
            dayNoteModel = new DayNoteModel(this);
            patientNoteModel = new PatientNoteModel(this);
            activePatientAppSummaryModel = new ActivePatientAppSummaryModel(this);
            activePatientInfoModel = new ActivePatientInfoModel(this);
            activePatientContactsModel = new ActivePatientContactsModel(this);
            activePatientToDoTasksModel = new ActivePatientToDoTasksModel(this);
            this.SummaryMenuModel = new SummaryMenuModel(this);
            _embededFormsModel = new MainFormEmbededModel(this);
            this.CalendarBehaviourModel = new CalendarBehaviourModel(this);

            // the left info panels report their visibility and expansion to the main window
            patientNoteModel.PropertyChanged += new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
            // All six info panels share one handler, which reacts only to IsExpanded and
            // IsUserControlVisible.
            activePatientAppSummaryModel.PropertyChanged += new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
            activePatientToDoTasksModel.PropertyChanged += new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
            activePatientInfoModel.PropertyChanged += new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
            activePatientContactsModel.PropertyChanged += new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
            dayNoteModel.PropertyChanged += new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);

            // A change of the panel's item list re-raises the count that the window binds to.
            calPanelModelPropertyChangedHandler = (s, e) =>
            {
                if (e.PropertyName == nameof(CalendarsPanelModel.CalendarsPanelItemModels))
                {
                    OnPropertyChanged(nameof(CalendarsPanelItemModelsCount), true);
                }
            };
            calPanelModel.PropertyChanged += calPanelModelPropertyChangedHandler;

            // A change of the embedded form touches three derived properties; a change of the
            // calendars with e-services appointments touches only SelCalens.
            embededFormsModelPropertyChangedHandler = (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(MainFormEmbededModel.CurrentModel):
                    case nameof(MainFormEmbededModel.CurrentEmbededFormType):
                        OnPropertyChanged(nameof(IsAppointmentEditedInEmbededForm), true);
                        OnPropertyChanged(nameof(IsPatientSummaryEmbededForm), true);
                        OnPropertyChanged(nameof(SelCalens), true);
                        break;
                    case nameof(MainFormEmbededModel.CalendarsWithEsAppointments):
                        OnPropertyChanged(nameof(SelCalens), true);
                        break;
                }
            };
            _embededFormsModel.PropertyChanged += embededFormsModelPropertyChangedHandler;

            // values derived from the active calendars and the active patient follow them
            propertyChangedHandler = (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(ActiveCalendars):
                        OnPropertyChanged(nameof(PinnedCalendars), true);
                        OnPropertyChanged(nameof(SelCalens), true);
                        break;
                    case nameof(ActivePatientAbstract):
                        OnPropertyChanged(nameof(ActivePatient), true);
                        break;
                }
            };
            // The model listens to itself, so raising ActiveCalendars also raises PinnedCalendars
            // and SelCalens, and raising ActivePatientAbstract also raises ActivePatient.
            this.PropertyChanged += propertyChangedHandler;

            if (eservicesModelCoreShared != null)
            {
                // Null cores are skipped and Take(1) ends the subscription after the first real
                // core, so later cores are ignored; without a core source, eservices stays null.
                eservicesModelCoreSharedSubscription = eservicesModelCoreShared
                    .Where(core => core != null)
                    .Take(1)
                    .Subscribe(core =>
                    {
                        eservices = new EservicesModel(new EservicesModelBackground(core, dataManager), this);
                        // Raising Eservices is what
                        // GenerateESERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver
                        // listens for to switch to the new model.
                        OnPropertyChanged(nameof(Eservices), true);
                        OnPropertyChanged(nameof(ESButtonVisibility), true);
                    });
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-MainWindowModel|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The host asked to bring the window to the front.</summary>
        public event Action ActivateNeeded;

        /// <summary>The host asked to close the window.</summary>
        public event Action CloseNeeded;

        /// <summary>The model asks the window for a new size, position and state.</summary>
        public event Action<Size, double, double, WindowState> MainWindowSizeChangeNeeded;

        #endregion

        #region properties

        /// <summary>Calendars the user keeps active (configuration), in the order stored there.</summary>
        public Calendar[] ActiveCalendars
        {
            get
            {
                Guid[] ids = ActiveCalendarIds;
                Calendar[] calendars = dataManager.Calendars ?? new Calendar[0];
                // The configured order is kept and ids without a known calendar are dropped: ids
                // [B, X, A] with calendars {A, B} give [B, A].
                return ids.Select(id => calendars.FirstOrDefault(c => c.Id == id)).Where(c => c != null).ToArray();
            }
        }

        public Guid[] ActiveCalendarIds
        {
            get
            {
                Guid[] ids = null;
                if (Config != null)
                {
                    ids = Config.ActiveCalendars;
                }
                // Never null: no configuration or no stored list gives an empty array.
                return ids ?? new Guid[0];
            }
        }

        public Activity ActiveActivity
        {
            get
            {
                Activity activity = null;
                if (activeActivityID != Guid.Empty)
                {
                    // Looked up again on each read for the user under the cursor, so it can be
                    // null even when an id is set.
                    activity = dataManager.GetActivities(new[] { activeActivityID }, UserIdUnderCursor).FirstOrDefault();
                }
                return activity;
            }
        }

        public Guid ActiveActivityID
        {
            get { return activeActivityID; }
            set
            {
                // There is no equality check, and ActiveActivity is raised on every set.
                activeActivityID = value;
                if (value != Guid.Empty && Config != null)
                {
                    // an activity and a free time block are not active at the same time
                    Config.SelectedFreeTimeBlockID = null;
                }
                OnPropertyChanged(nameof(ActiveActivity), true);
            }
        }

        public string ActiveActivityLabel
        {
            get
            {
                Activity activity = ActiveActivity;
                return activity != null ? activity.Label : String.Empty;
            }
        }

        public FreeTimeBlock ActiveFreeTimeBlock
        {
            get
            {
                FreeTimeBlock block = null;
                Guid id = ActiveFreeTimeBlockID;
                if (id != Guid.Empty)
                {
                    // Every read searches all free time blocks of the data manager for the stored
                    // id.
                    block = dataManager.GetAllFreeTimeBlocks().FirstOrDefault(ftb => ftb.ID == id);
                }
                return block;
            }
        }

        public Guid ActiveFreeTimeBlockID
        {
            get
            {
                Guid id = Guid.Empty;
                if (Config != null && Config.SelectedFreeTimeBlockID.HasValue)
                {
                    id = Config.SelectedFreeTimeBlockID.Value;
                }
                return id;
            }
            set
            {
                if (Config != null)
                {
                    // An empty Guid is stored as null, and the getter maps null back to
                    // Guid.Empty.
                    Config.SelectedFreeTimeBlockID = value == Guid.Empty ? (Guid?)null : value;
                }
                if (value != Guid.Empty)
                {
                    // The field is cleared directly rather than through ActiveActivityID, so the
                    // activity setter does not run and clear the free block again.
                    activeActivityID = Guid.Empty;
                }
                // ActiveActivity is raised because the activity may just have been cleared.
                OnPropertyChanged(nameof(ActiveActivity), true);
            }
        }

        private AbstractPatient activePatientAbstract;

        /// <summary>The patient chosen on the panel (a real patient or a virtual one given by name).</summary>
        public AbstractPatient ActivePatientAbstract
        {
            get { return activePatientAbstract; }
            set
            {
                activePatientAbstract = value;
                OnPropertyChanged(nameof(ActivePatientAbstract), true);
            }
        }

        /// <summary>The active patient when it is a real patient of the AIS, otherwise null.</summary>
        public Patient ActivePatient
        {
            get
            {
                AbstractPatient ap = activePatientAbstract;
                // A virtual patient gives null here, even though ActivePatientAbstract is set.
                if (ap != null && ap.PatientType == AbstractPatient.AbstractPatientType.Real)
                {
                    return ap.PatientReal;
                }
                return null;
            }
        }

        public ActivePatientModel ActivePatientModel => activePatientModel;
        public ActiveCalendarModel ActiveCalendarModel => activeCalendarModel;
        public ActiveActivityModel ActiveActivityModel => activeActivityModel;
        public ActivePatientAppSummaryModel ActivePatientAppSummaryModel => activePatientAppSummaryModel;
        public ActivePatientInfoModel ActivePatientInfoModel => activePatientInfoModel;
        public ActivePatientContactsModel ActivePatientContactsModel => activePatientContactsModel;
        public ActivePatientToDoTasksModel ActivePatientToDoTasksModel => activePatientToDoTasksModel;

        /// <summary>
        /// The same data manager is exposed through narrower interfaces for the child models.
        /// </summary>
        public IActivePatientAppSummaryDataManager ActivePatientAppSummaryDataManager => dataManager;

        public IDayNoteFormModelDataManager DayNoteFormModelDataManager => dataManager;

        public bool ActivePatientAppSummaryExpanded
        {
            // A missing configuration or unset value reads as expanded; writes without a
            // configuration are dropped in SetInfoPanelExpanded. The other three panels work the
            // same way.
            get { return Config?.ActivePatientAppSummaryExpanded ?? true; }
            set { SetInfoPanelExpanded(value, v => Config.ActivePatientAppSummaryExpanded = v, nameof(ActivePatientAppSummaryExpanded)); }
        }

        public bool ActivePatientContactsExpanded
        {
            get { return Config?.ActivePatientContactsExpanded ?? true; }
            set { SetInfoPanelExpanded(value, v => Config.ActivePatientContactsExpanded = v, nameof(ActivePatientContactsExpanded)); }
        }

        public bool ActivePatientInfoExpanded
        {
            get { return Config?.ActivePatientInfoExpanded ?? true; }
            set { SetInfoPanelExpanded(value, v => Config.ActivePatientInfoExpanded = v, nameof(ActivePatientInfoExpanded)); }
        }

        public bool ActivePatientToDoTasksExpanded
        {
            get { return Config?.ActivePatientToDoTasksExpanded ?? true; }
            set { SetInfoPanelExpanded(value, v => Config.ActivePatientToDoTasksExpanded = v, nameof(ActivePatientToDoTasksExpanded)); }
        }

        /// <summary>Height of the main window.</summary>
        public double ActualHeight => mainWindowSize.Height;

        public string AisType => dataManager.AisType;

        public Guid AisDbId => dataManager.AisDbId;

        public int AisUserId => loginInfo.AisUserId;

        /// <summary>Size of the main window as the window reports it; the layout follows it.</summary>
        public Size MainWindowSize
        {
            get { return mainWindowSize; }
            set
            {
                // Only real changes count. The layout is read before and after, so
                // MainWindowLayout is raised only when the new size falls into another layout.
                if (mainWindowSize != value)
                {
                    MainWindowLayouts oldLayout = MainWindowLayout;
                    mainWindowSize = value;
                    OnPropertyChanged(nameof(ActualHeight), true);
                    if (oldLayout != MainWindowLayout)
                    {
                        OnPropertyChanged(nameof(MainWindowLayout), true);
                    }
                    // While an appointment is edited in the embedded form, a resize also re-raises
                    // the display range.
                    if (IsAppointmentEditedInEmbededForm)
                    {
                        OnPropertyChanged(nameof(DisplayRangeEx), true);
                    }
                }
            }
        }

        /// <summary>The window was closed by the user (not by the host); the next Open moves to the present.</summary>
        public bool UserRequestedCloseWindow
        {
            // Write-only here; the window sets it in Window_Closing when the host did not ask for
            // the close.
            set { userRequestedCloseWindow = value; }
        }

        #endregion

        #region methods

        public void SetActiveCalendar(Calendar calen, bool isActive)
        {
            // Does nothing for a null calendar or before the configuration is loaded.
            if (calen == null || Config == null)
            {
                return;
            }
            Guid[] ids = ActiveCalendarIds;
            bool present = ids.Contains(calen.Id);
            if (isActive && !present)
            {
                // A newly activated calendar goes to the end of the stored order.
                Config.ActiveCalendars = ids.Concat(new[] { calen.Id }).ToArray();
            }
            else if (!isActive && present)
            {
                Config.ActiveCalendars = ids.Where(id => id != calen.Id).ToArray();
                // Deactivating a calendar also unpins it.
                UnPinCalen(calen.Id);
            }
            else
            {
                // Already in the wanted state: no change and no event.
                return;
            }
            OnPropertyChanged(nameof(ActiveCalendars), true);
        }

        public void SetGroupByCalen(bool value)
        {
            GroupByCalen = value;
        }

        /// <summary>Asks the window to take the given size, position and state.</summary>
        public void SetNewMainWindowSize(Size size, double left, double top, WindowState state)
        {
            // Without a subscribed window the request is lost.
            MainWindowSizeChangeNeeded?.Invoke(size, left, top, state);
        }

        /// <summary>Removes the calendar from the pinned (selected) calendars.</summary>
        private void UnPinCalen(Guid calendarId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+UnPinCalen|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarId));
            // The calendar is removed only if it is among the selected calendars; a null list is
            // left as it is.
            if (this.Config != null && this.Config.SelectedCalendars != null && Array.IndexOf(this.Config.SelectedCalendars, calendarId) != -1)
            {
                this.Config.SelectedCalendars = this.Config.SelectedCalendars.Where(id => id != calendarId).ToArray();
            }
            if (this.RequestedCalendar != null && this.RequestedCalendar.Id == calendarId)
            {
                this.RequestedCalendar = null;
            }
            // Both properties are raised even when nothing was removed.
            this.OnPropertyChanged("PinnedCalendars");
            this.OnPropertyChanged("SelCalens");
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-UnPinCalen|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarId));
        }

        /// <summary>
        /// Animations run only when the graphics card renders in hardware (tier 2) and the user has
        /// not switched them off (AnimationMode 0).
        /// </summary>
        private bool IsAnimationSupported()
        {
            if (Config != null && Config.AnimationMode == 0)
            {
                return false;
            }
            // RenderCapability.Tier holds the tier in its high word, so shifting right by 16 gives
            // 0, 1 or 2, and only tier 2 allows animation. Without a configuration only the tier
            // decides.
            return (RenderCapability.Tier >> 16) >= 2;
        }

        private void SetInfoPanelExpanded(bool value, Action<bool?> store, string name)
        {
            if (Config != null)
            {
                // The value is stored through the given setter, then the panel's own property and
                // the all-expanded summary are raised.
                store(value);
                OnPropertyChanged(name, true);
                OnPropertyChanged("IsAllVisibleInfoPanelExpanded", true);
            }
        }

        private void activePatientInfoPanels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsExpanded":
                case "IsUserControlVisible":
                    OnPropertyChanged("IsAnyInfoPanelVisible", true);
                    OnPropertyChanged("IsAllVisibleInfoPanelExpanded", true);
                    break;
            }
        }

        private bool EqualsDateTimeSegmentRef(IDateTimeSegmentRef a, IDateTimeSegmentRef b)
        {
            // Both references must be non-null, since they are dereferenced without checks.
            return a.CalendarId == b.CalendarId && a.DateTime == b.DateTime;
        }

        /// <summary>
        /// The working-hours segment under the cursor: a visible time segment of the cursor's
        /// calendar and day whose time range holds the cursor time.
        /// </summary>
        private TimeSegmentWHInfo FindCurrentTimeSegment()
        {
            IDateTimeSegmentRef cursor = CurrentCursorRef;
            IEnumerable<TimeSegmentWrapper> segments = VisibleTimeSegments;
            if (cursor == null || segments == null)
            {
                return null;
            }
            // The range is half-open: with segments 8:00 to 12:00 and 12:00 to 16:00, a cursor at
            // 12:00 falls into the second; the first match wins.
            TimeSegmentWrapper found = segments.FirstOrDefault(ts =>
                ts.TimeSegment.CalendarId == cursor.CalendarId &&
                ts.TimeSegment.Date.Date == cursor.Date.Date &&
                ts.TimeSegment.BeginTime <= cursor.Time && cursor.Time < ts.TimeSegment.EndTime);
            return found != null ? found.TimeSegment.WorkingHoursInfo : null;
        }

        /// <summary>Number of a digit key (main keyboard or numeric pad), -1 for other keys.</summary>
        private static int getKeyInt(System.Windows.Input.Key key)
        {
            if (key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9)
            {
                // Relies on D0 to D9 and NumPad0 to NumPad9 being consecutive enum values: Key.D7
                // gives 7 and Key.NumPad3 gives 3.
                return key - System.Windows.Input.Key.D0;
            }
            if (key >= System.Windows.Input.Key.NumPad0 && key <= System.Windows.Input.Key.NumPad9)
            {
                return key - System.Windows.Input.Key.NumPad0;
            }
            return -1;
        }

        /// <summary>
        /// Of the free segments found, the one to move to: the nearest in time in the search
        /// direction; at the same time the calendar that comes first among the selected calendars.
        /// </summary>
        private DateSegmentRef GetNextFreeTimeByCalendarOrder(bool forward, DateSegmentRef[] freeSegments)
        {
            // Calendars that are not selected get int.MaxValue, so they lose every tie.
            List<Guid> order = SelCalens.Select(c => c.Id).ToList();
            Func<DateSegmentRef, int> calendarOrder = ds =>
            {
                int index = order.IndexOf(ds.CalendarId);
                return index < 0 ? int.MaxValue : index;
            };
            IOrderedEnumerable<DateSegmentRef> byTime = forward
                ? freeSegments.OrderBy(ds => ds.Date)
                : freeSegments.OrderByDescending(ds => ds.Date);
            // First throws on an empty array, so callers must pass at least one segment. Example:
            // going forward over {C2 day 5, C1 day 5, C1 day 7} with order [C1, C2] gives C1 day
            // 5; going backward gives C1 day 7.
            return byTime.ThenBy(calendarOrder).First();
        }

        /// <summary>
        /// Moves the cursor to the next (or previous) free time for the active activity. The
        /// server searches from the day after (before) the cursor's day.
        /// </summary>
        private void MoveToFreeActivityTime_Local(DateTime dateTimeFrom, bool forward)
        {
            MoveToFreeActivityTime_Server(dateTimeFrom, forward);
        }

        /// <summary>
        /// The segments of a refresh whose appointments differ from those last shown: each is
        /// dropped from the client cache and its new hash is kept.
        /// </summary>
        private IEnumerable<DateSegmentRef> GenerateDateSegmentRefForInvalidate(ClientCache cache, DateSegmentRef[] requestedCalSegments, AppointmentCli[] apps)
        {
            var result = new List<DateSegmentRef>();
            var newHashes = new Dictionary<DateSegmentRef, string>();
            // Duplicates of a requested calendar-day are removed before hashing.
            var refs = requestedCalSegments.Distinct().ToArray();
            CalendarInvalidator.ComputeHashForDateSegmentRef(newHashes, null, refs, apps, requestedCalSegments);
            // The compare and the store happen under one lock, so two refreshes cannot both read
            // the same old hash.
            lock (cachedHashesLock)
            {
                foreach (var item in newHashes)
                {
                    string oldHash;
                    // A calendar-day seen for the first time has no stored hash, so it is always
                    // reported; one whose hash is unchanged is skipped and stays in the cache.
                    if (!cachedHashes.TryGetValue(item.Key, out oldHash) || oldHash != item.Value)
                    {
                        result.Add(item.Key);
                        cachedHashes[item.Key] = item.Value;
                        if (cache != null)
                        {
                            cache.RevokeAppointmentsForDateSegmentRef(item.Key);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Warnings of the e-services model that the uploaded calendar definition must be
        /// upgraded, shown on the given dispatcher; nothing while e-services are off.
        /// </summary>
        private IObservable<FlowDocument> GenerateESERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver(System.Windows.Threading.Dispatcher dispatcher)
        {
            // Defer reads eservices when someone subscribes; StartWith sends the current model,
            // and each Eservices change sends the new one.
            return Observable.Defer(() =>
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => this.PropertyChanged += h, h => this.PropertyChanged -= h)
                    .Where(e => e.EventArgs.PropertyName == nameof(Eservices))
                    .Select(e => eservices)
                    .StartWith(eservices))
                .Where(es => es != null)
                .Select(es => Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => es.PropertyChanged += h, h => es.PropertyChanged -= h)
                    .Where(e => e.EventArgs.PropertyName == nameof(IEservicesModel.UploadedConfigurationOutOfDateStatus))
                    .Select(e => es))
                .Switch()
                .Where(es => es.UploadedConfigurationOutOfDateStatus == UploadedConfigurationOutOfDateStatus.OutOfDate ||
                             es.UploadedConfigurationOutOfDateStatus == UploadedConfigurationOutOfDateStatus.Archaic ||
                             es.UploadedConfigurationOutOfDateStatus == UploadedConfigurationOutOfDateStatus.Missed)
                .ObserveOn(dispatcher)
                .Select(es => es.CalendarSynchroButtonTooltip);
        }

        #endregion

        #region requests of the child models

        public void SetAppointment(IAppointment app, IAppointment origApp)
        {
            dataManager.SetAppointment(app, origApp);
        }

        public void CancelAppointment(AppointmentCli appointment)
        {
            dataManager.CancelAppointment(appointment);
            // After a cancel the whole calendar is refreshed; SetAppointment above does not
            // refresh.
            RefreshCalendar();
        }

        public ToDoTask[] GetToDoTasksByApp(Guid appId)
        {
            return dataManager.GetToDoTasksByApp(appId);
        }

        /// <summary>Saves a changed to-do task and lets the task views reload.</summary>
        public void SetToDoTaskData(ToDoTask toDoTaskData)
        {
            // The task is saved on the server first, and only then are the task views told to
            // reload.
            dataManager.Server.SetToDoTask(toDoTaskData);
            refreshActivePatientTasks.OnNext(null);
            OnPropertyChanged("toDoTaskData", true);
        }

        public void SetGlobalActivity(GlobalActivityDef activity)
        {
            dataManager.SetGlobalActivity(activity);
        }

        public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            // Ignored until the e-services model exists.
            if (eservices != null)
            {
                eservices.SynchronizeCalendarClick(dispatchedMessage);
            }
        }

        #endregion

        #region calendar range helpers

        private static bool isDisplayRangeTypeExWeek(DisplayRangeTypeEx range)
        {
            // Both the full week and the work week count as week ranges.
            return range == DisplayRangeTypeEx.Week || range == DisplayRangeTypeEx.WorkWeek;
        }

        /// <summary>Only the work week leaves Saturdays and Sundays out of the view.</summary>
        private static bool isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeTypeEx range)
        {
            return range == DisplayRangeTypeEx.WorkWeek;
        }

        /// <summary>Monday of the week of the given day.</summary>
        private static DateTime beginOfWeek(DateTime date)
        {
            // DayOfWeek counts from Sunday as 0, so Sunday shifts back 6 days and Monday 0; the
            // time of day is dropped.
            int shift = ((int)date.DayOfWeek + 6) % 7;
            return date.Date.AddDays(-shift);
        }

        /// <summary>The day the given number of days away; in a working-days view weekends are skipped.</summary>
        private DateTime moveDate(DateTime date, int days)
        {
            int step = Math.Sign(days);
            DateTime result = date;
            // Steps one day at a time; zero days returns the date unchanged, time included, and a
            // negative count moves back.
            for (int i = 0; i < Math.Abs(days); i++)
            {
                result = result.AddDays(step);
                // In a work-week view weekends are skipped in the direction of travel: Friday plus
                // 1 gives Monday, and Monday minus 1 gives Friday.
                while (isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeEx) &&
                       (result.DayOfWeek == DayOfWeek.Saturday || result.DayOfWeek == DayOfWeek.Sunday))
                {
                    result = result.AddDays(step);
                }
            }
            return result;
        }

        private static DateTime moveMonth(DateTime date, int months)
        {
            // AddMonths keeps the day when it can and otherwise clamps to the month's last day:
            // day 31 plus one month into a 30-day month gives day 30.
            return date.AddMonths(months);
        }

        /// <summary>Description of one day column (or row) of a calendar.</summary>
        private DateSegmentDescription createDateSegment(DateTime date, Calendar calen)
        {
            var description = new DateSegmentDescription();
            description.CalendarId = calen.Id;
            description.CalendarName = calen.Name;
            description.CalendarShortName = calen.ShortName;
            description.Date = date.Date;
            if (Config != null)
            {
                // Comparing with true turns an unset value into false, and without a configuration
                // both flags stay at their defaults.
                description.PermanentDisplayNumberOfOrders = Config.PermanentDisplayNumberOfOrders == true;
                description.MarkAreaByActionDuration = Config.MarkAreaByActionDuration == true;
            }
            return description;
        }

        #endregion
    }
}
