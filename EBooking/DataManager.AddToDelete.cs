/*
 * Forwards working-hours, appointment, ClickDoc, print and delete requests from this client to the
 * `server` object, and keeps client state in step with what the server now holds. Most methods
 * bracket the call with Trace lines gated by ssIntf.Enabled, marked "+" on entry and "-" on exit.
 * Methods that change server data then revoke the matching Cache entries. For appointments and day
 * notes they also push the affected date segments or days to observable subjects so subscribers
 * can refresh. The forwarding methods use `server` without a null check, so they rely on the
 * connection being open until CloseServer nulls it.
 */
namespace EBooking
{
    using EBooking.eMessage;
    using EBooking.EServices;
    using EBooking.G2Contract;
    using EBooking.Import;
    using EBooking.WorkingHours;
    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using EbookingContract.ClickDoc;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.Linq;



    public partial class DataManager : ICalendarsManagement, IClientPermissionManager, IPatientSummaryDataManager, IPatientSearchDataManager,
                               IImplementationFormModelDataManager, IServerVersion, IClickDocDataManager, IEsSummaryDataManager,
                               ISummaryEmbededDataManager, IAppointmentEmbededDataManager, IAppointmentEventsDataManager, ICategoryTypesDataManager,
                               IHolidayDefinitionDataManager, IWorkingHoursDataManager, ICursorLabelControlDataManager,
                               IActivePatientAppSummaryDataManager, IDisposable,
                               //EServices
                               IEservicesServer, IHolidayServer, IEservicesModelCoreParent,
                               //IPermissionManager
                               IPermissionManagerWrapperAisInfo,
                               //IEMessage
                               IEMessageManagerParent, IEMessageManagerServerParent,
                               IDayNoteModelDataManager, IDayNoteFormModelDataManager,
                               IPatientNoteModelDataManager, IPatientNoteFormModelDataManager, IServiceFunctionsDataManager, IPrintDataManager, IWHExceptionsModelDataManager,
                               IWHMainModelDataManager, IWorkingHoursModelDataManager, IActivityModelDataManager,
                               IEsUsersModelDatamanager, IClickDocCalsModelDatamanager, IPrehledTerminuPacientaBuilderParent,
                               IAvatarsModelDataManager, IMigrationModelDatamanager, IImportModelDataManager, ICalendarsGroupsManagement
    {
        /// <summary>
        /// Adds globalact to the primary activity group of the day segment that contains begintime,
        /// in rule ruleid of userid's working hours, for the weekday of dateTime. It returns
        /// without change when the calendar, user, rule, day definition or segment is not found.
        /// </summary>
        public void AddGlobalActivityToRuleDaySegment(Guid calendarid, Guid ruleid, string userid, DateTime dateTime, TimeSpan begintime, GlobalActivityDef globalact)
        {
            var originalCalendarDef = GetCalendarWHDefinition(calendarid);

            // The ContainsKey check guards the UsersWHRules indexer used below, which would
            // otherwise throw for an unknown user.
            if (originalCalendarDef == null || !originalCalendarDef.UsersWHRules.ContainsKey(userid)) return;

            // All edits go to a copy from CloneUsingDataContractSerializer, so the object returned
            // by GetCalendarWHDefinition is not changed in place. SetWHRule later receives that
            // unchanged original together with the edited rule from the copy.
            var calendarDef = originalCalendarDef.CloneUsingDataContractSerializer();

            var rule = calendarDef.UsersWHRules[userid];

            // The user key can exist with a null rule list, so a present key does not guarantee a
            // list to search.
            if (rule == null) return;

            var whrule = rule.FirstOrDefault(r => r.Id == ruleid);

            if (whrule == null) return;

            var dayofweek = dateTime.DayOfWeek.ConvertFromDayOfWeek();

            // A rule may lack a definition for the exact weekday.
            var dayDef = whrule.DaysDefinitions.FirstOrDefault(dd => dd.DayOfWeek == dayofweek);

            if (dayDef == null)
            {
                // In that case the search repeats with the day value from
                // GetSplittedDayOfWeek(true). If that also finds nothing, the method ends without
                // saving.
                dayofweek = dayofweek.GetSplittedDayOfWeek(true);
                dayDef = whrule.DaysDefinitions.FirstOrDefault(dd => dd.DayOfWeek == dayofweek);
            }

            if (dayDef != null)
            {
                // Picks the first segment whose range includes begintime, with both ends
                // inclusive. Example: with segments 08:00–12:00 and 12:00–16:00 and begintime
                // 12:00, the first segment wins because it is listed first.
                var daysegment = dayDef.DaySegments.FirstOrDefault(ds => ds.StartTime <= begintime && ds.EndTime >= begintime);

                if (daysegment != null)
                {
                    // Union keeps the existing activities first and drops duplicates under
                    // GlobalActivityDef's default equality. Re-adding an equal activity therefore
                    // leaves one entry, and the group gets a new array rather than an appended
                    // one.
                    daysegment.PrimaryActivityGroup.Activities = daysegment.PrimaryActivityGroup.Activities.Union(new[] { globalact }).ToArray();
                    // Saving happens only when a segment was found and changed; every other path
                    // returns without calling the server.
                    SetWHRule(originalCalendarDef, whrule);
                }
            }
        }

        /// <summary>
        /// The Begin methods here return the server's IAsyncResult unchanged and pass callback and
        /// asyncState straight through, with no tracing or cache handling on this side.
        /// </summary>
        public IAsyncResult BeginGenerateEservicesCalendarDefinition(System.Xml.XmlElement parameters, AsyncCallback callback, object asyncState)
        {
            return server.BeginGenerateEservicesCalendarDefinition(parameters, callback, asyncState);
        }

        public IAsyncResult BeginGetEsAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState)
        {
            return server.BeginGetEsAppointments(pendingAppointments, aisUserId, compName, clientId, callback, asyncState);
        }

