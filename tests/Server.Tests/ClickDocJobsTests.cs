/*
 * Runs ClickDoc synchronization between the server and a local portal process. ClickDocFixture
 * starts the portal script when the portal does not answer, clears earlier ClickDoc rows from the
 * practice database and activates the practice for a new client id. Before any test runs, it also
 * prepares one EBooking booking, three portal bookings and one activity. The tests then read the
 * portal's state over HTTP and the server through JobsClient, and most of them wait with
 * Eventually for a synchronization round to carry a change across. Dispose removes the activation,
 * stops the server and kills the portal process only when the fixture started it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using cz.valvivex.com.EBooking;
using EbookingContract.ClickDoc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The running server joined to the ClickDoc stand-in (stubs/clickdoc, started here where it is not running yet): the practice
    /// is activated for a client of its own whose only agenda is the nurse's calendar; before the synchronization's first round
    /// (60 s after the first call) an appointment is booked in EBooking, three on the portal, and an activity is offered as a label.
    /// The practice database is shared by every running server: run one at a time (each server synchronizes the activated client).
    /// </summary>
    public sealed class ClickDocFixture : IDisposable
    {
        private const string PortalUrl = "https://127.0.0.1:12343/standin/staging/";
        private readonly Process standIn;

        public ClickDocFixture()
        {
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => true;   // the stand-in's own certificate
            if (!Answers())
            {
                var root = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries' folder one directory at a time until one holds
                // stubs/clickdoc/clickdoc_standin.py.
                while (!File.Exists(Path.Combine(root, "stubs", "clickdoc", "clickdoc_standin.py")))
                    root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
                standIn = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "clickdoc", "clickdoc_standin.py")}\"") { UseShellExecute = false });
                // Polls every 300 ms and gives up with a TimeoutException after 20 s.
                for (var until = DateTime.UtcNow.AddSeconds(20); !Answers(); Thread.Sleep(300))
                    if (DateTime.UtcNow > until) throw new TimeoutException("the ClickDoc stand-in does not answer");
            }
            Server = new RunningServer();
            using (var db = new Npgsql.NpgsqlConnection(ConnectionString))
            using (var cmd = new Npgsql.NpgsqlCommand("DELETE FROM ebooking.clickdoc_info; DELETE FROM ebooking.clickdoc_patients", db))
            {
                db.Open();
                cmd.ExecuteNonQuery();   // what an earlier run left of ClickDoc in the practice database
            }
            Client = new JobsClient(Server.Dbid, 1, "jdvorakova");
            // The agenda is the calendar of G2 user 3, and the portal is told it is the practice's
            // only agenda.
            Agenda = AppointmentJobsTests.CalendarOf(Client, 3);
            Portal("agendas", new[] { Agenda });
            // The secret is random; only the client id is checked later, through GetClickDocInfo.
            Client.Call("ClickDocActivation", ("environment", ClickDocEnvironment.ACCEPTANCE), ("clientId", ClientId), ("clientSecret", Guid.NewGuid()));
            Client.Call("ClickDocSetPatientsSync", ("pats_sync_mode", ClickDocPatsSyncMode.SELECTED), ("pats_sync_extsystem", "clickdoc"));

            Day = AppointmentJobsTests.SomeFutureDay();
            // Booked at 9:00 in EBooking with patient 101; the three portal bookings follow at 10,
            // 11 and 12 o'clock.
            Booked = AppointmentJobsTests.NewAppointment(Agenda, Day, 9, 20, "Novák Jan",
                new Patient { PatientAisId = $"{Server.Dbid}_101", Name = "Novák Jan", ForeName = "Jan", SureName = "Novák" });
            Client.Call("SetAppointment", ("app", Booked), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", Client.ClientId));
            // Each portal booking's remote_appointment_id is kept so that tests can find the local
            // copy after synchronization.
            ToAccept = (string)BookOnPortal(10)["remote_appointment_id"];
            ToReject = (string)BookOnPortal(11)["remote_appointment_id"];
            ToMatch = (string)BookOnPortal(12, "855215/2345")["remote_appointment_id"];   // Marie Nováková's birth number
            // The label carries six hex digits of ClientId, tying it to this fixture.
            Activity = new GlobalActivityDef { ID = Guid.NewGuid(), Label = "Preventivní prohlídka " + ClientId.ToString("N").Substring(0, 6), RecommendedDuration = 30, State = ActivityState.ENABLED, Color = AppointmentFace.Face3, ColorEvent = AppointmentFace.Face3 };
            Client.Call("SetGlobalActivity", ("activity", Activity));
            Client.Call("SetClickDocActivity", ("clickDocActivity", new ClickDocActivityDef { ID = Activity.ID, GlobalActivity = Activity, IsEnabled = true }));
        }

        public RunningServer Server { get; }
        /// <summary>
        /// The database name is ais followed by Dbid in N format, 32 hex digits without hyphens.
        /// </summary>
        private string ConnectionString => $"Host=127.0.0.1;Port=12379;Username=ebooking;Password=ebooking;Database=ais{Server.Dbid:N}";
        public JobsClient Client { get; }
        public Guid ClientId { get; } = Guid.NewGuid();
        public Guid Agenda { get; }
        public DateTime Day { get; }
        public Appointment Booked { get; }
        public string ToAccept { get; }
        public string ToReject { get; }
        public string ToMatch { get; }
        public GlobalActivityDef Activity { get; }

        /// <summary>
        /// Makes a 30-minute portal booking at hour on Day, with times written without a zone; rc
        /// is empty unless a birth number is given.
        /// </summary>
        private JObject BookOnPortal(int hour, string rc = "") => (JObject)Portal("appointments", new
        {
            local_agenda_id = Agenda.ToString(), type = "1", start_time = Day.AddHours(hour).ToString("yyyy-MM-ddTHH:mm:ss"),
            end_time = Day.AddHours(hour).AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ss"), first_name = "Eva", last_name = "Testová",
            subject = "Prohlídka", note = "z portálu", raw_origin_data = new { email = "eva@example.com", gsm = "+420601999999", nationality_insurance_number = rc },
        });

        /// <summary>What the stand-in keeps for this practice (GET), or an action of the portal (POST with a body).</summary>
        public JToken Portal(string path, object body = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(PortalUrl + ClientId + "/" + path);
            req.Proxy = null;
            // A body turns the request into a POST carrying its JSON form; without one it is a
            // GET.
            req.Method = body == null ? "GET" : "POST";
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JToken.FromObject(body).ToString());
                using (var s = req.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            using (var resp = req.GetResponse())
            using (var reader = new Newtonsoft.Json.JsonTextReader(new StreamReader(resp.GetResponseStream(), Encoding.UTF8)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        /// <summary>
        /// Each read fetches the state anew, so repeated probes see fresh data.
        /// </summary>
        public JObject State => (JObject)Portal("state");

        /// <summary>Waits (for the synchronization's rounds, every 60 s) until <paramref name="probe"/> gives a value.</summary>
        public static T Eventually<T>(Func<T> probe, int seconds = 200) where T : class
        {
            // The probe runs before each deadline check. At 2-second spacing, the default 200 s
            // covers three 60-second rounds.
            for (var until = DateTime.UtcNow.AddSeconds(seconds); ; Thread.Sleep(2000))
            {
                var value = probe();
                if (value != null) return value;
                if (DateTime.UtcNow > until) throw new TimeoutException("nothing came within " + seconds + " s");
            }
        }

        private static bool Answers()
        {
            // Any HTTP answer counts, even an error status, since the WebException then carries a
            // Response; refused connections and timeouts give false.
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(PortalUrl + "-/state");
                req.Proxy = null;
                req.Timeout = 3000;
                using (req.GetResponse()) return true;
            }
            catch (WebException ex) { return ex.Response != null; }
        }

        public void Dispose()
        {
            // Only clickdoc_info is cleared here; clickdoc_patients is emptied by the next
            // fixture's constructor.
            using (var db = new Npgsql.NpgsqlConnection(ConnectionString))
            using (var cmd = new Npgsql.NpgsqlCommand("DELETE FROM ebooking.clickdoc_info", db))
            {
                db.Open();
                cmd.ExecuteNonQuery();   // the practice leaves ClickDoc again: no other run synchronizes with this client
            }
            Server.Dispose();
            // standIn is null when the portal was already running, and that process is left alone.
            if (standIn != null)
            {
                if (!standIn.HasExited) standIn.Kill();
                standIn.Dispose();
            }
        }
    }

    /// <summary>ClickDoc synchronization and approvals through the running server and the ClickDoc stand-in.</summary>
    public class ClickDocJobsTests : IClassFixture<ClickDocFixture>
    {
        private readonly ClickDocFixture cd;

        public ClickDocJobsTests(ClickDocFixture fixture)
        {
            cd = fixture;
        }

        /// <summary>
        /// The state keeps appointments as properties keyed by id; the first whose value matches is
        /// returned, or null.
        /// </summary>
        private JObject RemoteApp(Func<JObject, bool> match) =>
            cd.State["appointments"].Children<JProperty>().Select(p => (JObject)p.Value).FirstOrDefault(match);

        /// <summary>
        /// Waits until the portal's copy of remoteId carries a non-empty local_appointment_id; a
        /// null result keeps Eventually polling.
        /// </summary>
        private Guid LocalIdOf(string remoteId) =>
            Guid.Parse(ClickDocFixture.Eventually(() => (string)RemoteApp(a => (string)a["remote_appointment_id"] == remoteId)?["local_appointment_id"] is string id && id != "" ? id : null));

        [Fact]
        public void Activation_keeps_the_credentials_and_the_agendas_are_those_ClickDoc_names()
        {
            var info = cd.Client.Call<ClickDocInfo>("GetClickDocInfo");
            Assert.Equal(cd.ClientId.ToString(), info.Client_id);
            Assert.Equal(ClickDocEnvironment.ACCEPTANCE, info.Environment);
            Assert.Equal(ClickDocPatsSyncMode.SELECTED, info.Pats_sync_mode);
            Assert.Equal("clickdoc", info.Pats_sync_extsystem);

            // Only the one agenda the portal names appears among the correlators.
            Assert.Equal(new[] { cd.Agenda.ToString() }, cd.Client.Call<ClickDocCorrelators>("GetClickDocCorrelators").Agenda_dent_admin_code);
            var cals = cd.Client.Call<ClickDocCalsWHInfoDef[]>("GetClickDocCalsWHInfo");
            Assert.True(cals.Single(c => c.Calendar.Id == cd.Agenda).HasClickDocCalendar);
            // Calendars of G2 user 1 are not on the portal's list, so none of them counts as a
            // ClickDoc calendar.
            Assert.All(cals.Where(c => c.Calendar.OwnerAisId == $"{cd.Server.Dbid}_1"), c => Assert.False(c.HasClickDocCalendar));
        }

        [Fact]
        public void The_web_agenda_link_leads_to_the_agenda_of_a_ClickDoc_calendar_only()
        {
            var link = cd.Client.Call<string>("GetClickDocWebCalUserLink", ("calendarId", cd.Agenda), ("linkDestination", ClickDocLinkDestination.SMART_AGENDA));
            var other = cd.Client.Call<string>("GetClickDocWebCalUserLink", ("calendarId", AppointmentJobsTests.CalendarOf(cd.Client, 1)), ("linkDestination", ClickDocLinkDestination.SMART_AGENDA));

            Assert.Equal("https://staging.clickdoc.be/agenda?local_agenda_id=" + cd.Agenda, link);
            // A calendar outside ClickDoc gets an empty string rather than a link.
            Assert.Equal(string.Empty, other);
        }

        [Fact]
        public void The_agendas_are_read_again_from_ClickDoc_after_ClickDocCorrelatorsRunUpdate()
        {
            var second = AppointmentJobsTests.CalendarOf(cd.Client, 4);
            cd.Portal("agendas", new[] { cd.Agenda, second });
            try
            {
                // The correlators keep the old agenda list until ClickDocCorrelatorsRunUpdate
                // reads the portal again.
                Assert.DoesNotContain(second.ToString(), cd.Client.Call<ClickDocCorrelators>("GetClickDocCorrelators").Agenda_dent_admin_code);
                cd.Client.Call("ClickDocCorrelatorsRunUpdate");
                Assert.Contains(second.ToString(), cd.Client.Call<ClickDocCorrelators>("GetClickDocCorrelators").Agenda_dent_admin_code);
            }
            finally
            {
                // Restores the single-agenda list and rereads it, so other tests still see one
                // agenda.
                cd.Portal("agendas", new[] { cd.Agenda });
                cd.Client.Call("ClickDocCorrelatorsRunUpdate");
            }
        }

        [Fact]
        public void An_appointment_booked_in_EBooking_reaches_ClickDoc_and_its_cancellation_deletes_it_there()
        {
            // Matches only once the portal holds the booking with a confirmation filled in.
            var pushed = ClickDocFixture.Eventually(() => RemoteApp(a => (string)a["local_appointment_id"] == cd.Booked.Id.ToString() && a["confirmation"] != null));

            Assert.Equal(cd.Day.AddHours(9).ToString("yyyy-MM-ddTHH:mm:ss"), (string)pushed["start_time"]);
            Assert.Equal("Novák", (string)pushed["last_name"]);
            Assert.Equal($"{cd.Server.Dbid}_101", (string)pushed["local_person_id"]);
            Assert.Contains("public IP: 127.0.0.1", (string)pushed["confirmation"]);   // the look-up went to the stand-in

            cd.Client.Call("CancelAppointment", ("AppointmentId", cd.Booked.Id), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", cd.Client.ClientId));
            // Cancelling in EBooking marks the portal copy as deleted in a later round.
            ClickDocFixture.Eventually(() => RemoteApp(a => (string)a["local_appointment_id"] == cd.Booked.Id.ToString() && (bool)a["deleted"]));
        }

        [Fact]
        public void An_appointment_booked_on_ClickDoc_awaits_approval_and_once_accepted_stands_in_the_calendar()
        {
            var id = LocalIdOf(cd.ToAccept);
            // Before approval, the local copy is a pre-appointment labelled with the portal's last
            // and first name.
            var pending = cd.Client.Call<Appointment[]>("GetClickDocPendingPreAppointments").Single(a => a.Id == id);
            Assert.True(pending.PreAppointment);
            Assert.Equal(TimeSpan.FromHours(10), pending.BeginTime);
            Assert.Equal("Testová Eva", pending.Label);
            Assert.Contains(cd.Client.Call<Appointment[]>("GetClickDocPendingPreAppointments2", ("calendars", new[] { cd.Agenda })), a => a.Id == id);

            cd.Client.Call("AcceptClickDocAppForApproval", ("appId", id), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", cd.Client.ClientId));

            // The approval field is read straight after the call, with no wait for a round.
            Assert.Equal(2, (int)RemoteApp(a => (string)a["remote_appointment_id"] == cd.ToAccept)["approval"]);
            Assert.False(cd.Client.Call<Appointment>("GetAppointmentById", ("appointmentId", id)).PreAppointment);
            Assert.DoesNotContain(cd.Client.Call<Appointment[]>("GetClickDocPendingPreAppointments"), a => a.Id == id);
        }

        [Fact]
        public void A_rejected_ClickDoc_appointment_is_cancelled_and_ClickDoc_learns_why()
        {
            var id = LocalIdOf(cd.ToReject);

            // Rejection sets the portal's approval and reason and also cancels the local copy.
            cd.Client.Call("RejectClickDocAppForApproval", ("appId", id), ("reason", "Lékař nepřítomen"), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", cd.Client.ClientId));

            var remote = RemoteApp(a => (string)a["remote_appointment_id"] == cd.ToReject);
            Assert.Equal(3, (int)remote["approval"]);
            Assert.Equal("Lékař nepřítomen", (string)remote["approval_reason"]);
            Assert.True(cd.Client.Call<Appointment>("GetAppointmentById", ("appointmentId", id)).Canceled);
        }

        [Fact]
        public void A_ClickDoc_appointment_without_patient_is_given_the_practice_patient_of_its_birth_number()
        {
            var id = LocalIdOf(cd.ToMatch);

            // The appointment exists before the patient is matched, so the probe waits until
            // exactly one patient is attached.
            var app = ClickDocFixture.Eventually(() => cd.Client.Call<Appointment>("GetAppointmentById", ("appointmentId", id)) is Appointment a && a.Patients.Count == 1 ? a : null);

            // The practice patient found by the birth number has an AIS id ending in 102, and the
            // label takes its name.
            Assert.EndsWith("102", app.Patients[0].PatientAisId);
            Assert.Equal("Nováková Marie", app.Label);
        }

        [Fact]
        public void An_activity_offered_to_ClickDoc_is_pushed_as_a_label_and_keeps_its_ClickDoc_id()
        {
            // The JObject indexer gives null for a missing key, so Eventually waits until a label
            // keyed by the activity id exists.
            var label = ClickDocFixture.Eventually(() => cd.State["labels"][cd.Activity.ID.ToString()]);
            Assert.Equal(cd.Activity.Label, (string)label["name"]);

            var activity = ClickDocFixture.Eventually(() => cd.Client.Call<ClickDocActivityDef[]>("GetClickDocActivities").SingleOrDefault(a => a.ID == cd.Activity.ID && a.IsSync));
            // Once IsSync is set, the activity's ClickDocID equals the portal's remote_label_id.
            Assert.Equal((string)label["remote_label_id"], activity.ClickDocID);
        }

        [Fact]
        public void Only_the_patients_selected_for_ClickDoc_are_pushed_and_ClickDocPatientsRunUpdate_loads_them_again()
        {
            // Waits up to 300 s for the first pushed person.
            var persons = ClickDocFixture.Eventually(() => cd.State["persons"].HasValues ? (JObject)cd.State["persons"] : null, 300);

            var person = (JObject)Assert.Single(persons.Properties()).Value;   // 102 only: the practice marks her for "clickdoc"
            Assert.Equal("Nováková", (string)person["family_name"]);
            Assert.Equal("1", (string)person["status"]);

            // Gpl_end holds a value here; after ClickDocPatientsRunUpdate, both Gpl_start and
            // Gpl_end are null.
            Assert.NotNull(cd.Client.Call<ClickDocInfo>("GetClickDocInfo").Gpl_end);
            cd.Client.Call("ClickDocPatientsRunUpdate");
            var info = cd.Client.Call<ClickDocInfo>("GetClickDocInfo");
            Assert.Null(info.Gpl_start);
            Assert.Null(info.Gpl_end);
        }

        [Fact]
        public void A_multipart_form_of_fields_ends_with_its_closing_boundary()
        {
            // The form class is looked up by name in the server assembly and built with non-public
            // constructors allowed, then driven by reflection.
            var type = typeof(EBookingServer.SqlDatabaseConnectionLazy).Assembly.GetType("EBookingServer.ClickDoc.DataFromMultipartForm");
            var form = Activator.CreateInstance(type, true);
            type.GetMethod("AddContent").Invoke(form, new object[] { "persons[0][local_person_id]", "102" });
            type.GetMethod("PrepareData").Invoke(form, null);
            // After PrepareData, the data ends with CRLF, two hyphens, the boundary and two more
            // hyphens, which is the multipart closing delimiter.
            Assert.EndsWith("\r\n--" + type.GetProperty("boundary").GetValue(form) + "--", (string)type.GetMethod("GetData").Invoke(form, null));
        }
    }
}
