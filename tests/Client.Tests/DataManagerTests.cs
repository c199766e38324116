/*
 * Integration tests that drive the client's data layer against the running server fixture and
 * check the calls the layer makes itself: an event round trip, configuration loading, the
 * appointment cache per date segment, the waiting list and the host's function outputs, the export
 * file of overlapped appointments, and label shortening. Each test builds its own DataManager
 * through Connect and disposes it when done. The fixture's database id and practice element feed
 * the login core, and the proxy Connect hands out lets a test write past the data manager's cache.
 * Test days are drawn at random far ahead, but other tests may still share a day, so assertions
 * compare against what the day already held.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using cz.valvivex.com.EBooking;
using EBooking;
using Server.Tests;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The client's data layer (DataManager over DataManagerProxy, with the login state of G2SharedCore sent as
    /// X-VALVIVEX-* headers) against the running server, for the calls the layer makes itself.
    /// </summary>
    public class DataManagerTests : IClassFixture<RunningServer>
    {
        /// <summary>
        /// One generator for the whole class; Next(3000) yields 0 to 2999, so test days fall 30 to
        /// 3029 days after today.
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// The same fixture instance is shared by every test of the class through IClassFixture.
        /// </summary>
        private readonly RunningServer server;

        public DataManagerTests(RunningServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Builds a logged-in core from the fixture, wraps it in a proxy and a DataManager, and
        /// blocks until the configuration arrives, so callers get a data layer ready for use.
        /// </summary>
        private DataManager Connect(out DataManagerProxy proxy)
        {
            // A practice element missing "aistype" or "aisurl" makes Element return null, and the
            // string cast of a null element gives null rather than throwing.
            var core = new G2SharedCore
            {
                AisDbId = server.Dbid,
                AisType = (string)server.Practice.Element("aistype"),
                AisUrl = (string)server.Practice.Element("aisurl"),
            };
            // The login string starts with 1, the user id that the configuration test later
            // expects as InitialAisUserId and whose calendar the other tests use.
            core.Login("1|jdvorakova");
            // The default MaxReceivedMessageSize of 65536 bytes would reject larger answers such
            // as long appointment lists.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 50000000 };
            proxy = new DataManagerProxy(binding, new EndpointAddress(RunningServer.BaseUrl), core);
            var manifest = new XmlDocument();
            manifest.LoadXml("<aisDb/>");
            // Observable.Return emits the bare aisDb manifest once and completes.
            var dataManager = new DataManager(proxy, core, Observable.Return(manifest.DocumentElement));
            // Wait blocks until the first configuration is published; Timeout turns a load that
            // never finishes into a TimeoutException after 90 seconds instead of a hung test.
            dataManager.ConfigLoadedObservable.Timeout(TimeSpan.FromSeconds(90)).Wait();
            return dataManager;
        }

        [Fact]
        public void An_event_set_through_the_proxy_is_read_back_by_the_REST_call_of_the_data_layer()
        {
            using (var dataManager = Connect(out var proxy))
            {
                var ev = new EbookingContract.EventData { Id = Guid.NewGuid(), EventTypeId = Guid.Parse(EventConstants.EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE),
                    SourceId = Guid.NewGuid(), SourceType = "appointment", Time = DateTime.Now.ToString("s"), UserId = 1 };
                proxy.SetEvent(ev);
                // The streamed call is named by the enum member's ToString and runs as the user
                // the configuration reports.
                var read = dataManager.StreamedInvoke<EbookingContract.GetEventsBySourceRequest, EbookingContract.GetEventsBySourceResponse>(dataManager.InitialAisUserId,
                    EbookingContract.StreamedInvokes.GetEventsBySource.ToString(), new EbookingContract.GetEventsBySourceRequest { SourceId = ev.SourceId, SourceType = "appointment" });
                Assert.Equal(ev.Id, read.events.Single().Id);
            }
        }

        /// <summary>
        /// Builds a 20-minute appointment on the given day; hour 9, for example, gives 9:00 to 9:20
        /// with a Duration of 20 that matches the span.
        /// </summary>
        private static Appointment NewAppointment(Guid calendarId, DateTime date, int hour, string label) => new Appointment
        {
            Id = Guid.NewGuid(),
            CalendarId = calendarId,
            Date = date,
            BeginTime = TimeSpan.FromHours(hour),
            EndTime = TimeSpan.FromHours(hour) + TimeSpan.FromMinutes(20),
            Duration = 20,
            Label = label,
            Source = AppointmentSource.EBooking,
        };

        [Fact]
        public void The_configuration_of_the_logged_user_is_loaded_through_the_proxy()
        {
            using (var dataManager = Connect(out _))
            {
                Assert.NotNull(dataManager.Config);
                Assert.NotNull(dataManager.Config.Element);
                Assert.Equal(1, dataManager.InitialAisUserId);
            }
        }

        [Fact]
        public void Appointments_of_a_date_segment_are_read_from_the_cache_until_the_segment_is_revoked()
        {
            using (var dataManager = Connect(out var proxy))
            {
                dataManager.GetAllUsersDictionary();   // the users' first reading creates their calendars
                // Revoking the calendars makes the next read of Calendars fetch them again, so the
                // calendars just created are included.
                dataManager.RevokeCalendars();
                // A calendar owner's AIS id is the database id and the user id joined by an
                // underscore, here user 1.
                var calendar = dataManager.Calendars.First(c => c.OwnerAisId == $"{server.Dbid}_1");
                var day = DateTime.Today.AddDays(30 + random.Next(3000));
                var segment = new DateSegmentRef(calendar.Id, day);
                // Each call returns the ids of the segment's appointments, waiting at most 60
                // seconds for the answer.
                Func<Guid[]> fetch = () => dataManager.FetchAppointments(new[] { segment }, dataManager.Config)
                    .Timeout(TimeSpan.FromSeconds(60)).Wait().Select(a => a.Id).ToArray();

                var before = fetch();   // other tests may book on the same day

                // booked past the data manager: its cache does not know
                var bookedAside = NewAppointment(calendar.Id, day, 9, "client test aside");
                proxy.SetAppointment(bookedAside, null, 1, Environment.MachineName, "client-tests");
                // An equal, order-sensitive result shows the second read was served from the
                // cache, not from the server that now holds the extra appointment.
                Assert.Equal(before, fetch());

                // Revoking the segment sends the next fetch to the server; both sides are sorted
                // because the server's order need not match the cache's.
                dataManager.Cache.RevokeAppointmentsForDateSegmentRef(segment);
                Assert.Equal(before.Concat(new[] { bookedAside.Id }).OrderBy(id => id), fetch().OrderBy(id => id));

                // booked through the data manager: the segment is revoked at once; another day stays cached
                var booked = NewAppointment(calendar.Id, day, 10, "client test");
                var otherDay = new DateSegmentRef(calendar.Id, day.AddDays(1));
                dataManager.FetchAppointments(new[] { otherDay }, dataManager.Config).Wait();
                dataManager.SetAppointment(booked, null);
                Assert.Equal(before.Concat(new[] { bookedAside.Id, booked.Id }).OrderBy(id => id), fetch().OrderBy(id => id));
                Assert.NotNull(dataManager.Cache.GetDateSegmentRefAppointments(otherDay));
            }
        }

        /// <summary>
        /// Repeats the calendar lookup steps of the caching test: read all users so their calendars
        /// exist, revoke, then pick user 1's calendar.
        /// </summary>
        private Calendar CalendarOfUser1(DataManager dataManager)
        {
            dataManager.GetAllUsersDictionary();   // the users' first reading creates their calendars
            dataManager.RevokeCalendars();
            return dataManager.Calendars.First(c => c.OwnerAisId == $"{server.Dbid}_1");
        }

        [Fact]
        public void The_waiting_list_of_a_doctor_for_a_day_is_written_to_the_host_stream()
        {
            using (var dataManager = Connect(out _))
            {
                var calendar = CalendarOfUser1(dataManager);
                var day = DateTime.Today.AddDays(30 + random.Next(3000));
                // A random suffix on the label lets the assertion match this appointment and not
                // one another test booked on the same day.
                var booked = NewAppointment(calendar.Id, day, 11, "client test queue " + Guid.NewGuid().ToString("N").Substring(0, 8));
                dataManager.SetAppointment(booked, null);

                var fronta = new MemoryStream();
                dataManager.GetWaitListForDay(1, fronta, day);
                // ToArray copies the whole written buffer whatever the stream's position, so the
                // load reads the XML from its first byte.
                var queue = XElement.Load(new MemoryStream(fronta.ToArray()));
                Assert.Equal("DenniRozpis", queue.Name.LocalName);
                Assert.Contains(queue.Descendants(), e => e.Value == booked.Label);

                fronta = new MemoryStream();
                dataManager.GetWaitListForDay(999999, fronta, day);   // no calendar: an empty list, not an error
                Assert.DoesNotContain(XElement.Load(new MemoryStream(fronta.ToArray())).Descendants(), e => e.Value == booked.Label);
            }
        }

        [Fact]
        public void The_daily_schedule_per_doctor_for_the_host_holds_todays_appointment_under_its_doctor()
        {
            using (var dataManager = Connect(out _))
            {
                var calendar = CalendarOfUser1(dataManager);
                // The appointment is put on today at 7:00, since the daily schedule is checked for
                // today's appointment.
                var booked = NewAppointment(calendar.Id, DateTime.Today, 7, "client test schedule");
                dataManager.SetAppointment(booked, null);

                // The observer may emit several documents, so the filter waits for the first one
                // holding this appointment's id, for at most 60 seconds.
                var schedule = dataManager.GetG2FuncObserver("DenniRozpisDleDoktoru", null)
                    .Select(x => XElement.Parse(x.OuterXml))
                    .Where(x => x.Descendants().Any(e => e.Name.LocalName == "AppointmentId" && e.Value == booked.Id.ToString()))
                    .Timeout(TimeSpan.FromSeconds(60)).FirstAsync().Wait();
                // The Doctor element that contains the appointment must carry G2DoktorId 1, the
                // owner of the calendar used.
                var doctor = schedule.Descendants().First(e => e.Name.LocalName == "Doctor"
                    && e.Descendants().Any(a => a.Name.LocalName == "AppointmentId" && a.Value == booked.Id.ToString()));
                Assert.Equal("1", doctor.Elements().First(e => e.Name.LocalName == "G2DoktorId").Value);
                // An unknown function name throws ArgumentException when the observer is
                // requested, not later inside the sequence.
                Assert.Throws<ArgumentException>(() => dataManager.GetG2FuncObserver("NeznamaFunkce", null));
            }
        }

        [Fact]
        public void The_overview_of_a_patients_appointments_for_the_host_lists_their_doctor_once()
        {
            using (var dataManager = Connect(out _))
            {
                var calendar = CalendarOfUser1(dataManager);
                var day = DateTime.Today.AddDays(30 + random.Next(3000));
                // Two appointments of one patient with the same doctor, so a doctor listed per
                // appointment would appear twice.
                foreach (var hour in new[] { 13, 14 })
                {
                    var app = NewAppointment(calendar.Id, day, hour, "client test overview");
                    app.Patients.Add(new Patient { PatientAisId = "103", Name = "Černý Tomáš", Rc = "7003123456" });
                    dataManager.SetAppointment(app, null);
                }
                var request = new XmlDocument();
                // The request element names patient 103, the patient just added to both
                // appointments.
                request.LoadXml("<PrehledTerminuPacienta pacId=\"103\"/>");

                var overview = XElement.Parse(dataManager.GetG2FuncObserver("PrehledTerminuPacienta", request.DocumentElement)
                    .Timeout(TimeSpan.FromSeconds(60)).FirstAsync().Wait().OuterXml);
                var doctors = overview.Elements().Single(e => e.Name.LocalName == "Doctors").Elements();
                // Assert.Single with a predicate fails unless exactly one doctor element has
                // G2DoktorId 1.
                Assert.Single(doctors, d => d.Elements().Any(e => e.Name.LocalName == "G2DoktorId" && e.Value == "1"));
            }
        }

        [Fact]
        public void The_export_of_overlapped_eServices_appointments_takes_the_work_email_when_the_patient_has_no_personal_one()
        {
            using (var dataManager = Connect(out _))
            {
                var calendar = CalendarOfUser1(dataManager);
                var app = NewAppointment(calendar.Id, DateTime.Today, 8, "client test export");
                app.Patients.Add(new Patient { PatientAisId = "1", Name = "Novák Jan", Rc = "8001010001",
                    Contacts = new System.Collections.Generic.List<Contact> { new Contact(ContactType.WorkEmail, "jan.novak@firma.cz") } });
                var file = Path.GetTempFileName();
                // Only the data manager is passed; the export is the only member of the model this
                // test uses.
                new ServiceFunctionsModel(null, dataManager, null, null).SaveEsAppointmentsToFile(new[] { new AppointmentCli(app, null) }, file);
                // TrimEnd drops the final line break, so the row's last field, followed by its
                // separator, is the work address.
                Assert.EndsWith(";jan.novak@firma.cz;", File.ReadAllText(file).TrimEnd('\r', '\n'));
                File.Delete(file);
            }
        }

        [Fact]
        public void The_export_of_overlapped_eServices_appointments_gives_a_row_without_a_patient_as_many_fields_as_a_row_with_one()
        {
            using (var dataManager = Connect(out _))
            {
                var calendar = CalendarOfUser1(dataManager);
                var withPatient = NewAppointment(calendar.Id, DateTime.Today, 8, "client test export");
                withPatient.Patients.Add(new Patient { PatientAisId = "1", Name = "Novák Jan", Rc = "8001010001", Contacts = new System.Collections.Generic.List<Contact>() });
                var withoutPatient = NewAppointment(calendar.Id, DateTime.Today, 9, "client test export");
                var file = Path.GetTempFileName();
                // The first appointment has a patient and the second has none, so the file's first
                // row is the one with a patient.
                new ServiceFunctionsModel(null, dataManager, null, null).SaveEsAppointmentsToFile(new[] { new AppointmentCli(withPatient, null), new AppointmentCli(withoutPatient, null) }, file);
                var rows = File.ReadAllLines(file);
                // Equal separator counts mean both rows have the same number of fields.
                Assert.Equal(rows[0].Count(c => c == ';'), rows[1].Count(c => c == ';'));
                File.Delete(file);
            }
        }

        [Fact]
        public void A_label_of_more_than_fifty_characters_without_a_space_is_cut_to_fifty_and_the_appointment_saved()
        {
            using (var dataManager = Connect(out _))
            {
                var calendar = CalendarOfUser1(dataManager);
                var day = DateTime.Today.AddDays(30 + random.Next(3000));
                // 19 letters, 32 hex digits and 10 digits make a 61-character label without a
                // space; the expected 47 characters plus "..." give exactly 50.
                var label = "clienttestlonglabel" + Guid.NewGuid().ToString("N") + "0123456789";
                var booked = NewAppointment(calendar.Id, day, 12, label);
                dataManager.SetAppointment(booked, null);
                var saved = dataManager.FetchAppointments(new[] { new DateSegmentRef(calendar.Id, day) }, dataManager.Config)
                    .Timeout(TimeSpan.FromSeconds(60)).Wait().Single(a => a.Id == booked.Id);
                Assert.Equal(label.Substring(0, 47) + "...", saved.Label);
            }
        }

        [Fact]
        public void The_waiting_list_of_a_day_other_than_today_is_dated_with_that_day()
        {
            using (var dataManager = Connect(out _))
            {
                // Called only so that user 1's calendar exists before the waiting list is asked
                // for.
                CalendarOfUser1(dataManager);
                var day = DateTime.Today.AddDays(30 + random.Next(3000));
                var fronta = new MemoryStream();
                dataManager.GetWaitListForDay(1, fronta, day);
                var queue = XElement.Load(new MemoryStream(fronta.ToArray()));
                // The Datum element must carry the requested day, not today's date.
                Assert.Equal(day, DateTime.Parse(queue.Elements().Single(e => e.Name.LocalName == "Datum").Value).Date);
            }
        }
    }
}
