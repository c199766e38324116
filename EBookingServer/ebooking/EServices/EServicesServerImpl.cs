/*
 * Synchronizes appointments between the local booking store and an external e-services calendar.
 * It turns incoming appointment requests into local appointments with a recommended accept or
 * reject decision, and gathers local changes to send back. GetPendingAppointments is the main
 * path: it cleans the incoming XML, runs ProcessAppointmentRequest on each appointmentrequest
 * element, cancels ophared and no-longer-pending preappointments, then, under a caller-supplied
 * mutex, fetches unsynchronized local appointments and feeds each one through a changelog
 * processor into a single response builder. CommitPendingAppointment applies the final operation
 * to one request, and two other public methods build XML that lists calendars or upcoming
 * appointments. All data access goes through the data manager, connector and login info passed to
 * the constructor.
 */
using System.Diagnostics;
using System.Xml;
using System;
using cz.valvivex.com.EBooking;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using valvivex.servermanager;
using System.Configuration;
using System.Threading;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using EBookingServer.g3assist;
using Newtonsoft.Json;
using EbookingContract;

namespace EBooking.EServices
{
    /// <summary>
    /// Each instance is bound to one login, which supplies the database id and the user id. Apart
    /// from its three dependencies it keeps no state between calls, so every call builds its own
    /// documents, sets and activity mapping.
    /// </summary>
    public class EServicesServerImpl
    {
        /// <summary>
        /// Interface trace switch, on by default ("1"). It gates the entry, exit and step trace
        /// lines, several of which write whole request or response XML.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EServicesServerImpl).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(EServicesServerImpl).ToString(), "1");

        /// <summary>
        /// Data trace switch, off by default. The per-appointment dumps of unsynchronized
        /// appointments are written only when it is enabled, and the surrounding checks skip
        /// building those strings otherwise.
        /// </summary>
        private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(EServicesServerImpl).Name.ToLowerInvariant() + "Data",
          "Protokoluje rozhranni " + typeof(EServicesServerImpl).ToString() + " Data", "0");

        /// <summary>
        /// Per-call helper that copies an activity colour onto newly created appointments. It loads
        /// the global activity definitions lazily and reuses them for every request handled in the
        /// same GetPendingAppointments call.
        /// </summary>
        private class ActivityToActivityTypesMapping
        {
            private EBooking.EServices.IEServicesDataManager inner;
            private EBooking.EServices.IEServicesWHDataManager whdm;
            /// <summary>
            /// Definition cache; null means not loaded yet. When whdm is absent an empty array is
            /// cached, so the getter never loads again.
            /// </summary>
            private GlobalActivityDef[] _globalActivities;

            public ActivityToActivityTypesMapping(IEServicesDataManager inner, IEServicesWHDataManager whdm)
            {
                this.inner = inner;
                this.whdm = whdm;
            }

            public GlobalActivityDef[] GlobalActivities
            {
                get
                {
                    if (_globalActivities == null)
                    {
                        if (whdm != null)
                        {
                            _globalActivities = whdm.GetGlobalActivities();
                        }
                        else
                        {
                            _globalActivities = new cz.valvivex.com.EBooking.GlobalActivityDef[0];
                        }
                    }
                    return _globalActivities;
                }
                set
                {
                    _globalActivities = value;
                }
            }

