/*
 * Checks rules of the shared contract library, each test on its own inputs and with no server:
 * working days and Easter, free time between appointments, patient data parsed from a booking
 * note, change strings, birth numbers, conversion of an agenda appointment and of database rows,
 * default settings and a print presenter.
 */
using System;
using System.Linq;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using Xunit;

namespace Contract.Tests
{
    public class ContractRulesTests
    {
        [Fact]
        public void IsWorkingDay_knows_weekends_fixed_holidays_and_the_moving_Easter()
        {
            // A Tuesday that follows Easter Monday is an ordinary working day.
            Assert.True(HolidayHelper.IsWorkingDay(new DateTime(2025, 4, 22)));
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2025, 4, 19)));   // Saturday
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2025, 12, 24)));  // fixed holiday
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2025, 4, 21)));   // Easter Monday 2025
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2024, 3, 29)));   // Good Friday 2024
            // GetEasterDate returns the month and day of Easter Sunday as four digits.
            Assert.Equal("0401", HolidayHelper.GetEasterDate(2024));
        }

        /// <summary>
        /// Only begin and end are set, given in minutes after midnight.
        /// </summary>
        private static Appointment App(int fromMin, int toMin)
        {
            return new Appointment { BeginTime = TimeSpan.FromMinutes(fromMin), EndTime = TimeSpan.FromMinutes(toMin) };
        }

        [Fact]
        public void Free_time_merges_overlapping_appointments_and_skips_gaps_shorter_than_the_duration()
        {
            var apps = new[] { App(480, 540), App(530, 600), App(620, 640) };   // 8:00-9:00, 8:50-10:00, 10:20-10:40
            // Window 7:00 to 12:00 with a 30-minute minimum: the first two appointments merge into
            // 8:00 to 10:00; gaps are 7:00 to 8:00 (60 minutes, kept), 10:00 to 10:20 (20,
            // skipped) and 10:40 to 12:00 (80, kept).
            var gaps = TimeSegmentHelper.GetHightlightFreeTime(30, apps, TimeSpan.FromHours(7), TimeSpan.FromHours(12)).ToArray();

            Assert.Equal(new[]
            {
                Tuple.Create(TimeSpan.FromHours(7), TimeSpan.FromHours(8)),
                Tuple.Create(TimeSpan.FromMinutes(640), TimeSpan.FromHours(12)),
            }, gaps);
        }

        [Fact]
        public void Ebooking_note_of_a_web_request_yields_the_patient()
        {
            var app = new Appointment
            {
                Id = Guid.NewGuid(),
                Source = AppointmentSource.ClickDoc,
                Note = "PACIENT: Novák Jan Petr (nar. 01.02.1980, muž)\r\nmobil: +420 777 123 456\r\nRC: 800201/1234\r\njan@example.cz",
            };

            // The wrapper reads the patient's data from the note's lines because the appointment
            // came from a web booking source.
            var p = new AppToPatientWrapper(app);

            Assert.Equal("Novák", p.SureName);
            // The first word of the name is the surname and the rest of it is the forename.
            Assert.Equal("Jan Petr", p.ForeName);
            Assert.Equal("01.02.1980", p.Birth);
            Assert.Equal("+420 777 123 456", p.Phone);
            Assert.Equal("800201/1234", p.Rc);
            Assert.Equal("jan@example.cz", p.Email);
        }

        [Fact]
        public void A_changed_note_containing_an_equals_sign_is_read_back_whole()
        {
            var app = new Appointment { Id = Guid.NewGuid(), Note = "Kontrola" };

            // Only the first equals sign splits name from value, so the later one stays inside the
            // note.
            new AppointmentChangeManager(app, new Calendar[0], new Category[0]).GetChanges(new[] { "Note=TK 120/80, puls=72" }, ActionType.Modify);

            Assert.Equal("TK 120/80, puls=72", app.Note);
        }

        [Fact]
        public void A_nine_digit_birth_number_is_of_the_last_century()
        {
            // Six date digits plus a three-digit suffix mark a birth number of the last century,
            // so year 25 becomes 1925.
            Assert.True(CxLibrary.Patient.TryGetBirthdayFromRc("250612/123", out var birthDay));
            Assert.Equal(new DateTime(1925, 6, 12), birthDay);
        }

        [Fact]
        public void A_ClickDoc_appointment_without_an_end_time_is_still_converted()
        {
            var agenda = Guid.NewGuid();
            var doc = new System.Xml.XmlDocument();
            // The XML has a start time and a date but no end_time element.
            doc.LoadXml("<appointment><start_time>2025-04-22T10:00:00+02:00</start_time><date>2025-04-22</date></appointment>");

            var app = new EBooking.ClickDoc.ClickDocAgendaAppointment(agenda, doc.DocumentElement).ToAppointment(new ClickDocActivityDef[0], AppointmentSource.ClickDoc);

            Assert.Equal(agenda, app.CalendarId);
        }

        [Fact]
        public void An_appointment_read_with_an_empty_eservices_row_keeps_the_other_rows()
        {
            var rec = new Appointment { Id = Guid.NewGuid(), CalendarId = Guid.NewGuid(), Date = new DateTime(2025, 4, 22), BeginTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(9), Duration = 60 }.CreateDbRecord(true);

            // One eservices row is XML and the other an empty string; the empty row is skipped and
            // the XML row kept.
            var app = new Appointment(rec, new object[0, 6], new object[,] { { "<appointment><appointmentstatus>accepted</appointmentstatus></appointment>" }, { "" } });

            Assert.Equal("accepted", Assert.Single(app.EsAppointments).InnerText);
        }

        [Fact]
        public void ClickDoc_settings_left_empty_keep_their_defaults()
        {
            // Empty values leave the defaults: period 10, limit 1000 and automatic matching on.
            var info = new ClickDocInfo(new[] { new ClickDocInfoItem("gpl_partperiod", ""), new ClickDocInfoItem("gpl_partlimit", ""), new ClickDocInfoItem("apppat_automatch_on", "") }, "inst");

            Assert.Equal(10, info.Gpl_partperiod);
            Assert.Equal(1000, info.Gpl_partlimit);
            Assert.True(info.AppPat_automatch_on);
        }

        [Fact]
        public void A_print_presenter_of_a_cancelled_appointment_is_cancelled_and_prints_as_text()
        {
            var app = new Appointment { Id = Guid.NewGuid(), CalendarId = Guid.NewGuid(), Date = new DateTime(2025, 4, 22), BeginTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(9), Label = "Kontrola", Canceled = true };

            // A cancelled appointment's presenter keeps its cancelled state and still prints its
            // label.
            var presenter = new AppointmentPrintPresenter(app, null, "Ordinace");

            Assert.True(presenter.Canceled);
            Assert.Contains("Kontrola", presenter.ToString());
        }
    }
}
