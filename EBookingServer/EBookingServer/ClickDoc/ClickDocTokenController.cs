/*
 * Obtains bearer tokens for the configured ClickDoc client and caches them for the whole process,
 * keyed by client id and secret. GetAuthToken looks the pair up under a lock on the static
 * dictionary. On a miss, or when the cached token expires within five minutes, it calls
 * GetServerToken. That method POSTs the credentials as JSON to the login endpoint, optionally
 * through a local proxy, and wraps the parsed reply. ClearAuthTokenInCache drops an entry so the
 * next GetAuthToken fetches again. Entry and exit of each call are traced through a switch that is
 * on by default, with the secret and the token masked.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Diagnostics;
using Newtonsoft.Json;

namespace EBookingServer.ClickDoc
{
    internal class ClickDocTokenController
    {
        /// <summary>
        /// Shared by every instance in the process and keyed by the (client_id, client_secrect)
        /// pair, so two configurations with the same credentials share one cached token. Every read
        /// and write happens under a lock on this object.
        /// </summary>
        static Dictionary<Tuple<string, string>, ResponseJsonToken> dicUserBearerToken =
            new Dictionary<Tuple<string, string>, ResponseJsonToken>();

        /// <summary>
        /// Trace switch named after the class in lower case; the default value "1" leaves it
        /// enabled unless configuration turns it off.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ClickDocTokenController).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ClickDocTokenController).ToString(), "1");

        /// <summary>
        /// Supplies the credentials, base URL, environment and user agent that both token methods
        /// read on each call.
        /// </summary>
        private cz.valvivex.com.EBooking.ClickDocInfo clickDocInfo;

        public ClickDocTokenController(cz.valvivex.com.EBooking.ClickDocInfo clickDocInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}",
                ssIntf.DisplayName,
                nameof(ClickDocTokenController),
                $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"));
            
            this.clickDocInfo = clickDocInfo;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}",
                ssIntf.DisplayName,
                nameof(ClickDocTokenController),
                $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"));
        }

        /// <summary>
        /// Removes the cached token for the given pair, so the next GetAuthToken for it contacts
        /// the server; a pair not in the cache is ignored. The lock covers the check and the
        /// removal together.
        /// </summary>
        public void ClearAuthTokenInCache(String client_id, String client_secrect)
        {
            var compoundKey = new Tuple<string, string>(client_id, client_secrect);
            lock (dicUserBearerToken)
            if (dicUserBearerToken.ContainsKey(compoundKey))
            {
                dicUserBearerToken.Remove(compoundKey);
            }
        }

        /// <summary>
        /// Returns a bearer token for clickDocInfo's credentials, fetching one from the server on a
        /// cache miss or near expiry. The lookup and any network call run inside the lock, so
        /// concurrent callers wait for a fetch in progress rather than issuing their own, and a
        /// slow server blocks them for as long as that fetch takes.
        /// </summary>
        public String GetAuthToken(bool useClickDocProxy)
        {
            string accessToken = "";
            string client_id = clickDocInfo.Client_id;
            string client_secrect = clickDocInfo.Client_secrect;
            string installation_id = clickDocInfo.Installation_id;

            try
            {
                // The secret is written as *** in the trace; the id and installation id appear in
                // full.
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}",
                 ssIntf.DisplayName,
                 nameof(GetAuthToken),
                 $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}",
                 client_id, "***", installation_id));

                lock (dicUserBearerToken)
                {
                // Cache miss: fetch a fresh token and store it under the pair before returning its
                // Token.
                if (!dicUserBearerToken.ContainsKey(new Tuple<string, string>(client_id, client_secrect)))
                { // try to access
                    var tokenResponse = GetServerToken(useClickDocProxy);

                    var newKey = new Tuple<string, string>(client_id, client_secrect);
                    if (!dicUserBearerToken.ContainsKey(newKey))
                    {
                        dicUserBearerToken.Add(newKey,
                            tokenResponse);
                    }
                    else
                    {
                        dicUserBearerToken[newKey] = tokenResponse;
                    }

                    accessToken = tokenResponse.Token;
                }
                else
                {
                    // Cache hit: the stored reply is reused unless it is close to expiry.
                    var tokenResponse = dicUserBearerToken[new Tuple<string, string>(client_id, client_secrect)];
                    // 300-second tolerance: a token whose Expires is earlier than now plus five
                    // minutes is replaced. Example: a token expiring 4 minutes from now is fetched
                    // again, while one expiring 10 minutes from now is reused.
                    int intervalToleranceSec = 300;
                    var expiresUTC = tokenResponse.Expires;
                    if (expiresUTC.CompareTo(DateTime.Now.AddSeconds(intervalToleranceSec)) < 0)
                    { // token expires soon, get new
                        var newTokenResponse = GetServerToken(useClickDocProxy);
                        // The refreshed reply overwrites the entry; if GetServerToken throws, this
                        // line is never reached and the old entry stays cached.
                        dicUserBearerToken[new Tuple<string, string>(client_id, client_secrect)] =
                            newTokenResponse;
                        tokenResponse = newTokenResponse;
                    }
                    accessToken = tokenResponse.Token;
                }
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged; nothing is added to the cache when
                // the fetch fails.
                throw;
            }
            finally
            {
                // The exit trace shows *** when a token was obtained and an empty field otherwise.
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}",
                   ssIntf.DisplayName,
                   nameof(GetAuthToken),
                   $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}",
                   string.IsNullOrEmpty(accessToken) ? string.Empty : "***"));
            }
            return accessToken;
        }

        /// <summary>
        /// Performs one login round trip and returns the parsed reply wrapped as ResponseJsonToken,
        /// or null when the response has no stream. Network errors and the response timeout are
        /// traced and rethrown to GetAuthToken.
        /// </summary>
        private ResponseJsonToken GetServerToken(bool useClickDocProxy)
        {
            ResponseJsonToken retVal = null;
            try
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}",
                    ssIntf.DisplayName, nameof(GetServerToken),
                    $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", useClickDocProxy));

                // 30,000 ms, used both for request.Timeout and for the cancellation source that
                // bounds the response wait.
                int timeout = 30 * 1000;
                string baseUri = $"{clickDocInfo.Url}/api/v1/synchronization/login";

                // With the proxy flag, the configured Url part of the address is replaced by a
                // fixed local proxy base chosen by environment, keeping the
                // /api/v1/synchronization/login suffix; any other environment keeps the direct
                // URL.
                if (useClickDocProxy)
                {
                    switch (clickDocInfo.Environment)
                    {
                        case EbookingContract.ClickDoc.ClickDocEnvironment.ACCEPTANCE:
                            baseUri = baseUri.Replace(clickDocInfo.Url,
                                @"https://localhost:12343/ebooking/clickdoc/staging");
                            break;
                        case EbookingContract.ClickDoc.ClickDocEnvironment.PRODUCTION:
                            baseUri = baseUri.Replace(clickDocInfo.Url,
                                @"https://localhost:12343/ebooking/clickdoc/agenda");
                            break;
                    }
                }

                var request = (HttpWebRequest)WebRequest.Create(baseUri);
                request.Method = "POST";
                request.Timeout = timeout;
                request.UserAgent = clickDocInfo.UserAgent;

                // The JSON body carries client_id, client_secret and installation_id; the outgoing
                // key is client_secret while the source property is Client_secrect.
                var dataObj = new { client_id = clickDocInfo.Client_id,
                    client_secret = clickDocInfo.Client_secrect, installation_id = clickDocInfo.Installation_id };
                var dataString = Newtonsoft.Json.JsonConvert.SerializeObject(dataObj);
                var data = Encoding.UTF8.GetBytes(dataString);

                request.ContentType = "application/json; charset=utf-8";
                // ContentLength must be set before GetRequestStream and is the UTF-8 byte count,
                // which exceeds dataString.Length when non-ASCII characters occur.
                request.ContentLength = data.Length;

                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|{1}|{2}|{3}|{4}|{5}|{6}",
                   ssIntf.DisplayName, nameof(GetServerToken),
                   $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}",
                   request.RequestUri, request.Method, request.UserAgent, request.ContentType));

                // Writing the body happens synchronously and is bounded by request.Timeout.
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                // HttpWebRequest.Timeout does not apply to BeginGetResponse, so this source, which
                // cancels itself after 30 s, bounds the response wait. WaitAny returns on
                // whichever handle fires first; on timeout the request is aborted and
                // OperationCanceledException is thrown, reaching the general catch below.
                var cancelSource = new System.Threading.CancellationTokenSource(timeout);
                var readInterface = request.BeginGetResponse(null, null);
                System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[]
                    { cancelSource.Token.WaitHandle, readInterface.AsyncWaitHandle });
                if (cancelSource.IsCancellationRequested)
                    request.Abort();
                cancelSource.Token.ThrowIfCancellationRequested();


                // EndGetResponse throws WebException for error HTTP statuses, which the first
                // catch handles.
                using (var response = request.EndGetResponse(readInterface))
                {
                    if (request != null)
                    {
                        var stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                            {
                                var retResponse = sr.ReadToEnd();

                                // Only the length of the reply body is traced, not its content.
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|{1} {2}|{3}|{4}",
                                   ssIntf.DisplayName, nameof(GetServerToken), "response",
                                   $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", retResponse.Length));

                                // JObject.Parse throws when the body is not a JSON object; that
                                // error is traced and rethrown by the general catch.
                                retVal = new ResponseJsonToken(
                               Newtonsoft.Json.Linq.JObject.Parse(retResponse));
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|x{1}|{2}|{3}",
                 ssIntf.DisplayName, nameof(GetServerToken),
                 $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e));

                // For an error status the server's body is read in full and written to the trace
                // without checking the switch, then the exception is rethrown.
                if (e.Response != null)
                {
                    using (e.Response)
                    using (var stream = e.Response.GetResponseStream())
                    if (stream != null)
                    {
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            var readedBytes = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                            System.Diagnostics.Trace.WriteLine("ERR MSG");
                            System.Diagnostics.Trace.WriteLine(readedBytes);
                        }
                    }
                }
                throw;
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|x{1}|{2}|{3}",
                 ssIntf.DisplayName, nameof(GetServerToken),
                 $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}", e));

                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}",
                    ssIntf.DisplayName, nameof(GetServerToken),
                    $"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"));
            }
            return retVal;
        }
    }
}
