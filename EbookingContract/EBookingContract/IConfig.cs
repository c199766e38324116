/*
 * IConfig gathers the client's calendar view, appointment label, SMS, email, print, monitor and
 * window settings, and inherits the email, eMessage, help and window-state groups declared below.
 * Most settings are nullable, so an implementation can return null for any of them. A few panel
 * and sort settings are plain enums and booleans and always carry a value. Some members are
 * redeclared in IConfig with setters over getter-only base members, so writes go through an
 * IConfig reference. The enums give the calendar panel's text size, name display and sort choices.
 */
using System;
using System.Xml;
using cz.valvivex.com.EBooking;


namespace EbookingContract
{
    /// <summary>
    /// Member values are implicit in declaration order (Normal 0, Large 1, Small 2, Medium 3), so
    /// they do not follow size order; reordering or inserting members changes the number behind any
    /// value stored as an integer.
    /// </summary>
    public enum CalendarsPanelTextSizeTypes
    {
        Normal,
        Large,
        Small,
        Medium
    }

    /// <summary>
    /// Implicit values are ByLength 0, FullName 1 and ShortName 2; keep this order if values are
    /// stored as numbers.
    /// </summary>
    public enum CalendarsPanelDisplNameTypes
    {
        ByLength,
        FullName,
        ShortName
    }

    /// <summary>
    /// Implicit values are Custom 0, FullName 1, ShortName 2 and Top 3; appending is the only
    /// change that keeps existing numbers.
    /// </summary>
    public enum CalendarsPanelSortTypes
    {
        Custom,
        FullName,
        ShortName,
        Top
    }

