/*
 * Turns the data array of a label confirmation response into pairs of local and remote label ids.
 * LabelLocalRemoteIdPair is a plain holder. The getter of ResponseJsonLabelConfirmation walks
 * responseJson, which comes from the base class, and builds one pair per object in the array. It
 * rebuilds the list on every read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.ClickDoc
{
    public class LabelLocalRemoteIdPair
    {
        public LabelLocalRemoteIdPair(
            string local_label_id,
            string remote_label_id)
        {
            this.local_label_id = local_label_id;
            this.remote_label_id = remote_label_id;
        }

        public string local_label_id { get; set; }
        public string remote_label_id { get; set; }
    }

    // LabelConfirmation
    internal class ResponseJsonLabelConfirmation : ResponseClickDoc
    {
        public ResponseJsonLabelConfirmation(JObject responseJson) : base(responseJson) { }

        /// <summary>
        /// Missing keys and JSON nulls leave an id as the empty string, so each object in data
        /// still yields a pair.
        /// </summary>
        public List<LabelLocalRemoteIdPair> LabelLocalRemoteIdPair
        {
            get
            {
                List<LabelLocalRemoteIdPair> labelLocalRemoteIdPair = new List<LabelLocalRemoteIdPair>();
                try
                {

                    IEnumerable<JObject> items = (responseJson.GetValue("data") as JArray).Children<JObject>();
                    foreach (JObject item in items)
                    {
                        JToken result = null;

                        string localLabelId = string.Empty;
                        string remoteLabelId = string.Empty;

                        if (item.TryGetValue("local_label_id", out result))
                            if ((string)result != null)
                                localLabelId = (string)result;

                        if (item.TryGetValue("remote_label_id", out result))
                            if ((string)result != null)
                                remoteLabelId = (string)result;

                        labelLocalRemoteIdPair.Add(new LabelLocalRemoteIdPair(localLabelId, remoteLabelId));

                    }
                }
                catch (Exception x)
                {
                    // Any failure, such as data being absent or not an array, is traced
                    // unconditionally and not rethrown. The caller then gets the pairs collected
                    // before the failure, possibly none.
                    Trace.WriteLine(string.Format("[{0}]|xLabelLocalRemoteIdPair.get|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), x.ToString()));
                }

                return labelLocalRemoteIdPair;
            }
        }
        
        /// <summary>
        /// Switch named by the lowercased class name, with default value "1". Here only its
        /// DisplayName is used, as the tag on trace lines.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ResponseJsonLabelConfirmation).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ResponseJsonLabelConfirmation).ToString(), "1");
    }
}
