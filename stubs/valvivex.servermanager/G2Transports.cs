// Stand-in for the vendor's G2 transports that are not in the repository (PC DOKTOR over MSM/DCOM and over the InterSystems
// Cache client, AMICUS, DENTIST) and for CacheConnector: each sends the G2 function to the local servercore G2 proxy
// (http://127.0.0.1:12385/servercore/G2/), which the G2 stand-in serves, through the product's own G2PcdrCacheOverEvrovioImpl.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using EBooking;
using Newtonsoft.Json.Linq;

namespace valvivex.servermanager.g2server
{
    internal static class G2ServercoreForwarder
    {
        private const string AisListUrl = "http://127.0.0.1:12385/servercore/G2/GetAisList";

        /// <summary>The practice database that servercore lists for this AIS type and URL.</summary>
        internal static IG2Interface2 Connect(string aisType, string aisUrl)
        {
            string json;
            using (var wc = new WebClient { Proxy = null })
            {
                json = wc.DownloadString(AisListUrl);
            }
            var list = JObjectParser.Parse(json)["aisinfos"] as JArray ?? new JArray();
            foreach (JObject info in list)
            {
                if (aisType.Equals((string)info["aistype"]) && aisUrl.Equals((string)info["aisurl"]))
                {
                    return new G2PcdrCacheOverEvrovioImpl(Guid.Parse((string)info["dbid"]), aisType, aisUrl);
                }
            }
            throw new InvalidOperationException(string.Format("servercore knows no database for {0} {1}", aisType, aisUrl));
        }
    }

    /// <summary>PC DOKTOR reached by URL; one servercore connection per AIS URL.</summary>
    public class G2PcdrCacheImpl : IG2InterfaceWithUrl
    {
        private readonly ConcurrentDictionary<string, IG2Interface2> connections = new ConcurrentDictionary<string, IG2Interface2>();

        public G2PcdrCacheImpl(string scheme)
        {
            this.Scheme = scheme;
        }

        public string Scheme { get; }

        public JObject Invoke(string url, string g2Func, JContainer inputJson)
        {
            var con = connections.GetOrAdd(url, u => G2ServercoreForwarder.Connect("PCDOKTOR", u));
            return con.Invoke(g2Func, inputJson);
        }

        public void Dispose()
        {
            foreach (var c in connections.Values) c.Dispose();
            connections.Clear();
        }
    }

    public class G2PcdrCacheImplIntersystems : G2PcdrCacheImpl
    {
        public G2PcdrCacheImplIntersystems(string url) : base(new Uri(url).Scheme)
        {
        }
    }

    public abstract class G2ForwardedImpl : IG2Interface2
    {
        private readonly Lazy<IG2Interface2> inner;

        protected G2ForwardedImpl(string aisType, string url)
        {
            this.AisType = aisType;
            this.inner = new Lazy<IG2Interface2>(() => G2ServercoreForwarder.Connect(aisType, url));
        }

        public string AisType { get; }

        public JObject Invoke(string g2Func, JContainer inputJson) => inner.Value.Invoke(g2Func, inputJson);

        public void Dispose()
        {
            if (inner.IsValueCreated) inner.Value.Dispose();
        }
    }

    public class G2AmicusImpl : G2ForwardedImpl
    {
        public G2AmicusImpl(string url) : base("AMICUS", url) { }
    }

    public class G2DentistImpl : G2ForwardedImpl
    {
        public G2DentistImpl(string url) : base("DENTIST", url) { }
    }

    public static class CacheConnector
    {
        /// <summary>Folder of the MSM client: AppSetting MsmDir, else the current folder.</summary>
        public static string ReadMsmDir()
        {
            string dir = ConfigurationManager.AppSettings["MsmDir"];
            return string.IsNullOrWhiteSpace(dir) ? Environment.CurrentDirectory : dir;
        }
    }
}
