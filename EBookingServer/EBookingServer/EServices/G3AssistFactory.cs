/*
 * Builds a life-manager object for each transaction of an institution and caches the latest
 * pending-appointments document that the client side pushes for each institution. CreateG3assist
 * lazily creates one LifeClientReconnectable per institution id and shares it across calls. It
 * wraps that client in a LifeClientWithErrorCheck for each call and then picks one of three
 * managers from the G3AssistLifeManagerSupport switches.
 * SetPendingAppointmentsFromClientLifeClient replaces the cached document and reports whether a
 * refresh is needed. Cached documents older than 180 seconds are treated as absent. One lock
 * guards both dictionaries, and Dispose disposes every cached client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using EBookingServer.g3assist;
using EBookingServer.sdkassist;


namespace EBookingServer.EServices
{
    public class G3AssistFactory : IG3AssistFactory, IDisposable
    {
        /// <summary>
        /// Trace switch that is enabled by default. Only SetPendingAppointmentsFromClientLifeClient
        /// checks it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G3AssistFactory).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G3AssistFactory).ToString(), "1");
        /// <summary>
        /// Debug trace switch that is off by default. It gates the entry and exit traces of the
        /// constructor, CreateG3assist and Dispose.
        /// </summary>
        private static BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(G3AssistFactory).Name.ToLowerInvariant()+"Debug", "Protokoluje Debug rozhranni " + typeof(G3AssistFactory).ToString(), "0");
        private IG3AssistFactoryParent parent;
        /// <summary>
        /// Holds one reconnectable client per institution id, kept until Dispose. Every manager
        /// created for that institution shares it.
        /// </summary>
        private IDictionary<string, LifeClientReconnectable> lifeClientsReconnectable = new Dictionary<string, LifeClientReconnectable>();
        /// <summary>
        /// Holds the latest client-pushed document per institution id. Reads go through
        /// GetPendingAppointmentsFromClientLifeClientByVxInstitutionId, which applies the
        /// 180-second expiry.
        /// </summary>
        private Dictionary<string, PendingAppointmentsFromClientLifeClient> pendingAppointmentsFromClientLifeClient = new Dictionary<string, PendingAppointmentsFromClientLifeClient>();
        /// <summary>
        /// Both public methods that touch the dictionaries hold this lock for the whole
        /// read-modify-write.
        /// </summary>
        private object pendingAppointmentsFromClientLifeClientLock = new object();

        public G3AssistFactory(IG3AssistFactoryParent parent)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntfDebug.DisplayName}]|+G3AssistFactory|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
            // The parent is read later for ServerVersion when a reconnectable client is first
            // created.
            this.parent = parent;
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntfDebug.DisplayName}]|-G3AssistFactory|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Each call returns a new manager, but the underlying reconnectable client is reused per
        /// institution. The institution key is masked as *** in the traces.
        /// </summary>
        public IG3AssistLifeManager CreateG3assist(string transId, string vxInstitutionId, string vxInstitutionKey, InstitutionBlacklist institutionBlacklist)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntfDebug.DisplayName}]|+CreateG3assist|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{vxInstitutionId}|***");
            IG3AssistLifeManager result;
            lock (pendingAppointmentsFromClientLifeClientLock)
            {
                LifeClientReconnectable lifeClientReconnectable;
                // Only the first call for an institution id creates the client, using that call's
                // key. Later calls reuse it even if they pass a different vxInstitutionKey.
                if (!lifeClientsReconnectable.TryGetValue(vxInstitutionId, out lifeClientReconnectable))
                {
                    lifeClientReconnectable = new LifeClientReconnectable(new LifeClientLogFactory(), vxInstitutionId, vxInstitutionKey, parent.ServerVersion);
                    lifeClientsReconnectable.Add(vxInstitutionId, lifeClientReconnectable);
                }
                // A fresh error-checking wrapper is made per call around the shared reconnectable
                // client.
                var lifeClient = new LifeClientWithErrorCheck(lifeClientReconnectable);

                // The SDK manager does not use lifeClient. It connects with the institution id and
                // key plus only the host part of the configured life URL, without scheme, port or
                // path.
                if (G3AssistLifeManagerSupport.UseG3SdkAssist())
                {
                    var baseUrl = G3AssistLifeManagerSupport.GetServerLifeUrl();
                    string host = new Uri(baseUrl).Host;
                    result = new G3SdkAssistLifeManager(vxInstitutionId, vxInstitutionKey, host, transId, institutionBlacklist );
                }
                else if (G3AssistLifeManagerSupport.UseClientAssist())
                {
                    // Mezistupen, kdy se pouzije nejprve klient a pak server.
                    PendingAppointmentsFromClientLifeClient pendingAppointmentsFromClientLifeClient = GetPendingAppointmentsFromClientLifeClientByVxInstitutionId(vxInstitutionId);
                    // The cached document may be null, either because none was pushed or because
                    // it is older than 180 seconds. The integrated manager then fails
                    // GetPendingAppointments unless the server count is zero.
                    result = new G3AssistLifeManagerIntegrated(transId, pendingAppointmentsFromClientLifeClient, lifeClient);
                }
                else
                    result = new G3AssistLifeManager(transId, lifeClient);
            }

            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntfDebug.DisplayName}]|-CreateG3assist|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{transId}|{vxInstitutionId}|***|{result}");
            return result;
        }

        /// <summary>
        /// A failure while disposing one client is traced and the loop continues, so the remaining
        /// clients are still disposed. The dictionary itself is not cleared.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntfDebug.DisplayName}]|+Dispose|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
            foreach (var current in this.lifeClientsReconnectable.Values)
            {
                try
                {
                    current.Dispose();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }
            }
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntfDebug.DisplayName}]|-Dispose|{string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }
        /// <summary>
        /// The wrapper reads vxInstitutionUid from the document, then the new entry is compared
        /// with the non-expired cached one. For example, an old count of 3 and a new count of 3
        /// gives isRefreshNeeded false even if the appointments differ. The new entry always
        /// replaces the old one, which restarts its 180-second lifetime.
        /// </summary>
        public void SetPendingAppointmentsFromClientLifeClient(XmlElement pendingAppointments, out bool isRefreshNeeded)
        {
            Trace.WriteLineIf(G3AssistFactory.ssIntf.Enabled, $"[{ssIntfDebug.DisplayName}]|+SetPendingAppointmentsFromClientLifeClient|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{pendingAppointments?.OuterXml}");
            lock (pendingAppointmentsFromClientLifeClientLock)
            {
                var newPendingAppointmentsFromClientLifeClient = new PendingAppointmentsFromClientLifeClient(pendingAppointments);
                PendingAppointmentsFromClientLifeClient oldPendingAppointmentsFromClientLifeClient = GetPendingAppointmentsFromClientLifeClientByVxInstitutionId(newPendingAppointmentsFromClientLifeClient.VxInstitutionId);

                // No fresh cached entry also counts as a refresh, so the first push, or a push
                // after expiry, always returns true.
                isRefreshNeeded = oldPendingAppointmentsFromClientLifeClient == null
                    || newPendingAppointmentsFromClientLifeClient.PendingAppointmentCount != oldPendingAppointmentsFromClientLifeClient.PendingAppointmentCount;

                pendingAppointmentsFromClientLifeClient[newPendingAppointmentsFromClientLifeClient.VxInstitutionId] = newPendingAppointmentsFromClientLifeClient;
            }
            Trace.WriteLineIf(G3AssistFactory.ssIntf.Enabled, $"[{ssIntfDebug.DisplayName}]|-SetPendingAppointmentsFromClientLifeClient|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{isRefreshNeeded}");
        }

        /// <summary>
        /// The caller must hold pendingAppointmentsFromClientLifeClientLock. Expired entries are
        /// returned as null but are not removed from the dictionary.
        /// </summary>
        private PendingAppointmentsFromClientLifeClient GetPendingAppointmentsFromClientLifeClientByVxInstitutionId(string vxInstitutionId)
        {
            PendingAppointmentsFromClientLifeClient result;
            if (this.pendingAppointmentsFromClientLifeClient.TryGetValue(vxInstitutionId, out result))
            {
                // Both times are UTC. An entry stored at 10:00:00 is still returned at 10:03:00
                // but is null at 10:03:01.
                DateTime expired = result.Timestamp.AddSeconds(180);

                if (expired.CompareTo(DateTime.UtcNow) < 0)
                {
                    result = null;
                }
            }
            else
            {
                result = null;
            }
            return result;
        }
    }
}