            /// <summary>
            /// Leaves app unchanged unless whdm is present, the request's AppointmentTypeID has the
            /// form "&lt;guid&gt;_&lt;rest&gt;" with a parseable Guid before the first underscore,
            /// and a definition with that ID exists. An id that has no underscore splits into one
            /// part and is ignored.
            /// </summary>
            public void UpdateAppointment(Appointment app, AppointmentRequest rq)
            {
                if (whdm != null)
                {
                    try
                    {
                        string appTypeId = rq.AppointmentTypeID;
                        if (!string.IsNullOrEmpty(appTypeId))
                        {
                            // The count of 2 splits only at the first underscore, so the remainder
                            // may contain further underscores without affecting the result.
                            string[] activityTypeIds = appTypeId.Split(new char[] { '_' }, 2);
                            if (activityTypeIds.Length > 1 && !string.IsNullOrEmpty(activityTypeIds[0]))
                            {
                                if (Guid.TryParse(activityTypeIds[0], out Guid activityID))
                                {
                                    GlobalActivityDef ga = GlobalActivities.FirstOrDefault(g => g.ID == activityID);
                                    if (ga != null)
                                    {
                                        app.Color = ga.Color;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure here, including a failure while loading the definitions, is
                        // only traced, so a colour lookup problem never stops the request from
                        // being stored.
                        Trace.TraceError(e.Message);
                    }
                }
            }
        }

        private IG2Connector g2Connector;

        private IEServicesDataManager inner;
        private valvivex.lib.service.ILoginInfoServerSide2 loginInfo;
        /// <summary>
        /// The dependencies are not null-checked here; every public method uses them without a
        /// guard.
        /// </summary>
        public EServicesServerImpl(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, IEServicesDataManager inner, IG2Connector g2Connector)
        {
            this.inner = inner;
            this.loginInfo = loginInfo;
            this.g2Connector = g2Connector;
        }

        /// <summary>
        /// Database id of the logged-in session. It is passed into calendar generation and written
        /// to the commit trace.
        /// </summary>
        private Guid dbid
        {
            get
            {
                return this.loginInfo.AisDbId;
            }
        }

        /// <summary>
        /// For an existing local appointment: the cancelled, adjusted_cancelled and withdrawn
        /// statuses cancel it. For requested, auto_accepted and adjusted_requested, a reject
        /// operation cancels it and any other operation clears its preappointment flag. Requests
        /// that lack AppointmentIdAis, a calendar id or a uid, or that have any other status,
        /// change nothing. The method always returns null.
        /// </summary>
        public object CommitPendingAppointment(OperationType operation, AppointmentRequest rq)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("CommitPendingAppointment|{0}|{1}|{2}",
                dbid,
                operation,
                rq?.Element.OuterXml));
            // AppointmentIdAis must be a valid Guid string, because Guid.Parse throws
            // FormatException otherwise.
            if (!string.IsNullOrEmpty(rq.AppointmentIdAis))
            {
                if (rq.EbookingCalendarId != null && !string.IsNullOrEmpty(rq.AppointmentUid))
                {
                    if (rq.Appointmentstatus.Equals("cancelled") || rq.Appointmentstatus.Equals("adjusted_cancelled") || rq.Appointmentstatus.Equals("withdrawn"))
                    {
                        inner.CancelAppointment(Guid.Parse(rq.AppointmentIdAis), "CommitPendingAppointment: appointmentrequeststatus = cancelled");
                    }
                    else if (rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("auto_accepted") || rq.Appointmentstatus.Equals("adjusted_requested"))
                    {
                        if (operation == OperationType.reject)
                        {
                            inner.CancelAppointment(Guid.Parse(rq.AppointmentIdAis), "CommitPendingAppointment: requested operation reject");
                        }
                        else
                        {
                            inner.SetPreappointmentToFalse(Guid.Parse(rq.AppointmentIdAis));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Overload with no warehouse data manager; CalendarSynchroDocument receives null for it.
        /// </summary>
        public XmlElement GenerateEservicesCalendarDefinition(XmlElement parameters)
        {
            return GenerateEservicesCalendarDefinition(parameters, null);
        }

        /// <summary>
        /// Creates a fresh document with a calendarDefinition root and lets CalendarSynchroDocument
        /// fill that root from the data manager, the optional whInner, the connector and dbid. The
        /// exit trace logs the whole result.
        /// </summary>
        public XmlElement GenerateEservicesCalendarDefinition(XmlElement parameters, IEServicesWHDataManager whInner)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                   $"[{ssIntf.DisplayName}]|+GenerateEservicesCalendarDefinition|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}"
            );
            // A null XmlResolver stops the document from resolving external resources.
            XmlDocument r = new XmlDocument() { XmlResolver = null };
            XmlElement rr = (XmlElement)r.AppendChild(r.CreateElement("calendarDefinition"));
            CalendarSynchroDocument doc = new CalendarSynchroDocument();
            doc.CreateDocument(inner, whInner,g2Connector,dbid, rr);
            Trace.WriteLineIf(ssIntf.Enabled,
                       $"[{ssIntf.DisplayName}]|-GenerateEservicesCalendarDefinition|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{r.DocumentElement.OuterXml}"
                );
            return r.DocumentElement;
        }

        /// <summary>
        /// Returns a synchronizeEsCalendars root with one synchronizeEsCalendar child per local
        /// calendar. Each child holds a from date (today), the institution uid, the calendar id,
        /// the tidied requests dated from today onward, and an until date.
        /// </summary>
        public XmlElement GetEsAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId)
        {
            DateTime now = DateTime.Today;
            XmlDocument r = new XmlDocument() { XmlResolver = null };
            XmlElement synchroNode = (XmlElement)r.AppendChild(r.CreateElement("synchronizeEsCalendars"));
            foreach (Calendar cal in inner.GetCalendars())
            {
                XmlElement synchroCalNode = (XmlElement)synchroNode.AppendChild(r.CreateElement("synchronizeEsCalendar"));

                synchroCalNode.AppendChild(r.CreateElement("from")).InnerText = now.ToString("yyyyMMdd");
                // until defaults to one year after today and is moved out to the latest request
                // date. For example, a request 18 months out makes until that request's date
                // instead of the 12-month default.
                DateTime until = now.AddYears(1);

                // This connector call is made once per calendar, inside the loop.
                EServicesInfo es = g2Connector.GetEServicesInfo();
                synchroCalNode.AppendChild(r.CreateElement("vxInstitutionUid")).InnerText = es.VxInstitutionId;
                synchroCalNode.AppendChild(r.CreateElement("calendarId")).InnerText = cal.Id.ToString();
                foreach (AppointmentRequest rq in inner.GetEsAppointments(cal.Id, now))
                {
                    if (rq.Date > until)
                        until = rq.Date;

                    // ImportNode deep-copies the request element into r so that it can be appended
                    // there. TidyAppointment then strips attributes and internal children from the
                    // copy, not from the source.
                    XmlNode node = TidyAppointment(
                        r.ImportNode(rq.Element, true)
                        );
                    synchroCalNode.AppendChild(node);
                }

                // until is appended after the requests, so it is the last child of each calendar
                // node and reflects the latest date seen.
                synchroCalNode.AppendChild(r.CreateElement("until")).InnerText = until.ToString("yyyyMMdd");
            }
            return r.DocumentElement;
        }

        /// <summary>
        /// Order matters here. Incoming requests are processed first, then ophared and unanswered
        /// preappointments are cancelled, and only then are unsynchronized local appointments read.
        /// The cancellations made here can therefore appear among them.
        /// getUnsynchronizedAppointmentsLock and pacientUidLookupService must be non-null.
        /// </summary>
        public XmlElement GetPendingAppointments(XmlElement pendingAppointmentsA, string transId, Mutex getUnsynchronizedAppointmentsLock, EBookingServer.IEBookingCacheMapUsrAVro pacientUidLookupService, IEServicesWHDataManager whInner = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                 $"[{ssIntf.DisplayName}]|+GetPendingAppointments|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{pendingAppointmentsA.OuterXml}"
                 );

            // Works on a re-serialized copy of the input, so characters that break XML 1.0 loading
            // are handled before any request is read.
            XmlElement pendingAppointments = TidyInputData(pendingAppointmentsA);

            // Collects the uids of cancel requests seen in this call; AddDeletes receives the set
            // together with the local deletions. Duplicate uids are stored once.
            HashSet<String> pendingCancelRequests = new HashSet<string>();

            ActivityToActivityTypesMapping activityToActivityTypesMapping = new ActivityToActivityTypesMapping(inner, whInner);

            // The builder's document is later passed as the owner document to
            // GetUnsynchronizedAppointments and EsChanglogProcessor, so the nodes they build
            // belong to the response's document.
            PendingAppointmentsResponseBuilder pendingAppointmentsResponse = new PendingAppointmentsResponseBuilder(loginInfo.CompName);
            // Only appointmentrequest elements directly under returnParamJson are handled. Each
            // one is processed before it is added, so the response carries the recommended
            // decision, local id and calendar set during processing.
            foreach (var elAppointmentRequest in pendingAppointments.SelectNodes("returnParamJson/appointmentrequest"))
            {
                AppointmentRequest rq = new AppointmentRequest((XmlElement)elAppointmentRequest);
                ProcessAppointmentRequest(transId, pendingCancelRequests, activityToActivityTypesMapping, rq);

                pendingAppointmentsResponse.AddPendingAppointment(rq);
            }

            // Cancels every ophared preappointment id the data manager reports, after the incoming
            // requests have been processed.
            foreach (Guid ophaPreApId in inner.GetOpharedPreAppointmentIds())
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                  $"[{ssIntf.DisplayName}]|GetPendingAppointments-canceling ophared preappointment id|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{ophaPreApId}"
                  );
                inner.CancelAppointment(ophaPreApId, "ophared preappointment");
            }

            // Each entry pairs a local preappointment id with a value that is checked against the
            // response. A preappointment not matched by any request in this batch is cancelled
            // unless cancelling is disabled below.
            foreach (KeyValuePair<Guid, String> pr in inner.GetPendingPreAppointmentIds())
            {
                if (!pendingAppointmentsResponse.ExistVxAppointment(pr.Value))
                {
                    string appMarkDeletedOfPending = System.Configuration.ConfigurationManager.AppSettings["disableCancelNotPendingPreappointment"];
                    // Cancelling is skipped when the disableCancelNotPendingPreappointment setting
                    // is exactly "1" or when UseG3SdkAssist returns true. A missing setting or any
                    // other value leaves cancelling on.
                    if ("1".Equals(appMarkDeletedOfPending) || G3AssistLifeManagerSupport.UseG3SdkAssist())
                    {
                        Trace.WriteLineIf(ssIntf.Enabled,
                          $"[{ssIntf.DisplayName}]|GetPendingAppointments- NOT canceling not pending preappointment id (disabled)|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{pr.Key}"
                          );
                        continue;
                    }

                    Trace.WriteLineIf(ssIntf.Enabled,
                      $"[{ssIntf.DisplayName}]|GetPendingAppointments-canceling not pending preappointment id|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{pr.Key}"
                      );
                    inner.CancelAppointment(pr.Key, "not pending preappointment");
                }
            }


            Trace.WriteLineIf(ssIntf.Enabled,
              $"[{ssIntf.DisplayName}]|GetPendingAppointments-fetch dirtyEsAppointments|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
              );

            Trace.WriteLineIf(ssIntf.Enabled,
                 $"[{ssIntf.DisplayName}]|GetPendingAppointments-dirtyEsAppointments not in cache, waiting for lock|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
                 );
            // WaitOne blocks with no timeout, so concurrent callers sharing this mutex fetch
            // unsynchronized appointments one at a time. The finally block releases the mutex even
            // when the fetch throws, and a Mutex must be released by the thread that acquired it.
            getUnsynchronizedAppointmentsLock.WaitOne();
            List<EsAppointment> dirtyEsAppointments;
            try
            {
                
                Trace.WriteLineIf(ssIntf.Enabled,
                          $"[{ssIntf.DisplayName}]|GetPendingAppointments-dirtyEsAppointments lock aquired|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
                          );

                // Copying into a List enumerates the result while the lock is still held, so a
                // lazily produced sequence is fully read before release.
                dirtyEsAppointments = new List<EsAppointment>(inner.GetUnsynchronizedAppointments(pendingAppointmentsResponse.El.OwnerDocument, loginInfo.AisUserId));
            }
            finally
            {
                getUnsynchronizedAppointmentsLock.ReleaseMutex();
            }

            if (ssIntfData.Enabled)
            {
                Trace.WriteLineIf(ssIntfData.Enabled,
                         $"[{ssIntfData.DisplayName}]|dirtyEsAppointments|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{string.Join("|", dirtyEsAppointments.ConvertAll<string>(esa => esa.Appointment.Id.ToString()))}");
            }

            Trace.WriteLineIf(ssIntf.Enabled,
              $"[{ssIntf.DisplayName}]|GetPendingAppointments-processing dirtyEsAppointments|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
              );

            // Patient ids gathered from all dirty appointments; the SortedSet keeps each id once.
            SortedSet<string> patientsWithVxUids = new SortedSet<string>();

            foreach (EsAppointment esAppointment in dirtyEsAppointments)
            {
                if (ssIntfData.Enabled)
                {
                    Trace.WriteLineIf(ssIntfData.Enabled,
                             $"[{ssIntfData.DisplayName}]|dirtyEsAppointment|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{esAppointment}");
                }
                esAppointment.FillPatientVxIds(patientsWithVxUids);
            }
            // Drops every id that the lookup service already maps, leaving only the ids without a
            // mapping.
            patientsWithVxUids.RemoveWhere(pacAisId => pacientUidLookupService.GetMapUrsAV(pacAisId) != null);
            Trace.WriteLineIf(ssIntf.Enabled,
              $"[{ssIntf.DisplayName}]|GetPendingAppointments-getting calendars|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
              );

            // Calendars are fetched once and shared by every changelog processor below.
            Calendar[] allCals = inner.GetCalendars();

            Trace.WriteLineIf(ssIntf.Enabled,
              $"[{ssIntf.DisplayName}]|GetPendingAppointments-FinalizingDocument|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
              );

            foreach (EsAppointment esAppointment in dirtyEsAppointments)
            {

                if (ssIntfData.Enabled)
                {
                    Trace.WriteLineIf(ssIntfData.Enabled,
                         $"[{ssIntfData.DisplayName}]|dirtyEsAppointment2|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{esAppointment}");

                }
                // Works out which creates, deletes and updates one dirty appointment needs, using
                // the patient lookup and the full calendar list. The nodes are built in the
                // response's document.
                EsChanglogProcessor changlogProcessor = new EsChanglogProcessor(
                    esAppointment,
                    pacientUidLookupService,
                    pendingAppointmentsResponse.El.OwnerDocument,
                    allCals);
                // When nothing needs to be sent, the appointment is marked web-synchronized here.
                // Otherwise this method leaves it unmarked.
                if (changlogProcessor.NoChangesNeeded)
                {
                    inner.MarkAppointmentAsWebSynchronized(esAppointment.Appointment.Id);
                }
                pendingAppointmentsResponse.AddCreates(changlogProcessor.CreateEsAppointments);
                // Deletes also receive the cancel uids collected while processing requests.
                pendingAppointmentsResponse.AddDeletes(changlogProcessor.DeleteEsAppointments, pendingCancelRequests);
                pendingAppointmentsResponse.AddUpdates(changlogProcessor.UpdateEsAppointments);
            }

            XmlElement returnValue = pendingAppointmentsResponse.El;
            Trace.WriteLineIf(ssIntf.Enabled,
               $"[{ssIntf.DisplayName}]|-GetPendingAppointments|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{returnValue.OuterXml}"
                 );
            return returnValue;
        }

