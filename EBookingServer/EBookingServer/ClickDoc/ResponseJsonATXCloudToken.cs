/*
 * Reads the access token from an ATX Cloud token reply.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    internal class ResponseJsonATXCloudToken : ResponseATXCloud
    {
        static BooleanSwitch ssIntf = new BooleanSwitch( typeof(ResponseJsonATXCloudToken).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonATXCloudToken).ToString(), "1");

        public ResponseJsonATXCloudToken(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Returns the "access_token" value, or an empty string when the key is missing or the
        /// value cannot be read as a string; a JSON null gives null. Failures are written to the
        /// trace regardless of the switch.
        /// </summary>
        public string AccessToken
        {
            get
            {
                string retVal = "";
                try
                {
                    JToken token;
                    if (responseJson.TryGetValue("access_token", out token))
                    {
                        retVal = (string)token;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(AccessToken),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // AccessToken get
        }
    }
}
