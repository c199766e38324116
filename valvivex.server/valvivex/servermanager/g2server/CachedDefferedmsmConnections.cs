/*
 * Keeps one deferred G2 connection per cache server, keyed by host and port from the AIS URL.
 * ObtainCacheImplDeffered looks the key up under a lock and, on a miss, wraps a factory for either
 * the chunked direct implementation or the msm-based one in G2PcdrCacheImplDeffered, then stores
 * it; later callers for the same server get that same instance. Dispose disposes every cached
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using valvivex.lib;

namespace valvivex.servermanager.g2server
{
  public class CachedDefferedmsmConnections : IDisposable
  {
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(CachedDefferedmsmConnections).Name.ToLowerInvariant()
      , "Protokoluje rozhranni " + typeof(CachedDefferedmsmConnections).ToString(), "1");

    /// <summary>
    /// Keys have the form "host:port"; entries are added only inside the lock in
    /// ObtainCacheImplDeffered.
    /// </summary>
    private Dictionary<string, IG2InterfaceWithUrl> cacheConnections = new Dictionary<string, IG2InterfaceWithUrl>();
    private Object g2ConnectorFactoryLock = new Object();


    public void Dispose()
    {
      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Dispose|{1}"
      , ssIntf.DisplayName, DateTime.Now.ToString("o")));

      // Each connection is disposed separately; a failure is always written to the trace, whatever
      // the switch, and the loop goes on with the rest.
      foreach (var conn in cacheConnections) {
        try {
          Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|disposing|{1}|{2}"
            , ssIntf.DisplayName, DateTime.Now.ToString("o"), conn.Key));
          conn.Value.Dispose();
        } catch (Exception ex) {
          Trace.WriteLine(string.Format("EXCEPTION during disposing connection from pool|{0}", conn.Key));
          Trace.WriteLine(ex.ToString());
        }
      }

      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Dispose|{1}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    /// <summary>
    /// The first request for a server decides the connection type; later requests for the same host
    /// and port get the cached instance whatever cacheConnectionType they pass. A null AisUrl
    /// throws before the lock is taken.
    /// </summary>
    public IG2InterfaceWithUrl ObtainCacheImplDeffered(IDatabaseAisInfo aisConfig, CacheConnectionType cacheConnectionType)
    {
      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - get connection from pool - waiting for lock |{1}|{2}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o"), aisConfig.AisUrl.OriginalString));
      IG2InterfaceWithUrl cacheConnection;

      lock (g2ConnectorFactoryLock) {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - get connection from pool - lock aquired|{1}|{2}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o"), aisConfig.AisUrl.OriginalString));

        string cacheServerAddress = GetCacheServerAddressFromAisUrlString(aisConfig.AisUrl.OriginalString);

        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - PCDOKTOR CACHE branch|{1}|{2}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o"), cacheServerAddress));

        if (!cacheConnections.TryGetValue(cacheServerAddress, out cacheConnection)) {
          Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - NOT received connection from poll|{1}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o")));

          // The direct branch's factory gets the whole URL; the other branch's factory gets only
          // the scheme. Both lambdas capture aisConfig, so the deferred connection is created
          // later from this first caller's configuration.
          if (cacheConnectionType == CacheConnectionType.CacheDirect) {
            cacheConnection = new G2PcdrCacheImplDeffered(aisConfig.AisUrl.Scheme
              , () => { return new g2server.G2PcdrCacheImplIntersystemsChunked(aisConfig.AisUrl.OriginalString); });
          } else {
            var msmDir = CacheConnector.ReadMsmDir();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - dir|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), msmDir));
            if (Environment.CurrentDirectory != msmDir) {
              Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Setting WorkingDirectory|{1}", ssIntf.DisplayName, msmDir));
              // This changes the working directory of the whole process, which affects relative
              // paths on every thread, and is done before the msm-based connection is set up.
              Environment.CurrentDirectory = msmDir;
            }

            cacheConnection = new G2PcdrCacheImplDeffered(aisConfig.AisUrl.Scheme
              , () => { return new g2server.G2PcdrCacheImpl(aisConfig.AisUrl.Scheme); });
          }

          Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - created new connection|{1}|{2}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o"), cacheConnection));

          cacheConnections[cacheServerAddress] = cacheConnection;

          Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]connection cached as|{1}"
        , ssIntf.DisplayName, cacheServerAddress));

        }
        else {
          Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]Create - received connection from poll|{1}|{2}"
        , ssIntf.DisplayName, DateTime.Now.ToString("o"), cacheConnection)); 
        }

      }//lock

      return cacheConnection;
    }

    /// <summary>
    /// Parsing throws UriFormatException for a string that is not an absolute URI; the exception
    /// leaves the lock statement, which releases the lock.
    /// </summary>
    private static string GetCacheServerAddressFromAisUrlString(string aisUrl)
    {
      var aisUri = new Uri(aisUrl);
      return string.Format("{0}:{1}", aisUri.Host, aisUri.Port);
    }

  }

}
