/*
 * Abstract base for ClickDoc JSON replies: it keeps the parsed object for subclasses and reads the
 * message and success fields that each subclass inherits.
 */
using Newtonsoft.Json.Linq;
using System;

namespace EBookingServer.ClickDoc
{
    internal abstract class ResponseClickDoc
    {
        protected JObject responseJson;

        public ResponseClickDoc(JObject responseJson)
        {
            this.responseJson = responseJson;
        }

        /// <summary>
        /// Empty string when "message" is absent or JSON null.
        /// </summary>
        public string Message
        {
            get
            {
                string retVal = "";
                JToken token;
                if (responseJson.TryGetValue("message", out token))
                {
                    if ((string)token != null)
                    {
                        retVal = (String)token;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// "success" takes precedence, and "status" is read only when "success" is absent. A null
        /// value under either key, or neither key present, gives false.
        /// </summary>
        public bool Success
        {
            get
            {
                bool retVal = false;
                JToken token;
                if (responseJson.TryGetValue("success", out token))
                {
                    if (((bool?)token).HasValue)
                    {
                        retVal = (bool)token;
                    }
                }
                else if (responseJson.TryGetValue("status", out token)) // fallback for status
                {
                    if (((bool?)token).HasValue)
                    {
                        retVal = (bool)token;
                    }
                }
                return retVal;
            }
        }
    }
}
