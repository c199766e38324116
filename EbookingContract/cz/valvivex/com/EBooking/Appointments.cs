/*
 * Declares the WCF service contract for the booking server and the enums and interface its
 * operations exchange. IDataManagerServer extends IeMessageServer, so one endpoint also exposes
 * GetSchedulledMessages. Most enums pin a data-contract name and the shared namespace and mark
 * each member EnumMember, so the serializer sends member names rather than numbers: renaming a
 * member changes the wire value, renumbering does not. Operations typed object rely on the
 * contract-level known types, and several write operations take an edited object, its original
 * copy, aisUserId, compName and an optional clientId.
 */
namespace cz.valvivex.com.EBooking {
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Flags enum: every member after NONE is a distinct power of two, so values combine with |,
    /// e.g. LOGGED_USER | ACTIVE_CALENDARS = 2 + 8 = 10. The DataContractSerializer writes such a
    /// combination as space-separated member names, and a set bit that no member covers, such as
    /// 64, cannot be serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivityContextType", Namespace="http://cz.valvivex.com/")]
    [System.FlagsAttribute()]
    public enum ActivityContextType {
        
        /// <summary>
        /// NONE is 0, and HasFlag(NONE) is true for every value, so test for "no context" with ==
        /// NONE, not HasFlag.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NONE = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CURRENT_TIME_SEGMENT = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LOGGED_USER = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PINNED_CALENDARS = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ACTIVE_CALENDARS = 8,
        
        /// <summary>
        /// ALL is its own bit, 16, not the union of the other flags (1 | 2 | 4 | 8 | 32 = 47), so a
        /// value with every other bit set still does not test true for ALL.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ALL = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SELECTED_FREE_TIME_BLOCKS = 32,
    }
    
    /// <summary>
    /// ObsoleteAttribute marks every C# use of this type at build time, but it does not take the
    /// type out of the data contract, which still carries it under its pinned name.
    /// </summary>
    [System.ObsoleteAttribute("Nepouziva sa")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivityState", Namespace="http://cz.valvivex.com/")]
    public enum ActivityState {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ENABLED = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DISABLED = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CANCELED = 2,
    }
    
    /// <summary>
    /// NONE is 2, not 0, so default(AvatarType) reads as AVATAR rather than NONE.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="AvatarType", Namespace="http://cz.valvivex.com/")]
    public enum AvatarType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AVATAR = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CUSTOM_IMAGE = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NONE = 2,
    }
    
