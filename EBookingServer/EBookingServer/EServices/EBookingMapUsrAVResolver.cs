/*
 * Resolves one patient identifier to a patient object by sending it alone to the connector's batch
 * mapping call and then picking its entry out of the returned dictionary.
 */
using System.Diagnostics;
using EBooking.EServices;

namespace EBookingServer.EServices
{
    public class EBookingMapUsrAVResolver : IEBookingCacheMapUsrAVro
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EBookingMapUsrAVResolver).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EBookingMapUsrAVResolver)
                                            , "1");
        private IG2Connector g2Connector;

        public EBookingMapUsrAVResolver(IG2Connector g2Connector)
        {
            this.g2Connector = g2Connector;
        }

        public EsAbstractPatient GetMapUrsAV(string patientaisidFull)
        {
            // The lookup uses the same string that was sent. When the connector returns no entry
            // for it, the method yields null rather than throwing.
            var res = g2Connector.MapUsrAV(new[] { patientaisidFull });
            if (!res.TryGetValue(patientaisidFull, out EsAbstractPatient r))
                r = null;
            return r;
        }
    }
}
