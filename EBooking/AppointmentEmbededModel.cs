/*
 * Backs an embedded appointment editor that sits on a calendar control. The constructor copies the
 * edited appointment, or defaults, into private fields. Init(dispatcher) then wires two throttled
 * Rx subjects that the property setters signal. Changes are rebuilt into a fresh AppointmentCli by
 * getDirtyAppointment and pushed onto the visual stub on the calendar. StartEdit hooks the
 * calendar's cursor and segment events, so clicking the calendar moves the appointment. Save
 * builds the same snapshot, persists it through the parent's data manager, raises the saved events
 * and asks the parent to close the form; Close unhooks the calendar and Dispose releases the
 * subscriptions and the parent handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;
using CalendarCntl;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using EBooking.EmbededFormsModels;
using EbookingContract;
namespace EBooking
{
    /// <summary>
    /// Implements several parent interfaces so the child models it creates (events, patient
    /// counter, to-do task detail, unknown-patient detail) can be constructed with `this` and call
    /// back into it for data, configuration and actions.
    /// </summary>
    public class AppointmentEmbededModel : INotifyPropertyChanged,
        IAppointmentEmbededModel, IActivityTypesSearchModelParent, IPatientAppsCounterByActivityModelParent,
        IAppointmentEventsParent, IAppointmentEventModelParent, IToDoTaskModelParent, IDisposable,
        IUnknownPatientDetailModelParent
    {
        #region Constants

        /// <summary>
        /// CINNOST and NAZEV are the activity field labels, and OBJEDNAVKA and UDALOST are the form
        /// titles; each pair is switched by _isWithoutPatient.
        /// </summary>
        private const string CINNOST = "Činnost :";
        private const string NAZEV = "Název :";
        private const string OBJEDNAVKA = "Objednávka";
        private const string UDALOST = "Událost";
        /// <summary>
        /// Named after the lower-cased class name with default value "1", so tracing is on unless
        /// application configuration sets the switch off; it gates every Trace.WriteLineIf in the
        /// class.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AppointmentEmbededModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AppointmentEmbededModel).ToString(), "1");

        #endregion Constants

        #region Fields

        /// <summary>
        /// Supplies configuration, calendars, activities and the data manager, and closes the form;
        /// its PropertyChanged is subscribed in the constructor and removed in Dispose.
        /// </summary>
        private readonly IAppointmentEmbededModelParent parent;

        /// <summary>
        /// Replaced by LoadActivities on Init, on each throttled activity refresh and whenever the
        /// calendar reports loaded segments.
        /// </summary>
        private Dictionary<ActivityContextType, Activity[]> activities;
        private bool addTaskUCVisibility;
        private bool appointmentSaved;
        /// <summary>
        /// Cleared whenever SelectedPatient is assigned.
        /// </summary>
        private AppointmentCli[] apps;
        private IAppEmbededCalendarCntlWrapper calenCntl;
        /// <summary>
        /// Holds the exact delegate added in StartEdit so that Close and refreshVisualAppointment
        /// can remove that same instance; it stays null until StartEdit runs.
        /// </summary>
        private CursorChangedHandler calenCursorChangedHandler;
        private IAppEmbededCalendarBrushes calendarBrushes;
        private CalenSegmentsLoadedEventHandler calenSegmentsLoadedEventHandler;
        private AppointmentUICommand cmd;
        private Dispatcher dispatcher;
        /// <summary>
        /// Indexed by the AppointmentFace value cast to int; rebuilt by ReloadFaces.
        /// </summary>
        private AppoimtmentFaceItem[] faces;
        /// <summary>
        /// Source of Id, EsAppointments, FreeAppointment and Source for every snapshot; many
        /// getters read its Id directly, so they expect a non-null appointment.
        /// </summary>
        private AppointmentCli origAppointment;
        /// <summary>
        /// Setters push null into these subjects purely as a signal; the value is ignored by the
        /// subscribers created in Init.
        /// </summary>
        private Subject<Object> refreshActivitySubject;
        private IDisposable refreshActivitySubscription;
        private IDisposable refreshAppointmentInCalendarSubscription;
        private Subject<Object> refreshAppointmentSubject;
        /// <summary>
        /// Non-null only while the add-task panel is open: created by addTask and cleared by
        /// SaveToDoTask or Storno.
        /// </summary>
        private ToDoTask toDoTask;
        private UnknownPatientDetailModel updModel;
        /// <summary>
        /// The calendar's visual stub for this appointment; Close sets it to null, after which
        /// refreshVisualAppointment does nothing.
        /// </summary>
        private IVisualAppointmentStub vApp;
        private bool _isFreeAppointment;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised with the duration in minutes by the EndTime setter and after an activity type
        /// sets the duration.
        /// </summary>
        public event Action<int> DurationChanged;

        /// <summary>
        /// Save raises NewAppointmentSaved for creation commands and EditedAppointmentSaved only
        /// when an edit moved the date or start time.
        /// </summary>
        public event EditedAppointmentSavedHandler EditedAppointmentSaved;

        public event NewAppointmentSavedHandler NewAppointmentSaved;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Constructors

        /// <summary>
        /// The cast to AppointmentCli throws InvalidCastException for any other IAppointment
        /// implementation.
        /// </summary>
        public AppointmentEmbededModel(IAppointment appointment, IAppEmbededCalendarCntlWrapper calenCntl,
                                       AppointmentUICommand cmd,
                                       IVisualAppointmentStub visualApp, IAppointmentEmbededModelParent parent)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]AppointmentEmbededModel-CTOR|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), origAppointment));
            this.parent = parent;
            this.parent.PropertyChanged += parent_PropertyChangedHandler;

            refreshActivitySubject = new Subject<Object>();
            refreshAppointmentSubject = new Subject<Object>();
            this.calenCntl = calenCntl;
            this.cmd = cmd;
            origAppointment = (AppointmentCli)appointment;

            // Runs before updModel exists, so EditUnknownPatientClick skips its copy-back and only
            // toggles IsPatientEditFormVisible to true, which creates a detail model.
            if (cmd == AppointmentUICommand.EmbeddedEditUnknownPatient)
            {
                //otevreni form EditUnknownPatien
                EditUnknownPatientClick();
            }

            vApp = visualApp;
            calendarBrushes = CalendarBrushes.GetCalendarBrushes();

            // Values go straight into backing fields instead of through setters, so no refresh
            // signals or notifications fire while the model is still being built.
            if (origAppointment != null)
            {
                _startDate = origAppointment.Date;
                _beginTime = origAppointment.BeginTime;
                _endTime = origAppointment.EndTime;
                _startDate = origAppointment.Date;
                _selectedPatient = origAppointment.Patients.FirstOrDefault();
                _calendarFilter = origAppointment.CalendarId;
                _selectedPatientName = origAppointment.Label;
                _duration = origAppointment.Duration;
                _appFace = origAppointment.Color;
                _selectedActivityName = origAppointment.Activity;
                _isFreeAppointment = origAppointment.FreeAppointment;
                // An existing appointment with no attached patients opens in new-patient mode,
                // where the label holds the typed name.
                _isNewPatient = origAppointment.Patients == null || origAppointment.Patients.Count == 0;
                // MaxPatientNum of zero or less marks an event without patient;
                // getDirtyAppointment writes 0 for such events.
                _isWithoutPatient = origAppointment.MaxPatientNum <= 0;
                _note = origAppointment.Note;
                _presenceState = origAppointment.PresenceState;
                _participationConfirmed = origAppointment.ParticipationConfirmed;
                // The appointment stores the opt-out flag, while the model holds the opposite
                // opt-in value.
                _appNotifyByClickDoc = !origAppointment.ClickDocNotifyOff;
            }
            else
            {
                // A new appointment starts today with 15 minutes; begin and end times stay at
                // TimeSpan.Zero until the calendar cursor or the form sets them.
                _startDate = DateTime.Now.Date;
                _duration = 15;
                //setting default values for form controls
                _appFace = AppointmentFace.Default;
                _isFreeAppointment = false;
                _isPrivateEvent = false;
                _isWithoutPatient = false;
                _appNotifyByClickDoc = true;
            }

            // Passing !_isWithoutPatient makes ReloadFaces label the faces from category ids 0..
            // for patient appointments and 100.. for events.
            _eventmodel = new AppointmentEventsModel(this);
            ReloadFaces(!_isWithoutPatient);
            // Replaces any detail model the edit-form toggle above created.
            updModel = new UnknownPatientDetailModel(this);
        }
        #endregion Constructors

        #region Properties

        [Bindable(true)]
        public string ActivityNameLabelValue
        {
            get
            {
                if (_isWithoutPatient)
                {
                    return NAZEV;
                }
                return CINNOST;
            }
        }

        [Bindable(true)]
        public Boolean AddTaskUCVisibility
        {
            get
            {
                return addTaskUCVisibility;
            }
            set
            {
                // Also notifies the inverse property, so the events panel and the task panel swap
                // visibility together.
                addTaskUCVisibility = value;
                OnPropertyChanged("AddTaskUCVisibility");
                OnPropertyChanged("AppointmentEventByAddTaskUCVisibility");
            }
        }

        public string AisType
        {
            get { return parent.AisType; }
        }

        public int AnimationTime
        {
            get { return animationTime; }
        }

        public bool AppointmentEventByAddTaskUCVisibility
        {
            get { return !AddTaskUCVisibility; }
        }

        public IAppointmentEventsDataManager AppointmentEventsDataManager
        {
            get { return parent.AppointmentEmbededDataManager; }
        }

        private IAppointmentEmbededForm _appForm;

        public IAppointmentEmbededForm AppointmentForm
        {
            get { return _appForm; }
            set { _appForm = value; }
        }

        /// <summary>
        /// Guid.Empty for an appointment that has not yet been stored.
        /// </summary>
        public Guid AppointmentID
        {
            get { return origAppointment.Id; }
        }

        private TimeSpan _beginTime;

        [Bindable(true)]
        public TimeSpan BeginTime
        {
            get
            {
                return _beginTime;
            }
            set
            {
                // Keeps the duration and moves the end: for example, a begin time of 9:00 with 30
                // minutes, changed to 10:15, gives an end of 10:45. Nothing happens when the value
                // is unchanged. AppointmentForm must already be assigned because
                // SetDurationValidator calls into it.
                TimeSpan oldVal = _beginTime;

                _beginTime = value;

                if (oldVal != _beginTime )
                {
                    _endTime = _beginTime.Add(TimeSpan.FromMinutes(_duration));
                    OnPropertyChanged("EndTime");

                    SetDurationValidator();

                    // Both refreshes are throttled in Init, so a burst of changes yields a single
                    // calendar redraw and a single activity reload.
                    refreshAppointmentSubject.OnNext(null);
                    refreshActivitySubject.OnNext(null);
                }
            }
        }

        private Guid _calendarFilter;

        public Guid CalendarFilter
        {
            get
            {
                return _calendarFilter;
            }
            set
            {
                var oldVal = _calendarFilter;
                _calendarFilter = value;

                // Only a real change notifies the properties that depend on the calendar and
                // redraws the stub.
                if (oldVal != _calendarFilter )
                {
                    OnPropertyChanged("CalendarFilterName");
                    OnPropertyChanged("IsCalendarContributor");
                    OnPropertyChanged("ShowAppNotifyByClickDoc");

                    refreshAppointmentSubject.OnNext(null);
                }
            }
        }

        [Bindable(true)]
        public string CalendarFilterName   //name is bound in apnt UC
        {
            get
            {
                // Looks the id up among the parent's selected calendars; it returns an empty
                // string when the current calendar is not among them.
                String val = "";
                var calendars = GetSelCalendars();

                var selCal = calendars.Where((item) => { return item.Id == CalendarFilter; }).FirstOrDefault();

                if (selCal != null)
                {
                    val = selCal.Name;
                }
                return val;
            }
            // Accepts only a name found among the selected calendars; an empty or unknown name
            // re-raises the notification so the bound control reads back the current name.
            set
            {
                var calendars = GetSelCalendars();

                if (!String.IsNullOrEmpty(value))
                {
                    var selCal = calendars.Where((item) => { return item.Name == value; }).FirstOrDefault();

                    if (selCal != null)
                    {
                        CalendarFilter = selCal.Id;
                    }
                    else
                    {
                        OnPropertyChanged("CalendarFilterName");
                    }
                }
                else
                {
                    OnPropertyChanged("CalendarFilterName");
                }
            }
        }

        public string CalendarLabel
        {
            get
            {
                // Joins the short names of the to-do task's calendars, for example "A, B", and
                // falls back to "-" when the task lists none.
                String val = "-";

                var calendars = getCalendars();

                if (calendars.Length > 0)
                {
                    val = String.Join(", ", (from x in calendars select x.ShortName).ToArray());
                }

                return val;
            }
        }

        public AppointmentUICommand Command
        {
            get { return cmd; }
        }

        public IAppointmentEventsConfig Config
        {
            get { return parent; }
        }

        public bool DisplayOnlySelActionWH
        {
            get { return displayOnlySelActionWH; }
        }

        private int _duration;

        public int Duration
        {
            get
            {
                return _duration;
            }
            // There is no equality check: every assignment recomputes the end, for example 9:00
            // plus 45 minutes gives 9:45, then notifies EndTime and redraws. DurationChanged is
            // not raised here.
            set
            {
                _duration = value;
                _endTime = _beginTime.Add(TimeSpan.FromMinutes(value));
                OnPropertyChanged("EndTime");
                refreshAppointmentSubject.OnNext(null);
            }
        }

        private TimeSpan _endTime;

        [Bindable(true)]
        public TimeSpan EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                // An end before the begin is clamped to the begin with zero duration, and EndTime
                // is re-notified so the control shows the corrected value, for example an end of
                // 8:30 against a 9:00 begin becomes 9:00.
                if (_beginTime > value)
                {
                    _endTime = _beginTime;
                    _duration = 0;
                    OnPropertyChanged("EndTime");
                }
                else
                {
                    _endTime = value;
                    var loc_duration = _endTime - _beginTime;
                    // The cast truncates seconds: a begin of 9:00 and an end of 9:50:30 give 50
                    // minutes.
                    _duration = (int)loc_duration.TotalMinutes;
                }

                // The listeners and the validator run in both branches, and the stub is redrawn
                // after the throttle.
                OnDurationChanged(_duration);

                SetDurationValidator();

                refreshAppointmentSubject.OnNext(null);
            }
        }

        private AppointmentEventsModel _eventmodel;

        [Bindable(true)]
        public AppointmentEventsModel EventsModel
        {
            get { return _eventmodel; }
        }

        [Bindable(true)]
        public Visibility EventsPanelVisibility    //tab je skryty pri vytvareni
        {
            get
            {
                Visibility val = Visibility.Visible;

                // The events tab is collapsed for an unsaved appointment and for every creation
                // command.
                if (origAppointment.Id == Guid.Empty || IsCommandNew())
                {
                    val = Visibility.Collapsed;
                }

                return val;
            }
        }

        public AppoimtmentFaceItem[] Faces
        {
            get { return faces; }
            set { faces = value; }
        }

        [Bindable(true)]
        public Visibility FreeAppointmentVisibility
        {
            get
            {
                var retval = Visibility.Visible;

                // A free appointment hides the controls bound here and also disables the date
                // through IsDateEnabled.
                if (_isFreeAppointment)
                {
                    retval = Visibility.Collapsed;
                }

                return retval;
            }
        }

        [Bindable(true)]
        public bool IsActivityRequired
        {
            get { return IsWithoutPatient; }
        }

        [Bindable(true)]
        public bool IsAddTaskBtnEnabled
        {
            get
            {
                // Builds a full snapshot on every read. The button is enabled only when no task is
                // open, the appointment is not a no-patient event, a patient is attached, the date
                // is today or later and the task panel is hidden.
                var retval = false;

                var app = getDirtyAppointment();

                if (ToDoTask == null && app.MaxPatientNum != 0)
                {
                    if (app.Patients != null && app.Patients.Count != 0)
                    {
                        if (app.Date >= DateTime.Now.Date && !AddTaskUCVisibility)
                        {
                            retval = true;
                        }
                    }
                }

                return retval;
            }
        }

        [Bindable(true)]
        public bool IsCalendarContributor
        {
            // Queries the data manager's permission check on every read, for the current calendar
            // only.
            get { return permissionManager.IsLoggedUserInRole(PermissionRole.CalendarContributor, null, null, CalendarFilter).Successful; }
        }

        [Bindable(true)]
        public bool IsCalendarFilterEnabled
        {
            // A missing configuration value counts as false, as in the other Config-backed flags
            // below.
            get { return parent.Config.AppEditNoCalensFiltr ?? false; }
        }

        [Bindable(true)]
        [Description("popisuje ci su checkboxes NOVY PACIENT a UDALOST BEZ PACIENTA enabled or not")]
        public bool IsCheckboxesEnabled
        {
            get
            {
                // The two checkboxes stay editable in new-patient mode or while creating, and
                // never while the unknown-patient form is open.
                return (IsNewPatient || origAppointment.Id == Guid.Empty || IsCommandNew())
                    && (!IsPatientEditFormVisible);
            }
        }

        [Bindable(true)]
        public bool IsDateEnabled
        {
            get { return !_isFreeAppointment; }
        }

        [Bindable(true)]
        public Visibility IsEditAppVisibility    //nova -> collapsed
        {
            get
            {
                // Collapsed exactly when the checkboxes are enabled, so it is visible only for
                // existing appointments with a patient.
                var retVal = Visibility.Visible;

                if (IsCheckboxesEnabled)
                {
                    retVal = Visibility.Collapsed;
                }

                return retVal;
            }
        }

        public bool IsEditEnabled
        {
            // Fixed at true, so IsModifyMode is always true as well.
            get { return true; }
        }

        public bool IsModifyMode
        {
            get { return IsEditEnabled; }
        }

        private bool _isNewPatient;

        [Bindable(true)]
        public bool IsNewPatient
        {
            get
            {
                return _isNewPatient;
            }
            // Any assignment, true or false, drops the selected patient and typed name, then
            // redraws and refreshes everything bound to the patient.
            set
            {
                _isNewPatient = value;
                _selectedPatient = null;
                _selectedPatientName = String.Empty;
                refreshAppointmentSubject.OnNext(null);
                OnPropertyChanged("IsNewPatient");
                OnPropertyChanged("SelectedPatientName");

                OnPropertyChanged("IsAddTaskBtnEnabled");

                OnPropertyChanged("IsNewPatientEditEnabled");
                OnPropertyChanged("PatientIsSelected");
            }
        }

        [Bindable(true)]
        public bool IsNewPatientEditEnabled
        {
            get
            {
                return IsNewPatient;
            }
        }

        private bool _isPatientEditFormEnabled;

        [Bindable(true)]
        public bool IsPatientEditFormVisible
        {
            get
            {
                return _isPatientEditFormEnabled;
            }
            // Each switch to visible builds a fresh detail model and notifies it, so the form
            // binds to a new instance rather than the previous one.
            set
            {
                _isPatientEditFormEnabled = value;
                OnPropertyChanged("IsPatientEditFormVisible");
                OnPropertyChanged("PatientVisibility");
                OnPropertyChanged("IsCheckboxesEnabled");

                if (value)
                {
                    updModel = new UnknownPatientDetailModel(this);
                    OnPropertyChanged("UnknownPatientDetailModel");
                }
            }
        }

        [Bindable(true)]
        public bool IsPatientEnabled
        {
            get
            {
                // Creation always allows patient editing; an existing appointment allows it only
                // in new-patient mode.
                if (origAppointment.Id == Guid.Empty || IsCommandNew())
                {
                    return true;
                }
                else
                {
                    return _isNewPatient;
                }
            }
        }

        private bool _isPrivateEvent;

        [Bindable(true)]
        public bool IsPrivateEvent
        {
            get
            {
                return _isPrivateEvent;
            }
            // Re-picks the default activity through SetActivityByCheckboxex; IsPrivateEvent itself
            // is not notified.
            set
            {
                _isPrivateEvent = value;
                SetActivityByCheckboxex();
            }
        }

        private bool _isWithoutPatient;
        [Bindable(true)]

        public bool IsWithoutPatient
        {
            get
            {
                return _isWithoutPatient;
            }
            set
            {
                // Clearing the patient happens before SetActivityByCheckboxex, which reads the new
                // flag to choose an event activity, and then all flag-dependent labels and panels
                // are notified.
                _isWithoutPatient = value;
                if (value)
                {
                    _selectedPatient = null;
                    _selectedPatientName = "";
                    OnPropertyChanged("SelectedPatientName");
                }
                SetActivityByCheckboxex();

                OnPropertyChanged("NewPatientVisibility");
                OnPropertyChanged("PrivateEventVisibility");
                OnPropertyChanged("PatientVisibility");
                OnPropertyChanged("ActivityNameLabelValue");
                OnPropertyChanged("TitleLabelValue");
                OnPropertyChanged("IsActivityRequired");
                OnPropertyChanged("PresenceVisibility");
                OnPropertyChanged("PatientIsSelected");
                OnPropertyChanged("ShowAppNotifyByClickDoc");
            }
        }

        public IMainWindowStateConfig MainWindowStateConfig
        {
            get { return parent.MainWindowStateConfig; }
        }

        [Bindable(true)]
        public Visibility NewPatientVisibility
        {
            get
            {
                Visibility val = Visibility.Visible;

                if (_isWithoutPatient)
                {
                    // Hidden keeps the layout space, unlike the Collapsed used by the other
                    // visibility properties.
                    val = Visibility.Hidden;
                }

                return val;
            }
        }

        private string _note;

        [Bindable(true)]
        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                // Stored without notification; callers that change it from code raise "Note"
                // themselves, as EditUnknownPatientClick does.
                _note = value;
                refreshAppointmentSubject.OnNext(null);
            }
        }

        public AppointmentCli OrigAppointment
        {
            get { return origAppointment; }
        }

        [Bindable(true)]
        public PatientAppsCounterByActivityModel patientAppsCounterByActivityModel { get; set; }

        private PresenceState _presenceState;

        /// <summary>
        /// The three presence properties share _presenceState like radio buttons; each setter
        /// ignores the incoming value, selects its own state and lets SetPresenceFromCode notify
        /// all three.
        /// </summary>
        public bool PatientNotPresentedWithExChecked
        {
            get
            {
                return _presenceState == PresenceState.NotPresentedButExcused;
            }
            set
            {
                SetPresenceFromCode(PresenceState.NotPresentedButExcused);
            }
        }

        public bool PatientNotPresentedWithoutExChecked
        {
            get
            {
                return _presenceState == PresenceState.NotPresentedNotExcused;
            }
            set
            {
                SetPresenceFromCode(PresenceState.NotPresentedNotExcused);
            }
        }

        public bool PatientPresentedChecked
        {
            get
            {
                return _presenceState == PresenceState.Presented;
            }
            set
            {
                SetPresenceFromCode(PresenceState.Presented);
            }
        }

        private bool _participationConfirmed;

        [Bindable(true)]
        public bool ParticipationConfirmedChecked
        {
            get
            {
                return _participationConfirmed;
            }
            set
            {
                // Only redraws; getDirtyAppointment forces it false for events without patient.
                _participationConfirmed = value;
                refreshAppointmentSubject.OnNext(null);
            }
        }

        public IPatientSearchDataManager PatientSearch
        {
            get
            {
                return dataManager;
            }
        }

        [Bindable(true)]

        public Visibility PatientVisibility
        {
            get
            {
                // Collapsed for events without patient and while the unknown-patient edit form
                // takes its place.
                Visibility val = Visibility.Visible;

                if (_isWithoutPatient)
                {
                    val = Visibility.Collapsed;
                }

                if (IsPatientEditFormVisible && val == Visibility.Visible)
                {
                    val = Visibility.Collapsed;
                }

                return val;
            }
        }

        public IPresenceConfig PresenceConfig
        {
            get { return parent.PresenceConfig; }
        }

        [Bindable(true)]
        public Visibility PresenceVisibility
        {
            get
            {
                var retval = Visibility.Visible;

                // Presence is offered only for stored, existing appointments with a patient.
                if (origAppointment.Id == Guid.Empty || IsCommandNew() || _isWithoutPatient)
                {
                    retval = Visibility.Collapsed;
                }

                return retval;
            }
        }

        [Bindable(true)]
        public Visibility PrivateEventVisibility
        {
            get
            {
                Visibility val = Visibility.Visible;

                // The private-event option exists only for events without patient.
                if (!_isWithoutPatient)
                {
                    val = Visibility.Collapsed;
                }

                return val;
            }
        }

        public bool SearchInCtlCategory
        {
            get { return searchInCtlCategory; }
        }

        public string SelectedActivity
        {
            get { return SelectedActivityName; }
        }

        private string _selectedActivityName;

        [Bindable(true)]
        public string SelectedActivityName
        {
            get
            {
                return _selectedActivityName;
            }
            set
            {
                // Free text that becomes the snapshot's Activity; it is not matched against the
                // activity list.
                _selectedActivityName = value;

                refreshAppointmentSubject.OnNext(null);
                OnPropertyChanged("SelectedActivity");
            }
        }

        private Activity _selectedActivityType;

        public Activity SelectedActivityType
        {
            get
            {
                return _selectedActivityType;
            }
            set
            {
                var oldval = _selectedActivityType;

                _selectedActivityType = value;

                // Null resets to the default face and an empty name, and redraws only when the
                // previous type was not already null.
                if (_selectedActivityType == null)
                {
                    _appFace = AppointmentFace.Default; //se nastavi barva zelena, z calendarbrushes se beru na prvnim miste zelene barvy
                    _selectedActivityName = "";

                    if (oldval != value)
                    {
                        refreshAppointmentSubject.OnNext(null);
                    }
                }
                else
                {
                    // Events take the activity's event colour and patient appointments its normal
                    // colour; these face changes are not signalled here and reach the calendar
                    // with the next redraw.
                    if (IsWithoutPatient)
                    {
                        _appFace = _selectedActivityType.ColorEvent;
                    }
                    else
                    {
                        _appFace = _selectedActivityType.Color;
                    }

                    _selectedActivityName = _selectedActivityType.Label;

                    // Free appointments keep their duration. Otherwise the Duration setter moves
                    // the end and redraws, for example a 30-minute activity with a 10:00 begin
                    // ends at 10:30, and the listeners are told.
                    if (!_isFreeAppointment)
                    {
                        Duration = _selectedActivityType.GetDuration();            //pouze pro events
                        OnDurationChanged(_duration);
                    }
                }

                OnPropertyChanged("SelectedActivityName");
            }
        }

        public IAppointment SelectedApp
        {
            get { return getDirtyAppointment(); }
        }

        private AppointmentFace _appFace;

        public AppointmentFace SelectedAppointmentColor
        {
            get
            {
                return _appFace;
            }
            set
            {
                _appFace = value;

                refreshAppointmentSubject.OnNext(null);
            }
        }

        public AppoimtmentFaceItem SelectedAppointmentFaceItem
        {
            get
            {
                if (faces == null)
                {
                    return null;
                }
                // Negative face values map to index 0, for example -1 reads faces[0]; the value
                // must be below faces.Length.
                int selface = (int)(SelectedAppointmentColor >= 0 ? SelectedAppointmentColor : 0);
                return faces[selface];
            }
        }

        private Patient _selectedPatient;

        public Patient SelectedPatient
        {
            get
            {
                return _selectedPatient;
            }

            set
            {
                // Clears the cached apps on every assignment, but copies the name and notifies
                // only for a non-null patient outside new-patient mode; no redraw is signalled.
                _selectedPatient = value;
                apps = null;

                if (_selectedPatient != null && !IsNewPatient)
                {
                    _selectedPatientName = _selectedPatient.Name;

                    OnPropertyChanged("SelectedPatientName");
                    OnPropertyChanged("SelectedPatientId");
                    OnPropertyChanged("PatientIsSelected");

                    OnPropertyChanged("IsAddTaskBtnEnabled");
                }
            }
        }

        public string SelectedPatientId
        {
            get
            {
                // The patient's PatientAisId, or an empty string when no patient is selected,
                // which PatientIsSelected treats as unselected.
                String retval = string.Empty;

                if (SelectedPatient != null)
                {
                    retval = SelectedPatient.PatientAisId;
                }

                return retval;
            }
        }

        private string _selectedPatientName;

        [Bindable(true)]
        public string SelectedPatientName
        {
            get
            {
                return _selectedPatientName;
            }
            set
            {
                // Traced unconditionally, not through ssIntf. The setter redraws but raises no
                // notification, so code callers notify SelectedPatientName themselves.
                Trace.WriteLine(string.Format("SelectedPatientName|{0}|{1}|{2}|{3}", value, _selectedPatientName, DateTime.Now.ToString("o"), ""));
                _selectedPatientName = value;
                refreshAppointmentSubject.OnNext(null);
            }
        }
        [Bindable(true)]
        public bool PatientIsSelected
        {
            get { return (!String.IsNullOrEmpty(SelectedPatientId)); }
        }

        private bool _appNotifyByClickDoc;

        [Bindable(true)]
        public bool AppNotifyByClickDoc
        {
            get { return _appNotifyByClickDoc; }
            set
            {
                _appNotifyByClickDoc = value;
            }
        }

        [Bindable(true)]
        public bool ShowAppNotifyByClickDoc
        {
            get
            {
                // True only when the parent enables the option, the current calendar is in the
                // parent's ClickDoc calendar list and the appointment has a patient.
                var val = false;

                if (parent.ShowAppNotifyByClickDoc)
                {
                    var clkDocCalendars = parent.ClickDocCalendars;

                    if (clkDocCalendars.Contains(CalendarFilter))
                    {
                        //pokud se nejedna o udalost bez pacienta
                        if (!IsWithoutPatient)
                        {
                            val = true;
                        }
                    }
                }
                return val;
            }
        }

        public bool ShowActivityByCategory
        {
            get { return showActivityByCategory; }
        }

        public bool ShowPatientActivityCount
        {
            get { return parent.ShowPatientActivityCount; }
        }

        private DateTime _startDate;

        [Bindable(true)]
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                DateTime oldVal = _startDate;

                _startDate = value;

                // Only a real change revalidates and refreshes; like BeginTime, it needs
                // AppointmentForm assigned.
                if (oldVal != _startDate)
                {
                    SetDurationValidator();

                    refreshAppointmentSubject.OnNext(null);
                    refreshActivitySubject.OnNext(null);
                }
            }
        }

        [Bindable(true)]
        public string TitleLabelValue
        {
            get
            {
                if (_isWithoutPatient)
                {
                    return UDALOST;
                }
                return OBJEDNAVKA;
            }
        }

        public ToDoTask ToDoTask
        {
            get { return toDoTask; }
        }

        [Bindable(true)]
        public ToDoTaskDetailUCModel ToDoTaskModel { get; set; }

        public UnknownPatientDetailModel UnknownPatientDetailModel
        {
            get { return updModel; }
        }

        public IAppEmbededVisualAppointment VisualApp
        {
            get { return vApp; }
        }

        /// <summary>
        /// Wraps a fresh snapshot in the service-side Appointment type for the unknown-patient
        /// detail model.
        /// </summary>
        cz.valvivex.com.EBooking.Appointment IUnknownPatientDetailModelParent.SelectedApp
        {
            get
            {
                return new cz.valvivex.com.EBooking.Appointment(SelectedApp);
            }
        }

        private int animationTime
        {
            get { return parent.AnimationTime; }
        }

        private IAppointmentEmbededDataManager dataManager
        {
            get { return parent.AppointmentEmbededDataManager; }
        }

        private bool displayOnlySelActionWH
        {
            get { return parent.Config.DisplayOnlySelActionWH ?? false; }
        }

        private IClientPermissionManager permissionManager
        {
            get { return parent.AppointmentEmbededDataManager; }
        }

        private bool searchInCtlCategory
        {
            get { return parent.Config.SearchInCtlCategory ?? false; }
        }

        private bool showActivityByCategory
        {
            get { return parent.Config.ShowActivityByCategory ?? false; }
        }

        public bool UnknownPatientCustomization
        {
            get { return false; }
        }

        #endregion Properties
        #region Methods

        public void addTask()
        {
            var app = getDirtyAppointment();

            var selPatient = app.Patients.FirstOrDefault();
            // With no patient the id and name are empty strings; otherwise First returns the same
            // patient as selPatient.
            var patId = selPatient == null ? "" : app.Patients.First().PatientAisId;
            var patName = selPatient == null ? "" : app.Patients.First().Name;

            toDoTask = new ToDoTask()
            {
                Id = Guid.NewGuid().ToString(),
                StartDate = DateTime.Now,
                EndDate = app.Date,
                PatientId = patId,
                PatientName = patName,
                PatientNameDate = System.DateTime.Now,
                Label = app.Activity,
                AppointmentId = app.Id,
                UserIdAuthor = parent.LoginInfo.AisAuthUserId
            };

            AddTaskUCVisibility = true;

            ToDoTaskModel = new ToDoTaskDetailUCModel(this);

            OnPropertyChanged("ToDoTaskModel");

            OnPropertyChanged("IsAddTaskBtnEnabled");

            OnPropertyChanged("MainWindowLayout");
        }

        public void calenCntl_CursorChangedEvent(object sender, CursorChangedEventArgs e)
        {
            // Runs for every cursor move on the calendar once StartEdit has hooked it.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+calenCntl_CursorChangedEvent|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));

            var cursor = e.CursorRef;

            TimeSpan val = cursor.Time;
            DateTime date = cursor.Date;
            // The calendar is set first, so the redraws triggered by the date and time setters
            // already use the new calendar.
            CalendarFilter = cursor.CalendarId;

            StartDate = date;
            // Keeps the duration and moves the end, as in BeginTime; the explicit notifications
            // below are needed because the StartDate and BeginTime setters do not raise their own
            // names.
            BeginTime = val;

            OnPropertyChanged("CalendarName");
            OnPropertyChanged("BeginTime");
            OnPropertyChanged("StartDate");

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-calenCntl_CursorChangedEvent|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
        }

        public void Cancel()
        {
            parent.CloseOpenedEmebededForm();
        }

        /// <summary>
        /// Detaches from the calendar and the UI stub, cancelling an active stub edit and dropping
        /// all saved-event subscribers. It leaves the Rx subscriptions and the parent handler in
        /// place; Dispose removes them.
        /// </summary>
        public void Close()
        {
            // kvuli uvolneni zdroju
            calenCntl.CursorChangedEvent -= calenCursorChangedHandler;
            calenCntl.CalenSegmentsLoadedEvent -= calenSegmentsLoadedEventHandler;

            if (vApp != null && vApp.IsUIActive)
            {
                vApp.UICancel();
            }

            vApp = null;

            NewAppointmentSaved = null;
            EditedAppointmentSaved = null;
            DurationChanged = null;

            _eventmodel.Close();
        }

        /// <summary>
        /// Releases what Init, addTask and the constructor set up; it can be called after Close.
        /// </summary>
        public void Dispose()
        {
            if (refreshActivitySubscription != null)
            {
                refreshActivitySubscription.Dispose();
                refreshActivitySubscription = null;
            }

            if (refreshAppointmentInCalendarSubscription != null)
            {
                refreshAppointmentInCalendarSubscription.Dispose();
                refreshAppointmentInCalendarSubscription = null;
            }

            if (ToDoTaskModel != null)
            {
                ToDoTaskModel.Dispose();
            }

            _eventmodel.Dispose();
            parent.PropertyChanged -= parent_PropertyChangedHandler;
        }

        public void EditUnknownPatientClick()
        {
            // When an open, modified detail form is being closed, its data is first copied into
            // Note and SelectedPatientName and notified, then the form is toggled.
            if (updModel != null && updModel.IsPatientEditFormVisible && updModel.IsModified)
            {
                GetDataFromPacDetailModel();
                OnPropertyChanged("Note");
                OnPropertyChanged("SelectedPatientName");
            }

            IsPatientEditFormVisible = !IsPatientEditFormVisible;
        }

        public void EnqueueG2CreatePatientDataRequest(string appId)
        {
            parent.EnqueueG2CreatePatientDataRequest(appId);
        }

        public void EnqueueG2OpenPatientDataRequest(string g2PatientId)
        {
            parent.AppointmentEmbededDataManager.EnqueueG2OpenPatientDataRequest(g2PatientId);
        }

        public void EnqueueG2OpenPatientPersonalDataRequest(string g2PatientId)
        {
            parent.AppointmentEmbededDataManager.EnqueueG2OpenPatientPersonalDataRequest(g2PatientId);
        }

        public string[,] GetAppBrushesDefs()
        {
            return calendarBrushes.GetAppBrushesDefs();
        }

        public AppointmentCli GetAppointmentById(Guid appointmentId)
        {
            // Only the edited appointment's id resolves, returning a fresh snapshot; any other id
            // gives null.
            if (appointmentId == AppointmentID)
            {
                return getDirtyAppointment();
            }

            return null;
        }

        public IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam)
        {
            return parent.GetAppointmentsByXmlObservable(xmlParam);
        }

        public List<Calendar> GetCalendars(bool activeOnly)
        {
            return parent.GetCalendars(activeOnly);
        }

        public List<Category> GetCategories()
        {
            return dataManager.GetCategories();
        }

        public Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities()
        {
            return parent.GetCurrentContextActivities();
        }

        public Activity[] GetUserSelectedFreeTimeBlocksAsActivities()
        {
            return dataManager.GetUserSelectedFreeTimeBlocksAsActivities();
        }

        public void SelectAppointment(IAppointment appointment)
        {
            parent.SelectAppointment(appointment);
        }

        public List<Calendar> GetSelCalendars()
        {
            // Copies the parent's selected calendars into a new list on every call.
            return parent.SelCalens.ToList();
        }

        public IDateSegment GetViewDataSegment()
        {
            return calenCntl.GetViewDataSegment(_startDate, _calendarFilter);
        }

        /// <summary>
        /// Must run once after construction: until then the subjects have no subscribers, so
        /// refresh signals are dropped.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            _eventmodel.Init(dispatcher);

            // Throttle waits for 200 ms without changes and emits on a timer thread, so ObserveOn
            // moves LoadActivities back to the dispatcher thread.
            refreshActivitySubscription = refreshActivitySubject
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(dispatcher)
                .Subscribe((e) =>
            {
                LoadActivities();
            });

            // A 50 ms quiet period collapses a burst of edits, such as three quick time changes,
            // into a single redraw on the dispatcher.
            refreshAppointmentInCalendarSubscription = refreshAppointmentSubject
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(dispatcher)
            .Subscribe((e) =>
            {
                refreshVisualAppointment();
            });

            patientAppsCounterByActivityModel = new PatientAppsCounterByActivityModel(this);
            patientAppsCounterByActivityModel.Init(dispatcher);

            // The first load runs immediately rather than waiting for a signal.
            LoadActivities();
        }

        public bool IsCommandNew()
        {
            // Three commands count as creation for visibility and events, but SaveAppLogic treats
            // only New as an insert.
            return (
                (cmd == AppointmentUICommand.New) ||
                (cmd == AppointmentUICommand.EmbeddedCreatePreX) ||
                (cmd == AppointmentUICommand.EmbeddedCreateXPostAlso)
                ); //nova
        }

        public bool IsCurrentToDoTaskModified()
        {
            return false;
        }

        public void ReloadFaces(bool appFaces)
        {
            var cats = GetCategories();
            var brushcsv = GetAppBrushesDefs();

            // For example, a brush table of 5 rows yields 4 faces.
            var facesCount = brushcsv.GetLength(0) - 1;//hidden = white
            faces = new AppoimtmentFaceItem[facesCount];
            var i2 = 0;
            for (int i = 0; i < facesCount; i++)
            {
                i2 = i;
                String descrid = "";

                // Event faces use category ids offset by 100, so for an event face 2 takes the
                // label of category 102; with no matching category the description stays empty.
                if (!appFaces)
                {
                    i2 += 100;
                }

                foreach (var item in cats)
                {
                    if (item.Id == i2)
                    {
                        descrid = item.Label;
                        break;
                    }
                }

                // Passes columns 0 to 2 of the brush row along with the face index as its Id.
                faces[i] = new AppoimtmentFaceItem(i, brushcsv[i, 0], brushcsv[i, 1], brushcsv[i, 2], descrid);
            }
        }

        /// <summary>
        /// Copies unsaved detail-form data, builds the snapshot, redraws the stub and persists. On
        /// a service fault it shows a message and returns with the form still open. Otherwise it
        /// stores any pending task, raises the matching saved event and closes the form.
        /// </summary>
        public void Save()
        {
            if (updModel != null && updModel.IsModified)
            {
                GetDataFromPacDetailModel();
            }

            var app = getDirtyAppointment();

            //neni bez pacienta -> per pacient
            if (app.Patients.Count != 0)
            {
                app.MaxPatientNum = 1;
            }

            // Runs before persisting, so after a fault the stub keeps its rearranged position
            // while the form stays open.
            vApp.UIReArrange(app);
            try
            {
                SaveAppLogic(app);
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> e)
            {
                string strMsgException = string.Empty;

                if (e.Detail != null)
                {
                    strMsgException = e.Detail.Message;
                }
                else
                {
                    // Fallback message used when the fault carries no detail.
                    strMsgException = "Chyba při ukládání požadavku.";
                }

                calenCntl._ShowAsMessageErrorBox("Chyba", strMsgException);
                return;
            }

            SaveToDoTask();

            if (IsCommandNew())
            {
                if (app != null && NewAppointmentSaved != null)
                {
                    NewAppointmentSaved(this, app);
                }
            }
            else
            {
                if (origAppointment != null && app != null && EditedAppointmentSaved != null)
                {
                    // For example, moving 9:00 to 10:00 raises the event, while a note-only edit
                    // does not.
                    if (origAppointment.Date != app.Date || origAppointment.BeginTime != app.BeginTime)
                    {
                        EditedAppointmentSaved(this, app);
                    }
                }
            }

            parent.CloseOpenedEmebededForm();
        }

        public void SaveCurrentPatientToAis()
        {
            var appId = this.AppointmentID.ToString();
            var app = getDirtyAppointment();

            // The label becomes "Surname Forename" with each part trimmed, and the note is
            // formatted according to the appointment's source.
            app.Label = String.Format("{0} {1}", this.UnknownPatientDetailModel.SureName.Trim(), this.UnknownPatientDetailModel.ForeName.Trim());

            //dle Uloha IS CGMCLOUD-325 pridano dalsi onoformatovani pouzivane v pripade rezervace objednavaky u vstupu ClickDoc
            if (app.Source == AppointmentSource.ClickDoc)
            {
                app.Note = this.UnknownPatientDetailModel.GetNoteWithFormatedDataByClickDoc();
            }
            else
            {
                app.Note = this.UnknownPatientDetailModel.GetNoteWithFormatedData();
            }

            //obj se musi ulozit na G2 server
            app.WebSynchronized = false;
            // Persists this version first, then queues the patient-data request keyed by the id
            // taken above, then runs the full Save, which rebuilds the snapshot from the model
            // fields, saves again and closes the form.
            SaveAppLogic(app);

            ///Pac. data se uklada na aisserver dle id appointmentu
            parent.EnqueueG2CreatePatientDataRequest(appId);
            Save();
        }

        public string GetPatientIdByRc(string patientRc)
        {
            return parent.GetPatientIdByRc(patientRc);
        }

        public void SaveToDoTask()
        {
            // Without an open task this does nothing. Otherwise it hands the task to the parent,
            // closes the panel and re-runs EventsModel.Init so the events list reloads.
            if (ToDoTask != null)
            {
                parent.SetToDoTaskData(ToDoTask);

                AddTaskUCVisibility = false;
                toDoTask = null;

                OnPropertyChanged("IsAddTaskBtnEnabled");

                EventsModel.Init(dispatcher);
            }
        }

        public void SetActivityByCheckboxex()
        {
            // Flattens the context activities ordered by context type and, within each type, by
            // label: for types A before B holding [Z, C] and [D], the list is C, Z, D.
            var list = parent.GetCurrentContextActivities()
                              .Select(kv => new KeyValuePair<ActivityContextType, Activity[]>(kv.Key, kv.Value.OrderBy(a => a.Label).ToArray()))
                              .OrderBy(kv => kv.Key)
                              .SelectMany(kv => kv.Value)
                              .ToList();

            Activity val = list.FirstOrDefault();

            // Events take the first no-patient activity instead; an empty list yields null, which
            // resets the face and name.
            if (IsWithoutPatient)
            {
                val = list.FirstOrDefault(a => a.IsNoPatEvent);
            }

            SelectedActivityType = val;
        }

        public void SetDurationValidator()
        {
            // AppointmentForm must be assigned before any begin, end or date change reaches this.
            _appForm.SetDurationValidator(BeginTime, EndTime);
        }

        public bool ShowClosingQuestion()
        {
            // Returns the user's answer from the calendar's yes/no dialog.
            return calenCntl._ShowAsYesNoQuestionBox("Varování", "Nebyly uloženy všechny změny. Přesto zavřít?");
        }

        public Boolean SomethingChanged()
        {
            return false;
        }

        public void StartEdit()
        {
            // Registers with the parent, starts the stub edit and hooks the calendar.
            // refreshVisualAppointment redraws only once calenCursorChangedHandler is set, so
            // edits made before StartEdit never reach the stub.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+StartEdit|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), vApp));
            parent.ChildModelRegistered();

            if (vApp != null)
            {
                vApp.UIStartEdit();
            }

            calenCursorChangedHandler = calenCntl_CursorChangedEvent;
            calenCntl.CursorChangedEvent += calenCursorChangedHandler;

            calenSegmentsLoadedEventHandler = calenCntl_CalenSegmentsLoadedEvent;
            calenCntl.CalenSegmentsLoadedEvent += calenSegmentsLoadedEventHandler;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-StartEdit|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public void Storno()
        {
            // Discards the open task without saving it.
            AddTaskUCVisibility = false;
            toDoTask = null;

            OnPropertyChanged("IsAddTaskBtnEnabled");
        }

        public void ViewSms(Guid smsId)
        {
            parent.ViewSms(smsId);
        }

        private void calenCntl_CalenSegmentsLoadedEvent(object sender, CalenSegmentsLoadEventArgs e)
        {
            // Reloads immediately on this event rather than through the throttled subject.
            LoadActivities();
        }

        private Calendar[] getCalendars()
        {
            var retval = new Calendar[0];

            if (ToDoTask.Calendars != null && ToDoTask.Calendars.Length > 0)
            {
                var val = new Queue<Calendar>();
                var cals = parent.GetCalendars(false);

                foreach (var calId in ToDoTask.Calendars)
                {
                    var loc_cal = cals.Where((x) => x.Id == calId).FirstOrDefault();

                    if (loc_cal != null)
                    {
                        val.Enqueue(loc_cal);
                    }
                }

                retval = val.ToArray();
            }

            return retval;
        }

        private void GetDataFromPacDetailModel()
        {
            // Goes through the Note and SelectedPatientName setters, so each queues a redraw; the
            // name parts here are not trimmed.
            if (updModel.SelectedAppFromClickDoc)
            {
                //dle Uloha IS CGMCLOUD-325 pridano dalsi onoformatovani pouzivane v pripade rezervace objednavaky u vstupu ClickDoc
                Note = updModel.GetNoteWithFormatedDataByClickDoc();
            }
            else
            {
                Note = updModel.GetNoteWithFormatedData();
            }

            SelectedPatientName = String.Format("{0} {1}", updModel.SureName, updModel.ForeName);
        }

        /// <summary>
        /// Builds a new snapshot from the model fields on every call; for an unsaved original it
        /// generates a new Guid each time.
        /// </summary>
        private AppointmentCli getDirtyAppointment()
        {
            var app = new AppointmentCli(parent.Config);

            if (origAppointment.Id == Guid.Empty)
            {
                app.Id = Guid.NewGuid();
            }
            else
            {
                app.Id = origAppointment.Id;
                app.EsAppointments = OrigAppointment.EsAppointments;
            }

            app.WebSynchronized = false;

            app.Date = StartDate;
            app.BeginTime = BeginTime;
            app.EndTime = EndTime;
            app.Duration = Duration; //prepise endtime
            app.Activity = SelectedActivityName;
            app.CalendarId = CalendarFilter;

            // Negative face values fall back to 0, and a face Id outside the faces array also
            // falls back to 0; with no faces the default colour is used.
            int _selAppointmentColor = (int)SelectedAppointmentColor;
            if (_selAppointmentColor < 0) _selAppointmentColor = 0;
            AppoimtmentFaceItem _selAppointmentFaceItem = null;
            if (this.Faces != null)
                _selAppointmentFaceItem = this.Faces[_selAppointmentColor];
            if (_selAppointmentFaceItem != null)
            {
                var loc_color = _selAppointmentFaceItem.Id;

                if (loc_color < 0 || loc_color >=faces.Length)
                {
                    loc_color = 0;
                }

                app.Color = (AppointmentFace)loc_color;
            }
            else
            {
                app.Color = default(AppointmentFace);
            }

            app.Note = Note == null ? string.Empty : Note;

            app.FreeAppointment = origAppointment.FreeAppointment;
            app.Source = origAppointment.Source;

            // Events without patient always get zero capacity; otherwise the capacity stays as
            // AppointmentCli's constructor set it.
            if (IsWithoutPatient)
            {
                app.MaxPatientNum = 0;
            }

            app.PrivateEvent = IsPrivateEvent;

            if (IsWithoutPatient && IsPrivateEvent)
            {
                app.PrivateEvent = true;
            }

            app.PreAppointment = false;

            // Opting out is stored only for patient appointments on ClickDoc calendars. For
            // example, an unchecked box on a calendar outside the ClickDoc list still leaves
            // ClickDocNotifyOff false.
            app.ClickDocNotifyOff = !AppNotifyByClickDoc;

            if (IsWithoutPatient && !AppNotifyByClickDoc)
            {
                app.ClickDocNotifyOff = false;
            }

            var clkDocCalendars = parent.ClickDocCalendars.ToList();
            if (!clkDocCalendars.Contains(CalendarFilter) && !AppNotifyByClickDoc)
            {
                app.ClickDocNotifyOff = false;
            }

            // These are reset on every snapshot regardless of the original appointment.
            app.PrimaryAppointment = null;
            app.Canceled = false;
            app.PresenceState = _presenceState;
            app.ParticipationConfirmed = _participationConfirmed;

            // Events without patient never carry a participation confirmation.
            if (IsWithoutPatient && _participationConfirmed)
            {
                app.ParticipationConfirmed = false;
            }

            // A patient is attached only when one is selected, the appointment takes patients and
            // it is not private.
            if (SelectedPatient != null && app.MaxPatientNum > 0 && !app.PrivateEvent)
            {
                app.Patients.Clear();
                app.Patients.Add(SelectedPatient);
            }
            else
            {
                app.Patients.Clear();
            }

            // New-patient mode has no patient record; the typed name is carried as the label
            // instead.
            if (IsNewPatient)
            {
                app.Patients.Clear();

                app.Label = SelectedPatientName;
            }

            return app;
        }

        private void LoadActivities()
        {
            // Only replaces the cached dictionary; nothing is pushed to the UI here.
            activities = parent.GetCurrentContextActivities();
        }

        private void OnDurationChanged(int p)
        {
            if (DurationChanged != null)
            {
                DurationChanged(p);
            }
        }

        /// <summary>
        /// The default empty name tells WPF bindings that all properties changed.
        /// </summary>
        private void OnPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", propertyName, ToString(), DateTime.Now.ToString("o"), ""));
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void parent_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only the layout change is forwarded from the parent, so bindings on this model can
            // follow it.
            if (e.PropertyName == "MainWindowLayout")
            {
                OnPropertyChanged("MainWindowLayout");
            }
        }

        /// <summary>
        /// Does nothing after Close, when vApp is null, or before StartEdit, when no cursor handler
        /// exists.
        /// </summary>
        private void refreshVisualAppointment()
        {
            if (vApp == null)
            {
                return;
            }

            var app = getDirtyAppointment();

            if (calenCursorChangedHandler != null)
            {
                // The cursor handler is detached while the stub is rearranged, so cursor events
                // raised meanwhile are not handled and cannot feed back into the setters and
                // another redraw.
                calenCntl.CursorChangedEvent -= calenCursorChangedHandler;
                vApp.UIReArrange(app);
                calenCntl.CursorChangedEvent += calenCursorChangedHandler;
            }
        }

        /// <summary>
        /// Only the New command inserts without an original; every other command, including the
        /// other creation commands, passes origAppointment. A failure throws before the stub is
        /// updated.
        /// </summary>
        private void SaveAppLogic(AppointmentCli app)
        {
            if (cmd == AppointmentUICommand.New)
            {
                dataManager.SetAppointment(app, null);
            }
            else
            {
                dataManager.SetAppointment(app, origAppointment);
            }

            // The stub takes the snapshot's id, which for an unsaved original was generated in
            // getDirtyAppointment.
            vApp.Id = app.Id;
            vApp.UISaved();
            appointmentSaved = true;
        }


        private void SetPresenceFromCode(PresenceState state)
        {
            // Always notifies all three presence properties, so the previously checked one clears,
            // and queues a redraw.
            _presenceState = state;
            OnPropertyChanged("PatientPresentedChecked");
            OnPropertyChanged("PatientNotPresentedWithExChecked");
            OnPropertyChanged("PatientNotPresentedWithoutExChecked");
            refreshAppointmentSubject.OnNext(null);
        }
        #endregion Methods
    }
}
