// Stand-in for the vendor's valvivex.lib evrovio client: the caller context an EvroVio call carries (login, server, AIS) and the
// invoker that posts a JSON function call to the EvroVio server core (servercore/evrovio/<id>/<function>) and returns its JSON answer.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using valvivex.lib.service;

namespace valvivex.lib.evrovio
{
    public interface IEvrovioInvokerCore
    {
        ILoginInfo LoginInfo { get; }
        IGlobalApplicationConfiguration Configuration { get; }
        Version AgentVersion { get; }
    }

    public interface IGlobalApplicationConfiguration
    {
        string ServerName { get; }
        string ServerPort { get; }
    }

    public interface IEvrovioInvoker
    {
        JObject Invoke(string function, JObject input);
    }

    public interface IEvrovioInvokerFactory
    {
        IEvrovioInvoker CreateEvrovioInvoker(int evrovioId, IEvrovioInvokerCore core);
    }

    public class EvrovioInvokerCoreWrapper : IEvrovioInvokerCore, IEvrovioInvokerCore2
    {
        public EvrovioInvokerCoreWrapper(ILoginInfoGlobal loginInfo, IGlobalApplicationConfiguration configuration, Version agentVersion, string aisType, string aisUrl)
        {
            LoginInfo = loginInfo;
            Configuration = configuration;
            AgentVersion = agentVersion;
            AisType = aisType;
            AisUrl = aisUrl;
        }

        public ILoginInfo LoginInfo { get; }
        public IGlobalApplicationConfiguration Configuration { get; }
        public Version AgentVersion { get; }
        public string AisType { get; }
        public string AisUrl { get; }
    }

    public class EvrovioInvokerFactory : IEvrovioInvokerFactory
    {
        public IEvrovioInvoker CreateEvrovioInvoker(int evrovioId, IEvrovioInvokerCore core)
        {
            return new EvrovioInvoker(evrovioId, core);
        }
    }

    public class EvrovioInvoker : IEvrovioInvoker
    {
        private readonly int evrovioId;
        private readonly IEvrovioInvokerCore core;

        public EvrovioInvoker(int evrovioId, IEvrovioInvokerCore core)
        {
            this.evrovioId = evrovioId;
            this.core = core;
        }

        public JObject Invoke(string function, JObject input)
        {
            string url = $"https://{core.Configuration.ServerName}:{core.Configuration.ServerPort}/servercore/evrovio/{evrovioId}/{Uri.EscapeDataString(function)}";
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            var login = core.LoginInfo;
            request.Headers["X-VALVIVEX-USERID"] = login.AisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(login.AisAuthUserId)) request.Headers["X-VALVIVEX-AUTHUSERID"] = Uri.EscapeDataString(login.AisAuthUserId);
            if (!string.IsNullOrEmpty(login.ClientId)) request.Headers["X-VALVIVEX-CLIENTID"] = login.ClientId;
            if (core is IEvrovioInvokerCore2 c2)
            {
                if (!string.IsNullOrEmpty(c2.AisType)) request.Headers["X-VALVIVEX-AISTYPE"] = Uri.EscapeDataString(c2.AisType);
                if (!string.IsNullOrEmpty(c2.AisUrl)) request.Headers["X-VALVIVEX-AISURL"] = Uri.EscapeDataString(c2.AisUrl);
            }
            byte[] body = Encoding.UTF8.GetBytes((input ?? new JObject()).ToString(Newtonsoft.Json.Formatting.None));
            using (var rs = request.GetRequestStream())
            {
                rs.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }
    }
}
