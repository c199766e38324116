/*
 * Turns the "data" array of a ClickDoc holiday-delete reply into HolidayDeleteConfirmationDataItem
 * entries with local and remote ids, a deleted flag and a message. Parsing follows the
 * appointment-delete reply. The list is rebuilt on every read of DataItems, and problems are
 * traced rather than thrown.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    /// <summary>
    /// Immutable result for one holiday in the reply; HolidayLocalRemoteIdPair builds a fresh pair
    /// on each access.
    /// </summary>
    internal class HolidayDeleteConfirmationDataItem
    {
        internal HolidayDeleteConfirmationDataItem(string local_holiday_id,
            string remote_holiday_id, bool deleted_state, string message)
        {
            this.Local_holiday_id = local_holiday_id;
            this.Remote_holiday_id = remote_holiday_id;
            this.Deleted_state = deleted_state;
            this.Message = message;
        }

        internal bool Deleted_state { get; }
        internal HolidayLocalRemoteIdPair HolidayLocalRemoteIdPair
        {
            get
            {
                return new HolidayLocalRemoteIdPair(Local_holiday_id, Remote_holiday_id);
            }
        }
        internal string Local_holiday_id { get; }
        internal string Message { get; }
        internal string Remote_holiday_id { get; }
    }

    internal class ResponseJsonHolidayDeleteConfirmation : ResponseClickDoc
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ResponseJsonHolidayDeleteConfirmation).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonHolidayDeleteConfirmation).ToString(), "1");

        internal ResponseJsonHolidayDeleteConfirmation(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Ids are read from the local_appointment_id and remote_appointment_id keys, as in the
        /// sample below, and stored as the holiday ids. Missing or null fields default to an empty
        /// string or false, and non-object entries are skipped. Example: the first sample entry
        /// gives holiday ids "90" and "53309" with deleted true.
        /// </summary>
        internal List<HolidayDeleteConfirmationDataItem> DataItems
        {
            get
            {
                List<HolidayDeleteConfirmationDataItem> retVal =
                    new List<HolidayDeleteConfirmationDataItem>();

                // A missing or non-array "data" makes the loop throw; the error is traced and an
                // empty list is returned. A failure midway, such as a deleted_state string other
                // than true or false, returns the entries parsed before it.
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
                            new HolidayDeleteConfirmationDataItem(
                                local_appointment_id,
                                remote_appointment_id,
                                deleted_state,
                                message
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
