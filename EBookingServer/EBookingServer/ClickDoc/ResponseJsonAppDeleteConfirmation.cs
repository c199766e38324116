/*
 * Turns the "data" array of a ClickDoc appointment-delete reply into a list of items, each holding
 * the local and remote appointment ids, the deleted flag and the server message. The list is
 * rebuilt from the JSON on every read of DataItems, and each item also offers its ids as an
 * AppLocalRemoteIdPair.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    /// <summary>
    /// Immutable result for one appointment in the reply.
    /// </summary>
    internal class AppDeleteConfirmationDataItem
    {
        internal AppDeleteConfirmationDataItem(string local_appointment_id,
            string remote_appointment_id, bool deleted_state, string message)
        {
            this.Local_appointment_id = local_appointment_id;
            this.Remote_appointment_id = remote_appointment_id;
            this.Deleted_state = deleted_state;
            this.Message = message;
        }

        /// <summary>
        /// Builds a new pair object on each access.
        /// </summary>
        internal AppLocalRemoteIdPair AppLocalRemoteIdPair
        {
            get
            {
                return new AppLocalRemoteIdPair(Local_appointment_id, Remote_appointment_id);
            }
        }

        internal bool Deleted_state { get; }
        internal string Local_appointment_id { get; }
        internal string Message { get; }
        internal string Remote_appointment_id { get; }
    }

    internal class ResponseJsonAppDeleteConfirmation : ResponseClickDoc
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ResponseJsonAppDeleteConfirmation).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonAppDeleteConfirmation).ToString(), "1");

        internal ResponseJsonAppDeleteConfirmation(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Fields that are missing or null default to an empty string or false, and entries of
        /// "data" that are not objects are skipped. Example: the second sample entry yields ("91",
        /// "", true, message), because an empty remote id is kept as it is.
        /// </summary>
        internal List<AppDeleteConfirmationDataItem> DataItems
        {
            get
            {
                List<AppDeleteConfirmationDataItem> retVal =
                    new List<AppDeleteConfirmationDataItem>();

                // If "data" is missing or not an array, the cast gives null and the loop throws;
                // the exception is traced and an empty list is returned. An error partway through
                // returns the items parsed so far.
                try
                {
                    //[
                    //    {
                    //	    "local_appointment_id": "90",
                    //	    "remote_appointment_id": "53309",
                    //	    "deleted_state": "true",
                    //	    "message": "Záznam bude smazán v synchronizaci"
                    //    },
                    //    {
                    //	    "local_appointment_id": "91",
                    //	    "remote_appointment_id": "",
                    //	    "deleted_state": "true",
                    //	    "message": "Záznam bude smazán v synchronizaci"
                    //    }
                    //]

                    foreach (JObject appointment in ((responseJson.GetValue("data") as JArray).Children<JObject>()))
                    {
                        JToken token;
                        string local_appointment_id = string.Empty;
                        string remote_appointment_id= string.Empty;
                        bool deleted_state = false;
                        string message= string.Empty;

                        if (appointment.TryGetValue("local_appointment_id", out token) && (string)token != null)
                        {
                            local_appointment_id = (string)token;
                        }
                        if (appointment.TryGetValue("remote_appointment_id", out token) && (string)token != null)
                        {
                            remote_appointment_id = (string)token;
                        }
                        // The bool? cast accepts JSON true/false and the string "true" seen in the
                        // sample; a string that does not convert throws, ending parsing at this
                        // item.
                        if (appointment.TryGetValue("deleted_state", out token))
                        {
                            if (((bool?)token).HasValue)
                            {
                                deleted_state = (bool)token;
                            }
                        }
                        if (appointment.TryGetValue("message", out token) && (string)token != null)
                        {
                            message = (string)token;
                        }


                        retVal.Add(
                            new AppDeleteConfirmationDataItem(
                                local_appointment_id,
                                remote_appointment_id,
                                deleted_state,
                                message
                                ));
                    }
                }
                catch (Exception e)
                {
                    // Written regardless of the switch, which only supplies the display name.
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(DataItems),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // DataItems get
        }
    }
}
