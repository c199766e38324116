/*
 * Serves the booking data service: each public request method opens a lazy connection to one
 * database and hands the work to a data manager built for that request. The constructor builds the
 * long-lived objects once: the permission manager, the SqlServer, the cache-backed catalog, the
 * login template, the throttling manager and the background jobs. It then starts the background
 * tasks. Most request methods follow the same path: take con from extractCON and the database id
 * from extractDBID (or from a parameter), open a SqlDatabaseConnectionLazy on getMoniker(dbid),
 * clone the login info, build an IDataManagerServer or WH data manager and delegate. The cache,
 * server and throttling manager are shared by all requests and by the background jobs, which reach
 * them through explicit interface properties.
 */
using valvivex.lib;
using valvivex.lib.service;
using valvivex.servermanager;
using cz.valvivex.com.EBooking;
using EbookingContract.ClickDoc;
using EBooking.EServices;
using EBookingServer;
using EBookingServer.ClickDoc;
using EBookingServer.EServices;
using EBookingServer.ExternalCalendars;
using EBookingServer.g3assist;
using MSQL;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using EbookingContract;
using System.IO;
using ixberen;



namespace EBooking
{
	public partial class DataManagerServer : IDataManagerServer, IeMessageServer, IDisposable, IRest, IMSQLWcfInterface, IPermissionManagerDataManagerServer, IPrintManagementServerParent, IEservicesSynchronizerBackgroundJobParent, IEServicesWHDataManager, IG3AssistFactoryParent, G2WHDataManager, IExternalCalendarSynchronizerParent, IClickDocSynchronizerBackgroundJobParent, IClickDocG2PatientsLoader
	{
		/// <summary>
		/// Permision administration provider (either static home made or from class library by definition)
		/// </summary>
		private IPermissionManager permissionAdmin;

		/// <summary>
		/// Cache for providers. They are currently only read-only
		/// </summary>
		private EBookingCache cache = new EBookingCache();
		private object configLock = new object();

		/// <summary>
		/// Login information required to communicate with EvroVio
		/// </summary>
		protected ILoginInfoServerSide2 loginInfo;

		/// <summary>
		/// The single SqlServer shared by every request; each request wraps it in its own
		/// SqlDatabaseConnectionLazy, and the background jobs get it through the explicit Server
		/// properties below.
		/// </summary>
		protected SqlServer server { get; private set; }
		private G2ConnectorFactoryLazy g2ConnectorFactory;
		/// <summary>
		/// Built from the shared cache and server; the login info, the capabilities and the
		/// throttling manager all take it in the constructor, so it must exist before any of them.
		/// </summary>
		private DatabaseAisInfoCatalog databaseAisInfoCatalog;
		private G2ServerCapabilities g2ServerCapabilities;

		private ClickDocG2PatientsLoader clickDocG2PatientsLoader;
		/// <summary>
		/// The three job fields receive this instance as their parent and reach the shared cache,
		/// server and notifier through the explicit interface properties of this class.
		/// </summary>
		private ClickDocSynchronizerBackgroundJob clickDockSynchronizerBackgroundJob;
		private EservicesSynchronizerBackgroundJob eservicesSynchronizerBackgroundJob;
		/// <summary>
		/// Wraps the eservices job as its only child synchronizer, and is handed back to that job
		/// through IEservicesSynchronizerBackgroundJobParent.ExternalCalendarSynchronizer.
		/// </summary>
		private IExternalCalendarSynchronizer externalCalendarSynchronizer;
		private Task importTask;
		private IDisposable mapUsrAvSubjectSubscription;

		private Task warmupTask; // We have to store it just because otherwise it would be swallowerd and unreachable - even for debugger
		private Task calendarsPreparingTask; // We have to store it just because otherwise it would be swallowerd and unreachable - even for debugger
		/// <summary>
		/// One throttling manager shared by the whole server. CancelAppointment attaches it to the
		/// per-request data manager, and the ClickDoc and eservices jobs read it through their
		/// parent interfaces.
		/// </summary>
		private IAppointmentThrottlingManager DelayedG2ChangeNotifier;
		private Mutex getUnsynchronizedAppointmentsLock;
		private CancellationTokenSource cts = new CancellationTokenSource();

