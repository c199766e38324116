/*
 * Parses JSON text into a JObject with date parsing switched off, so date-like strings stay plain
 * string values instead of becoming DateTime.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EBooking
{
    public class JObjectParser
    {
        public static JObject Parse(string inputJsonString)
        {
            using (var stringReader = new StringReader(inputJsonString))
            using (var reader = new JsonTextReader(stringReader) { DateParseHandling = DateParseHandling.None })
            {
                // Throws if the text's root is not a JSON object.
                return JObject.Load(reader);
            }
        }
    }
}
