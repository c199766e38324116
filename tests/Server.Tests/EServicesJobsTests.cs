/*
 * Integration tests that drive the booking server's eServices jobs against a local portal process
 * reached over HTTP. EServicesPortal starts the portal script only when nothing answers yet,
 * writes the institution's key file from practice.json, reactivates the institution, and offers
 * GET/POST calls plus polling of the server's last synchronization result. Each fixture creates
 * the portal first, then a RunningServer and a JobsClient, and disposes the server before the
 * portal. Portal requests placed after the server has started only become preappointments once the
 * background synchronization has read them, so several tests poll for that. The last fixture runs
 * a second service from a temporary folder whose config selects the "integrated" back end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using cz.valvivex.com.EBooking;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The eServices portal stand-in (stubs/eservices, started here where it is not running yet) for the practice's institution
    /// (G2 EServInf; its key also as &lt;vxInstitutionId&gt;.key beside the service).
    /// </summary>
    public sealed class EServicesPortal : IDisposable
    {
        /// <summary>
        /// Base address of the local portal process; Call builds every request under it as
        /// portal/&lt;institution&gt;/&lt;path&gt;.
        /// </summary>
        public const string Url = "http://127.0.0.1:12389/";
        /// <summary>
        /// Set only when this instance started the portal process itself, so Dispose stops only a
        /// process it owns and leaves one that was already running.
        /// </summary>
        private readonly Process standIn;

        public EServicesPortal()
        {
            // practice.json is the one source for the institution id and key, so the portal, the
            // key file and the later assertions all agree on them.
            var practice = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "g2", "practice.json")));
            Institution = (string)practice["institution"]["vxinstitutionid"];
            // The key file is written into the test output directory before the portal is probed,
            // so it already exists when a server is started later from that directory.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Institution + ".key"), (string)practice["institution"]["key"]);
            // Probing first lets several fixtures share one portal process: only the first one
            // starts python3, and later ones find it answering.
            if (!Answers())
            {
                // UseShellExecute = false is required to start python3 directly as a child
                // process, with the script path quoted so spaces in Root survive.
                standIn = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Root, "stubs", "eservices", "eservices_standin.py")}\"") { UseShellExecute = false });
                // Polls every 300 ms for up to 20 s. The loop ends as soon as the appointments
                // list parses, and a timeout throws so the fixture never carries on without a
                // portal.
                for (var until = DateTime.UtcNow.AddSeconds(20); !Answers(); Thread.Sleep(300))
                    if (DateTime.UtcNow > until) throw new TimeoutException("the eServices stand-in does not answer");
            }
            // An empty anonymous object, rather than null, makes Call send a POST. This resets the
            // institution to active, so a terminated state left by TerminatedInstitutionTests does
            // not carry into the next fixture.
            Call("reactivate", new { });
        }

        /// <summary>
        /// The vxinstitutionid from practice.json. It names the portal URL segment and is the value
        /// the server's answers are compared against.
        /// </summary>
        public string Institution { get; }

        /// <summary>
        /// Walks up from the output directory one parent at a time until a folder holding the
        /// portal script under stubs/eservices is found. The precondition is that such an ancestor
        /// exists.
        /// </summary>
        internal static string Root
        {
            get
            {
                var root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "stubs", "eservices", "eservices_standin.py")))
                    root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
                return root;
            }
        }

        /// <summary>What the portal keeps for the institution (GET), or what a patient / the operator does there (POST).</summary>
        public JToken Call(string path, object body = null)
        {
            // Proxy = null sends requests straight to the loopback address, and UTF-8 keeps the
            // Czech text in bodies and answers intact.
            using (var wc = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
            {
                var url = Url + "portal/" + Institution + "/" + path;
                // A null body selects GET, which reads what the portal keeps. Any non-null body,
                // even an empty object, is serialized with JObject.FromObject and POSTed as JSON.
                if (body == null)
                    return JToken.Parse(wc.DownloadString(url));
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JToken.Parse(wc.UploadString(url, JObject.FromObject(body).ToString()));
            }
        }

        /// <summary>
        /// Fetches the whole appointments list and picks the one whose appointmentuid matches.
        /// Single throws when the uid is absent or appears twice, which fails the calling test.
        /// </summary>
        public JObject Appointment(string uid) => Call("appointments").OfType<JObject>().Single(a => (string)a["appointmentuid"] == uid);

        /// <summary>A patient's booking request for <paramref name="calendarId"/>, pending on the portal.</summary>
        public string Request(Guid calendarId, DateTime day, int hour, object patient) => (string)Call("requests", new
        {
            calendarid = calendarId.ToString(), date = day.ToString("yyyyMMdd"), time = $"{hour:00}0000", until = $"{hour:00}2000",
            appointmentstatus = "requested", appointmenttype = "Preventivní prohlídka", appointmenttypeid = "", physician = "MUDr. Jana Dvořáková",
            physicianidentifierid = "1", patientnote = "z portálu", objversion = "0", patient,
        })["appointmentuid"];

        /// <summary>
        /// Readiness probe used by the constructor. Only WebException counts as "not answering"; an
        /// HTTP error status also raises it, so a portal that answers with an error is treated as
        /// not ready.
        /// </summary>
        private bool Answers()
        {
            try { Call("appointments"); return true; }
            catch (WebException) { return false; }
        }

        public void Dispose()
        {
            if (standIn == null) return;
            // Kill is skipped when the process has already exited. InvalidOperationException is
            // swallowed for a process that ends between the check and the kill, and WaitForExit
            // allows it 5 s.
            try { if (!standIn.HasExited) standIn.Kill(); standIn.WaitForExit(5000); } catch (InvalidOperationException) { }
            standIn.Dispose();
        }

        /// <summary>The pending requests the background synchronization last read for the practice (GetPendingAppointmentsServerResult).</summary>
        public static XElement ServerResult(JobsClient client) =>
            client.Call("GetPendingAppointmentsServerResult").Elements().FirstOrDefault()?.Elements().FirstOrDefault();

        /// <summary>Waits (the synchronization runs every 60 s) until <paramref name="ready"/> holds for the server's result.</summary>
        public static XElement WaitForServerResult(JobsClient client, Func<XElement, bool> ready)
        {
            // Polls every 2 s for up to 150 s, which covers at least two synchronization rounds of
            // 60 s. The predicate is checked before the deadline, so a result arriving at the last
            // poll still counts. On timeout the message carries the last result read, which may be
            // null.
            for (var until = DateTime.UtcNow.AddSeconds(150); ; Thread.Sleep(2000))
            {
                var result = ServerResult(client);
                // A null result means the server has not yet produced any synchronization result,
                // so polling continues.
                if (result != null && ready(result))
                    return result;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("the server's eServices result: " + result);
            }
        }

        /// <summary>
        /// Null-propagating throughout: a null result, a missing returnParamJson or an unknown uid
        /// all yield null, which tests use to assert that a request is absent.
        /// </summary>
        public static XElement Pending(XElement result, string uid) =>
            result?.Element("returnParamJson")?.Elements("appointmentrequest").FirstOrDefault(a => (string)a.Element("appointmentuid") == uid);

        /// <summary>
        /// Converts a LINQ to XML element into an XmlElement via its string form, because the
        /// server calls in these tests take XmlElement parameters. The new document owns the
        /// returned element.
        /// </summary>
        public static XmlElement ToXmlElement(XElement e)
        {
            var doc = new XmlDocument();
            doc.LoadXml(e.ToString());
            return doc.DocumentElement;
        }
    }

    /// <summary>
    /// The running server and the portal: two patients' requests in the first physician's calendar, placed after the server has
    /// started and read by its eServices synchronization.
    /// </summary>
    public sealed class EServicesFixture : IDisposable
    {
        public EServicesFixture()
        {
            // The portal is created before the server so its key file and reactivated institution
            // are in place when the server starts.
            Portal = new EServicesPortal();
            // If the server fails to start, the exception leaves the fixture unconstructed, so
            // xUnit will not call Dispose on it; the portal is disposed here and the exception is
            // rethrown.
            try { Server = new RunningServer(); }
            catch { Portal.Dispose(); throw; }
            // User 1 is used throughout, and tests pass it again as aisUserId and userId.
            Client = new JobsClient(Server.Dbid, 1, "jdvorakova");
            // Both requests go into user 1's calendar on a future day at 9:00 and 10:00, one hour
            // apart, so they do not collide with each other.
            Calendar = AppointmentJobsTests.CalendarOf(Client, 1);
            Day = AppointmentJobsTests.SomeFutureDay();
            // Placed only after the server is running, so a later synchronization round has to
            // read it. This patient carries a vxpatientuid, and the first test expects the server
            // to resolve it to patient _103.
            ToAccept = Portal.Request(Calendar, Day, 9, new { firstname = "Tomáš", lastname = "Černý", dayofbirth = "19700312", vxpatientuid = "c0ffee00-0000-4000-8000-000000000103" });
            // This patient has no vxpatientuid, only name, birth date and e-mail. The rejection
            // test never checks the patient mapping, only the reject flow.
            ToReject = Portal.Request(Calendar, Day, 10, new { firstname = "Jan", lastname = "Novák", dayofbirth = "19800101", emailaddress = "jan.novak@example.com" });
        }

        public EServicesPortal Portal { get; }
        public RunningServer Server { get; }
        public JobsClient Client { get; }
        public Guid Calendar { get; }
        public DateTime Day { get; }
        public string ToAccept { get; }
        public string ToReject { get; }

        public void Dispose()
        {
            // The server is stopped first so no synchronization round is still calling the portal
            // when the portal process is killed.
            Server.Dispose();
            Portal.Dispose();
        }
    }

    public class EServicesJobsTests : IClassFixture<EServicesFixture>
    {
        private readonly EServicesFixture f;

        public EServicesJobsTests(EServicesFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Reads an appointment through the server as user 1. The tests use it to check the
        /// PreAppointment and Canceled flags after each operation.
        /// </summary>
        private Appointment Read(Guid id) => f.Client.Call<Appointment>("GetAppointmentById", ("appointmentId", id), ("aisUserId", 1));

        /// <summary>
        /// Waits until the server's result lists the request with an appointmentidais, which means
        /// synchronization has already created its preappointment. It then returns that request
        /// element from the same result.
        /// </summary>
        private XElement PendingWithAppointment(string uid) =>
            EServicesPortal.Pending(EServicesPortal.WaitForServerResult(f.Client, r => (string)EServicesPortal.Pending(r, uid)?.Element("appointmentidais") != null), uid);

        [Fact]
        public void A_request_on_the_portal_is_pending_as_a_preappointment_and_accepting_it_books_it_and_tells_the_portal()
        {
            // This can take up to two synchronization rounds, because the request was placed at
            // some point after the server started.
            var pending = PendingWithAppointment(f.ToAccept);
            var id = Guid.Parse((string)pending.Element("appointmentidais"));
            Assert.Equal($"{f.Server.Dbid}_103", (string)pending.Element("patient").Element("patientaisid"));   // G2 knew the patient
            // The server itself recommends accepting this request. The test then performs exactly
            // that operation.
            Assert.Equal("accept", (string)pending.Element("recommendedoperation"));
            var pre = Read(id);
            Assert.True(pre.PreAppointment);
            Assert.Equal(f.Calendar, pre.CalendarId);
            // Request(…, 9, …) sent time "090000", so the preappointment must begin at 9:00 in the
            // fixture's calendar.
            Assert.Equal(TimeSpan.FromHours(9), pre.BeginTime);

            // The request element is passed back exactly as the server returned it, including
            // appointmentidais, so the accept operation targets that same preappointment.
            var result = f.Client.Call("PerformAppointmentRequestOperation", ("Operation", "accept"), ("AppointmentXmls", new[] { EServicesPortal.ToXmlElement(pending) }));

            // No esError anywhere in the answer means the portal accepted the status change.
            Assert.Empty(result.Descendants("esError"));
            Assert.False(Read(id).PreAppointment);
            var onPortal = f.Portal.Appointment(f.ToAccept);
            Assert.Equal("accepted", (string)onPortal["appointmentstatus"]);
            // The portal now stores the server's appointment id, linking its record to the booked
            // appointment.
            Assert.Equal(id.ToString(), (string)onPortal["appointmentidais"]);
        }

        [Fact]
        public void Rejecting_a_request_tells_the_portal_and_the_next_synchronization_removes_its_preappointment()
        {
            // Both requests are read in the same synchronization rounds, so this waits just as the
            // accept test does.
            var pending = PendingWithAppointment(f.ToReject);
            var id = Guid.Parse((string)pending.Element("appointmentidais"));

            // Rejecting changes only the portal's status at once. The preappointment is removed
            // later, by a synchronization round.
            f.Client.Call("PerformAppointmentRequestOperation", ("Operation", "reject"), ("AppointmentXmls", new[] { EServicesPortal.ToXmlElement(pending) }));

            Assert.Equal("rejected", (string)f.Portal.Appointment(f.ToReject)["appointmentstatus"]);
            // Polls every 2 s for up to 150 s until the preappointment is canceled. The assertion
            // inside the loop fails the test once the deadline passes.
            for (var until = DateTime.UtcNow.AddSeconds(150); !Read(id).Canceled; Thread.Sleep(2000))
                Assert.True(DateTime.UtcNow < until, "the rejected request's preappointment is still there");
            EServicesPortal.WaitForServerResult(f.Client, r => EServicesPortal.Pending(r, f.ToReject) == null);   // that round's result, once it is done
        }

        /// <summary>
        /// Builds a request as a client would hand it over after reading the portal itself. It gets
        /// fresh uids, an appointment id chosen by the client, and a date two days after the
        /// fixture's Day so it stays clear of the portal requests. For hour 11 it gives time
        /// "110000" and until "112000", a 20-minute slot.
        /// </summary>
        private XElement ClientsRequest(int hour) => new XElement("appointmentrequest",
            new XElement("appointmentuid", Guid.NewGuid()), new XElement("appointmentidais", Guid.NewGuid()), new XElement("calendarid", f.Calendar),
            new XElement("date", f.Day.AddDays(2).ToString("yyyyMMdd")), new XElement("time", $"{hour:00}0000"), new XElement("until", $"{hour:00}2000"),
            new XElement("appointmentstatus", "requested"), new XElement("appointmenttype", "Kontrola"), new XElement("appointmenttypeid", ""),
            new XElement("patient", new XElement("firstname", "Tomáš"), new XElement("lastname", "Černý"), new XElement("dayofbirth", "19700312")));

        [Fact]
        public void Requests_a_client_read_from_the_portal_become_preappointments_that_committing_books_or_cancels()
        {
            // Hours 11 and 12 keep these two slots apart from each other and from the hours other
            // tests use on the same date.
            var toAccept = ClientsRequest(11);
            var toReject = ClientsRequest(12);
            // Mirrors the shape of the portal's pending-requests answer, with the institution
            // under paramNameJson and the requests under returnParamJson.
            var read = new XElement("getPendingAppointmentRequests", new XElement("paramNameJson", new XElement("vxInstitutionUid", f.Portal.Institution)),
                new XElement("returnParamJson", toAccept, toReject));

            // The server creates the preappointments under the appointmentidais values the client
            // supplied, which is why Read(id) below can find them.
            var response = f.Client.Call("GetPendingAppointments", ("pendingAppointments", EServicesPortal.ToXmlElement(read)), ("userId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId));

            // Keyed by appointmentuid so each local request finds its returned counterpart.
            // ToDictionary would throw if the server returned the same uid twice.
            var returned = response.Descendants("appointmentrequest").ToDictionary(a => (string)a.Element("appointmentuid"));
            foreach (var rq in new[] { toAccept, toReject })
            {
                var id = Guid.Parse((string)rq.Element("appointmentidais"));
                // The patient is matched by name and birth date only, since no vxpatientuid is
                // sent, and must still resolve to the same _103 patient.
                Assert.Equal($"{f.Server.Dbid}_103", (string)returned[(string)rq.Element("appointmentuid")].Element("patient").Element("patientaisid"));
                Assert.True(Read(id).PreAppointment);
            }
            // Each request is committed with the element the server returned, not the locally
            // built one, so the patient id the server added travels with it.
            foreach (var (rq, operation) in new[] { (toAccept, OperationType.accept), (toReject, OperationType.reject) })
                f.Client.Call("CommitPendingAppointment", ("appointmentUid", (string)rq.Element("appointmentuid")), ("operation", operation),
                    ("appointmentXml", EServicesPortal.ToXmlElement(returned[(string)rq.Element("appointmentuid")])), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId));

            var accepted = Read(Guid.Parse((string)toAccept.Element("appointmentidais")));
            Assert.False(accepted.PreAppointment);
            // Accepting must book the appointment, not cancel it. Rejecting below cancels it.
            Assert.False(accepted.Canceled);
            Assert.True(Read(Guid.Parse((string)toReject.Element("appointmentidais"))).Canceled);
        }

        [Fact]
        public void Accepting_requests_of_which_the_portal_refuses_the_first_reports_it_and_leaves_it_a_preappointment()
        {
            // Hours 15 and 16 on the same date keep this test's slots clear of the previous test's
            // 11 and 12.
            var refused = ClientsRequest(15);   // the portal does not know it
            var accepted = ClientsRequest(16);
            // Registers only the second request with the portal, already marked accepted, so the
            // portal has a record to update for it but none for the first.
            f.Portal.Call("requests", new { appointmentuid = (string)accepted.Element("appointmentuid"), appointmentstatus = "accepted" });
            // This answer has no paramNameJson, unlike the one in the previous test; the server is
            // given only the requests.
            var read = new XElement("getPendingAppointmentRequests", new XElement("returnParamJson", refused, accepted));
            var returned = f.Client.Call("GetPendingAppointments", ("pendingAppointments", EServicesPortal.ToXmlElement(read)), ("userId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId))
                .Descendants("appointmentrequest").ToDictionary(a => (string)a.Element("appointmentuid"));

            // The refused request comes first, so the assertions below show that a portal refusal
            // does not stop the requests that follow it.
            var result = f.Client.Call("PerformAppointmentRequestOperation", ("Operation", "accept"),
                ("AppointmentXmls", new[] { refused, accepted }.Select(rq => EServicesPortal.ToXmlElement(returned[(string)rq.Element("appointmentuid")])).ToArray()));

            // The refusal is reported as at least one esError in the answer rather than as an
            // exception from the call.
            Assert.NotEmpty(result.Descendants("esError"));
            // The refused request keeps its preappointment, while the accepted one is booked.
            Assert.True(Read(Guid.Parse((string)refused.Element("appointmentidais"))).PreAppointment);
            Assert.False(Read(Guid.Parse((string)accepted.Element("appointmentidais"))).PreAppointment);
        }

        /// <summary>An appointment booked in the calendar for patient 105 that a broker's eServices appointment (for patient 103) belongs to.</summary>
        private (Appointment App, string Uid, XmlElement Parameters) BrokersEsAppointment(int hour)
        {
            // Booked the day after Day for 20 minutes at the given hour, for the server's patient
            // _105. This lets Remapping detect a change to _103.
            var app = AppointmentJobsTests.NewAppointment(f.Calendar, f.Day.AddDays(1), hour, 20, "Procházka David", new Patient { PatientAisId = $"{f.Server.Dbid}_105", Name = "Procházka David" });
            // origApp is null, so SetAppointment is called with no previous version of the
            // appointment.
            f.Client.Call("SetAppointment", ("app", app), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId));
            // Fresh uid per call, so the three tests using this helper never share a portal
            // appointment.
            var uid = Guid.NewGuid().ToString();
            // The eServices appointment refers to the booked appointment by appointmentidais and
            // runs from hour:00 to hour:20, matching the booking. It carries a patient with a
            // vxpatientuid and a broker with a random one.
            var es = new XElement("appointment",
                new XElement("appointmentuid", uid), new XElement("appointmentidais", app.Id), new XElement("calendarid", f.Calendar),
                new XElement("date", app.Date.ToString("yyyyMMdd")), new XElement("time", $"{hour:00}0000"), new XElement("until", $"{hour:00}2000"),
                new XElement("appointmentstatus", "accepted"), new XElement("appointmenttype", "Kontrola"),
                new XElement("patient", new XElement("firstname", "Tomáš"), new XElement("lastname", "Černý"), new XElement("dayofbirth", "19700312"),
                    new XElement("vxpatientuid", "c0ffee00-0000-4000-8000-000000000103")),
                new XElement("broker", new XElement("vxpatientuid", Guid.NewGuid())));
            // omitRootObject = true drops the outer "appointment" wrapper, so the portal receives
            // the appointment's own fields as a flat JSON object.
            f.Portal.Call("requests", JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeXNode(es, Newtonsoft.Json.Formatting.None, true)));   // the client made it on the portal
            // Commit calls take the appointment wrapped in a "parameters" element.
            return (app, uid, EServicesPortal.ToXmlElement(new XElement("parameters", es)));
        }

        /// <summary>
        /// The placeholder element "x" fills the pendingAppointments argument. Single requires
        /// exactly one synchronizeEsCalendar entry for the fixture's calendar and throws otherwise.
        /// </summary>
        private XElement[] EsAppointmentsOfCalendar() =>
            f.Client.Call("GetEsAppointments", ("pendingAppointments", EServicesPortal.ToXmlElement(new XElement("x"))), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId))
                .Descendants("synchronizeEsCalendar").Single(c => (string)c.Element("calendarId") == f.Calendar.ToString()).Elements("appointment").ToArray();

        [Fact]
        public void An_eServices_appointment_a_client_committed_is_listed_for_its_calendar()
        {
            var (app, uid, parameters) = BrokersEsAppointment(12);

            // Commits the appointment the client made on the portal, attaching it to the existing
            // booking.
            f.Client.Call("CommitCreateEsAppointments", ("parameters", parameters));

            var listed = EsAppointmentsOfCalendar().Single(a => (string)a.Element("appointmentuid") == uid);
            Assert.Equal(app.Id.ToString(), (string)listed.Element("appointmentidais"));
            // The booking must now hold exactly one eServices appointment, and its appointmentuid
            // must be the committed one.
            Assert.Equal(uid, (string)Read(app.Id).EsAppointments.Select(e => e["appointmentuid"]?.InnerText).Single());
        }

        [Fact]
        public void While_the_server_synchronizes_eServices_a_client_may_neither_update_nor_delete_eServices_appointments()
        {
            var (app, uid, parameters) = BrokersEsAppointment(13);
            // First commits the appointment successfully, so the update and delete below act on an
            // appointment that does exist.
            f.Client.Call("CommitCreateEsAppointments", ("parameters", parameters));
            // Copies the committed appointment inside a new wrapper; the original parameters stay
            // unchanged and are reused for the delete attempt.
            var update = new XElement("parameters", XElement.Parse(parameters.FirstChild.OuterXml));
            update.Element("appointment").SetAttributeValue("updaterole", "new");
            // Moves the start from 13:00 to 13:30. If the update were applied, the listing below
            // would show the new time.
            update.Element("appointment").Element("time").Value = "133000";

            // The fixture's server runs eServices synchronization in the background, so both calls
            // are expected to fail with a ServerFault.
            Assert.Throws<ServerFault>(() => f.Client.Call("CommitUpdateEsAppointment", ("parameters", EServicesPortal.ToXmlElement(update))));
            Assert.Throws<ServerFault>(() => f.Client.Call("CommitDeleteEsAppointments", ("parameters", parameters)));

            var kept = EsAppointmentsOfCalendar().Single(a => (string)a.Element("appointmentuid") == uid);
            // Hour 13 was committed as "130000". Finding it unchanged shows the refused update had
            // no effect.
            Assert.Equal("130000", (string)kept.Element("time"));
        }

        [Fact]
        public void Remapping_gives_an_eServices_appointment_the_patient_G2_finds_for_its_request()
        {
            // The booking is for patient _105, while the eServices appointment's patient resolves
            // to _103.
            var (app, uid, parameters) = BrokersEsAppointment(14);
            f.Client.Call("CommitCreateEsAppointments", ("parameters", parameters));

            f.Client.Call("RemapAllEservicesPatientIds");

            // Only the part after the last underscore is compared, so the check holds whatever
            // prefix the server writes before the number.
            Assert.Equal("103", Read(app.Id).Patients.Single().PatientAisId.Split('_').Last());   // written as G2's own id
        }

        [Fact]
        public void The_calendar_definition_for_the_portal_names_the_institution_its_calendars_and_physicians()
        {
            // An empty "parameters" element asks for the definition with no further options;
            // Single requires exactly one calendarDefinition in the answer.
            var definition = f.Client.Call("GenerateEservicesCalendarDefinition", ("parameters", EServicesPortal.ToXmlElement(new XElement("parameters"))))
                .Descendants("calendarDefinition").Single();

            Assert.Equal(f.Portal.Institution, (string)definition.Element("vxinstitutionuid"));
            Assert.Contains(definition.Elements("escalendar"), c => (string)c.Element("calendarid") == f.Calendar.ToString());
            // Physician identifiers are written as the database id followed by _ and the user
            // number, here user 1.
            Assert.Contains(definition.Elements("physicianidentifier"), p => (string)p.Element("id") == $"{f.Server.Dbid}_1");
        }

        [Fact]
        public void The_calendar_definition_for_the_portal_holds_a_weekly_rule_begun_earlier_this_week()
        {
            // Finds this week's Monday. (DayOfWeek + 6) % 7 counts days since Monday: Wednesday
            // (3) gives 2 days back, Monday gives 0, and Sunday (0) gives 6.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            // A fixed id makes SetCalendar hit the same calendar on every run. EServicesActive =
            // true is what brings it into the portal definition.
            var calendar = new Calendar { Id = new Guid("5e0c7f0a-1d2b-4c3d-8e4f-5a6b7c8d9e1f"), Name = "Web týden", ShortName = "Web", Abbrev = "WEB", OwnerAisId = $"{f.Server.Dbid}_4243", ResourceType = ResourceType.Room, EServicesActive = true };
            f.Client.Call("SetCalendar", ("calen", calendar), ("origCalen", null), ("aisUserId", 1), ("compName", "TESTPC"));
            var es = new EsActivityDef { ID = Guid.NewGuid(), Label = "Web kontrola", IsEnabled = true };
            f.Client.Call("SetEsActivity", ("esActivity", es));
            // The random six-character suffix gives the label a different value on each run.
            // EsActivity links this activity to the eServices activity saved above.
            var activity = new GlobalActivityDef { ID = Guid.NewGuid(), Label = "Kontrola " + Guid.NewGuid().ToString("N").Substring(0, 6), RecommendedDuration = 20, State = ActivityState.ENABLED, EsActivity = es };
            f.Client.Call("SetGlobalActivity", ("activity", activity));
            // A weekly rule for the new calendar that starts on this week's Monday, so its start
            // already lies in the past on any day but Monday.
            var rule = f.Client.Call<WHRuleDef>("CreateWHRule", ("calenidarID", calendar.Id), ("userID", "1"), ("startDate", monday), ("type", WHRuleType.ONE_WEEK));
            // The calendar's current working-hours definition, read before the change, is passed
            // to SetWHRule as originalCalendarDef.
            var original = f.Client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", calendar.Id));
            // One Friday segment from 8:00 to 10:00, marked ESERVICES_PAUSE, whose activity group
            // holds the eServices-linked activity.
            rule.DaysDefinitions = new[] { new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.PATEK, new[] {
                new DaySegmentDef(Guid.NewGuid(), TimeSpan.FromHours(8), TimeSpan.FromHours(10), new ActivityGroup(Guid.NewGuid(), string.Empty, new[] { activity }), TimeSegmentType.ESERVICES_PAUSE, AppointmentFace.Face1) }) };
            try
            {
                f.Client.Call("SetWHRule", ("originalCalendarDef", original), ("whRuleToUpdate", rule));

                var definition = f.Client.Call("GenerateEservicesCalendarDefinition", ("parameters", EServicesPortal.ToXmlElement(new XElement("parameters"))))
                    .Descendants("calendarDefinition").Single();

                // The bookable time group's exid begins with the rule type, Weekly, the calendar
                // id and the rule's start date. If Monday is March 3, the prefix ends in
                // "|20250303|"-style date digits for that Monday.
                Assert.Contains(definition.Elements("esbookabletimegroup"), g => ((string)g.Element("exid")).StartsWith($"ONE_WEEK|Weekly|{calendar.Id}|{monday:yyyyMMdd}|"));
            }
            finally
            {
                // Cleanup runs even if an assertion fails, in reverse order of creation so nothing
                // is deleted while still referenced.
                f.Client.Call("DeleteWHRule", ("ruleid", rule.Id));
                f.Client.Call("DeleteGlobalActivity", ("globalActivityID", activity.ID));
                f.Client.Call("DeleteEsActivity", ("esActivityID", es.ID));
            }
        }

        [Fact]
        public void The_eServices_information_is_the_institution_G2_names_without_its_key()
        {
            // The service answers with the institution from practice.json.
            var info = f.Client.Call<EServicesInfo>("GetEServicesInfo");

            Assert.Equal(f.Portal.Institution, info.VxInstitutionId);
            // The key stays on the server side and must not reach the client.
            Assert.Null(info.VxInstitutionKey);
        }

        [Fact]
        public void An_eServices_appointment_that_overlaps_another_booking_is_reported()
        {
            var day = AppointmentJobsTests.SomeFutureDay();
            // Starts at 15:00 with length 30.
            var es = AppointmentJobsTests.NewAppointment(f.Calendar, day, 15, 30, "z portálu");
            // Starts at 15:00 with length 20; both times are then shifted 20 minutes later, so it
            // begins inside the first booking.
            var other = AppointmentJobsTests.NewAppointment(f.Calendar, day, 15, 20, "jiná");
            other.BeginTime += TimeSpan.FromMinutes(20);
            other.EndTime += TimeSpan.FromMinutes(20);
            // Starts at 17:00, well clear of the two overlapping bookings.
            var apart = AppointmentJobsTests.NewAppointment(f.Calendar, day, 17, 20, "samostatná");
            foreach (var a in new[] { es, other, apart })
                f.Client.Call("SetAppointment", ("app", a), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId));

            // Queries overlapping eServices appointments from that day on. Only the booking ids
            // are compared.
            var overlapped = f.Client.Call<Appointment[]>("GetOverlappedEsAppointments", ("dateTimeFrom", day)).Select(a => a.Id).ToArray();

            Assert.Contains(es.Id, overlapped);
            Assert.Contains(other.Id, overlapped);
            Assert.DoesNotContain(apart.Id, overlapped);
        }

        [Fact]
        public void Remote_holidays_are_the_coming_public_holidays_of_the_institution_and_a_holiday_is_saved_for_it()
        {
            // A null institution id with two default years asks for the coming holidays of the
            // practice's own institution.
            var holidays = f.Client.Call<List<EbookingContract.ESERVICES.Holiday>>("GenerateRemoteHolidays", ("vxInstitutionId", null), ("defPeriodYears", 2));

            // Next year's 1 January must be among them, stamped with the institution. Single fails
            // if it is missing or listed twice.
            var newYear = holidays.Single(h => h.StartDate == $"{DateTime.Today.Year + 1}0101");
            Assert.Equal(f.Portal.Institution, newYear.VxInstitutionId);
            // Ordinal comparison of fixed-width yyyyMMdd strings orders them like dates, so every
            // start must be today or later.
            Assert.All(holidays, h => Assert.True(string.CompareOrdinal(h.StartDate, DateTime.Today.ToString("yyyyMMdd")) >= 0));

            // A random institution id makes the database row unique to this run, so the query
            // below finds only this holiday.
            var own = new EbookingContract.ESERVICES.Holiday { VxInstitutionId = "TEST-" + Guid.NewGuid().ToString("N"), StartDate = "20300315", EndDate = "20300315", Name = "Den ordinace" };
            f.Client.Call("SaveHolidayToDb", ("svatek", own));

            // Reads the holiday straight from the practice's database, whose name is "ais"
            // followed by the Dbid in the N format (32 hex digits without hyphens).
            using (var db = new Npgsql.NpgsqlConnection($"Host=127.0.0.1;Port=12379;Username=ebooking;Password=ebooking;Database=ais{f.Server.Dbid:N}"))
            using (var cmd = new Npgsql.NpgsqlCommand("SELECT date, name FROM ebooking.holidays WHERE vxinstitutionid = @id", db))
            {
                cmd.Parameters.AddWithValue("id", own.VxInstitutionId);
                db.Open();
                using (var r = cmd.ExecuteReader())
                {
                    // Exactly one row is read; the date string "20300315" must have been stored as
                    // 15 March 2030.
                    Assert.True(r.Read());
                    Assert.Equal(new DateTime(2030, 3, 15), r.GetDateTime(0));
                    Assert.Equal("Den ordinace", r.GetString(1));
                }
            }
        }

        [Fact]
        public void Turning_eServices_off_is_remembered_for_the_practice()
        {
            try
            {
                // Turning eServices off must be remembered, as EServicesIsOff then reports.
                f.Client.Call("EServicesTurnOff");
                Assert.True(f.Client.Call<bool>("EServicesIsOff"));
            }
            finally
            {
                // The finally block resets the eservices_off manifest property so the shared
                // server has eServices on for the other tests, even if the assertion above fails.
                f.Client.Call("SetPropertyValueInManifest", ("propertyName", "eservices_off"), ("value", "false"));
            }
            // Confirms the reset took effect.
            Assert.False(f.Client.Call<bool>("EServicesIsOff"));
        }
    }

    /// <summary>The running server meets an institution the portal has terminated (HTTP 410).</summary>
    public sealed class TerminatedInstitutionFixture : IDisposable
    {
        public TerminatedInstitutionFixture()
        {
            // A fresh portal and server of its own. The terminate call in this class would
            // otherwise disturb the requests the EServicesFixture relies on.
            Portal = new EServicesPortal();
            // As in EServicesFixture, a failed server start disposes the portal itself, because a
            // fixture whose constructor throws is never disposed.
            try { Server = new RunningServer(); }
            catch { Portal.Dispose(); throw; }
            Client = new JobsClient(Server.Dbid, 1, "jdvorakova");
        }

        public EServicesPortal Portal { get; }
        public RunningServer Server { get; }
        public JobsClient Client { get; }

        public void Dispose()
        {
            // The server is stopped before reactivating, so no round sees the institution
            // mid-change. Reactivating here leaves a shared portal active even when this fixture
            // did not start it.
            Server.Dispose();
            Portal.Call("reactivate", new { });
            Portal.Dispose();
        }
    }

    public class TerminatedInstitutionTests : IClassFixture<TerminatedInstitutionFixture>
    {
        private readonly TerminatedInstitutionFixture f;

        public TerminatedInstitutionTests(TerminatedInstitutionFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// An esError matches by ErrorCode; a null description accepts any description, while a
        /// given one must match exactly.
        /// </summary>
        private static bool HasError(XElement result, string code, string description = null) =>
            result.Elements("esError").Any(e => (string)e.Element("ErrorCode") == code && (description == null || (string)e.Element("Description") == description));

        [Fact]
        public void An_institution_the_portal_has_terminated_is_blacklisted_and_left_alone_after_it_returns()
        {
            // Terminates the institution on the portal, which then answers the server's
            // synchronization with HTTP 410.
            f.Portal.Call("terminate", new { });
            // Waits until a synchronization round reports the 410 error.
            EServicesPortal.WaitForServerResult(f.Client, r => HasError(r, "410"));

            // Reactivating makes the portal answer normally again and accept the new request
            // placed below.
            f.Portal.Call("reactivate", new { });
            var calendar = AppointmentJobsTests.CalendarOf(f.Client, 1);
            var uid = f.Portal.Request(calendar, AppointmentJobsTests.SomeFutureDay(), 8, new { firstname = "Tomáš", lastname = "Černý", dayofbirth = "19700312" });

            // Waits for a later round that reports "terminated" with code 410, meaning the server
            // no longer calls the portal for this institution even though it answers again.
            var result = EServicesPortal.WaitForServerResult(f.Client, r => HasError(r, "410", "terminated"));
            // That round does not list the new request, and the portal still keeps it pending, so
            // the server never read it.
            Assert.Null(EServicesPortal.Pending(result, uid));
            Assert.True((bool)f.Portal.Appointment(uid)["pending"]);
        }
    }

    /// <summary>
    /// The service started from a copy of its folder whose settings choose the other eServices back end (serverLifeClientType
    /// "integrated": the Life SOAP service at AppSetting serverLifeClient, the stand-in's https://127.0.0.1:12390/g3assist/life).
    /// </summary>
    public sealed class LifeBackEndFixture : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder per fixture, holding a full copy of the test output directory.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "eb-life-" + Guid.NewGuid().ToString("N"));
        private readonly Process host;
        private readonly Process g2;

        public LifeBackEndFixture()
        {
            Portal = new EServicesPortal();
            // The G2 script is started on port 12385 only when nothing answers there yet, and is
            // polled for up to 20 s like the portal.
            if (!Answers("http://127.0.0.1:12385/servercore/G2/GetAisList"))
            {
                g2 = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(EServicesPortal.Root, "stubs", "g2", "g2_standin.py")}\" --port 12385") { UseShellExecute = false });
                for (var until = DateTime.UtcNow.AddSeconds(20); !Answers("http://127.0.0.1:12385/servercore/G2/GetAisList"); Thread.Sleep(300))
                    if (DateTime.UtcNow > until) throw new TimeoutException("the G2 stand-in does not answer");
            }
            Directory.CreateDirectory(dir);
            // Copies only the files directly in the output directory, not subfolders, including
            // the service executable and its config.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var config = XDocument.Load(Path.Combine(dir, "valvivex.ebooking-1.exe.config"));
            var settings = config.Root.Element("appSettings");
            // Existing entries for the key are removed before one with "integrated" is added, so
            // the config ends up holding that key exactly once.
            settings.Elements("add").Where(a => (string)a.Attribute("key") == "serverLifeClientType").Remove();
            settings.Add(new XElement("add", new XAttribute("key", "serverLifeClientType"), new XAttribute("value", "integrated")));
            config.Save(Path.Combine(dir, "valvivex.ebooking-1.exe.config"));

            // Waits up to 5 minutes for any other server still listening on BaseUrl, such as one
            // from an earlier fixture, to stop, because the copy will listen on the same address.
            for (var until = DateTime.UtcNow.AddMinutes(5); Answers(RunningServer.BaseUrl); Thread.Sleep(2000))
                if (DateTime.UtcNow > until) throw new InvalidOperationException("another server keeps listening on " + RunningServer.BaseUrl);
            // mono-service runs the copied executable in the foreground, with its lock file inside
            // the temporary folder so it does not clash with the lock of another running service.
            host = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{Path.Combine(dir, "srv.lock")}\" valvivex.ebooking-1.exe") { WorkingDirectory = dir, UseShellExecute = false });
            // Polls every 500 ms for up to 90 s. A host that has already exited fails at once
            // instead of waiting out the deadline.
            for (var until = DateTime.UtcNow.AddSeconds(90); !Answers(RunningServer.BaseUrl); Thread.Sleep(500))
                if (host.HasExited || DateTime.UtcNow > until) throw new TimeoutException(RunningServer.BaseUrl + " does not answer");
            var practice = JObject.Parse(File.ReadAllText(Path.Combine(EServicesPortal.Root, "stubs", "g2", "practice.json")));
            // Without a RunningServer, the database id comes from practice.json instead.
            Client = new JobsClient(Guid.Parse((string)practice["dbid"]), 1, "jdvorakova");
        }

        public EServicesPortal Portal { get; }
        public JobsClient Client { get; }

        private static bool Answers(string url)
        {
            // Any HTTP answer counts as answering: a WebException that carries a response, such as
            // an error status, still returns true, while only a missing response returns false.
            try { using (var wc = new WebClient { Proxy = null }) wc.DownloadString(url); return true; }
            catch (WebException ex) { return ex.Response != null; }
        }

        public void Dispose()
        {
            // The host is killed and given 10 s to exit before its folder is deleted below, since
            // the delete can fail while it still runs.
            try { if (!host.HasExited) host.Kill(); host.WaitForExit(10000); } catch (InvalidOperationException) { }
            host.Dispose();
            // The G2 process is stopped only when this fixture started it.
            if (g2 != null && !g2.HasExited) g2.Kill();
            g2?.Dispose();
            Portal.Dispose();
            // Recursive delete removes the copied files, the edited config and the lock file.
            Directory.Delete(dir, true);
        }
    }

    public class LifeBackEndTests : IClassFixture<LifeBackEndFixture>
    {
        private readonly LifeBackEndFixture f;

        public LifeBackEndTests(LifeBackEndFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void Accepting_a_request_through_the_Life_SOAP_back_end_books_it_and_tells_the_portal()
        {
            var calendar = AppointmentJobsTests.CalendarOf(f.Client, 1);
            var day = AppointmentJobsTests.SomeFutureDay();
            // The request is placed on the portal so that the accept through the Life back end has
            // a portal record to update.
            var uid = f.Portal.Request(calendar, day, 9, new { firstname = "Tomáš", lastname = "Černý", dayofbirth = "19700312" });
            var id = Guid.NewGuid();
            // The client supplies its own appointmentidais, so the test knows the id the
            // preappointment will be created under.
            var read = new XElement("getPendingAppointmentRequests", new XElement("returnParamJson", new XElement("appointmentrequest",
                new XElement("appointmentuid", uid), new XElement("appointmentidais", id), new XElement("calendarid", calendar), new XElement("date", day.ToString("yyyyMMdd")),
                new XElement("time", "090000"), new XElement("until", "092000"), new XElement("appointmentstatus", "requested"),
                new XElement("patient", new XElement("firstname", "Tomáš"), new XElement("lastname", "Černý"), new XElement("dayofbirth", "19700312")))));
            // Single requires the server to return exactly this one request.
            var pending = f.Client.Call("GetPendingAppointments", ("pendingAppointments", EServicesPortal.ToXmlElement(read)), ("userId", 1), ("compName", "TESTPC"), ("clientId", f.Client.ClientId))
                .Descendants("appointmentrequest").Single();

            // This accept goes through the service whose config selects the integrated Life back
            // end rather than the back end used by the other fixtures.
            f.Client.Call("PerformAppointmentRequestOperation", ("Operation", "accept"), ("AppointmentXmls", new[] { EServicesPortal.ToXmlElement(pending) }));

            // The preappointment was booked under the id the client chose.
            Assert.False(f.Client.Call<Appointment>("GetAppointmentById", ("appointmentId", id), ("aisUserId", 1)).PreAppointment);
            var onPortal = f.Portal.Appointment(uid);
            Assert.Equal("accepted", (string)onPortal["appointmentstatus"]);
            // The portal's record shows that id, so the Life back end passed the accept and the
            // appointment id through to the portal.
            Assert.Equal(id.ToString(), (string)onPortal["appointmentidais"]);
        }
    }
}
