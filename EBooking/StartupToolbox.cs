/*
 * Client counterpart of the server's StartupToolboxSrv: the binding and the endpoint addresses the client
 * uses to reach the EvroVio server core (Auth) and the booking service behind it, the EvroVio server
 * certificate used as the endpoint identity, and a trace dump of the connection's service point.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace EBooking
{
    public static class StartupToolbox
    {
        /// <summary>
        /// File with the EvroVio server certificate, beside the client's assemblies.
        /// </summary>
        public const string EVROVIO_CERTIFICATE_FILE = "evrovio.cer";

        public static Binding createBindig()
        {
            var n = new BasicHttpBinding();
            n.TransferMode = TransferMode.Buffered;
            var proxy = ConfigurationManager.AppSettings["proxy"];
            if (string.IsNullOrWhiteSpace(proxy) || "0".Equals(proxy))
            {
                n.UseDefaultWebProxy = false;
                n.BypassProxyOnLocal = true;
            }
            else
            {
                n.UseDefaultWebProxy = true;
                n.BypassProxyOnLocal = false;
            }
            n.Security.Mode = BasicHttpSecurityMode.Transport;
            n.MaxReceivedMessageSize = 500000000;
            n.MaxBufferSize = 500000000;
            n.MaxBufferPoolSize = 524288;
            n.ReaderQuotas = new XmlDictionaryReaderQuotas
            {
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxDepth = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };
            var cb = new CustomBinding(n);
            // keep-alive off, as on the server: it fixes corrupted responses
            cb.Elements.Find<HttpTransportBindingElement>().KeepAliveEnabled = false;
            return cb;
        }

        public static EndpointAddress createEvroVioEndopintAddress(string serverName, string serverPort)
        {
            string evrovioUrl = string.Format("https://{0}:{1}/servercore/Auth", serverName, serverPort);
            Trace.WriteLine(string.Format("evrovioUrl: {0}", evrovioUrl));
            return new EndpointAddress(new Uri(evrovioUrl));
        }

        /// <summary>
        /// The booking service; the practice database travels in the X-VALVIVEX-URI header (HeaderAddingClientBehavior).
        /// </summary>
        public static EndpointAddress createEbookingEndopintAddress(string serverName, string serverPort)
        {
            string ebookingUrl = string.Format("https://{0}:{1}/ebooking/ebooking-1", serverName, serverPort);
            Trace.WriteLine(string.Format("ebookingUrl: {0}", ebookingUrl));
            var serveridentity = GetEvrovioCertificate();
            return serveridentity != null
                ? new EndpointAddress(new Uri(ebookingUrl), new X509CertificateEndpointIdentity(serveridentity))
                : new EndpointAddress(new Uri(ebookingUrl));
        }

        /// <summary>
        /// The EvroVio server certificate deployed with the client, or null when none is deployed.
        /// </summary>
        public static X509Certificate2 GetEvrovioCertificate()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EVROVIO_CERTIFICATE_FILE);
            return File.Exists(path) ? new X509Certificate2(path) : null;
        }

        public static void DumpServicePoint(Uri uri)
        {
            ServicePoint sp = ServicePointManager.FindServicePoint(uri);
            Trace.WriteLine(string.Format("SERVICEPOINT|{0:o}|{1}|CurrentConnections={2}|ConnectionLimit={3}|IdleSince={4:o}|MaxIdleTime={5}|ConnectionName={6}|UseNagle={7}|Expect100={8}",
                DateTime.Now, uri, sp.CurrentConnections, sp.ConnectionLimit, sp.IdleSince, sp.MaxIdleTime, sp.ConnectionName, sp.UseNagleAlgorithm, sp.Expect100Continue));
        }
    }
}
