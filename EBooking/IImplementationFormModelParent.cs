/*
 * Settings surface that the implementation form edits, mostly one read-write property per setting.
 * Many settings are nullable, so null is a state distinct from false or zero and should be carried
 * through, not collapsed. Templates are XML documents, and each default is paired with a Guid id
 * property. The data manager, the Eservices model and the login info give the form its data and
 * user context. Because this interface extends the service-function parent, the same object also
 * serves that window.
 */
namespace EBooking {
    public interface IImplementationFormModelParent : EBooking.IServiceFunctionMainWindowParent {
        string AisType { get; }
        /// <summary>
        /// Email and three SMS families (general, change of date, storno) each have a template
        /// array, a default document with its Guid id, and an always-select flag; keep these sets
        /// matched when adding a family.
        /// </summary>
        System.Xml.XmlDocument[] AllEmailTemplates { get; set; }
        System.Xml.XmlDocument[] AllSmsForChDateTemplates { get; set; }
        System.Xml.XmlDocument[] AllSmsForStornoTemplates { get; set; }
        System.Xml.XmlDocument[] AllSmsTemplates { get; set; }
        /// <summary>
        /// AnimationMode is nullable and writable, but AnimationTime has only a getter, so the form
        /// can show the time but cannot store a change to it.
        /// </summary>
        System.Nullable<int> AnimationMode { get; set; }
        int AnimationTime { get; }
        System.Nullable<bool> AppBubbleForm { get; set; }
        string AppConfigContent { get; }
        System.Nullable<bool> AppEditNoCalensFiltr { get; set; }
        bool ShowAppNotifyByClickDoc { get; set; }
        /// <summary>
        /// Two separate queueing flags that this contract does not tie together.
        /// </summary>
        bool IsManualQueueing { get; set; }
        bool NoAutoQueueing { get; set; }
        /// <summary>
        /// AppointmentLabel is a string array; the three nullable flags after it control
        /// customization, degree-to-suffix placement and forename order.
        /// </summary>
        string[] AppointmentLabel { get; set; }
        System.Nullable<bool> AppointmentLabelCustomizationEnabled { get; set; }
        System.Nullable<bool> AppointmentLabelForceDegreeToSuffix { get; set; }
        System.Nullable<bool> AppointmentLabelForenameFirst { get; set; }
        /// <summary>
        /// Nullable number of days before an appointment at which the reminder SMS is generated.
        /// </summary>
        System.Nullable<int> AutoGenerateReminderSmsDaysBefore { get; set; }
        EbookingContract.CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType { get; set; }
        System.Nullable<int> CellsPerHour { get; set; }
        bool CreateICSFile { get; set; }
        System.Nullable<bool> DeactivateLoggedUserCalendar { get; set; }
        dorvodor.EmailClientType DefaultEmailClientType { get; set; }
        System.Xml.XmlDocument DefaultEmailTemplate { get; set; }
        System.Guid DefaultEmailTemplateId { get; set; }
        System.Xml.XmlDocument DefaultSmsForChDateTemplate { get; set; }
        System.Guid DefaultSmsForChDateTemplateId { get; set; }
        System.Xml.XmlDocument DefaultSmsForStornoTemplate { get; set; }
        System.Guid DefaultSmsForStornoTemplateId { get; set; }
        System.Xml.XmlDocument DefaultSmsTemplate { get; set; }
        System.Guid DefaultSmsTemplateId { get; set; }
        System.Nullable<bool> DeleteNoteEnabled { get; set; }
        System.Nullable<bool> DisablePreselectedActivity { get; set; }
        System.Nullable<bool> DisplayOnlySelActionWH { get; set; }
        System.Nullable<bool> DontViewAppInCalendarCenter { get; set; }
        System.Nullable<bool> DontViewCurrentTime { get; set; }
        bool EmailAlarmAlowed { get; set; }
        System.TimeSpan EmailAlarmRemindTime { get; set; }
        bool EmailTemplateAlwaysSelect { get; set; }
        EBooking.EServices.IEservicesModel Eservices { get; }
        System.Nullable<bool> EventIcons { get; set; }
        /// <summary>
        /// FullPatientInfo has only a getter, so the form can read it but cannot store a change.
        /// </summary>
        System.Nullable<bool> FullPatientInfo { get; }
        System.Nullable<bool> FullScreenWithVisiblePanel { get; set; }
        System.Nullable<bool> HighLightingEnabled { get; set; }
        IImplementationFormModelDataManager ImplementationFormModelDataManager { get; }
        System.Nullable<bool> IsCalendarsPanelRadioMode { get; set; }
        IServiceFunctionsDataManager IServiceFunctionsDataManager { get; }
        valvivex.lib.service.ILoginInfo LoginInfo { get; }
        System.Nullable<bool> MarkAreaByActionDuration { get; set; }
        /// <summary>
        /// Each absence-marking switch is paired with two counts: how many recent appointments to
        /// consider and the minimum number of absences. The presenter parents read the same two
        /// switches.
        /// </summary>
        bool MarkNotPresentButExcusedPatients { get; set; }
        bool MarkNotPresentNotExcusedPatients { get; set; }
        bool NationalHolidayFakeApps { get; set; }
        int NotPresentButExcusedAmountLastApps { get; set; }
        int NotPresentButExcusedMinAmountOfAbsences { get; set; }
        int NotPresentNotExcusedAmountLastApps { get; set; }
        int NotPresentNotExcusedMinAmountOfAbsences { get; set; }
        System.Nullable<int> NumberOfMonthsBackForPatAppointmentsSearch { get; set; }
        /// <summary>
        /// A working-hours parent reached through this one.
        /// </summary>
        IWorkingHoursModelParent OldWorkingHoursParent { get; }
        System.Nullable<bool> PatientSearchNoteDissabled { get; set; }
        System.Nullable<bool> PermanentDisplayNumberOfOrders { get; set; }
        string PrefferedEmailClientType { get; set; }
        bool SearchInCtlCategory { get; set; }
        bool SendEmailAfterChDate { get; set; }
        bool SendEmailAfterSave { get; set; }
        bool SendSmsAfterChDate { get; set; }
        bool SendSmsAfterSave { get; set; }
        bool SendSmsAfterStorno { get; set; }
        System.Nullable<bool> ShowActivityByCategory { get; set; }
        System.Nullable<bool> ShowForeignDataInUserCalendar { get; set; }
        bool ShowPatientActivityCount { get; set; }
        System.Nullable<System.Guid> SingleSelectedCalendar { get; set; }
        /// <summary>
        /// SMS automation for each family uses an auto-generate flag, selected activities as
        /// strings, and an auto-mode switch; the reminder family selects calendars by Guid instead.
        /// </summary>
        bool SmsForChDateAutoGenerate { get; set; }
        string[] SmsForChDateSelectedActivities { get; set; }
        bool SmsForChDateTemplateAlwaysSelect { get; set; }
        bool SmsForStornoAutoGenerate { get; set; }
        string[] SmsForStornoSelectedActivities { get; set; }
        bool SmsForStornoTemplateAlwaysSelect { get; set; }
        bool SmsInAutoMode { get; set; }
        bool SmsInAutoModeAfterChDate { get; set; }
        bool SmsInAutoModeAfterStorno { get; set; }
        bool SmsInAutoModeForReminder { get; set; }
        System.Guid[] SmsSelectedCalendarsForReminder { get; set; }
        string[] SmsSelectedActivities { get; set; }
        bool SmsTemplateAlwaysSelect { get; set; }
        System.Nullable<int> StyleTextSize { get; set; }
        string[] UserSelectedFreeTimeBlocks { get; set; }
        /// <summary>
        /// Nullable hour bounds of the calendar view; nothing in this contract keeps ViewHourMin
        /// below ViewHourMax, so whoever sets them must.
        /// </summary>
        System.Nullable<int> ViewHourMax { get; set; }
        System.Nullable<int> ViewHourMin { get; set; }
        /// <summary>
        /// A parameterless permission check; the role it tests is chosen by the implementer.
        /// </summary>
        bool IsCurrentUserInRoleV();
        /// <summary>
        /// Takes permissions as string-keyed pairs, so any such enumerable, a Dictionary&lt;string,
        /// UserPermissions&gt; included, can be passed.
        /// </summary>
        void SetUserPermissions(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, cz.valvivex.com.EBooking.UserPermissions>> permisions);
    }
}
