/*
 * RunningServer is an xUnit class fixture that reads the practice description from
 * stubs/g2/practice.json. It starts the python script in stubs/g2 unless something already answers
 * on port 12385, then waits until no other server answers on the service URL. Only then does it
 * start the service executable under mono-service and poll until that answers. Tests read the
 * practice data through Practice and Dbid and send SOAP requests through Call, which returns the
 * first body element, faults included. ServerHostTests checks users, calendars, caller lookup and
 * a refused address against that data, and Dispose kills the processes the fixture started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Starts the G2 stand-in (stubs/g2, where it is not running yet) and the service valvivex.ebooking-1.exe under
    /// mono-service, as the README does, against the practice database made by EBookingServer/setup-db.sh.
    /// </summary>
    public sealed class RunningServer : IDisposable
    {
        /// <summary>
        /// Used both for the readiness probes and as the endpoint every Call posts to.
        /// </summary>
        public const string BaseUrl = "http://127.0.0.1:12395/ebooking/ebooking-1";
        private const string G2Url = "http://127.0.0.1:12385/servercore/G2/GetAisList";
        private readonly Process host;
        private readonly Process g2;
        /// <summary>
        /// A fresh GUID in the name gives each fixture instance its own lock path; Dispose deletes
        /// it.
        /// </summary>
        private readonly string lockFile = Path.Combine(Path.GetTempPath(), "eb-test-" + Guid.NewGuid().ToString("N") + ".lock");

        public RunningServer()
        {
            string root = FindRepositoryRoot();
            // The JSON reader exposes practice.json as XML, with object keys becoming element
            // names, so the key "dbid" is read later as the element dbid; Max quotas lift the
            // reader's size limits.
            Practice = XDocument.Load(System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(
                File.ReadAllBytes(Path.Combine(root, "stubs", "g2", "practice.json")), System.Xml.XmlDictionaryReaderQuotas.Max)).Root;

            // Any HTTP answer, even an error status, counts as running; in that case the existing
            // process is reused, g2 stays null and Dispose leaves it alone.
            if (!Answers(G2Url, "GET"))
            {
                g2 = Start("python3", $"\"{Path.Combine(root, "stubs", "g2", "g2_standin.py")}\" --port 12385", root);
                WaitFor(G2Url, "GET", TimeSpan.FromSeconds(20), g2);
            }

            // Polls every 2 seconds while something still answers on the service URL and gives up
            // after 5 minutes, so a leftover server is never tested by mistake.
            for (var until = DateTime.UtcNow.AddMinutes(5); Answers(BaseUrl, "GET"); Thread.Sleep(2000))
            {
                if (DateTime.UtcNow > until)
                    throw new InvalidOperationException("another server keeps listening on " + BaseUrl);
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valvivex.ebooking-1.exe");
            // --no-daemon keeps mono-service in the foreground, so this Process handle stays tied
            // to the service and Kill in Dispose stops it; -l points it at the per-fixture lock
            // file.
            host = Start("mono-service", $"--no-daemon -l:\"{lockFile}\" \"{exe}\"", Path.GetDirectoryName(exe));
            // Startup may take up to 90 seconds; WaitFor fails at once if mono-service exits
            // first.
            WaitFor(BaseUrl, "GET", TimeSpan.FromSeconds(90), host);
        }

        public XElement Practice { get; }

        /// <summary>
        /// Throws if practice.json has no dbid or it is not a GUID.
        /// </summary>
        public Guid Dbid => Guid.Parse((string)Practice.Element("dbid"));

        public void Dispose()
        {
            // Skips the null g2 of a reused helper.
            foreach (var p in new[] { host, g2 }.Where(p => p != null))
            {
                // The process can exit on its own between HasExited and Kill; that
                // InvalidOperationException is ignored so the other process and the lock file are
                // still cleaned up.
                try { if (!p.HasExited) p.Kill(); p.WaitForExit(10000); } catch (InvalidOperationException) { }
                p.Dispose();
            }
            File.Delete(lockFile);
        }

        private static Process Start(string file, string args, string dir)
        {
            var psi = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            var p = Process.Start(psi);
            // Empty handlers plus asynchronous reading drain both redirected pipes, so the child
            // cannot block on a full output buffer.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        private static void WaitFor(string url, string method, TimeSpan timeout, Process process)
        {
            var until = DateTime.UtcNow + timeout;
            // Polls every 500 ms; an exited process is reported with its command line and exit
            // code before the timeout is considered.
            while (!Answers(url, method))
            {
                if (process.HasExited)
                    throw new InvalidOperationException($"{process.StartInfo.FileName} {process.StartInfo.Arguments} ended with {process.ExitCode}");
                if (DateTime.UtcNow > until)
                    throw new TimeoutException(url + " does not answer");
                Thread.Sleep(500);
            }
        }

        private static bool Answers(string url, string method)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = method;
                req.Proxy = null;
                req.Timeout = 5000;
                // Any response within 5 seconds means true; an error status arrives as a
                // WebException with a Response and is also true, while connection failures and
                // timeouts give false.
                using (req.GetResponse()) return true;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        private static string FindRepositoryRoot()
        {
            // Walks up from the test output directory to the first ancestor containing
            // stubs/g2/g2_standin.py.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "g2", "g2_standin.py")))
                    return dir.FullName;
            }
            throw new DirectoryNotFoundException("repository root with stubs/g2 not found");
        }

        /// <summary>Calls an operation of IDataManagerServer with the given X-VALVIVEX-* headers; returns the SOAP body's first element.</summary>
        public XElement Call(string operation, IDictionary<string, string> headers)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace ns = "http://cz.valvivex.com/";
            // The operation element is sent empty; everything the server needs about the caller
            // travels in the headers.
            var envelope = new XElement(soap + "Envelope", new XElement(soap + "Body", new XElement(ns + operation)));
            var req = (HttpWebRequest)WebRequest.Create(BaseUrl);
            req.Method = "POST";
            req.Proxy = null;
            req.Timeout = 120000;
            req.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 action, quoted, built from the contract name and the operation.
            req.Headers.Add("SOAPAction", $"\"http://cz.valvivex.com/IDataManagerServer/{operation}\"");
            foreach (var h in headers) req.Headers.Add(h.Key, h.Value);
            // UTF-8 without a byte-order mark, unformatted.
            var bytes = new UTF8Encoding(false).GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            using (var s = req.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
            using (resp)
            using (var s = resp.GetResponseStream())
            {
                // Throws if the reply is not an envelope with a non-empty Body.
                return XDocument.Load(s).Root.Element(soap + "Body").Elements().First();
            }
        }
    }

    /// <summary>
    /// xUnit shares one RunningServer among all tests of this class.
    /// </summary>
    public class ServerHostTests : IClassFixture<RunningServer>
    {
        private static readonly XNamespace Ns = "http://cz.valvivex.com/";
        private readonly RunningServer server;

        public ServerHostTests(RunningServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The URI carries the database id in N format (32 hex digits, no dashes); the user id is
        /// "1@" followed by the same string.
        /// </summary>
        private Dictionary<string, string> PracticeHeaders() => new Dictionary<string, string>
        {
            { "X-VALVIVEX-URI", $"/a/{server.Dbid:N}/ebooking/ebooking-1" },
            { "X-VALVIVEX-USERID", "1@" + server.Dbid.ToString("N") },
            { "X-VALVIVEX-CLIENTID", "server-tests" },
            { "X-VALVIVEX-COMPNAME", "TESTPC" },
        };

        /// <summary>
        /// The response's first child is the result element, whose children are the returned items.
        /// </summary>
        private static IEnumerable<XElement> Items(XElement response) => response.Elements().First().Elements();

        /// <summary>
        /// Matches by local name only, ignoring namespaces; null when the field is absent.
        /// </summary>
        private static string Field(XElement item, string name) => item.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

        /// <summary>
        /// Users marked disabled are left out, so they are not required in GetAllUsers.
        /// </summary>
        private IEnumerable<XElement> ActiveStandInUsers() =>
            server.Practice.Element("users").Elements().Where(u => (string)u.Element("disabled") != "true");

        [Fact]
        public void Connection_test_answers_true()
        {
            var response = server.Call("EvroVioConnectionTest", PracticeHeaders());

            Assert.Equal("EvroVioConnectionTestResponse", response.Name.LocalName);
            Assert.Equal("true", response.Elements().Single().Value);
        }

        [Fact]
        public void GetAllUsers_returns_the_users_of_the_practice_system()
        {
            var users = Items(server.Call("GetAllUsers", PracticeHeaders())).ToArray();

            foreach (var u in ActiveStandInUsers())
            {
                // SingleOrDefault also throws when two items share an AisId, so duplicates fail
                // the test.
                var user = users.SingleOrDefault(x => Field(x, "AisId") == (string)u.Element("id"));
                Assert.NotNull(user);
                Assert.Equal((string)u.Element("name"), Field(user, "Name"));
                Assert.Equal((string)u.Element("abbrev"), Field(user, "Abbrev"));
            }
        }

        [Fact]
        public void GetCalendars_holds_a_calendar_for_each_physician_and_nurse_but_none_for_other_roles()
        {
            server.Call("GetAllUsers", PracticeHeaders());   // the users' first reading creates their calendars
            var owners = Items(server.Call("GetCalendars", PracticeHeaders())).Select(c => Field(c, "OwnerAisId")).ToArray();

            foreach (var u in server.Practice.Element("users").Elements())
            {
                // Dbid is formatted with the default dashed form here, unlike the headers; user 5
                // gives "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx_5".
                var owner = $"{server.Dbid}_{(string)u.Element("id")}";
                // Every user, disabled ones included, is checked: roles V, L and Z must own a
                // calendar, any other role must not.
                if (new[] { "V", "L", "Z" }.Contains((string)u.Element("role")))
                    Assert.Contains(owner, owners);
                else
                    Assert.DoesNotContain(owner, owners);
            }
        }

        [Fact]
        public void A_caller_is_found_by_AIS_type_and_URL_without_the_database_id()
        {
            // No X-VALVIVEX-URI header and a user id without a database id, so only the AIS type
            // and the escaped URL can select the practice.
            var headers = new Dictionary<string, string>
            {
                { "X-VALVIVEX-AISTYPE", (string)server.Practice.Element("aistype") },
                { "X-VALVIVEX-AISURL", Uri.EscapeDataString("cache://127.0.0.1/") },   // completed by PcDoktorCacheDefaultDomain
                { "X-VALVIVEX-USERID", "1@x" },
            };

            var ids = Items(server.Call("GetAllUsers", headers)).Select(x => Field(x, "AisId")).ToArray();

            Assert.All(ActiveStandInUsers(), u => Assert.Contains((string)u.Element("id"), ids));
        }

        [Fact]
        public void A_malformed_practice_address_is_refused_with_a_fault()
        {
            var headers = PracticeHeaders();
            // The database segment is not a GUID.
            headers["X-VALVIVEX-URI"] = "/a/not-a-dbid/ebooking/ebooking-1";

            var response = server.Call("GetAllUsers", headers);

            Assert.Equal("Fault", response.Name.LocalName);
        }
    }
}
