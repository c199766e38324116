/*
 * Wraps a JSON response together with the database Guid it belongs to. The constructor parses
 * nothing; each property reads its value from the JSON on demand.
 */
using Newtonsoft.Json.Linq;
using System;

namespace EBookingServer.EServices
{
    public class ValidAppResponse
    {

        Guid dbid;
        public ValidAppResponse( Guid dbid, JObject jOut)
        {
            this.jOut = jOut;
            this.dbid = dbid;
        }

        public string PatientAisId
        {
            get
            {
                string patientAisId = null;
                JToken patient;
                // Yields null unless "patient" is an object whose "patientaisid" is a plain,
                // non-empty value. Otherwise the result is "{dbid}_{value}": for example, a value
                // of 3 gives the Guid in its default hyphenated form followed by "_3".
                if (this.jOut.TryGetValue("patient", out patient)
                    && patient is JObject
                    && ((JObject)patient).TryGetValue("patientaisid", out JToken patientaisid)
                    && patientaisid is JValue)
                {
                    string patientaisid2 = ((JValue)patientaisid).Value?.ToString();
                    if (!String.IsNullOrEmpty(patientaisid2))
                    {
                        patientAisId = String.Format("{0}_{1}", dbid, patientaisid2);
                    }
                }
                return patientAisId;
            }
        }


        public string RecommendedAction
        {
            get
            {
                string recommendedAction = null;
                if (this.jOut.TryGetValue("recommendedoperation", out JToken recommendedoperation))
                {
                    // Concatenating with "" turns the token into text through its ToString. A
                    // missing key gives null.
                    recommendedAction = recommendedoperation + "";
                }
                return recommendedAction;
            }
        }


        private JObject jOut;
    }
}