        /// <summary>
        /// Resolves the activity Guid from AppointmentTypeID and loads its definition. Any failure,
        /// such as an id that cannot be converted, is traced only when ssIntf is on, and null is
        /// returned. ToAppointment then receives null.
        /// </summary>
        private GlobalActivityDef[] getActivitiesForEsApp(AppointmentRequest rq) {

            GlobalActivityDef[] globalActivities = null;
            try
            {
                Guid aId = EsActivityIdHelper.GetActivityGuid(rq.AppointmentTypeID);
                globalActivities = inner.GetGlobalActivitiesByIds(new Guid[] { aId });
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                   $"ProcessAppointmentRequest - geGlobalActivityTypes exception|{e.ToString()}"
                );
            }
            return globalActivities;
        }

        /// <summary>
        /// Mutates the node it is given and returns that same node. It removes every attribute,
        /// plus the ebookingcalendarid, recommendedoperation, appointmentstatus,
        /// patient/patientaisid and objversion children, so that only the remaining data is sent
        /// out.
        /// </summary>
        private static XmlNode TidyAppointment(XmlNode rq)
        {
            ((XmlElement)rq).RemoveAllAttributes();
            foreach (string sel in new string[] { "ebookingcalendarid", "recommendedoperation", "appointmentstatus",
                        "patient/patientaisid","objversion"}) {
                foreach (XmlNode selNod in rq.SelectNodes(sel)) {
                    selNod.ParentNode.RemoveChild(selNod);
                }
            }
            return rq;
        }

