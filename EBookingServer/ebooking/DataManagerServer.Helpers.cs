using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBookingServer;
using EBookingServer.ClickDoc;
using MSQL;
using valvivex.lib.service;

namespace EBooking
{
	/// <summary>
	/// Helpers of the service facade: who calls (login info of the request), which database, the data managers built per call
	/// and the permission check.
	/// </summary>
	public partial class DataManagerServer
	{
		/// <summary>Creates the per-call login info (the WCF host passes one reading the HTTP headers of the current call).</summary>
		public interface ILoginInfoServerSide2Factory
		{
			ILoginInfoServerSide2 Create(IAisDbIdLookupService lookupAisId);
		}

		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DataManagerServer).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DataManagerServer).ToString(), "1");

		public SqlServer Server => server;

		private static string now => string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId);

		private static void traceIn(string operation, params object[] args)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, operation, now, string.Join("|", args)));
		}

		private static void traceOut(string operation, params object[] args)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, operation, now, string.Join("|", args)));
		}

		/// <summary>Connection (session) id of the calling client.</summary>
		private string extractCON()
		{
			return loginInfo.ConnectionId;
		}

		/// <summary>Database (AIS practice) the call is about.</summary>
		private Guid extractDBID()
		{
			return loginInfo.AisDbId;
		}

		private string getMoniker(Guid dbid)
		{
			return DatabaseAisInfoCatalog.GetMoniker(dbid);
		}

		/// <summary>
		/// Snapshot of the login info of the current call; the arguments fill what the caller did not send in its headers.
		/// </summary>
		private ILoginInfoServerSide2 cloneLoginInfo(int aisUserId = -1, string aisAuthUserId = null, string compName = null, string clientId = null)
		{
			return EBookingServer.LoginInfo.Create(loginInfo, aisUserId, aisAuthUserId, compName, clientId);
		}

		/// <summary>Login info of a database used by the background work (no client call behind it).</summary>
		private ILoginInfoServerSide2 backgroundLoginInfo(Guid dbid)
		{
			var aisInfo = databaseAisInfoCatalog.GetDatabaseAisInfoByDbId(dbid);
			return new EBookingServer.LoginInfo(dbid, -2, null, Environment.MachineName, string.Empty, string.Empty, string.Empty, aisInfo?.AisType, aisInfo?.AisUrl?.ToString());
		}

		private DataManagerServerImpl createIDataManagerServer(SqlDatabaseConnectionLazy db, ILoginInfoServerSide2 loginInfoClone)
		{
			return new DataManagerServerImpl(loginInfoClone, db, cache, externalCalendarSynchronizer);
		}

		private WHDataManagerServerImpl createWHDataManagerServer(SqlDatabaseConnectionLazy db, ILoginInfoServerSide2 loginInfoClone)
		{
			return new WHDataManagerServerImpl(createIDataManagerServer(db, loginInfoClone), new DatabaseUsers(this, loginInfoClone));
		}

		/// <summary>Runs <paramref name="call"/> against the practice system (G2) of the database.</summary>
		private T withG2<T>(Guid dbid, ILoginInfoServerSide2 loginInfoClone, DataManagerServerImpl dm, Func<DataManagerSuperior, G2ConnectorAdaptor, T> call)
		{
			using (var g2 = g2ConnectorFactory.CreateG2Interface(databaseAisInfoCatalog.GetDatabaseAisInfoByDbId(dbid)))
			{
				var adaptor = new G2ConnectorAdaptor(dbid, g2, g2ServerCapabilities);
				return call(new DataManagerSuperior(adaptor, cache, loginInfoClone, dm), adaptor);
			}
		}

		/// <summary>One facade call: connection of the caller's database, its data manager, then <paramref name="call"/>.</summary>
		private T invoke<T>(string operation, Func<DataManagerServerImpl, ILoginInfoServerSide2, T> call, int aisUserId = -1, string compName = null, string clientId = null)
		{
			var con = extractCON();
			traceIn(operation, con);
			var dbid = extractDBID();
			T result;
			using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(dbid), con, cache))
			{
				var loginInfoClone = cloneLoginInfo(aisUserId, null, compName, clientId);
				result = call(createIDataManagerServer(db, loginInfoClone), loginInfoClone);
			}
			traceOut(operation, con);
			return result;
		}

		private void invoke(string operation, Action<DataManagerServerImpl> call, int aisUserId = -1, string compName = null, string clientId = null)
		{
			invoke<object>(operation, (dm, li) => { call(dm); return null; }, aisUserId, compName, clientId);
		}

		private T invokeWH<T>(string operation, Func<WHDataManagerServerImpl, DataManagerServerImpl, T> call)
		{
			return invoke(operation, (dm, li) => call(new WHDataManagerServerImpl(dm, new DatabaseUsers(this, li)), dm));
		}

		private T invokeG2<T>(string operation, Func<DataManagerServerImpl, DataManagerSuperior, G2ConnectorAdaptor, T> call, int aisUserId = -1, string compName = null, string clientId = null)
		{
			return invoke(operation, (dm, li) => withG2(li.AisDbId, li, dm, (superior, adaptor) => call(dm, superior, adaptor)), aisUserId, compName, clientId);
		}

		/// <summary>Permission checks are on unless AppSetting usePermissions is "0".</summary>
		private bool IsCheckUserPermissionsOn()
		{
			return !"0".Equals(ConfigurationManager.AppSettings["usePermissions"]);
		}

		private PermissionResponse CheckPermissions(DataManagerServerImpl dataManagerServer, PermissionRole role, Appointment origApp, Appointment newApp, Guid calendarId, bool throwIfDenied)
		{
			var response = permissionAdmin.IsUserInRole(dataManagerServer, this, dataManagerServer.LoginInfo, role, origApp, newApp, calendarId);
			if (!response.Successful && throwIfDenied)
			{
				throw new FaultException(response.ErrorMessage ?? role.ToString());
			}
			return response;
		}

		private User[] getUsers(DataManagerServerImpl dm, ILoginInfoServerSide2 li, bool includeDisabled)
		{
			return withG2(li.AisDbId, li, dm, (superior, adaptor) => new CachedG2ConnectorAdaptor(adaptor, cache, li).GetUsers(dm, includeDisabled));
		}

		private AuthorizedUser[] getAuthUsers(DataManagerServerImpl dm, ILoginInfoServerSide2 li)
		{
			var authUsers = cache.GetAuthUsers(li.AisDbId);
			if (authUsers == null)
			{
				authUsers = withG2(li.AisDbId, li, dm, (superior, adaptor) => superior.GetAuthUsers());
				dm.UpdateUsersPermissions(authUsers);
				cache.SetAuthUsers(authUsers, li.AisDbId);
			}
			return authUsers;
		}

		/// <summary>Users of one database for the working-hours manager (G2WHDataManager bound to the database of the call).</summary>
		private class DatabaseUsers : G2WHDataManager
		{
			private readonly DataManagerServer owner;
			private readonly ILoginInfoServerSide2 loginInfo;

			public DatabaseUsers(DataManagerServer owner, ILoginInfoServerSide2 loginInfo)
			{
				this.owner = owner;
				this.loginInfo = loginInfo;
			}

			public User[] GetUsers(int aisUserId, string compName)
			{
				using (var db = new SqlDatabaseConnectionLazy(owner.server, owner.getMoniker(loginInfo.AisDbId), loginInfo.ConnectionId, owner.cache))
				{
					return owner.getUsers(owner.createIDataManagerServer(db, loginInfo), loginInfo, false);
				}
			}
		}

		/// <summary>Background work started with the service: print renderer warm-up.</summary>
		private void startBackgroundTasks()
		{
			var token = cts.Token;
			warmupTask = Task.Factory.StartNew(() =>
			{
				try
				{
					new PrintManagementServer(this, loginInfo).Warmup();
				}
				catch (Exception ex)
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|warmup failed|{1}|{2}", ssIntf.DisplayName, now, ex.Message));
				}
			}, token);
		}

		public void Dispose()
		{
			traceIn("Dispose");
			cts.Cancel();
			clickDocG2PatientsLoader?.Dispose();
			clickDockSynchronizerBackgroundJob?.Dispose();
			eservicesSynchronizerBackgroundJob?.Dispose();
			externalCalendarSynchronizer?.Dispose();
			mapUsrAvSubjectSubscription?.Dispose();
			DelayedG2ChangeNotifier?.Dispose();
			getUnsynchronizedAppointmentsLock?.Dispose();
			traceOut("Dispose");
		}
	}
}
