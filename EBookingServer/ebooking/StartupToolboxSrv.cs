/*
 * Holds static setup for outgoing SOAP calls. It builds a buffered MTOM binding over HTTPS with
 * large quotas, proxy settings chosen from configuration and keep-alive turned off. It builds
 * endpoint addresses for the two remote services and logs each URL. It also sets process-wide
 * ServicePointManager options and a callback that logs certificate chain details.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace EBooking
{
  public class StartupToolboxSrv
  {
        public  StartupToolboxSrv()
        {
        }


        public static CustomBinding createBindigMtom()
        {
            // BasicHttpBinding is used to configure MTOM, security and quotas. It is then wrapped
            // in a CustomBinding so that the transport element can be adjusted.
            var n = new BasicHttpBinding();
            n.TransferMode = System.ServiceModel.TransferMode.Buffered;
            n.MessageEncoding = WSMessageEncoding.Mtom;
            var proxy = ConfigurationManager.AppSettings["proxy"];
            // The appSettings key "proxy" controls the proxy. Missing, blank or "0" means no
            // proxy. "2" means a fixed proxy on the loopback host at port 8888. Any other value
            // uses the system default proxy.
            if (string.IsNullOrWhiteSpace(proxy) || "0".Equals(proxy))
            {
                n.UseDefaultWebProxy = false;
                n.BypassProxyOnLocal = true;
            }
            else if ("2".Equals(proxy))
            {
                n.ProxyAddress = new Uri("http://127.0.0.1:8888");
                n.BypassProxyOnLocal = false;
                n.UseDefaultWebProxy = false;
            }
            else
            {
                n.UseDefaultWebProxy = true;
                n.BypassProxyOnLocal = false;
            }

            n.Security.Mode = BasicHttpSecurityMode.Transport;
            // expects self-signed certificate, will need proper one as soon as it is provided by VALVIVEX

            //set queta
            n.MaxReceivedMessageSize = 500000000;
            // In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so both
            // are 500,000,000 bytes.
            n.MaxBufferSize = 500000000;
            n.MaxBufferPoolSize = 524288;
            // Every reader quota is set to Int32.MaxValue, so large or deep MTOM payloads are not
            // rejected by the XML reader.
            n.ReaderQuotas = new XmlDictionaryReaderQuotas
            {
                MaxStringContentLength = Int32.MaxValue,
                MaxArrayLength = Int32.MaxValue,
                MaxBytesPerRead = Int32.MaxValue,
                MaxDepth = Int32.MaxValue,
                MaxNameTableCharCount = Int32.MaxValue
            };
            var cb = new CustomBinding(n);
            // With Transport security the transport element is the HTTPS one, which derives from
            // HttpTransportBindingElement, so Find returns it.
            var httpXssTransport = cb.Elements.Find<HttpTransportBindingElement>();
            // this line turns off HTTP keep-alives, fixes problem with corrupted responses
            httpXssTransport.KeepAliveEnabled = false;

            return cb;
        }

        //Nastaveni EndpointAddress endpoint pro fyzicky kalkulacni server.
        public static EndpointAddress createEvroVioEndopintAddress(string serverName, string serverPort)
        {
            String evrovioUrl = string.Format("https://{0}:{1}/servercore/Auth", serverName, serverPort);
            Trace.WriteLine(string.Format("evrovioUrl: {0}", evrovioUrl));
            return new EndpointAddress(new Uri(evrovioUrl));
        }

        public static EndpointAddress createEbookingEndopintAddress(string serverName, String serverPort, Guid aisDbId)
        {
            // The "N" format writes the database GUID as 32 hex digits without hyphens in the path
            // segment.
            String ebookingUrl = string.Format("https://{0}:{1}/a/{2}/ebooking/ebooking-1", serverName, serverPort, aisDbId.ToString("N"));
            Trace.WriteLine(string.Format("ebookingUrl: {0}", ebookingUrl));
            return new EndpointAddress(new Uri(ebookingUrl));
        }

        
        /// <summary>
        /// nastaveni ServicePointManager
        /// </summary>
        public static void initServicePointManager()
        {
            // https://stackoverflow.com/questions/20365401/intermitent-curlerror28-operation-timed-out-after-300012-milliseconds-wi
            // https://stackoverflow.com/questions/27874850/c-sharp-httpwebrequest-tls-1-1-1-0
            ServicePointManager.Expect100Continue = false;
            // These settings are process-wide and apply to connections made afterwards, so this
            // should run before the first outgoing request.
            ServicePointManager.CheckCertificateRevocationList = false;
            // Each TLS version is OR-ed in inside its own try block. If the runtime rejects one
            // version, only that version is skipped and logged, and the others are still enabled.
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
            }
            catch (NotSupportedException)
            {
                Trace.WriteLine(string.Format("Tls not supported"));
            }

            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
            }
            catch (NotSupportedException)
            {
                Trace.WriteLine(string.Format("Tls11 not supported"));
            }

            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException)
            {
                Trace.WriteLine(string.Format("Tls12 not supported"));
            }

            // Removes the per-host connection cap and turns off Nagle batching for every request
            // in the process.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            ServicePointManager.UseNagleAlgorithm = false;
            // The callback is added with += so that any handlers already registered keep running.
            // It is called for every server certificate check, not only failing ones.
            ServicePointManager.ServerCertificateValidationCallback += (se, cert, chain, sslerror) =>
            {
                try
                {
                    var sb = new StringBuilder();
                    if (chain != null)
                    {
                        {
                            if (chain.ChainStatus != null)
                            {
                                // Chain statuses are written as Status:Info pairs joined by "^"
                                // and closed by "|".
                                var chainStatuses = chain.ChainStatus.Select(cs => string.Format("{0}:{1}", cs.Status, cs.StatusInformation));
                                sb.AppendFormat("{0}|", string.Join("^", chainStatuses));
                            }
                        }

                        if (chain.ChainElements != null)
                        {
                            // Each chain element adds "subject,information,statuses,:". A missing
                            // subject or status list is written as "<null>".
                            var ce = chain.ChainElements.GetEnumerator();
                            while (ce.MoveNext())
                            {
                                var current = ce.Current;
                                if (current.Certificate != null && current.Certificate.SubjectName != null)
                                {
                                    sb.AppendFormat("{0},", current.Certificate.SubjectName.Name);
                                }
                                else
                                {
                                    sb.Append("<null>,");
                                }
                                sb.AppendFormat("{0},", current.Information);
                                if (current.ChainElementStatus != null)
                                {
                                    var ceStatuses = current.ChainElementStatus.Select(ces => string.Format("{0}:{1}", ces.Status, ces.StatusInformation));
                                    sb.AppendFormat("{0},", string.Join("^", ceStatuses));
                                }
                                else
                                {
                                    sb.Append("<null>,");
                                }
                                sb.Append(":");
                            }
                        }
                    }
                    // The line is prefixed SSL_PROBLEM even when sslerror is None. It includes the
                    // time in "o" format, the thread id, the certificate subject and issuer, and
                    // the request URL when the sender is an HttpWebRequest.
                    Trace.WriteLine(string.Format("SSL_PROBLEM|{0:o}|R{1}|{2}|{3}|{4}|{5}|{6}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, sslerror, cert.Subject, cert.Issuer, se is HttpWebRequest ? ((HttpWebRequest)se).Address : se, sb.ToString()));
                }
                catch (Exception e)
                {
                    // Any exception thrown while building the log line is traced and swallowed, so
                    // logging never aborts the callback.
                    Trace.WriteLine(e.ToString());
                }
                return true;
            };
        }
    }
}
