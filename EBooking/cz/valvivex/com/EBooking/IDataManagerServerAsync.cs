/*
 * Declares a WCF service contract for the data manager service in the asynchronous programming
 * model: each remote operation is a pair of methods, where Begin carries the OperationContract
 * with AsyncPattern = true and the End method is matched to it by name. A caller starts an
 * operation with Begin, passing a callback and a state object, then hands the returned
 * IAsyncResult to the matching End to get the result or the raised exception. Every Action and
 * ReplyAction uses the IDataManagerServer path, and ConfigurationName names that same contract, so
 * endpoint configuration is looked up under that name. The interface also inherits
 * IDataManagerServer and IeMessageServer, and adds three server properties and generic invoke
 * helpers that sit outside the WCF operations.
 */
using EbookingContract;
using System;
using System.ServiceModel;
using System.Xml;

namespace cz.valvivex.com.EBooking
{
    /// <summary>
    /// Registering HistoryData and EventData as known types lets the serializer accept them where a
    /// declared type is object or a base type, such as the object results of
    /// EndCommitPendingAppointment, EndSetConfig or EndGetProtocolDocument. A new runtime type
    /// returned through such a slot must be added here, or deserialization fails.
    /// </summary>
    [ServiceKnownType(typeof(EbookingContract.HistoryData))]
    [ServiceKnownType(typeof(EbookingContract.EventData))]
    [ServiceContractAttribute(Namespace="http://cz.valvivex.com/", ConfigurationName="cz.valvivex.com.EBooking.IDataManagerServer")]
    public interface IDataManagerServerAsync : IDataManagerServer, cz.valvivex.com.EBooking.IeMessageServer
    {

        /// <summary>
        /// ServerName, ServerPort and ServerVersion have no OperationContractAttribute, so they are
        /// not operations of this contract. Implementers must supply them through their own code.
        /// </summary>
        string ServerName { get; }
        string ServerPort { get; }
        Version ServerVersion { get; }

        /// <summary>
        /// WCF takes the operation name from this method with the Begin prefix removed, so renaming
        /// a Begin method without its End, or changing only one of them, breaks the pairing. The
        /// Action value must stay exactly as written so messages reach the server operation.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/CancelAppointment", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/CancelAppointmentResponse")]
        IAsyncResult BeginCancelAppointment(System.Guid AppointmentId, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// End methods carry no attribute. A void End still has to be called, because under the
        /// async pattern that call completes the operation and rethrows any fault from the server.
        /// </summary>
        void EndCancelAppointment(IAsyncResult result);

        /// <summary>
        /// appointmentXml travels as a raw XmlElement rather than a typed data contract, so its
        /// shape is not checked by the contract. OperationType selects the action on the server
        /// side.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/CommitPendingAppointment", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/CommitPendingAppointmentResponse")]
        IAsyncResult BeginCommitPendingAppointment(string appointmentUid, OperationType operation, System.Xml.XmlElement appointmentXml, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// The declared result is object, so the caller must cast it. Its runtime type is whatever
        /// the server serialized, resolved through the known types above.
        /// </summary>
        object EndCommitPendingAppointment(IAsyncResult result);

        /// <summary>
        /// Both the parameters and the result are free-form XML, so the contract does not check
        /// their structure.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GenerateEservicesCalendarDefinition", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GenerateEservicesCalendarDefinitionResponse")]
        IAsyncResult BeginGenerateEservicesCalendarDefinition(System.Xml.XmlElement parameters, System.AsyncCallback callback, object asyncState);
        System.Xml.XmlElement EndGenerateEservicesCalendarDefinition(IAsyncResult result);

        /// <summary>
        /// Fetches a single appointment by its Guid. The integer user id travels alongside as a
        /// plain value.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentById", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentByIdResponse")]
        IAsyncResult BeginGetAppointmentById(System.Guid appointmentId, int aisUserId, System.AsyncCallback callback, object asyncState);
        Appointment EndGetAppointmentById(IAsyncResult result);

        /// <summary>
        /// includeDeletedApps is a nullable bool, so three states reach the server: true, false or
        /// null.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetAppointments", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsResponse")]
        IAsyncResult BeginGetAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, int aisUserId, System.Nullable<bool> includeDeletedApps, System.AsyncCallback callback, object asyncState);
        Appointment[] EndGetAppointments(IAsyncResult result);

        /// <summary>
        /// labelFragment goes as a plain string, and calendars is an array of Guids. onlyFutureApps
        /// is a plain bool and cannot be null, unlike includeDeletedApps.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsByLabel", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsByLabelResponse")]
        IAsyncResult BeginGetAppointmentsByLabel(string labelFragment, System.Guid[] calendars, bool onlyFutureApps, System.AsyncCallback callback, object asyncState);
        Appointment[] EndGetAppointmentsByLabel(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsByXml", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsByXmlResponse")]
        IAsyncResult BeginGetAppointmentsByXml(System.Xml.XmlElement xmlParam, int aisUserId, System.AsyncCallback callback, object asyncState);
        Appointment[] EndGetAppointmentsByXml(IAsyncResult result);

