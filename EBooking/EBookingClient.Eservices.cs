/*
 * The eServices (DocPortal) part of the booking client: the host hands over its DocPortal connector
 * (ComDpHandle) and forwards DocPortal's JSON messages (DpJson). Once both the connector and the
 * DataManager exist, one EservicesModelCore is made for the session over the connector; the main
 * window's model takes it from EservicesCore and builds its eServices model on it.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using EBooking.EServices;

namespace EBooking
{
    public partial class EBookingClient
    {
        private readonly BehaviorSubject<EservicesModelCore> eservicesCore = new BehaviorSubject<EservicesModelCore>(null);
        private object comDpHandle;

        public object ComDpHandle
        {
            get { return comDpHandle; }
            set
            {
                comDpHandle = value;
                EservicesCoreFor(dataManager);
            }
        }

        /// <summary>A DocPortal message for the eServices client (replies to its asynchronous calls).</summary>
        public void DpJson(string json)
        {
            eservicesCore.Value?.SetOnDpJson(json);
        }

        /// <summary>
        /// Makes the session's eServices core when the connector and the data manager are there and
        /// it does not exist yet; the returned stream gives it (now or later).
        /// </summary>
        private IObservable<EservicesModelCore> EservicesCoreFor(DataManager dm)
        {
            if (eservicesCore.Value == null && comDpHandle != null && dm != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EservicesCore|{DateTime.Now:o}");
                eservicesCore.OnNext(new EservicesModelCore(new DpApi(comDpHandle), dm));
            }
            return eservicesCore;
        }
    }
}
