/*
 * Reads two string lists, agenda codes and resource codes, from the "data" object of a ClickDoc
 * reply. Both getters walk a JSON array on each read and fall back to an empty list on failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    internal class ResponseJsonCorrelators : ResponseClickDoc
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ResponseJsonCorrelators).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ResponseJsonCorrelators).ToString(), "1");

        public ResponseJsonCorrelators(JObject responseJson) : base(responseJson)
        {
        }

        /// <summary>
        /// Elements of data.agenda_dent_admin_code, each cast to string; a JSON null element adds
        /// null. If "data" or the array is missing, the foreach throws on null, and an empty list
        /// is returned after tracing. An element that is an object or array throws mid-loop and
        /// leaves only the items before it.
        /// </summary>
        public List<string> Agenda_dent_admin_code
        {
            get
            {
                List<string> retVal = new List<string>();
                try
                {
                    foreach (var agenda_dent_admin_code in 
                        ((responseJson.GetValue("data") as JObject).GetValue("agenda_dent_admin_code") as JArray))
                    {
                        string itemValue = (string) agenda_dent_admin_code;
                        retVal.Add(itemValue);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(Agenda_dent_admin_code),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // Agenda_dent_admin_code
        }

        /// <summary>
        /// Same rules as Agenda_dent_admin_code, reading data.resource_dent_admin_code.
        /// </summary>
        public List<string> Resource_dent_admin_code
        {
            get
            {
                List<string> retVal = new List<string>();
                try
                {
                    foreach (var resource_dent_admin_code in 
                        (responseJson.GetValue("data") as JObject).GetValue("resource_dent_admin_code") as JArray)
                    {
                        string itemValue = (string)resource_dent_admin_code;
                        retVal.Add(itemValue);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[{0}]|x{1}.get|{2}|{3}",
                     ssIntf.DisplayName, nameof(Resource_dent_admin_code),
                     $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e.ToString()));
                }
                return retVal;
            } // Resource_dent_admin_code
        }
    }
}
