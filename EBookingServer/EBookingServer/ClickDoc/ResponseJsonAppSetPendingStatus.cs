/*
 * Wraps a set-pending-status response in the base response type without reading any field of its
 * own. Its trace switch, keyed by the lowercased class name, is not consulted here.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    // SetPendingStatus
    internal class ResponseJsonAppSetPendingStatus : ResponseClickDoc
    {
        internal ResponseJsonAppSetPendingStatus(JObject responseJson) : base(responseJson) { }

        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ResponseJsonAppSetPendingStatus).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ResponseJsonAppSetPendingStatus).ToString(), "1");
    }
}
