/*
 * Periodically synchronizes patient records from each AIS database that has the eBooking schema
 * into the ClickDoc patient tables. A thread-pool timer pushes a tick into a Rx subject, and the
 * subscription handles each tick on the thread pool. The handler throttles itself with
 * dtLastCheck, allows one run at a time through isRunning, and runs G2PatientsLoad under the
 * writer lock. For each database, G2PatientsLoad reads the stored Gpl_* and Pats_* status and
 * decides what to do: skip, run an incremental refresh of recently updated patients, or load the
 * next page of the full patient cycle. It then writes the progress back with ClickDocSetGplStatus,
 * so the next tick resumes where this one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Diagnostics;

using cz.valvivex.com.EBooking;
using EbookingContract.ClickDoc;

namespace EBookingServer.ClickDoc
{
	/// <summary>
	/// Owns a timer and an Rx subscription, both of which Dispose releases. Every database access
	/// goes through the IClickDocG2PatientsLoader passed to the constructor.
	/// </summary>
	class ClickDocG2PatientsLoader : IDisposable
	{
		/// <summary>
		/// The interface trace switch is named after the lowercased class name and is enabled by
		/// default ("1"). It gates most Trace.WriteLineIf calls in this class.
		/// </summary>
		static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ClickDocG2PatientsLoader).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ClickDocG2PatientsLoader).ToString(), "1");
		/// <summary>
		/// The debug switch uses the same name plus "Debug" and is disabled by default ("0"). It
		/// gates only the per-iteration and aisInfos traces.
		/// </summary>
		static BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(ClickDocG2PatientsLoader).Name.ToLowerInvariant() + "Debug", "Protokoluje Debug rozhranni " + typeof(ClickDocG2PatientsLoader).ToString(), "0");

		/// <summary>
		/// The constructor creates this timer with timerSubject as its state. Dispose stops it and
		/// sets it to null.
		/// </summary>
		System.Threading.Timer ClickDocG2PatientsLoaderTimer;
		/// <summary>
		/// The timer callback pushes each tick into this subject, and the constructor's
		/// subscription consumes the ticks.
		/// </summary>
		ISubject<long> timerSubject = new Subject<long>();
		private IDisposable subscription;

		/// <summary>
		/// Passed to AcquireWriterLock in milliseconds. If the lock is not granted within that
		/// time, ReaderWriterLock throws ApplicationException. The tick handler catches it and
		/// skips that run.
		/// </summary>
		const int ACQUIRE_PERFORMCHECKLOCK_TIMEOUT = 1000; // default timeout = 1 sec, when not => well we need to give up lock and try again later
		const int CHECK_FIRSTAFTER_SECONDS = 90; // first check 90 sec after start
		/// <summary>
		/// Also drives the throttle in the tick handler: a tick is ignored unless at least
		/// CHECK_TIMEOUT_SECONDS - 5 = 115 seconds have passed since dtLastCheck.
		/// </summary>
		const int CHECK_TIMEOUT_SECONDS = 120; //default check is every !2 Minutes

		/// <summary>
		/// Passed as the transaction argument to every SqlDatabaseConnectionLazy opened in
		/// G2PatientsLoad.
		/// </summary>
		const string transId = "";

		/// <summary>
		/// In this class it is only ever taken as a writer, around G2PatientsLoad.
		/// </summary>
		private ReaderWriterLock pendingAppointmentsLock;
		/// <summary>
		/// Overlap flag: 0 when idle, 1 while a load runs. It is changed only with Interlocked so
		/// that just one tick can claim it.
		/// </summary>
		private int isRunning;

		/// <summary>
		/// The source of the catalog, server, cache and every patient read and write used by the
		/// load.
		/// </summary>
		private IClickDocG2PatientsLoader parent;

		public ClickDocG2PatientsLoader(IClickDocG2PatientsLoader parent)
		{
			// Shows isRunning, which is still 0 here because no tick can be processed before the
			// subscription below exists.
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ClickDocG2PatientsLoader|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
			pendingAppointmentsLock = new ReaderWriterLock();
			this.parent = parent;

            // With CHECK_FIRSTAFTER_SECONDS and CHECK_TIMEOUT_SECONDS, the first tick comes 90 s
            // after construction and later ticks every 120 s. The callback runs on a timer thread
            // and only forwards the tick.
            ClickDocG2PatientsLoaderTimer = new Timer(
					timerProc,									//timer obslouzi delegat 'timerProc', ktery dostane jako parametr Subject 'timerSubject'
					timerSubject,                               //obci Subject 'timerSubject' pro komunikaci s timerem
					TimeSpan.FromSeconds(CHECK_FIRSTAFTER_SECONDS),	//prvni volani za 'CHECK_FIRSTAFTER_SECONDS'
					TimeSpan.FromSeconds(CHECK_TIMEOUT_SECONDS)		//dalsi volani se opakuje kazdou 'CHECK_TIMEOUT_SECONDS'
			);

			// The Do step logs each tick on the timer thread. ObserveOn then moves the real work
			// to the thread pool, so timerProc returns without waiting for a load.
			subscription = ((IObservable<long>)timerSubject).Do(bckTick =>
			{
				System.Diagnostics.Trace.WriteLine("ClickDocG2PatientsLoader.timer|" + bckTick + "|" + DateTime.Now.ToString("o"));
			})
			.ObserveOn(Scheduler.ThreadPool)
			.Subscribe(
				dummy =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ClickDocG2PatientsLoader.TICK|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
					DateTime dtCheckDataRun = DateTime.Now;
					// Ignores a tick if the previous one was accepted less than 115 s ago. For
					// example, with dtLastCheck at 10:00:00, a tick at 10:01:50 is dropped
					// (10:01:55 is later than it), while a tick at 10:01:58 proceeds.
					if (DateTime.Compare(dtLastCheck.AddSeconds(CHECK_TIMEOUT_SECONDS - 5), dtCheckDataRun) > 0) return;
					// Recorded before the overlap check, so a tick that then bails out because of
					// overlap still resets the 115 s window.
					dtLastCheck = dtCheckDataRun;

					// Sets isRunning to 1 only if it was 0. A tick that finds 1 takes the else
					// branch and skips the load.
					if (Interlocked.CompareExchange(ref isRunning, 1, 0) == 0)
					{
						try
						{
							Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ClickDocG2PatientsLoader.+G2PatientsLoad|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
							// If this throws on timeout, the inner try is never entered, so
							// ReleaseWriterLock is not called on a lock that was not acquired. The
							// exception goes to the catch below.
							pendingAppointmentsLock.AcquireWriterLock(ACQUIRE_PERFORMCHECKLOCK_TIMEOUT);
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|PerformCheck.lock aquired|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

							try
							{
								G2PatientsLoad();
							}
							finally
							{
								pendingAppointmentsLock.ReleaseWriterLock();
							}
						}
						catch (Exception ex)
						{
							Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|EXCEPTION.G2PatientsLoad|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
							Trace.WriteLine(ex.ToString());
						}
						finally
						{
							// Runs whether the load succeeded or failed, so one failed run cannot
							// block every later tick.
							int dummy2 = Interlocked.Exchange(ref isRunning, 0);
							Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ClickDocG2PatientsLoader.-G2PatientsLoad|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId, dummy2));
						}
					}
					else
					{
						Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|bailing out - overlap|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
					}
					Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ClickDocG2PatientsLoader.TICK|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
				},
				ex =>
				{
					// The Rx error path: after an OnError the subscription ends and no further
					// ticks are processed.
					System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|-ClickDocG2PatientsLoader.Exception|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ex.ToString(), isRunning, Thread.CurrentThread.ManagedThreadId));
				},
				() =>
				{
					Trace.WriteLine(String.Format("[{0}]|ClickDocG2PatientsLoader.OnCompleted|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
				});
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ClickDocG2PatientsLoader|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), isRunning, Thread.CurrentThread.ManagedThreadId));
		}

		/// <summary>
		/// Unsubscribes first so that no further ticks are processed, then stops the timer. Each
		/// step has its own try, so a failure in one still lets the other run. Setting the fields
		/// to null makes a second call a no-op.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (this.subscription != null)
				{
					this.subscription.Dispose();
					this.subscription = null;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			try
			{
				if (this.ClickDocG2PatientsLoaderTimer != null)
				{
					this.ClickDocG2PatientsLoaderTimer.Dispose();
					this.ClickDocG2PatientsLoaderTimer = null;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		#region private helper methods

		/// <summary>
		/// Evaluated again on every read. It returns only the catalog entries whose ApplicationInfo
		/// XML contains the ebooking schema node.
		/// </summary>
		private altetro.DatabaseAisInfo[] aisInfos
        {
            get
            {
				Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{0}]|+aisInfos.get|{1}|{2}", ssIntfDebug.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId));
				var initializedAisInfos = parent.DatabaseAisInfoCatalog.AisInfos.Where(aisInfo => IsEbookingModuleInitialized(aisInfo)).ToArray();
				Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{0}]|-aisInfos.get|{1}|{2}|{3}", ssIntfDebug.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId, initializedAisInfos));
				return initializedAisInfos;
            }
        }

		/// <summary>
		/// Builds a data manager bound to the given login and connection and to the parent's cache.
		/// G2PatientsLoad uses it to read the ClickDoc info and to save GPL status.
		/// </summary>
		private static EBooking.DataManagerServerImpl createIDataManagerServer(IClickDocG2PatientsLoader parent, SqlDatabaseConnectionLazy con, valvivex.lib.service.ILoginInfoServerSide2 loginInfo)
		{
			return new EBooking.DataManagerServerImpl(loginInfo, con, parent.Cache, null);
		}

		static string getMoniker(Guid dbid)
		{
			return DatabaseAisInfoCatalog.GetMoniker(dbid);
		}

		/// <summary>
		/// Returns true when the database header XML has the /aisDb/schemas/schema node named
		/// 'ebooking'. Otherwise it traces the full XML and returns false, which drops the database
		/// from aisInfos.
		/// </summary>
		static bool IsEbookingModuleInitialized(altetro.DatabaseAisInfo aisInfo)
		{
			// pokud v hlavickove informaci o databazi neni tato sekce, pak na aisdb neni modul EBooking inicilizovan
			var isInitialized = aisInfo.ApplicationInfo.SelectSingleNode("/aisDb/schemas/schema[@name='ebooking']") != null;
			if (!isInitialized)
			{
				Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|SKIPPING SCHEMA FOR eBOOKING NOT initialized|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId, aisInfo));
				Trace.WriteLineIf(ssIntf.Enabled, aisInfo.ApplicationInfo.OuterXml);
			}

			return isInitialized;
		}

		#endregion

		#region agenda on timer tick ;)

		/// <summary>
		/// Written only by the tick handler. DateTime.MinValue makes the first tick always pass the
		/// throttle.
		/// </summary>
		private DateTime dtLastCheck = DateTime.MinValue; //datetime posledni kontroly

		/// <summary>
		/// Routina obsluhy timeru
		/// - tohle bude asi delat pokud mozno co nejjednodussi ^^ zaleha na optimalizaci potrebnych kroku
		/// </summary>
		private static void timerProc(object state)
		{
			// Static because all the state it needs comes in as the timer state object, which is
			// the subject. It always pushes 0, so the tick value carries no information.
			// Exceptions are logged here so they stay on this thread and never reach the timer.
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+timerProc|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId));
			try
			{
				((ISubject<long>)state).OnNext(0);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			finally
			{
				Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-timerProc|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), Thread.CurrentThread.ManagedThreadId));
			}
		}

		/// <summary>
		/// Processes each eBooking-enabled database independently. Any exception in one iteration
		/// is logged, and the loop moves on to the next database.
		/// </summary>
		private void G2PatientsLoad()
        {
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+G2PatientsLoad|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			foreach (var aisInfo in aisInfos)
			{
				try
				{
					Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{0}]|+G2PatientsLoad.Iterace|{1}|{2}", ssIntfDebug.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
					Guid aisdbid = aisInfo.Dbid;
					// Can return null when the database is not found in the subscriber
					// configuration. That null is still passed on to createIDataManagerServer.
					var loginInfo = GetLoginInfoByDbId(aisdbid);

					using (SqlDatabaseConnectionLazy con = new SqlDatabaseConnectionLazy(parent.Server, getMoniker(aisdbid), transId, parent.Cache))
					{
						var imgr = createIDataManagerServer(parent, con, loginInfo);

						var clickDocInfo = imgr.GetClickDocInfo(aisdbid);

						// Databases where ClickDoc is not implemented are passed over without any
						// status write.
						if (clickDocInfo.IsImplemented())
						{
							// Stops only when sync mode is NONE, no full cycle is in progress, and
							// no active ClickDoc patients remain. With active patients still
							// present, the cycle runs, and its classification then marks every
							// patient inactive.
							if ((clickDocInfo.Pats_sync_mode == EbookingContract.ClickDoc.ClickDocPatsSyncMode.NONE) && string.IsNullOrEmpty(clickDocInfo.Gpl_lastpatient) && !parent.ClickDocActivePatientsExist(aisdbid))
							{
								Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Stop, pats_sync_mode set to 'NONE'|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
								continue;
							}
							DateTime dtStart = DateTime.Now;
							DateTime? patientLoadEnd = null;
							DateTime? patientLoadStart = null;
							DateTime? patientUpdateCheck = null;
							string lastPatientInfo = string.Empty;

							// This is the long pause after a completed full cycle (no last
							// patient, both Gpl_start and Gpl_end set), still less than
							// Gpl_longperiod minutes after Gpl_end. During the pause only
							// incremental update checks run.
							if (string.IsNullOrEmpty(clickDocInfo.Gpl_lastpatient) && clickDocInfo.Gpl_start != null && clickDocInfo.Gpl_end != null && clickDocInfo.Gpl_end.Value.AddMinutes(clickDocInfo.Gpl_longperiod) > dtStart)
							{
								Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - waiting for 'Gpl_longperiod' delay|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), clickDocInfo.Gpl_end.Value.AddMinutes(clickDocInfo.Gpl_longperiod)));

								// The update checks count from the last successful check. Before
								// the first one, they count from the start of the last full cycle.
								patientUpdateCheck = clickDocInfo.Pats_updcheck_start ?? clickDocInfo.Gpl_start;

								// Waits Pats_updcheck_period minutes between update checks. For
								// example, with a last check at 10:00, a period of 15 and now
								// 10:10, this database is skipped until 10:15.
								if (patientUpdateCheck.Value.AddMinutes(clickDocInfo.Pats_updcheck_period) > dtStart)
								{
									Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Stop, waiting for 'Pats_updcheck_period' delay|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patientUpdateCheck.Value.AddMinutes(clickDocInfo.Pats_updcheck_period)));
									continue;
								}
								else
								{
									// Bypasses the capabilities cache if at least one update check
									// has already been recorded with a time different from
									// Gpl_start. It also bypasses it while the current time is
									// still within 5 × Pats_updcheck_period minutes of Gpl_end.
									var bypassG2CapabilitiesCache = (clickDocInfo.Gpl_start != patientUpdateCheck) || (clickDocInfo.Gpl_end.Value.AddMinutes(5 * clickDocInfo.Pats_updcheck_period) > dtStart);
									Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - bypassG2CapabilitiesCache|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), clickDocInfo.Gpl_start, patientUpdateCheck, bypassG2CapabilitiesCache));
									// Returns patientUpdateCheck unchanged when the refresh was
									// incomplete, and a new timestamp when it succeeded. The
									// comparison below depends on this.
									var lastPatientLoadFinish = RefreshUpdatedPatients(aisdbid, patientUpdateCheck.Value, clickDocInfo.Pats_sync_extsystem, clickDocInfo.Pats_sync_mode, clickDocInfo.Pats_info_partlimit, bypassG2CapabilitiesCache);

									if (patientUpdateCheck.Value != lastPatientLoadFinish)
									{
										// Writes the Gpl fields back unchanged and stores only the
										// new update-check time. `continue` then leaves the full
										// cycle dormant until the long pause ends.
										imgr.ClickDocSetGplStatus(clickDocInfo.Gpl_start, clickDocInfo.Gpl_end, clickDocInfo.Gpl_lastpatient, lastPatientLoadFinish);
										Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Pats updcheck OK|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), lastPatientLoadFinish));
										continue;
									}
									else
									{
										// If the refresh failed, the code falls through to the
										// short-period check. For example, with Gpl_end 10:00,
										// shortperiod 30 and now 10:20, the database is skipped.
										// At 10:40 a new full cycle would start even if the long
										// pause is still running.
										Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Pats updcheck FAIL|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), lastPatientLoadFinish));
									}
								}
							}

							// Enforces a minimum gap of Gpl_shortperiod minutes after a completed
							// cycle, before a new full cycle may start.
							if (string.IsNullOrEmpty(clickDocInfo.Gpl_lastpatient) && clickDocInfo.Gpl_end != null && clickDocInfo.Gpl_end.Value.AddMinutes(clickDocInfo.Gpl_shortperiod) > dtStart)
							{
								Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Stop, waiting for 'Gpl_shortperiod' delay|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), clickDocInfo.Gpl_end.Value.AddMinutes(clickDocInfo.Gpl_shortperiod)));
								continue;
							}

							// While a cycle is partway through, waits Gpl_partperiod minutes after
							// the previous part ended before loading the next one.
							if (!string.IsNullOrEmpty(clickDocInfo.Gpl_lastpatient) && clickDocInfo.Gpl_end != null && clickDocInfo.Gpl_end.Value.AddMinutes(clickDocInfo.Gpl_partperiod) > dtStart)
							{
								Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Stop, waiting for 'Gpl_partperiod' delay|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), clickDocInfo.Gpl_end.Value.AddMinutes(clickDocInfo.Gpl_partperiod)));
								continue;
							}

							// Cleared so that the status saved at the end of this part passes null
							// as the update-check argument.
							patientUpdateCheck = null;

							// An empty Gpl_lastpatient means a new cycle starts now. Otherwise the
							// cycle resumes with its original start time and continues after the
							// stored patient key.
							if (string.IsNullOrEmpty(clickDocInfo.Gpl_lastpatient))
							{
								// full patient cycle
								Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Global patient load START|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
								patientLoadStart = dtStart;
								lastPatientInfo = string.Empty;
							}
							else
							{
								// patient part
								Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Global patient load part START|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
								patientLoadStart = clickDocInfo.Gpl_start;
								lastPatientInfo = clickDocInfo.Gpl_lastpatient ?? string.Empty;
							}

							// Reads at most Gpl_partlimit patients, starting after
							// lastPatientInfo. That key comes from the previous part, in the form
							// "SureName ForeName|Rc|PatientAisId".
							var arrPats = parent.GetPatients(aisdbid, "", lastPatientInfo, clickDocInfo.Gpl_partlimit, true);

							// Keeps only the AIS ids, in the order GetPatients returned them.
							var arrPatsAisId = arrPats.Select(x => new EbookingContract.PatientSearchItemData(x, string.Format("{0}|{1}|{2}", x.Name, x.Rc, x.PatientAisId), null)).Select(x => x.PatientAisId).ToArray(); //aisid list
							// Fetches detailed patient info in batches of Pats_info_partlimit ids.
							// Fewer records may come back than ids were sent, and the end-of-cycle
							// test below checks for that.
							var patsInfoPart = GetPatientsInfoInParts(aisdbid, arrPatsAisId, clickDocInfo.Pats_info_partlimit);
							// The stored ClickDoc rows for these ids, which each new record is
							// compared against.
							var clickDocPatients = parent.GetClickDocPatients(aisdbid, arrPatsAisId);
							var pushClickDocPatientsData = new Queue<ClickDocPatient>();
							var verifyClickDocPatientsData = new Queue<ClickDocPatient>();

							foreach (var patientInfo in patsInfoPart)
							{
								var newClickDocPatient = new ClickDocPatient(patientInfo);

								var clickDocExtSystem = clickDocInfo.Pats_sync_extsystem;
								var clickDocExtBlockingExternalSystem = clickDocExtSystem + "/block";
								// A patient is active when the mode is ALL. In mode SELECTED, the
								// comma-separated AisExtSystem must contain either
								// Pats_sync_extsystem or that value plus "/block". For example,
								// with system "S", the list "A,S/block" is both active and
								// blocked.
								bool active = (clickDocInfo.Pats_sync_mode == ClickDocPatsSyncMode.ALL) ||
									((clickDocInfo.Pats_sync_mode == ClickDocPatsSyncMode.SELECTED) &&
									 ((newClickDocPatient.AisExtSystem.Split(',').Contains(clickDocExtSystem)) ||
									  (newClickDocPatient.AisExtSystem.Split(',').Contains(clickDocExtBlockingExternalSystem))
									));
								// Blocking only applies in mode SELECTED, so in mode ALL a
								// "/block" entry is ignored.
								bool blocked = (clickDocInfo.Pats_sync_mode == ClickDocPatsSyncMode.SELECTED) &&
									 (newClickDocPatient.AisExtSystem.Split(',').Contains(clickDocExtBlockingExternalSystem));

								// An excluded patient is always stored as inactive, whatever the
								// sync mode says.
								newClickDocPatient.Active = active && !newClickDocPatient.Excluded;
								newClickDocPatient.Blocked = blocked;

								ClickDocPatient patientInfodb = clickDocPatients.FirstOrDefault(x => x.AisId == newClickDocPatient.AisId);

								// A patient that is new or differs from its stored row in AIS
								// data, ext-system list, Active or Blocked is pushed as an update.
								// An unchanged patient is only marked as verified.
								if (patientInfodb == null)
								{
									pushClickDocPatientsData.Enqueue(newClickDocPatient);
								}
								else if (!newClickDocPatient.AisData.Equals(patientInfodb.AisData) || (newClickDocPatient.AisExtSystem != patientInfodb.AisExtSystem) || (newClickDocPatient.Active != patientInfodb.Active) || (newClickDocPatient.Blocked != patientInfodb.Blocked))
								{
									pushClickDocPatientsData.Enqueue(newClickDocPatient);
								}
								else
								{
									verifyClickDocPatientsData.Enqueue(newClickDocPatient);
								}
							}

							if (pushClickDocPatientsData.Count > 0)
							{
								parent.ClickDocUpdatePatients(aisdbid, pushClickDocPatientsData.ToArray());
							}

							if (verifyClickDocPatientsData.Count > 0)
							{
								parent.ClickDocSetVerifiedPatients(aisdbid, verifyClickDocPatientsData.ToArray());
							}

							// The cycle ends only when the page came back short of Gpl_partlimit
							// and info was found for every id. For example, with a limit of 500,
							// 320 patients and 320 info records end the cycle, while 500 patients
							// continue paging.
							if ((arrPats.Count() < clickDocInfo.Gpl_partlimit) && (arrPats.Count() == patsInfoPart.Count()))
							{
								// Clears the resume key so the next run starts a new cycle.
								// Patients not verified since patientLoadStart are then
								// deactivated by the parent.
								patientLoadEnd = DateTime.Now;
								lastPatientInfo = null;

								// conditions for de-actiavatio 
								parent.ClickDocDeactivateUnVerifiedPatients(aisdbid, patientLoadStart.Value);
							}
							else
							{
								patientLoadEnd = DateTime.Now;
								// Resumes after the last patient of the page. If that patient has
								// no info record, the last record that was found is used instead.
								var lastPatient = patsInfoPart.Where(x => x.PatientAisId == arrPats.Last().PatientAisId).FirstOrDefault();
								if (lastPatient == null) { lastPatient = patsInfoPart.LastOrDefault(); }
								if (lastPatient != null)
								{
									lastPatientInfo = lastPatient.SureName + " " + lastPatient.ForeName + "|" + lastPatient.Rc + "|" + lastPatient.PatientAisId;
								}
								else
								{
									Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Stop, 'lastPatientInfo' is null!|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
									// With no info at all, nothing is saved, so the next eligible
									// tick retries the same part.
									continue;
								}
							}

							// Saves the cycle start, this part's end time and the resume key. The
							// key is null after a completed cycle, and that is what allows the
							// long-pause branch next time.
							imgr.ClickDocSetGplStatus(patientLoadStart, patientLoadEnd, lastPatientInfo, patientUpdateCheck);
							Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|G2PatientsLoad - Global patient load END|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patientLoadStart, patientLoadEnd, lastPatientInfo, patientUpdateCheck));
						}
					}

					Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{0}]|-G2PatientsLoad.Iterace|{1}|{2}", ssIntfDebug.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
				}
				catch (Exception ex)
				{
					// Only this database is affected. Its stored status stays as it was, so the
					// same step is tried again on a later tick.
					Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|EXCEPTION.G2PatientsLoad.iterace|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisInfo));
					Trace.WriteLine(ex.ToString());
				}

			}
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-G2PatientsLoad|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

		private valvivex.lib.service.ILoginInfoServerSide2 GetLoginInfoByDbId(Guid dbid)
		{
			// Looks the database up in the subscriber configuration again on every call. Nothing
			// is cached between iterations.
			var _config = new valvivex.lib.ValvivexContainer().Resolve<valvivex.lib.IEvroVioConfig2>();
			var aisi = new valvivex.servercore.AisSubscribers();
			var aisinfo = aisi.GetDatabaseAisInfoByDbId(_config, dbid);

			valvivex.lib.service.ILoginInfoServerSide2 login = null;
			if (aisinfo != null)
            {
				// AIS type "DENTIST" gets an empty string as the third LoginInfo argument, and
				// other types get null. Every other argument is the same for both.
				if (aisinfo.AisType != null && aisinfo.AisType == "DENTIST")
				{
					login = new LoginInfo(dbid, -2, String.Empty, Environment.MachineName, String.Empty, String.Empty, String.Empty, aisinfo.AisType, aisinfo.AisUrl.ToString());
				}
				else {
					login = new LoginInfo(dbid, -2, null, Environment.MachineName, String.Empty, String.Empty, String.Empty, aisinfo.AisType, aisinfo.AisUrl.ToString());
				}
            }
            else
            {
				login = null;
            }
			return login;
		}
		/// <summary>
		/// Splits the ids into consecutive batches of pats_info_partlimit and joins the results in
		/// call order. For example, 7 ids with a limit of 3 make calls of 3, 3 and 1 ids. Empty
		/// input makes no call and returns an empty array.
		/// </summary>
		private Patient[] GetPatientsInfoInParts(Guid dbid, string[] patientId, int pats_info_partlimit)
		{
			var patsInfo = new Patient[] { };
			var patsInfoPart = new Patient[] { };
			int partLimit = 0;

			Queue<string> pIds = new Queue<string>();

			for (int i = 0; i < patientId.Length; i++)
			{
				pIds.Enqueue(patientId[i]);
				partLimit++;

				// The second condition flushes the last, shorter batch. A limit of zero or less
				// makes every id its own call, because partLimit reaches the limit after one id.
				if ((partLimit >= pats_info_partlimit) || (i == (patientId.Length - 1)))
				{
					patsInfoPart = parent.GetPatientsInfoVector(dbid, pIds.ToArray());

					// Grows the result by copying into a new array after each batch, keeping
					// earlier results first.
					Patient[] target = new Patient[patsInfo.Length + patsInfoPart.Length];

					patsInfo.CopyTo(target, 0);
					patsInfoPart.CopyTo(target, patsInfo.Length);

					patsInfo = target;

					pIds.Clear();
					partLimit = 0;
				}
			}

			return patsInfo;
		}

		/// <summary>
		/// Pushes or verifies every patient that GetUpdatedPatients reports as changed since
		/// refDateTime, using the same classification as the full cycle. Returns the time at which
		/// this check started when all info was found, and refDateTime otherwise.
		/// </summary>
		private DateTime RefreshUpdatedPatients(Guid dbid, DateTime refDateTime, string pats_sync_extsystem, ClickDocPatsSyncMode pats_sync_mode, int pats_info_partlimit, bool bypassG2CapabilitiesCache)
        {
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RefreshUpdatedPatients|{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dbid, refDateTime, pats_sync_extsystem, pats_sync_mode, bypassG2CapabilitiesCache));

			var lastPatientLoadFinish = refDateTime;
			// Taken before the query, so changes made while this refresh runs fall inside the next
			// check's window.
			var currentCheckTimeStamp = DateTime.Now;

			// The 5-minute look-back overlaps the previous window, so updates near its edge are
			// not missed.
			var updatedPatients = parent.GetUpdatedPatients(dbid, refDateTime.AddMinutes(-5), bypassG2CapabilitiesCache);

			// A null result leaves lastPatientLoadFinish equal to refDateTime, which the caller
			// reports as a failed check.
			if (updatedPatients != null)
            {
				// Distinct because a patient may appear in several update entries, and the
				// completeness check below counts unique ids.
				var arrPatsAisId = updatedPatients.Select(x => x.PatientAisId).Distinct().ToArray(); //aisid list
				var patsInfoPart = GetPatientsInfoInParts(dbid, arrPatsAisId, pats_info_partlimit);
				var clickDocPatients = parent.GetClickDocPatients(dbid, arrPatsAisId);
				var pushClickDocPatientsData = new Queue<ClickDocPatient>();
				var verifyClickDocPatientsData = new Queue<ClickDocPatient>();

				foreach (var patientInfo in patsInfoPart)
				{
					var newClickDocPatient = new ClickDocPatient(patientInfo);

					var clickDocExtSystem = pats_sync_extsystem;
					var clickDocExtBlockingExternalSystem = clickDocExtSystem + "/block";
					bool active = (pats_sync_mode == ClickDocPatsSyncMode.ALL) ||
						((pats_sync_mode == ClickDocPatsSyncMode.SELECTED) &&
						 ((newClickDocPatient.AisExtSystem.Split(',').Contains(clickDocExtSystem)) ||
						  (newClickDocPatient.AisExtSystem.Split(',').Contains(clickDocExtBlockingExternalSystem))
						));
					bool blocked = (pats_sync_mode == ClickDocPatsSyncMode.SELECTED) &&
						 (newClickDocPatient.AisExtSystem.Split(',').Contains(clickDocExtBlockingExternalSystem));

					newClickDocPatient.Active = active && !newClickDocPatient.Excluded;
					newClickDocPatient.Blocked = blocked;

					ClickDocPatient patientInfodb = clickDocPatients.FirstOrDefault(x => x.AisId == newClickDocPatient.AisId);

					if (patientInfodb == null)
					{
						pushClickDocPatientsData.Enqueue(newClickDocPatient);
					}
					else if (!newClickDocPatient.AisData.Equals(patientInfodb.AisData) || (newClickDocPatient.AisExtSystem != patientInfodb.AisExtSystem) || (newClickDocPatient.Active != patientInfodb.Active) || (newClickDocPatient.Blocked != patientInfodb.Blocked))
					{
						pushClickDocPatientsData.Enqueue(newClickDocPatient);
					}
					else
					{
						verifyClickDocPatientsData.Enqueue(newClickDocPatient);
					}
				}

				if (pushClickDocPatientsData.Count > 0)
				{
					parent.ClickDocUpdatePatients(dbid, pushClickDocPatientsData.ToArray());
				}

				if (verifyClickDocPatientsData.Count > 0)
				{
					parent.ClickDocSetVerifiedPatients(dbid, verifyClickDocPatientsData.ToArray());
				}

				// Advances the timestamp only when every id produced an info record. Otherwise the
				// same window is queried again at the next check.
				if (arrPatsAisId.Count() == patsInfoPart.Count())
				{
					lastPatientLoadFinish = currentCheckTimeStamp;
				}
			}

			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RefreshUpdatedPatients|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), lastPatientLoadFinish));

			return lastPatientLoadFinish;
		}
		#endregion
	} /* ClickDocG2PatientsLoader */
} /*namespace EBookingServer.ClickDoc*/
