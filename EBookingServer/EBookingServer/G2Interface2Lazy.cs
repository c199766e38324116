/*
 * Delays creating the real G2 interface until the first Invoke, using the shared factory and the
 * AIS configuration given at construction. Invoke forwards each call and traces its input, output
 * and failures. Dispose releases the real interface and clears the field, so a later Invoke would
 * create a new one.
 */
using System;
using ixberen;
using System.Diagnostics;
using EBooking;
using Newtonsoft.Json.Linq;
using valvivex.lib;
using System.Threading;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class G2Interface2Lazy : IG2Interface2
	{
		static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G2Interface2Lazy).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G2Interface2Lazy).ToString(), "0");
		/// <summary>
		/// Controls the create and dispose traces, separately from ssIntf's call traces; both
		/// switches are off by default.
		/// </summary>
		static BooleanSwitch ssResourceIntf = new BooleanSwitch(typeof(G2Interface2Lazy).Name.ToLowerInvariant() + "Resource", "Protokoluje rozhranni " + typeof(G2Interface2Lazy).ToString(), "0");

		private IDatabaseAisInfo aisConfig;
		private G2ConnectorFactory g2ConnectorFactory;
		private IG2Interface2 g2interface;
		private object g2Lock = new object();

		public G2Interface2Lazy(G2ConnectorFactory g2ConnectorFactory, IDatabaseAisInfo aisConfig)
		{
			this.g2ConnectorFactory = g2ConnectorFactory;
			this.aisConfig = aisConfig;
		}

		/// <summary>
		/// Read straight from the configuration, so no connection is needed.
		/// </summary>
		public string AisType => aisConfig.AisType;



		public void Dispose()
		{
			Trace.WriteLineIf(ssResourceIntf.Enabled, string.Format("[{0}]|+Dispose|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
			if (g2interface != null)
			{
				g2interface.Dispose();
				Trace.WriteLineIf(ssResourceIntf.Enabled, string.Format("[{0}]|DISPOSED g2interface|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
				g2interface = null;
			}
			Trace.WriteLineIf(ssResourceIntf.Enabled, string.Format("[{0}]|-Dispose|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
		}

		public JObject Invoke(string g2Func, JContainer inputJson)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Invoke|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), g2Func, inputJson));

			// Double-checked locking: the outer test skips the lock once the interface exists, and
			// the inner test stops a thread that waited on the lock from creating a second
			// interface.
			if (g2interface == null)
			{
				lock (g2Lock)
				{
					if (g2interface == null)
					{
						g2interface = g2ConnectorFactory.CreateG2Interface(aisConfig);
						Trace.WriteLineIf(ssResourceIntf.Enabled, string.Format("[{0}]|CREATED g2interface|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), g2Func, inputJson));
					}
				}
			}

			// This value is replaced by the call's result. Any exception is traced and rethrown
			// with "throw;", which keeps the original stack trace.
			JObject ret = new JObject();
			try
			{
				ret = g2interface.Invoke(g2Func, inputJson);
			}
			catch(Exception ex)
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Invoke.EX|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), g2Func, inputJson, ex));
				throw;
			}
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Invoke|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), g2Func, inputJson, ret));
			return ret;
		}
	}
}
