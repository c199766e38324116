/*
 * Forwards every call below to the remote server through the WCF channel inherited from
 * ClientBase. Each call follows the same steps: a trace line marked "+" on entry, setting
 * OperationTimeout on the shared client channel, the blocking channel call, a trace line marked
 * "-" on exit, and returning the server's result unchanged. OperationTimeout is a property of the
 * one channel, so each channel-bound method sets it just before its own call and no earlier call's
 * value carries over. Tracing runs only while ssIntf.Enabled is true and stamps each line with the
 * local time in round-trip "o" format. InvokeXml is the exception: it skips the channel and posts
 * XML over plain HTTP to a REST path under the same endpoint address.
 */
#region Using directives

using System;

using System.ServiceModel;
using System.Xml;

using cz.valvivex.com.EBooking;
using EbookingContract;
using EBooking.EServices;
using System.Net;
using System.IO;
using System.Runtime.Serialization;
using System.Configuration;
using System.Runtime.Serialization.Json;
using EbookingContract.ESERVICES;

#endregion


public partial class DataManagerProxy : System.ServiceModel.ClientBase<cz.valvivex.com.EBooking.IDataManagerServerAsync>, cz.valvivex.com.EBooking.IDataManagerServer, cz.valvivex.com.EBooking.IeMessageServer, cz.valvivex.com.EBooking.IDataManagerServerAsync, EBooking.EServices.IEservicesServer, EBooking.EServices.IHolidayServer
{
    #region interface implementation

