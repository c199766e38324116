/*
 * Synchronizes appointments between the local store reached through the parent and the remote G3
 * assist service. PerformCheck runs one pass: it loads calendars and fetches pending remote
 * requests. It then acts on each request according to the parent's recommendation or lists it as
 * pending, and afterwards pushes locally changed appointments out by cancelling, adjusting or
 * creating them remotely. Where a remote call precedes a commit to the parent, the commit is made
 * only if that call returned no error. Errors are collected in the response builder instead of
 * being thrown, and a configurable strategy decides how a dirty appointment's remote counterpart
 * is found.
 */
using ebooking.web.services.aisDat1;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using valvivex.lib.service;
using EBooking;
using EBooking.EServices;
using EBookingServer.g3assist;
using cz.valvivex.com.EBooking;

namespace EBookingServer.EServices
{
    public class EservicesSynchronizerJob
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EservicesSynchronizerJob).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EservicesSynchronizerJob)
                                            , "1");
        static BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(EservicesSynchronizerJob).Name.ToLowerInvariant() + "Debug", "Protokoluje Debug rozhranni " + typeof(EservicesSynchronizerJob)
                                            , "0");

        enum PendingAppointmentProcessAction
        {
            NoAction,
            Accept,
            Reject
        }

        /// <summary>
        /// Login context passed to every parent call, so all local reads and commits made by one
        /// job run under the same session.
        /// </summary>
        private ILoginInfoServerSide2 loginInfo;
        private IEservicesSynchronizerJobParent parent;
        private string transId;

        /// <summary>
        /// Only stores its dependencies. Nothing is contacted until a method is called, and none of
        /// the arguments is checked here.
        /// </summary>
        public EservicesSynchronizerJob(IEservicesSynchronizerJobParent parent, ILoginInfoServerSide2 loginInfo, IG3AssistLifeManager g3assist, string transId)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{2}]|+EservicesSynchronizerJob2|{0}|{1}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, parent, ssIntf.DisplayName));
            this.loginInfo = loginInfo;
            this.transId = transId;
            this.g3assist = g3assist;
            this.parent = parent;
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{2}]|-EservicesSynchronizerJob2|{0}|{1}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, parent, ssIntf.DisplayName));
        }

        /// <summary>
        /// Provede lookup aktivnich zadosti v G3
        /// </summary>
        /// <returns></returns>
        public EsError GetPendingAppointments(out EBooking.EServices.AppointmentRequest[] pendingAppointments)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|GetPendingAppointments|{0}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName));
            // The queue keeps the elements in document order. If the remote call fails it stays
            // empty, so the out array is empty rather than null, and the error is returned.
            Queue<EBooking.EServices.AppointmentRequest> appointments = new Queue<EBooking.EServices.AppointmentRequest>();

            XmlElement appointmentsCollection;

            EsError error = g3assist.GetPendingAppointments(out appointmentsCollection);
            if (error == null)
            {
                // Relative XPath: only appointmentrequest elements sitting directly under a
                // returnParamJson child of the returned element are read, and each one is wrapped
                // as one request.
                var ap = appointmentsCollection.SelectNodes("returnParamJson/appointmentrequest");

                foreach (XmlElement ea in ap)
                {
                    EBooking.EServices.AppointmentRequest appointment = new EBooking.EServices.AppointmentRequest(ea);
                    appointments.Enqueue(appointment);
                }
            }
            pendingAppointments = appointments.ToArray();
            // Casting to object[] makes String.Join use each request's ToString for the trace
            // line.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|GetPendingAppointments|{0}|{2}|{3}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName, error, String.Join(",", (object[])pendingAppointments)));
            return error;
        }

        /// <summary>
        /// Pokusi se provest akci nad objednavkami v G3
        /// </summary>
        /// <param name="operationType"></param>
        /// <param name="appointmentXmls"></param>
        /// <returns></returns>
        public EsError PerformAppointmentRequestOperation(OperationType operationType, EBooking.EServices.AppointmentRequest[] appointmentXmls)
        {
            // Each request is handled on its own, and the loop carries on after failures. The
            // returned error is the last non-null one, so earlier failures show up only in the
            // trace.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|+PerformAppointmentRequestOperation|{0}|{2}|{3}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName, operationType, String.Join(",", (object[])appointmentXmls)));

            EsError error = null;
            foreach (EBooking.EServices.AppointmentRequest saveAppointment in appointmentXmls)
            {
                // Requests linked to a local appointment (AppointmentIdAis parses as a Guid) may
                // also change local state; the others are only forwarded to the service.
                if (!string.IsNullOrWhiteSpace(saveAppointment.AppointmentIdAis) && Guid.TryParse(saveAppointment.AppointmentIdAis, out Guid updatedAppointmentId))
                {
                    // For still-open requests, accept marks the request "accepted" before it is
                    // sent. Cancel cancels the local appointment through the parent before the
                    // remote call and regardless of its outcome. Any other operation type is
                    // forwarded unchanged.
                    if ("requested".Equals(saveAppointment.Appointmentstatus) || "adjusted_requested".Equals(saveAppointment.Appointmentstatus))
                    {
                        switch (operationType)
                        {
                            case OperationType.accept:
                                saveAppointment.Appointmentstatus = "accepted";
                                break;
                            case OperationType.Cancel:
                                parent.CancelAppointment(loginInfo, updatedAppointmentId);
                                break;
                        }
                        EsError requestError = g3assist.PerformAppointmentRequestOperation(operationType, new EBooking.EServices.AppointmentRequest[] { saveAppointment });
                        // The local acceptance is committed only after the service reported no
                        // error, so a failed remote accept leaves the local appointment
                        // uncommitted.
                        if (requestError == null && operationType == OperationType.accept)
                            parent.CommitAcceptAppointment(loginInfo, updatedAppointmentId,  new EBooking.EServices.AppointmentRequest[] { saveAppointment });
                        // A success does not clear an earlier failure: if item 1 fails and item 2
                        // succeeds, requestError is null and item 1's error is kept.
                        error = requestError ?? error;
                    }
                    else if ("auto_accepted".Equals(saveAppointment.Appointmentstatus))
                    {
                        if(operationType == OperationType.Cancel) { 
                            parent.CancelAppointment(loginInfo, updatedAppointmentId);
                        }

                        error = g3assist.PerformAppointmentRequestOperation(operationType, new EBooking.EServices.AppointmentRequest[] { saveAppointment }) ?? error;
                    }
                    else if ("cancelled".Equals(saveAppointment.Appointmentstatus)
                      || "adjusted_cancelled".Equals(saveAppointment.Appointmentstatus)
                      || "withdrawn".Equals(saveAppointment.Appointmentstatus))
                    {
                        // Requests the other side already cancelled or withdrew are always
                        // acknowledged with accept, whatever operation the caller asked for.
                        error = g3assist.PerformAppointmentRequestOperation( OperationType.accept, new EBooking.EServices.AppointmentRequest[] { saveAppointment }) ?? error;
                    }
                }
                else if ("auto_accepted".Equals(saveAppointment.Appointmentstatus)
                         || "requested".Equals(saveAppointment.Appointmentstatus)
                         || "adjusted_requested".Equals(saveAppointment.Appointmentstatus))
                {
                    // Without a local id, only Cancel is forwarded for open requests; any other
                    // operation on them is skipped without an error.
                    if (operationType == OperationType.Cancel)
                    {
                        error = g3assist.PerformAppointmentRequestOperation(operationType, new EBooking.EServices.AppointmentRequest[] { saveAppointment }) ?? error;
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|+PerformAppointmentRequestOperation|{0}|{2}|{3}|{4}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName, operationType, String.Join(",", (object[])appointmentXmls), error));
            return error;
        }

        /// <summary>
        /// Remote service client used for every G3 call; it is also handed to DeepStrategy for its
        /// probe.
        /// </summary>
        private IG3AssistLifeManager g3assist;

        public PendingAppointmentsResponseBuilder PerformCheck()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|+PerformCheck|{0}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName));
            // The builder collects both the pending items for the caller and all errors, and it is
            // returned even when every step failed.
            var esPendingAppointments = new PendingAppointmentsResponseBuilder(loginInfo.CompName);
            try
            {
                // Calendars are loaded first because creating and adjusting dirty appointments
                // needs them. An exception here skips the whole pass and goes straight to the
                // catch block.
                Calendar[] calendars = parent.GetAllCalendars(loginInfo);
                EBooking.EServices.AppointmentRequest[] esCurrentAppointments;
                EsError error = GetPendingAppointments(out esCurrentAppointments);
                if (error == null)
                {
                    string[] currentlyPendingAppointmentIds = (from pendingAppointment in esCurrentAppointments
                                                               select ((EBooking.EServices.AppointmentReceipt)pendingAppointment).AppointmentUid).ToArray();

                    #region ProcessRequestedAppointments
                    // The parent pairs each remote request with any matching local appointment and
                    // a recommended action string.
                    AppointmentWithRecomendation[] recomendedActions = parent.GetPendingAppointments(loginInfo, esCurrentAppointments).ToArray();
                    foreach (AppointmentWithRecomendation recomendation in recomendedActions)
                    {
                        switch (recomendation.PendingAppointment.Appointmentstatus)
                        {
                            case "auto_accepted":
                                // An auto-accepted request that the parent recommends accepting is
                                // only acknowledged remotely. Any other recommendation leaves it
                                // as a pending item in the response.
                                if ("accept".Equals(recomendation.RecomendedAction))
                                {
                                    error = g3assist.PerformAppointmentRequestOperation(OperationType.accept, new EBooking.EServices.AppointmentRequest[] { recomendation.PendingAppointment });
                                    if (error != null)
                                        esPendingAppointments.AddEsErrorToResult(error);
                                    break;
                                }
                                esPendingAppointments.AddPendingAppointment(recomendation.CreatePendingAppointment());
                                break;
                            case "cancelled":
                            case "adjusted_cancelled":
                            case "withdrawn":
                                // A cancellation with no local appointment has nothing to undo
                                // locally, so it is acknowledged at once. One that still has a
                                // local appointment is listed as pending.
                                if (recomendation.Appointment == null)
                                {
                                    error = g3assist.PerformAppointmentRequestOperation(OperationType.accept, new EBooking.EServices.AppointmentRequest[] { recomendation.PendingAppointment });
                                    if (error != null)
                                        esPendingAppointments.AddEsErrorToResult(error);
                                    break;
                                }
                                esPendingAppointments.AddPendingAppointment(recomendation.CreatePendingAppointment());
                                break;
                            // Requested and any other statuses are always listed as pending and
                            // never acted on here.
                            default:
                                var requestedExistingAppointment = recomendation.CreatePendingAppointment();
                                esPendingAppointments.AddPendingAppointment(requestedExistingAppointment);
                                break;
                        }
                    }
                    #endregion
                }
                else
                {
                    // A failed fetch is recorded, but dirty appointments are still pushed out
                    // below, so outgoing changes do not depend on the incoming fetch.
                    esPendingAppointments.AddEsErrorToResult(error);
                }
                #region ProcessDirtyAppointments
                AppointmentWitchEsPatient[] dirtyAppointments = parent.GetDirtyAppointments(loginInfo).ToArray();

                ProcessDirtyAppointments(dirtyAppointments, calendars, esPendingAppointments);
                #endregion ProcessDirtyAppointments
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|PerformCheck.EX|{0}|{2}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName, esPendingAppointments?.El?.OuterXml));
                Trace.WriteLine(ex.ToString());
                // Any exception thrown after the builder exists becomes an error with code -1, the
                // exception type name as message and the full text as details. This includes the
                // one rethrown from ProcessDirtyAppointments. The method then returns normally
                // with whatever the builder already held.
                EsError ee = new EsError(-1, "", new errorObject() { errorCode=-1, errorDetails=ex.ToString(), errorMessage=ex.GetType().Name });

                esPendingAppointments.AddEsErrorToResult(ee);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|-PerformCheck|{0}|{2}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName, esPendingAppointments?.El?.OuterXml));
            return esPendingAppointments;
        }

        /// <summary>
        /// Finds and creates appointment which has to be sent to G3assist
        /// </summary>
        /// <param name="dirtyAppointment"></param>
        /// <returns>null of appointment accepted within Eservices system</returns>
        private static EBooking.EServices.AppointmentRequest GetCloudAppointment(AppointmentWitchEsPatient dirtyAppointment)
        {
            EBooking.EServices.AppointmentRequest esAppointment;
            if (dirtyAppointment.Appointment.EsAppointments != null
                && dirtyAppointment.Appointment.EsAppointments.Count > 0)
            {
                esAppointment = new EBooking.EServices.AppointmentRequest(dirtyAppointment.Appointment.EsAppointments[0]);
            }
            else
                esAppointment = null;
            return esAppointment;
        }



        private EsError AdjustAppointment(AppointmentWitchEsPatient dirtyAppointment,
                                                         Calendar[] calendars,
                                                         EBooking.EServices.AppointmentRequest esAppointment)
        {
            EsError error = null;
            // XmlResolver is null, so this scratch document resolves no external resources.
            XmlDocument dom = new XmlDocument() { XmlResolver=null };
            XmlElement updateRequest = AppointmentWitchEsPatient.GenerateChangeElement(dom, dirtyAppointment, esAppointment, calendars);
            // A null change element means there is nothing to send. The method then returns null,
            // which callers treat as success, and no local commit is made.
            if (updateRequest != null)
            {
                // The new request is derived from the update before sending, so exactly the state
                // that was sent is what gets committed locally once the service accepts the
                // change.
                EBooking.EServices.AppointmentRequest newAppointment = AppointmentWitchEsPatient.GenerateNewEsAppointment(updateRequest);
                error = g3assist.AdjustAppointment(updateRequest);
                if (error == null)
                {
                    parent.CommitAdjustAppointment(loginInfo, dirtyAppointment.Id, new EBooking.EServices.AppointmentRequest[] { newAppointment });
                }
            }
            return error;
        }

        /// <summary>
        /// vrati EsError jak na jmp_psani(...) - ze to neni null znamena chyba
        /// </summary>
        /// <param name="dirtyAppointment"></param>
        /// <param name="calendars"></param>
        /// <param name="skipNotification"></param>
        /// <returns></returns>
        private EsError CreateAppointment(AppointmentWitchEsPatient dirtyAppointment, Calendar[] calendars, bool skipNotification)
        {
            XmlDocument doc = new XmlDocument() { XmlResolver=null };
            XmlElement aElem = doc.CreateElement("appointment");

            // Fills the empty appointment element from the local appointment and calendars. That
            // element becomes the request that is both sent and, on success, committed locally as
            // accepted.
            AppointmentWitchEsPatient.CreateAppointment(doc, null, dirtyAppointment, aElem, calendars);
            EBooking.EServices.AppointmentRequest newAppointment = new EBooking.EServices.AppointmentRequest(aElem);
            var error = g3assist.CreateAppointment(newAppointment, skipNotification);
            if (error == null)
            {
                parent.CommitAcceptAppointment(loginInfo, dirtyAppointment.Id, new EBooking.EServices.AppointmentRequest[] { newAppointment });
            }
            return error;
        }

        IStrategy CreateDiffStrategy()
        {
            IStrategy strategy;
            // Only the exact lowercase value "deep" selects DeepStrategy; a missing setting or any
            // other value gives FastStrategy.
            string diffStrategyText = System.Configuration.ConfigurationManager.AppSettings["diffStrategy"];
            if ("deep".Equals(diffStrategyText))
            {
                strategy = new DeepStrategy(g3assist);
            }
            else
            {
                strategy = new FastStrategy();
            }

            return strategy;
        }

        void ProcessCanceledDirtyAppointment(AppointmentWitchEsPatient dirtyAppointment, PendingAppointmentsResponseBuilder result)
        {
            // Remote copies are cancelled first, and the local cancellation is committed only when
            // that succeeds; otherwise the error goes into the result. Without remote copies, the
            // local cancellation is committed at once.
            EBooking.EServices.AppointmentRequest[] toCancel = dirtyAppointment.GetEsAppointmentsFromDirtyAppointments();
            if (toCancel.Length > 0)
            {
                EsError error = g3assist.PerformAppointmentRequestOperation(OperationType.Cancel, toCancel);
                if (error == null)
                    parent.CommitCancelAppointment(loginInfo, dirtyAppointment.Id);
                else
                    result.AddEsErrorToResult(error);
            }
            else
            {
                parent.CommitCancelAppointment(loginInfo, dirtyAppointment.Id);
            }
        }

        void ProcessDirtyAppointments(AppointmentWitchEsPatient[] dirtyAppointments, Calendar[] calendars, PendingAppointmentsResponseBuilder result)
        {
            Exception ex = null;

            // Cancelled items run outside the try block, so an exception from one of them stops
            // the loop immediately. Failures on other items are logged and the loop continues, and
            // only the last such exception is rethrown after all items were tried.
            foreach (AppointmentWitchEsPatient dirtyAppointment in dirtyAppointments)
            {
                if (dirtyAppointment.Canceled)
                {
                    ProcessCanceledDirtyAppointment(dirtyAppointment, result);
                    continue;
                }

                // A fresh strategy, and a fresh read of the setting, is made for each dirty
                // appointment.
                IStrategy diffStrategy = CreateDiffStrategy();
                try
                {
                    ProcessExistingDirtyAppointment(dirtyAppointment, calendars, result, diffStrategy);
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("Failure during ProcessExistingDirtyAppointment {0}", dirtyAppointment));
                    Trace.WriteLine(x.ToString());
                    ex = x;
                }
            }

            if (ex != null)
            {
                throw ex;
            }
        }

        void ProcessExistingDirtyAppointment(AppointmentWitchEsPatient dirtyAppointment, Calendar[] calendars, PendingAppointmentsResponseBuilder result, IStrategy strategy)
        {
            bool isRepairNeeded;
            // Returns the remote counterpart or null. isRepairNeeded is true only when
            // DeepStrategy found a counterpart that the service rejected.
            EBooking.EServices.AppointmentRequest esAppointment = strategy.GetCloudAppointment(dirtyAppointment, out isRepairNeeded);
            if (esAppointment != null)
            {
                // A changed appointment is adjusted remotely. An unchanged one is only marked as
                // synchronized locally, without contacting the service.
                if (AppointmentWitchEsPatient.IsChanged(dirtyAppointment, esAppointment))
                {
                    EsError error = AdjustAppointment(dirtyAppointment, calendars, esAppointment);
                    if (error != null)
                    {
                        // The error is tagged with a readable description of the appointment so
                        // the caller can tell which booking failed.
                        error.RelatedAppInfo = getEsErrorRelatedAppInfo(dirtyAppointment.Appointment);
                        result.AddEsErrorToResult(error);
                    }
                }
                else
                {
                    parent.CommitWebSynchronized(loginInfo, dirtyAppointment.Id);
                }
            }
            else
            {
                // When a broken remote copy is being replaced, the creation is sent with
                // notification skipped. A first-time creation (no counterpart and no repair) is
                // sent with notification.
                bool skipNotification = isRepairNeeded;
                EsError error = CreateAppointment(dirtyAppointment, calendars, skipNotification);
                if (error != null)
                {
                    error.RelatedAppInfo = getEsErrorRelatedAppInfo(dirtyAppointment.Appointment);
                    result.AddEsErrorToResult(error);
                }
            }
        }

        /// <summary>
        /// APPID v zadanku
        /// </summary>
        /// <param name="relatedAppointment"></param>
        /// <returns></returns>
        private string getEsErrorRelatedAppInfo(cz.valvivex.com.EBooking.Appointment relatedAppointment)
        {
            // Produces "<first patient name> - <activity> <begin time>". With no patients, or a
            // null first patient, the name part is empty and the text starts with " - ".
            string relateInfo = "";
            if (relatedAppointment.Patients != null && relatedAppointment.Patients.Count > 0 && relatedAppointment.Patients[0] != null)
            {
                relateInfo = relatedAppointment.Patients[0].Name;
            }

            return relateInfo + " - " + relatedAppointment.Activity + " " + relatedAppointment.BeginDateTime;
        }





        /// <summary>
        /// Finds the remote counterpart of a dirty appointment. Null means it must be created, and
        /// the out flag tells whether that creation replaces a broken copy.
        /// </summary>
        interface IStrategy
        {
            EBooking.EServices.AppointmentRequest GetCloudAppointment(AppointmentWitchEsPatient dirtyAppointment, out bool isRepairNeeded);
        }

        /// <summary>
        /// Trusts the link stored on the local appointment without contacting the service, so it
        /// never asks for repair.
        /// </summary>
        class FastStrategy : IStrategy
        {
            public EBooking.EServices.AppointmentRequest GetCloudAppointment(AppointmentWitchEsPatient dirtyAppointment, out bool isRepairNeeded)
            {
                isRepairNeeded = false;
                return EservicesSynchronizerJob.GetCloudAppointment(dirtyAppointment);
            }
        }

        class DeepStrategy : IStrategy
        {
            IG3AssistLifeManager g3assist;
            public DeepStrategy(IG3AssistLifeManager g3assist)
            {
                this.g3assist = g3assist;
            }

            /// <summary>
            /// Probes the stored link by sending an adjustment whose new content equals the current
            /// content. If the service rejects it, the copy is treated as broken: null is returned
            /// and repair is flagged, so the caller recreates the appointment.
            /// </summary>
            public EBooking.EServices.AppointmentRequest GetCloudAppointment(AppointmentWitchEsPatient dirtyAppointment, out bool isRepairNeeded)
            {
                isRepairNeeded = false;
                EBooking.EServices.AppointmentRequest esAppointment = EservicesSynchronizerJob.GetCloudAppointment(dirtyAppointment);
                if (esAppointment != null)
                {
                    XmlElement update = GenerateChangeElement(esAppointment);
                    var error = g3assist.AdjustAppointment(update);
                    if (error != null)
                    {
                        Trace.WriteLine(string.Format("EsAppointment {0}/{1} is broken {2}", ((EBooking.EServices.AppointmentReceipt)esAppointment).AppointmentUid, ((EBooking.EServices.AppointmentReceipt)esAppointment).AppointmentIdAis, error));
                        isRepairNeeded = true;
                        esAppointment = null;
                    }
                }
                return esAppointment;
            }

            /// <summary>
            /// create an AdjustAppointment request to ensure that PatientAPI holds the same information as EService
            /// </summary>
            /// <param name="rq"></param>
            /// <returns></returns>
            private XmlElement GenerateChangeElement(EBooking.EServices.AppointmentRequest rq)
            {
                XmlDocument dom = new XmlDocument() { XmlResolver=null };
                XmlElement updateRoot = dom.CreateElement("appointmentUpdate");

                XmlElement oldelement = dom.CreateElement("appointment");
                oldelement.SetAttribute("updaterole", "old");
                updateRoot.AppendChild(oldelement);

                XmlElement app = dom.CreateElement("appointment");
                app.SetAttribute("updaterole", "new");
                updateRoot.AppendChild(app);

                // The old element receives only the identifying children (appointmentuid,
                // appointmentidais, calendarid, matched case-insensitively). The new element
                // receives every child node, including text and comments, so the update restates
                // the stored request unchanged.
                foreach (XmlNode childnode in rq.Element.ChildNodes)
                {
                    if (childnode is XmlElement)
                    {
                        switch (childnode.Name.ToLowerInvariant())
                        {
                            case "appointmentuid":
                            case "appointmentidais":
                            case "calendarid":
                                // ImportNode deep-copies the node into this document, because
                                // nodes owned by the request's document cannot be appended here
                                // directly.
                                oldelement.AppendChild(dom.ImportNode(childnode, true));
                                break;
                            default:
                                break;
                        }
                    }
                    app.AppendChild(dom.ImportNode(childnode, true));
                }

                return updateRoot;
            }
        }
    }

}
