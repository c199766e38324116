/*
 * Holds up to two database connections per instance and creates each one only on first request: an
 * MSQL connection built from the stored server, moniker, session id and schema cache, and a
 * PostgreSQL connection to a local server. Each connection field has its own lock, so concurrent
 * callers of GetConnection or GetConnectionNpgsql get the same single instance. Dispose releases
 * whichever connections were actually created.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;

using Npgsql;

namespace EBookingServer
{
	using ConnectionType = System.Data.SqlClient.SqlConnection;

	public class SqlDatabaseConnectionLazy: IDisposable
	{

		/// <summary>
		/// Both switches default to "0", so tracing stays off unless configuration enables them;
		/// ssIntf traces constructors and connection creation, ssIntfData traces GetConnection
		/// entry and exit.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch(
			typeof(SqlDatabaseConnectionLazy).Name,
			"Protokoluje rozhranni " + typeof(SqlDatabaseConnectionLazy).ToString(), "0");
		private static BooleanSwitch ssIntfData = new BooleanSwitch(
			typeof(SqlDatabaseConnectionLazy).Name + "Data",
			"Protokoluje rozhranni " + typeof(SqlDatabaseConnectionLazy).ToString() + " Data", "0");
		/// <summary>
		/// Stays null until GetConnection runs, unless the MSQL.SqlDatabase constructor set it
		/// eagerly.
		/// </summary>
		private MSQL.SqlDatabaseConnection con;
		// Lock pro ochranu zápisu do con.
		private Object conLock = new Object();

		private NpgsqlConnection conNpgsql;
		// Lock pro ochranu zápisu do conNpgsql.
		private Object conNpgsqlLock = new Object();

		private string moniker;
		private MSQL.ISchemaReaderCache schemaReaderCache;
		private MSQL.SqlServer server;
		private string sessionId;

		/// <summary>
		/// Only stores the arguments; GetConnection uses them later to build the connection.
		/// </summary>
		public SqlDatabaseConnectionLazy(MSQL.SqlServer server, string moniker, string sessionId = null, MSQL.ISchemaReaderCache schemaReaderCache = null)
		{
			if (ssIntf.Enabled)
				System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|+SqlDatabaseConnectionLazy|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));

			this.server = server;
			this.moniker = moniker;
			this.sessionId = sessionId;
			this.schemaReaderCache = schemaReaderCache;

			if (ssIntf.Enabled)
				System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|-SqlDatabaseConnectionLazy|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));
		}

		/// <summary>
		/// Creates the connection right away and leaves server, sessionId and schemaReaderCache
		/// null; GetConnection never needs them, because con is already set.
		/// </summary>
		public SqlDatabaseConnectionLazy(MSQL.SqlDatabase sqlDatabase)
		{
			if (ssIntf.Enabled)
				System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|+SqlDatabaseConnectionLazy|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));

			this.moniker = sqlDatabase.Moniker;
			this.con = new MSQL.SqlDatabaseConnection(sqlDatabase);

			if (ssIntf.Enabled)
				System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|-SqlDatabaseConnectionLazy|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));
		}

		/// <summary>
		/// Either field may still be null if its getter was never called, so each is checked before
		/// disposing.
		/// </summary>
		public void Dispose()
		{
			if (this.con != null) {
				this.con.Dispose();
			}
			if (this.conNpgsql != null) {
				this.conNpgsql.Dispose();
			}
		}

		internal MSQL.SqlDatabaseConnection GetConnection()
		{
			if (ssIntfData.Enabled)
				System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|+GetConnection|{2}", ssIntfData.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));

			MSQL.SqlDatabaseConnection local;
			// Creation and the read into local both happen under the lock, so racing threads
			// cannot create two connections.
			lock (conLock) {
				if (con == null) {
					con = new MSQL.SqlDatabaseConnection(server, moniker, sessionId, schemaReaderCache);
					if (ssIntf.Enabled)
						System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|CREATED SqlDatabaseConnection|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));
				}
				local = con;
			}

			if (ssIntfData.Enabled)
				System.Diagnostics.Trace.WriteLine(String.Format("[{0}]|{1}|-GetConnection|{2}", ssIntfData.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.sessionId));
			return local;
		}

		internal NpgsqlConnection GetConnectionNpgsql()
		{
			NpgsqlConnection local = null;
			lock (conNpgsqlLock) {
				if (conNpgsql == null) {
					int CommandTimeout = 60;
					// When the settings are missing, the user defaults to "ebooking" and the
					// password defaults to the user name.
					string user = System.Configuration.ConfigurationManager.AppSettings["EbookingDbUser"] ?? "ebooking";
					string password = System.Configuration.ConfigurationManager.AppSettings["EbookingDbPassword"] ?? user;
					int port = 12379;
					// The database name is the part of the moniker before the first dot, so
					// "shop.main" gives "shop"; a moniker with no dot is used whole.
					string database = moniker.Split('.')[0];
					string connStr = String.Format("Server=127.0.0.1;Port={2};Database={3};User ID={0};Password={1};Encoding=UTF8;CommandTimeout=180;Pooling=True;MaxPoolSize={4};MinPoolSize=5;Connection Idle Lifetime=300;Enlist=false", user, password, port, database, CommandTimeout);
					NpgsqlConnection created = new NpgsqlConnection(connStr);
					// If Open throws, the new connection is disposed and the exception is
					// rethrown; conNpgsql stays null, so the next call tries again.
					try {
						created.Open();
					} catch {
						created.Dispose();
						throw;
					}
					conNpgsql = created;
				}
				local = conNpgsql;
			}
			return local;
		}
	}
}
