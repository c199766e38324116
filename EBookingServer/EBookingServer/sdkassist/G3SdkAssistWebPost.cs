/*
 * Sends one JSON POST per call to a base address plus the escaped function name. It returns the
 * HTTP status code and hands the response body back as output, including for error statuses. The
 * base address is read once in the constructor from the AppSetting g3SdkAssistUrl, with a built-in
 * local default when that setting is blank. Failures that have no HTTP response, such as a
 * timeout, propagate as exceptions.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace EBookingServer.sdkassist
{
    /// <summary>
    /// Volání funkce G3 SDK assistu: POST JSON na &lt;url&gt;&lt;function&gt;, vrací HTTP status a tělo odpovědi.
    /// Adresa z AppSetting "g3SdkAssistUrl" (výchozí lokální služba http://127.0.0.1:12389/g3sdkassist/).
    /// </summary>
    public class G3SdkAssistWebPost : IInvokeWebPost
    {
        /// <summary>
        /// 60 seconds, set as the request timeout.
        /// </summary>
        private const int TIMEOUT_MS = 60000;

        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G3SdkAssistWebPost).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G3SdkAssistWebPost).ToString(), "1");

        private readonly string baseUrl;

        public G3SdkAssistWebPost()
        {
            var url = ConfigurationManager.AppSettings["g3SdkAssistUrl"];
            // Trailing slashes are trimmed and exactly one is added, so a value ending in '//'
            // ends in a single '/'.
            baseUrl = string.IsNullOrWhiteSpace(url) ? "http://127.0.0.1:12389/g3sdkassist/" : url.TrimEnd('/') + "/";
        }

        public int InvokeWebPost(string function, string data, out string output)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+InvokeWebPost|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), function));

            // Escaping keeps a function name that contains '/' or '?' inside one path segment.
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + Uri.EscapeDataString(function));
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Timeout = TIMEOUT_MS;
            // With the proxy set to null, the request goes directly to the service and ignores any
            // system proxy.
            request.Proxy = null;
            // UTF-8 without a byte-order mark; null data sends an empty body with length 0.
            var bytes = new UTF8Encoding(false).GetBytes(data ?? string.Empty);
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                output = reader.ReadToEnd();
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-InvokeWebPost|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), function, (int)response.StatusCode));
                return (int)response.StatusCode;
            }
        }
    }
}
