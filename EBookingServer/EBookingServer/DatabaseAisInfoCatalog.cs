/*
 * Resolves AIS database information by database id and looks up an AIS id by type and URL, backed
 * by an IDatabaseAisInfoCache. Cache misses are filled from AisSubscribers, using configuration
 * resolved from a new ValvivexContainer. AisInfos reloads the list on every get and refreshes the
 * cache entry by entry. LookupAisId builds the whole catalog once under a lock and afterwards
 * reads it from the cache.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using valvivex.lib;
using valvivex.lib.service;
using valvivex.servercore;
using valvivex.servermanager;

using altetro;

using Dapper;

using EBooking;
using ixberen;
using MSQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class DatabaseAisInfoCatalog : IDatabaseAisInfoResolver, IAisDbIdLookupService
	{
		static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DatabaseAisInfoCatalog).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DatabaseAisInfoCatalog).ToString(), "0");

		public const string DATABASE = "ebooking.pg";
		private IDatabaseAisInfoCache cache;
		private SqlServer server;
		private object aisInfosLock = new object();

		/// <summary>
		/// Reloads on every get and overwrites cached entries one by one. Returns null, not an
		/// empty array, when the subscriber list is null.
		/// </summary>
		public DatabaseAisInfo[] AisInfos
		{
			get
			{
				DatabaseAisInfo[] dbInfos = null;
				var aisList = AisSubscribers.GetAisList(new ValvivexContainer().Resolve<IEvroVioConfig2>());
				if (aisList != null)
				{
					dbInfos = aisList.Where(aisInfo => aisInfo != null).ToArray();

					foreach (var aisInfo in dbInfos)
					{
						cache.SetDatabaseAisInfo(aisInfo);
					}

				}
				return dbInfos;
			}
		}

		public DatabaseAisInfoCatalog(IDatabaseAisInfoCache cache, SqlServer server)
		{
			this.cache = cache;
			this.server = server;
		}

		/// <summary>
		/// The empty Guid maps to the bare "ebooking.pg". Any other id gets its generated database
		/// name and a dot in front of it.
		/// </summary>
		public static string GetMoniker(Guid dbid)
		{
			string moniker;
			if (dbid.Equals(Guid.Empty))
			{
				moniker = DatabaseAisInfoCatalog.DATABASE;
			}
			else
			{
				moniker = string.Format("{0}.{1}", AisSubscribers.GenerateDbName(dbid), DatabaseAisInfoCatalog.DATABASE);
			}
			return moniker;
		}

		/// <summary>
		/// Checks the cache first. On a miss the info is created from configuration and stored only
		/// if creation returned non-null, so a failed lookup is tried again on the next call.
		/// </summary>
		public IDatabaseAisInfo GetDatabaseAisInfoByDbId(Guid dbId)
		{
			var dbAisInfo = cache.GetDatabaseAisInfoByDbId(dbId);
			if (dbAisInfo == null)
			{
				var config = new ValvivexContainer().Resolve<IEvroVioConfig2>();
				dbAisInfo = AisSubscribers.Create(AisSubscribers.GenerateDbName(dbId), config);
				if (dbAisInfo != null)
				{
					cache.SetDatabaseAisInfo(dbAisInfo);
				}
			}

			return dbAisInfo;
		}

		public Guid? LookupAisId(string aisType, string aisUrl)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+LookupAisId|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisType, aisUrl));
			Guid? aisId;

			// The lock stops two threads from both building and storing the catalog while the
			// cache is empty; the lookup itself also runs under it.
			lock (aisInfosLock)
			{
				var dbAisInfos = cache.GetDatabaseAisInfos();
				if (dbAisInfos == null)
				{
					var aisInfoList = AisSubscribers.GetAisList(new ValvivexContainer().Resolve<IEvroVioConfig2>()).ToArray();
					if (aisInfoList != null)
					{
						dbAisInfos = new DatabaseAisInfosCatalog(aisInfoList);
						cache.SetDatabaseAisInfos(dbAisInfos);
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|LookupAisId - DbAisInfos to cache|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
					}
				}

				// Gives null when no catalog could be obtained or when the type and URL match
				// nothing.
				aisId = dbAisInfos?.LookupAisId(aisType, aisUrl);
			}
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-LookupAisId|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), aisId.ToString()));

			return aisId;
		}
	}
}
