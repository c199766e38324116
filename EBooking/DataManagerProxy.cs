using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.MsmqIntegration;
using System.Xml;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBooking;
using EBooking.EServices;

[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[DebuggerStepThrough]
public partial class DataManagerProxy : ClientBase<IDataManagerServerAsync>, IDataManagerServer, IeMessageServer, IDataManagerServerAsync, IEservicesServer, IHolidayServer
{
    /// <summary>
    ///     Const for Data related timeout factor
    /// </summary>
    private const int DATA_RELATED_TIMEOUT_FACTOR_MS = 3 * 250; //750

    /// <summary>
    ///     Default timeout for functions that can take untypically long time
    /// </summary>
    private const int DEFAULT_TIMEOUT_SEC = 8;

    private const int DEFAULT_LONGER_TIMEOUT_SEC = 12;

    private const int DEFAULT_LONG_TIMEOUT_SEC = 20;

    private const int TIMEOUT_30_SEC = 30;

    private const int TIMEOUT_60_SEC = 60;

    /// <summary>
    ///     Default timeout for first call of the function
    /// </summary>
    private const int DEFAULT_WARMUP_TIMEOUT_SEC = 20;

    /// <summary>
    ///     Timeout related to long server running
    /// </summary>
    private const int G2_SERVER_RELATED_TIMEOUT_SEC = 15;

    /// <summary>
    ///     Timeout related to long server running
    /// </summary>
    private const int G2_SERVER_RELATED_INCRESED_TIMEOUT_SEC = 20;

    /// <summary>
    ///     Generate server definition may run long
    /// </summary>
    private const int GENERATEESERVICESCALENDARDEFINITION_TIMEOUT_SECONDS = 60;

    /// <summary>
    ///     Generate clickdoc web link
    /// </summary>
    private const int GENERATE_CLICKDOC_WEBLINK = 30;

    public DataManagerProxy(string endpointConfigurationName, string remoteAddress,
        ILoginInfoClientSide securityBehaviour)
        : base(endpointConfigurationName, remoteAddress)
    {
        if (securityBehaviour != null)
        {
            Endpoint.Behaviors.Add(new HeaderAddingClientBehavior(securityBehaviour));
        }
    }

    public DataManagerProxy(Binding binding, EndpointAddress remoteAddress, ILoginInfoClientSide securityBehaviour)
        : base(binding, remoteAddress)
    {
        if (securityBehaviour != null)
        {
            Endpoint.Behaviors.Add(new HeaderAddingClientBehavior(securityBehaviour));
        }
    }

    public string ServerName
    {
        get
        {
            return Endpoint.Address.Uri.Host;
        }
    }

    public string ServerPort
    {
        get
        {
            return Endpoint.Address.Uri.Port.ToString(CultureInfo.InvariantCulture);
        }
    }

    public Version ServerVersion
    {
        get;
        set;
    }

    public static DataManagerProxy Create(string serverName, string serverPort, ILoginInfoClientSide securityBehaviour = null)
    {
        var binding = StartupToolbox.createBindig();
        var ebookingUrl = string.Format("https://{0}:{1}/ebooking/ebooking-1", serverName, serverPort);
        Trace.WriteLine(string.Format("ebookingUrl: {0}", ebookingUrl));
        Uri uri = new Uri(ebookingUrl);

        var serveridentity = StartupToolbox.GetEvrovioCertificate();
        
        EndpointAddress address;
        if (serveridentity != null)
        {
            Trace.WriteLine(string.Format("serveridentity: {0}", serveridentity));
            address = new EndpointAddress(uri, new X509CertificateEndpointIdentity(serveridentity));
        }
        else
        {
            address = new EndpointAddress(uri);
        }

        return new DataManagerProxy(binding, address, securityBehaviour);
    }

    public void AddCalendarToUserCalendars(string userid, Guid calenid)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AddCalendarToUserCalendars|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
        Channel.AddCalendarToUserCalendars(userid, calenid);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AddCalendarToUserCalendars|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    public IAsyncResult BeginCancelAppointment(Guid AppointmentId, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginCancelAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), AppointmentId, aisUserId, compName));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
        var result = Channel.BeginCancelAppointment(AppointmentId, aisUserId, compName, clientId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginCancelAppointment|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginCommitPendingAppointment(string appointmentUid, OperationType operation, XmlElement appointmentXml, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginCommitPendingAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), appointmentUid, operation, appointmentXml));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        var result = Channel.BeginCommitPendingAppointment(appointmentUid, operation, appointmentXml, aisUserId, compName, clientId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginCommitPendingAppointment|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGenerateEservicesCalendarDefinition(XmlElement parameters, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGenerateEservicesCalendarDefinition|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), parameters));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(GENERATEESERVICESCALENDARDEFINITION_TIMEOUT_SECONDS);
        var result = Channel.BeginGenerateEservicesCalendarDefinition(parameters, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGenerateEservicesCalendarDefinition|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public IAsyncResult BeginGetAppointmentById(Guid appointmentId, int aisUserId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetAppointmentById|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), appointmentId));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
        var result = Channel.BeginGetAppointmentById(appointmentId, aisUserId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetAppointmentById|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetAppointments(DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetAppointments|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", dateSegments), includeDeletedApps ?? false));
        var varAsClient = Channel as System.ServiceModel.IClientChannel;
        // data: must index calendar contents first and then search across it; this call could be slow when more contents is included
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(dateSegments.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
        var result = Channel.BeginGetAppointments(dateSegments, aisUserId, includeDeletedApps, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps, AsyncCallback callback, object asyncState)
    {
        if (calendars == null) calendars = new Guid[0];
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetAppointmentsByLabel|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), labelFragment, String.Join(",", calendars), onlyFutureApps));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        var result = Channel.BeginGetAppointmentsByLabel(labelFragment, calendars, onlyFutureApps, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetAppointmentsByLabel|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetAppointmentsByXml(XmlElement xmlParam, int aisUserId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetAppointmentsByXml|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), xmlParam.ToString()));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetAppointmentsByXml(xmlParam, aisUserId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetAppointmentsByXml|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetAppointmentsWithUnknownPatient(Guid[] calendars, bool includeFutureApps, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetAppointmentsWithUnknownPatient|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", calendars), includeFutureApps));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetAppointmentsWithUnknownPatient(calendars, includeFutureApps, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetAppointmentsWithUnknownPatient|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetAppointmentsWithUnknownPatientFilter(Guid[] calendars, DateTime fromDate, DateTime toDate, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetAppointmentsWithUnknownPatientFilter|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", calendars), fromDate, toDate));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetAppointmentsWithUnknownPatientFilter(calendars, fromDate, toDate, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetAppointmentsWithUnknownPatientFilter|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetClickDocPendingPreAppointments2(Guid[] calendars, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetClickDocPendingPreAppointments2|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), String.Join(",", calendars)));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);

        var result = Channel.BeginGetClickDocPendingPreAppointments2(calendars, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetClickDocPendingPreAppointments2|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetCalendar(Guid calendarId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetCaledar|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarId));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(10);
        var result = Channel.BeginGetCalendar(calendarId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetCaledar|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetCalendars(AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetCaledars|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(G2_SERVER_RELATED_TIMEOUT_SEC);
        var result = Channel.BeginGetCalendars(callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetCaledars|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetConfig(string userId, string computerName, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetConfig|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), userId, computerName));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetConfig(userId, computerName, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetConfig|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetDateSegmentRefsAppointments(DateSegmentRef[] dateSegments, DateSegmentRefAppointmentsKey[] locallyCached, bool? includeDeletedApps, AsyncCallback callback, object asyncState)
    {
        if (dateSegments == null) dateSegments = new DateSegmentRef[0];
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetDateSegmentRefsAppointments|{1}|dtSegs={2}|locallyCached={3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dateSegments.Length, locallyCached == null ? "null" : locallyCached.Length.ToString(), dateSegments.Length > 0 ? dateSegments[0].ToString() : "none", includeDeletedApps ?? false));

        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        // data: must index calendar contents first and then search across it; this call could be slow when more contents is included
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(dateSegments.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
        var result = Channel.BeginGetDateSegmentRefsAppointments(dateSegments, locallyCached, includeDeletedApps, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetDateSegmentRefsAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetDaysNotes(DateTime[] days, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetDaysNotes|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), days));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        // data: must index calendar contents first and then search across it for notes, doctors and other; this call could be slow when more contents is included
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(days.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
        var result = Channel.BeginGetDaysNotes(days, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetDaysNotes|{1}|PTC|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(", ", days.ToList().Select(x => x.Date.Day.ToString()).ToArray())));
        return result;
    }

    public IAsyncResult BeginGetEsAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetEsAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        var result = Channel.BeginGetEsAppointments(pendingAppointments, aisUserId, compName, clientId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetEsAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetEServicesInfo(AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetEServicesInfo|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetEServicesInfo(callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetEServicesInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetPatientInfo(int pacId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetPatientInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), pacId));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(G2_SERVER_RELATED_TIMEOUT_SEC);
        var result = Channel.BeginGetPatientInfo(pacId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetPatientInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetPatientsInfo(int[] pacIds, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetPatientsInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", pacIds)));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetPatientsInfo(pacIds, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetPatientsInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetPatientsInfo2(int[] pacIds, string[] requestedData, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetPatientsInfo2|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", pacIds), string.Join(",", requestedData)));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetPatientsInfo2(pacIds, requestedData, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetPatientsInfo2|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetPatientsNote(string[] usersId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetPatientsNote|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), usersId));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        // data: must index calendar contents first and then search across it for notes, doctors and other; this call could be slow when more contents is included
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(usersId.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
        var result = Channel.BeginGetPatientsNote(usersId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetPatientsNote|{1}|PTC|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(", ", usersId)));
        return result;
    }

    public IAsyncResult BeginGetPatientsPresence(string[] patientsIds, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientsPresence|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC); 
        var result = Channel.BeginGetPatientsPresence(patientsIds, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientsPresence|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public IAsyncResult BeginGetPendingAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetPendingAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetPendingAppointments(pendingAppointments, aisUserId, compName, clientId, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetPendingAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetPendingAppointmentsServerResult(AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetPendingAppointmentsServerResult|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        var result = Channel.BeginGetPendingAppointmentsServerResult(callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetPendingAppointmentsServerResult|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public IAsyncResult BeginGetProtocolDocument(Guid sourceid, DocType doctype, AsyncCallback callback, object asyncState)
    {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginGetProtocolDocument|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        var varAsClient = (Channel as System.ServiceModel.IClientChannel);
        varAsClient.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        var result = Channel.BeginGetProtocolDocument(sourceid, doctype, callback, asyncState);
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginGetProtocolDocument|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }
}
