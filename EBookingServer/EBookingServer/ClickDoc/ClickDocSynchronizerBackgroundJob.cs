/*
 * Runs a ClickDoc synchronization about once a minute for every database whose application info
 * declares the ebooking schema. A System.Threading.Timer (first after 60 s, then every 60 s)
 * pushes a tick into a Reactive subject, and the subscription moves each tick onto the thread
 * pool. There a tick is dropped if the previous check was under 55 s ago or a run is still in
 * progress; otherwise Synchronize runs under a writer lock. For each database, Synchronize opens a
 * SQL connection and data manager, and where ClickDoc is implemented drives a ClickDocManager
 * through a fixed order of checks, plus a patient auto-match throttled per database. Dispose stops
 * the subscription before the timer.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using valvivex;
using valvivex.lib.service;
using altetro;
using EbookingContract;
using MSQL;
using SqlDatabaseConnection = EBookingServer.SqlDatabaseConnectionLazy;
using valvivex.lib;
using valvivex.servercore;
using cz.valvivex.com.EBooking;

namespace EBookingServer.ClickDoc
{
    internal class ClickDocSynchronizerBackgroundJob : IDisposable, IExternalCalendarSynchronizer
    {
        /// <summary>
        /// Trace switch named after the lowercased class name and on by default ("1"); it gates the
        /// interface trace lines of this class.
        /// </summary>
        static BooleanSwitch ssIntf =
            new BooleanSwitch(typeof(ClickDocSynchronizerBackgroundJob).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ClickDocSynchronizerBackgroundJob).ToString(), "1");

        /// <summary>
        /// Debug variant of the switch, off by default ("0"); it gates the per-database iteration
        /// traces and the aisInfos getter traces.
        /// </summary>
        static BooleanSwitch ssIntfDebug =
            new BooleanSwitch(typeof(ClickDocSynchronizerBackgroundJob).Name.ToLowerInvariant() + "Debug", "Protokoluje Debug rozhranni " + typeof(ClickDocSynchronizerBackgroundJob).ToString(), "0");

        /// <summary>
        /// If the writer lock is not granted within this time, AcquireWriterLock throws; the tick's
        /// catch logs it and that run is skipped.
        /// </summary>
        private const int ACQUIRE_PERFORMCHECKLOCK_TIMEOUT = 1000; // milliseconds
        /// <summary>
        /// Due time of the first timer callback; together with CHECK_TIMEOUT_SECONDS it also spaces
        /// the ticks.
        /// </summary>
        private const int CHECK_FIRSTAFTER_SECONDS = 60;
        private const int CHECK_TIMEOUT_SECONDS = 60;
        private const string transId = "";

        Timer clickDocSynchronizerTimer;
        /// <summary>
        /// Starts at DateTime.MinValue so the first tick always passes the spacing check.
        /// </summary>
        DateTime dtLastCheck = DateTime.MinValue;
        /// <summary>
        /// 0 when idle, 1 while a tick is synchronizing; only changed through Interlocked so two
        /// ticks cannot both enter Synchronize.
        /// </summary>
        int isRunning;
        /// <summary>
        /// Time of the last AppPatientAutoMatch for each database id; at most one entry per id,
        /// kept by the remove-then-add in Synchronize.
        /// </summary>
        List<KeyValuePair<Guid, DateTime>> dtLast_AppPatientAutoMatch_ByDB = new List<KeyValuePair<Guid, DateTime>>();

        private IClickDocSynchronizerBackgroundJobParent parent;
        /// <summary>
        /// Taken as a writer lock around each Synchronize call; held for the whole run.
        /// </summary>
        ReaderWriterLock pendingAppointmentsLock;
        
        IDisposable subscription;
        /// <summary>
        /// Bridges timer callbacks into the Rx pipeline; it is also the timer's state object, which
        /// is how the static timerProc reaches it.
        /// </summary>
        ISubject<long> timerSubject = new Subject<long>();

        public ClickDocSynchronizerBackgroundJob(IClickDocSynchronizerBackgroundJobParent parent)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocSynchronizerBackgroundJob|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));

            pendingAppointmentsLock = new ReaderWriterLock();

            this.parent = parent;

            // Ticks pushed while the subject has no subscriber are dropped; the 60-second first
            // delay leaves time for the subscription created just below.
            clickDocSynchronizerTimer = new Timer(timerProc, timerSubject, TimeSpan.FromSeconds(CHECK_FIRSTAFTER_SECONDS), TimeSpan.FromSeconds(CHECK_TIMEOUT_SECONDS));

            // Do logs on the timer thread; ObserveOn then hands the work to the thread pool, so
            // timerProc returns without waiting for the synchronization.
            subscription = timerSubject.Do(bcktick => {
                    Trace.WriteLine("ClickDocSynchronizerBackgroundJob.timer|" + bcktick + "|" + DateTime.Now.ToString("o"));
                })
                .ObserveOn(Scheduler.ThreadPool).Subscribe(dummy =>
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocSynchronizerBackgroundJob.TICK|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));

                DateTime dtCurrent = DateTime.Now;
                // Requires at least 60 - 60/12 = 55 seconds (integer division) since the last
                // check. Last check at 12:00:00: a tick at 12:00:50 returns here, a tick at
                // 12:00:56 goes on. The 5-second slack absorbs timer jitter.
                if (DateTime.Compare(dtLastCheck.AddSeconds(CHECK_TIMEOUT_SECONDS-CHECK_TIMEOUT_SECONDS/12), dtCurrent) > 0)
                    return;
                // Updated before the overlap test, so a tick that then bails out for overlap still
                // counts as a check.
                dtLastCheck = dtCurrent;

                // Sets isRunning to 1 only if it was 0; a concurrent tick sees 1 and goes to the
                // bailing-out branch.
                if (Interlocked.CompareExchange(ref isRunning, 1, 0) == 0)
                {
                    try
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocSynchronizerBackgroundJob.+Synchronize|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));

                        //prepisovaci zamek (radove ms)
                        pendingAppointmentsLock.AcquireWriterLock(ACQUIRE_PERFORMCHECKLOCK_TIMEOUT);

                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|PerformCheck.lock aquired|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId));

                        try
                        {
                            // Runs under the writer lock, which the inner finally releases even
                            // when Synchronize throws.
                            Synchronize();
                        }
                        finally
                        {
                            pendingAppointmentsLock.ReleaseWriterLock();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors, including a lock timeout, are logged and not rethrown, so
                        // nothing escapes the subscription's OnNext handler.
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EXCEPTION.Synchronize|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));
                        Trace.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        // Resets the guard on every path; abc is the previous value, logged as 1
                        // after a normal run.
                        int abc = Interlocked.Exchange(ref isRunning, 0);
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocSynchronizerBackgroundJob.-Synchronize|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId, abc));
                    }
                }
                else
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|bailing out - overlap|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));
                }

                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocSynchronizerBackgroundJob.TICK|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));
            },
                    ex =>
                    {
                        Trace.WriteLine(string.Format("[{0}]|-ClickDocSynchronizerBackgroundJob.Exception|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, ex.ToString(), isRunning, Thread.CurrentThread.ManagedThreadId));
                    },
                    () =>
                    {
                        Trace.WriteLine(string.Format("[{0}]|ClickDocSynchronizerBackgroundJob.OnCompleted|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));
                    });

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocSynchronizerBackgroundJob|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, isRunning, Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Re-evaluated on every access: filters the parent's catalog to databases that pass
        /// IsEbookingModuleInitialized; Synchronize reads it once per run.
        /// </summary>
        private DatabaseAisInfo[] aisInfos
        {
            get
            {
                Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+aisInfos.get|{1}|{2}", ssIntfDebug.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId));

                DatabaseAisInfo[] ais = parent.DatabaseAisInfoCatalog.AisInfos.Where(aisInfo => IsEbookingModuleInitialized(aisInfo)).ToArray();

                Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-aisInfos.get|{1}|{2}|{3}", ssIntfDebug.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId, ais));

                return ais;
            }
        }

        public void CancelAppointment(Guid appId)
        {
        }
        /// <summary>
        /// Disposes the subscription first, then the timer, each in its own try so a failure in one
        /// does not skip the other. The fields are nulled, so a second Dispose does nothing.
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
                if (clickDocSynchronizerTimer != null)
                {
                    clickDocSynchronizerTimer.Dispose();
                    clickDocSynchronizerTimer = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        public void SetAppointment(Appointment app)
        {
        }

        public void SetPreappointmentToFalse(Appointment app)
        {
        }

        public void UnCancelAppointment(Appointment app)
        {
        }

        /// <summary>
        /// Builds the data manager from the login info, the open connection and the parent's cache;
        /// the connection stays owned by the caller's using block.
        /// </summary>
        private static EBooking.DataManagerServerImpl createIDataManagerServer(IClickDocSynchronizerBackgroundJobParent parent, SqlDatabaseConnection con, ILoginInfoServerSide2 loginInfo)
        {
            return new EBooking.DataManagerServerImpl(loginInfo, con, parent.Cache, null);
        }

        private static string getMoniker(Guid dbid)
        {
            return DatabaseAisInfoCatalog.GetMoniker(dbid);
        }

        /// <summary>
        /// XPath test on the ApplicationInfo XML: a schema element named 'ebooking' must exist
        /// under /aisDb/schemas. When it is absent and tracing is on, the whole XML is dumped.
        /// </summary>
        private static bool IsEbookingModuleInitialized(DatabaseAisInfo aisInfo)
        {
            bool ret = aisInfo.ApplicationInfo.SelectSingleNode("/aisDb/schemas/schema[@name='ebooking']") != null;
            if (!ret)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SKIPPING SCHEMA FOR eBOOKING NOT initialized|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId, aisInfo));
                Trace.WriteLineIf(ssIntf.Enabled, aisInfo.ApplicationInfo.OuterXml);
            }
            return ret;
        }

        /// <summary>
        /// Static timer callback: state is timerSubject, and each call pushes the value 0.
        /// Exceptions thrown by subscribers running on this thread (the Do logger) are caught here.
        /// </summary>
        private static void timerProc(object state)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+timerProc|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId));

            try { ((ISubject<long>)state).OnNext(0); }
            catch (Exception ex) { Trace.WriteLine(ex.ToString()); }

            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-timerProc|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId));
            }
        }

        /// <summary>
        /// Resolves the configuration through a new container and looks up the AIS info for the
        /// database id; returns null when no AIS info is found. For the DENTIST type the third
        /// LoginInfo argument is an empty string; for any other type it is null.
        /// </summary>
        private ILoginInfoServerSide2 GetLoginInfoByDbId(Guid dbid)
        {
            valvivex.lib.IEvroVioConfig2 configData = new valvivex.lib.ValvivexContainer().Resolve<valvivex.lib.IEvroVioConfig2>();
            valvivex.lib.IDatabaseAisInfo aisInfo = new AisSubscribers().GetDatabaseAisInfoByDbId(configData, dbid);

            valvivex.lib.service.ILoginInfoServerSide2 loginInfo = null;
            if (aisInfo != null)
                if (aisInfo.AisType != null && aisInfo.AisType == "DENTIST")
                    loginInfo = new EBookingServer.LoginInfo(dbid, -2, string.Empty, Environment.MachineName, string.Empty, string.Empty, string.Empty, aisInfo.AisType, aisInfo.AisUrl.ToString());
                else
                    loginInfo = new EBookingServer.LoginInfo(dbid, -2, null, Environment.MachineName, string.Empty, string.Empty, string.Empty, aisInfo.AisType, aisInfo.AisUrl.ToString());
            else
                loginInfo = null;

            return loginInfo;
        }

        //synchronizace z MSSQL databaze, kde jsme provezli zmeny na vlastni rezervacni kalendar
        private void Synchronize()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Synchronize|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));


            // Each database runs in its own try, so an error in one is logged and the loop goes on
            // with the next.
            foreach (var aisInfo in aisInfos)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+Synchronize.Iterace|{1}|{2}", ssIntfDebug.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, aisInfo));
                    Guid dbid = aisInfo.Dbid;

                    // May be null when the database has no AIS info; it is passed on unchanged to
                    // the data manager and the ClickDocManager.
                    var loginInfo = GetLoginInfoByDbId(dbid);

                    // One connection per database, disposed when that database's pass ends.
                    using (SqlDatabaseConnection con = new SqlDatabaseConnection(parent.Server, getMoniker(dbid), "", (MSQL.ISchemaReaderCache)parent.Cache))
                    {
                        EBooking.DataManagerServerImpl dm = createIDataManagerServer(parent, con, loginInfo);
                        dm.DelayedG2ChangeNotifier = parent.DelayedG2ChangeNotifier;

                        ClickDocInfo clickDocInfo = dm.GetClickDocInfo(dbid); //ziskani seznamu ordinaci v ramci databaze dbid

                        // Databases whose ClickDoc info is not implemented are skipped after the
                        // connection is opened.
                        if (clickDocInfo.IsImplemented())
                        {
                            using (ClickDocManager clickDocMgr = new ClickDocManager(dm, clickDocInfo, this.parent, loginInfo))
                            {
                                // Fixed order per database: local patients, local labels, local
                                // appointments, external appointments, then the consistency check.
                                clickDocMgr.PerformCheckLocalPatientsChanges();

                                clickDocMgr.PerformCheckLocalLabelsChanges();

                                //synchroni stav local->click
                                clickDocMgr.PerformCheckLocalChanges();

                                //synchroni stav external->click
                                clickDocMgr.PerformCheckExternalChanges();

                                // AppointmentConsistency
                                clickDocMgr.CheckAppConsistency();

                                DateTime dtCurrent = DateTime.Now;

                                // With no entry for dbid, FirstOrDefault yields a default pair
                                // whose Value is DateTime.MinValue, so the first pass for a
                                // database always runs the auto-match.
                                KeyValuePair<Guid, DateTime> kvp = dtLast_AppPatientAutoMatch_ByDB.Where(itm => (itm.Key == dbid)).FirstOrDefault();
                                // Period in minutes from the ClickDoc info. With a period of 30, a
                                // last match at 10:00 and now 10:31, 10:30 is earlier than now, so
                                // the match runs and 10:31 is stored.
                                if (DateTime.Compare(kvp.Value.AddMinutes(clickDocInfo.AppPat_automatch_period), dtCurrent)<0)
                                {
                                    // The timestamp is replaced before AppPatientAutoMatch runs,
                                    // so a failing match still waits a full period. Removing a
                                    // default pair that is not in the list does nothing.
                                    dtLast_AppPatientAutoMatch_ByDB.Remove(kvp);
                                    dtLast_AppPatientAutoMatch_ByDB.Add(new KeyValuePair<Guid, DateTime>(dbid, dtCurrent));

                                    // AppointmentPatientAutoMatch
                                    clickDocMgr.AppPatientAutoMatch();
                                }
                            }
                        }

                    }
                    Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-Synchronize.Iterace|{1}|{2}", ssIntfDebug.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, aisInfo));
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EXCEPTION.Synchronize.iterace|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, aisInfo));
                    Trace.WriteLine(ex.ToString());
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Synchronize|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

    }
}
