/*
 * Debounces appointment change notifications per appointment id and forwards one merged change to
 * the G2 connector after a quiet period. LogAppointmentChange records the first and the latest
 * change in throttleList and restarts a one-shot timer. When the timer fires, timerTick calls
 * processAppointmentChange, which opens a database connection and a G2 interface, merges the
 * changes and sends them; timerTick then drops the entry. FlushChangesByClientId and Dispose send
 * pending entries early. Every path that touches throttleList holds throttleListLock, and
 * processAppointmentChange relies on its caller holding it.
 */
using EBookingServer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading;

namespace EBooking
{
	public class AppointmentThrottlingManager : IDisposable, IAppointmentThrottlingManager
	{
		public const string DATABASE = "ebooking.pg";
		/// <summary>
		/// Quiet period in milliseconds: each new change to the same appointment pushes the send
		/// back by 8 seconds.
		/// </summary>
		private const int PERIOD = 8000;
		private readonly EBookingServer.IEBookingCache cache;
		private readonly IDatabaseAisInfoResolver databaseClusterManager;
		private readonly G2ServerCapabilities g2Capabilities;
		private readonly IG2ConnectorFactory g2ConnectorFactory;
		private readonly MSQL.SqlServer server;
		private static BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(AppointmentThrottlingManager).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AppointmentThrottlingManager).ToString(), "1");
		private static TraceSource TRACE = new TraceSource(typeof(AppointmentThrottlingManager).Name, SourceLevels.Information);
		private readonly object throttleListLock = new object();
		/// <summary>
		/// Keyed by appointment id. An entry lives from the first logged change until it is sent by
		/// the timer, a flush or Dispose.
		/// </summary>
		private IDictionary<Guid, PendingOperationInfo> throttleList = new Dictionary<Guid, PendingOperationInfo>();

		private class PendingOperationInfo
		{
			public readonly System.Threading.Timer timer;
			public valvivex.lib.IDatabaseAisInfo db;
			/// <summary>
			/// infoFirst is set only once and supplies the oldAppointment of the merged change.
			/// infoLast is replaced by every later change.
			/// </summary>
			public AppointmentChangeInfo infoFirst;
			public AppointmentChangeInfo infoLast;
			public valvivex.lib.service.ILoginInfoServerSide2 LoginInfo;
			public PendingOperationInfo(Timer timer)
			{
				this.timer = timer;
			}
		}

		public AppointmentThrottlingManager(
			IG2ConnectorFactory g2ConnectorFactory,
			MSQL.SqlServer server,
			EBookingServer.IEBookingCache cache,
			IDatabaseAisInfoResolver databaseClusterManager,
			G2ServerCapabilities g2Capabilities)
		{
			this.databaseClusterManager = databaseClusterManager;
			this.g2ConnectorFactory = g2ConnectorFactory;
			this.server = server;
			this.cache = cache;
			this.g2Capabilities = g2Capabilities;
		}

		/// <summary>
		/// Sends every pending change at once, then disposes the timers and empties the list. Each
		/// entry stays in throttleList while it is processed, because processAppointmentChange
		/// looks it up there.
		/// </summary>
		public void Dispose()
		{
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
			lock (throttleListLock)
			{
				foreach (KeyValuePair<Guid, PendingOperationInfo> pendingOperationInfo in throttleList)
				{
					try
					{
						processAppointmentChange(pendingOperationInfo.Key);
					}
					catch (Exception x)
					{
						Trace.WriteLine(x.ToString());
					}
					try
					{
						pendingOperationInfo.Value.timer.Dispose();
					}
					catch (Exception x)
					{
						Trace.WriteLine(x.ToString());
					}
				}
				throttleList.Clear();
			}
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
		}

		[SuppressMessage("Usage", "CA2213:DisposableFieldslShouldBeDisposed", MessageId = "timer", Justification = "Objects should be disposed")]
		public void FlushChangesByClientId(Guid dbId, string clientId)
		{
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|+{1}|{2}|{3}|{4}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), dbId, clientId));
			lock (throttleListLock)
			{
				// Matched ids are removed after the loop, since removing from a dictionary while
				// enumerating it would throw.
				Queue<Guid> processed = new Queue<Guid>();

				foreach (KeyValuePair<Guid, PendingOperationInfo> pendingOperationInfo in throttleList)
				{
					bool process = false;
					try
					{
						// Matches on the database id and on the client id of the latest change
						// only. A failure here skips the entry and leaves it pending.
						if (object.Equals(pendingOperationInfo.Value.db.Dbid, dbId) &&
							pendingOperationInfo.Value.infoLast.ClientId == clientId)
						{
							processAppointmentChange(pendingOperationInfo.Key);
							processed.Enqueue(pendingOperationInfo.Key);
							process = true;
						}
					}
					catch (Exception x)
					{
						Trace.WriteLine(x.ToString());
					}
					try
					{
						if (process)
							pendingOperationInfo.Value.timer.Dispose();
					}
					catch (Exception x)
					{
						Trace.WriteLine(x.ToString());
					}
				}

				foreach (Guid processedId in processed)
				{
					throttleList.Remove(processedId);
				}

			}
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
		}

		public void LogAppointmentChange(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, AppointmentChangeInfo info)
		{
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|+{1}|{2}|{3}|{4}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), loginInfo, info));
			lock (throttleListLock)
			{
				// The id comes from the new appointment, else from the old one. A change with
				// neither is ignored.
				Guid? id = null;
				if (info.newAppointment != null)
					id = info.newAppointment.Id;
				else if (info.oldAppointment != null)
					id = info.oldAppointment.Id;
				if (id != null)
				{
					if (!throttleList.TryGetValue((Guid)id, out var pendingInfo))
					{
						// Created stopped, so it cannot fire before the entry is in the list.
						pendingInfo = new PendingOperationInfo(new Timer(timerTick, id, Timeout.Infinite, Timeout.Infinite));
						throttleList.Add((Guid)id, pendingInfo);
					}
					// Stopping and then restarting the timer gives the debounce: changes at 0 s
					// and 5 s lead to one send at about 13 s.
					pendingInfo.timer.Change(Timeout.Infinite, Timeout.Infinite);
					pendingInfo.LoginInfo = loginInfo;
					// The database is resolved again from the latest login on each call, so the
					// last caller's database is used.
					pendingInfo.db = databaseClusterManager.GetDatabaseAisInfoByDbId(loginInfo.AisDbId);
					if (pendingInfo.infoFirst == null)
						pendingInfo.infoFirst = info;
					pendingInfo.infoLast = info;
					pendingInfo.timer.Change(PERIOD, Timeout.Infinite);
				}
			}
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
		}

		/// <summary>
		/// Example: Guid.Empty gives "ebooking.pg"; any other id gives the generated name, a dot
		/// and "ebooking.pg".
		/// </summary>
		static string getMoniker(Guid dbid)
		{
			string result;
			if (dbid.Equals(Guid.Empty))
				result = DATABASE;
			else
				result = $"{valvivex.servercore.AisSubscribers.GenerateDbName(dbid)}.{DATABASE}";
			return result;
		}

		/// <summary>
		/// Merges the pending changes into infoLast, which is also returned as changeInfo, and
		/// decides whether they need sending. The merged change keeps the oldAppointment of the
		/// first change, so the latest state is compared with the state before the first change.
		/// Returns true only for a Create or Modify whose new appointment is not a pre-appointment,
		/// or for a Cancel, Remove or Undelete whose old appointment is not one. In that case the
		/// physician ids are the owner ids of the old and new calendars, or null when a calendar is
		/// not found.
		/// </summary>
		private bool generateLogAppointmentChangeParameters(
			DataManagerServerReadOnlyImpl inner,
			PendingOperationInfo pendingInfo,
			out AppointmentChangeInfo changeInfo,
			out string oldPhysicianAisId,
			out string newPhysicianAisId)
		{
			changeInfo = pendingInfo.infoLast;
			oldPhysicianAisId = null;
			newPhysicianAisId = null;
			pendingInfo.infoLast.oldAppointment = pendingInfo.infoFirst.oldAppointment;
			bool localChange = false;
			switch (pendingInfo.infoLast.ActionType)
			{
				case EbookingContract.ActionType.Create:
				case EbookingContract.ActionType.Modify:
					if (pendingInfo.infoLast.newAppointment != null && !pendingInfo.infoLast.newAppointment.PreAppointment) {
						if (pendingInfo.infoLast.ActionType == EbookingContract.ActionType.Modify &&
							pendingInfo.infoLast.oldAppointment != null &&
							pendingInfo.infoLast.oldAppointment.PreAppointment) {
								//transakce zmenila preAppointment na appointment, 
								//vyuzieme situaci na premenu na add
								pendingInfo.infoLast.ActionType = EbookingContract.ActionType.Create;
								// With oldAppointment cleared, the old physician id below stays
								// null.
								pendingInfo.infoLast.oldAppointment = null;
						}
						localChange = true;
					}
					break;
				case EbookingContract.ActionType.Cancel:
				case EbookingContract.ActionType.Remove:
				case EbookingContract.ActionType.Undelete:
					if (pendingInfo.infoLast.oldAppointment != null && !pendingInfo.infoLast.oldAppointment.PreAppointment)
						localChange = true;
					break;
			}
			if (localChange)
			{
				// musime synchronizovat, provedly jsme neco relevantniho
				if (pendingInfo.infoLast.oldAppointment != null)
				{
					var calendar = inner.GetCalendar(pendingInfo.infoLast.oldAppointment.CalendarId);
					if (calendar != null)
						oldPhysicianAisId = calendar.OwnerAisId;
				}
				else
					oldPhysicianAisId = null;
				if (pendingInfo.infoLast.newAppointment != null)
				{
					var calendar = inner.GetCalendar(pendingInfo.infoLast.newAppointment.CalendarId);
					if (calendar != null)
						newPhysicianAisId = calendar.OwnerAisId;
				}
				else
					newPhysicianAisId = null;
			}
			return localChange;
		}

		/// <summary>
		/// Does not lock; callers must hold throttleListLock. It neither removes the entry nor
		/// disposes its timer, leaving that to the caller, and an unknown id does nothing.
		/// Exceptions are traced and swallowed, so callers looping over several entries carry on.
		/// </summary>
		private void processAppointmentChange(Guid appointmentChangeId)
		{
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), appointmentChangeId));
			try
			{
				if (throttleList.TryGetValue(appointmentChangeId, out var pendingInfo))
				{
					// A new connection and a new G2 interface are opened for each send and
					// disposed by the using blocks when the send ends.
					var conn = new EBookingServer.SqlDatabaseConnectionLazy(
						server,
						getMoniker(pendingInfo.db.Dbid),
						Guid.NewGuid().ToString(),
						cache);
					using (conn)
					{
						using (IG2Interface2 g2Connector = g2ConnectorFactory.CreateG2Interface(pendingInfo.db))
						{
							var inner = new DataManagerServerReadOnlyImpl(pendingInfo.LoginInfo, conn, cache);
							if (generateLogAppointmentChangeParameters(inner, pendingInfo, out var changeInfo, out var oldPhysicianAisId, out var newPhysicianAisId))
							{
								var g2ca = new G2ConnectorAdaptor(pendingInfo.db.Dbid, g2Connector, g2Capabilities);
								g2ca.LogAppointmentChange(changeInfo, oldPhysicianAisId, newPhysicianAisId, pendingInfo.LoginInfo);
								TRACE.TraceInformation("g2Connector.LogAppointmentChange(pendingInfo.infoLast);");
							}
						}
					}
				}
			}
			catch (Exception x)
			{
				Trace.WriteLine(x.ToString());
			}
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
		}

		[SuppressMessage("Usage", "CA2213:DisposableFieldslShouldBeDisposed", MessageId = "timer", Justification = "Objects should be disposed")]
		private void timerTick(object state)
		{
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
			// Sending happens inside the lock, so LogAppointmentChange and flushes wait until it
			// completes. If a flush or Dispose has already handled this id, the lookup fails and
			// the tick removes nothing.
			lock (throttleListLock)
			{
				var appointmentChangeId = (Guid)state;
				processAppointmentChange(appointmentChangeId);
				if (throttleList.TryGetValue(appointmentChangeId, out var pendingInfo))
				{
					try
					{
						pendingInfo.timer.Dispose();
					}
					catch (Exception x)
					{
						Trace.WriteLine(x.ToString());
					}
				}
				throttleList.Remove(appointmentChangeId);
			}
			if (ssIntf.Enabled)
				Trace.WriteLine(string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, MethodBase.GetCurrentMethod().Name, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
		}
	}
}
