/*
 * Books, reads, moves, cancels and restores appointments through JobsClient calls against the
 * shared RunningServer, and reads the G2 journal to see what reached G2. CalendarOf, SomeFutureDay
 * and NewAppointment build inputs that other test classes reuse: a calendar id, a randomly chosen
 * future day and an unsaved Appointment. A test saves with SetAppointment, passing the previously
 * read version as origApp when changing it, then checks the server's answers and the journal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using cz.valvivex.com.EBooking;
using EbookingContract;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Booking, reading, cancelling appointments (IDataManagerServer) against the running server.</summary>
    public class AppointmentJobsTests : IClassFixture<RunningServer>
    {
        private readonly RunningServer server;
        /// <summary>
        /// Shared by all tests; each SomeFutureDay call lands 30 to 3029 days ahead.
        /// </summary>
        private static readonly Random random = new Random();

        public AppointmentJobsTests(RunningServer server)
        {
            this.server = server;
        }

        /// <summary>Calendar the server made for the G2 user <paramref name="userId"/>.</summary>
        internal static Guid CalendarOf(JobsClient client, int userId)
        {
            client.Call("GetAllUsers");   // the users' first reading creates their calendars
            // Calendars are matched by the owner id Dbid_userId; First throws if reading the users
            // created none for this user.
            return client.Call<Calendar[]>("GetCalendars").First(c => c.OwnerAisId == $"{client.Dbid}_{userId}").Id;
        }

        /// <summary>A day of its own for each test run, so runs against the same database do not meet.</summary>
        internal static DateTime SomeFutureDay() => DateTime.Today.AddDays(30 + random.Next(3000));

        internal static Appointment NewAppointment(Guid calendarId, DateTime date, int beginHour, int minutes, string label, Patient patient = null)
        {
            // Times are offsets within Date: beginHour 9 and minutes 20 give 9:00 to 9:20, with
            // Duration 20.
            var app = new Appointment
            {
                Id = Guid.NewGuid(),
                CalendarId = calendarId,
                Date = date,
                BeginTime = TimeSpan.FromHours(beginHour),
                EndTime = TimeSpan.FromHours(beginHour) + TimeSpan.FromMinutes(minutes),
                Duration = minutes,
                Label = label,
                Note = "server test",
                Source = AppointmentSource.EBooking,
            };
            if (patient != null)
                app.Patients.Add(patient);
            return app;
        }

        /// <summary>
        /// Keeps the journal's LogAppCh entries whose new or old appointment carries appId, so both
        /// creations and cancellations are found. The null-conditional indexers let entries lacking
        /// either part drop out without throwing.
        /// </summary>
        private static JObject[] LogAppCh(Guid appId) =>
            JobsClient.G2Journal().OfType<JObject>()
                .Where(e => (string)e["func"] == "LogAppCh" && ((string)e["input"]?["new"]?["Id"] == appId.ToString() || (string)e["input"]?["old"]?["Id"] == appId.ToString()))
                .ToArray();

        [Fact]
        public void An_appointment_booked_for_a_patient_is_read_back_moved_cancelled_restored_and_reported_to_G2()
        {
            var client = new JobsClient(server.Dbid, 1, "jdvorakova");
            var calendarId = CalendarOf(client, 1);
            var day = SomeFutureDay();
            // A fresh suffix of eight hex digits keeps the label unique to this run.
            var label = "Kontrola " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var patient = new Patient { PatientAisId = $"{server.Dbid}_101", Name = "Novák Jan", Rc = "800101/1234", ForeName = "Jan", SureName = "Novák" };
            var app = NewAppointment(calendarId, day, 9, 20, label, patient);

            client.Call("SetAppointment", ("app", app), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            Assert.Empty(LogAppCh(app.Id));   // G2 hears of it only after 8 s

            // Nothing is reported as cached locally, so every segment of the day comes back under
            // NotCached.
            var doc = client.Call<GetAppointmentsDoc>("GetDateSegmentRefsAppointments",
                ("dateSegments", new[] { new DateSegmentRef(calendarId, day) }), ("locallyCached", null), ("includeDeletedApps", false));
            var read = doc.NotCached.SelectMany(s => s.Appointments).Single(a => a.Id == app.Id);
            Assert.Equal(TimeSpan.FromHours(9), read.BeginTime);
            Assert.Equal(patient.PatientAisId, read.Patients.Single().PatientAisId);
            // The XML asks for this patient's history on that one day, with an empty calendar
            // Guid.
            var history = new System.Xml.XmlDocument();
            history.LoadXml($"<x><requestType>patientHistoryAppointments</requestType><startDate>{day:yyyy-MM-dd}</startDate><endDate>{day:yyyy-MM-dd}</endDate>" +
                            $"<calendar>{Guid.Empty}</calendar><patient>{patient.PatientAisId}</patient></x>");
            Assert.Contains(client.Call<Appointment[]>("GetAppointmentsByXml", ("xmlParam", history.DocumentElement), ("aisUserId", 1)), a => a.Id == app.Id);
            // the label search finds the bookings whose patient is only written in the label (none from G2)
            var unknown = NewAppointment(calendarId, day, 10, 20, label);
            client.Call("SetAppointment", ("app", unknown), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            // The first 12 characters are "Kontrola " plus three hex digits, lowered, so the
            // search is expected to ignore case. Both bookings share the label, yet only the one
            // without a patient is returned.
            var byLabel = client.Call<Appointment[]>("GetAppointmentsByLabel", ("labelFragment", label.Substring(0, 12).ToLowerInvariant()), ("calendars", new[] { calendarId }), ("onlyFutureApps", true));
            Assert.Equal(unknown.Id, byLabel.Single().Id);
            Assert.Contains(client.Call<Appointment[]>("GetAppointmentsWithUnknownPatientFilter", ("calendars", new[] { calendarId }), ("fromDate", day), ("toDate", day)), a => a.Id == unknown.Id);

            // Polls every half second for up to 20 s, long enough for the 8-second delay before G2
            // is told.
            var until = DateTime.UtcNow.AddSeconds(20);
            while (LogAppCh(app.Id).Length == 0 && DateTime.UtcNow < until)
                Thread.Sleep(500);
            var created = LogAppCh(app.Id).Single();   // one for the two changes
            Assert.Equal("Create", (string)created["input"]["act"]);
            // The entry under key 1 of the journaled Patients carries 101.
            Assert.Contains("101", (string)created["input"]["new"]["Patients"]["1"]);

            var moved = client.Call<Appointment>("GetAppointmentById", ("appointmentId", app.Id), ("aisUserId", 1));
            moved.BeginTime = TimeSpan.FromHours(13);
            moved.EndTime = TimeSpan.FromHours(13) + TimeSpan.FromMinutes(20);
            // origApp is the 9:00 version read earlier, so the server sees the move from 9:00 to
            // 13:00.
            client.Call("SetAppointment", ("app", moved), ("origApp", read), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            Assert.Equal(TimeSpan.FromHours(13), client.Call<Appointment[]>("GetAppointments", ("dateSegments", new[] { new DateSegmentRef(calendarId, day) }), ("aisUserId", 1), ("includeDeletedApps", false))
                .Single(a => a.Id == app.Id).BeginTime);

            client.Call("CancelAppointment", ("AppointmentId", app.Id), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            client.Call("FlushChangesByClientId", ("clientId", client.ClientId));   // no waiting for the 8 s: move and cancel as one change

            Assert.True(client.Call<Appointment>("GetAppointmentById", ("appointmentId", app.Id), ("aisUserId", 1)).Canceled);
            var cancelled = LogAppCh(app.Id).Last()["input"];
            Assert.Equal("Cancel", (string)cancelled["act"]);
            Assert.Equal("09:00:00", (string)cancelled["old"]["BeginTime"]);   // G2 knew it at 9:00
            // Cancelled appointments drop out of GetAppointments while includeDeletedApps is
            // false.
            Assert.DoesNotContain(client.Call<Appointment[]>("GetAppointments", ("dateSegments", new[] { new DateSegmentRef(calendarId, day) }), ("aisUserId", 1), ("includeDeletedApps", false)),
                a => a.Id == app.Id);

            // saved again as not cancelled, it is back
            var cancelledApp = client.Call<Appointment>("GetAppointmentById", ("appointmentId", app.Id), ("aisUserId", 1));
            // A second read gives a separate object to change, so cancelledApp still carries the
            // cancelled state passed as origApp.
            var restored = client.Call<Appointment>("GetAppointmentById", ("appointmentId", app.Id), ("aisUserId", 1));
            restored.Canceled = false;
            client.Call("SetAppointment", ("app", restored), ("origApp", cancelledApp), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            Assert.Contains(client.Call<Appointment[]>("GetAppointments", ("dateSegments", new[] { new DateSegmentRef(calendarId, day) }), ("aisUserId", 1), ("includeDeletedApps", false)),
                a => a.Id == app.Id);
        }

        [Fact]
        public void Free_time_is_found_after_the_booked_appointment_within_the_working_hours()
        {
            var client = new JobsClient(server.Dbid, 1, "jdvorakova");
            client.Call("MigrateWorkingHours", ("onlyMarkAsMigrated", true));   // working hours come from the rules (v2)
            // The fixed Guid makes this the same room calendar on every run.
            var room = new Calendar { Id = new Guid("5e0c7f0a-1d2b-4c3d-8e4f-5a6b7c8d9e0f"), Name = "Volné časy", ShortName = "Volno", Abbrev = "VOL", OwnerAisId = $"{client.Dbid}_4242", ResourceType = ResourceType.Room };   // owned by no user of G2
            client.Call("SetCalendar", ("calen", room), ("origCalen", null), ("aisUserId", 1), ("compName", "TESTPC"));
            var activity = new GlobalActivityDef { ID = Guid.NewGuid(), Label = "Odběr " + Guid.NewGuid().ToString("N").Substring(0, 6), RecommendedDuration = 20, State = ActivityState.ENABLED };
            client.Call("SetGlobalActivity", ("activity", activity));
            var day = SomeFutureDay();
            // Moves to the Wednesday on or after day: for a Friday, (3 - 5 + 7) % 7 = 5 days
            // ahead; a Wednesday stays put.
            var wednesday = day.AddDays(((int)DayOfWeek.Wednesday - (int)day.DayOfWeek + 7) % 7);
            var rule = client.Call<WHRuleDef>("CreateWHRule", ("calenidarID", room.Id), ("userID", "1"), ("startDate", wednesday), ("type", WHRuleType.NORMAL));
            var original = client.Call<CalendarWHDef>("GetCalendarWHDefinition", ("calendarId", room.Id));
            // One Wednesday segment from 8:00 to 10:00 whose only activity is the new one.
            rule.DaysDefinitions = new[] { new DayDefinition(Guid.NewGuid(), DayOfWeekInIdentifier.STREDA, new[] {
                new DaySegmentDef(Guid.NewGuid(), TimeSpan.FromHours(8), TimeSpan.FromHours(10), new ActivityGroup(Guid.NewGuid(), string.Empty, new[] { activity }), TimeSegmentType.Timed, AppointmentFace.Face1) }) };
            // The booking takes 8:00 to 8:30, leaving 8:30 to 10:00 free.
            var booked = NewAppointment(room.Id, wednesday, 8, 30, "ráno");
            // Everything that changes the room sits in try, so finally removes the booking, the
            // rule and the activity even after a failed assertion.
            try
            {
                Assert.True(client.Call<ValidationResponse>("SetWHRule", ("originalCalendarDef", original), ("whRuleToUpdate", rule)).IsValid);
                client.Call("SetAppointment", ("app", booked), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));

                // Searching forward from the day before, the earliest free 30-minute block starts
                // when the booking ends, and none starts before 8:30 or ends after 10:00.
                var block = client.Call<DateSegmentRef[]>("FindFreeTimeBlock", ("duration", 30), ("calendarIDs", new[] { room.Id }), ("startDate", wednesday.AddDays(-1)), ("direction", 1));
                Assert.Equal(wednesday.AddHours(8.5), block.Min(r => r.Date));
                Assert.DoesNotContain(block, r => r.Date < wednesday.AddHours(8.5) || r.Date.AddMinutes(30) > wednesday.AddHours(10));
                // Searching by activity from the Wednesday itself also yields 8:30 as the earliest
                // start.
                var forActivity = client.Call<DateSegmentRef[]>("FindFreeTimeForActivity", ("activityID", activity.ID), ("calendarIDs", new[] { room.Id }), ("startDate", wednesday), ("direction", 1));
                Assert.Equal(wednesday.AddHours(8.5), forActivity.Min(r => r.Date));
            }
            finally
            {
                client.Call("CancelAppointment", ("AppointmentId", booked.Id), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
                client.Call<ValidationResponse>("DeleteWHRule", ("ruleid", rule.Id));
                client.Call("DeleteGlobalActivity", ("globalActivityID", activity.ID));
            }
        }

        [Fact]
        public void A_booking_into_a_taken_time_is_refused_to_a_user_who_may_not_double_book()
        {
            var admin = new JobsClient(server.Dbid, 1, "jdvorakova");
            // The administrator client stores full permissions, except double booking, for the
            // second user's login.
            var permissions = UserPermissions.GetFullPermissions();
            permissions.ForbidMultipleAppointmentsTimeSlot = true;
            admin.Call("SetUserPermissions", ("aisUserId", "psvoboda"), ("perm", permissions));
            var client = new JobsClient(server.Dbid, 2, "psvoboda");
            var calendarId = CalendarOf(client, 2);
            var day = SomeFutureDay();
            var first = NewAppointment(calendarId, day, 11, 30, "první");
            client.Call("SetAppointment", ("app", first), ("origApp", null), ("aisUserId", 2), ("compName", "TESTPC"), ("clientId", client.ClientId));

            var overlapping = NewAppointment(calendarId, day, 11, 30, "druhá");
            // Shifted by ten minutes, the second booking runs 11:10 to 11:40 and overlaps the
            // first at 11:00 to 11:30.
            overlapping.BeginTime += TimeSpan.FromMinutes(10);
            overlapping.EndTime += TimeSpan.FromMinutes(10);
            // The refusal arrives as a ServerFault whose message carries obsazen, and the booking
            // is not stored.
            var fault = Assert.Throws<ServerFault>(() => client.Call("SetAppointment", ("app", overlapping), ("origApp", null), ("aisUserId", 2), ("compName", "TESTPC"), ("clientId", client.ClientId)));

            Assert.Contains("obsazen", fault.Message);
            Assert.Null(client.Call<Appointment>("GetAppointmentById", ("appointmentId", overlapping.Id), ("aisUserId", 2)));
            client.Call("CancelAppointment", ("AppointmentId", first.Id), ("aisUserId", 2), ("compName", "TESTPC"), ("clientId", client.ClientId));
            // Restores full permissions for that login; this runs only when every assertion above
            // has passed.
            admin.Call("SetUserPermissions", ("aisUserId", "psvoboda"), ("perm", UserPermissions.GetFullPermissions()));
        }
    }
}
