/*
 * Integration tests that drive the running server through JobsClient SOAP calls and raw HTTP
 * posts. They cover patient search and details, patient notes and presence, to-do tasks and their
 * resolution, and import of AIS export XML, both synchronous and in the background. They also
 * cover events with their REST and protocol views, the user config, and scheduled SMS with later
 * status updates. RunningServer and RunningRenderer are both class fixtures; the renderer hosts
 * the ecommunication endpoint on port 12382. Tests keep their data apart with random patient and
 * user ids, random days 400 to 5399 days ahead, and fresh GUIDs. Post sends hand-built requests
 * for what JobsClient cannot express: an envelope for another contract, and CallRequest bodies for
 * /rest/invokes1.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using cz.valvivex.com.EBooking;
using EbookingContract;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Patients from G2, patient notes and presence, to-do tasks, events and history (SOAP and REST), import from the AIS and SMS
    /// statuses against the running server, the G2 stand-in and the eCommunication stand-in
    /// (served with the print renderer on 127.0.0.1:12382).
    /// </summary>
    public class PatientTaskEventImportSmsTests : IClassFixture<RunningServer>, IClassFixture<RunningRenderer>
    {
        /// <summary>
        /// Event type GUIDs kept as strings; they are compared either after Guid.Parse or against
        /// EventTypeId.ToString(), which yields the same lowercase hyphenated form.
        /// </summary>
        private const string SmsPreviewSent = "496d2a4d-2b84-4018-8f53-09d2e0463192";
        private const string SmsDelivered = "a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96";
        /// <summary>
        /// Shared by all tests of the class; the assembly attribute in JobsClient.cs keeps tests
        /// from running in parallel.
        /// </summary>
        private static readonly Random random = new Random();
        private readonly JobsClient client;

        public PatientTaskEventImportSmsTests(RunningServer server, RunningRenderer renderer)
        {
            // Each test class instance acts as user 1 with a fresh ClientId.
            client = new JobsClient(server.Dbid, 1, "jdvorakova");
        }

        /// <summary>A PCDRnew export with one physician of its own, a day note and a reservation of patient 101 (Novák Jan) on <paramref name="day"/>.</summary>
        private static XmlElement PcdrExport(int userId, DateTime day, Guid reservationId, string ais = "PCDRnew")
        {
            // The reservation starts at 09:30 (yyyyMMdd plus 0930) and lasts 30 minutes;
            // relationId ties it to the exported user, and icp is 1 followed by the user id, e.g.
            // 14321 for user 4321.
            var doc = new XmlDocument();
            doc.LoadXml($@"<g2data ais=""{ais}"">
  <dayNote date=""{day:yyyyMMdd}"">Porada {userId}</dayNote>
  <users><user id=""{userId}"" name=""MUDr. Import {userId}"" role=""L"" icp=""1{userId}"" speciality=""001""/></users>
  <reservationDef id=""k1"" name=""Kontrola"" Color=""face3""/>
  <reservation guid=""{reservationId}"" relationId=""{userId}"" reservationLabel=""Novák Jan"" reservationDef=""K1"" date=""{day:yyyyMMdd}0930""
               duration=""30"" pacName=""Novák Jan"" pacId=""101"" pacRC=""8001011234"" reservationMemo=""Kontrola"" note=""Nalačno""/>
</g2data>");
            // Passed to Call as an XmlElement, so it is serialized as XML content of the g2Data
            // argument.
            return doc.DocumentElement;
        }

        /// <summary>
        /// OwnerAisId is the database GUID in its default hyphenated form, an underscore and the
        /// AIS user id; Single throws unless exactly one such calendar exists.
        /// </summary>
        private Calendar CalendarOfImported(int userId) =>
            client.Call<Calendar[]>("GetCalendars").Single(c => c.OwnerAisId == $"{client.Dbid}_{userId}");

        /// <summary>
        /// One day of one calendar, without deleted appointments; DateSegmentRef pairs the calendar
        /// with the day.
        /// </summary>
        private Appointment[] Appointments(Guid calendarId, DateTime day) =>
            client.Call<Appointment[]>("GetAppointments", ("dateSegments", new[] { new DateSegmentRef(calendarId, day) }), ("aisUserId", 1), ("includeDeletedApps", false));

        /// <summary>
        /// Next(5000) returns 0 to 4999, so the day lies 400 to 5399 days from today, which spreads
        /// separate tests over many days.
        /// </summary>
        private static DateTime SomeFutureDay() => DateTime.Today.AddDays(400 + random.Next(5000));

        [Fact]
        public void Patients_are_found_by_name_fragment_and_birth_number_with_their_details()
        {
            // Search pages by anchors: from an empty anchor going forward, "nov" finds 101 and
            // 102.
            var found = client.Call<PatientSearchItemData[]>("GetPatients2", ("searchFragment", "nov"), ("anchor", ""), ("number", 10), ("direction", true));
            Assert.Equal(new[] { "101", "102" }, found.Select(p => p.PatientAisId));
            // Forward from the first item's anchor only 102 follows, and backward from the
            // second's only 101, so the anchor item itself is excluded.
            var next = client.Call<PatientSearchItemData[]>("GetPatients2", ("searchFragment", "nov"), ("anchor", found[0].Anchor), ("number", 10), ("direction", true));
            Assert.Equal(new[] { "102" }, next.Select(p => p.PatientAisId));
            var back = client.Call<PatientSearchItemData[]>("GetPatients2", ("searchFragment", "nov"), ("anchor", found[1].Anchor), ("number", 10), ("direction", false));
            Assert.Equal(new[] { "101" }, back.Select(p => p.PatientAisId));

            // The birth number given with a slash finds patient 101.
            Assert.Equal("101", client.Call<string>("GetPatientIdByRc", ("patientRc", "800101/1234")));
            Assert.Equal("Novák Jan", client.Call<Patient>("GetPatientInfo", ("patientId", 101)).Name);
            // Assert.Equal compares in order, so the names must come back in the order of the
            // requested ids, 102 then 103.
            Assert.Equal(new[] { "Nováková Marie", "Černý Tomáš" }, client.Call<Patient[]>("GetPatientsInfo", ("patIDs", new[] { 102, 103 })).Select(p => p.Name));
            // requestedInfo names the parts to fill; "pacinote" supplies crate.Note.
            var crate = client.Call<PaciCrate[]>("GetPatientsInfo2", ("patientId", new[] { 103 }), ("requestedInfo", new[] { "paci", "pacinote" })).Single();
            Assert.Equal("Preferuje ranní termíny", crate.Note.Note);
        }

        [Fact]
        public void Without_a_search_text_the_patients_with_open_tasks_come_first_then_the_others()
        {
            // Patient 105 gets a task valid from today to tomorrow.
            client.Call("SetToDoTask", ("toDoTask", new ToDoTask { Id = Guid.NewGuid().ToString(), Label = "Očkování", PatientId = "105", PatientName = "Procházka David", Priority = 1, Repetition = 1, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1) }));

            // An empty fragment with an empty anchor asks for up to 1000 patients from the start.
            var list = client.Call<PatientSearchItemData[]>("GetPatients2", ("searchFragment", ""), ("anchor", ""), ("number", 1000), ("direction", true));

            // The leading run of entries whose anchor ends with "|pac_todo" is taken as patients
            // with tasks; everything after it counts as the others.
            var withTask = list.TakeWhile(p => p.Anchor.EndsWith("|pac_todo")).ToArray();
            var others = list.Skip(withTask.Length).ToArray();
            Assert.Contains(withTask, p => p.PatientAisId == "105" && p.Tasks.Any(t => t.Label == "Očkování"));
            // No patient may appear in both parts.
            Assert.All(others, p => Assert.DoesNotContain(withTask, t => t.PatientAisId == p.PatientAisId));
            // All five fixture patients must be listed; patients added by other tests may appear
            // as well.
            Assert.Superset(new[] { "101", "102", "103", "104", "105" }.ToHashSet(), withTask.Concat(others).Select(p => p.PatientAisId).ToHashSet());
        }

        [Fact]
        public void A_patient_note_is_kept_until_deleted()
        {
            var patientId = random.Next(100000, 999999).ToString();
            client.Call("SetPatientNote", ("patientNote", new PatientNote(patientId, "Alergie na pyl")));
            Assert.Equal("Alergie na pyl", client.Call<PatientNote[]>("GetPatientsNote", ("patientAisId", new[] { patientId })).Single().Note);

            client.Call("DeletePatientNote", ("patientId", patientId));
            // After deletion the query yields an empty array, not an entry with empty text.
            Assert.Empty(client.Call<PatientNote[]>("GetPatientsNote", ("patientAisId", new[] { patientId })));
        }

        [Fact]
        public void A_missed_appointment_marks_the_patient_as_poorly_present()
        {
            var patientId = random.Next(100000, 999999).ToString();
            var calendarId = AppointmentJobsTests.CalendarOf(client, 1);
            var app = AppointmentJobsTests.NewAppointment(calendarId, SomeFutureDay(), 8, 15, "absence", new Patient { PatientAisId = patientId, Name = "Absent" });
            // One appointment marked NotPresentedNotExcused is enough to raise the matching flag
            // and not the excused one.
            app.PresenceState = PresenceState.NotPresentedNotExcused;
            client.Call("SetAppointment", ("app", app), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));

            // One presence entry is expected for the requested id.
            var presence = client.Call<PatientPresence[]>("GetPatientsPresence", ("patientIds", new[] { patientId })).Single();

            Assert.True(presence.HasPoorPresenceNotPresentedNotExcused);
            Assert.False(presence.HasPoorPresenceNotPresentedButExcused);
        }

        [Fact]
        public void A_task_is_resolved_by_an_appointment_of_its_patient_and_activity()
        {
            var patientId = random.Next(100000, 999999);
            var task = new ToDoTask { Id = Guid.NewGuid().ToString(), Label = "Kontrola", PatientId = patientId.ToString(), PatientName = "Pacient", Priority = 1, Repetition = 1, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(60) };
            client.Call("SetToDoTask", ("toDoTask", task));
            // A fresh task is active and has no ResolutionType yet.
            Assert.Null(client.Call<ToDoTask[]>("GetToDoTasksByPatient", ("patId", patientId), ("includeInactive", false)).Single().ResolutionType);

            var app = AppointmentJobsTests.NewAppointment(AppointmentJobsTests.CalendarOf(client, 1), DateTime.Today.AddDays(7), 10, 20, "Pacient", new Patient { PatientAisId = patientId.ToString(), Name = "Pacient" });
            // The activity equals the task label; together with the patient id this is what links
            // the appointment to the task.
            app.Activity = "Kontrola";
            client.Call("SetAppointment", ("app", app), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));

            // includeInactive is true because the resolved task is no longer active, as the last
            // assertion checks.
            var resolved = client.Call<ToDoTask[]>("GetToDoTasksByPatient", ("patId", patientId), ("includeInactive", true)).Single();
            Assert.Equal(ToDoTask.DONE_AUTO, resolved.ResolutionType);
            Assert.Equal(new[] { app.Id }, resolved.ResolutionAppointmentsIds);
            Assert.Empty(client.Call<ToDoTask[]>("GetToDoTasksByPatient", ("patId", patientId), ("includeInactive", false)));
        }

        [Fact]
        public void An_open_task_is_suggested_with_the_activity_of_its_label()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, 1);
            // The random suffix keeps the label distinct from activities made in earlier runs.
            var activity = new GlobalActivityDef { ID = Guid.NewGuid(), Label = "Převaz " + Guid.NewGuid().ToString("N").Substring(0, 6), RecommendedDuration = 20, State = ActivityState.ENABLED };
            client.Call("SetGlobalActivity", ("activity", activity));
            // The task's label equals the activity label and it is limited to calendarId, so its
            // suggestion must carry that activity's ID.
            var task = new ToDoTask { Id = Guid.NewGuid().ToString(), Label = activity.Label, PatientId = random.Next(100000, 999999).ToString(), PatientName = "Pacient", Priority = 1, Repetition = 1, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(30), Calendars = new[] { calendarId } };
            client.Call("SetToDoTask", ("toDoTask", task));

            Assert.Contains(client.Call<ToDoTask[]>("GetToDoTasks", ("startDate", DateTime.Today), ("endDate", DateTime.Today.AddDays(30))), t => t.Id == task.Id);
            var suggestion = client.Call<ToDoTaskSatisfactionSugest[]>("GetSatisfactoryToDoTasks", ("calendars", new[] { calendarId }), ("startDate", (DateTime?)DateTime.Today), ("endDate", (DateTime?)DateTime.Today.AddDays(30)))
                .Single(s => s.TodoTask.Id == task.Id);
            Assert.Equal(activity.ID, suggestion.ActivityId);
        }

        [Fact]
        public void An_imported_PCDR_export_yields_its_calendar_day_note_and_reservation_with_history()
        {
            var userId = random.Next(1000, 9999);
            var day = SomeFutureDay();
            var reservationId = Guid.NewGuid();

            client.Call("ImportDataFromAIS", ("g2Data", PcdrExport(userId, day, reservationId)), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));

            var calendar = CalendarOfImported(userId);
            Assert.Equal("MUDr. Import " + userId, calendar.Name);
            // Picks the note of the imported day among those returned.
            Assert.Equal("Porada " + userId, client.Call<DayNote[]>("GetDaysNotes", ("days", new[] { day })).Single(n => n.Date.Date == day).Note);
            var app = Appointments(calendar.Id, day).Single(a => a.Source == AppointmentSource.AISG2);   // beside a public holiday, if any
            Assert.Equal(reservationId, app.Id);
            // Starting at 09:30 and lasting 30 minutes gives 9.5 h to 10 h, with patient 101 as
            // the only patient.
            Assert.Equal((TimeSpan.FromHours(9.5), TimeSpan.FromHours(10), "Kontrola", "101"), (app.BeginTime, app.EndTime, app.Activity, app.Patients.Single().PatientAisId));
            // Only the start of the note is checked.
            Assert.StartsWith("Nalačno", app.Note);
            var history = client.Call<HistoryData[]>("GetHistoryDataBySource", ("sourceId", reservationId), ("type", DocType.eBooking_Appointment));
            // The import leaves exactly one history entry for the reservation, a Create.
            Assert.Equal(ActionType.Create, history.Single().ActionType);
        }

        [Fact]
        public void An_import_started_in_the_background_reports_its_end()
        {
            var userId = random.Next(1000, 9999);
            var day = SomeFutureDay();

            // The same kind of export, marked PCDRold, sent to the background variant.
            client.Call("ImportDataFromAISAsync", ("g2Data", PcdrExport(userId, day, Guid.NewGuid(), "PCDRold")));
            var status = ImportDataStatus.RUNNING;
            // Polls every 500 ms for up to 60 s while the status is RUNNING; any other status ends
            // the loop early, and the assertion then requires DONE.
            for (var until = DateTime.UtcNow.AddSeconds(60); status == ImportDataStatus.RUNNING && DateTime.UtcNow < until; System.Threading.Thread.Sleep(500))
                status = client.Call<ImportDataStatus>("GetImportDataFromAISStatus");

            Assert.Equal(ImportDataStatus.DONE, status);
            var app = Appointments(CalendarOfImported(userId).Id, day).Single(a => a.Source == AppointmentSource.AISG2);
            // The reservation still says 30 minutes, but with PCDRold the expected end is 09:45,
            // and the appointment must not be free.
            Assert.Equal((TimeSpan.FromHours(9.5), TimeSpan.FromHours(9.75), false), (app.BeginTime, app.EndTime, app.FreeAppointment));
        }

        [Fact]
        public void Events_of_a_document_are_logged_to_G2_and_read_by_SOAP_REST_and_in_its_protocol()
        {
            var sourceId = Guid.NewGuid();
            // Format "s" gives local time as yyyy-MM-ddTHH:mm:ss.
            var ev = new EventData { Id = Guid.NewGuid(), EventTypeId = Guid.Parse(SmsDelivered), SourceId = sourceId, SourceType = "appointment", Time = DateTime.Now.ToString("s"), UserId = 1 };
            client.Call("SetEvent", ("payload", ev));
            // The journal must hold a LogEvent entry whose input key "1" carries this event's id.
            Assert.Contains(JobsClient.G2Journal().OfType<Newtonsoft.Json.Linq.JObject>(), e => (string)e["func"] == "LogEvent" && (string)e["input"]?["1"]?["id"] == ev.Id.ToString());

            Assert.Equal(ev.EventTypeId, client.Call<EventData[]>("GetEventsBySource", ("sourceId", sourceId)).Single().EventTypeId);
            // The REST request also names the SourceType.
            var rest = Rest<GetEventsBySourceRequest, GetEventsBySourceResponse>("GetEventsBySource", new GetEventsBySourceRequest { SourceId = sourceId, SourceType = "appointment" });
            Assert.Equal(ev.Id, rest.events.Single().Id);
            var protocol = client.Call("GetProtocolDocument", ("sourceid", sourceId), ("doctype", DocType.eBooking_Appointment));
            // The protocol is read as raw XML and searched at any depth for an Id element holding
            // the event id.
            Assert.Contains(protocol.Descendants(), e => e.Name.LocalName == "Id" && e.Value == ev.Id.ToString());
        }

        [Fact]
        public void The_user_configuration_of_G2_is_read_by_REST()
        {
            // The raw bytes are parsed as XML rather than through a data contract type.
            var config = XDocument.Load(new MemoryStream(RestBytes("GetUserConfig", new GetUserConfigRequest())));

            Assert.Equal("1", (string)config.Root.Element("sms").Element("receivenotification"));
        }

        [Fact]
        public void Scheduled_SMS_are_built_for_booked_patients_and_their_delivery_is_read_from_eCommunication()
        {
            var userId = random.Next(1000, 9999);
            var day = SomeFutureDay();
            var appId = Guid.NewGuid();
            // The import books patient 101 on day under the id appId.
            client.Call("ImportDataFromAIS", ("g2Data", PcdrExport(userId, day, appId)), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));

            var sms = SchedulledMessages(day);
            // DataArray/DataItem is read relative to the result's first child; only the item whose
            // SourceId is the reservation id is kept.
            var item = sms.SelectNodes("DataArray/DataItem").OfType<XmlElement>().Single(i => i.GetAttribute("SourceId") == appId.ToString());
            // The item must carry patient 101 and the mobile number from the fixture data.
            Assert.Equal(("101", "+420601000101"), (item.GetAttribute("IdPac"), item.GetAttribute("MobileTerm")));

            // the client's SMS component hands the message to eCommunication, the client records it as sent; a message eCommunication
            // does not know is left to the client, which reports its status
            var smsId = Guid.Parse(item.GetAttribute("SmsId"));
            var unknownSms = Guid.NewGuid();
            // The data item is posted unchanged to the ecommunication endpoint, so smsId becomes
            // known there, while unknownSms is never posted.
            Post($"http://127.0.0.1:12382/a/{client.Dbid:N}/ecommunication/ecommunication-1/msql.svc", item.OuterXml, "text/xml; charset=utf-8");
            // Both messages are recorded with SmsPreviewSent as their event type.
            client.Call("SetEvents", ("payload", new[] { smsId, unknownSms }.Select(id =>
                new EventData { Id = id, EventTypeId = Guid.Parse(SmsPreviewSent), SourceId = appId, SourceType = "appointment", Time = DateTime.Now.ToString("s"), UserId = 1 }).ToArray()));

            var events = Appointments(CalendarOfImported(userId).Id, day).Single(a => a.Id == appId).Events;
            // Although SmsPreviewSent was recorded, the posted message now reads SmsDelivered.
            Assert.Equal(SmsDelivered, events.Single(e => e.Id == smsId).EventTypeId.ToString());
            Assert.Contains(unknownSms, client.Call<Guid[]>("GetSmsForStatusCheckOnClient"));

            var statuses = new XmlDocument();
            // Status 0 is reported for the unknown message; afterwards its id leaves the check
            // list and its event reads SmsDelivered.
            statuses.LoadXml($"<SmsStatuses><Sms Id=\"{unknownSms}\" Status=\"0\" Date=\"{DateTime.Now:s}\" UserId=\"1\"/></SmsStatuses>");
            client.Call("SetSmsStatusesOnClient", ("xmlSmsData", statuses.DocumentElement));
            Assert.DoesNotContain(unknownSms, client.Call<Guid[]>("GetSmsForStatusCheckOnClient"));
            Assert.Equal(SmsDelivered, client.Call<EventData[]>("GetEventsBySource", ("sourceId", appId)).Single(e => e.Id == unknownSms).EventTypeId.ToString());
        }

        /// <summary>IeMessageServer.GetSchedulledMessages (the contract IDataManagerServer inherits) for one day.</summary>
        private XmlElement SchedulledMessages(DateTime day)
        {
            // Written by hand because JobsClient always sends an IDataManagerServer SOAPAction;
            // both date bounds are the same day in yyyyMMdd form.
            var envelope = $"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetSchedulledMessages xmlns=\"{JobsClient.Ns}\">" +
                           $"<datumOd>{day:yyyyMMdd}</datumOd><datumDo>{day:yyyyMMdd}</datumDo></GetSchedulledMessages></s:Body></s:Envelope>";
            var response = new XmlDocument();
            response.Load(new MemoryStream(Post(RunningServer.BaseUrl, envelope, "text/xml; charset=utf-8", ("SOAPAction", $"\"{JobsClient.Ns}IeMessageServer/GetSchedulledMessages\""),
                ("X-VALVIVEX-URI", $"/a/{client.Dbid:N}/ebooking/ebooking-1"), ("X-VALVIVEX-USERID", $"1@{client.Dbid:N}"))));
            // local-name() ignores namespaces; the result is the first child element of
            // GetSchedulledMessagesResult, or null if none exists.
            return (XmlElement)response.SelectSingleNode("//*[local-name()='GetSchedulledMessagesResult']/*");
        }

        private Rs Rest<Rq, Rs>(string function, Rq payload) where Rq : class
        {
            // Rs is read under the root name given by its own data contract.
            using (var response = new MemoryStream(RestBytes(function, payload)))
                return (Rs)new DataContractSerializer(typeof(Rs)).ReadObject(response);
        }

        /// <summary>POST to /rest/invokes1 as the client's DataManagerProxy.StreamedInvoke does (operation in the SOAPAction header).</summary>
        private byte[] RestBytes<Rq>(string function, Rq payload) where Rq : class
        {
            var body = new MemoryStream();
            // The payload is wrapped in CallRequest with a CallContext for computer TESTPC and
            // user 1, then the bytes are turned into a UTF-8 string.
            new DataContractSerializer(typeof(CallRequest<Rq>)).WriteObject(body, new CallRequest<Rq> { Context = new CallContext { ComputerName = "TESTPC", UserId = 1 }, Payload = payload });
            // The operation goes in SOAPAction as the bare function name, without a namespace or
            // quotes.
            return Post(RunningServer.BaseUrl + "/rest/invokes1", Encoding.UTF8.GetString(body.ToArray()), "application/xml", ("SOAPAction", function),
                ("X-VALVIVEX-URI", $"/a/{client.Dbid:N}/ebooking/ebooking-1"), ("X-VALVIVEX-USERID", $"1@{client.Dbid:N}"));
        }

        private static byte[] Post(string url, string body, string contentType, params (string Name, string Value)[] headers)
        {
            using (var wc = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
            {
                wc.Headers[HttpRequestHeader.ContentType] = contentType;   // Mono's REST endpoint fails a request without one
                foreach (var (name, value) in headers)
                    wc.Headers[name] = value;
                // UploadData returns the response body; an HTTP error status throws a
                // WebException.
                return wc.UploadData(url, Encoding.UTF8.GetBytes(body));
            }
        }

        [Fact]
        public void A_reservation_exported_without_a_duration_is_imported_as_a_quarter_of_an_hour()
        {
            var userId = random.Next(1000, 9999);
            var day = SomeFutureDay();
            var reservationId = Guid.NewGuid();
            var export = PcdrExport(userId, day, reservationId);
            ((XmlElement)export.SelectSingleNode("reservation")).RemoveAttribute("duration");

            client.Call("ImportDataFromAIS", ("g2Data", export), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));

            var app = Appointments(CalendarOfImported(userId).Id, day).Single(a => a.Id == reservationId);
            Assert.Equal((TimeSpan.FromHours(9.5), TimeSpan.FromHours(9.75)), (app.BeginTime, app.EndTime));
        }

        [Fact]
        public void A_task_is_read_back_with_the_date_of_its_patient_name()
        {
            var patientId = random.Next(100000, 999999);
            // PatientNameDate is set three days back and must come back unchanged.
            var task = new ToDoTask { Id = Guid.NewGuid().ToString(), Label = "Kontrola", PatientId = patientId.ToString(), PatientName = "Pacient", PatientNameDate = DateTime.Today.AddDays(-3), Priority = 1, Repetition = 1, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(30) };
            client.Call("SetToDoTask", ("toDoTask", task));

            Assert.Equal(task.PatientNameDate, client.Call<ToDoTask[]>("GetToDoTasksByPatient", ("patId", patientId), ("includeInactive", false)).Single().PatientNameDate);
        }
    }
}