        /// <summary>
        /// Round-trips the element through XmlCheckCharactersWriterProxy. With CheckCharacters set
        /// to false, the underlying writer does not throw on characters it would otherwise reject.
        /// The result is the root of a new document, so the caller's element is left untouched.
        /// </summary>
        private static XmlElement TidyInputData(XmlElement pendingAppointments)
        {
            XmlElement returnValue = null;
            //Cizozné znaky   The request produces Other_Symbol character value which is not valid Unicode scalar value as per XML 1.0 specification.
            using (MemoryStream ms = new MemoryStream())
            {
                // CloseOutput set to false keeps ms open after the writer is disposed. Disposing
                // the writer at the end of this block flushes it before the stream is read.
                using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings() { OmitXmlDeclaration = true, CloseOutput = false, CheckCharacters = false }))
                {
                    EBooking.XmlCheckCharactersWriterProxy validWriter = new EBooking.XmlCheckCharactersWriterProxy(writer);
                    pendingAppointments.WriteTo(validWriter);
                }
                XmlDocument x = new XmlDocument() { XmlResolver = null };
                // Rewinds to the start, because after writing the stream position sits at the end
                // and Load would read nothing.
                ms.Seek(0, SeekOrigin.Begin);
                x.Load(ms);
                returnValue = x.DocumentElement;
            }
            return returnValue;
        }

        /// <summary>
        /// Resolves the local calendar and appointment id for one request, then branches on status.
        /// The first branch is for active statuses on a uid transaction, the second for
        /// cancellations, and the third for active statuses without a uid transaction. The branches
        /// may create, cancel or reactivate local appointments and set rq.RecommendedDecition. Any
        /// other status leaves the decision unset.
        /// </summary>
        private void ProcessAppointmentRequest(string transId, HashSet<String> pendingCancelRequests, ActivityToActivityTypesMapping activityToActivityTypesMapping, AppointmentRequest rq)
        {

            Trace.WriteLineIf(ssIntf.Enabled,
                      $"[{ssIntf.DisplayName}]|+ProcessAppointmentRequest|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{rq.Element.OuterXml}"
                      );
            int aisUserId = this.loginInfo.AisUserId;

            // Captured before AppointmentIdAis is overwritten below, so the flag reflects whether
            // the request arrived with a local id.
            bool isUidTransaction = !string.IsNullOrWhiteSpace(rq.AppointmentIdAis);
            // The calendar id is null when no local calendar matches; later checks force a reject
            // in that case.
            rq.EbookingCalendarId = inner.AssignCalendarToEServicesCalendar(rq.EServicesCalendarId);

            bool apointmentExists;
            Guid anAppointmentId;
            bool apointmentIsOphared;
            bool apointmentIsPreConfirmed;

            Trace.WriteLineIf(ssIntf.Enabled,
                   $"[{ssIntf.DisplayName}]|GetPendingAppointments-validating request|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{rq.AppointmentUid}"
                   );

            // Looks up an existing local appointment by uid and local id. It also reports whether
            // that appointment is ophared and whether it is preconfirmed.
            apointmentExists = inner.TryLookupAppointmentId(rq.AppointmentUid, rq.AppointmentIdAis, 
                out anAppointmentId, out apointmentIsOphared, out apointmentIsPreConfirmed);
            if (apointmentExists)
            {
                // pokud se našla v rezervačním systému provedu update
                rq.AppointmentIdAis = anAppointmentId.ToString();
            }
            else if (string.IsNullOrWhiteSpace(rq.AppointmentIdAis))
            {
                // pokud se (např.) nezadal AppointmentIdAis tak to tak nechám
                // není v rezervačním systému
                // bude se vytvářet nová rezervace v db
                anAppointmentId = Guid.NewGuid();
                // A request with neither a match nor a local id gets a new Guid under which it can
                // be created. A request that has a local id but no match keeps its given id, and
                // anAppointmentId stays as the lookup set it.
                rq.AppointmentIdAis = anAppointmentId.ToString();
            }                

            // Validation runs after the ids are resolved, so the connector sees the final
            // AppointmentIdAis and calendar id.
            g2Connector.ValidApp(rq);

            // Each later check sets a decision only if none is set yet, so the first matching rule
            // wins. The order is: auto_accepted, a past start, no calendar, a collision, ophared,
            // not found, and otherwise accept. A requested appointment with no local match is
            // stored at the next step, but apointmentExists stays false, so unless an earlier rule
            // fires it is rejected at the not-found check.
            if ((rq.Appointmentstatus.Equals("auto_accepted") || rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("adjusted_requested")) && isUidTransaction)
            {
                bool intersectionExists;
                if (!apointmentExists)
                {
                    if (rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("adjusted_requested"))
                    {
                        GlobalActivityDef[] globalActivities = getActivitiesForEsApp(rq);

                        Appointment ourapp = (rq.ToAppointment(globalActivities));

                        activityToActivityTypesMapping.UpdateAppointment(ourapp, rq);
                        inner.SetAppointment(ourapp, null);
                        inner.SetEsAppointment(ourapp, rq);
                    }
                }
                if (!rq.RecommendedDecition.HasValue && rq.Appointmentstatus.Equals("auto_accepted"))
                {
                    rq.RecommendedDecition = OperationType.reject;
                    rq.RecommendedDecitionSeverity = RecommendedDecitionSeverity.Force;
                    rq.RecommendedInstitutionNote = "Neočekávaný požadavek. Při synchronizaci se neočekávají požadavky označené auto_accepted";
                }

                if (!rq.RecommendedDecition.HasValue)
                {
                    // Compares the start with the local clock. For example, a 09:00 start on
                    // today's date processed at 09:30 is force-rejected.
                    if (rq.Date.Add(rq.BeginTime) < System.DateTime.Now)
                    {
                        rq.RecommendedDecition = OperationType.reject;
                        rq.RecommendedDecitionSeverity = RecommendedDecitionSeverity.Force;
                        rq.RecommendedInstitutionNote = "Bohužel jsme nestihli reagovat";
                    }
                }
                if (!rq.RecommendedDecition.HasValue)
                {
                    if (rq.EbookingCalendarId == null)
                    {
                        rq.RecommendedDecition = OperationType.reject;
                        rq.RecommendedDecitionSeverity = RecommendedDecitionSeverity.Force;
                        rq.RecommendedInstitutionNote = "Snažíte se udělat objednávku do neexistujícího kalendáře.";
                    }
                }
                {
                    {
                        // The check runs only when a calendar is assigned; otherwise
                        // intersectionExists is false.
                        intersectionExists = rq.EbookingCalendarId.HasValue && EbookingContract.PermissionManager.IntersectionExistMinimal(this.inner,this.loginInfo,
                            new EbookingContract.PermissionManager.AppointmentIntersection(anAppointmentId, rq.EbookingCalendarId.Value, rq.Date, rq.BeginTime, rq.EndTime, false));
                    }
                }
                // Unlike the earlier rejects, a collision reject does not set the Force severity.
                if (!rq.RecommendedDecition.HasValue && intersectionExists)
                {
                    rq.RecommendedDecition = OperationType.reject;
                    rq.RecommendedInstitutionNote = "Při synchronizaci došlo ke kolizi.";
                }
                if (!rq.RecommendedDecition.HasValue && apointmentExists && apointmentIsOphared)
                {
                    if (rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("adjusted_requested"))
                    {
                        rq.RecommendedDecition = OperationType.reject;
                        rq.RecommendedInstitutionNote = "Objednávka v knize objednávek už zanikla.";
                    }
                }

                if (!rq.RecommendedDecition.HasValue && !apointmentExists)
                {
                    if (rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("adjusted_requested"))
                    {
                        rq.RecommendedDecition = OperationType.reject;
                        rq.RecommendedInstitutionNote = "Synchronizovaná objednávka v knize objednávek neexistuje.";
                    }
                }
                if (!rq.RecommendedDecition.HasValue)
                {
                    rq.RecommendedDecition = OperationType.accept;
                }
            }
            else if (rq.Appointmentstatus.Equals("cancelled") || rq.Appointmentstatus.Equals("adjusted_cancelled") || rq.Appointmentstatus.Equals("withdrawn"))
            {
                // Only an existing, non-ophared local appointment is cancelled. Every cancellation
                // request is accepted, and its uid is recorded for the delete step.
                if (apointmentExists && !apointmentIsOphared)
                {
                    inner.CancelAppointment(anAppointmentId, "CommitPendingAppointment: appointmentrequeststatus = cancelled");
                }
                rq.RecommendedDecition = OperationType.accept;
                pendingCancelRequests.Add(rq.AppointmentUid);

            }
            else if (rq.Appointmentstatus.Equals("auto_accepted") || rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("adjusted_requested"))
            {
                //Additionally requeststatus auto_accepted must perform all checks, for setting the reccomendedRecommendedOperationType. Because the AppointmentIdAis mode may not be set for such a requests.
                if (rq.EbookingCalendarId != null)
                {
                    bool intersectionExists;
                    if (apointmentExists)
                    {
                        // For auto_accepted only, an existing ophared appointment is reinstated
                        // and a preconfirmed one has its preappointment flag cleared.
                        if (apointmentIsOphared && rq.Appointmentstatus.Equals("auto_accepted"))
                        {
                            inner.UnCancelAppointment(anAppointmentId);
                        }

                        if (apointmentIsPreConfirmed && rq.Appointmentstatus.Equals("auto_accepted"))
                        {
                            inner.SetPreappointmentToFalse(anAppointmentId);
                        }
                    }
                    else
                    {
                        // When no local match exists, the appointment is created from the request
                        // under the id assigned above.
                        GlobalActivityDef[] globalActivities = getActivitiesForEsApp(rq);

                        {
                            Appointment ourapp = (rq.ToAppointment(globalActivities));

                            activityToActivityTypesMapping.UpdateAppointment(ourapp, rq);
                            inner.SetAppointment(ourapp, null);
                            inner.SetEsAppointment(ourapp, rq);
                        }
                    }
                    
                    if (!rq.RecommendedDecition.HasValue )
                    {
                        if (rq.Date.Add(rq.BeginTime) < System.DateTime.Now)
                        {
                            rq.RecommendedDecition = OperationType.reject;
                            rq.RecommendedDecitionSeverity = RecommendedDecitionSeverity.Force;
                            rq.RecommendedInstitutionNote = "Bohužel jsme nestihli reagovat";
                        }
                    }
                    if (!rq.RecommendedDecition.HasValue)
                    {
                        if (rq.EbookingCalendarId == null)
                        {
                            rq.RecommendedDecition = OperationType.reject;
                            rq.RecommendedDecitionSeverity = RecommendedDecitionSeverity.Force;
                            rq.RecommendedInstitutionNote = "Snažíte se udělat objednávku do neexistujícího kalendáře.";
                        }
                    }
                    {
                        {
                            // Safe to read .Value here, because this block runs only when
                            // EbookingCalendarId is not null.
                            intersectionExists = EbookingContract.PermissionManager.IntersectionExistMinimal(this.inner, this.loginInfo,
                                new EbookingContract.PermissionManager.AppointmentIntersection(anAppointmentId, rq.EbookingCalendarId.Value, rq.Date, rq.BeginTime, rq.EndTime, false));
                        }
                       }
                    if (!rq.RecommendedDecition.HasValue && intersectionExists)
                    {
                        rq.RecommendedDecition = OperationType.reject;
                        rq.RecommendedInstitutionNote = "Vámi zvolený termín není bohužel již dostupný.";
                    }
                    if (!rq.RecommendedDecition.HasValue && apointmentExists && apointmentIsOphared)
                    {
                        if (rq.Appointmentstatus.Equals("requested") || rq.Appointmentstatus.Equals("adjusted_requested"))
                        {
                            rq.RecommendedDecition = OperationType.reject;
                            rq.RecommendedInstitutionNote = "Objednávka v knize objednávek už zanikla.";
                        }
                    }
                    // An auto_accepted request that passes all checks gets a forced accept;
                    // requested and adjusted_requested get a plain accept.
                    if (!rq.RecommendedDecition.HasValue && rq.Appointmentstatus.Equals("auto_accepted"))
                    {
                        rq.RecommendedDecition = OperationType.accept;
                        rq.RecommendedDecitionSeverity = RecommendedDecitionSeverity.Force;

                    }

                    if (!rq.RecommendedDecition.HasValue )
                    {
                        rq.RecommendedDecition = OperationType.accept;
                    }

                }
                

            }
            // The exit trace is written only on normal completion; an exception from any call
            // above skips it.
            Trace.WriteLineIf(ssIntf.Enabled,
                   $"[{ssIntf.DisplayName}]|-ProcessAppointmentRequest|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}"
                   );
        }
    }

    /// <summary>
    /// Immutable pair of a Guid and an integer. Both fields are readonly and set only by the
    /// constructor.
    /// </summary>
    public class G2AisPatientId {
        public readonly Guid AisId;
        public readonly int Pacid;

        public G2AisPatientId(Guid aisId, int pacid)
        {
            AisId = aisId;
            Pacid = pacid;
        }
    }

}
