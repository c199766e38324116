/*
 * Wraps another G2 endpoint and, for GetUsers calls only, fetches users in pages of 300 and merges
 * them into one reply; every other function is forwarded unchanged. Invoke drives the loop. It
 * sends a copy of the input carrying the current anchor, ExtractAnchor reads the next anchor from
 * the reply, and ProcessInnerResult queues the reply's other properties. Paging stops at a page
 * holding fewer than 300 entries, and BuildResult then renumbers the queued entries from zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace valvivex.servermanager.g2server
{
    public class G2PcdrCacheImplIntersystemsChunked : IG2InterfaceWithUrl
    {
        private const string ANCHOR_TOKEN_NAME = "anchor";
        private const string GETUSERS_FUNC_NAME = "GetUsers";
        private readonly IG2InterfaceWithUrl inner;

        public G2PcdrCacheImplIntersystemsChunked(string url)
        {
            this.inner = new G2PcdrCacheImplIntersystems(url);
        }
        public void Dispose()
        {
            this.inner.Dispose();
        }
        public JObject Invoke(string url, String g2Func, JContainer inputJson)
        {
            JObject result = new JObject();
            if (GETUSERS_FUNC_NAME.Equals(g2Func))
            {
                String anchor = "";
                // Works on a copy so adding anchor and limit never changes the caller's object;
                // the cast throws when the input is not a JSON object.
                JObject jInput = new JObject((JObject)inputJson);
                int countOfResults;
                Queue<JToken> innerResults = new Queue<JToken>();
                do
                {
                    countOfResults = 0;
                    jInput[ANCHOR_TOKEN_NAME] = anchor;
                    jInput["limit"] = 300;
                    JObject innerResult = this.inner.Invoke(url, g2Func, jInput);
                    anchor = ExtractAnchor(innerResult);
                    // A missing or non-string anchor means the reply is not a page, so it is
                    // returned as it is; clearing the queue keeps the check after the loop from
                    // replacing that reply with earlier pages.
                    if (anchor != null)
                    {
                        countOfResults = ProcessInnerResult(innerResults, innerResult);
                    }
                    else
                    {
                        result = innerResult;
                        innerResults.Clear();
                        break;
                    }
                } while (countOfResults >= 300);
                if (innerResults.Count > 0)
                {
                    result = BuildResult(innerResults);
                }
            }
            else
            {
                result = this.inner.Invoke(url, g2Func, inputJson);
            }
            return result;
        }

        private static JObject BuildResult(Queue<JToken> innerResults)
        {
            JObject result = new JObject();
            int index = 0;
            foreach (JToken innerResult in innerResults)
            {
                // Keys follow queue order, so 300 then 120 entries become "0" to "419".
                result.Add(index.ToString(CultureInfo.InvariantCulture), innerResult);
                index++;
            }
            return result;
        }

        private static String ExtractAnchor(JObject innerResult)
        {
            String anchor = null;
            JToken jToken;
            if (innerResult.TryGetValue(ANCHOR_TOKEN_NAME, out jToken) && JTokenType.String.Equals(jToken?.Type))
            {
                anchor = jToken.ToString();
            }
            return anchor;
        }

        private static int ProcessInnerResult(Queue<JToken> innerResults, JObject innerResult)
        {
            int countOfResults = 0;
            foreach (var entry in innerResult)
            {
                if (!ANCHOR_TOKEN_NAME.Equals(entry.Key))
                {
                    innerResults.Enqueue(entry.Value);
                    countOfResults++;
                }
            }
            return countOfResults;
        }
    }
}
