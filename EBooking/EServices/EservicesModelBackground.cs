/*
 * Keeps a background view model for offline e-services appointment requests in step with the
 * remote e-services channel and the local server, using Rx pipelines built in the constructor. A
 * polling pipeline fires on a timer or on throttled date changes from the parent. It asks the
 * remote channel for pending requests, passes the answer to the server, refreshes the catalog and
 * runs the create/update/delete synchro operations. A second pipeline is published and takes
 * accept/reject operations from the view and from auto-accepted requests. It calls the matching
 * remote function and commits each successful receipt to the server. Both pipelines share the
 * catalog, the core (which is shared and not owned here) and the two output subjects. Dispose
 * tears down the subscriptions and the connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using valvivex.lib;
using EsTester;
using Newtonsoft.Json.Linq;
using cz.valvivex.com.EBooking;

namespace EBooking.EServices
{
    /// <summary>
    /// Model for offline eservices.
    /// </summary>
    public class EservicesModelBackground : IDisposable, INotifyPropertyChanged, IAppointmentRequestOperation
    {
        /// <summary>
        /// Throttle window in milliseconds for date changes coming from the parent: a burst of
        /// changes closer together than 3000 ms produces one poll tick, 3000 ms after the last
        /// change.
        /// </summary>
        const int ES_SYNCHRO_DELAY = 3000;
        /// <summary>
        /// Gates every Trace.WriteLineIf in this class; the switch is named after the lower-cased
        /// class name, and its default value "1" turns it on unless configuration says otherwise.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EservicesModelBackground).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EservicesModelBackground).ToString(), "1");

        #region Properties
        /// <summary>
        /// Catalog of pending request view models; the poll pipeline rebuilds it with
        /// SynchronizeListboxCollection and the accept/reject pipeline marks entries Commited.
        /// </summary>
        AppointmentRequestCatalog appointmentRequestCatalog;
        /// <summary>
        /// Shared core passed in by the caller; Dispose only detaches the property handler and
        /// never disposes the core itself.
        /// </summary>
        EservicesModelCore core;
        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance that the constructor
        /// attached to core.PropertyChanged.
        /// </summary>
        PropertyChangedEventHandler corePropertyChanged;
        IEservicesModelCoreParent parent;
        /// <summary>
        /// Consulted by synchronizeAppointments before each synchro operation; an operation it
        /// reports as existing is only traced as a duplicate.
        /// </summary>
        SynchroOperationsCache synchroOperationsCache = new SynchroOperationsCache();

        /// <summary>
        /// Emits one plain object per receipt committed by the accept/reject pipeline.
        /// </summary>
        readonly Subject<object> pendingAppsButtonClicked = new Subject<object>();
        /// <summary>
        /// Generate clicked event about button with pending appointments click.
        /// </summary>
        public IObservable<object> PendingAppsButtonClickedObservable { get { return pendingAppsButtonClicked; } }

        /// <summary>
        /// Fed from two places: the accept/reject success handler and the poll pipeline when the
        /// server result contains calendar-linked requests.
        /// </summary>
        readonly Subject<IEnumerable<DateSegmentRef>> refreshCalenControlDates = new Subject<IEnumerable<DateSegmentRef>>();
        /// <summary>
        /// Generate dates of calendar control to refresh.
        /// </summary>
        public IObservable<IEnumerable<DateSegmentRef>> RefreshCalenControlDates { get { return refreshCalenControlDates; } }

        /// <summary>
        /// The constructor assigns the poll pipeline's single subscription to this field and to
        /// esTimerSubscription, so Dispose reaches the same handle through both.
        /// </summary>
        IDisposable GetPendingAppointmentsClickSubscription;
        IDisposable ProcessClickSubscription;
        IDisposable esTimerSubscription;
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised for UntilDateInCloud relayed from the core, and for the catalog-related
        /// properties after polls and commits.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Pro cele View
        /// <summary>
        /// Recomputed on every read; requests without a calendar id are skipped, e.g. requests on
        /// calendars A, A, B and one without a calendar yield A and B.
        /// </summary>
        public IEnumerable<Guid> AffectedEbookingCalendars { get { return AppointmentRequestOperationModels.Where(a => a.Request.EbookingCalendarId.HasValue).Select(a => a.Request.EbookingCalendarId.Value).Distinct(); } }

        public int AisUserId { get { return parent.LoginInfo.AisUserId; } }

        /// <summary>
        /// ViewModels of pending appointments
        /// </summary>
        public AppointmentRequestOperationModel[] AppointmentRequestOperationModels { get { return appointmentRequestCatalog.AppointmentRequestOperationModels; } }

        /// <summary>
        /// Returns null when no core is set; most other members here read core without such a
        /// check.
        /// </summary>
        public FlowDocument CalendarSynchroButtonTooltip => core != null ? core.CalendarSynchroButtonTooltip : null;

        public string ESButtonTooltip => core != null ? core.ESButtonTooltip : null;

        /// <summary>
        /// Collapsed, if not exists institution uid.
        /// </summary>
        public Visibility ESButtonVisibility { get { Visibility vis = Visibility.Collapsed; if (uid != null) vis = Visibility.Visible; return vis; } }

        /// <summary>
        /// Collection of occured errors in time just known.
        /// </summary>
        public IEservicesError[] EservicesErrors { get { return core.EservicesErrors; } }

        /// <summary>
        /// Record is here selected.
        /// </summary>
        public IObservable<AppointmentRequest> FocusAppoinment { get { return core.FocusAppoinment; } }

        public bool IsError { get { return core.IsError; } }

        /// <summary>
        /// True if exists pending appointments in AppointmentRequestOperationModels
        /// </summary>
        public bool IsPendingAppointment { get { return appointmentRequestCatalog.AppointmentRequestOperationModelsCount > 0; } }

        /// <summary>
        /// Val for offline E-services window - show every from server comming json
        /// </summary>
        public IObservable<string> JsonObserver { get { return cli.JsonObserver; } }

        /// <summary>
        /// Single entry point for accept/reject operations, fed by
        /// PerformAppointmentRequestOperation and by the auto-accept loop of the poll pipeline.
        /// </summary>
        readonly Subject<AppointmentRequestOperation> processObserver = new Subject<AppointmentRequestOperation>();
        /// <summary>
        /// Connection of the published accept/reject pipeline; disposing it stops remote calls for
        /// operations pushed afterwards.
        /// </summary>
        IDisposable processSuccesfulObserverConnect;

        /// <summary>
        /// Data for parent view management
        /// </summary>
        public Nullable<DateTime> UntilDateInCloud {
            // Brackets the core read with entry and exit traces; the exit trace also logs the
            // returned value.
            get {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+UntilDateInCloud|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                var result = core.UntilDateInCloud;
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-UntilDateInCloud|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
                return result;
            }
        }
        /// <summary>
        /// diferent states for UI reaction.
        /// </summary>
        public UploadedConfigurationOutOfDateStatus UploadedConfigurationOutOfDateStatus => core.UploadedConfigurationOutOfDateStatus;

        /// <summary>
        /// Data for build uri of offline E-services.
        /// </summary>
        public string VxInstitutionUid { get { return uid; } }

        int aisUserId => parent.LoginInfo.AisUserId;
        EServicesCli cli => core.Cli;
        string clientId => parent.LoginInfo.ClientId;

        /// <summary>
        /// The parent object also serves as the server that receives commits and
        /// pending-appointment requests.
        /// </summary>
        IEservicesServer server => parent;

        /// <summary>
        /// Read from the core on every access, so the visibility, the poll filter and the JSON
        /// parameters always use the core's current uid.
        /// </summary>
        string uid { get { return core.Uid; } }
        #endregion

        #region StructorConstructor
        /// <summary>
        /// The vxInstitutionUid argument is only traced; the uid actually used always comes from
        /// the core.
        /// </summary>
        public EservicesModelBackground(EservicesModelCore eservicesModelCoreShared, IEservicesModelCoreParent parent, string vxInstitutionUid = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EservicesModel|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), vxInstitutionUid));
            this.parent = parent;
            // Created before the pipelines are wired, because both subscription handlers use the
            // catalog.
            appointmentRequestCatalog = new AppointmentRequestCatalog(this);
            core = eservicesModelCoreShared;
            // Relays only UntilDateInCloud changes of the core, re-raised with this object as
            // sender.
            corePropertyChanged = (s, e) =>
            {
                if (PropertyChanged != null && e.PropertyName == nameof(core.UntilDateInCloud))
                    PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
            };
            core.PropertyChanged += corePropertyChanged;

            // Each operation is turned into a remote function name plus a JSON parameter and
            // called asynchronously. A failed call is reported to the core and becomes null. Only
            // results that are non-null, have CallResult "0" and no DpError pass the filter.
            // Publish makes the stream hot, and it does nothing until Connect at the end of the
            // constructor.
            var processSuccesfulObserver =
                this.processObserver
                .Select(appointmentRequestOperation =>
                {
                    // valid data to call json mechanism
                    var inputForCustomfunctionparameter = EsJsonConverter.GenerateAcceptRejectParameter(this.uid, appointmentRequestOperation.AppointmentReceipts);

                    // value for name of vita-X customfunction
                    string vitaXCustomfunction = null;
                    // Only accept and reject pick a function name; any other operation type keeps
                    // it null and is still passed to the call.
                    switch (appointmentRequestOperation.Operation)
                    {
                        case OperationType.accept:
                            vitaXCustomfunction = "acceptEsAppointments";
                            break;
                        case OperationType.reject:
                            vitaXCustomfunction = "rejectEsAppointments";
                            break;
                    }
                    // Carries the original operation next to the call data so the success handler
                    // can reach its receipts after the asynchronous call.
                    return new
                    {
                        AppointmentRequestOperation = appointmentRequestOperation,
                        VitaXFunction = vitaXCustomfunction,
                        InputJson = inputForCustomfunctionparameter
                    };
                }
                )
                .Do(p => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ProcessObserver.CallEservices|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), p.VitaXFunction, p.InputJson, p.AppointmentRequestOperation)))
                .SelectMany(tuple =>
                        Observable.Defer(
                        () => Observable.FromAsyncPattern<string, JObject, IStateCallCustomfunctionResult>(cli.BeginCallEservices, cli.EndCallEservices)
                            .Invoke(tuple.VitaXFunction, tuple.InputJson)
                            .Catch((Exception ex) => Observable.Return(ex)
                                            .Do(x => core.ProcessEServicesError(new EservicesErrorExceptionWrapper(x)))
                                            .Select(x => default(IStateCallCustomfunctionResult))
                            )
                            .Select(dpRes => new { AppointmentRequestOperation = tuple.AppointmentRequestOperation, StateCallCustomFunctionResult = dpRes })
                    )
                )
                .Where(oprationAndAsyncResult => oprationAndAsyncResult.StateCallCustomFunctionResult != null && "0" == oprationAndAsyncResult.StateCallCustomFunctionResult.CallResult && oprationAndAsyncResult.StateCallCustomFunctionResult.DpError == null)
                .Publish()
            ;

            // Subscribed before Connect so no successful result is missed. By Rx rules an
            // exception reaching the error handler ends this subscription, and later operations
            // are then no longer committed.
            this.ProcessClickSubscription =
                processSuccesfulObserver
                .Subscribe(
                oprationAndAsyncResult =>
                    {
                        #region for each success confirmation from vita-x call G2 eservice
                        // For each receipt the server commit happens first, then the catalog entry
                        // is marked Commited, so the notifications that follow see the new status.
                        foreach (var successAcceptApp /* přijme appointment */ in oprationAndAsyncResult.AppointmentRequestOperation.AppointmentReceipts)
                        {
                            server.CommitPendingAppointment(successAcceptApp.AppointmentUid, oprationAndAsyncResult.AppointmentRequestOperation.Operation, successAcceptApp.Element, aisUserId, Environment.MachineName, clientId);
                            appointmentRequestCatalog.UpdateAsyncStatus(successAcceptApp.AppointmentUid, AsyncStatus.Commited);


                            // zobrazeni informace na ableiste pendingAppointmentu
                            if (PropertyChanged != null)
                            {
                                // Seznam ceká na "IsPendingAppointment"
                                Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now:o}|{nameof(AppointmentRequestOperationModels)}|");
                                // Raised once per receipt, so an operation with three receipts
                                // produces three pairs of notifications.
                                PropertyChanged(this, new PropertyChangedEventArgs(nameof(AppointmentRequestOperationModels)));

                                Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now:o}|{nameof(IsPendingAppointment)}|");
                                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsPendingAppointment)));
                            }
                            // Fires once per committed receipt, not once per operation.
                            pendingAppsButtonClicked.OnNext(new object());
                        }
                        #endregion
                        #region refresh dates
                        // Keeps only receipts that are AppointmentRequest with a calendar id and
                        // removes duplicates via DateSegmentRef equality; two receipts for the
                        // same calendar and date give one segment. The query is lazy and is
                        // evaluated by the subscriber.
                        var dates = oprationAndAsyncResult.AppointmentRequestOperation.AppointmentReceipts
                            .Where(receipt => receipt is AppointmentRequest && ((AppointmentRequest)receipt).EbookingCalendarId.HasValue)
                            .Select(receipt => new DateSegmentRef(((AppointmentRequest)receipt).EbookingCalendarId.Value, ((AppointmentRequest)receipt).Date))
                            .Distinct();
                        // Emitted even when the sequence is empty, unlike the poll path, which
                        // checks the count first.
                        refreshCalenControlDates.OnNext(dates);
                        #endregion
                    },
                    ex =>
                    {
                        // Errors here go to the shared failure handler under the tag
                        // "ProcessClick".
                        valvivex.lib.ValvivexContainer.FailException(ex, "ProcessClick", new StackTrace(true), null, null);
                    }
                );

            // EservicesTimer: 
            // timer pro opakovane dotazovani serveru na pending appointment ale jen pokud existuje uid>
            Observable.Timer(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5)).SkipWhile(x => string.IsNullOrWhiteSpace(uid) || !cli.IsVitaXConnected);

            // refreshCalenControlDates z osbervable odesilaci metody jako INotifyPropertyChanged.
            var refreshDatesFromParent = this.parent.ChangedDateSegmentRefs
                .Throttle(TimeSpan.FromMilliseconds(ES_SYNCHRO_DELAY))
                .Do(change => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EsTimer.ChangedDateSegmentRefs EVENT|{DateTime.Now:o}|{String.Join<DateSegmentRef>(",", change)}"))
                .Select(dummy => -1L)
                ;
            // Merges a timer (first tick after 10 s, then every 60 s, values 0, 1, 2…) with parent
            // date changes throttled by ES_SYNCHRO_DELAY and mapped to -1, so traces can tell the
            // two sources apart. Ticks are dropped while uid is blank or the channel is
            // disconnected. The remote call and the server call each report failures to the core
            // and turn them into null, which is filtered out. SelectMany lets a call overlap the
            // next tick if it runs long.
            this.GetPendingAppointmentsClickSubscription = this.esTimerSubscription =
                Observable.Merge<long>(
                    // po deseti sekunda (na inicializaci) a po dalsich 60 sekundach.
                    // v pripade, ze jsou synchronizovany vypocty v ES, tak jsou synchronizovany i zadosti o nove PA a muze se stat, ze se nestihne precist z databaze drive
                    Observable.Timer(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(60)),
                        // nebo v pripade manualniho podnetu
                        refreshDatesFromParent
                )
                .Do(p => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EsTimer.tick|{DateTime.Now:o}|{p}"))
                .Do(p => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EsTimer.Merged|{DateTime.Now:o}|{uid}|{cli.IsVitaXConnected}|{p}"))
                .Where(x => !string.IsNullOrWhiteSpace(uid) && cli.IsVitaXConnected) // ak je vynechanie jamazat timer, tak by sa ale zrejme nespustal ani pri inicializacii, ked ma uid
                .Do(p => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|after IsVitaXConnected|{DateTime.Now:o}|{p}"))
                .Select(res => new object())
                .Do(p => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EsTimer.getPendingAppointmentRequests|{DateTime.Now:o}|{uid}"))
                .SelectMany<object, IStateCallCustomfunctionResult>(x =>
                    // po neuspesnem volani nepotrebuji JSON.
                    Observable.Defer(() =>
                        Observable.FromAsyncPattern<String, JObject, IStateCallCustomfunctionResult>(cli.BeginCallEservices, cli.EndCallEservices)
                            .Invoke("getPendingAppointmentRequests", new JObject { { "vxInstitutionUid", uid } })
                            .Catch((Exception ex) => Observable.Return(ex)
                                            .Do(e => core.ProcessEServicesError(new EservicesErrorExceptionWrapper(e)))
                                            .Select(e => default(IStateCallCustomfunctionResult))
                            )
                    )
                )
                .Where(res => res != null && res.CallResult == "0" && res.DpError == null)
                .SelectMany<IStateCallCustomfunctionResult, XmlElement>(res =>
                    Observable.FromAsyncPattern<XmlElement, int, string, string, XmlElement>(server.BeginGetPendingAppointments, server.EndGetPendingAppointments)
                    .Invoke(res.GenerateElement(), aisUserId, Environment.MachineName, clientId)
                    .Catch((Exception ex) => Observable.Return(ex)
                                            .Do(x => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|GetPendingAppointments.Catch|{DateTime.Now:o}|{x}"))
                                            .Do(x => core.ProcessEServicesError(new EservicesErrorExceptionWrapper(x)))
                                            .Select(x => default(XmlElement))
                    )
                )
                .Where(xml => xml != null)
                .Select(xml => new GetPendingAppointmentsServerResult(xml))
                .Do(srvres =>
                {
                    // Lazy distinct calendar/date pairs of the returned requests; the List only
                    // serves the emptiness check, and the lazy sequence itself is passed on.
                    var dates = srvres.GetAppointmentRequests().Where(x => x.EbookingCalendarId.HasValue).Select(x => new DateSegmentRef(x.EbookingCalendarId.Value, x.Date)).Distinct();
                    var list = new List<DateSegmentRef>(dates);
                    // Skips the emission when no returned request is linked to a calendar.
                    if (list.Count > 0)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EservicesModelCore.refreshCalenControlDates.OnNext(refreshDates)|{new StackFrame(true).ToString().Trim()}|{DateTime.Now:o}|{String.Join("^", dates)}");
                        refreshCalenControlDates.OnNext(dates);
                    }
                })
                .Subscribe(pendingAppointmentsServerResult =>
                {
                    // The catalog is synchronized before the notifications, so handlers reading
                    // the properties see the new list.
                    appointmentRequestCatalog.SynchronizeListboxCollection(pendingAppointmentsServerResult);
                    // dosetovani stavu 
                    if (PropertyChanged != null)
                    {
                        // Seznam ceká na "IsPendingAppointment"
                        Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now:o}|{nameof(IsPendingAppointment)}|");
                        // Notified in this order: IsPendingAppointment, AffectedEbookingCalendars,
                        // then AppointmentRequestOperationModels.
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsPendingAppointment)));

                        Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now:o}|{nameof(AffectedEbookingCalendars)}|");
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(AffectedEbookingCalendars)));

                        Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now:o}|{nameof(AppointmentRequestOperationModels)}|");
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(AppointmentRequestOperationModels)));
                    }

                    // Synchro operations run after the catalog update and before the auto-accept
                    // loop.
                    synchronizeAppointments(pendingAppointmentsServerResult);
                    // Each request whose status is "auto_accepted" and whose recommended decision
                    // is not reject is pushed into the accept/reject pipeline as an accept
                    // operation.
                    foreach (var appointmentOpModel in this.appointmentRequestCatalog.AppointmentRequestOperationModels)
                    {
                        if ("auto_accepted".Equals(appointmentOpModel.Request.Appointmentstatus))
                        {
                            // pokud neni doporuceno odmitnuti, je potreba predani do proxy, aby css/json provedl akci s timto PA
                            if (!OperationType.reject.Equals(appointmentOpModel.Request.RecommendedDecition))
                                this.processObserver.OnNext(appointmentOpModel.GenerateAppointmentOperation(OperationType.accept));
                        }
                    }
                }, ex =>
                {
                    // A fault whose detail type is ObjectDisposedException is only traced as the
                    // server not running; any other error goes to the failure handler. In both
                    // cases Rx ends the subscription, so polling stops for this instance.
                    var fe = ex as FaultException<ExceptionDetail>;
                    if (fe != null && string.Equals(fe.Detail.Type, "System.ObjectDisposedException"))
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|G2 server NOT RUNNING|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                        Trace.WriteLine(ex.ToString());
                    }
                    else
                    {
                        ValvivexContainer.FailException(ex, "GetPendingAppointmentsClick", new StackTrace(true), null, null);
                    }
                }, () =>
                {
                    // ukonceni komunikace s vitaX, je treba viz xaml disable pendingappointmentButton.
                });
            // Connect comes last, after both subscribers are attached; operations pushed into
            // processObserver are handled only from this point on.
            processSuccesfulObserverConnect = processSuccesfulObserver.Connect();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EservicesModel|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Synchronize cache and states of server
        /// </summary>
        /// <param name="getPendingAppointmentsServerResult"></param>
        private void synchronizeAppointments(GetPendingAppointmentsServerResult getPendingAppointmentsServerResult)
        {
            // Create, update and delete operations are processed in that order; each one is passed
            // to the core unless the cache reports it exists, in which case its input parameter is
            // traced as a duplicate.
            var create = getPendingAppointmentsServerResult.GetSynchroCreateParam;
            var update = getPendingAppointmentsServerResult.GetSynchroUpdateParam;
            
            foreach (var synchroCreateParam in getPendingAppointmentsServerResult.GetSynchroCreateParamArray)
            {
                if (!synchroOperationsCache.Exists(synchroCreateParam))
                    core.ProcessSynchroOperations(synchroCreateParam);
                else
                    Trace.WriteLine($"duplicita operation create {synchroCreateParam.GenerateInputParameter(uid)}");
            }

            // An empty update array simply skips the loop.
            if (update.Length!=0)
                foreach (var synchroUpdateParam in update)
                {
                    if (!synchroOperationsCache.Exists(synchroUpdateParam))
                        core.ProcessSynchroOperations(synchroUpdateParam);
                    else
                        Trace.WriteLine($"duplicita operation update {synchroUpdateParam.GenerateInputParameter(uid)}");
                }

            foreach (var synchroDeleteParam in getPendingAppointmentsServerResult.GetSynchroDeleteParamArray)
            {
                if (!synchroOperationsCache.Exists(synchroDeleteParam))
                    core.ProcessSynchroOperations(synchroDeleteParam);
                else
                    Trace.WriteLine($"duplicita operation delete {synchroDeleteParam.GenerateInputParameter(uid)}");
            }
        }

        /// <summary>
        /// Each member is checked for null first, so Dispose also works on a partly built instance.
        /// Subjects are not completed and the core is not disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.core != null && this.corePropertyChanged != null)
            {
                this.core.PropertyChanged -= this.corePropertyChanged;
            }

            if (this.processSuccesfulObserverConnect != null)
            {
                this.processSuccesfulObserverConnect.Dispose();
            }

            if (this.GetPendingAppointmentsClickSubscription != null)
            {
                this.GetPendingAppointmentsClickSubscription.Dispose();
            }

            if (this.ProcessClickSubscription != null)
            {
                this.ProcessClickSubscription.Dispose();
            }

            if (this.esTimerSubscription != null)
            {
                this.esTimerSubscription.Dispose();
            }
        }
        #endregion

        #region Methods pro view
        /// <summary>
        /// Forwarded to the parent unchanged.
        /// </summary>
        public void EnqueueG2OpenPatientDataRequest(string g2PatientId)
        {
            this.parent.EnqueueG2OpenPatientDataRequest(g2PatientId);
        }
        /// <summary>
        /// Forwarded to the core, which exposes the selection through FocusAppoinment.
        /// </summary>
        public void FocusSelectedAppointment(AppointmentRequest appointmentUid)
        {
            this.core.FocusSelectedAppointment(appointmentUid);
        }
        /// <summary>
        /// Queues the operation on the published pipeline; nothing happens to it unless the
        /// connection is still active.
        /// </summary>
        public void PerformAppointmentRequestOperation(AppointmentRequestOperation appointmentRequestOperation)
        {
            processObserver.OnNext(appointmentRequestOperation);
        }

        public void SynchronizeCalendarAppointmentsClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            // Does nothing when no core is set.
            core?.SynchronizeCalendarAppointmentsClick(dispatchedMessage);
        }
        public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            this.core.SynchronizeCalendarClick(dispatchedMessage);
        }
        /// <summary>
        /// Builds a parameter object with a net id, the current institution uid and a nested admin
        /// setting that sets four manual-config flags to the string "true".
        /// </summary>
        public void UnSynchronizeCalendarClick()
        {
            var jObj_VxParam_VxParsed_AdminSetting = new JObject
            {
                {"allowmanualappointmenttypeconfig","true" },
                {"allowmanualbookabletimesconfig","true" },
                {"allowmanualcalendarconfig","true" },
                {"allowmanualphysicianconfig","true" }
            };
            var jObj_VxParam_VxParsed = new JObject
            {
                  { "netid", "AIS.eServices" },
                  { "vxinstitutionuid", uid },
                  { "esadminsetting", jObj_VxParam_VxParsed_AdminSetting }
            };
        }
        #endregion

        #region Methods pro debugova testovani es canalu
        internal EsTestWindowModel CreateEsTesterModel()
        {
            // Resolves the tester executable in a subfolder next to the running process's main
            // module and passes it along with the channel's DpApi and the current uid.
            var filepath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "cgmlc\\vita-X.exe");
            return new EsTestWindowModel(cli.DpApi, filepath, uid);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Vrati PAT.107 at prijmu potvrzeni prijeti / odmitnuti s decision UID
        /// </summary>
        private XmlElement GetAppointmentXmlElement(string appointmentUid, OperationType operationType)
        {
            // Returns null when the catalog has no entry for the uid or the entry has no XML
            // element.
            XmlElement pat107Clone = null;
            if (appointmentRequestCatalog.TryGetAppointmentRequestBuilder(appointmentUid, out var affectedAppointmentData))
            {
                XmlElement pat107 = affectedAppointmentData.Request.Element;
                if (pat107 != null)
                {
                    XmlElement pec112;
                    // Uses the request element's own document so the new element can take its
                    // clones; a fresh document is only used when the element has none.
                    var pat107Xml = pat107.OwnerDocument ?? new XmlDocument();
                    pec112 = pat107Xml.CreateElement("appointment");
                    // Only child elements are deep-cloned; text, comments and the original
                    // element's attributes are not copied, and the new element is not attached to
                    // any document tree.
                    foreach (XmlNode child in pat107.ChildNodes)
                        if (child is XmlElement)
                            pec112.AppendChild(child.CloneNode(true));
                    pat107Clone = pec112;
                }
            }

            return pat107Clone;
        }
        /// <summary>
        /// Fire event for anyone changed property.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
#endregion
    }
}