        /// <summary>
        /// Takes calendars and a bool flag. EndGetAppointmentsWithUnknownPatientFilter takes an
        /// explicit fromDate and toDate instead of that flag.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsWithUnknownPatient", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsWithUnknownPatientResponse")]
        IAsyncResult BeginGetAppointmentsWithUnknownPatient(System.Guid[] calendars, bool includeFutureApps, System.AsyncCallback callback, object asyncState);
        Appointment[] EndGetAppointmentsWithUnknownPatient(IAsyncResult result);

        /// <summary>
        /// fromDate and toDate are non-nullable DateTime values, so a caller must always send both
        /// bounds.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsWithUnknownPatientFilter", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetAppointmentsWithUnknownPatientFilterResponse")]
        IAsyncResult BeginGetAppointmentsWithUnknownPatientFilter(System.Guid[] calendars, System.DateTime fromDate, System.DateTime toDate, System.AsyncCallback callback, object asyncState);
        Appointment[] EndGetAppointmentsWithUnknownPatientFilter(IAsyncResult result);
        /// <summary>
        /// This operation keeps the numeric suffix in its Action and ReplyAction, so the Begin name
        /// must keep it too for the pairing by name to match.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetClickDocPendingPreAppointments2", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetClickDocPendingPreAppointments2Response")]
        IAsyncResult BeginGetClickDocPendingPreAppointments2(System.Guid[] calendars, System.AsyncCallback callback, object asyncState);
        Appointment[] EndGetClickDocPendingPreAppointments2(IAsyncResult result);

        /// <summary>
        /// Returns one Calendar for a Guid. The call with no arguments on the next operation
        /// returns the full array.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetCalendar", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetCalendarResponse")]
        IAsyncResult BeginGetCalendar(System.Guid calendarId, System.AsyncCallback callback, object asyncState);
        Calendar EndGetCalendar(IAsyncResult result);

        /// <summary>
        /// Takes only a callback and state, so the server decides which calendars come back.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetCalendars", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetCalendarsResponse")]
        IAsyncResult BeginGetCalendars(System.AsyncCallback callback, object asyncState);
        Calendar[] EndGetCalendars(IAsyncResult result);

        /// <summary>
        /// userId and computerName are strings here, unlike the integer aisUserId used by the
        /// appointment operations.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetConfig", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetConfigResponse")]
        IAsyncResult BeginGetConfig(string userId, string computerName, System.AsyncCallback callback, object asyncState);
        System.Xml.XmlElement EndGetConfig(IAsyncResult result);

        /// <summary>
        /// Sends the requested date segments together with an array of
        /// DateSegmentRefAppointmentsKey values in locallyCached. The nullable includeDeletedApps
        /// has the same three states as in GetAppointments.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetDateSegmentRefsAppointments", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetDateSegmentRefsAppointmentsResponse")]
        IAsyncResult BeginGetDateSegmentRefsAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, cz.valvivex.com.EBooking.DateSegmentRefAppointmentsKey[] locallyCached, System.Nullable<bool> includeDeletedApps, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// Unlike GetAppointments, the result is a GetAppointmentsDoc wrapper rather than a bare
        /// Appointment array.
        /// </summary>
        GetAppointmentsDoc EndGetDateSegmentRefsAppointments(IAsyncResult result);

        /// <summary>
        /// Takes an array of days and returns DayNote entries. How the results line up with the
        /// input days is not fixed by this contract.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetDaysNotes", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetDaysNotesResponse")]
        IAsyncResult BeginGetDaysNotes(System.DateTime[] days, System.AsyncCallback callback, object asyncState);
        DayNote[] EndGetDaysNotes(IAsyncResult result);

