/*
 * Opens a WCF client to the eCommunication message service of the AIS database identified by
 * loginInfo, on a fixed local host and port, and exposes one call that fetches SMS status events.
 * The constructor builds a BasicHttpBinding with large limits and three-second timeouts. It wraps
 * that binding in a CustomBinding so keep-alive can be switched from app settings, and the "proxy"
 * setting chooses whether the system proxy is used. EmessageServer creates one instance per call
 * inside a using block, so Dispose runs after the single request.
 */
using System;
using valvivex.lib.service;
using System.ServiceModel;
using System.Configuration;
using System.Xml;
using System.Diagnostics;

namespace EBookingServer.client.eMessage
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using ECommunicationServerService.eMessage;
    using ECommunicationServerService.eMessage.eBooking;

    class ECommunicationCli : IDisposable
    {
        private ECommunicationProxy ebServer;

        public ECommunicationCli(
            ILoginInfoServerSide2 loginInfo
            )
        {
            string serverHost = "127.0.0.1";
            string serverPort = "12382";

            // ServicePointManager settings are process-wide, so they affect every
            // HttpWebRequest-based connection in the process, not only this client.
            ServicePointManager.Expect100Continue = false;            
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.DefaultConnectionLimit = Int32.MaxValue;
            ServicePointManager.UseNagleAlgorithm = false;

            BasicHttpBinding binding = new BasicHttpBinding();
            binding.TransferMode = TransferMode.Buffered;
            string useProxy = System.Configuration.ConfigurationManager.AppSettings["proxy"];
            // When the "proxy" setting is missing, blank or "0", the proxy is bypassed; any other
            // value uses the system default proxy.
            if ( string.IsNullOrWhiteSpace(useProxy) || "0".Equals(useProxy))
            {
                binding.UseDefaultWebProxy = false;
                binding.BypassProxyOnLocal = true;
            }
            else
            {
                binding.UseDefaultWebProxy = true;
                binding.BypassProxyOnLocal = false;            }

            binding.Security.Mode = BasicHttpSecurityMode.None;
            // A message may be up to 500,000,000 bytes, and opening, sending and receiving each
            // time out after three seconds.
            binding.MaxReceivedMessageSize = 500000000;
            binding.MaxBufferSize = 500000000;
            binding.MaxBufferPoolSize = 524288;
            binding.OpenTimeout = new TimeSpan(0, 0, 3);
            binding.ReceiveTimeout = new TimeSpan(0, 0, 3);
            binding.SendTimeout = new TimeSpan(0, 0, 3);

            // Every reader quota is raised to Int32.MaxValue so large XML replies are not rejected
            // during deserialization.
            XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();

            readerQuotas.MaxStringContentLength = Int32.MaxValue;
            readerQuotas.MaxArrayLength = Int32.MaxValue;
            readerQuotas.MaxBytesPerRead = Int32.MaxValue;
            readerQuotas.MaxDepth = Int32.MaxValue;
            readerQuotas.MaxNameTableCharCount = Int32.MaxValue;

            binding.ReaderQuotas = readerQuotas;
            // KeepAliveEnabled is only reachable on the transport element, so the basic binding is
            // converted into a CustomBinding to expose it.
            CustomBinding customBinding = new CustomBinding(binding);

            HttpTransportBindingElement httpElement = customBinding.Elements.Find<HttpTransportBindingElement>();
            string useKeepAlive = System.Configuration.ConfigurationManager.AppSettings["keepalive"];
            // The "keepalive" setting follows the same rule as "proxy": missing, blank or "0"
            // turns keep-alive off.
            if ("0".Equals(useKeepAlive) || string.IsNullOrWhiteSpace(useKeepAlive))
            {
                httpElement.KeepAliveEnabled = false;
            }
            else
            {
                httpElement.KeepAliveEnabled = true;
            }

            // The "N" format writes AisDbId as 32 hex digits without hyphens, which places the
            // database id in the URL path.
            string ecommunicationUrl =  string.Format("http://{0}:{1}/a/{2}/ecommunication/ecommunication-1/EmessageService.svc", serverHost, serverPort, loginInfo.AisDbId.ToString("N"));
            Trace.WriteLine(string.Format("ecommunicationUrl: {0}", ecommunicationUrl));
            var endpointAddress = new System.ServiceModel.EndpointAddress(new System.Uri(ecommunicationUrl));
            ebServer = new ECommunicationProxy(customBinding, endpointAddress, (ILoginInfoServerSide2)loginInfo);
        }

        public void Dispose()
        {
            // Calling Close on a faulted channel throws, so a faulted channel is aborted at once.
            // Close failures of the communication or timeout kind also fall back to Abort, while
            // other exceptions propagate.
            if (ebServer.State == CommunicationState.Faulted)
            {
                ebServer.Abort();
                return;
            }
            try
            {
                ebServer.Close();
            }
            catch (CommunicationException)
            {
                ebServer.Abort();
            }
            catch (TimeoutException)
            {
                ebServer.Abort();
            }
        }
        public EmessageEventDoc[] GetEventsSmsTrueStatus(Guid[] previewStateItems)
        {
            return ebServer.GetEventsSmsTrueStatus(previewStateItems);
        }
    }
}
