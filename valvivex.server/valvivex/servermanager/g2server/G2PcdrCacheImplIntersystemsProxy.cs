/*
 * Wraps another G2 endpoint and records every Invoke to JSON files under c:\a\cache. Before the
 * call it writes the url, function and input, and afterwards either the reply or the exception
 * text. All files of one call share a local timestamp and differ by the -in, -ou and -ex suffixes.
 * Exceptions are rethrown after being written.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace valvivex.servermanager.g2server
{
    public class G2PcdrCacheImplIntersystemsProxy:IG2InterfaceWithUrl
    {
       public G2PcdrCacheImplIntersystemsProxy(String url)
       {
          this.inner = new G2PcdrCacheImplIntersystems( url );
       }

       public void Dispose()
       {
          this.inner.Dispose();
       }

       public JObject Invoke( string url, String g2Func, JContainer inputJson )
       {
          string dt = DateTime.Now.ToString("yyyyMMddHHmmssffff", CultureInfo.InvariantCulture);
          string filenamein = $"{dt}-in.json";
          string filenameout = $"{dt}-ou.json";
          string filenameex = $"{dt}-ex.json";


          JObject o = new JObject();
          o["url"] = url;
          o["g2Func"] = g2Func;
          o["inputJson"] = inputJson;

          // CreateDirectory does nothing when the folder already exists, so it can run on every
          // call.
          Directory.CreateDirectory("c:\\a\\cache");
          File.WriteAllText(Path.Combine("c:\\a\\cache", filenamein ), o.ToString());

          JObject jo;
          try
          {
             jo = this.inner.Invoke( url, g2Func, inputJson );
          }
          catch (Exception ex)
          {
             JObject o2 = new JObject();
             o2["ex"] = ex.ToString();
             File.WriteAllText(Path.Combine("c:\\a\\cache", filenameex ), o2.ToString());
             // Bare throw keeps the original stack trace; no -ou file is written in this case.
             throw;
          }
          File.WriteAllText(Path.Combine("c:\\a\\cache", filenameout ), jo.ToString());
          return jo;
       }

       private readonly IG2InterfaceWithUrl inner;
    }
}
