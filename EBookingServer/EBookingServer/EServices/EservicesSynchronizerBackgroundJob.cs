/*
 * Runs a periodic background sync between local eBooking appointment databases and the e-services
 * side, and answers the callbacks a synchronizer job makes. A thread-pool timer pushes ticks into
 * a reactive subject. The subscriber lets one tick run at a time, takes the writer lock, and walks
 * the eligible AIS databases: it resolves each institution's credentials, runs a job check and
 * caches the XML result under the database id. The same writer lock keeps user-triggered
 * appointment-request operations from interleaving with that sweep. The job-parent methods each
 * open a short-lived lazy SQL connection to read dirty or pending appointments and to commit their
 * e-services state.
 */
using ebooking.web.services.aisDat1;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MSQL;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EBookingServer.g3assist;

namespace EBookingServer.EServices
{
    /// <summary>
    /// Combines four roles over shared state. It is the timer-driven sweeper. It is the external
    /// calendar synchronizer, whose notifications only push signals. It is the patient-mapping
    /// cache source. It is the parent that EservicesSynchronizerJob calls back into. Institution id
    /// and key caches, per-database results and the writer lock are shared between the timer thread
    /// and request threads, so the caches are concurrent dictionaries.
    /// </summary>
    public class EservicesSynchronizerBackgroundJob : IDisposable, IExternalCalendarSynchronizer, IEBookingCacheMapUsrAVro, IEservicesSynchronizerJobParent
    {
        const string transId = "";
        /// <summary>
        /// Milliseconds a user-triggered request operation waits for the writer lock. 120000 ms is
        /// two minutes, long enough to outlast a running background sweep.
        /// </summary>
        const int ACQUIRE_LOCK_TIMEOUT = 120000;
        /// <summary>
        /// Milliseconds a background tick waits for the writer lock. If a request operation holds
        /// it longer, AcquireWriterLock throws and the tick is logged and skipped rather than
        /// queued.
        /// </summary>
        const int ACQUIRE_PERFORMCHECKLOCK_TIMEOUT = 1000;
        /// <summary>
        /// Period of the sweep timer in seconds. The first tick fires at once, then one every 60
        /// seconds.
        /// </summary>
        const int CHECK_NEW_APPOINTMENTS_TIMEOUT_SECONDS = 60;
        /// <summary>
        /// Interface trace switch, named after the lowercased type name and enabled by default
        /// through the "1" default value. Configuration can override it.
        /// </summary>
        static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(EservicesSynchronizerBackgroundJob).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EservicesSynchronizerBackgroundJob).ToString(), "1");
        /// <summary>
        /// Verbose trace switch, named like ssIntf plus the suffix "Debug". It is off by default
        /// through the "0" default value.
        /// </summary>
        static System.Diagnostics.BooleanSwitch ssIntfDebug = new System.Diagnostics.BooleanSwitch(typeof(EservicesSynchronizerBackgroundJob).Name.ToLowerInvariant() + "Debug", "Protokoluje Debug rozhranni " + typeof(EservicesSynchronizerBackgroundJob).ToString(), "0");

        System.Threading.Timer esSynchronizerTimer;
        /// <summary>
        /// Caches the institution id resolved for each database id, so later sweeps skip the remote
        /// info call. Nothing in this class removes an entry, so an id stays cached for the
        /// object's lifetime.
        /// </summary>
        IDictionary<Guid, string> dbidVxInstitutionIdMap = new System.Collections.Concurrent.ConcurrentDictionary<Guid, string>();
        /// <summary>
        /// Despite its name, this is keyed by institution id and not by database id. It holds the
        /// institution key found remotely or through the key-file fallback.
        /// </summary>
        IDictionary<string, string> dbidVxInstitutionKeyMap = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
        /// <summary>
        /// Latest pending-appointments XML per database id, written by Synchronize and read by
        /// GetPendingAppointmentsServerResult. A database whose sweep fails or is skipped keeps its
        /// previous entry.
        /// </summary>
        IDictionary<Guid, XmlElement> getPendingAppointmentsResults = new System.Collections.Concurrent.ConcurrentDictionary<Guid, XmlElement>();
        G3AssistFactory g3AssistFactory;
        /// <summary>
        /// One instance is shared by every sweep and request, and is also passed into each created
        /// G3 assist, so a blacklisting recorded there is seen by later IsBlacklisted checks here.
        /// </summary>
        InstitutionBlacklist institutionBlacklist = new InstitutionBlacklist();
        /// <summary>
        /// Overlap guard for ticks: 0 means idle and 1 means a Synchronize is running. It is
        /// changed only through Interlocked, so two thread-pool callbacks cannot both enter.
        /// </summary>
        int isRunning = 0;
        IEservicesSynchronizerBackgroundJobParent parent;
        /// <summary>
        /// Taken only as a writer in this class. It acts as a mutex with a timeout between the
        /// background Synchronize and PerformAppointmentRequestOperation.
        /// </summary>
        ReaderWriterLock pendingAppointmentsLock;
        ISubject<long> quickUpdateNeededSubject = new Subject<long>();
        IDisposable subscription;
        ISubject<long> timerSubject = new Subject<long>();
        ISubject<long> updateNeededSubject = new Subject<long>();
        VxInstitutionKeyFileResolver vxInstitutionKeyFileResolver = new VxInstitutionKeyFileResolver();

        /// <summary>
        /// Captures the parent and builds the assist factory. The tick pipeline and timer are
        /// created only when the server life client is enabled; otherwise subscription and
        /// esSynchronizerTimer stay null and no periodic sync runs.
        /// </summary>
        public EservicesSynchronizerBackgroundJob(IEservicesSynchronizerBackgroundJobParent parent)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EservicesSynchronizerBackgroundJob|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
            this.pendingAppointmentsLock = new System.Threading.ReaderWriterLock();

            this.parent = parent;
            g3AssistFactory = new G3AssistFactory(parent);

            bool isServerLifeClientEnabled = EBookingServer.g3assist.G3AssistLifeManagerSupport.IsServerLifeClientEnabled();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|isServerLifeClientEnabled|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isServerLifeClientEnabled, Thread.CurrentThread.ManagedThreadId));

            // When this check is false, nothing ever pushes into timerSubject, so Synchronize is
            // never called from here.
            if (isServerLifeClientEnabled)
            {
                // Each tick is logged on the timer thread, then moved to the thread pool by
                // ObserveOn so the timer callback returns at once. The error and completion
                // handlers only log; after either one the subscription receives no more ticks.
                subscription = timerSubject
                    .Do((bcktick) => { Trace.WriteLine(string.Format("EservicesSynchronizerBackgroundJob.timer|{0}|{1}", bcktick, DateTime.Now.ToString("o"))); })
                    .ObserveOn(Scheduler.ThreadPool)
                    .Subscribe
                    (
                        (dummy) =>
                        {
                            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EservicesSynchronizerBackgroundJob.TICK|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
                            // Only the caller that swaps 0 for 1 runs the sweep. A tick that
                            // arrives while a sweep is still running takes the else branch and is
                            // dropped, so ticks never pile up behind a slow sweep.
                            if (Interlocked.CompareExchange(ref isRunning, 1, 0) == 0)
                            {
                                try
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EservicesSynchronizerBackgroundJob.+Synchronize|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));

                                    // Taken before the inner try so that a timeout exception skips
                                    // the release, which would otherwise fail because the lock is
                                    // not held. The outer catch logs that timeout like any other
                                    // failure.
                                    pendingAppointmentsLock.AcquireWriterLock(ACQUIRE_PERFORMCHECKLOCK_TIMEOUT);
                                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|PerformCheck.lock aquired|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
                                    try
                                    {
                                        Synchronize();
                                    }
                                    finally
                                    {
                                        pendingAppointmentsLock.ReleaseWriterLock();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EXCEPTION.Synchronize|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
                                    Trace.WriteLine(ex.ToString());
                                }
                                finally
                                {
                                    // Reset in finally so an exception or a lock timeout cannot
                                    // leave the guard stuck at 1, which would block every later
                                    // tick.
                                    var oldIsRunning = Interlocked.Exchange(ref isRunning, 0);
                                    Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+EservicesSynchronizerBackgroundJob.-Synchronize|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId, oldIsRunning));
                                }
                            }
                            else
                            {
                                // Reached when the previous sweep is still running. This tick is
                                // simply lost, and the next timer period tries again.
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|bailing out - overlap|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
                            }
                            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EservicesSynchronizerBackgroundJob.TICK|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
                        },
                        (Exception ex) => { Trace.WriteLine(string.Format("[{0}]|-EservicesSynchronizerBackgroundJob.Exception|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ex.ToString(), isRunning, Thread.CurrentThread.ManagedThreadId)); },
                        () => { Trace.WriteLine(string.Format("[{0}]|EservicesSynchronizerBackgroundJob.OnCompleted|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId)); }
                    )
                    ;

                // Due time zero fires the first tick immediately, then every
                // CHECK_NEW_APPOINTMENTS_TIMEOUT_SECONDS. The subject is passed as the timer state
                // so that the static timerProc can push into it without a reference to this
                // instance.
                esSynchronizerTimer = new System.Threading.Timer(timerProc, timerSubject, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(CHECK_NEW_APPOINTMENTS_TIMEOUT_SECONDS));
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EservicesSynchronizerBackgroundJob|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
        }

        public IG3AssistFactory G3AssistFactory { get { return this.g3AssistFactory; } }


        public string ServerVersion { get { return this.parent.ServerVersion; } }

        /// <summary>
        /// Recomputed on every read from the parent's catalog. It keeps a database only if it is
        /// not a PC DOKTOR reached over DCOM with a missing or zero net type, and if its
        /// application info lists the ebooking schema.
        /// </summary>
        altetro.DatabaseAisInfo[] aisInfos
        {
            get
            {
                Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+aisInfos.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId));

                // The DCOM filter runs first, so databases it excludes never reach the schema
                // check or its logging of their application info.
                var infos = parent
                    .DatabaseAisInfoCatalog.AisInfos
                    .Where<altetro.DatabaseAisInfo>((altetro.DatabaseAisInfo aisInfo) => { return IsPcDoktorNOTlocal(aisInfo); })
                    .Where<altetro.DatabaseAisInfo>((altetro.DatabaseAisInfo aisInfo) => { return IsEbookingModuleInitialized(aisInfo); })
                    .ToArray();

                Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+aisInfos.get|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId, infos));

                return infos;
            }
        }
        #region IExternalCalendarSynchronizer Members

        /// <summary>
        /// Every calendar notification below does no syncing itself. It only pushes -1 into a
        /// subject as a signal that an update is wanted. The appointment argument is ignored here.
        /// </summary>
        public void SetAppointment(Appointment app)
        {
            this.updateNeededSubject.OnNext(-1);
        }

        /// <summary>
        /// Cancellation and the flag changes below use the quick-update subject, while
        /// SetAppointment and pending-list changes use the ordinary update subject.
        /// </summary>
        public void CancelAppointment(Guid appId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CancelAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId, appId));
            this.quickUpdateNeededSubject.OnNext(-1);
        }

        public void SetPreappointmentToFalse(Appointment app)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SetPreappointmentToFalse|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId, app.Id));
            this.quickUpdateNeededSubject.OnNext(-1);
        }

        public void UnCancelAppointment(Appointment app)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|UnCancelAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId, app.Id));
            this.quickUpdateNeededSubject.OnNext(-1);
        }

        #endregion
        #region IEBookingCacheMapUsrAVro Members

        /// <summary>
        /// Maps one full patient AIS id to its e-services patient. It returns null when no database
        /// id can be extracted from the id, or when the mapping result has no entry for that id.
        /// </summary>
        EBooking.EServices.EsAbstractPatient IEBookingCacheMapUsrAVro.GetMapUrsAV(string patientaisidFull)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+IEBookingCacheMapUsrAVro.GetMapUrsAV|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patientaisidFull));

            EBooking.EServices.EsAbstractPatient patient = null;
            // The database id is embedded in the full patient id. It selects the connection
            // moniker, the login info and the G2 interface used below.
            Guid? dbid = EBooking.DataToolbox.ExtractDbidFromComplexUId(patientaisidFull);
            if (dbid.HasValue)
            {
                Guid dbidValue = dbid.Value;
                valvivex.lib.service.ILoginInfoServerSide2 loginInfo = this.GetLoginInfoByDbId(dbidValue);
                // The lazy connection and the G2 interface live only for this one lookup, and both
                // are disposed by the using blocks even if mapping throws.
                using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(this.parent.Server, getMoniker(dbidValue), transId, this.parent.Cache))
                {
                    using (IG2Interface2 g2c = parent.G2ConnectorFactory.CreateG2Interface(this.parent.DatabaseAisInfoCatalog.GetDatabaseAisInfoByDbId(dbidValue)))
                    {
                        EBooking.G2ConnectorAdaptor g2ConnectorAdaptor = new EBooking.G2ConnectorAdaptor(dbidValue, g2c, this.parent.G2ServerCapabilities);
                        // A single-element batch. TryGetValue leaves patient null when the
                        // connector returns no entry for this id.
                        g2ConnectorAdaptor.MapUsrAV(new string[] { patientaisidFull }, loginInfo).TryGetValue(patientaisidFull, out patient);
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+IEBookingCacheMapUsrAVro.GetMapUrsAV|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patientaisidFull, patient));
            return patient;
        }

        /// <summary>
        /// Tears down in dependency order: stop receiving ticks first, then stop the timer, then
        /// release the assist factory. Each step has its own try so that one failure is logged and
        /// does not skip the rest. Fields are nulled so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (subscription != null)
                {
                    subscription.Dispose();
                    subscription = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            try
            {
                if (esSynchronizerTimer != null)
                {
                    esSynchronizerTimer.Dispose();
                    esSynchronizerTimer = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            try
            {
                if (g3AssistFactory != null)
                {
                    g3AssistFactory.Dispose();
                    g3AssistFactory = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Builds a server-side login for a database by resolving the configuration from the
        /// container and looking up that database's AIS info. It returns null when the database is
        /// unknown, and callers pass that null on unchanged.
        /// </summary>
        valvivex.lib.service.ILoginInfoServerSide2 GetLoginInfoByDbId(Guid dbid)
        {
            valvivex.lib.IEvroVioConfig2 config = new valvivex.lib.ValvivexContainer().Resolve<valvivex.lib.IEvroVioConfig2>();
            valvivex.lib.IDatabaseAisInfo aisInfo = new valvivex.servercore.AisSubscribers().GetDatabaseAisInfoByDbId(config, dbid);

            valvivex.lib.service.ILoginInfoServerSide2 li = null;
            if (aisInfo != null)
                li = new LoginInfo(dbid, -2, null, System.Environment.MachineName, string.Empty, string.Empty, string.Empty, aisInfo.AisType, aisInfo.AisUrl.ToString());
            else
                li = null;
            return li;
        }
        static private string getMoniker(Guid dbid)
        {
            return DatabaseAisInfoCatalog.GetMoniker(dbid);
        }
        /// <summary>
        /// A database qualifies only if its application info XML has a schema element named
        /// ebooking under /aisDb/schemas. Otherwise it is logged, with the full XML when tracing is
        /// on, and skipped.
        /// </summary>
        static bool IsEbookingModuleInitialized(altetro.DatabaseAisInfo aisInfo)
        {
            bool ret = aisInfo.ApplicationInfo.SelectSingleNode("/aisDb/schemas/schema[@name='ebooking']") != null;
            if (!ret)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SKIPPING SCHEMA FOR eBOOKING NOT initialized|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId, aisInfo));
                Trace.WriteLineIf(ssIntf.Enabled, aisInfo.ApplicationInfo.OuterXml);
            }
            return ret;
        }
        /// <summary>
        /// Returns false only for a PCDOKTOR database whose AIS URL scheme is dcom while the net
        /// type is missing or 0. Every other AIS type or scheme passes.
        /// </summary>
        static bool IsPcDoktorNOTlocal(altetro.DatabaseAisInfo aisInfo)
        {
            bool ret = true;
            if (aisInfo.AisType == "PCDOKTOR" && aisInfo.AisUrl.Scheme == "dcom")
            {
                int? pcDoktorNetType = EBookingServer.PCDR.PcdrProductDeployHelper.GetPcDoktorNetType();
                // A null net type is treated the same as 0. For example, a DCOM PCDOKTOR with net
                // type 2 is kept, while one with no net type is skipped.
                if (!pcDoktorNetType.HasValue || pcDoktorNetType.Value == 0)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SKIPPING PC DOKTOR - DCOM ! NetType = 0 |{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId, pcDoktorNetType, aisInfo));
                    ret = false;
                }
            }
            return ret;
        }
        /// <summary>
        /// Timer callback on a thread-pool thread. It pushes 0 into the subject passed as state and
        /// logs, rather than rethrows, any exception, so a failing observer cannot crash the timer
        /// thread.
        /// </summary>
        private static void timerProc(object state)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+timerProc|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId));
            try
            {
                ((IObserver<long>)state).OnNext(0);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-timerProc|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId));
            }
        }

        /// <summary>
        /// Resolves the institution id and key for a database. It prefers the cached maps, then the
        /// connector's e-services info, and for the key finally the key file. It returns true only
        /// when both values are non-blank. A freshly fetched info object is reused for the key so
        /// that the remote call is made at most once per resolution.
        /// </summary>
        private bool ResolveEsLogin(Guid dbid, EBooking.EServices.IG2Connector g2ConnectorAdaptor, out string vxInstitutionId, out string vxInstitutionKey)
        {
            vxInstitutionId = null;
            vxInstitutionKey = null;
            cz.valvivex.com.EBooking.EServicesInfo eServicesInfo = null;
            // On a cache miss the info call is not guarded here, so a connector failure propagates
            // to the caller's own catch.
            if (!dbidVxInstitutionIdMap.TryGetValue(dbid, out vxInstitutionId))
            {
                // A blank institution id is not cached, so the next resolution asks the connector
                // again.
                eServicesInfo = g2ConnectorAdaptor.GetEServicesInfoWithKey();
                if (eServicesInfo != null && !string.IsNullOrWhiteSpace(eServicesInfo.VxInstitutionId))
                {
                    vxInstitutionId = eServicesInfo.VxInstitutionId;
                    dbidVxInstitutionIdMap[dbid] = vxInstitutionId;
                    if (!string.IsNullOrWhiteSpace(eServicesInfo.VxInstitutionKey))
                    {
                        vxInstitutionKey = eServicesInfo.VxInstitutionKey;
                        dbidVxInstitutionKeyMap[vxInstitutionId] = eServicesInfo.VxInstitutionKey;
                    }
                }
            }

            // Even when the id came from the cache, the key may still be missing, for example
            // because the first fetch returned an id with a blank key.
            if (!string.IsNullOrWhiteSpace(vxInstitutionId))
            {
                if (!dbidVxInstitutionKeyMap.TryGetValue(vxInstitutionId, out vxInstitutionKey))
                {
                    // Skipped when the info was already fetched above during this call. That fetch
                    // had no usable key, so asking again would return the same.
                    if (eServicesInfo == null)
                    {
                        // A disposed connector is treated as no key and falls through to the
                        // key-file lookup instead of failing the resolution.
                        try
                        {
                            eServicesInfo = g2ConnectorAdaptor.GetEServicesInfoWithKey();
                        }
                        catch (ObjectDisposedException)
                        {
                            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Selhalo získání klíče a AISu, provedu fallback na .key file|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), vxInstitutionId));
                            vxInstitutionKey = null;
                        }
                        if (eServicesInfo != null && !string.IsNullOrWhiteSpace(eServicesInfo.VxInstitutionKey))
                        {
                            vxInstitutionKey = eServicesInfo.VxInstitutionKey;
                            dbidVxInstitutionKeyMap[vxInstitutionId] = vxInstitutionKey;
                        }
                    }

                    // Last resort: a key file resolved by institution id. A key found there is
                    // cached, so the file is not read again for this institution.
                    if (string.IsNullOrWhiteSpace(vxInstitutionKey) && vxInstitutionKeyFileResolver.TryResolve(vxInstitutionId, out vxInstitutionKey))
                    {
                        dbidVxInstitutionKeyMap[vxInstitutionId] = vxInstitutionKey;
                    }
                }
            }
            // For example, id found and key found only in the key file gives true; id found but no
            // key anywhere gives false, and the caller skips the database.
            return !string.IsNullOrWhiteSpace(vxInstitutionId) && !string.IsNullOrWhiteSpace(vxInstitutionKey);
        }
        /// <summary>
        /// One sweep over the filtered databases. It runs only under the writer lock taken by the
        /// tick handler.
        /// </summary>
        void Synchronize()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Synchronize|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            // aisInfos is evaluated once here, so catalog changes made during the sweep apply from
            // the next tick.
            foreach (var aisInfo in aisInfos)
            {
                // Per-database try, so that one failing database is logged and the loop moves on
                // to the next one.
                try
                {
                    // The life client is checked per database too, so the global flag that enabled
                    // the timer is not enough on its own to sync a given database.
                    if (EBookingServer.g3assist.G3AssistLifeManagerSupport.IsServerLifeClientEnabled(aisInfo.Dbid))
                    {
                        Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+Synchronize.Iterace|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
                        var dbid = aisInfo.Dbid;
                        var loginInfo = GetLoginInfoByDbId(dbid) as valvivex.lib.service.ILoginInfoServerSide2;
                        using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(dbid), transId, this.parent.Cache))
                        {
                            using (IG2Interface2 g2c = this.parent.G2ConnectorFactory.CreateG2Interface(this.parent.DatabaseAisInfoCatalog.GetDatabaseAisInfoByDbId(dbid)))
                            {
                                var g2ConnectorAdaptor = new EBooking.G2ConnectorAdaptor(dbid, g2c, parent.G2ServerCapabilities);

                                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                                // When e-services are off for this database, nothing is resolved
                                // or checked, and any result cached earlier for it stays in place.
                                if (!dme.EServicesIsOff())
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|eServices is 'on'|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));

                                    dme.DelayedG2ChangeNotifier = this.parent.DelayedG2ChangeNotifier;

                                    string vxInstitutionId;
                                    string vxInstitutionKey;

                                    // DataManagerSuperior is what ResolveEsLogin receives as its
                                    // connector, so institution info is read through it rather
                                    // than through the raw adaptor.
                                    DataManagerSuperior dataManagerSuperior = new DataManagerSuperior(g2ConnectorAdaptor, this.parent.Cache, loginInfo as valvivex.lib.service.ILoginInfoServerSide2, dme);

                                    // An unresolved id or key only logs. No result is stored, so a
                                    // reader sees the previous entry or null.
                                    if (ResolveEsLogin(dbid, dataManagerSuperior, out vxInstitutionId, out vxInstitutionKey))
                                    {                                        
                                        Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|resolved vxInstitutionId|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo, vxInstitutionId));                                        
                                        // Blacklisted institutions do not reach the G3 assist.
                                        // They get a synthetic error result instead.
                                        if (!this.institutionBlacklist.IsBlacklisted(vxInstitutionId))
                                        {
                                            var esServer = new EBooking.EServices.EServicesServerImpl(loginInfo as valvivex.lib.service.ILoginInfoServerSide2, dme, dataManagerSuperior);

                                            // The assist is created per database and per sweep and
                                            // is disposed when the check ends. It receives the
                                            // shared blacklist.
                                            using (IG3AssistLifeManager g3assist = this.G3AssistFactory.CreateG3assist(transId, vxInstitutionId, vxInstitutionKey, institutionBlacklist))
                                            {
                                                var esJob = new EservicesSynchronizerJob(this, loginInfo, g3assist, transId);

                                                // PerformCheck drives the job, which calls back into
                                                // the IEservicesSynchronizerJobParent methods of
                                                // this class for calendars, dirty and pending
                                                // appointments and commits.
                                                PendingAppointmentsResponseBuilder pendingAppointmentsResponse = esJob.PerformCheck();
                                                // A null response or a response with no element
                                                // leaves any earlier stored result unchanged.
                                                if (pendingAppointmentsResponse != null && pendingAppointmentsResponse.El != null)
                                                {
                                                    // The element is deep-copied into a fresh document
                                                    // with no resolver, so the stored result no longer
                                                    // depends on the builder's document.
                                                    XmlDocument document = new XmlDocument();
                                                    document.XmlResolver = null;
                                                    getPendingAppointmentsResults[dbid] = document.ImportNode(pendingAppointmentsResponse.El, true) as XmlElement;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Builds the same response shape that PerformCheck
                                            // would produce, carrying only the error, so readers
                                            // of the result can treat a blacklisted institution
                                            // like any other outcome.
                                            PendingAppointmentsResponseBuilder result = new PendingAppointmentsResponseBuilder(loginInfo.CompName);

                                            // A fixed error with code 410 and the details text
                                            // "terminated", returned in place of pending
                                            // appointments for a blacklisted institution.
                                            EsError err = new EsError(-1, "loginInstitution", new errorObject() { errorCode = 410, errorDetails = "terminated", errorMessage = "Instituce je ukončena" });
                                            XmlDocument document = new XmlDocument();
                                            document.XmlResolver = null;
                                            result.AddEsErrorToResult(err);
                                            getPendingAppointmentsResults[dbid] = document.ImportNode(result.El, true) as XmlElement;
                                        }
                                    }
                                    else
                                    {
                                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|NOT resolved vxInstitutionId|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
                                    }
                                }
                                else
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|eServices is 'off'|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
                                }

                            }
                        }
                        Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-Synchronize.Iterace|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
                    }
                }
                catch (Exception ex)
                {
                    // The log records which database failed; the exception text follows on its own
                    // line.
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EXCEPTION.Synchronize.iterace|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
                    Trace.WriteLine(ex.ToString());
                }
                Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-Synchronize|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            }
        }

        /// <summary>
        /// Returns the last XML stored by Synchronize for the database id, or null if no sweep has
        /// stored one yet.
        /// </summary>
        public XmlElement GetPendingAppointmentsServerResult(Guid aisDbId)
        {
            XmlElement ret;
            if (!getPendingAppointmentsResults.TryGetValue(aisDbId, out ret))
            {
                ret = null;
            }
            return ret;
        }

        #region IEservicesSynchronizerJobParent Members

        /// <summary>
        /// Maps patient ids to e-services patients in batches. A batch is flushed when the buffer
        /// already holds more than 10 ids and another arrives. For example, with 25 ids the calls
        /// carry 11, 11 and 3 ids. Later batches overwrite earlier entries with the same key. Empty
        /// input makes no call and returns an empty dictionary.
        /// </summary>
        Dictionary<string, EBooking.EServices.EsAbstractPatient> MapUsrAV(EBooking.G2ConnectorAdaptor g2ConnectorAdaptor, IEnumerable<string> patientIds, ILoginInfo loginInfo)
        {
            Dictionary<string, EBooking.EServices.EsAbstractPatient> pats = new Dictionary<string, EBooking.EServices.EsAbstractPatient>();
            Queue<string> buffer = new Queue<string>();
            foreach (var patId in patientIds)
            {
                // The flush happens before the current id is enqueued, so the id that triggers it
                // starts the next batch.
                if (buffer.Count > 10)
                {
                    var p = g2ConnectorAdaptor.MapUsrAV(buffer, loginInfo);
                    buffer.Clear();
                    foreach (var kvp in p)
                    {
                        pats[kvp.Key] = kvp.Value;
                    }
                    buffer.Enqueue(patId);
                }
                else
                {
                    buffer.Enqueue(patId);
                }
            }
            // Sends the remaining ids, between 1 and 11 of them, once the input is exhausted.
            if (buffer.Count > 0)
            {
                var p = g2ConnectorAdaptor.MapUsrAV(buffer, loginInfo);
                buffer.Clear();

                foreach (var kvp in p)
                {
                    pats[kvp.Key] = kvp.Value;
                }
            }
            return pats;
        }

        /// <summary>
        /// Marks a cancellation as committed on the e-services side. It clears the stored requests
        /// with an empty array and then flags the appointment as web-synchronized, in that order,
        /// on a connection used only for this call.
        /// </summary>
        void IEservicesSynchronizerJobParent.CommitCancelAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.CommitCancelAppointment|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id));

            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                dme.UpdateEsAppointment(id, new EBooking.EServices.AppointmentRequest[0]);
                dme.MarkAppointmentAsWebSynchronized(id);
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-IEservicesSynchronizerJobParent.CommitCancelAppointment|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id));
        }

        /// <summary>
        /// Cancels the appointment locally with a fixed reason, then clears its stored requests and
        /// marks it synchronized, so the next dirty scan no longer returns it.
        /// </summary>
        void IEservicesSynchronizerJobParent.CancelAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, Guid id)
        {
            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                dme.CancelAppointment(id, "eservices smazano");
                dme.UpdateEsAppointment(id, new EBooking.EServices.AppointmentRequest[0]);
                dme.MarkAppointmentAsWebSynchronized(id);
            }
        }

        /// <summary>
        /// Stores the adjusted request list for the appointment and marks it synchronized. The
        /// pre-appointment flag is left as it is, unlike in CommitAcceptAppointment.
        /// </summary>
        void IEservicesSynchronizerJobParent.CommitAdjustAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, Guid id, AppointmentRequest[] appointmentXml)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.CommitAdjustAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id, string.Join<EBooking.EServices.AppointmentRequest>("$", appointmentXml)));

            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                dme.UpdateEsAppointment(id, appointmentXml);
                dme.MarkAppointmentAsWebSynchronized(id);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-IEservicesSynchronizerJobParent.CommitAdjustAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id, string.Join<EBooking.EServices.AppointmentRequest>("$", appointmentXml)));
        }
        /// <summary>
        /// Only clears the dirty state; the stored e-services requests are left unchanged.
        /// </summary>
        void IEservicesSynchronizerJobParent.CommitWebSynchronized(ILoginInfoServerSide2 loginInfo, Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.CommitWebSynchronized|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id));

            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                dme.MarkAppointmentAsWebSynchronized(id);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-IEservicesSynchronizerJobParent.CommitWebSynchronized|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id));
        }

        /// <summary>
        /// Accepting stores the requests, turns the pre-appointment into a regular appointment, and
        /// only then marks it synchronized.
        /// </summary>
        void IEservicesSynchronizerJobParent.CommitAcceptAppointment(ILoginInfoServerSide2 loginInfo, Guid id, AppointmentRequest[] appointmentXml)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.CommitAcceptAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id, string.Join<EBooking.EServices.AppointmentRequest>("$", appointmentXml)));

            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                dme.UpdateEsAppointment(id, appointmentXml);
                dme.SetPreappointmentToFalse(id);
                dme.MarkAppointmentAsWebSynchronized(id);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-IEservicesSynchronizerJobParent.CommitAcceptAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, id, string.Join<EBooking.EServices.AppointmentRequest>("$", appointmentXml)));
        }

        /// <summary>
        /// Builds a data manager wired to the parent's external calendar synchronizer and delayed
        /// change notifier, so writes made through it raise the usual change notifications.
        /// </summary>
        static EBooking.DataManagerServerImpl createIDataManagerServer(IEservicesSynchronizerBackgroundJobParent parent, SqlDatabaseConnectionLazy con, ILoginInfoServerSide2 loginInfo)
        {
            EBooking.DataManagerServerImpl ret = new EBooking.DataManagerServerImpl(loginInfo, con, parent.Cache, parent.ExternalCalendarSynchronizer);
            ret.DelayedG2ChangeNotifier = parent.DelayedG2ChangeNotifier;
            return ret;
        }

        /// <summary>
        /// Reads all calendars of the login's database. The connection closes before the count is
        /// logged.
        /// </summary>
        cz.valvivex.com.EBooking.Calendar[] IEservicesSynchronizerJobParent.GetAllCalendars(valvivex.lib.service.ILoginInfoServerSide2 loginInfo)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.GetAllCalendars|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo));
            cz.valvivex.com.EBooking.Calendar[] cals;
            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                cals = dme.GetAllCalendars();
            }

            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.GetAllCalendars|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, cals.Length));
            return cals;
        }

        /// <summary>
        /// Returns the e-services-dirty appointments that are not pre-appointments, each paired
        /// with the e-services patient mapped for its first patient. The patient is null when no
        /// mapping exists.
        /// </summary>
        AppointmentWitchEsPatient[] IEservicesSynchronizerJobParent.GetDirtyAppointments(valvivex.lib.service.ILoginInfoServerSide2 loginInfo)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.GetDirtyAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo));
            Queue<AppointmentWitchEsPatient> result = new Queue<AppointmentWitchEsPatient>();

            AppointmentWitchEsPatient[] arr;

            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                cz.valvivex.com.EBooking.Appointment[] dirtyAppointments = dme.GetEsDirtyAppointments();
                using (IG2Interface2 g2Interface = parent.G2ConnectorFactory.CreateG2Interface(this.parent.DatabaseAisInfoCatalog.GetDatabaseAisInfoByDbId(loginInfo.AisDbId)))
                {
                    EBooking.G2ConnectorAdaptor g2ConnectorAdaptor = new EBooking.G2ConnectorAdaptor(loginInfo.AisDbId, g2Interface, parent.G2ServerCapabilities);
                    // Only patient ids that parse as integers take part. They are turned into full
                    // ids for this database and de-duplicated, so a patient shared by many
                    // appointments is mapped once.
                    string[] esPatIds = GetPatientIdsFromAppointments(dirtyAppointments).Select(pacid => EBooking.DataToolbox.CreateFullPacid(loginInfo.AisDbId, pacid)).Distinct().ToArray();
                    Dictionary<string, EBooking.EServices.EsAbstractPatient> esPatients = MapUsrAV(g2ConnectorAdaptor, esPatIds, loginInfo);
                    // Patients were mapped for all dirty appointments, including pre-appointments,
                    // but only non-pre-appointments are returned.
                    foreach (var dirtyAppointment in dirtyAppointments)
                    {
                        if (dirtyAppointment.PreAppointment == false)
                        {
                            // Looks up only the appointment's first patient; any further patients
                            // are not paired.
                            EBooking.EServices.EsAbstractPatient esPatient = LookupPatient(dirtyAppointment, esPatients, loginInfo.AisDbId);

                            AppointmentWitchEsPatient awp = new AppointmentWitchEsPatient(dirtyAppointment, esPatient);
                            result.Enqueue(awp);
                        }
                    }
                }
            }
            arr = result.ToArray();
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-IEservicesSynchronizerJobParent.GetDirtyAppointments|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, string.Join<AppointmentWitchEsPatient>("$", arr)));
            return arr;
        }

        /// <summary>
        /// Returns the ids of pre-appointments whose stored e-services request uid is missing from
        /// the current pending list. Pre-appointments with no stored request are never returned.
        /// For example, with pending uids A and B, a pre-appointment holding uid C is returned and
        /// one holding A is kept.
        /// </summary>
        private static System.Guid[] FindOpharedPreAppointments(cz.valvivex.com.EBooking.Appointment[] preAppointments, EBooking.EServices.AppointmentRequest[] pendingAppointments)
        {
            Queue<System.Guid> preAppointmentIds = new Queue<Guid>();
            // ToDictionary throws on a duplicate or null AppointmentUid, which aborts the whole
            // pending-appointments call.
            Dictionary<String, EBooking.EServices.AppointmentRequest> pendingAppointmentsMap = pendingAppointments.ToDictionary(rq => rq.AppointmentUid);

            foreach (var preApp in preAppointments)
            {
                bool isOphared = false;
                if (preApp.EsAppointmentRequest != null)
                {
                    EBooking.EServices.AppointmentRequest esPreApp = new AppointmentRequest(preApp.EsAppointmentRequest);
                    if (!pendingAppointmentsMap.ContainsKey(esPreApp.AppointmentUid))
                    {
                        isOphared = true;
                    }
                }
                if (isOphared)
                {
                    preAppointmentIds.Enqueue(preApp.Id);
                }
            }
            return preAppointmentIds.ToArray();
        }

        /// <summary>
        /// Reconciles the pending e-services requests with the local database. It first cancels
        /// orphaned pre-appointments, then finds or creates a local appointment for each request
        /// and adjusts its state to the request status. It returns one validated recommendation per
        /// request, in input order.
        /// </summary>
        AppointmentWithRecomendation[] IEservicesSynchronizerJobParent.GetPendingAppointments(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, EBooking.EServices.AppointmentRequest[] pendingAppointments)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+IEservicesSynchronizerJobParent.GetPendingAppointments|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, string.Join<EBooking.EServices.AppointmentRequest>("$", pendingAppointments)));
            Queue<AppointmentWithRecomendation> result = new Queue<AppointmentWithRecomendation>();


            AppointmentWithRecomendation[] arr;

            using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(loginInfo.AisDbId), transId, this.parent.Cache))
            {
                using (IG2Interface2 g2Interface = parent.G2ConnectorFactory.CreateG2Interface(this.parent.DatabaseAisInfoCatalog.GetDatabaseAisInfoByDbId(loginInfo.AisDbId)))
                {
                    EBooking.G2ConnectorAdaptor g2ConnectorAdaptor = new EBooking.G2ConnectorAdaptor(loginInfo.AisDbId, g2Interface, parent.G2ServerCapabilities);
                    EBooking.DataManagerServerImpl dme = createIDataManagerServer(parent, con, loginInfo);
                    // Orphans are cancelled before the requests are matched, so a stale
                    // pre-appointment is not also picked up below.
                    var preAppointments = dme.GetPreAppointments();
                    foreach (var id in FindOpharedPreAppointments(preAppointments, pendingAppointments))
                    {
                        dme.CancelAppointment(id, "es ophared");
                    }

                    // Only requests without an AIS id need a uid lookup. They are resolved in one
                    // query instead of one per request.
                    string[] esAppointmentUids = pendingAppointments.Where(rq => String.IsNullOrWhiteSpace(rq.AppointmentIdAis))
                                                                    .Select(rq => rq.AppointmentUid)
                                                                    .ToArray();
                    IDictionary<string, Guid> aisIdsOfEsAppIds = dme.GetAppointmentsByEs(esAppointmentUids);


                    WHDataManagerServerImpl mg = new WHDataManagerServerImpl(dme, this.parent);
                    // Global activities are loaded once and passed to every appointment built from
                    // a request.
                    cz.valvivex.com.EBooking.GlobalActivityDef[] mgActivities = mg.GetGlobalActivities();
                    foreach (var esApp in pendingAppointments)
                    {
                        // Validation runs against G2 for every request, whether or not a local
                        // appointment exists, and its result goes into the returned
                        // recommendation.
                        ValidAppResponse validResult = g2ConnectorAdaptor.ValidApp2(loginInfo, esApp);
                        Appointment dbApp = null;
                        Guid aisIdOfEsAppId;
                        // An AIS id that parses as a Guid wins. Otherwise the uid map is tried,
                        // but that map holds only uids of requests whose AIS id was blank.
                        if ((!String.IsNullOrWhiteSpace(esApp.AppointmentIdAis) && Guid.TryParse(esApp.AppointmentIdAis, out aisIdOfEsAppId)) || aisIdsOfEsAppIds.TryGetValue(esApp.AppointmentUid, out aisIdOfEsAppId))
                        {
                            dbApp = dme.GetAppointmentById(aisIdOfEsAppId);
                        }
                        // No local appointment exists. Open statuses create one. Cancelled or
                        // unknown statuses create nothing and leave dbApp null in the result.
                        if (dbApp == null)
                        {
                            switch (esApp.Appointmentstatus)
                            {
                                case "requested":
                                case "accepted":
                                case "orphaned":
                                case "adjusted_requested":
                                    {
                                        Guid EsCalendarId;
                                        // An unparseable calendar id leaves the switch without
                                        // creating anything, and dbApp stays null.
                                        if (!Guid.TryParse(esApp.EServicesCalendarId, out EsCalendarId))
                                        {
                                            break;
                                        }
                                        var es = AppointmentWithRecomendation.BuildEsAppointment(esApp, validResult, EsCalendarId, mgActivities);
                                        dbApp = es.Appointment;
                                        dme.SetAppointment(dbApp, null);
                                    }
                                    break;
                                // Auto-accepted requests are created and immediately recorded as a
                                // pending request marked synchronized, so they do not show up as
                                // dirty afterwards.
                                case "auto_accepted":
                                    {
                                        Guid EsCalendarId;
                                        if (!Guid.TryParse(esApp.EServicesCalendarId, out EsCalendarId))
                                        {
                                            break;
                                        }

                                        var es = AppointmentWithRecomendation.BuildEsAppointment(esApp, validResult, EsCalendarId, mgActivities);
                                        dbApp = es.Appointment;
                                        dme.SetAppointment(dbApp, null);
                                        var pendingApp = es.CreatePendingAppointment();

                                        dme.UpdateEsAppointment(dbApp.Id, new AppointmentRequest[] { pendingApp });
                                        dme.MarkAppointmentAsWebSynchronized(dbApp.Id);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // An existing local appointment is brought in line with the request
                            // status. A status already matching the local flag causes no writes.
                            switch (esApp.Appointmentstatus)
                            {
                                case "requested":
                                case "accepted":
                                case "orphaned":
                                case "adjusted_requested":
                                    // A request back in an open state turns a regular appointment
                                    // into a pre-appointment and records the request.
                                    if (dbApp.PreAppointment == false)
                                    {
                                        dbApp.PreAppointment = true;
                                        dme.SetAppointment(dbApp, null);
                                        dme.UpdateEsAppointment(dbApp.Id, new AppointmentRequest[] { esApp });
                                        dme.MarkAppointmentAsWebSynchronized(aisIdOfEsAppId);
                                    }
                                    break;
                                // Only a pre-appointment is promoted. An already regular
                                // appointment is left unchanged.
                                case "auto_accepted":
                                    if (dbApp.PreAppointment == true)
                                    {
                                        dme.SetPreappointmentToFalse(dbApp.Id);
                                        dme.UpdateEsAppointment(dbApp.Id, new AppointmentRequest[] { esApp });
                                        dme.MarkAppointmentAsWebSynchronized(aisIdOfEsAppId);
                                    }

                                    break;
                                // Cancelled, withdrawn and adjusted_cancelled are always applied
                                // to the local appointment, without checking its current state.
                                case "cancelled":
                                case "withdrawn":
                                case "adjusted_cancelled":
                                    dme.CancelAppointment(dbApp.Id, "es canceled");
                                    dme.UpdateEsAppointment(dbApp.Id, new AppointmentRequest[] { esApp });
                                    dme.MarkAppointmentAsWebSynchronized(aisIdOfEsAppId);
                                    break;
                            }
                        }

                        // Built even when dbApp is null, so the caller gets one entry per request
                        // along with its validation.
                        AppointmentWithRecomendation awr = new AppointmentWithRecomendation(dbApp, validResult, esApp);
                        awr.ValidateRequest(dme, loginInfo);
                        result.Enqueue(awr);
                    }
                }
            }
            arr = result.ToArray();
            Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-IEservicesSynchronizerJobParent.GetPendingAppointments|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), loginInfo, string.Join<AppointmentWithRecomendation>("$", arr)));
            return arr;
        }

        /// <summary>
        /// Collects patient AIS ids that parse as integers from all patients of all appointments.
        /// Blank or non-numeric ids are skipped, and duplicates are kept.
        /// </summary>
        private static int[] GetPatientIdsFromAppointments(cz.valvivex.com.EBooking.Appointment[] dirtyAppointments)
        {
            Queue<int> pacids = new Queue<int>();
            foreach (var dirtyAppointment in dirtyAppointments)
            {
                if (dirtyAppointment.Patients != null)
                {
                    foreach (var patient in dirtyAppointment.Patients)
                    {
                        int patId;
                        // For example, patient ids "12", "", "x7" and "12" yield 12 and 12.
                        if (!String.IsNullOrWhiteSpace(patient.PatientAisId) && Int32.TryParse(patient.PatientAisId, out patId))
                        {
                            pacids.Enqueue(patId);
                        }
                    }
                }
            }
            return pacids.ToArray();
        }

        /// <summary>
        /// Returns the mapped patient for the appointment's first patient, or null when that
        /// patient is missing, has a non-numeric id, or was not mapped.
        /// </summary>
        static EBooking.EServices.EsAbstractPatient LookupPatient(cz.valvivex.com.EBooking.Appointment dirtyAppointment, Dictionary<string, EBooking.EServices.EsAbstractPatient> esPatients, Guid aisDbId)
        {
            EBooking.EServices.EsAbstractPatient esPatient = null;

            // Uses the same integer parsing and full-id construction as GetDirtyAppointments, so
            // the key matches the one used when mapping.
            if (dirtyAppointment.Patients != null
                && dirtyAppointment.Patients.Count > 0
                && dirtyAppointment.Patients[0] != null
                && !string.IsNullOrWhiteSpace(dirtyAppointment.Patients[0].PatientAisId)
                && int.TryParse(dirtyAppointment.Patients[0].PatientAisId, out int pacid))
            {
                EBooking.EServices.EsAbstractPatient p;
                string fullPacid = EBooking.DataToolbox.CreateFullPacid(aisDbId, pacid);
                if (esPatients.TryGetValue(fullPacid, out p))
                {
                    esPatient = p;
                }
            }
            return esPatient;
        }
        #endregion

        /// <summary>
        /// Runs one user-triggered operation on appointment requests under the writer lock and
        /// returns a result element holding any e-services error. When the login does not resolve
        /// or the institution is blacklisted, it returns an empty esErrors element and runs
        /// nothing. Exceptions are logged and rethrown.
        /// </summary>
        public object PerformAppointmentRequestOperation(OperationType Operation, AppointmentRequest[] AppointmentXmls, ILoginInfoServerSide2 loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+PerformAppointmentRequestOperation|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), Operation, AppointmentXmls != null ? AppointmentXmls.Length : -1, loginInfo));

            // The result element belongs to a fresh document with no resolver. Callers receive the
            // element, not the document.
            var document = new XmlDocument() { XmlResolver = null };
            var result = document.CreateElement("result");

            try
            {
                document.AppendChild(result);

                var esErrors = document.CreateElement("esErrors");
                result.AppendChild(esErrors);

                var dbid = loginInfo.AisDbId;

                using (var con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(dbid), transId, this.parent.Cache))
                {
                    using (var g2 = this.parent.G2ConnectorFactory.CreateG2Interface(this.parent.DatabaseAisInfoCatalog.GetDatabaseAisInfoByDbId(dbid)))
                    {
                        var g2ConnectorAdaptor = new EBooking.G2ConnectorAdaptor(dbid, g2, parent.G2ServerCapabilities);

                        var cachedG2ConnectorAdaptor = new CachedG2ConnectorAdaptor(g2ConnectorAdaptor, this.parent.Cache, loginInfo);
                        // This data manager is built without a calendar synchronizer. It only
                        // backs DataManagerSuperior for resolving the login.
                        EBooking.DataManagerServerImpl dme = new EBooking.DataManagerServerImpl(loginInfo, con, this.parent.Cache, null);

                        var dataManagerSuperior = new DataManagerSuperior(g2ConnectorAdaptor, this.parent.Cache, loginInfo, dme);

                        string vxInstitutionId;
                        string vxInstitutionKey;
                        // Resolution goes through the same caches as the sweep, so an institution
                        // already resolved in the background costs no remote call here.
                        if (ResolveEsLogin(dbid, dataManagerSuperior, out vxInstitutionId, out vxInstitutionKey))
                        {

                            EBooking.DataManagerServerImpl dme1 = createIDataManagerServer(parent, con, loginInfo);
                            dme1.DelayedG2ChangeNotifier = this.parent.DelayedG2ChangeNotifier;

                            var cachedG2ConnectorAdaptor1 = new CachedG2ConnectorAdaptor(new EBooking.G2ConnectorAdaptor(dbid, g2, parent.G2ServerCapabilities), this.parent.Cache, loginInfo);
                            if (!this.institutionBlacklist.IsBlacklisted(vxInstitutionId))
                            {
                                var esServer = new EBooking.EServices.EServicesServerImpl(loginInfo, dme1, dataManagerSuperior);

                                using (IG3AssistLifeManager g3assist = this.G3AssistFactory.CreateG3assist(transId, vxInstitutionId, vxInstitutionKey, institutionBlacklist))
                                {
                                    var esJob = new EservicesSynchronizerJob(this, loginInfo, g3assist, transId);

                                    // Up to two minutes of waiting for a running sweep. A timeout
                                    // throws before the try, so nothing is released, and the
                                    // exception reaches the outer catch and is rethrown.
                                    pendingAppointmentsLock.AcquireWriterLock(ACQUIRE_LOCK_TIMEOUT);
                                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|PerformAppointmentRequestOperation.lock aquired|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
                                    EsError esError;
                                    try
                                    {
                                        esError = esJob.PerformAppointmentRequestOperation(Operation, AppointmentXmls);
                                    }
                                    finally
                                    {
                                        pendingAppointmentsLock.ReleaseWriterLock();
                                    }
                                    // Only a non-null error is serialized. A successful operation
                                    // returns result with an empty esErrors child.
                                    if (esError != null)
                                    {
                                        var esElement = esError.ToXmlElement(document);
                                        esErrors.AppendChild(esElement);
                                    }
                                    // Signals a quick update after the operation, whether or not
                                    // it produced an error.
                                    this.quickUpdateNeededSubject.OnNext(-1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PerformAppointmentRequestOperation.EX|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                throw;
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PerformAppointmentRequestOperation|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), Operation, AppointmentXmls != null ? AppointmentXmls.Length : -1, loginInfo, result));
            return result;
        }

        /// <summary>
        /// Hands pending appointments pushed by the client life client to the assist factory. A
        /// background update is signalled only when the factory reports that the value changed.
        /// </summary>
        public void SetPendingAppointmentsFromClientLifeClient(XmlElement pendingAppointments)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetPendingAppointmentsFromClientLifeClient|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), pendingAppointments != null ? pendingAppointments.OuterXml : null, Thread.CurrentThread.ManagedThreadId));
            bool valueChanged;
            // The factory decides what counts as a change. A repeated identical push signals
            // nothing.
            this.g3AssistFactory.SetPendingAppointmentsFromClientLifeClient(pendingAppointments, out valueChanged);
            if (valueChanged)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|pendingAppointments changed invoking refresh background job|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), pendingAppointments != null ? pendingAppointments.OuterXml : null, Thread.CurrentThread.ManagedThreadId));
                this.updateNeededSubject.OnNext(-1);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SetPendingAppointmentsFromClientLifeClient|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), pendingAppointments != null ? pendingAppointments.OuterXml : null, Thread.CurrentThread.ManagedThreadId));

        }
    }
}
