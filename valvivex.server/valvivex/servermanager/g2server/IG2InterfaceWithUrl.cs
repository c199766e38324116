/*
 * A disposable G2 invoker that takes the target URL with each call, plus an enum naming three
 * cache connection kinds.
 */
using System;
using Newtonsoft.Json.Linq;
using MSQL.MLang;

namespace valvivex.servermanager.g2server 
{
    public interface IG2InterfaceWithUrl : IDisposable 
    {
        JObject Invoke(string url, string g2Func, JContainer inputJson);
    }

    public enum CacheConnectionType 
    {
        MsmAtvivate,
        CacheDirect,
        OverEvrovio
    }
}
