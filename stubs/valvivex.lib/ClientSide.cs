// Stand-in for the client side of the vendor's valvivex.lib: the login state a client process holds (user, client id, AIS) and the
// WCF client behaviour that hands it to the server as the X-VALVIVEX-* HTTP headers read in valvivex.ebooking-1/ebooking_1/WcfLoginInfo.cs
// and takes the server's version and instance id from the headers of its replies.
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace valvivex.lib.service
{
    public interface ILoginInfoClientSide : ILoginInfo, valvivex.lib.evrovio.IEvrovioInvokerCore2
    {
        string ClientVer { get; }
        string G2ExtendedInfo { get; }

        /// <summary>Emits the AIS user id on every login of a user in the host system.</summary>
        IObservable<int> LoginAisUserId { get; }

        /// <summary>Emits the AIS user id on every logout of a user in the host system.</summary>
        IObservable<int> LogoutAisUserId { get; }

        /// <summary>Version of the server, from the X-VALVIVEX-SERVERVER header of its replies.</summary>
        string ServerVersion { set; }

        /// <summary>Instance of the server service, from the X-VALVIVEX-SERVICEID header of its replies.</summary>
        string ServiceInstanceID { set; }
    }

    public interface ILoginInfoGlobal : ILoginInfo
    {
    }

    public class HeaderAddingClientBehavior : IEndpointBehavior, IClientMessageInspector
    {
        private readonly ILoginInfoClientSide loginInfo;

        public HeaderAddingClientBehavior(ILoginInfoClientSide loginInfo)
        {
            this.loginInfo = loginInfo;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }

        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            HttpRequestMessageProperty http;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out object prop))
            {
                http = (HttpRequestMessageProperty)prop;
            }
            else
            {
                http = new HttpRequestMessageProperty();
                request.Properties.Add(HttpRequestMessageProperty.Name, http);
            }
            AddHeaders(http.Headers, channel?.RemoteAddress?.Uri?.AbsolutePath ?? "/");
            return null;
        }

        /// <summary>Writes the login state as the X-VALVIVEX-* headers; also used for the client's plain HTTP requests.</summary>
        public void AddHeaders(System.Net.WebHeaderCollection http, string path)
        {
            set(http, "X-VALVIVEX-AISTYPE", loginInfo.AisType);
            set(http, "X-VALVIVEX-AISURL", loginInfo.AisUrl);
            set(http, "X-VALVIVEX-CLIENTID", loginInfo.ClientId);
            set(http, "X-VALVIVEX-CLIENTVER", loginInfo.ClientVer);
            set(http, "X-VALVIVEX-G2EXTENDEDINFO", loginInfo.G2ExtendedInfo);
            set(http, "X-VALVIVEX-USERID", loginInfo.AisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            set(http, "X-VALVIVEX-AUTHUSERID", loginInfo.AisAuthUserId);
            set(http, "X-VALVIVEX-COMPNAME", loginInfo.CompName);
            if (loginInfo.AisDbId != Guid.Empty)
            {
                // The server takes the practice database from /a/<dbid>/... of the original URI.
                http["X-VALVIVEX-URI"] = "/a/" + loginInfo.AisDbId.ToString("N") + path;
            }
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out object prop) && prop is HttpResponseMessageProperty http)
            {
                string serviceId = get(http, "X-VALVIVEX-SERVICEID");
                if (serviceId != null) loginInfo.ServiceInstanceID = serviceId;
                string serverVersion = get(http, "X-VALVIVEX-SERVERVER");
                if (serverVersion != null) loginInfo.ServerVersion = serverVersion;
            }
        }

        private static string get(HttpResponseMessageProperty http, string name)
        {
            string value = http.Headers[name];
            return string.IsNullOrEmpty(value) ? null : Uri.UnescapeDataString(value);
        }

        private static void set(System.Net.WebHeaderCollection http, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                http[name] = Uri.EscapeDataString(value);
            }
        }
    }
}
