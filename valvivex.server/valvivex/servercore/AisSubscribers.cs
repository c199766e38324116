/*
 * Lists and looks up AIS database descriptions stored in the main PostgreSQL database. Every
 * lookup goes through getDatabaseAisInfosByDbnameFromCon, which opens a main-database connection
 * and reads raw DatabaseAisInfoDb rows. It converts each row with
 * DatabaseAisInfo.CreateFromDatabaseAisInfoDb and drops rows that fail to convert. Lookup by id
 * first maps the Guid to an "ais" name, while lookup by type and URL scans the whole list. The
 * explicit IDatabaseClusterManager members ignore the configuration they are given and resolve
 * IEvroVioConfig2 from a new container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Web;
using altetro;
using valvivex.lib;
using valvivex.servermanager;

namespace valvivex.servercore
{
	/// <summary>
	/// Profiduje databázi k zadanému databázovému clusteru v PostgreSQL
	/// </summary>
	public class AisSubscribers : IDatabaseClusterManager
	{
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AisSubscribers).Name.ToLowerInvariant()
			, string.Format("Protokoluje rozhraní {0}", typeof(AisSubscribers))
			, "1"
			);

		#region Public methods and operators

		public static DatabaseAisInfo Create(Guid dbid, IEvroVioConfig2 serverConfig)
		{
			Logger.WriteToLog(ssIntf, "+Create"
					, dbid
					, serverConfig
					);
			// Turns the Guid into the stored name before the lookup, so the id and name overloads
			// reach the same record.
			string dbName = DatabaseAisInfoHelper.GenerateDbName(dbid);
			DatabaseAisInfo retDbAisInfo = Create(dbName, serverConfig);
			Logger.WriteToLog(ssIntf, "-Create"
				, retDbAisInfo?.DbName
				, retDbAisInfo?.AisUrl
				, retDbAisInfo?.ApplicationInfo?.OuterXml
				);
			return retDbAisInfo;
		}

		public static DatabaseAisInfo Create(string dbName, IEvroVioConfig2 serverConfig)
		{
			// Returns null when no row for that name converts successfully, because rows that fail
			// conversion are dropped.
			return getDatabaseAisInfosByDbnameFromCon(serverConfig, dbName).FirstOrDefault();
		}

		public static string GenerateDbName(Guid dbId)
		{
			// Example: Guid 0f8fad5b-d9cb-469f-a165-70867728950e becomes
			// "ais0f8fad5bd9cb469fa16570867728950e".
			return string.Format("ais{0}", dbId.ToString("N")).ToLowerInvariant();
		}

		public static IEnumerable<DatabaseAisInfo> GetAisList(IEvroVioConfig2 serverConfig)
		{
			Logger.WriteToLog(ssIntf, "+GetAisList", serverConfig);
			// Passes null instead of a name; the array is filled at once, so the connection is
			// already closed when callers enumerate it.
			DatabaseAisInfo[] retVal = getDatabaseAisInfosByDbnameFromCon(serverConfig, null).ToArray();
			Logger.WriteToLog(ssIntf, "-GetAisList", retVal != null ? retVal.Length : -1);
			return retVal;
		}

		#endregion

		#region Implemented Interface Methods

		public IDatabaseAisInfo GetDatabaseAisInfoByAisTypeAndUrl(IEvroVioConfig2 serverConfig, string aistype, string aisurl)
		{
			Logger.WriteToLog(ssIntf, "+GetDatabaseAisInfoByAisTypeAndUrl", serverConfig, aistype, aisurl);
			IDatabaseAisInfo retVal = null;
			DatabaseAisInfo[] aisList = GetAisList(serverConfig).ToArray();
			foreach (DatabaseAisInfo databaseAisInfo in aisList)
			{
				if (aistype.Equals(databaseAisInfo.AisType) && aisurl.Equals(databaseAisInfo.AisUrl.OriginalString))
				{
					retVal = databaseAisInfo;
					break;
				}
			}
			Logger.WriteToLog(ssIntf, "-GetDatabaseAisInfoByAisTypeAndUrl", retVal);
			return retVal;
		}

		public IDatabaseAisInfo GetDatabaseAisInfoByDbId(IEvroVioConfig2 serverConfig, Guid dbid)
		{
			Logger.WriteToLog(ssIntf, "+GetDatabaseAisInfoByDbId", serverConfig, dbid);
			string dbname = GenerateDbName(dbid);
			IDatabaseAisInfo retVal = Create(dbname, serverConfig);
			Logger.WriteToLog(ssIntf, "-GetDatabaseAisInfoByDbId", retVal);
			return retVal;
		}

		public IEnumerable<IDatabaseAisInfo> GetDatabaseAisInfos(IEvroVioConfig2 serverConfig)
		{
			Logger.WriteToLog(ssIntf, "+GetDatabaseAisInfos", serverConfig);
			DatabaseAisInfo[] retVal = GetAisList(serverConfig).ToArray();
			Logger.WriteToLog(ssIntf, "-GetDatabaseAisInfos", retVal != null ? retVal.Length : -1);
			return retVal;
		}
		#endregion

		IDatabaseAisInfo IDatabaseClusterManager.GetDatabaseAisInfoByDbId(IEvroVioConfig serverConfig, Guid dbid)
		{
			// The passed configuration is not used; a new container supplies the IEvroVioConfig2
			// instance instead.
			ValvivexContainer valvivexContainer = new ValvivexContainer();
			IEvroVioConfig2 serverConfig2 = valvivexContainer.Resolve<IEvroVioConfig2>();
			return this.GetDatabaseAisInfoByDbId(serverConfig2, dbid);
		}

		IEnumerable<IDatabaseAisInfo> IDatabaseClusterManager.GetDatabaseAisInfos(IEvroVioConfig serverConfig)
		{
			ValvivexContainer valvivexContainer = new ValvivexContainer();
			IEvroVioConfig2 serverConfig2 = valvivexContainer.Resolve<IEvroVioConfig2>();
			return this.GetDatabaseAisInfos(serverConfig2);
		}

		private static IEnumerable<DatabaseAisInfo> getDatabaseAisInfosByDbnameFromCon(IEvroVioConfig2 serverConfig, string dbName)
		{
			Logger.WriteToLog(ssIntf, "+getDatabaseAisInfosByDbnameFromCon");
			// Results are collected before the using block ends, so the connection is disposed
			// before anything is returned.
			Queue<DatabaseAisInfo> queue = new Queue<DatabaseAisInfo>();
			using (var evroVioPostgresMainDbConnection = new EvroVioPostgresMainDbConnection(serverConfig))
			{
				foreach (DatabaseAisInfoDb databaseAisInfoDb in evroVioPostgresMainDbConnection.GetDatabaseAisInfosByDbnameFromCon(dbName))
				{
					try
					{
						// A row whose conversion throws is logged with its name and XML and then
						// skipped, so one bad row does not fail the whole list; errors from the
						// query itself are not caught here.
						DatabaseAisInfo databaseAisInfo = DatabaseAisInfo.CreateFromDatabaseAisInfoDb(databaseAisInfoDb, serverConfig,
							new PostgresAisDbFactory(serverConfig)
							);
						queue.Enqueue(databaseAisInfo);
					}
					catch (Exception e)
					{
						Logger.WriteToLog(ssIntf, "getDatabaseAisInfosByDbnameFromCon", e, "Ignoring invalid DB", databaseAisInfoDb.DbName, databaseAisInfoDb.Doc);
						continue;
					}
				}
			}
			Logger.WriteToLog(ssIntf, "-getDatabaseAisInfosByDbnameFromCon");
			return queue;
		}
	}
}
