/*
 * The area of the main window that holds one embedded form at a time (appointment form and the
 * summaries). OpenEmbededForm creates the model of the requested form and makes it CurrentModel;
 * the main window shows the view that belongs to that model. The model is the parent of the
 * embedded forms and hands their requests on to the main window model.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using cz.valvivex.com.EBooking;
using EBooking.EmbededFormsModels;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking
{
    /// <summary>
    /// Holds at most one embedded form model at a time and implements the parent interface of every
    /// form it creates, passing itself to each form's constructor. Those forms therefore read
    /// main-window values and send their requests through this object, and never through the main
    /// window model directly.
    /// </summary>
    public class MainFormEmbededModel : INotifyPropertyChanged, IDisposable,
        IAppointmentEmbededModelParent,
        IAppointmentsSummaryEmbededFormModelParent,
        IPatientSummaryEmbededModelParent,
        IUnknownPatientSummaryEmbededFormModelParent,
        IClickDocAppForApprovalSumEmbededFormModelParent,
        IToDoTaskSummaryEmbededFormModelParent,
        IEsSummaryEmbededModelParent
    {
        /// <summary>
        /// The switch is named after the lower-cased type name and defaults to "1", so the
        /// OpenEmbededForm trace lines are written unless configuration turns them off.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(MainFormEmbededModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(MainFormEmbededModel).ToString(), "1");

        /// <summary>
        /// The constructor subscribes to this parent's PropertyChanged and Dispose unsubscribes, so
        /// the parent must not be null.
        /// </summary>
        private readonly IMainFormEmbededModelParent parent;
        /// <summary>
        /// This is set only by Init, which must run before OpenEmbededForm; otherwise the
        /// appointment, unknown-patient, e-services and to-do models get a null dispatcher.
        /// </summary>
        private Dispatcher dispatcher;
        /// <summary>
        /// This changes together with currentEmbededFormType and starts as null with none; a Print
        /// request whose first argument is null stores a null model with type Print, and
        /// IsFormOpened(Print) then returns false.
        /// </summary>
        private object currentModel;
        private EmbededFormType currentEmbededFormType = EmbededFormType.none;
        /// <summary>
        /// This is kept only in this object and CloseCurrent does not reset it, so the value
        /// outlives the forms that set it.
        /// </summary>
        private ProtocolType lastDisplayedProtocolTypes;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The model of the opened form is ready to be shown.</summary>
        public event EventHandler CurrentModelIsReady;

        /// <summary>The opened form was closed.</summary>
        public event EventHandler CurrentModelClosed;

        /// <summary>
        /// The subscription below is what lets the embedded forms see the parent's property changes
        /// under the same names.
        /// </summary>
        public MainFormEmbededModel(IMainFormEmbededModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        #region state of the embedded area

        public object CurrentModel => currentModel;

        public EmbededFormType CurrentEmbededFormType => currentEmbededFormType;

        /// <summary>
        /// Both conditions must hold: the form type alone is not enough if the stored model is of
        /// another class.
        /// </summary>
        public bool IsAppointmentEditedInEmbededForm => currentEmbededFormType == EmbededFormType.AppointmentForm && currentModel is AppointmentEmbededModel;

        public bool IsPatientSummaryEmbededForm => currentEmbededFormType == EmbededFormType.PatientSummary;

        /// <summary>Calendars that have e-services appointments, shown while the e-services summary is open.</summary>
        public Calendar[] CalendarsWithEsAppointments
        {
            get
            {
                // E-services are reachable only when the parent is a MainWindowModel; any other
                // parent gives the empty array below.
                var eservices = (parent as MainWindowModel)?.Eservices;
                if (currentEmbededFormType == EmbededFormType.EsSummary && eservices != null)
                {
                    // Example: if the affected ids are {A, B} and GetCalendars(false) returns
                    // calendars A and C, the result is [A]. Calendars are filtered from the full
                    // list, not only the active ones.
                    Guid[] ids = eservices.AffectedEbookingCalendars.ToArray();
                    return parent.GetCalendars(false).Where(c => ids.Contains(c.Id)).ToArray();
                }
                // A new empty array is returned rather than null, so bindings always get something
                // to enumerate.
                return new Calendar[0];
            }
        }

        public bool IsFormOpened(EmbededFormType type)
        {
            // A type without a model counts as closed, which covers a null print model.
            return currentModel != null && currentEmbededFormType == type;
        }

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Opens the form of the given type in place of the open one; the arguments are those of
        /// the form: an appointment form takes (appointment, calendar control, command, visual
        /// appointment), the to-do summary the id of the task to focus. Returns whether it opened.
        /// </summary>
        public bool OpenEmbededForm(EmbededFormType type, params object[] args)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+OpenEmbededForm|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), type));
            object model;
            switch (type)
            {
                case EmbededFormType.AppointmentForm:
                    // Casts and argument count are checked here, before CloseCurrent runs, so a
                    // bad argument throws while the form that is open stays open and intact.
                    var appointmentModel = new AppointmentEmbededModel((IAppointment)args[0], (IAppEmbededCalendarCntlWrapper)args[1], (AppointmentUICommand)args[2], (IVisualAppointmentStub)args[3], this);
                    appointmentModel.Init(dispatcher);
                    model = appointmentModel;
                    break;
                case EmbededFormType.PatientSummary:
                    var patientSummaryModel = new PatientSummaryEmbededModel(this);
                    // The model is initialised before its summary is opened, and only then is it
                    // stored as CurrentModel.
                    patientSummaryModel.Initialize();
                    patientSummaryModel.OpenPatientSummaryEmbededForm();
                    model = patientSummaryModel;
                    break;
                case EmbededFormType.UnknownPatientSummary:
                    var unknownPatientModel = new UnknownPatientSummaryEmbededFormModel(this);
                    unknownPatientModel.Init(dispatcher);
                    model = unknownPatientModel;
                    break;
                case EmbededFormType.ClickDocAppForApprovalSum:
                    model = new ClickDocAppForApprovalSumEmbededFormModel(this);
                    break;
                case EmbededFormType.AppointmentsSummary:
                    model = new AppointmentsSummaryEmbededFormModel(this);
                    break;
                case EmbededFormType.EsSummary:
                    var esSummaryModel = new EsSummaryEmbededModel(this);
                    esSummaryModel.Init(dispatcher);
                    model = esSummaryModel;
                    break;
                case EmbededFormType.ToDoTaskSummary:
                    // The to-do form's argument is optional; a missing argument or a non-string
                    // one leaves no task to focus.
                    string focusTaskId = args.Length > 0 ? args[0] as string : null;
                    // The to-do model gets the patient search and the parent itself, besides this
                    // object.
                    var toDoModel = new ToDoTaskSummaryEmbededFormModel(this, parent.PatientSearch, parent, focusTaskId);
                    toDoModel.Init(dispatcher);
                    model = toDoModel;
                    break;
                case EmbededFormType.Print:
                    // the print panel's view initialises and loads the model when it gets it
                    model = (PrintMainModel)args[0];
                    break;
                default:
                    // An unknown type returns false without touching the form that is open or
                    // raising any event.
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-OpenEmbededForm|{1}|no form for {2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), type));
                    return false;
            }
            // The old model is disposed without notifications or CurrentModelClosed, because the
            // notifications below already describe the new state; listeners never see the
            // in-between state of none.
            CloseCurrent(false);
            currentModel = model;
            currentEmbededFormType = type;
            // Only these four properties depend on the current form; all four are raised after
            // both fields are set.
            OnPropertyChanged(nameof(CurrentEmbededFormType));
            OnPropertyChanged(nameof(CurrentModel));
            OnPropertyChanged(nameof(IsAppointmentEditedInEmbededForm));
            OnPropertyChanged(nameof(IsPatientSummaryEmbededForm));
            // Raised last, so handlers already read the new CurrentModel and form type.
            CurrentModelIsReady?.Invoke(this, EventArgs.Empty);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-OpenEmbededForm|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), type));
            return true;
        }

        /// <summary>Closes the open form; false when none was open.</summary>
        public bool CloseOpenedEmebededForm()
        {
            // Closing on request notifies, unlike replacement in OpenEmbededForm and Dispose,
            // which close silently.
            return CloseCurrent(true);
        }

        public void Dispose()
        {
            // Unsubscribing first stops parent changes from being forwarded while the form is
            // being closed.
            parent.PropertyChanged -= Parent_PropertyChanged;
            CloseCurrent(false);
        }

        private bool CloseCurrent(bool notify)
        {
            // With nothing open, nothing is disposed and no event is raised, and false is
            // returned.
            if (currentModel == null)
            {
                return false;
            }
            (currentModel as IDisposable)?.Dispose();
            currentModel = null;
            currentEmbededFormType = EmbededFormType.none;
            if (notify)
            {
                OnPropertyChanged(nameof(CurrentEmbededFormType));
                OnPropertyChanged(nameof(CurrentModel));
                OnPropertyChanged(nameof(IsAppointmentEditedInEmbededForm));
                OnPropertyChanged(nameof(IsPatientSummaryEmbededForm));
                // CurrentModelClosed fires only on this notifying path and only after the property
                // notifications.
                CurrentModelClosed?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>A child form registers itself once its model is set up; the calendar then follows it.</summary>
        public void ChildModelRegistered()
        {
            // This raises the same event as OpenEmbededForm, so a form whose setup finishes later
            // can make listeners follow it again.
            CurrentModelIsReady?.Invoke(this, EventArgs.Empty);
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // the embedded forms read these values through this model
            OnPropertyChanged(e.PropertyName);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region values the embedded forms read from the main window

        /// <summary>
        /// These values are read from the parent on every get and nothing is cached, so they stay
        /// current together with the forwarded notifications.
        /// </summary>
        public Calendar[] ActiveCalendars => parent.ActiveCalendars;
        public Patient ActivePatient => parent.ActivePatient;
        public string AisType => parent.AisType;
        public XmlDocument[] AllEmailTemplates => parent.AllEmailTemplates;
        public int AnimationTime => parent.AnimationTime;
        public IAppointmentEmbededDataManager AppointmentEmbededDataManager => parent.AppointmentEmbededDataManager;
        public IConfig Config => parent.Config;
        public valvivex.lib.service.ILoginInfo LoginInfo => parent.LoginInfo;
        /// <summary>
        /// This returns the same object as Config, seen through the state interface.
        /// </summary>
        public IMainWindowStateConfig MainWindowStateConfig => parent.Config;
        public MainWindowModel.MainWindowLayouts MainWindowLayout => parent.MainWindowLayout;
        /// <summary>
        /// The parent itself serves as the presence configuration.
        /// </summary>
        public IPresenceConfig PresenceConfig => parent;
        public Calendar[] SelCalens => parent.SelCalens;
        public Guid[] ClickDocCalendars => parent.ClickDocCalendars;
        public bool ShowAppNotifyByClickDoc => parent.ShowAppNotifyByClickDoc;
        public bool ShowPatientActivityCount => parent.ShowPatientActivityCount;
        public bool ForbidClickDocAppApproval => parent.ForbidClickDocAppApproval;
        public IPatientSummaryDataManager PatientSummaryDataManager => parent.PatientSummaryDataManager;
        public IEsSummaryDataManager EsSummaryDataManager => parent.EsSummaryDataManager;
        public IObservable<object> PendingAppsButtonClickedObservable => parent.PendingAppsButtonClickedObservable;
        /// <summary>
        /// This is the same patient search object that OpenEmbededForm hands to the to-do model.
        /// </summary>
        public IPatientSearchDataManager PatientSearchDataManager => parent.PatientSearch;
        public IObservable<DateSegmentRef[]> InvalidatedDateSegmentRefs => parent.InvalidatedDateSegmentRefs;
        public DateTime CalendarViewStartDate => parent.CalendarViewStartDate;
        public DateTime CalendarViewEndDate => parent.CalendarViewEndDate;
        public IDateTimeSegmentRef CurrentCursorRef => parent.CurrentCursorRef;
        public SummaryMenuModel SummaryMenuModel => parent.SummaryMenuModel;

        public XmlDocument DefaultEmailTemplate
        {
            get { return parent.DefaultEmailTemplate; }
            // The setter writes through to the parent and raises nothing here; any notification
            // comes back through the forwarded parent event.
            set { parent.DefaultEmailTemplate = value; }
        }

        public bool EmailTemplateAlwaysSelect => parent.EmailTemplateAlwaysSelect;

        public bool ViewNoteLightVersion
        {
            // Without a Config the getter returns false, and the setter drops the value and raises
            // no notification.
            get { return parent.Config != null && parent.Config.AppForApprovalViewNoteLightVersion; }
            set
            {
                if (parent.Config != null)
                {
                    parent.Config.AppForApprovalViewNoteLightVersion = value;
                    // The change is raised here because it is stored in the config object, which
                    // is not the parent whose events are forwarded.
                    OnPropertyChanged(nameof(ViewNoteLightVersion));
                }
            }
        }

        // IAppointmentEventsConfig: the events panel of the appointment form
        public bool IsExpanded
        {
            get { return parent.IsAppEventsExpanded; }
            // The parent stores this as IsAppEventsExpanded, so a forwarded notification from the
            // parent arrives under that name and not under IsExpanded.
            set { parent.IsAppEventsExpanded = value; }
        }

        public ProtocolType LastDisplayedProtocolTypes
        {
            // The value lives only in this object and is not shared with the parent.
            get { return lastDisplayedProtocolTypes; }
            set { lastDisplayedProtocolTypes = value; }
        }

        #endregion

        #region requests of the embedded forms, handed to the main window

        /// <summary>
        /// These requests go straight to the parent: nothing is queued, checked or moved to the
        /// dispatcher here.
        /// </summary>
        public void EnqueueG2CreatePatientDataRequest(string appId) => parent.EnqueueG2CreatePatientDataRequest(appId);
        public void EnqueueG2OpenPatientDataRequest(string g2PatientId) => parent.EnqueueG2OpenPatientDataRequest(g2PatientId);
        public void EnqueueG2TakePatientDataRequest(string g2PatientId) => parent.EnqueueG2OpenPatientDataRequest(g2PatientId);
        public string GetPatientIdByRc(string patientRc) => parent.GetPatientIdByRc(patientRc);
        public IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam) => parent.GetAppointmentsByXmlObservable(xmlParam);
        public List<Calendar> GetCalendars(bool activeOnly) => parent.GetCalendars(activeOnly);
        public Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities() => parent.GetCurrentContextActivities();
        public void SetToDoTaskData(ToDoTask toDoTaskData) => parent.SetToDoTaskData(toDoTaskData);
        public void ViewSms(Guid smsId) => parent.ViewSms(smsId);
        /// <summary>
        /// A missing end date is passed on as null.
        /// </summary>
        public PrintWorkload GetPrintWorkload(PrintPlanModeEnum printPlanModeEnum, DateTime startdate, Guid calendar, DateTime? enddate = null) => parent.GetPrintWorkload(printPlanModeEnum, startdate, calendar, enddate);
        public void RefreshCalendarDateSegmentRef(DateSegmentRef[] refs) => parent.RefreshCalendarDateSegmentRef(refs);
        public void SelectAppointment(IAppointment appointment) => parent.SelectAppointment(appointment);
        public void SendEmailByRequest(SendEmailRequest seRequest) => parent.SendEmailByRequest(seRequest);
        public IObservable<Appointment[]> GetAppointmentsWithUnknownPatientObservable(Guid[] calendars, bool includeFutureApps) => parent.GetAppointmentsWithUnknownPatientObservable(calendars, includeFutureApps);
        public IObservable<Appointment[]> GetAppointmentsWithUnknownPatientFilterObservable(Guid[] calendars, DateTime fromDate, DateTime toDate) => parent.GetAppointmentsWithUnknownPatientFilterObservable(calendars, fromDate, toDate);
        public void SetAppointment(IAppointment app, IAppointment origApp) => parent.SetAppointment(app, origApp);
        public IObservable<Appointment[]> GetClickDocAppsForApprovalObservable(Guid[] calendars) => parent.GetClickDocAppsForApprovalObservable(calendars);
        public void AcceptCurrentClickDocAppForApproval(Guid appId) => parent.AcceptCurrentClickDocAppForApproval(appId);
        public void RejectCurrentClickDocAppForApproval(Guid appId, string reason) => parent.RejectCurrentClickDocAppForApproval(appId, reason);
        public AppointmentCli GetAppointmentById(Guid appointmentId) => parent.GetAppointmentById(appointmentId);
        public DateSegmentRef[] FindFreeTimeForActivity(Guid activityID, Guid[] calendarIDs, DateTime startDate, int direction) => parent.FindFreeTimeForActivity(activityID, calendarIDs, startDate, direction);
        public Patient GetPatientInfo(int aisPatId) => parent.GetPatientInfo(aisPatId);
        public IObservable<ToDoTask[]> GetToDoTasksObservable(DateTime startDate, DateTime endDate) => parent.GetToDoTasksObservable(startDate, endDate);
        public void MoveCursorToDateSegmentRef(DateSegmentRef dsr) => parent.MoveCursorToDateSegmentRef(dsr);
        public void ResolveTaskAndSetAppointment(ToDoTask toDoTask, Appointment app) => parent.ResolveTaskAndSetAppointment(toDoTask, app);

        #endregion
    }
}
