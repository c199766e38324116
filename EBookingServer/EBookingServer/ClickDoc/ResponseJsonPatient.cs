/*
 * Turns the data array of a patient confirmation response into pairs of local and remote patient
 * ids, one PatientLocalRemoteIdPair per array object. The getter reads responseJson from the base
 * class afresh on each access. It reports parse failures to the trace output instead of throwing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    public class PatientLocalRemoteIdPair
    {
        public PatientLocalRemoteIdPair(
            string local_patient_id,
            string remote_patient_id)
        {
            this.local_patient_id = local_patient_id;
            this.remote_patient_id = remote_patient_id;
        }

        public string local_patient_id { get; set; }
        public string remote_patient_id { get; set; }
    }

    // PatientConfirmation
    internal class ResponseJsonPatientConfirmation : ResponseClickDoc
    {
        public ResponseJsonPatientConfirmation(JObject responseJson) : base(responseJson) { }

        /// <summary>
        /// The ids are read from the local_person_id and remote_person_id keys. A missing key or a
        /// JSON null keeps the empty string, so every object still yields a pair.
        /// </summary>
        public List<PatientLocalRemoteIdPair> PatientLocalRemoteIdPair
        {
            get
            {
                List<PatientLocalRemoteIdPair> patientLocalRemoteIdPair = new List<PatientLocalRemoteIdPair>();
                try
                {

                    IEnumerable<JObject> items = (responseJson.GetValue("data") as JArray).Children<JObject>();
                    foreach (JObject item in items)
                    {
                        JToken result = null;

                        string localPatientId = string.Empty;
                        string remotePatientId = string.Empty;

                        if (item.TryGetValue("local_person_id", out result))
                            if ((string)result != null)
                                localPatientId = (string)result;

                        if (item.TryGetValue("remote_person_id", out result))
                            if ((string)result != null)
                                remotePatientId = (string)result;

                        patientLocalRemoteIdPair.Add(new PatientLocalRemoteIdPair(localPatientId, remotePatientId));
                    }
                }
                catch (Exception x)
                {
                    // Reached when data is absent or not an array, or when a value cannot be cast
                    // to string. The list returned then holds only the pairs built so far.
                    Trace.WriteLine(string.Format("[{0}]|xPatientLocalRemoteIdPair.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), x.ToString()));
                }

                return patientLocalRemoteIdPair;
            }
        }
        /// <summary>
        /// Only this switch's DisplayName is used, as the tag in the trace line above.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ResponseJsonPatientConfirmation).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ResponseJsonPatientConfirmation).ToString(), "1");
    }
}
