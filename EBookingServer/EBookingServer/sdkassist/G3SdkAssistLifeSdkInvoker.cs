/*
 * Posts SDK calls for one institution through an IInvokeWebPost and handles two special HTTP
 * statuses. A 410 blacklists the institution and returns 410 with output "null". A 511 triggers a
 * "loginInstitution" post with the uid, key and life server; if the login returns 204, the
 * original call is retried once. An institution that is already blacklisted is never posted for
 * and gets 410 with "Institution blacklisted". The blacklist is passed in, so it can be shared
 * between invokers.
 */
using EBookingServer.EServices;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace EBookingServer.sdkassist
{
    /// <summary>
    /// An invoker that calls the life server and handles some special cases.
    /// </summary>
    public class G3SdkAssistLifeSdkInvoker : ISdkInvokeWebPost
    {
        /// <summary>
        /// 410 marks an institution as terminated, and 511 asks this invoker to log in again and
        /// retry.
        /// </summary>
        const int HTTP_STATUS_GONE = 410;
        const int HTTP_STATUS_NETWORK_AUTHENTICATION_REQUIRED = 511;
        readonly InstitutionBlacklist institutionBlacklist;
        IInvokeWebPost invoker;

        /// <summary>
        /// Institution unique identifier.
        /// </summary>
        string vxInstitutionUid;

        /// <summary>
        /// Current key.
        /// </summary>
        string vxInstitutionKey;

        /// <summary>
        /// Life server used to retry / login.
        /// </summary>
        string lifeserver;

        public G3SdkAssistLifeSdkInvoker(string vxInstitutionUid, string vxInstitutionKey, string lifeserver,
            IInvokeWebPost invoker, InstitutionBlacklist institutionBlacklist)
        {
            this.lifeserver = lifeserver;
            this.vxInstitutionKey = vxInstitutionKey;
            this.vxInstitutionUid = vxInstitutionUid;
            this.invoker = invoker;
            this.institutionBlacklist = institutionBlacklist;
        }

        public string VxInstitutionUid
        {
            get
            {
                return this.vxInstitutionUid;
            }
        }

        /// <summary>
        /// Metoda vrati data z metody na sdk-assistovi
        /// </summary>
        /// <param name="function">metoda</param>
        /// <param name="input">input</param>
        /// <param name="output">[out] output</param>
        /// <returns></returns>
        public int InvokeSdkCall(string function, string input, out string output)
        {
            int status;

            // The blacklist is checked before any network call, so once an institution has
            // received a 410, later calls return without posting.
            if (!this.institutionBlacklist.IsBlacklisted(this.vxInstitutionUid))
            {
                status = this.invoker.InvokeWebPost(function, input, out output);

                if (status == HTTP_STATUS_GONE)
                {
                    Trace.WriteLine(string.Format("vxInstitution with life session is TERMINATED {0}", this.vxInstitutionUid));
                    // After this point, every later call on this uid takes the blacklisted branch
                    // below.
                    this.institutionBlacklist.Blacklist(this.vxInstitutionUid);
                    //set up return data
                    status = HTTP_STATUS_GONE;
                    // The string "null" is returned so that callers parsing the output as JSON get
                    // a null value.
                    output = "null";
                }
                else if (status == HTTP_STATUS_NETWORK_AUTHENTICATION_REQUIRED)
                {
                    var jObj = new JObject();
                    jObj.Add("vxinstitutionuid", this.vxInstitutionUid);
                    // vxInstitutionKey must be non-null here, because Replace on null throws. CR
                    // and LF are removed and the result is trimmed, so key text " k\r\n" is sent
                    // as "k".
                    string vxInstitutionKeyToUse = this.vxInstitutionKey.Replace("\r", "").Replace("\n", "").Trim();
                    jObj.Add("institutionKey", vxInstitutionKeyToUse);
                    jObj.Add("lifeserver", this.lifeserver);
                    var loginInstitution = jObj.ToString();
                    string loginOutput = null;
                    // If the login returns something other than 410 or 204, status stays 511 and
                    // the output of the first call is returned.
                    var loginStatus = this.invoker.InvokeWebPost("loginInstitution", loginInstitution, out loginOutput);
                    Trace.WriteLine(string.Format("loginOutput:{0}|{1}", loginStatus, loginOutput));

                    // A 410 from the login blacklists the institution in the same way as a 410
                    // from the call itself.
                    if (HTTP_STATUS_GONE == loginStatus)
                    {
                        Trace.WriteLine(string.Format("vxInstitution is TERMINATED {0}", this.vxInstitutionUid));
                        this.institutionBlacklist.Blacklist(this.vxInstitutionUid);
                        //set up return data
                        status = HTTP_STATUS_GONE;
                        output = "null";
                    }
                    else if (204 == loginStatus)//we could log in and retried our method
                    {
                        // Retried exactly once; a second 511 or a 410 from the retry is returned
                        // as it is, without another login and without blacklisting.
                        status = this.invoker.InvokeWebPost(function, input, out output);
                    }
                }
            }
            else
            {
                //set up return data
                status = HTTP_STATUS_GONE;
                // Gives the same 410 status as a fresh termination, but the output is a plain
                // message rather than JSON "null".
                output = "Institution blacklisted";
            }
            return status;
        }

    }
}