        /// <summary>
        /// Shares its parameter list with GetPendingAppointments: an XmlElement, the user id, the
        /// computer name and the client id. Both return XML.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetEsAppointments", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetEsAppointmentsResponse")]
        IAsyncResult BeginGetEsAppointments(System.Xml.XmlElement pendingAppointments, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState);
        System.Xml.XmlElement EndGetEsAppointments(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetEServicesInfo", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetEServicesInfoResponse")]
        IAsyncResult BeginGetEServicesInfo(System.AsyncCallback callback, object asyncState);
        EServicesInfo EndGetEServicesInfo(IAsyncResult result);

        /// <summary>
        /// Takes a single integer patient id. GetPatientsInfo and GetPatientsInfo2 take arrays of
        /// ids.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPatientInfo", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPatientInfoResponse")]
        IAsyncResult BeginGetPatientInfo(int pacId, System.AsyncCallback callback, object asyncState);
        Patient EndGetPatientInfo(IAsyncResult result);

        /// <summary>
        /// The End method's parameter is named resutl. Parameter names on End methods do not take
        /// part in the operation pairing.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPatientsInfo", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPatientsInfoResponse")]
        IAsyncResult BeginGetPatientsInfo(int[] pacIds, System.AsyncCallback callback, object asyncState);
        Patient[] EndGetPatientsInfo(IAsyncResult resutl);

