/*
 * Reads a ClickDoc reply whose "data" value names an approval status.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    internal class ResponseJsonAppGetPendingStatus : ResponseClickDoc
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ResponseJsonAppGetPendingStatus).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonAppGetPendingStatus).ToString(), "1");

        internal ResponseJsonAppGetPendingStatus(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Parses "data" with Enum.Parse, which is case-sensitive and also accepts numeric strings.
        /// A missing key gives the default silently; a JSON null or a name not in ApprovalStatus is
        /// traced and also gives default.
        /// </summary>
        public EBooking.ClickDoc.ApprovalStatus ApprovalStatus
        {
            get
            {
                EBooking.ClickDoc.ApprovalStatus retVal = default(EBooking.ClickDoc.ApprovalStatus);
                try
                {
                    JToken token;
                    if (responseJson.TryGetValue("data", out token))
                    {
                        retVal = (EBooking.ClickDoc.ApprovalStatus)Enum.Parse(typeof(EBooking.ClickDoc.ApprovalStatus), (string)token);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(ApprovalStatus),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            }
        }
    }
}
