/*
 * Serves G2 calls for MEDICUS by sending the three supported function names to G2MedicusServer,
 * with a tenant built from the MEDICUS type and the URL given at construction.
 */
using System;
using Newtonsoft.Json.Linq;

using System.Diagnostics;
using System.ServiceModel;
using System.Web;
using valvivex.lib;
using EBooking;

namespace valvivex.servermanager.g2server
{
  public class G2MedicuImpl : IG2Interface2, IDisposable
  {
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G2MedicuImpl).Name.ToLowerInvariant()
      , "Protokoluje rozhranni " + typeof(G2MedicuImpl).ToString(), "1");

    private const string MEDICUS_AIS_TYPE = "MEDICUS";

    private readonly string aisUrl;
    private readonly G2MedicusServer server;


    public G2MedicuImpl(string url)
    {
      // A whitespace-only URL is rejected as well, with the same exception type as null.
      if (string.IsNullOrWhiteSpace(url))
        throw new ArgumentNullException("url");
      server = new G2MedicusServer();

      aisUrl = url;
    }

    #region IG2Interface2 Members

    public string AisType
    {
      get { return MEDICUS_AIS_TYPE; }
    }

    #endregion

    #region IDisposable Members
    public void Dispose()
    {
    }
    #endregion

    #region IG2Interface2 Members

    public JObject Invoke(string g2Func, JContainer inputJson)
    {
      JObject ret = new JObject();
      // A new tenant is built for every call from the fixed type and URL.
      Tenant tenant = new Tenant(MEDICUS_AIS_TYPE, aisUrl);

      switch (g2Func) {
        case "GetPacsIV":
          // The input is cast to JObject, so a JArray input throws InvalidCastException; the third
          // argument is always passed as null.
          ret = server.GetPacsIV(tenant, (JObject)inputJson, null);
          break;
        case "GetPacs":
          ret = server.GetPacs(tenant, (JObject)inputJson, null);
          break;
        case "GetUpdatedPacs":
          ret = server.GetUpdatedPacs(tenant, (JObject)inputJson, null);
          break;
        default:
          // Any other function name throws NotImplementedException with the name in its message.
          throw new NotImplementedException(string.Format("MEDICUS: Neimplementovaná g2 funkce {0}", g2Func));
      }

      return ret;
    }

    #endregion
  }
}