    /// <summary>
    /// One implementing class must provide every member of IConfig and of the five inherited
    /// interfaces; a member declared in two places with the same type, such as HelpModifiedDate, is
    /// met by a single public property.
    /// </summary>
    public interface IConfig : IAppointmentConfig,
                               IEmessageConfig,
                               IEmailConfig,
                               IHelpSupportInfo,
                               IMainWindowStateConfig
    {        
        Guid[] ActiveCalendars { get; set; }
        Guid[] ActiveDisabledCalendars { get; set; }
        Boolean? ActivePatientAppSummaryExpanded { get; set; }
        Boolean? ActivePatientContactsExpanded { get; set; }
        Boolean? ActivePatientInfoExpanded { get; set; }
        Boolean? ActivePatientToDoTasksExpanded { get; set; }
        /// <summary>
        /// These are the full template lists for the change-date, storno and regular SMS kinds; the
        /// default of each kind is exposed separately further down.
        /// </summary>
        XmlDocument[] AllSmsForChDateTemplates { get;  set; }
        XmlDocument[] AllSmsForStornoTemplates { get;  set; }
        XmlDocument[] AllSmsTemplates { get;  set; }
        Int32? AnimationMode { get; set; }
        Boolean? AppBubbleForm { get; set; }
        /// <summary>
        /// Read-only, as are CalendarRefreshPeriodSeconds, Element, FullPatientInfo,
        /// IsNewWorkingHours, IsServerLifeClient, OriginalConfig and the two ServerLifeClient
        /// strings; IConfig gives callers no way to change them.
        /// </summary>
        String AppConfigContent { get; }
        Boolean? AppEditNoCalensFiltr { get; set; }
        Boolean? ShowAppNotifyByClickDoc { get; set; }
        String[] AppointmentLabel { get; set; }
        Boolean? AppointmentLabelCustomizationEnabled { get; set; }
        Boolean? AppointmentLabelForceDegreeToSuffix { get; set; }
        Boolean? AppointmentLabelForenameFirst { get; set; }
        Int32? AutoGenerateReminderSmsDaysBefore { get; set; }
        Int32? CalendarRefreshPeriodSeconds { get; }
        /// <summary>
        /// Unlike the nullable settings around them, these three enums and the two booleans below
        /// always hold a value, so an implementation must supply one even when nothing was
        /// configured.
        /// </summary>
        CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType { get; set; }
        CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType { get; set; }
        CalendarsPanelSortTypes CalendarsPanelSortType { get; set; }
        Boolean CalendarsGroupsSortByName { get; set; }
        Boolean AppForApprovalViewNoteLightVersion { get; set; }
        Boolean? CalMatrixCollapsed { get; set; }
        Int32? CalMatrixCount { get; set; }
        Int32? CellsPerHour { get; set; }
        String ClientBuild { get; set; }
        Boolean? DayNoteControlExpanded { get; set; }
        Int32? DaysPerView { get; set; }
        Boolean? DeactivateLoggedUserCalendar { get; set; }
        /// <summary>
        /// Each default SMS template appears both as an XmlDocument and as a nullable Guid id;
        /// nothing in the contract ties the two together, so keeping them consistent when one is
        /// set is left to the implementation.
        /// </summary>
        XmlDocument DefaultSmsForChDateTemplate { get; set; }
        Guid? DefaultSmsForChDateTemplateId { get; set; }
        XmlDocument DefaultSmsForStornoTemplate { get; set; }
        Guid? DefaultSmsForStornoTemplateId { get; set; }
        XmlDocument DefaultSmsTemplate { get; set; }
        Guid? DefaultSmsTemplateId { get; set; }
        Boolean? DeleteNoteEnabled { get; set; }
        Boolean? DisablePreselectedActivity { get; set; }//zda se pri reservaci inicializuje i treba na vykon nebo na kalendarovou aktivitu
        Boolean? DisplayOnlySelActionWH { get; set; }
        Boolean? DontViewAppInCalendarCenter { get; set; }
        Boolean? DontViewCurrentTime { get; set; }
        XmlElement Element { get; }
        Boolean? EmailTemplateAlwaysSelect { get; set; }
        Boolean? EventIcons { get; set; }
        Boolean? FullPatientInfo { get; }
        Boolean? FullScreenWithVisiblePanel { get; set; }
        DateTime? HelpModifiedDate { get; set; }
        Boolean? HighLightingEnabled { get; set; }
        Int32? HoursPerView { get; set; }
        Boolean? IsAppEventsExpanded { get; set; }
        Boolean? IsCalendarsPanelRadioMode { get; set; }
        /// <summary>
        /// This declaration adds a setter over the getter-only IMainWindowStateConfig.IsFullscreen;
        /// the monitor and window coordinate members below do the same, so they are writable only
        /// through IConfig.
        /// </summary>
        Boolean? IsFullscreen { get; set; } //nezbytna veci,aby nedochazelo k chybicke pri osetreni Maximize/Minimize pri kliku na pravy horni roh programu
        Boolean? IsManualQueueing { get; set; }
        Boolean? NoAutoQueueing { get; set; }
        Boolean? IsNewWorkingHours { get; }
        Boolean? IsServerLifeClient { get; }        
        Guid[] LinkedCalendars { get; set; }
        Boolean? MarkAreaByActionDuration { get; set; }
        Boolean? MarkNotPresentButExcusedPatients { get; set; }
        Boolean? MarkNotPresentNotExcusedPatients { get; set; }
        String MonitorName { get; set; }
        Double? MonitorWorkingAreaX1 { get; set; }
        Double? MonitorWorkingAreaX2 { get; set; }
        Double? MonitorWorkingAreaY1 { get; set; }
        Double? MonitorWorkingAreaY2 { get; set; }
        Boolean? NationalHolidayFakeApps { get; set; }
        Int32? NotPresButExcMinAmountOfAbsences { get; set; }
        Int32? NotPresButExcusedAmountLastApps { get; set; }
        Int32? NotPresNotExcAmountLastApps { get; set; }
        Int32? NotPresNotExcMinAmountOfAbsences { get; set; }
        Int32? NumberOfMonthsBackForPatAppointmentsSearch { get; set; }
        XmlElement OriginalConfig { get;}
        Boolean? Overlap { get; set; }//zda jsou prekryvajici se rezervace sedlabarvene a s pruhlednosti - nezobrazena jmena , na tisky nema vliv
        /// <summary>
        /// Obsolete members still have to be implemented, and each use compiles with a warning; the
        /// attribute message names PatientSearchNoteDissabled.
        /// </summary>
        [Obsolete("tot se povazuje od 8.12.2017 za default true, namisto toho se pouziva property PatientSearchNoteDissabled")]
        Boolean? PatientNote { get; set; }
        Boolean? PatientNoteControlExpanded { get; set; }
        Boolean? PatientSearchNoteDissabled { get; set; }
        Boolean? PermanentDisplayNumberOfOrders { get; set; } //poradove cislo se pocita uvnitr kalendare, ne uvnitr dne
        /// <summary>
        /// This and the following print members are obsolete, so each use compiles with a warning,
        /// yet every IConfig implementation must still provide them.
        /// </summary>
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintDayForAllCalendars { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Int32? PrintFontSize { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        String PrintHeader { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        String PrintHeaderDailyPlan { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintIsuranceCompany { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintPhoneNumber { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintSummaryDelka { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintSummaryLekar { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintTimeFromValueOnly { get; set; }
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        Boolean? PrintWorkingHoursWithNoApp { get; set; }
        Boolean? SearchInCtlCategory { get; set; }
        String SelectedActivity { get; set; }
        Guid? SelectedActivityID { get; set; }
        Guid[] SelectedCalendars { get; set; }
        Guid? SelectedFreeTimeBlockID { get; set; }
        Guid[] SelectedFreeTimeBlocks { get; set; }
        Boolean? SendSmsAfterChDate { get; set; }
        Boolean? SendSmsAfterSave { get; set; }
        Boolean? SendSmsAfterStorno { get; set; }
        String ServerLifeClientServer { get; }
        String ServerLifeClientType { get; }
        Boolean? ShowActivityByCategory { get; set; }
        Boolean? ShowForeignDataInUserCalendar { get; set; }
        Boolean? ShowPatientActivityCount { get; set; }
        Boolean? SmsForChDateAutoGenerate { get; set; }
        String[] SmsForChDateSelectedActivities { get; set; }
        Boolean? SmsForChDateTemplateAlwaysSelect { get; set; }
        Boolean? SmsForStornoAutoGenerate { get; set; }
        String[] SmsForStornoSelectedActivities { get; set; }
        Boolean? SmsForStornoTemplateAlwaysSelect { get; set; }
        Boolean? SmsInAutoMode { get; set; }
        Boolean? SmsInAutoModeAfterChDate { get; set; }
        Boolean? SmsInAutoModeAfterStorno { get; set; }
        Boolean? SmsInAutoModeForReminder { get; set; }
        Guid[] SmsSelectedCalendarsForReminder { get; set; }
        String[] SmsSelectedActivities { get; set; }
        Boolean? SmsTemplateAlwaysSelect { get; set; }
        Int32? StyleTextSize { get; set; }
        Guid? TopSelectedCalendar { get; set; }
        DateTime? UploadedConfigurationOutOfDateLastMessageboxShown { get; set; }
        Boolean? ViewByDate { get; set; } //Pokud je true zobrazuji se rezervace od nejranejsi v prislusnem dni v poradi dle indexu kalendare pod sebou.Tisk neovlivuje 
        Boolean? ViewDaysVertical { get; set; }
        Int32? ViewHourMax { get; set; } //To nastaveni je globalni na instanci klienta
        Int32? ViewHourMin { get; set; }  //To nastaveni je globalni na instanci klienta
        TimeSpan? ViewTopTime { get; set; }
        Double? WindowX1 { get; set; }
        Double? WindowX2 { get; set; }
        Double? WindowY1 { get; set; }
        Double? WindowY2 { get; set; }
        Boolean? WorkingTimeOnly { get; set; }
    }

    /// <summary>
    /// These email settings are inherited by IConfig, so they are reached through the same
    /// configuration object.
    /// </summary>
    public interface IEmailConfig
    {
        XmlDocument[] AllEmailTemplates { get; set; } 
        Boolean? CreateICSFile { get; set; }//saves ICS file to temp folder
        Int32? DefaultEmailClientType { get; set; }
        XmlDocument DefaultEmailTemplate { get; set; }
        Guid? DefaultEmailTemplateId { get; set; }
        Boolean? EmailAlarmAlowed { get; set; } //zda pri rezervaci zjistit ci chce pouzit email upominku
        TimeSpan? EmailAlarmRemindTime { get; set; } //cas pripomenuti
        String PrefferedEmailClientType { get; set; }
        Boolean? SendEmailAfterChDate { get; set; }
        Boolean? SendEmailAfterSave { get; set; }
    }

    /// <summary>
    /// These are eMessage connection settings, all read-only strings, including flag-like values
    /// such as EMessageReceiveAllowed that callers interpret themselves; IEMessageManagerConfig
    /// also combines this interface with IG2LicenceConfig.
    /// </summary>
    public interface IEmessageConfig
    {
        String EMessageDbId { get;}
        String EMessageLogin { get;}
        String EMessagePassword { get;}
        String EMessagePhoneNumberMO { get;}
        String EMessageProvider { get;}
        String EMessageReceiveAllowed { get;}
        String EMessageReceiveNotification { get;}
        String EMessageSMSData { get;}
        String EMessageUrl { get;}
    }

    /// <summary>
    /// Read-only licence key and serial strings.
    /// </summary>
    public interface IG2LicenceConfig
    {
        String G2LicenceKey { get;}
        String G2LicenceSerial { get;}
    }

    /// <summary>
    /// Holds only the help modification date, which IConfig redeclares with the same get and set.
    /// </summary>
    public interface IHelpSupportInfo
    {
        DateTime? HelpModifiedDate { get; set; }
    }

    /// <summary>
    /// Getter-only window state: IsFullscreen plus the X1, X2, Y1 and Y2 coordinates of the monitor
    /// working area and the window, all nullable doubles.
    /// </summary>
    public interface IMainWindowStateConfig
    {
        Boolean? IsFullscreen {get;}

        Double? MonitorWorkingAreaX1 { get; }

        Double? MonitorWorkingAreaX2 { get; }

        Double? MonitorWorkingAreaY1 { get; }

        Double? MonitorWorkingAreaY2 { get; }

        Double? WindowX1 { get; }

        Double? WindowX2 { get; }

        Double? WindowY1 { get; }

        Double? WindowY2 { get;}
    }
}
