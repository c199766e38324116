/*
 * Reads the token string and its expiry time from the data object of a token response. Expires
 * turns the expires field, a count of seconds since 1970-01-01 UTC, into local time. Both getters
 * trace and swallow errors and return default values.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    internal class ResponseJsonToken : ResponseClickDoc
    {
        public ResponseJsonToken(JObject responseJson) : base(responseJson) { }

        public System.DateTime Expires
        {
            get
            {
                // DateTime.MinValue is returned when data or expires is missing, or when the value
                // cannot be read.
                DateTime dt = DateTime.MinValue;
                try
                {
                    JToken result = null; ;
                    if (((JObject)(responseJson.GetValue("data"))).TryGetValue("expires", out result))
                    {
                        // Values outside the uint range throw and end in the catch. For example,
                        // expires 3600 gives 1970-01-01 01:00 UTC, which is then shifted to the
                        // local zone.
                        uint timestamp = (uint)result;
                        System.DateTime dtUtc = new DateTime(1970, 1, 1, 0, 0, 0);
                        dt = TimeZoneInfo.ConvertTimeFromUtc(dtUtc.AddSeconds(timestamp), TimeZoneInfo.Local);
                    }
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("[{0}]|xExpires.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), x.ToString()));
                }
                return dt;
            }
        }
        public string Token
        {
            get
            {
                // Stays empty when data has no token key. A JSON null token sets it to null
                // instead.
                string s = "";
                try
                {
                    JToken result = null; ;
                    if (((JObject)(responseJson.GetValue("data"))).TryGetValue("token", out result))
                    {
                        s = (string)result;
                    }
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("[{0}]|xToken.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), x.ToString()));
                }
                return s;
            }
        }

        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ResponseJsonToken).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ResponseJsonToken).ToString(), "1");
    }
}
