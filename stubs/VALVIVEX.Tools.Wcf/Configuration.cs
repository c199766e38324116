// Stand-in for the vendor's VALVIVEX.Tools.Wcf.Configuration: the web proxy chosen by AppSetting "proxy"
// (empty or "0": none; "2": the local debugging proxy 127.0.0.1:8888; anything else: the system proxy).
using System.Net;

namespace VALVIVEX.Tools.Wcf
{
    public static class Configuration
    {
        public static IWebProxy GetProxySettings()
        {
            string proxy = System.Configuration.ConfigurationManager.AppSettings["proxy"];
            if (string.IsNullOrEmpty(proxy) || proxy == "0") return null;
            if (proxy == "2") return new WebProxy("127.0.0.1", 8888);
            return WebRequest.GetSystemWebProxy();
        }
    }
}