    /// <summary>
    /// default(ContactType) is PersonalMobile, so an unassigned value looks like a real personal
    /// mobile; Unknown is 7. All ten members carry EnumMember, so each is sent by name, and an
    /// integer outside 0–9 cast to this type cannot be serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ContactType", Namespace="http://cz.valvivex.com/")]
    public enum ContactType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PersonalMobile = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WorkMobile = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HomePhone = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WorkPhone = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PersonalEmail = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WorkEmail = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZP = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PhoneAbroad = 8,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Memo = 9
    }
    
    /// <summary>
    /// Has no data-contract attributes and starts at 1, so default(DayOfWeekAction) is 0, which is
    /// neither Split nor Merge; code switching on it needs a branch for that value.
    /// </summary>
    public enum DayOfWeekAction {
        
        Split = 1,
        
        Merge = 2,
    }
    
    /// <summary>
    /// Stored in a byte and laid out in seven groups of three: the plain name, then _L, then _S.
    /// The plain member of the n-th group is 3n − 2 and its two variants follow at +1 and +2, e.g.
    /// the third group gives STREDA = 7, STREDA_L = 8, STREDA_S = 9; NEDELE_S closes the range at
    /// 21, and 0 names no member.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DayOfWeekInIdentifier", Namespace="http://cz.valvivex.com/")]
    public enum DayOfWeekInIdentifier : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PONDELI = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PONDELI_L = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PONDELI_S = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UTERY = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UTERY_L = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UTERY_S = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        STREDA = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        STREDA_L = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        STREDA_S = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CTVRTEK = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CTVRTEK_L = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CTVRTEK_S = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PATEK = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PATEK_L = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PATEK_S = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SOBOTA = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SOBOTA_L = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SOBOTA_S = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NEDELE = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NEDELE_L = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NEDELE_S = 21,
    }
    
    /// <summary>
    /// Read-only set of five bool? settings. Each can be true, false or null, so readers must
    /// handle null themselves instead of treating it as false. The interface has no service or data
    /// contract attribute, so it is not sent over the wire as such.
    /// </summary>
    public interface IAppointmentConfig {
        
        System.Nullable<bool> AppointmentLabelForceDegreeToSuffix { get; }
        
        System.Nullable<bool> AppointmentLabelForenameFirst { get; }
        
        System.Nullable<bool> EventIcons { get; }
        
        System.Nullable<bool> MarkNotPresentButExcusedPatients { get; }
        
        System.Nullable<bool> MarkNotPresentNotExcusedPatients { get; }
    }
    
    /// <summary>
    /// These contract-level known types apply to every operation, so HistoryData, EventData and
    /// XmlElement instances can travel where an operation declares only object, as in
    /// CommitPendingAppointment, GetProtocolDocument, PerformAppointmentRequestOperation and
    /// SetConfig. A value of any other non-primitive runtime type in those object slots fails
    /// serialization unless it is added here.
    /// </summary>
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EbookingContract.HistoryData))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EbookingContract.EventData))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Xml.XmlElement))]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://cz.valvivex.com/")]
    public interface IDataManagerServer : IeMessageServer {
        
        /// <summary>
        /// Paired with RemoveCalendarFromUserCalendars, which takes the same string user id and
        /// calendar Guid; the user id is a string here while most aisUserId parameters are int.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void AddCalendarToUserCalendars(string userid, System.Guid calenid);
        
        [System.ServiceModel.OperationContractAttribute()]
        void CancelActivityType(System.Guid actId, int aisUserId, string compName);
        
        /// <summary>
        /// The C# compiler substitutes clientId = null at the calling site; the server only sees
        /// what the message carries, and the same holds for every default value in this contract.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void CancelAppointment(System.Guid AppointmentId, int aisUserId, string compName, string clientId=null);
        
        /// <summary>
        /// Unlike CancelAppointment, takes only the appointment id and aisUserId, with no compName
        /// or clientId.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void CancelG2Appointment(System.Guid AppointmentId, int aisUserId);
        
        [System.ServiceModel.OperationContractAttribute()]
        bool EvroVioConnectionTest();
        
        [System.ServiceModel.OperationContractAttribute()]
        void ClearCachedAppsOnServer(DateSegmentRef[] dateSegments);
        
        [System.ServiceModel.OperationContractAttribute()]
        void ClickDocActivation(EbookingContract.ClickDoc.ClickDocEnvironment environment, System.Guid clientId, System.Guid clientSecret);
        
        [System.ServiceModel.OperationContractAttribute()]
        void ClickDocPatientsRunUpdate();
        
        [System.ServiceModel.OperationContractAttribute()]
        void ClickDocCorrelatorsRunUpdate();
        
        [System.ServiceModel.OperationContractAttribute()]
        void ClickDocSetPatientsSync(EbookingContract.ClickDoc.ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem);
        
        /// <summary>
        /// The three CommitEs operations take and return an untyped XmlElement, so the contract
        /// does not check their payload layout; a change to the element structure must be made on
        /// client and server together.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement CommitCreateEsAppointments(System.Xml.XmlElement parameters);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement CommitDeleteEsAppointments(System.Xml.XmlElement parameters);
        
        /// <summary>
        /// operation is an OperationType; appointmentXml, aisUserId, compName and clientId default
        /// to null, 0, empty string and null. The result is typed object, so only primitives and
        /// the contract's known types can come back.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        object CommitPendingAppointment(
                    string appointmentUid, 
                    cz.valvivex.com.EBooking.OperationType operation, 
                    System.Xml.XmlElement appointmentXml=null, 
                    int aisUserId=0, 
                    string compName="", 
                    string clientId=null);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement CommitUpdateEsAppointment(System.Xml.XmlElement parameters);
        
        /// <summary>
        /// whRuleFromId and whRuleToId are both Guid, so the compiler cannot catch them passed in
        /// reverse order; the outcome is reported as a ValidationResponse.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ValidationResponse CopyRuleDefinitionToAnotherRule(cz.valvivex.com.EBooking.CalendarWHDef originalCalendarDef, System.Guid whRuleFromId, System.Guid whRuleToId);
        
        /// <summary>
        /// The caller owns the returned Stream and should dispose it after reading.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.IO.Stream CreatePrintPDF(System.Xml.XmlElement dataDoc);
        
        /// <summary>
        /// type is a WHRuleType, whose 0 is EMPTY, so an unassigned value passed here means EMPTY.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.WHRuleDef CreateWHRule(System.Guid calenidarID, string userID, System.DateTime startDate, cz.valvivex.com.EBooking.WHRuleType type);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteCalendarsGroup(cz.valvivex.com.EBooking.CalendarsGroup calendarsGroup);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteEsActivity(System.Guid esActivityID);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteGlobalActivity(System.Guid globalActivityID);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteNoteFromDb(System.DateTime date);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeletePatientNote(string patientId);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeletePrintTemplate(System.Guid templateid);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteUserActivity(System.Guid activityID);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteUserActivityGroup(System.Guid groupid);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteWHException(cz.valvivex.com.EBooking.WHExceptionDef wHExceptionDef);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ValidationResponse DeleteWHRule(System.Guid ruleid);
        
        [System.ServiceModel.OperationContractAttribute()]
        bool EServicesIsOff();
        
        [System.ServiceModel.OperationContractAttribute()]
        void EServicesTurnOff();
        
        /// <summary>
        /// Takes a ServiceScript of the kind returned by GetServiceScripts and returns an int.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        int ExecuteServiceScript(EbookingContract.ServiceScript script);
        
        /// <summary>
        /// duration and direction are plain ints whose units and sign convention the contract does
        /// not fix; FindFreeTimeForActivity takes an activity id in place of duration and keeps the
        /// other parameters.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeBlock(int duration, System.Guid[] calendarIDs, System.DateTime startDate, int direction);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeForActivity(System.Guid activityID, System.Guid[] calendarIDs, System.DateTime startDate, int direction);
        
        [System.ServiceModel.OperationContractAttribute()]
        void FlushChangesByClientId(string clientId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GenerateEservicesCalendarDefinition(System.Xml.XmlElement parameters);
        
        /// <summary>
        /// Returns a List&lt;Holiday&gt;, which travels as a plain sequence, so a proxy generated
        /// from the service may expose it as an array. vxInstitutionId defaults to null and
        /// defPeriodYears to 2.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<EbookingContract.ESERVICES.Holiday> GenerateRemoteHolidays(string vxInstitutionId=null, int defPeriodYears=2);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ActivityType[] GetActivityTypes(System.Guid calenId, bool noPatActivity);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Calendar[] GetAllCalendars();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.User[] GetAllUsers();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment GetAppointmentById(System.Guid appointmentId, int aisUserId=0);
        
        /// <summary>
        /// includeDeletedApps is bool? with default false, yet a caller can still send null
        /// explicitly, so the server has three values to handle; aisUserId defaults to 0.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, int aisUserId=0, System.Nullable<bool> includeDeletedApps=false);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByLabel(string labelFragment, System.Guid[] calendars, bool onlyFutureApps);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByXml(System.Xml.XmlElement xmlParam, int aisUserId=0);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetAppointmentsWithUnknownPatient(System.Guid[] calendars, bool includeFutureApps);
        
        /// <summary>
        /// Takes an explicit fromDate/toDate window in place of the includeFutureApps switch of
        /// GetAppointmentsWithUnknownPatient.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetAppointmentsWithUnknownPatientFilter(System.Guid[] calendars, System.DateTime fromDate, System.DateTime toDate);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.AuthorizedUser[] GetAuthUsers();
        
        /// <summary>
        /// One of three calendar reads: this one by id, and GetCalendars and GetAllCalendars, which
        /// take no arguments and differ only in name here.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Calendar GetCalendar(System.Guid calendarId);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Calendar[] GetCalendars();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.CalendarsGroup[] GetCalendarsGroups();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.CalendarWHDef GetCalendarWHDefinition(System.Guid calendarId);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.CalendarWHDef[] GetCalendarWHDefinitions(System.Guid[] calendarIds);
        
        [System.ServiceModel.OperationContractAttribute()]
        void PrepareCalendarsWHDefinitions();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid);
        
        /// <summary>
        /// calendarsId defaults to null at the C# call site; the other calendar-id lookups in this
        /// contract take no default.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.WorkingHours.CalendarWHTimeSegment[] GetCalendarWHTimeSegments(System.Guid[] calendarsId=null);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Category[] GetCategories();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ClickDocActivityDef[] GetClickDocActivities();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ClickDocCalsWHInfoDef[] GetClickDocCalsWHInfo();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ClickDocCorrelators GetClickDocCorrelators();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ClickDocInfo GetClickDocInfo();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetClickDocPendingPreAppointments();
        
        /// <summary>
        /// A WCF contract cannot hold two operations with the same name, so the calendar-filtered
        /// form is a separate operation with its own name.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetClickDocPendingPreAppointments2(System.Guid[] calendars);
        
        [System.ServiceModel.OperationContractAttribute()]
        string GetClickDocWebCalUserLink(System.Guid calendarId, EbookingContract.ClickDoc.ClickDocLinkDestination linkDestination);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetConfig(string userId, string computerName);
        
        /// <summary>
        /// pinnedCalendars and activeCalendars are IEnumerable&lt;Guid&gt;; the serializer
        /// enumerates them while building the request, so a lazily evaluated sequence runs at that
        /// moment.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ActivityContextGroup[] GetCurrentContextActivities(cz.valvivex.com.EBooking.TimeSegmentWHInfo timeSegmentsWHInfo, int userid, System.Collections.Generic.IEnumerable<System.Guid> pinnedCalendars, System.Collections.Generic.IEnumerable<System.Guid> activeCalendars);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.DateIntervalAppointments[] GetDateIntervalAppointments(EbookingContract.DateIntervalAppointments[] intervalAppointments);
        
        /// <summary>
        /// includeDeletedApps is bool? with no default here, unlike GetAppointments; locallyCached
        /// is a separate array of DateSegmentRefAppointmentsKey next to dateSegments.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.GetAppointmentsDoc GetDateSegmentRefsAppointments(
                    cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, 
                    cz.valvivex.com.EBooking.DateSegmentRefAppointmentsKey[] locallyCached, 
                    System.Nullable<bool> includeDeletedApps);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.DayNote[] GetDaysNotes(System.DateTime[] days);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.EsActivityDef[] GetEsActivities();
        
        /// <summary>
        /// Same shape as GetPendingAppointments but with no default values, so every argument must
        /// be passed.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetEsAppointments(System.Xml.XmlElement pendingAppointments, int aisUserId, string compName, string clientId);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.EServicesInfo GetEServicesInfo();
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.EventData[] GetEventsBySource(System.Guid sourceId);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.G2QueueAppointment[] GetG2QueueAppointments(System.Guid[] appIds);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.GlobalActivityDef[] GetGlobalActivities();
        
        /// <summary>
        /// Returns HistoryData[], one of the contract-level known types, which GetProtocolDocument
        /// shares with the same sourceId and DocType arguments.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.HistoryData[] GetHistoryDataBySource(System.Guid sourceId, EbookingContract.DocType type);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.ImportDataStatus GetImportDataFromAISStatus();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Appointment[] GetOverlappedEsAppointments(System.DateTime dateTimeFrom);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Patient GetPatientInfo(int patientId);
        
        /// <summary>
        /// ObsoleteAttribute only marks C# callers at build time; the operation stays exposed.
        /// GetPatients2 pages from a string anchor instead of lastPatientName and returns
        /// PatientSearchItemData; both default to 100 items with direction true.
        /// </summary>
        [System.Obsolete("GetPatients is deprecated, please use GetPatients2 instead.")]
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Patient[] GetPatients(
                    string searchFragment, 
                    string lastPatientName, 
                    int number=100, 
                    bool direction=true);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.PatientSearchItemData[] GetPatients2(string searchFragment, string anchor, int number=100, bool direction=true);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.Patient[] GetPatientsInfo(int[] patIDs);
        
        /// <summary>
        /// Adds a string array naming the requested info and returns PaciCrate items. Patient ids
        /// are int here and in GetPatientInfo, but strings in GetPatientsNote, GetPatientsPresence
        /// and the result of GetPatientIdByRc.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.PaciCrate[] GetPatientsInfo2(int[] patientId, string[] requestedInfo);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.PatientNote[] GetPatientsNote(string[] patientAisId);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.PatientPresence[] GetPatientsPresence(string[] patientIds);
        
        [System.ServiceModel.OperationContractAttribute()]
        string GetPatientIdByRc(string patientRc);
        
        /// <summary>
        /// The user parameter is named userId here rather than aisUserId; defaults are 0, empty
        /// string and null.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetPendingAppointments(System.Xml.XmlElement pendingAppointments, int userId=0, string compName="", string clientId=null);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetPendingAppointmentsServerResult();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.PlanningSource[] GetPlanningSources();
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetPrintColumns();
        
        /// <summary>
        /// appointment is an array despite its singular name; includeDeletedApps is bool? with no
        /// default.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.PrintDataDef[] GetPrintData(
                    cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum, 
                    cz.valvivex.com.EBooking.DateSegmentRef[] dateRefs, 
                    string patientid, 
                    cz.valvivex.com.EBooking.Appointment[] appointment, 
                    System.Nullable<bool> includeDeletedApps);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.PrintDataDef[] GetPrintDataForPatientSummary(
                    System.DateTime startDate, 
                    System.DateTime endDate, 
                    string patientid, 
                    System.Nullable<bool> includeDeletedApps);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.PrintTemplate[] GetPrintTemplates(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum);
        
        /// <summary>
        /// Returns object[], so every element must be a primitive or one of the contract's known
        /// types to deserialize.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        object[] GetProtocolDocument(System.Guid sourceid, EbookingContract.DocType doctype);
        
        /// <summary>
        /// startDate and endDate are DateTime?, so either bound may be sent as null; GetToDoTasks
        /// takes both bounds as plain DateTime.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.ToDoTaskSatisfactionSugest[] GetSatisfactoryToDoTasks(System.Guid[] calendars, System.Nullable<System.DateTime> startDate, System.Nullable<System.DateTime> endDate);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.ServiceScript[] GetServiceScripts();
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.ToDoTask[] GetToDoTasks(System.DateTime startDate, System.DateTime endDate);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.ToDoTask[] GetToDoTasksByPatient(int patId, bool includeInactive);
        
        [System.ServiceModel.OperationContractAttribute()]
        EbookingContract.ToDoTask[] GetToDoTasksByApp(System.Guid appId);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.UserActivityDef[] GetUserActivities(string userid);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.UserActivityDef[] GetUserActivitiesByGlobalActivity(System.Guid globalActId);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ActivityGroup[] GetUserActivityGroups(string userid);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetUserConfig();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.User[] GetUsers(int aisUserId, string compName);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.AvatarDef[] GetUsersAvatars(string[] userids);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.UserWHInfoDef[] GetUserWHInfo();
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptions(System.DateTime startBeforeDate, int count, System.Guid sourceIDfilter);
        
        /// <summary>
        /// Filters by an array of source Guids and drops the date and count arguments that
        /// GetWHExceptions takes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptionsV(System.Guid[] sourceIDfilter);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.TimeSegment[] GetWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments);
        
        /// <summary>
        /// day is System.DayOfWeek, which numbers Sunday as 0, not a DayOfWeekInIdentifier, whose
        /// values start at 1; the two types must not be cast into each other.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.TimeSegmentDef[] GetWorkingHoursDefs(System.DayOfWeek day, System.Guid calenId, System.DateTime date, bool validOnly);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.WorkingHoursInfo GetWorkingHoursInfo();
        
        [System.ServiceModel.OperationContractAttribute()]
        void ImportDataFromAIS(System.Xml.XmlElement g2Data, int aisUserId=0, string compName="", string clientId=null);
        
        /// <summary>
        /// Takes only the data, without the aisUserId, compName and clientId parameters of
        /// ImportDataFromAIS, and returns nothing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void ImportDataFromAISAsync(System.Xml.XmlElement g2Data);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ValidationResponse MigrateWorkingHours(bool onlyMarkAsMigrated);
        
        /// <summary>
        /// Operation is a free string, unlike the OperationType enum of CommitPendingAppointment,
        /// so the contract does not restrict its values; the object result depends on the known
        /// types.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        object PerformAppointmentRequestOperation(string Operation, System.Xml.XmlElement[] AppointmentXmls);
        
        [System.ServiceModel.OperationContractAttribute()]
        void Ping();
        
        [System.ServiceModel.OperationContractAttribute()]
        void RemapAllEservicesPatientIds();
        
        [System.ServiceModel.OperationContractAttribute()]
        void RemoveCalendarFromUserCalendars(string userid, System.Guid calenid);
        
        /// <summary>
        /// Takes compName before aisUserId, the reverse of most operations here, so positional
        /// arguments must follow this order.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement RequestPlanPrintRemote(
                    string compName, 
                    int aisUserId, 
                    cz.valvivex.com.EBooking.DateSegmentRef[] dateRef, 
                    cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanMode, 
                    cz.valvivex.com.EBooking.Appointment[] apps, 
                    string patientName);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SaveHolidayToDb(EbookingContract.ESERVICES.Holiday svatek);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SaveNoteToDb(EbookingContract.DayNote dayNote);
        
        /// <summary>
        /// Takes the edited value first and the original second; both have the same type, so the
        /// compiler won't catch a swapped pair, and the same holds for SetAppointment, SetCalendar,
        /// SetCalendarsGroup, SetCategories and SetWorkingHoursDefs.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void SetActivityType(cz.valvivex.com.EBooking.ActivityType act, cz.valvivex.com.EBooking.ActivityType origAct, int aisUserId, string compName);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetAppointment(
                    cz.valvivex.com.EBooking.Appointment app, 
                    cz.valvivex.com.EBooking.Appointment origApp, 
                    int aisUserId, 
                    string compName, 
                    string clientId=null);
        
        /// <summary>
        /// Takes only the appointment, with no original copy or caller identity, unlike
        /// SetAppointment.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void SetAppointmentToQueue(cz.valvivex.com.EBooking.Appointment app);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetCalendar(cz.valvivex.com.EBooking.Calendar calen, cz.valvivex.com.EBooking.Calendar origCalen, int aisUserId, string compName);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetCalendarsGroup(cz.valvivex.com.EBooking.CalendarsGroup calendarsGroup, cz.valvivex.com.EBooking.CalendarsGroup origCalendarsGroup, int aisUserId, string compName);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetCategories(
                    System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> categories, 
                    System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> origCategs, 
                    int aisUserId, 
                    string compName);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetClickDocActivity(cz.valvivex.com.EBooking.ClickDocActivityDef clickDocActivity);
        
        /// <summary>
        /// Uses the same userId and computerName keys as GetConfig; originalConfig defaults to
        /// null, and the object result relies on the contract's known types.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        object SetConfig(System.Xml.XmlElement config, string userId, string computerName, System.Xml.XmlElement originalConfig=null);
        
        /// <summary>
        /// These known types apply to this operation only, letting int[], Guid[], string[] and
        /// XmlElement[] values inside ConfigPart deserialize where a more general type is declared.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(int[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Guid[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Xml.XmlElement[]))]
        System.Xml.XmlElement SetConfigPart(EbookingContract.ConfigPart[] confPart);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetEsActivity(cz.valvivex.com.EBooking.EsActivityDef esActivity);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetEvent(EbookingContract.EventData payload);
        
        /// <summary>
        /// Batch form of SetEvent; EventData is a contract-level known type.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void SetEvents(EbookingContract.EventData[] payload);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetGlobalActivity(cz.valvivex.com.EBooking.GlobalActivityDef activity);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetPatientNote(EbookingContract.PatientNote patientNote);
        
        /// <summary>
        /// Two adjacent bool parameters follow the template, so a positional call can swap them
        /// silently; named arguments keep them apart.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void SetPrintTemplate(cz.valvivex.com.EBooking.PrintTemplate template, bool setTemplate, bool setFavourites);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetPropertyValueInManifest(string propertyName, string value);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetToDoTask(EbookingContract.ToDoTask toDoTask);
        
        [System.ServiceModel.OperationContractAttribute()]
        void AcceptClickDocAppForApproval(System.Guid appId, int aisUserId, string compName, string clientId);
        
        /// <summary>
        /// Differs from AcceptClickDocAppForApproval only by the reason string in second place.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void RejectClickDocAppForApproval(System.Guid appId, string reason, int aisUserId, string compName, string clientId);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetUserActivity(cz.valvivex.com.EBooking.UserActivityDef activity);
        
        /// <summary>
        /// Returns the stored ActivityGroup, unlike the other Set operations for activities, which
        /// return nothing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ActivityGroup SetUserActivityGroup(cz.valvivex.com.EBooking.ActivityGroup userActivity);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetUserAvatar(cz.valvivex.com.EBooking.AvatarDef avatarDef);
        
        /// <summary>
        /// aisUserId is a string here but an int in most other operations.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void SetUserPermissions(string aisUserId, cz.valvivex.com.EBooking.UserPermissions perm);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetUserWHInfo(cz.valvivex.com.EBooking.UserWHInfoDef userinfo);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetWHException(cz.valvivex.com.EBooking.WHExceptionDef whexception);
        
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ValidationResponse SetWHRule(cz.valvivex.com.EBooking.CalendarWHDef originalCalendarDef, cz.valvivex.com.EBooking.WHRuleDef whRuleToUpdate);
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetWorkingHoursDefs(
                    System.Collections.Generic.List<cz.valvivex.com.EBooking.TimeSegmentDef> listDefs, 
                    System.Collections.Generic.List<cz.valvivex.com.EBooking.TimeSegmentDef> origListDefs, 
                    int aisUserId, 
                    string compName, 
                    string clientId=null);
        
        /// <summary>
        /// Takes the original calendar definition, a candidate definition and the rule; SetWHRule
        /// takes only the original and the rule, and both return a ValidationResponse.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        cz.valvivex.com.EBooking.ValidationResponse ValidateWHRule(
                    cz.valvivex.com.EBooking.CalendarWHDef originalCalendarDef, 
                    cz.valvivex.com.EBooking.CalendarWHDef calendarDefForValidation, 
                    cz.valvivex.com.EBooking.WHRuleDef whRuleToUpdate);
        
        /// <summary>
        /// Returns ids as Guid[], while SetSmsStatusesOnClient takes its statuses back as untyped
        /// XML.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        System.Guid[] GetSmsForStatusCheckOnClient();
        
        [System.ServiceModel.OperationContractAttribute()]
        void SetSmsStatusesOnClient(System.Xml.XmlElement xmlSmsData);
    }

    /// <summary>
    /// Base contract of IDataManagerServer with the same namespace. Both date bounds of
    /// GetSchedulledMessages are strings, so the serializer checks no date format; client and
    /// server must agree on it.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://cz.valvivex.com/")]
    public interface IeMessageServer {
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlElement GetSchedulledMessages(string datumOd, string datumDo);
    }
    
    /// <summary>
    /// No operation of IDataManagerServer takes this enum; it has no data-contract attributes, and
    /// MergeData, at 0, is its default.
    /// </summary>
    public enum MergeOptions {
        
        MergeData = 0,
        
        DeleteData = 1,
        
        UseOddData = 2,
        
        UseEvenData = 3,
    }
    
    /// <summary>
    /// Taken by CommitPendingAppointment. Without DataContractAttribute the serializer sends member
    /// names as written, so the mixed casing of accept, reject and Cancel is part of the wire
    /// format; accept is 0 and the default.
    /// </summary>
    public enum OperationType {
        
        accept = 0,
        
        reject = 1,
        Cancel = 2
    }
    
    /// <summary>
    /// NONE is 3, so default(PlanningSourceType) is INSTITUTION; Holidays follows at 4.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="PlanningSourceType", Namespace="http://cz.valvivex.com/")]
    public enum PlanningSourceType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INSTITUTION = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CALENDAR = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PHYSICIAN = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NONE = 3,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Holidays = 4
    }
    
    /// <summary>
    /// Unlike the other enums here, the attribute pins no Name or Namespace, so the contract name
    /// and namespace come from the CLR type, and renaming or moving the type changes its wire
    /// identity. Values run 0–20 without gaps, with day as the default.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum PrintPlanModeEnum {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        day = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        dayWithAllCalendars = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        week = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        month = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        patientSummary = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        patientSummaryEmbeded = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        presenceSummary = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ESSummary = 7,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PatientSummaryExtended = 8,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PatientFuture = 9,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PatientHistory = 10,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Basic = 11,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CUSTOM = 12,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CynolinBreakSchedule = 13,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CynolinMonthlyResolution = 14,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Graf3Dny = 15,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LIST = 16,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PatientSelection = 17,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrintMails = 18,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrintPlanListEmbedded = 19,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrintSms = 20
    }
    
    /// <summary>
    /// OLD_DATA is 0 and NONE is 1, so default(ValidationErrorType), and any field of this type
    /// never assigned, reports OLD_DATA rather than NONE.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ValidationErrorType", Namespace="http://cz.valvivex.com/")]
    public enum ValidationErrorType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OLD_DATA = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NONE = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RULE_NOT_EXISTS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DAYSEGMENT_OVERLAPS = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RULE_ALREADY_EXISTS = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SAME_RULE_LEVEL_EXISTS = 5,
    }
    
    /// <summary>
    /// Declared out of numeric order: EMPTY is 0 and the default, members use 0–5 and 7, and 6
    /// names nothing, so an int 6 cast to WHRuleType has no EnumMember and cannot be serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="WHRuleType", Namespace="http://cz.valvivex.com/")]
    public enum WHRuleType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ONE_DAY = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ONE_WEEK = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NORMAL = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EMPTY = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MonthlyRule = 4,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        YearGuarantee = 5,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WeeklyRule = 7
    }
}
