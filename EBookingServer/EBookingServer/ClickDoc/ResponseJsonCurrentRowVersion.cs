/*
 * Reads three integer row versions, for appointments, labels and persons, from the "data" object
 * of a ClickDoc reply. Each getter returns 0 when its value is missing or unreadable, so 0 also
 * results from any failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    internal class ResponseJsonCurrentRowVersion : ResponseClickDoc
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ResponseJsonCurrentRowVersion).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonCurrentRowVersion).ToString(), "1");

        public ResponseJsonCurrentRowVersion(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Missing "data" throws and is traced, giving 0, while a missing key gives 0 without
        /// tracing. A numeric string such as "12" converts to 12; a JSON null or a value beyond the
        /// Int32 range throws, is traced, and yields 0.
        /// </summary>
        public int Appointment_current_row_version
        {
            get
            {
                int retVal = 0;
                try
                {
                    JToken token;
                    if ((responseJson.GetValue("data") as JObject).TryGetValue("appointment_current_row_version", out token))
                    {
                        retVal = (int)token;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(Appointment_current_row_version),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // Appointment_current_row_version get
        }

        /// <summary>
        /// Same rules, reading data.label_current_row_version.
        /// </summary>
        public int Label_current_row_version
        {
            get
            {
                int retVal = 0;
                try
                {
                    JToken token;
                    if ((responseJson.GetValue("data") as JObject).TryGetValue("label_current_row_version", out token))
                    {
                        retVal = (int)token;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(Label_current_row_version),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // Label_current_row_version get
        }

        /// <summary>
        /// Same rules, reading data.person_current_row_version.
        /// </summary>
        public int Person_current_row_version
        {
            get
            {
                int retVal = 0;
                try
                {
                    JToken token;
                    if ((responseJson.GetValue("data") as JObject).TryGetValue("person_current_row_version", out token))
                    {
                        retVal = (int)token;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(Person_current_row_version),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // Person_current_row_version get
        }
    }
}