        /// <summary>
        /// requestedData is a string array sent next to the ids. The result is a PaciCrate array
        /// rather than the Patient array of GetPatientsInfo.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPatientsInfo2", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPatientsInfo2Response")]
        IAsyncResult BeginGetPatientsInfo2(int[] pacIds, string[] requestedData, System.AsyncCallback callback, object asyncState);
        PaciCrate[] EndGetPatientsInfo2(IAsyncResult resutl);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPatientsNote", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPatientsNoteResponse")]
        IAsyncResult BeginGetPatientsNote(string[] patientAisId, System.AsyncCallback callback, object asyncState);
        PatientNote[] EndGetPatientsNote(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPatientsPresence", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPatientsPresenceResponse")]
        IAsyncResult BeginGetPatientsPresence(string[] patientsIds, System.AsyncCallback callback, object asyncState);
        PatientPresence[] EndGetPatientsPresence(IAsyncResult result);

        /// <summary>
        /// Sends and returns raw XML. The user, computer and client identifiers go as separate
        /// parameters.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPendingAppointments", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPendingAppointmentsResponse")]
        IAsyncResult BeginGetPendingAppointments(System.Xml.XmlElement pendingAppointments, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState);
        System.Xml.XmlElement EndGetPendingAppointments(IAsyncResult result);

        /// <summary>
        /// Needs no input at all, and its End parameter is named asyncResult rather than result.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetPendingAppointmentsServerResult", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetPendingAppointmentsServerResultResponse")]
        IAsyncResult BeginGetPendingAppointmentsServerResult(System.AsyncCallback callback, object asyncState);
        System.Xml.XmlElement EndGetPendingAppointmentsServerResult(IAsyncResult asyncResult); 

        /// <summary>
        /// Sends a Guid and an EbookingContract.DocType enum value.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetProtocolDocument", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetProtocolDocumentResponse")]
        IAsyncResult BeginGetProtocolDocument(System.Guid sourceid, EbookingContract.DocType doctype, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// Returns object[], so each element must be cast by the caller. Runtime types beyond the
        /// declared ones depend on the known types list.
        /// </summary>
        object[] EndGetProtocolDocument(IAsyncResult result);

        /// <summary>
        /// Both startDate and endDate are nullable, so either bound may be sent as null. The
        /// calendars array is always required.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetSatisfactoryToDoTasks", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetSatisfactoryToDoTasksResponse")]
        IAsyncResult BeginGetSatisfactoryToDoTasks(System.Guid[] calendars, System.Nullable<System.DateTime> startDate, System.Nullable<System.DateTime> endDate, System.AsyncCallback callback, object asyncState);
        ToDoTaskSatisfactionSugest[] EndGetSatisfactoryToDoTasks(IAsyncResult result);

        /// <summary>
        /// Unlike GetSatisfactoryToDoTasks, both dates here are required values, and no calendar
        /// filter is passed.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetToDoTasks", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetToDoTasksResponse")]
        IAsyncResult BeginGetToDoTasks(System.DateTime startDate, System.DateTime endDate, System.AsyncCallback callback, object asyncState);
        ToDoTask[] EndGetToDoTasks(IAsyncResult result);

        /// <summary>
        /// includeInactive is a plain bool, so the caller always chooses explicitly.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetToDoTasksByPatient", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetToDoTasksByPatientResponse")]
        IAsyncResult BeginGetToDoTasksByPatient(int patId, bool includeInactive, System.AsyncCallback callback, object asyncState);
        ToDoTask[] EndGetToDoTasksByPatient(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetUserConfig", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetUserConfigResponse")]
        IAsyncResult BeginGetUserConfig(System.AsyncCallback callback, object asyncState);
        System.Xml.XmlElement EndGetUserConfig(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/GetWorkingHours", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/GetWorkingHoursResponse")]
        IAsyncResult BeginGetWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, System.AsyncCallback callback, object asyncState);
        TimeSegment[] EndGetWorkingHours(IAsyncResult result);

        /// <summary>
        /// g2Data is passed as raw XML, together with the same user, computer and client
        /// identifiers as the other write operations.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/ImportDataFromAIS", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/ImportDataFromAISResponse")]
        IAsyncResult BeginImportDataFromAIS(System.Xml.XmlElement g2Data, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// Void End, so success is seen only as the absence of an exception.
        /// </summary>
        void EndImportDataFromAIS(IAsyncResult result);
        /// <summary>
        /// Operation is a string, not the OperationType enum used by CommitPendingAppointment.
        /// AppointmentXmls carries several XML elements in one call.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/PerformAppointmentRequestOperation", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/PerformAppointmentRequestOperationResponse")]
        IAsyncResult BeginPerformAppointmentRequestOperation(string Operation, System.Xml.XmlElement[] AppointmentXmls, System.AsyncCallback callback, object asyncState);
        object EndPerformAppointmentRequestOperation(IAsyncResult result);

        /// <summary>
        /// Sends both the new appointment and origApp as typed Appointment data contracts.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/SetAppointment", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/SetAppointmentResponse")]
        IAsyncResult BeginSetAppointment(Appointment app, Appointment origApp, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState);
        void EndSetAppointment(IAsyncResult result);

        /// <summary>
        /// Sends both config and originalConfig as XML, and returns object.
        /// </summary>
        [OperationContractAttribute(AsyncPattern = true, Action = "http://cz.valvivex.com/IDataManagerServer/SetConfig", ReplyAction = "http://cz.valvivex.com/IDataManagerServer/SetConfigResponse")]
        IAsyncResult BeginSetConfig(System.Xml.XmlElement config, string userId, string computerName, System.Xml.XmlElement originalConfig, System.AsyncCallback callback, object asyncState);
        object EndSetConfig(IAsyncResult result);
        /// <summary>
        /// Generic methods like this one cannot be WCF operation contracts, and it carries no
        /// OperationContractAttribute. It is therefore a helper that implementers provide, not a
        /// remote operation. Rq is limited to reference types.
        /// </summary>
        IAsyncResult BeginInvokeXml<Rq>(int userId, string function, Rq input, AsyncCallback callback, object asyncState) where Rq : class;

        /// <summary>
        /// Rs appears in no parameter, so C# cannot infer it: callers must spell out both type
        /// arguments. They should be the same ones later passed to EndStreamedInvoke.
        /// </summary>
        IAsyncResult BeginStreamedInvoke<Rq, Rs>(int userId, string function, Rq input, AsyncCallback callback, object asyncState) where Rq : class where Rs : class;
        /// <summary>
        /// This is the synchronous form of the streamed call and has the same type constraints.
        /// Because Rs cannot be inferred, both type arguments must again be given explicitly.
        /// </summary>
        Rs StreamedInvoke<Rq, Rs>(int userId, string function, Rq input) where Rq : class where Rs : class;
        /// <summary>
        /// Only an IAsyncResult is passed in, so Rq and Rs must be given explicitly. The result
        /// type is taken from Rs, not from the IAsyncResult.
        /// </summary>
        Rs EndStreamedInvoke<Rq, Rs>(IAsyncResult result) where Rq : class where Rs : class;
    }
}