    /// <summary>
    /// Passes every argument straight to the server, including the nullable includeDeletedApps
    /// flag, so a null there reaches the server as null rather than as false.
    /// </summary>
    public cz.valvivex.com.EBooking.PrintDataDef[] GetPrintData(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum, cz.valvivex.com.EBooking.DateSegmentRef[] dateRefs, string patientid, cz.valvivex.com.EBooking.Appointment[] appointment, System.Nullable<bool> includeDeletedApps)
    {
        // The entry trace carries only the display name and the time, not the arguments, so
        // patient ids and appointment arrays never reach the trace output here.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPrintData|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_30_SEC);
        cz.valvivex.com.EBooking.PrintDataDef[] result = this.Channel.GetPrintData(printPlanModeEnum, dateRefs, patientid, appointment, includeDeletedApps);
        // If the channel call throws, for example on a timeout or a fault, the exception leaves
        // the method before this exit line, so a "+" trace with no matching "-" marks a call that
        // did not complete.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPrintData|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    /// <summary>
    /// Forwards startDate and endDate to the server as given; nothing here checks that start comes
    /// before end.
    /// </summary>
    public cz.valvivex.com.EBooking.PrintDataDef[] GetPrintDataForPatientSummary(System.DateTime startDate, System.DateTime endDate, string patientid, System.Nullable<bool> includeDeletedApps)
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPrintDataForPatientSummary|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_30_SEC);
        cz.valvivex.com.EBooking.PrintDataDef[] result = this.Channel.GetPrintDataForPatientSummary(startDate, endDate, patientid, includeDeletedApps);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPrintDataForPatientSummary|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }
    
    /// <summary>
    /// Uses DEFAULT_LONGER_TIMEOUT_SEC, which most methods in this file share, rather than the
    /// TIMEOUT_30_SEC used by the two print data calls above.
    /// </summary>
    public cz.valvivex.com.EBooking.PrintTemplate[] GetPrintTemplates(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum)
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPrintTemplates|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.PrintTemplate[] result = this.Channel.GetPrintTemplates(printPlanModeEnum);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPrintTemplates|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public object[] GetProtocolDocument(System.Guid sourceId, EbookingContract.DocType doctype)
    {
        // The trace labels this operation GetAppointmentProtocolDocument and appends sourceId, so
        // trace output for this method is found under that label.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentProtocolDocument|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), sourceId.ToString()));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        // The result is an untyped object array whose element types this proxy does not check, so
        // callers must cast each element themselves.
        object[] result = this.Channel.GetProtocolDocument(sourceId, doctype);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentProtocolDocument|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public EbookingContract.ToDoTaskSatisfactionSugest[] GetSatisfactoryToDoTasks(System.Guid[] calendars, Nullable<DateTime> startDate, Nullable<DateTime> endDate)
    {
        // A null calendars array is traced as an empty string, and a non-null one is joined with
        // commas, so two ids trace as "id1,id2". The array itself goes to the server unchanged,
        // including null.
        var calendarsStr = calendars == null ? string.Empty : string.Join(",", calendars);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetSatisfactoryToDoTasks|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarsStr, startDate, endDate));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        EbookingContract.ToDoTaskSatisfactionSugest[] result = this.Channel.GetSatisfactoryToDoTasks(calendars, startDate, endDate);
        // Formatting the result array directly writes its type name, not its elements or its
        // count.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetSatisfactoryToDoTasks|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public System.Xml.XmlElement GetSchedulledMessages(string datumOd, string datumDo)
    {
        // datumOd and datumDo are strings forwarded without parsing, so their format is whatever
        // the server accepts. Both appear in the entry trace.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetSchedulledMessages|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), datumOd, datumDo));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        System.Xml.XmlElement result = this.Channel.GetSchedulledMessages(datumOd, datumDo);
        // The exit trace formats the returned XmlElement through ToString, not OuterXml, so the
        // message content itself does not appear in the trace.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetSchedulledMessages|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public EbookingContract.ServiceScript[] GetServiceScripts()
    {
        // Takes no arguments. The server decides which scripts to return.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetServiceScripts|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        EbookingContract.ServiceScript[] result = this.Channel.GetServiceScripts();
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetServiceScripts|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    /// <summary>
    /// Uses DEFAULT_LONG_TIMEOUT_SEC, a different constant from the DEFAULT_LONGER_TIMEOUT_SEC used
    /// by the per-patient and per-appointment task queries below.
    /// </summary>
    public EbookingContract.ToDoTask[] GetToDoTasks(System.DateTime startDate, System.DateTime endDate)
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasks|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), startDate, endDate));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        EbookingContract.ToDoTask[] result = this.Channel.GetToDoTasks(startDate, endDate);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasks|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public EbookingContract.ToDoTask[] GetToDoTasksByPatient(int patId, bool includeInactive)
    {
        // Both patId and includeInactive are written to the entry trace and forwarded as is.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasksByPatient|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), patId, includeInactive));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        EbookingContract.ToDoTask[] result = this.Channel.GetToDoTasksByPatient(patId, includeInactive);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasksByPatient|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public EbookingContract.ToDoTask[] GetToDoTasksByApp(System.Guid appId)
    {
        // appId is traced on entry. The exit trace carries only the time.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetToDoTasksByApp|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), appId));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        EbookingContract.ToDoTask[] result = this.Channel.GetToDoTasksByApp(appId);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetToDoTasksByApp|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public cz.valvivex.com.EBooking.UserActivityDef[] GetUserActivities(string userid)
    {
        // The user id is traced on entry. A null userid is forwarded to the server as null.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUserActivities|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), userid));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.UserActivityDef[] result = this.Channel.GetUserActivities(userid);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUserActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public cz.valvivex.com.EBooking.UserActivityDef[] GetUserActivitiesByGlobalActivity(System.Guid globalActId)
    {
        // Looks up user activities by a global activity id instead of by user, under the same
        // timeout as GetUserActivities.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUserActivitiesByGlobalActivity|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), globalActId));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.UserActivityDef[] result = this.Channel.GetUserActivitiesByGlobalActivity(globalActId);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUserActivitiesByGlobalActivity|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public cz.valvivex.com.EBooking.ActivityGroup[] GetUserActivityGroups(string userid)
    {
        // Returns activity groups for userid using the same entry tracing and timeout as the
        // activity lookups above.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUserActivityGroups|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), userid));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.ActivityGroup[] result = this.Channel.GetUserActivityGroups(userid);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUserActivityGroups|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public System.Xml.XmlElement GetUserConfig()
    {
        // Uses DEFAULT_LONG_TIMEOUT_SEC. The returned XmlElement is formatted into the exit trace
        // through ToString.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUserConfig|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        System.Xml.XmlElement result = this.Channel.GetUserConfig();
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUserConfig|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }
    
    /// <summary>
    /// Uses a fixed 15-second timeout written as a literal rather than a named constant. Neither
    /// aisUserId nor compName appears in the entry trace.
    /// </summary>
    public cz.valvivex.com.EBooking.User[] GetUsers(int aisUserId, string compName)
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUsers|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(15D);
        cz.valvivex.com.EBooking.User[] result = this.Channel.GetUsers(aisUserId, compName);
        // string.Join<object> with "^" writes each user's ToString separated by carets, so three
        // users give "a^b^c". result must be non-null for this line to succeed, because
        // string.Join throws on a null sequence.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUsers|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", result)));
        return result;
    }

    public cz.valvivex.com.EBooking.AvatarDef[] GetUsersAvatars(string[] userids)
    {
        // Uses the same fixed 15-second timeout as GetUsers. The userids array is forwarded
        // unchanged and is not traced.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUsersAvatars|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(15D);
        cz.valvivex.com.EBooking.AvatarDef[] result = this.Channel.GetUsersAvatars(userids);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUsersAvatars|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public cz.valvivex.com.EBooking.UserWHInfoDef[] GetUserWHInfo()
    {
        // Uses the same fixed 15-second timeout as GetUsers and takes no arguments.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUserWHInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(15D);
        cz.valvivex.com.EBooking.UserWHInfoDef[] result = this.Channel.GetUserWHInfo();
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUserWHInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }
    
    public cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptions(System.DateTime startBeforeDate, int count, System.Guid sourceIDfilter)
    {
        // startBeforeDate is traced with the "d" short date pattern of the current culture, so the
        // trace drops the time of day even though the server receives the full value. count and
        // sourceIDfilter are not traced.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetWHExceptions|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), startBeforeDate.ToString("d")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.WHExceptionDef[] result = this.Channel.GetWHExceptions(startBeforeDate, count, sourceIDfilter);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetWHExceptions|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public cz.valvivex.com.EBooking.WHExceptionDef[] GetWHExceptionsV(System.Guid[] sourceIDfilter)
    {
        // Takes an array of source ids instead of a date, count and single id, and writes the same
        // GetWHExceptions trace label as the method above.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetWHExceptions|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.WHExceptionDef[] result = this.Channel.GetWHExceptionsV(sourceIDfilter);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetWHExceptions|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }
    
    /// <summary>
    /// The timeout is DEFAULT_LONGER_TIMEOUT_SEC plus DATA_RELATED_TIMEOUT_FACTOR_MS milliseconds
    /// per segment. For example, 20 segments add 20 times that factor, and an empty array adds
    /// nothing. dateSegments must be non-null, because both its Length and the trace join read it.
    /// </summary>
    public cz.valvivex.com.EBooking.TimeSegment[] GetWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments)
    {
        // Each segment is traced through its ToString, joined with "^".
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetWorkingHours|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", dateSegments)));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(dateSegments.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
        cz.valvivex.com.EBooking.TimeSegment[] result = this.Channel.GetWorkingHours(dateSegments);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetWorkingHours|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }

    public cz.valvivex.com.EBooking.TimeSegmentDef[] GetWorkingHoursDefs(System.DayOfWeek day, System.Guid calenId, System.DateTime date, bool validOnly)
    {
        // All four arguments are written to the entry trace, which helps match a returned
        // definition set to the day, calendar and date that produced it.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetWorkingHoursDefs|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), day, calenId, date, validOnly));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.TimeSegmentDef[] result = this.Channel.GetWorkingHoursDefs(day, calenId, date, validOnly);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetWorkingHoursDefs|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
        return result;
    }
    
    public cz.valvivex.com.EBooking.WorkingHoursInfo GetWorkingHoursInfo()
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetWorkingHoursInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
        cz.valvivex.com.EBooking.WorkingHoursInfo result = this.Channel.GetWorkingHoursInfo();
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetWorkingHoursInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }
   
    /// <summary>
    /// Allows ten minutes, the second longest timeout in this file after
    /// RemapAllEservicesPatientIds. None of g2Data, aisUserId, compName or clientId is traced.
    /// </summary>
    public void ImportDataFromAIS(System.Xml.XmlElement g2Data, int aisUserId, string compName, string clientId)
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ImportDataFromAIS|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromMinutes(10D);
        this.Channel.ImportDataFromAIS(g2Data, aisUserId, compName, clientId);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ImportDataFromAIS|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }
    
    /// <summary>
    /// Called synchronously here: the method waits for the channel call to return, under
    /// DEFAULT_LONG_TIMEOUT_SEC.
    /// </summary>
    public void ImportDataFromAISAsync(System.Xml.XmlElement g2Data)
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ImportDataFromAISAsync|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
        this.Channel.ImportDataFromAISAsync(g2Data);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ImportDataFromAISAsync|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    /// <summary>
    /// Wraps input in a CallRequest together with the machine name and userId, posts it as XML to
    /// the REST endpoint with the operation named in a SOAPAction header, and returns the reply
    /// parsed into an XmlDocument. Rq is constrained to a reference type so that a null input can
    /// be passed and tested.
    /// </summary>
    public  XmlDocument InvokeXml<Rq>(int userId, string function, Rq input) where Rq: class
    {
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+InvokeXml|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), typeof(Rq).Name, userId, function, input));

        // Trimming a trailing slash before appending means an endpoint address with or without a
        // trailing slash yields the same REST URL, with no double slash.
        var restUrl = this.Endpoint.Address.Uri.AbsoluteUri.TrimEnd('/') + "/rest/invokes1";
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("restUrl|{0}", restUrl));

        // A null XmlResolver keeps Load from fetching any external DTD or entity that the reply
        // refers to.
        var doc = new XmlDocument {XmlResolver = null};
        // callInput is built even when input is null, but it is only written to the request when
        // input is non-null.
        var callInput = new CallRequest<Rq>
        {
            Context = new CallContext {ComputerName = Environment.MachineName, UserId = userId},
            Payload = input
        };
        
        // This HTTP request does not use the channel's OperationTimeout, so it runs under
        // HttpWebRequest's own default Timeout.
        var request = (HttpWebRequest)WebRequest.Create(restUrl);
        
        // If the "proxy" setting is missing, empty, whitespace or "0", Proxy is set to null and
        // the request connects directly. Any other value, such as "1", selects the system default
        // proxy, and the setting's value is never used as an address.
        var proxySetting = ConfigurationManager.AppSettings["proxy"];
        if (string.IsNullOrWhiteSpace(proxySetting) || "0".Equals(proxySetting))
        {
            request.Proxy = null;
        }
        else
        {
            request.Proxy = WebRequest.DefaultWebProxy;
        }

        request.Method = "POST";
        request.ContentType = "application/xml";   // under Mono the server's REST endpoint fails on a request without one
        
        // The target operation travels only in the SOAPAction header, not in the body.
        request.Headers.Add("SOAPAction", function);
        // If the endpoint carries a HeaderAddingClientBehavior, it adds headers derived from the
        // endpoint path. Without one, the null-conditional skips the call and only SOAPAction is
        // sent.
        Endpoint.Behaviors.Find<valvivex.lib.service.HeaderAddingClientBehavior>()?.AddHeaders(request.Headers, Endpoint.Address.Uri.AbsolutePath);

        // With a null input no body is written, so the POST goes out empty and the CallContext
        // with the machine name and user id is not sent.
        if (input != null)
        {
            using (var reqStream = request.GetRequestStream())
            {
                // Serializes the closed generic CallRequest<Rq>, so Rq must be serializable by
                // DataContractSerializer or WriteObject throws before anything is posted.
                new DataContractSerializer(typeof(CallRequest<Rq>)).WriteObject(reqStream, callInput);
            }
        }

        // GetResponse throws a WebException on an error status, so nothing is returned in that
        // case. The using block disposes the response, which also closes its stream.
        using (var response = request.GetResponse())
        {
            var stream = response.GetResponseStream();
            // If the stream is null, doc stays an empty XmlDocument with no DocumentElement, and
            // that empty document is what the caller receives.
            if (stream != null)
                doc.Load(stream);
        }
        
        // The exit trace writes the whole reply as OuterXml, so large replies produce equally
        // large trace lines.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-InvokeXml|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), doc?.OuterXml));
        return doc;
    }
    
    public cz.valvivex.com.EBooking.ValidationResponse MigrateWorkingHours(bool onlyMarkAsMigrated)
    {
        // Uses TIMEOUT_60_SEC. onlyMarkAsMigrated is forwarded unchanged and the
        // ValidationResponse is returned without inspection.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+MigrateWorkingHours|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_60_SEC);
        cz.valvivex.com.EBooking.ValidationResponse result = this.Channel.MigrateWorkingHours(onlyMarkAsMigrated);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-MigrateWorkingHours|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }
    
    public object PerformAppointmentRequestOperation(string Operation, System.Xml.XmlElement[] AppointmentXmls)
    {
        // Only Operation is traced. AppointmentXmls is forwarded unchanged, and the untyped result
        // is returned for the caller to cast.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+PerformAppointmentRequestOperation|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), Operation));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        object result = this.Channel.PerformAppointmentRequestOperation(Operation, AppointmentXmls);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PerformAppointmentRequestOperation|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public void Ping()
    {
        // Returns nothing, so a successful ping is simply the absence of an exception within
        // DEFAULT_TIMEOUT_SEC.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Ping|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
        this.Channel.Ping();
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Ping|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    public void RemapAllEservicesPatientIds()
    {
        // Allows 6000 seconds, which is 100 minutes and the longest timeout in this file.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RemapAllEservicesPatientIds|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(6000D);
        this.Channel.RemapAllEservicesPatientIds();
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RemapAllEservicesPatientIds|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    public void RemoveCalendarFromUserCalendars(string userid, System.Guid calenid)
    {
        // Neither userid nor calenid is traced. Both go to the server under TIMEOUT_30_SEC.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RemoveCalendarFromUserCalendars|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_30_SEC);
        this.Channel.RemoveCalendarFromUserCalendars(userid, calenid);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RemoveCalendarFromUserCalendars|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }
    
    public System.Xml.XmlElement RequestPlanPrintRemote(string compName, int aisUserId, cz.valvivex.com.EBooking.DateSegmentRef[] dateRef, cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanMode, cz.valvivex.com.EBooking.Appointment[] apps, string patientName)
    {
        // The trace label carries the suffix ".ENTERING.INTO.SERVER", so output for this call is
        // found under that longer name.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RequestPlanPrintRemote.ENTERING.INTO.SERVER|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        System.Xml.XmlElement result = this.Channel.RequestPlanPrintRemote(compName, aisUserId, dateRef, printPlanMode, apps, patientName);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RequestPlanPrintRemote.ENTERING.INTO.SERVER|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        return result;
    }

    public void SaveHolidayToDb(EbookingContract.ESERVICES.Holiday svatek)
    {
        // The Holiday object is forwarded unchanged and is not traced.
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SaveHolidayToDb|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        (this.Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
        this.Channel.SaveHolidayToDb(svatek);
        System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SaveHolidayToDb|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    #endregion
}
