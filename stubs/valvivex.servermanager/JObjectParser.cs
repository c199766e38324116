// Stand-in for the vendor's valvivex.servermanager.JObjectParser: parses a G2 JSON answer into a JObject, keeping date-like
// strings as the strings they are.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace valvivex.servermanager
{
    public static class JObjectParser
    {
        public static JObject Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
