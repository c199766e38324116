/*
 * Parses the "data" array of a ClickDoc appointment reply into pairs of local and remote
 * appointment ids. Also defines AppLocalRemoteIdPair, the id pair type that the
 * delete-confirmation items use as well. Each read of DataItems rebuilds the list from the JSON.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    /// <summary>
    /// Public, immutable pairing of a local and a remote appointment id; the DataItems parsers pass
    /// empty strings rather than null for missing ids.
    /// </summary>
    public class AppLocalRemoteIdPair
    {
        public AppLocalRemoteIdPair(string local_appointment_id, string remote_appointment_id)
        {
            this.local_appointment_id = local_appointment_id;
            this.remote_appointment_id = remote_appointment_id;
        }

        public string local_appointment_id { get; }
        public string remote_appointment_id { get; }
    }

    /// <summary>
    /// One entry of the reply, with an id pair built afresh on each access.
    /// </summary>
    internal class AppGetConfirmationDataItem
    {
        internal AppGetConfirmationDataItem(string local_appointment_id, string remote_appointment_id)
        {
            this.Local_appointment_id = local_appointment_id;
            this.Remote_appointment_id = remote_appointment_id;
        }

        internal AppLocalRemoteIdPair AppLocalRemoteIdPair
        {
            get
            {
                return new AppLocalRemoteIdPair(Local_appointment_id, Remote_appointment_id);
            }
        }

        internal string Local_appointment_id { get; }
        internal string Remote_appointment_id { get; }
    }

    internal class ResponseJsonAppGetConfirmation : ResponseClickDoc
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ResponseJsonAppGetConfirmation).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonAppGetConfirmation).ToString(), "1");

        internal ResponseJsonAppGetConfirmation(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Missing or null ids become empty strings, and non-object entries are skipped. Example:
        /// the second sample entry gives local "91" and remote "".
        /// </summary>
        internal List<AppGetConfirmationDataItem> DataItems
        {
            get
            {
                List<AppGetConfirmationDataItem> retVal =
                    new List<AppGetConfirmationDataItem>();

                // A missing or non-array "data" makes the loop throw; the error is traced and an
                // empty list is returned. An error partway through returns the items already
                // parsed.
                try
                {
                    //[
                    //    {
                    //	    "local_appointment_id": "90",
                    //	    "remote_appointment_id": "53309",
                    //    },
                    //    {
                    //	    "local_appointment_id": "91",
                    //	    "remote_appointment_id": "",
                    //    }
                    //]

                    foreach (JObject appointment in ((responseJson.GetValue("data") as JArray).Children<JObject>()))
                    {
                        JToken token;
                        string local_appointment_id = string.Empty;
                        string remote_appointment_id = string.Empty;

                        if (appointment.TryGetValue("local_appointment_id", out token) && (string)token != null)
                        {
                            local_appointment_id = (string)token;
                        }
                        if (appointment.TryGetValue("remote_appointment_id", out token) && (string)token != null)
                        {
                            remote_appointment_id = (string)token;
                        }

                        retVal.Add(
                            new AppGetConfirmationDataItem(
                                local_appointment_id,
                                remote_appointment_id
                                ));
                    }
                }
                catch (Exception e)
                {
                    // Traced whether or not the switch is enabled.
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(DataItems),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // DataItems get
        }
    }
}
