/*
 * Parses the data array of an appointment push confirmation response into
 * AppPushConfirmationDataItem records. Each array object gives a local and a remote appointment
 * id, a sync_state flag and a message. Absent or null values fall back to empty strings and false.
 * DataItems rebuilds the list from responseJson on every read, and AppLocalRemoteIdPair lets a
 * caller take just the two ids of a record.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    /// <summary>
    /// Immutable record: all four values are set once in the constructor and have only getters.
    /// </summary>
    internal class AppPushConfirmationDataItem
    {
        internal AppPushConfirmationDataItem(string local_appointment_id, string remote_appointment_id, bool sync_state, string message)
        {
            Local_appointment_id = local_appointment_id;
            Remote_appointment_id = remote_appointment_id;
            Sync_state = sync_state;
            Message = message;
        }

        /// <summary>
        /// Creates a new AppLocalRemoteIdPair on every access, so two reads give two distinct
        /// objects.
        /// </summary>
        internal AppLocalRemoteIdPair AppLocalRemoteIdPair
        {
            get { return new AppLocalRemoteIdPair(Local_appointment_id, Remote_appointment_id); }
        }
        internal string Local_appointment_id { get; }
        internal string Message { get; }
        internal string Remote_appointment_id { get; }
        internal bool Sync_state { get; }
    }
    // AppPushConfirmation
    internal class ResponseJsonAppPushConfirmation : ResponseClickDoc
    {
        internal ResponseJsonAppPushConfirmation(JObject responseJson) : base(responseJson) { }

        internal List<AppPushConfirmationDataItem> DataItems
        {
            get   
            {
                List<AppPushConfirmationDataItem> appPushConfirmationDataItems = new List<AppPushConfirmationDataItem>();
                try
                {

                    // A missing or non-array data value makes Children throw on null. The catch
                    // below then returns an empty list.
                    IEnumerable<JObject> items = (responseJson.GetValue("data") as JArray).Children<JObject>();
                    foreach (JObject item in items)
                    {
                        JToken value = null;

                        string localAppointmentId = string.Empty;
                        string remoteAppointmentId = string.Empty;
                        bool sync_state = false;
                        string message = string.Empty;

                        if (item.TryGetValue("local_appointment_id", out value))
                            if ((string)value != null)
                                localAppointmentId = (string)value;

                        if (item.TryGetValue("remote_appointment_id", out value))
                            if ((string)value != null)
                                remoteAppointmentId = (string)value;

                        // Casting to bool? first lets a JSON null leave sync_state false rather
                        // than throw on the bool cast.
                        if (item.TryGetValue("sync_state", out value))
                            if (((bool?)value).HasValue)
                                sync_state = (bool)value;

                        if (item.TryGetValue("message", out value))
                            if ((string)value != null)
                                message = (string)value;

                        // Every object in data yields an item, even one that has none of the four
                        // keys.
                        appPushConfirmationDataItems.Add(new AppPushConfirmationDataItem(localAppointmentId, remoteAppointmentId, sync_state, message));
                    }
                }
                catch (Exception x)
                {
                    // Traced even when the switch is disabled. Items parsed before the failure
                    // stay in the returned list.
                    Trace.WriteLine(string.Format("[{0}]|xDataItems.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), x.ToString()));
                }

                return appPushConfirmationDataItems;
            }
        }
        
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ResponseJsonAppPushConfirmation).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ResponseJsonAppPushConfirmation).ToString(), "1");
    }
}
