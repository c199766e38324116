/*
 * Everything the embedded main form needs from the main window, gathered into one parent. It
 * inherits the event, presence, note, print, SMS, email and event-data contracts. On top of those
 * it adds the calendar view range, the cursor, the patient context, appointment and to-do queries,
 * ClickDoc approval and navigation. Most queries return observables that callers subscribe to in
 * order to receive arrays; a few, such as GetAppointmentById and GetPatientInfo, return their
 * result directly.
 */
namespace EBooking {
    public interface IMainFormEmbededModelParent : EBooking.IAppointmentEventModelParent, System.ComponentModel.INotifyPropertyChanged, EBooking.IPresenceConfig, EBooking.IPatientSearchNoteConfig, EBooking.IPrintMainModelParent, EBooking.ISmsTemplateSelectAndSendFormModelParent, EBooking.IEmailTemplateSelectAndSendFormModelParent, EBooking.IAppointmentEventsDataManager {
        cz.valvivex.com.EBooking.Calendar[] ActiveCalendars { get; }
        cz.valvivex.com.EBooking.Patient ActivePatient { get; }
        string AisType { get; }
        /// <summary>
        /// AllEmailTemplates, DefaultEmailTemplate, EmailTemplateAlwaysSelect and
        /// SendEmailByRequest repeat members of the inherited email template parent; redeclaring
        /// them hides those, and one public member of an implementer serves both.
        /// </summary>
        System.Xml.XmlDocument[] AllEmailTemplates { get; }
        int AnimationTime { get; }
        EBooking.IAppointmentEmbededDataManager AppointmentEmbededDataManager { get; }
        System.DateTime CalendarViewEndDate { get; }
        System.DateTime CalendarViewStartDate { get; }
        EbookingContract.IConfig Config { get; }
        /// <summary>
        /// Here the cursor can be set as well as read, unlike in the cursor label and day note
        /// parents.
        /// </summary>
        CalendarCntl.Contract.IDateTimeSegmentRef CurrentCursorRef { get; set; }
        System.Xml.XmlDocument DefaultEmailTemplate { get; set; }
        bool EmailTemplateAlwaysSelect { get; }
        EBooking.IEsSummaryDataManager EsSummaryDataManager { get; }
        System.IObservable<cz.valvivex.com.EBooking.DateSegmentRef[]> InvalidatedDateSegmentRefs { get; }
        bool IsAppEventsExpanded { get; set; }
        valvivex.lib.service.ILoginInfo LoginInfo { get; }
        EBooking.IPatientSearchDataManager PatientSearch { get; }
        EBooking.IPatientSummaryDataManager PatientSummaryDataManager { get; }
        /// <summary>
        /// Write-only; the patient is read back through ActivePatient, which has a different type.
        /// </summary>
        EBooking.AbstractPatient ActivePatientAbstract { set; }
        System.IObservable<object> PendingAppsButtonClickedObservable { get; }
        cz.valvivex.com.EBooking.Calendar[] SelCalens { get; }
        System.Guid[] ClickDocCalendars { get; }
        bool ShowAppNotifyByClickDoc { get; }
        bool ShowPatientActivityCount { get; }
        bool SmsTemplateAlwaysSelect { get; }
        EBooking.SummaryMenuModel SummaryMenuModel { get; }
        bool ForbidClickDocAppApproval { get; }
        EBooking.MainWindowModel.MainWindowLayouts MainWindowLayout { get; }
        void CalendarNavigation(CalendarCntl.Contract.NavigationCommandEventArgs e);
        void EnqueueG2CreatePatientDataRequest(string appId);
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);
        /// <summary>
        /// Searches from startDate on the given calendars for free time that fits an activity;
        /// direction is a plain int whose accepted values this contract does not fix.
        /// </summary>
        cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeForActivity(System.Guid activityID, System.Guid[] calendarIDs, System.DateTime startDate, int direction);
        cz.valvivex.com.EBooking.AppointmentCli GetAppointmentById(System.Guid appointmentId);
        System.IObservable<cz.valvivex.com.EBooking.AppointmentCli[]> GetAppointmentsByXmlObservable(System.Xml.XmlElement xmlParam);
        /// <summary>
        /// Two variants for appointments with an unknown patient: this one takes a future-inclusion
        /// flag, and the next takes an explicit date range.
        /// </summary>
        System.IObservable<cz.valvivex.com.EBooking.Appointment[]> GetAppointmentsWithUnknownPatientObservable(System.Guid[] calendars, bool includeFutureApps);
        System.IObservable<cz.valvivex.com.EBooking.Appointment[]> GetAppointmentsWithUnknownPatientFilterObservable(System.Guid[] calendars, System.DateTime fromDate, System.DateTime toDate);
        System.IObservable<cz.valvivex.com.EBooking.Appointment[]> GetClickDocAppsForApprovalObservable(System.Guid[] calendars);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Calendar> GetCalendars(bool activeOnly);
        System.Collections.Generic.Dictionary<cz.valvivex.com.EBooking.ActivityContextType, EBooking.Activity[]> GetCurrentContextActivities();
        cz.valvivex.com.EBooking.Patient GetPatientInfo(int aisPatId);
        string GetPatientIdByRc(string patientRc);
        /// <summary>
        /// enddate defaults to null, so callers may leave it out.
        /// </summary>
        EBooking.PrintWorkload GetPrintWorkload(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum, System.DateTime startdate, System.Guid calendar, System.Nullable<System.DateTime> enddate = default);
        System.IObservable<EbookingContract.ToDoTask[]> GetToDoTasksObservable(System.DateTime startDate, System.DateTime endDate);
        void MoveCursorToDateSegmentRef(cz.valvivex.com.EBooking.DateSegmentRef dsr);
        void RefreshCalendarDateSegmentRef(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments);
        /// <summary>
        /// Links a to-do task with an appointment in one call.
        /// </summary>
        void ResolveTaskAndSetAppointment(EbookingContract.ToDoTask toDoTask, cz.valvivex.com.EBooking.Appointment app);
        void SelectAppointment(CalendarCntl.Contract.IAppointment appointment);
        void SendEmailByRequest(EBooking.SendEmailRequest seRequest);
        void SendVirtualSms();
        void SetToDoTaskData(EbookingContract.ToDoTask toDoTaskData);
        /// <summary>
        /// Accept and reject take an appointment id here, matching the approval summary parent.
        /// </summary>
        void AcceptCurrentClickDocAppForApproval(System.Guid appId);
        void RejectCurrentClickDocAppForApproval(System.Guid appId, string reason);
    }
}