        public IAsyncResult BeginGetEServicesInfo(AsyncCallback callback, object asyncState)
        {
            return server.BeginGetEServicesInfo(callback, asyncState);
        }

        public IAsyncResult BeginGetPendingAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState)
        {
            return server.BeginGetPendingAppointments(pendingAppointments, aisUserId, compName, clientId, callback, asyncState);
        }

        /// <summary>
        /// Overload that takes the caller's identity explicitly. It neither revokes the cache nor
        /// notifies subscribers; the AppointmentCli overload below adds those steps.
        /// </summary>
        public void CancelAppointment(Guid AppointmentId, int aisUserId, string compName, string clientId = null)
        {
            server.CancelAppointment(AppointmentId, aisUserId, compName, clientId);
        }

        /// <summary>
        /// Cancels using this client's InitialAisUserId, the local machine name and ClientId. It
        /// then drops the cached appointments for the appointment's calendar and date and publishes
        /// that segment as changed.
        /// </summary>
        public void CancelAppointment(AppointmentCli appointment)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+CancelAppointment|{DateTime.Now:o}|");

            CancelAppointment(appointment.Id, InitialAisUserId, Environment.MachineName, ClientId);

            // The calendar id plus the appointment date form the key used both for cache
            // revocation and for the change notification.
            var dateRef = new DateSegmentRef(appointment.CalendarId, appointment.Date);

            // The cache is revoked before changedDateSegmentRefs is notified, so a subscriber that
            // reloads in response finds no stale appointments for that segment.
            Cache.RevokeAppointmentsForDateSegmentRef(dateRef);

            changedDateSegmentRefs.OnNext(new DateSegmentRef[] { dateRef });

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-CancelAppointment|{DateTime.Now:o}|");
        }
        /// <summary>
        /// Follows the same sequence as CancelAppointment: server call, then cache revocation for
        /// the appointment's date segment, then notification. The call goes through Server rather
        /// than the server field.
        /// </summary>
        public void AcceptClickDocAppForApproval(AppointmentCli appointment)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+AcceptClickDocAppForApproval|{DateTime.Now:o}|");

            Server.AcceptClickDocAppForApproval(appointment.Id, InitialAisUserId, Environment.MachineName, ClientId);

            var dateRef = new DateSegmentRef(appointment.CalendarId, appointment.Date);

            Cache.RevokeAppointmentsForDateSegmentRef(dateRef);

            changedDateSegmentRefs.OnNext(new DateSegmentRef[] { dateRef });

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-AcceptClickDocAppForApproval|{DateTime.Now:o}|");
        }
        /// <summary>
        /// Same sequence as AcceptClickDocAppForApproval; reason is passed to the server as given.
        /// </summary>
        public void RejectClickDocAppForApproval(AppointmentCli appointment, string reason)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+RejectClickDocAppForApproval|{DateTime.Now:o}|");

            Server.RejectClickDocAppForApproval(appointment.Id, reason, InitialAisUserId, Environment.MachineName, ClientId);

            var dateRef = new DateSegmentRef(appointment.CalendarId, appointment.Date);

            Cache.RevokeAppointmentsForDateSegmentRef(dateRef);

            changedDateSegmentRefs.OnNext(new DateSegmentRef[] { dateRef });

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-RejectClickDocAppForApproval|{DateTime.Now:o}|");
        }

        /// <summary>
        /// Unlike the CancelAppointment overloads, this makes no cache revocation or change
        /// notification.
        /// </summary>
        public void CancelG2Appointment(Guid AppointmentId, int aisUserId)
        {
            server.CancelG2Appointment(AppointmentId, aisUserId);
        }

        /// <summary>
        /// Returns false instead of throwing when the server call fails.
        /// </summary>
        public bool EvroVioConnectionTest()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+EvroVioConnectionTest|{DateTime.Now:o}|");
            bool result = false;
            try
            {
                result = server.EvroVioConnectionTest();
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EvroVioConnectionTest - EXCEPTION|{DateTime.Now:o}|");
                // This exception dump is not gated by ssIntf.Enabled, so it is written even when
                // the interface trace switch is off.
                Trace.WriteLine(e.ToString());
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EvroVioConnectionTest|{DateTime.Now:o}|{result}");

            return result;
        }

        public void ClearCachedAppsOnServer(DateSegmentRef[] dateSegments)
        {
            // The interpolated string is built before WriteLineIf checks Enabled, so string.Join
            // runs on every call. A null dateSegments makes it throw before the server is reached;
            // each element is rendered through ToString and separated by "^".
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ClearCachedAppsOnServer|{DateTime.Now:o}|{string.Join<object>("^", dateSegments)}");
            server.ClearCachedAppsOnServer(dateSegments);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ClearCachedAppsOnServer|{DateTime.Now:o}");
        }

        public void ClickDocActivation(ClickDocEnvironment environment, Guid clientId, Guid clientSecret)
        {
            // The trace line writes the environment and clientId but masks clientSecret as "***".
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ClickDocActivation|{DateTime.Now:o}|{environment}|{clientId}|***");
            server.ClickDocActivation(environment, clientId, clientSecret);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ClickDocActivation|{DateTime.Now:o}");
        }



        public void ClickDocPatientsRunUpdate()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ClickDocPatientsRunUpdate|{DateTime.Now:o}");
            server.ClickDocPatientsRunUpdate();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ClickDocPatientsRunUpdate|{DateTime.Now:o}");
        }
        public void ClickDocCorrelatorsRunUpdate()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ClickDocCorrelatorsRunUpdate|{DateTime.Now:o}");
            server.ClickDocCorrelatorsRunUpdate();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ClickDocCorrelatorsRunUpdate|{DateTime.Now:o}");
        }
        public void ClickDocSetPatientsSync(ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ClickDocSetPatientsSync|{DateTime.Now:o}|{pats_sync_mode}|{pats_sync_extsystem}");
            server.ClickDocSetPatientsSync(pats_sync_mode, pats_sync_extsystem);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ClickDocSetPatientsSync|{DateTime.Now:o}");
        }


        /// <summary>
        /// Tears down the server connection; calling it again after it finishes does nothing
        /// because server is then null.
        /// </summary>
        public void CloseServer()
        {
            if (server != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+CloseServer|{DateTime.Now:o}|");
                // Only a DataManagerProxy gets the Abort-then-Close sequence. Other server
                // implementations skip straight to the disposal step.
                var serverProxy = server as DataManagerProxy;
                if (serverProxy != null)
                {
                    serverProxy.Abort();
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|CloseServer - server aborted|{DateTime.Now:o}|");
                    serverProxy.Close();
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|CloseServer - server closed|{DateTime.Now:o}|");
                }

                // Disposal is attempted for any server that implements IDisposable. A failure
                // there is traced and swallowed, so CloseServer still completes.
                if (server is IDisposable && server != null)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|CloseServer - server disposing|{DateTime.Now:o}|");
                    try
                    {
                        (server as IDisposable).Dispose();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|xCloseServer - EXCEPTION server disposing|{DateTime.Now:o}|");
                        Trace.WriteLine(e.ToString());
                    }
                }
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-CloseServer|{DateTime.Now:o}");
                // Cleared whether or not Dispose succeeded, which makes the outer null check stop
                // any second teardown.
                server = null;
            }
        }

        /// <summary>
        /// The Commit methods below return the server's XmlElement or object result unchanged and
        /// touch no local cache.
        /// </summary>
        public System.Xml.XmlElement CommitCreateEsAppointments(XmlElement parameters)
        {
            return server.CommitCreateEsAppointments(parameters);
        }

        public System.Xml.XmlElement CommitDeleteEsAppointments(XmlElement parameters)
        {
            return server.CommitDeleteEsAppointments(parameters);
        }

        public object CommitPendingAppointment(string appointmentUid, OperationType operation, XmlElement appointmentXml, int aisUserId, string compName, string clientId)
        {
            return server.CommitPendingAppointment(appointmentUid, operation, appointmentXml, aisUserId, compName, clientId);
        }

        public XmlElement CommitUpdateEsAppointment(XmlElement parameters)
        {
            return server.CommitUpdateEsAppointment(parameters);
        }

        /// <summary>
        /// Every cached time segment is revoked after the copy, whatever the returned
        /// ValidationResponse says.
        /// </summary>
        public ValidationResponse CopyRuleDefinitionToAnotherRule(CalendarWHDef originalCalendarDef, Guid whRuleFromId, Guid whRuleToId)
        {
            var validationResult = server.CopyRuleDefinitionToAnotherRule(originalCalendarDef, whRuleFromId, whRuleToId);

            Cache.RevokeAllTimeSegments();

            return validationResult;
        }
        /// <summary>
        /// The server takes an XmlElement, so the XDocument is serialized to a string and reparsed
        /// into an XmlDocument whose root element is sent. The trace labels use the server method
        /// name CreatePrintPDF.
        /// </summary>
        public Stream CreatePDF(XDocument dataDoc)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+CreatePrintPDF|{DateTime.Now:o}");

            XmlDocument xml = new XmlDocument();
            XmlElement root;
            xml.LoadXml(dataDoc.ToString());
            root = xml.DocumentElement;

            var result = server.CreatePrintPDF(root);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-CreatePrintPDF|{DateTime.Now:o}|");

            return result;
        }

        /// <summary>
        /// Returns the rule built by the server and does not revoke any cached time segments.
        /// </summary>
        public WHRuleDef CreateWHRule(Guid calendarid, string userid, DateTime dateTime, WHRuleType type)
        {
            return server.CreateWHRule(calendarid, userid, dateTime, type);
        }

        public void DeleteCalendarsGroup(CalendarsGroup calendarsGroup)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteCalendarsGroup|{DateTime.Now:o}|{calendarsGroup}");

            server.DeleteCalendarsGroup(calendarsGroup);

            // Only the calendar-groups cache is revoked; cached time segments and appointments
            // stay as they are.
            Cache.RevokeCalendarsGroups();

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteCalendarsGroup|{DateTime.Now:o}|");
        }

        /// <summary>
        /// The delete methods for activities, activity groups and print templates only forward the
        /// id between trace lines, with no cache revocation.
        /// </summary>
        public void DeleteEsActivity(Guid esActivityID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteEsActivity|{DateTime.Now:o}");
            server.DeleteEsActivity(esActivityID);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteEsActivity|{DateTime.Now:o}|");
        }

        public void DeleteGlobalActivity(Guid globalActivityID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteGlobalActivity|{DateTime.Now:o}");
            server.DeleteGlobalActivity(globalActivityID);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteGlobalActivity|{DateTime.Now:o}|");
        }

        /// <summary>
        /// Here the cached note is revoked before the server delete, not after it. The deleted day
        /// is then published on invalidatedDayNotesSubject as a one-element array.
        /// </summary>
        public void DeleteNoteFromDb(DateTime day)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteNoteFromDb|{DateTime.Now:o}|");

            Cache.RevokeDayNote(day);

            server.DeleteNoteFromDb(day);

            var invalidatedDays = new[] { day };

            invalidatedDayNotesSubject.OnNext(invalidatedDays);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteNoteFromDb|{DateTime.Now:o}|");
        }

        /// <summary>
        /// Forwards the delete only; no cache entry is revoked and no subscriber is notified.
        /// </summary>
        public void DeletePatientNote(string patientId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeletePatientNote|{DateTime.Now:o}");

            server.DeletePatientNote(patientId);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeletePatientNote|{DateTime.Now:o}");
        }
        public void DeletePrintTemplate(Guid templateid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeletePrintTemplate|{DateTime.Now:o}");
            server.DeletePrintTemplate(templateid);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeletePrintTemplate|{DateTime.Now:o}|");
        }

        public void DeleteUserActivity(Guid activityID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteUserActivity|{DateTime.Now:o}");
            server.DeleteUserActivity(activityID);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteUserActivity|{DateTime.Now:o}|");
        }

        public void DeleteUserActivityGroup(Guid groupid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteUserActivityGroup|{DateTime.Now:o}");
            server.DeleteUserActivityGroup(groupid);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteUserActivityGroup|{DateTime.Now:o}|");
        }

        /// <summary>
        /// Removing an exception can change any calendar's time segments, so the whole time-segment
        /// cache is revoked.
        /// </summary>
        public void DeleteWHException(WHExceptionDef wHExceptionDef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWHException|{DateTime.Now:o}|{wHExceptionDef}");
            server.DeleteWHException(wHExceptionDef);

            Cache.RevokeAllTimeSegments();

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteWHException|{DateTime.Now:o}|");
        }

        public ValidationResponse DeleteWHRule(Guid ruleid)
        {
            // The "d" format writes the rule id as 32 hex digits separated by hyphens.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+DeleteWHRule|{DateTime.Now:o}|{ruleid.ToString("d")}");
            var validationResult = server.DeleteWHRule(ruleid);

            // All cached time segments are revoked even when the returned ValidationResponse
            // reports a problem.
            Cache.RevokeAllTimeSegments();

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-DeleteWHRule|{DateTime.Now:o}|");

            return validationResult;
        }

    }
}
