/*
 * Abstract base that holds a parsed ATX Cloud JSON reply for subclasses to read.
 */
using Newtonsoft.Json.Linq;

namespace EBookingServer.ClickDoc
{
    internal abstract class ResponseATXCloud
    {
        protected JObject responseJson;

        public ResponseATXCloud(JObject responseJson)
        {
            this.responseJson = responseJson;
        }
    }
}
