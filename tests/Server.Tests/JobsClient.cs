/*
 * Posts SOAP 1.1 requests to RunningServer.BaseUrl for the tests. Call serializes each named
 * argument with a DataContractSerializer under the namespace Ns. It wraps them in an element named
 * after the operation and sends the per-client X-VALVIVEX-* headers fixed in the constructor. It
 * returns the first element of the reply Body or throws ServerFault. Call<T> builds on it by
 * deserializing the first child of that element, which is named operation plus "Result". G2Journal
 * reads a JSON array from a separate local endpoint on port 12385.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

// one running host at a time: every test class starts its own on the same port
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>A SOAP fault the server answered with.</summary>
    public class ServerFault : Exception
    {
        public ServerFault(string message) : base(message) { }
    }

    /// <summary>
    /// Calls operations of IDataManagerServer on the running server with their arguments written by the DataContractSerializer,
    /// as a WCF client does, as one user of the stand-in practice (X-VALVIVEX-* headers).
    /// </summary>
    public class JobsClient
    {
        public const string Ns = "http://cz.valvivex.com/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        /// <summary>
        /// Sent with every Call; an entry whose value is null is skipped when the request is built,
        /// so a null authUserId sends no such header.
        /// </summary>
        private readonly Dictionary<string, string> headers;

        public JobsClient(Guid dbid, int userId, string authUserId, string clientId = null)
        {
            Dbid = dbid;
            UserId = userId;
            // Without a given clientId each instance gets a distinct id built from a fresh GUID in
            // 32-digit form.
            ClientId = clientId ?? "server-tests-" + Guid.NewGuid().ToString("N");
            headers = new Dictionary<string, string>
            {
                { "X-VALVIVEX-URI", $"/a/{dbid:N}/ebooking/ebooking-1" },
                { "X-VALVIVEX-USERID", $"{userId}@{dbid:N}" },
                { "X-VALVIVEX-AUTHUSERID", authUserId },
                { "X-VALVIVEX-CLIENTID", ClientId },
                { "X-VALVIVEX-COMPNAME", "TESTPC" },
            };
        }

        public Guid Dbid { get; }
        public int UserId { get; }
        public string ClientId { get; }

        /// <summary>Calls <paramref name="operation"/> and reads its result as <typeparamref name="T"/>.</summary>
        public T Call<T>(string operation, params (string Name, object Value)[] args)
        {
            // The result travels as the first child element of the response; no child, or an
            // xsi:nil="true" attribute on it, yields default(T), e.g. null for arrays or 0 for
            // int.
            var result = Call(operation, args).Elements().FirstOrDefault();
            if (result == null || result.Attributes().Any(a => a.Name.LocalName == "nil" && a.Value == "true"))
                return default(T);
            using (var reader = result.CreateReader())
                return (T)new DataContractSerializer(typeof(T), operation + "Result", Ns).ReadObject(reader);
        }

        /// <summary>Calls <paramref name="operation"/>; returns the response element, throws <see cref="ServerFault"/> on a fault.</summary>
        public XElement Call(string operation, params (string Name, object Value)[] args)
        {
            var op = new XElement(XName.Get(operation, Ns));
            // Each argument becomes its own element named after it, in the order passed; a null
            // value is serialized as object and so yields a nil element.
            foreach (var (name, value) in args)
            {
                var doc = new XDocument();
                using (var w = doc.CreateWriter())
                    new DataContractSerializer(value?.GetType() ?? typeof(object), name, Ns).WriteObject(w, value);
                op.Add(doc.Root);
            }
            var req = (HttpWebRequest)WebRequest.Create(RunningServer.BaseUrl);
            req.Method = "POST";
            req.Proxy = null;
            // Two minutes, in milliseconds.
            req.Timeout = 120000;
            req.ContentType = "text/xml; charset=utf-8";
            req.Headers.Add("SOAPAction", $"\"{Ns}IDataManagerServer/{operation}\"");
            foreach (var h in headers.Where(h => h.Value != null))
                req.Headers.Add(h.Key, h.Value);
            // UTF8Encoding(false) writes no byte-order mark, and DisableFormatting keeps
            // indentation whitespace out of the body.
            var bytes = new UTF8Encoding(false).GetBytes(new XElement(Soap + "Envelope", new XElement(Soap + "Body", op)).ToString(SaveOptions.DisableFormatting));
            using (var s = req.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
            using (resp)
            using (var s = resp.GetResponseStream())
            {
                // Only the first element inside Body is examined.
                var body = XDocument.Load(s).Root.Element(Soap + "Body").Elements().First();
                if (body.Name.LocalName == "Fault")
                    throw new ServerFault(((string)body.Element("faultstring") ?? body.ToString()) + "\n" +
                                          body.Descendants().FirstOrDefault(e => e.Name.LocalName == "StackTrace")?.Value);
                return body;
            }
        }

        /// <summary>What the G2 stand-in was told (LogAppCh, LogEvent), oldest first.</summary>
        public static JArray G2Journal()
        {
            // Uses a fixed loopback address rather than BaseUrl; the entries keep the order the
            // endpoint returns them in.
            using (var wc = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
                return JArray.Parse(wc.DownloadString("http://127.0.0.1:12385/servercore/G2/Journal"));
        }
    }
}