		/// <summary>
		/// Builds the shared infrastructure in dependency order, then starts the background tasks
		/// last, once every field it reads is set.
		/// </summary>
		public DataManagerServer(DataManagerServer.ILoginInfoServerSide2Factory loginInfoFactory)
		{
			// Trace lines follow one pattern used by every method here: display name, a + or -
			// marker with the method name, a round-trip ("o") timestamp, R followed by the managed
			// thread id, then the pipe-separated arguments.
			Trace.WriteLineIf
			(
				ssIntf.Enabled,
				string.Format
				(
					"[{0}]|+DataManagerServer|{1}|{2}",
					ssIntf.DisplayName,
					string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
					loginInfoFactory
				)
			);

			// Checked before anything is created, so a null factory leaves no SqlServer, jobs or
			// tasks behind.
			if (loginInfoFactory == null)
			{
				throw new ArgumentNullException("loginInfo");
			}

			permissionAdmin = new PermissionManager();
			var serverconfig = new EvroVioConfig();
			server = new SqlServer(null, true, serverconfig);

			g2ConnectorFactory = new G2ConnectorFactoryLazy();
			databaseAisInfoCatalog = new DatabaseAisInfoCatalog(cache, server);
			// This is the template login; request methods pass a clone from cloneLoginInfo to
			// their data managers and do not hand this instance over.
			this.loginInfo = loginInfoFactory.Create(databaseAisInfoCatalog);
			this.g2ServerCapabilities = new G2ServerCapabilities(databaseAisInfoCatalog);
			this.DelayedG2ChangeNotifier = new AppointmentThrottlingManager(g2ConnectorFactory, server, cache, databaseAisInfoCatalog, g2ServerCapabilities);
			this.getUnsynchronizedAppointmentsLock = new Mutex();

			clickDocG2PatientsLoader = new ClickDocG2PatientsLoader(this);
			// The eservices job is created before the external calendar synchronizer that wraps
			// it. Until the assignment below finishes,
			// IEservicesSynchronizerBackgroundJobParent.ExternalCalendarSynchronizer returns null.
			eservicesSynchronizerBackgroundJob = new EservicesSynchronizerBackgroundJob(this);
			clickDockSynchronizerBackgroundJob = new ClickDocSynchronizerBackgroundJob(this);
			externalCalendarSynchronizer = new ExternalCalendarSynchronizer(
				this,
				new IExternalCalendarSynchronizer[]
				{
					this.eservicesSynchronizerBackgroundJob,
				}
			);
			// Runs after all fields are assigned, so every task it starts can reach the cache, the
			// server, the notifier and the jobs through this instance.
			startBackgroundTasks();

			Trace.WriteLineIf
			(
				ssIntf.Enabled,
				string.Format
				(
					"[{0}]|-DataManagerServer|{1}",
					ssIntf.DisplayName,
					string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)
				)
			);
		}

		/// <summary>
		/// Returns the same catalog instance as DatabaseAisInfoCatalog, seen through its lookup
		/// interface.
		/// </summary>
		public IAisDbIdLookupService AisDbIdLookupService => databaseAisInfoCatalog;
		public DatabaseAisInfoCatalog DatabaseAisInfoCatalog => databaseAisInfoCatalog;
		public G2ConnectorFactoryLazy G2ConnectorFactory => g2ConnectorFactory;
        public G2ServerCapabilities G2ServerCapabilities => g2ServerCapabilities;
        /// <summary>
        /// Read from the current process's main module on each access rather than cached.
        /// </summary>
        public string ServerVersion => Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;

		/// <summary>
		/// Explicit implementations let the loader and the jobs share the cache, server and
		/// notifier that requests use without widening the public surface; all of them return the
		/// fields created in the constructor.
		/// </summary>
		IEBookingCache IClickDocG2PatientsLoader.Cache => cache;
		SqlServer IClickDocG2PatientsLoader.Server => server;
		IEBookingCache IClickDocSynchronizerBackgroundJobParent.Cache => cache;
		SqlServer IClickDocSynchronizerBackgroundJobParent.Server => server;
		IEBookingCache IEservicesSynchronizerBackgroundJobParent.Cache => cache;
		IAppointmentThrottlingManager IEservicesSynchronizerBackgroundJobParent.DelayedG2ChangeNotifier => DelayedG2ChangeNotifier;
		IExternalCalendarSynchronizer IEservicesSynchronizerBackgroundJobParent.ExternalCalendarSynchronizer => externalCalendarSynchronizer;
		SqlServer IEservicesSynchronizerBackgroundJobParent.Server => server;
		IAppointmentThrottlingManager IClickDocSynchronizerBackgroundJobParent.DelayedG2ChangeNotifier => DelayedG2ChangeNotifier;

