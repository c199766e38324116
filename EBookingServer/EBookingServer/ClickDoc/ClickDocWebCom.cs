/*
 * Sends authenticated HTTP requests to the ClickDoc synchronization API for one ClickDocInfo and
 * returns the response body as a JObject. SetRequestOptions maps each WebReqType to an endpoint
 * URL, HTTP method, content type, 30 s timeout and user agent, and swaps the base URL for a local
 * proxy when the clickdocproxy app setting is "1". SendRequest fills URL placeholders from the
 * parameters, then encodes the rest as a query string (GET), a url-encoded or multipart body
 * (POST), or falls back to the raw JSON body. It adds a bearer token, waits for the response with
 * its own timeout and parses the body. A 404 on DeleteAppointments returns the error body; every
 * other failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Configuration;
using System.Threading;
using System.Web;
using Npgsql;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EbookingContract.ClickDoc;
using cz.valvivex.com.EBooking;

namespace EBookingServer.ClickDoc
{
    class ClickDocWebCom
    {
        /// <summary>
        /// Trace switch on by default; gates the request, response and error traces.
        /// </summary>
        static BooleanSwitch ssIntf =
            new BooleanSwitch(typeof(ClickDocWebCom).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ClickDocWebCom).ToString(), "1");


        /// <summary>
        /// Each value has its own case in SetRequestOptions; Synclogin, Currentrowversion,
        /// Correlators and AppointmentsGet keep the default JSON content type.
        /// </summary>
        internal enum WebReqType
        {
            Synclogin,
            Currentrowversion,
            Correlators,
            AppointmentsGet,
            AppointmentsConfirmation,
            PushAppointments,
            DeleteAppointments,
            LabelsPush,
            LabelsConfirmation,
            LabelsDelete,
            PersonsPush,
            PersonsDelete,
            ListByAgenda,
            GetAppointmentPendingStatus,
            SetAppointmentPendingStatus
        };

        ClickDocInfo clickDocInfo;
        bool useClickDocProxy;


        public ClickDocWebCom(ClickDocInfo clickDocInfo)
        {
            this.clickDocInfo = clickDocInfo;
            // Only the exact string "1" turns the proxy on; a missing key leaves it off.
            useClickDocProxy = ConfigurationManager.AppSettings["clickdocproxy"] == "1" ? true : false;
        }

        void SetRequestOptions(WebReqType webReqType, out string rqUrl, out string rqMethod, out string rqContentType, out int rqTimeout, out string rqUserAgent)
        {
            // Defaults used by every request type unless its case below overrides them: POST, JSON
            // in UTF-8, and a 30000 ms timeout.
            rqUrl = clickDocInfo.Url;
            rqMethod = "POST";
            rqContentType = "application/json; charset=utf-8";
            rqTimeout = 30000;
            rqUserAgent = clickDocInfo.UserAgent;

            switch (webReqType)
            {
                case WebReqType.Synclogin: rqUrl = string.Format("{0}/{1}", clickDocInfo.Url, "api/v1/synchronization/login"); break;

                case WebReqType.Currentrowversion: rqUrl = string.Format("{0}/api/v1/synchronization/global/{1}", clickDocInfo.Url, "get-current-row-version"); break;
                case WebReqType.Correlators: rqUrl = string.Format("{0}/api/v1/synchronization/global/{1}", clickDocInfo.Url, "get-correlators"); break;

                case WebReqType.AppointmentsGet: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}", clickDocInfo.Url, "get-appointments"); break;
                case WebReqType.AppointmentsConfirmation: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}", clickDocInfo.Url, "get-confirmation"); rqContentType = "application/x-www-form-urlencoded"; break;

                case WebReqType.PushAppointments: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}", clickDocInfo.Url, "push-appointments"); rqContentType = "application/x-www-form-urlencoded"; break;
                case WebReqType.DeleteAppointments: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}", clickDocInfo.Url, "delete-appointments"); rqContentType = "application/x-www-form-urlencoded"; break;

                // The %UrlParam%AppClickDocId placeholder is replaced in SendRequest by the value
                // of the parameter named AppClickDocId.
                case WebReqType.GetAppointmentPendingStatus: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}/{2}", clickDocInfo.Url, "%UrlParam%AppClickDocId", "pending-status"); rqMethod = "GET";  break;
                case WebReqType.SetAppointmentPendingStatus: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}/{2}", clickDocInfo.Url, "%UrlParam%AppClickDocId", "pending-status"); rqContentType = "application/x-www-form-urlencoded"; break;

                // Being a GET, its parameters go into the query string, and the form content type
                // is only sent as a header.
                case WebReqType.ListByAgenda: rqUrl = string.Format("{0}/api/v1/synchronization/appointments/{1}", clickDocInfo.Url, "list-by-agenda"); rqMethod = "GET"; rqContentType = "application/x-www-form-urlencoded"; break;

                case WebReqType.LabelsPush: rqUrl = string.Format("{0}/api/v1/synchronization/labels/{1}", clickDocInfo.Url, "push-labels"); rqContentType = "application/x-www-form-urlencoded"; break;
                case WebReqType.LabelsConfirmation: rqUrl = string.Format("{0}/api/v1/synchronization/labels/{1}", clickDocInfo.Url, "get-confirmation"); rqContentType = "application/x-www-form-urlencoded"; break;
                case WebReqType.LabelsDelete: rqUrl = string.Format("{0}/api/v1/synchronization/labels/{1}", clickDocInfo.Url, "delete-labels"); rqContentType = "application/x-www-form-urlencoded"; break;

                // Multipart is the one content type that SendRequest builds with a boundary.
                case WebReqType.PersonsPush: rqUrl = string.Format("{0}/api/v1/synchronization/persons/{1}", clickDocInfo.Url, "push-persons"); rqContentType = "multipart/form-data"; break;
                case WebReqType.PersonsDelete: rqUrl = string.Format("{0}/api/v1/synchronization/persons/{1}", clickDocInfo.Url, "delete-persons"); rqContentType = "application/x-www-form-urlencoded"; break;
            }

            // Replace keeps the endpoint path and swaps only the base URL; environments other than
            // ACCEPTANCE and PRODUCTION keep the original URL.
            if (useClickDocProxy)
            {
                switch (clickDocInfo.Environment)
                {
                    case ClickDocEnvironment.ACCEPTANCE: rqUrl = rqUrl.Replace(clickDocInfo.Url, "https://localhost:12343/ebooking/clickdoc/staging"); break;
                    case ClickDocEnvironment.PRODUCTION: rqUrl = rqUrl.Replace(clickDocInfo.Url, "https://localhost:12343/ebooking/clickdoc/agenda"); break;
                }
            }
        }

        public JObject SendRequest(ClickDocWebCom.WebReqType webReqType, List<Tuple<string, string>> rqParams = null, string rqJsonData = null)
        {
            JObject ret = null;
            // A null list becomes empty. A list the caller passes is modified: entries consumed as
            // URL placeholders are removed from it.
            rqParams = rqParams ?? new List<Tuple<string, string>>();

            try
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SendRequest|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, webReqType, rqParams == null ? "":string.Join(",", rqParams), rqJsonData));

                string rqUrl, rqMethod, rqContentType, rqUserAgent;
                int rqTimeout;
                SetRequestOptions(webReqType, out rqUrl, out rqMethod, out rqContentType, out rqTimeout, out rqUserAgent);

                if (rqUrl.Contains("%UrlParam%"))
                {
                    // Walks backwards so RemoveAt does not shift entries not yet visited. For
                    // SetAppointmentPendingStatus with ("AppClickDocId","abc") and ("status","1"),
                    // the URL ends in /appointments/abc/pending-status and only ("status","1") is
                    // left for the body.
                    for (int i = rqParams.Count - 1; i >= 0; i--)
                    {
                        if (rqUrl.Contains("%UrlParam%" + rqParams[i].Item1))
                        {
                            rqUrl = rqUrl.Replace("%UrlParam%" + rqParams[i].Item1, rqParams[i].Item2);
                            rqParams.RemoveAt(i);
                        }
                    }
                }

                // urlencoded GET
                if (rqMethod == "GET")
                {
                    // ParseQueryString("") gives an empty collection whose ToString url-encodes
                    // the pairs and joins them with '&'; with no parameters no '?' is added.
                    NameValueCollection coll = System.Web.HttpUtility.ParseQueryString("");
                    foreach (var param in rqParams)
                    {
                        coll.Add(param.Item1, param.Item2);
                    }
                    rqUrl = rqUrl + (coll.Count > 0 ? "?" + coll.ToString() : "");
                }

                // https://docs.microsoft.com/en-us/dotnet/api/system.net.httpwebrequest
                var webReq = (HttpWebRequest)HttpWebRequest.Create(rqUrl);
                webReq.Method = rqMethod;
                webReq.Timeout = rqTimeout;
                webReq.UserAgent = rqUserAgent;

                string data = string.Empty;

                // Always true after the null coalescing above; for GET the data built here is
                // never written, because only POST sends a body.
                if (rqParams != null)
                {
                    if (rqContentType == "multipart/form-data")
                    {
                        using (var dataFromMultipartForm = new DataFromMultipartForm())
                        {
                            foreach (var param in rqParams)
                            {
                                dataFromMultipartForm.AddContent(param.Item1, param.Item2);
                            }
                            dataFromMultipartForm.PrepareData();
                            data = dataFromMultipartForm.GetData();
                            // The boundary has to appear in the content type so the server can
                            // split the parts built above.
                            rqContentType = rqContentType + ";charset=UTF-8 ; boundary=" + dataFromMultipartForm.boundary;
                        }
                    }
                    else
                    {
                        foreach (var param in rqParams)
                        {
                            // ("a","x y") and ("b","1") give "a=x+y&b=1".
                            data = data + (string.IsNullOrEmpty(data) ? "" : "&") + HttpUtility.UrlEncode(param.Item1) + "=" + HttpUtility.UrlEncode(param.Item2);
                        }
                    }
                }

                // urlencoded POST
                var bytes = new byte[] { };
                // Form data wins over JSON: rqJsonData is sent only when no parameters are left.
                // GET requests send no body and a ContentLength of 0.
                if (rqMethod == "POST")
                {
                    if (!string.IsNullOrEmpty(data))
                    {
                        bytes = Encoding.UTF8.GetBytes(data);
                    }
                    else if (!string.IsNullOrEmpty(rqJsonData))
                    {
                        bytes = Encoding.UTF8.GetBytes(rqJsonData);
                    }
                }

                // A token is fetched on every request; an empty token throws before anything is
                // sent.
                ClickDocTokenController tokenController = new ClickDocTokenController(clickDocInfo);
                string authToken = tokenController.GetAuthToken(useClickDocProxy);
                if (String.IsNullOrEmpty(authToken))
                {
                    throw new Exception("ClickDoc - chybí bearerAuthToken");
                }
                webReq.Headers.Add("Authorization", "Bearer " + authToken);

                webReq.ContentType = rqContentType;
                webReq.ContentLength = bytes.Length;

                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SendRequest|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, webReq.RequestUri, webReq.Method, webReq.UserAgent, webReq.ContentType));

                if (rqMethod == "POST")
                {
                    using (var requestStream = webReq.GetRequestStream())
                    {
                        requestStream.Write(bytes, 0, bytes.Length);
                    }
                }

                // HttpWebRequest.Timeout does not bound the asynchronous BeginGetResponse, so this
                // source cancels after the same 30000 ms.
                CancellationTokenSource cancelTokenSrc = new CancellationTokenSource(rqTimeout);

                IAsyncResult w = webReq.BeginGetResponse(null, null);
                // Index 0 means the timeout fired first: the request is aborted, and
                // ThrowIfCancellationRequested then throws, which the general catch logs and
                // rethrows.
                if (WaitHandle.WaitAny(new WaitHandle[] { cancelTokenSrc.Token.WaitHandle, w.AsyncWaitHandle }) == 0)
                {
                    webReq.Abort();
                }
                cancelTokenSrc.Token.ThrowIfCancellationRequested();

                // Non-success status codes make EndGetResponse throw a WebException, handled
                // below.
                using (var webResponse = webReq.EndGetResponse(w))
                {
                    var webStream = webResponse.GetResponseStream();

                    // With no response stream, the method returns null.
                    if (webStream != null)
                    {
                        using (var responseReader = new StreamReader(webStream, Encoding.UTF8))
                        {
                            string sResult = responseReader.ReadToEnd();
                            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SendRequest response|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, sResult));

                            // Throws on an empty body or on JSON that is not an object; that
                            // exception is logged and rethrown by the general catch.
                            ret = JObject.Parse(sResult);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|xSendRequest|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, ex));

                // Reads the whole error body to log it; the response and its stream are disposed
                // when the block ends.
                if (ex.Response != null)
                {
                    using (ex.Response)
                    using (var webStream = ex.Response.GetResponseStream())
                    if (webStream != null)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            webStream.CopyTo(memoryStream);
                            string errorMessage = Encoding.UTF8.GetString(memoryStream.ToArray());

                            Trace.WriteLine("ERR MSG"); 
                            Trace.WriteLine(errorMessage);
                            var errorResponse = (HttpWebResponse)ex.Response;
                            // A 404 from DeleteAppointments is returned to the caller as the
                            // parsed error body instead of an exception; the finally still writes
                            // its trace line.
                            if (webReqType == WebReqType.DeleteAppointments && errorResponse.StatusCode == HttpStatusCode.NotFound)
                            {
                                ret = JObject.Parse(errorMessage);
                                return ret;
                            }
                        }
                    }
                }
                // Every other WebException is rethrown unchanged after logging.
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|xSendRequest|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId, ex));

                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SendRequest|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o") + "|R" + Thread.CurrentThread.ManagedThreadId));
            }

            return ret;
        }
    }
}
