/*
 * Adapts an IG2InterfaceWithUrl to IG2Interface2 by passing a fixed URL on every Invoke.
 */
using EBooking;
using valvivex.lib;
using Newtonsoft.Json.Linq;

namespace valvivex.servermanager.g2server
{
  public class G2Interface2Adaptor : EBooking.IG2Interface2
  {
    IG2InterfaceWithUrl inner;
    string url;
    bool doDispose;

    public G2Interface2Adaptor(string url, IG2InterfaceWithUrl inner, bool doDispose)
    {
      this.inner = inner;
      this.url = url;
      this.doDispose = doDispose;
    }

    public string AisType { get { return "PCDOKTOR"; } }

    public void Dispose()
    {
      // The inner connection is disposed only when doDispose is set, leaving one owned elsewhere
      // open.
      if (doDispose) { inner.Dispose(); }
    }

    public JObject Invoke(string g2Func, JContainer inputJson)
    {
      return inner.Invoke(url, g2Func, inputJson);
    }
  }
}