        /// <summary>
        /// Static, so one value serves every DataManagerServer in the process; it stays null until
        /// EvroVioConnectionTest runs for the first time.
        /// </summary>
        private static DateTime? lastAisStartSignal;

		public static DateTime? GetLastAisStartSignal()
		{
			return lastAisStartSignal;
		}
		/// <summary>
		/// Adds a calendar to a user's list through the WH data manager, with an unmodified login
		/// clone and no permission check.
		/// </summary>
		public void AddCalendarToUserCalendars(string userid, Guid calenid)
		{
			var con = extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AddCalendarToUserCalendars|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, userid, calenid));

			var dbid = extractDBID();
			// The using block disposes the lazy connection even when the delegated call throws; in
			// that case the exit trace below is not written.
			using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(dbid), con, cache))
			{
				var loginInfoClone = cloneLoginInfo();
				var wh = this.createWHDataManagerServer(db, loginInfoClone);
				wh.AddCalendarToUserCalendars(userid, calenid);
			}


			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AddCalendarToUserCalendars|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		/// <summary>
		/// Function provides canceling activity type with ID is actId
		/// </summary>
		/// <param name="actId">ActId, which we need to cancel</param>
		/// <param name="aisUserId"></param>
		/// <param name="compName"></param>
		public void CancelActivityType(Guid actId, int aisUserId, string compName)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CancelActivityType|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, aisUserId));

			var dbid = extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, getMoniker(dbid), con, cache))
			{
				// The clone carries the caller's AIS user id and computer name, so the per-request
				// manager and the permission check act as that caller.
				var loginInfoClone = this.cloneLoginInfo(aisUserId, null, compName);
				var dataManagerServer = createIDataManagerServer(db, loginInfoClone);
				// The check runs only when the permission switch is on, and it runs before the
				// cancel call. Guid.Empty is passed as the calendar, so this check is not bound to
				// any one calendar.
				if (IsCheckUserPermissionsOn())
				{
					CheckPermissions(dataManagerServer, PermissionRole.VALIDATE_CHANGES_PERFORM, null, null, Guid.Empty, true);
				}
				dataManagerServer.CancelActivityType(actId);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CancelActivityType|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		/// <summary>
		/// Function provides canceling appopintment, which was made on ActId
		/// </summary>
		/// <param name="AppointmentId">ActId, which was used like a index on creating appopintment</param>
		public void CancelAppointment(Guid AppointmentId, int aisUserId, string compName, string clientId)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CancelAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, AppointmentId));

			var dbid = extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, getMoniker(dbid), con, cache))
			{
				var loginInfoClone = this.cloneLoginInfo(aisUserId, null, compName, clientId);
				var dataManagerServer = createIDataManagerServer(db, loginInfoClone);
				if (IsCheckUserPermissionsOn())
				{
					// The appointment is loaded first because the check needs its CalendarId. That
					// calendar then scopes the VALIDATE_CHANGES_RUN role.
					CheckPermissions(dataManagerServer, PermissionRole.VALIDATE_CHANGES_RUN, null, null, dataManagerServer.GetAppointmentById(AppointmentId).CalendarId, true);
				}
				// Attaching the shared throttling manager makes this client-requested cancellation
				// go through it.
				dataManagerServer.DelayedG2ChangeNotifier = DelayedG2ChangeNotifier;
				dataManagerServer.CancelAppointment(AppointmentId, $"requested cancel by client");
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CancelAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, AppointmentId));
		}

		public void CancelG2Appointment(Guid AppointmentId, int aisUserId)
		{
			var con = this.extractCON();
			// The clone is made before the entry trace because the trace logs it; this path runs
			// no permission check.
			var loginInfoClone = this.cloneLoginInfo(aisUserId);
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CancelG2Appointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, loginInfoClone));

			var dbid = extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, getMoniker(dbid), con, cache))
			{
				var dataManagerServer = createIDataManagerServer(db, loginInfoClone);
				// Left null, unlike in CancelAppointment, so a cancellation coming from the G2
				// system does not go through the shared throttling manager.
				dataManagerServer.DelayedG2ChangeNotifier = null;
				dataManagerServer.CancelAppointment(AppointmentId, $"requested cancel by g2 system");
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CancelG2Appointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		/// <summary>
		/// Function provides test connection to EvroVio
		/// </summary>
		/// <returns>Return alwys true</returns>
		public bool EvroVioConnectionTest()
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EvroVioConnectionTest|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

			// Stored before anything else, so even a failing version lookup below still records
			// the signal that GetLastAisStartSignal returns.
			lastAisStartSignal = DateTime.Now;
			string name = string.Empty;
			string version = string.Empty;
			// The finally block writes the exit trace even if the version lookup throws. In that
			// case name and version stay empty and the exception propagates instead of returning
			// true.
			try
			{
				// Builds the executable's path from the domain base directory and its friendly
				// name in order to read the file version info.
				var myAssemblyInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName));
				name = myAssemblyInfo.FileName;
				version = myAssemblyInfo.FileVersion;
			}
			finally
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EvroVioConnectionTest|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), name, version));
			}
			return true;
		}

		/// <summary>
		/// Only touches the shared cache; no database connection is opened, and con is read just
		/// for tracing.
		/// </summary>
		public void ClearCachedAppsOnServer(DateSegmentRef[] dateSegments)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClearCachedAppsOnServer|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));

			// A null array is a no-op. Otherwise every segment is revoked in turn, so duplicate
			// segments are simply revoked twice.
			if (dateSegments != null)
			{
				foreach (var segment in dateSegments)
				{
					cache.RevokeAppointments(segment);
				}
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClearCachedAppsOnServer|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		/// <summary>
		/// The ClickDoc methods below each delegate with an unmodified login clone and without a
		/// permission check.
		/// </summary>
		public void ClickDocActivation(ClickDocEnvironment environment, Guid clientId, Guid clientSecret)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocActivation|{1}|{2}|", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));

			var dbid = this.extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, this.getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocActivation(environment, clientId, clientSecret);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocActivation|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		/// <summary>
		/// Takes the database id as a parameter instead of calling extractDBID, so the caller picks
		/// the target database; the trace lines omit con.
		/// </summary>
		public void ClickDocDeactivateUnVerifiedPatients(Guid dbid, DateTime RefDate)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocDeactivateUnVerifiedPatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

			using (var db = new SqlDatabaseConnectionLazy(this.server, getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocDeactivateUnVerifiedPatients(RefDate);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocDeactivateUnVerifiedPatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
		}

		public void ClickDocPatientsRunUpdate()
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocPatientsRunUpdate|{1}|{2}|", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));

			var dbid = this.extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, this.getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocPatientsRunUpdate();
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocPatientsRunUpdate|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		public void ClickDocCorrelatorsRunUpdate()
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocCorrelatorsRunUpdate|{1}|{2}|", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));

			var dbid = this.extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, this.getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocCorrelatorsRunUpdate();
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocCorrelatorsRunUpdate|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
		}

		public void ClickDocSetPatientsSync(ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem)
		{
			var con = this.extractCON();
			Trace.WriteLineIf
			(
				ssIntf.Enabled,
				string.Format
				(
					"[{0}]|+ClickDocSetPatientsSync|{1}|{2}|",
					ssIntf.DisplayName,
					string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
					con
				)
			);

			var dbid = this.extractDBID();
			using (var db = new SqlDatabaseConnectionLazy(this.server, this.getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocSetPatientsSync(pats_sync_mode, pats_sync_extsystem);
			}

			Trace.WriteLineIf
			(
				ssIntf.Enabled,
				string.Format
				(
					"[{0}]|-ClickDocSetPatientsSync|{1}|{2}",
					ssIntf.DisplayName,
					string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
					con
				)
			);
		}

		/// <summary>
		/// Like ClickDocDeactivateUnVerifiedPatients, this method uses the dbid parameter rather
		/// than extractDBID to choose the database.
		/// </summary>
		public void ClickDocSetVerifiedPatients(Guid dbid, ClickDocPatient[] clickDocPatients)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocSetVerifiedPatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

			using (var db = new SqlDatabaseConnectionLazy(this.server, getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocSetVerifiedPatients(clickDocPatients);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocSetVerifiedPatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
		}

		/// <summary>
		/// Also opens the database given by the dbid parameter, not the one from extractDBID.
		/// </summary>
		public void ClickDocUpdatePatients(Guid dbid, ClickDocPatient[] clickDocPatients)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ClickDocUpdatePatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

			using (var db = new SqlDatabaseConnectionLazy(this.server, this.getMoniker(dbid), con, this.cache))
			{
				var loginInfoClone = this.cloneLoginInfo();
				var dataManagerServer = this.createIDataManagerServer(db, loginInfoClone);
				dataManagerServer.ClickDocUpdatePatients(clickDocPatients);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ClickDocUpdatePatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
		}

		/// <summary>
		/// Function provides create apopintment on server, using transactions, that means if function throws error, every part of appointment is delete
		///  with rolback, if everything is going alright, function release committed transaction
		/// </summary>
		/// <param name="appointmentUid">ActId of new appointment, it has to be defined in command line</param>
		/// <param name="operation">It is defined operation type of appointment, if is it new, or it is update</param>
		/// <param name="appointmentXml">Appointment by using XML format</param>
		public object CommitPendingAppointment(string appointmentUid, OperationType operation, XmlElement appointmentXml, int aisUserId, string compName, string clientId)
		{
			// Only traces the full argument list; the work is done by the CommitPendingAppointment
			// overload that takes just the operation and the XML.
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CommitPendingAppointment|{1}|{2}|{3}|{4}|{5}|{6}|{7}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appointmentUid, operation, appointmentXml?.OuterXml, aisUserId, compName, clientId));
			var result = this.CommitPendingAppointment(operation, appointmentXml);
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CommitPendingAppointment|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
			return result;
		}

		public XmlElement CommitCreateEsAppointments(XmlElement parameters)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CommitCreateEsAppointments|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, parameters?.OuterXml));

			var dbid = extractDBID();
			// The G3Assist check gets the raw parameters and the database id, and runs before any
			// connection is opened.
			G3AssistLifeManagerSupport.CheckCommitCreateEsAppointments(parameters, dbid);

			XmlElement xmlResult;
			using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(dbid), con, cache))
			{
				// The result is captured inside the using block and returned after the connection
				// has been disposed.
				xmlResult = createIDataManagerServer(db, cloneLoginInfo()).CommitCreateEsAppointments(parameters);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CommitCreateEsAppointments|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
			return xmlResult;
		}

		public XmlElement CommitDeleteEsAppointments(XmlElement parameters)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CommitDeleteEsAppointments|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, parameters?.OuterXml));

			var dbid = extractDBID();
			// The delete check mirrors the create path: it runs on the raw parameters and dbid
			// before the connection opens.
			G3AssistLifeManagerSupport.CheckCommitDeleteEsAppointments(parameters, dbid);

			XmlElement xmlResult;
			using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(dbid), con, cache))
			{
				xmlResult = createIDataManagerServer(db, cloneLoginInfo()).CommitDeleteEsAppointments(parameters);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CommitDeleteEsAppointments|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
			return xmlResult;
		}

		public XmlElement CommitUpdateEsAppointment(XmlElement parameters)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CommitUpdateEsAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, parameters?.OuterXml));

			var dbid = extractDBID();
			// Update uses a different gate from create and delete: it checks only the database id,
			// not the parameters.
			G3AssistLifeManagerSupport.FailIfServerLifeClientEnabled(dbid);

			XmlElement xmlResult;
			using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(dbid), con, cache))
			{
				xmlResult = createIDataManagerServer(db, cloneLoginInfo()).CommitUpdateEsAppointment(parameters);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CommitUpdateEsAppointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
			return xmlResult;
		}

		public ValidationResponse CopyRuleDefinitionToAnotherRule(CalendarWHDef originalCalendarDef, Guid whRuleFromId, Guid whRuleToId)
		{
			var con = this.extractCON();
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CopyRuleDefinitionToAnotherRule|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con, whRuleFromId, whRuleToId));
			var dbid = this.extractDBID();

			// The initial successful response is overwritten by the WH result whenever the using
			// block completes.
			var res = new ValidationResponse(true);
			using (var db = new SqlDatabaseConnectionLazy(this.server, getMoniker(dbid), con, cache))
			{
				var wh = this.createWHDataManagerServer(db, cloneLoginInfo());
				// The user list comes from the template loginInfo's AIS user id and computer name,
				// not from a per-call value. The WH copy operation then receives that list.
				var users = this.GetUsers(loginInfo.AisUserId, loginInfo.CompName);
				res = wh.CopyRuleDefinitionToAnotherRule(originalCalendarDef, whRuleFromId, whRuleToId, users);
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CopyRuleDefinitionToAnotherRule|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), con));
			return res;
		}
	}
}
