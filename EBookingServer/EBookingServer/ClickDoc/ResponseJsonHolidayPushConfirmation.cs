/*
 * Reads the data array of a holiday push confirmation response into
 * HolidayPushConfirmationDataItem objects, one per array object. Each item carries a local id, a
 * remote id, a sync flag and a message. The list is rebuilt from responseJson on every read of
 * DataItems, and parse failures are traced and swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    // HolidayPushConfirmation
    internal class ResponseJsonHolidayPushConfirmation : ResponseClickDoc
    {
        internal ResponseJsonHolidayPushConfirmation(JObject responseJson) : base(responseJson) { }

        internal List<HolidayPushConfirmationDataItem> DataItems
        {
            get
            {
                List<HolidayPushConfirmationDataItem> holidayPushConfirmationDataItems = new List<HolidayPushConfirmationDataItem>();
                try
                {

                    // If data is absent or not an array, the as-cast yields null and Children
                    // throws, which the catch turns into an empty result.
                    IEnumerable<JObject> items = (responseJson.GetValue("data") as JArray).Children<JObject>();
                    foreach (JObject item in items)
                    {
                        JToken value = null;

                        string localHolidayId = string.Empty;
                        string remoteHolidayId = string.Empty;
                        bool sync_state = false;
                        string message = string.Empty;

                        // The holiday ids come from the local_appointment_id and
                        // remote_appointment_id keys. A missing key or a JSON null keeps the empty
                        // string.
                        if (item.TryGetValue("local_appointment_id", out value))
                            if ((string)value != null)
                                localHolidayId = (string)value;

                        if (item.TryGetValue("remote_appointment_id", out value))
                            if ((string)value != null)
                                remoteHolidayId = (string)value;

                        // Casting to bool? first lets a JSON null leave sync_state false instead
                        // of throwing. A missing key does the same.
                        if (item.TryGetValue("sync_state", out value))
                            if (((bool?)value).HasValue)
                                sync_state = (bool)value;

                        if (item.TryGetValue("message", out value))
                            if ((string)value != null)
                                message = (string)value;

                        holidayPushConfirmationDataItems.Add(new HolidayPushConfirmationDataItem(localHolidayId, remoteHolidayId, sync_state, message));
                    }
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("[{0}]|xDataItems.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), x.ToString()));
                }

                // May hold only the items parsed before an exception, since the catch does not
                // clear the list.
                return holidayPushConfirmationDataItems;
            }
        }
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ResponseJsonHolidayPushConfirmation).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ResponseJsonHolidayPushConfirmation).ToString(), "1");
    }

}
