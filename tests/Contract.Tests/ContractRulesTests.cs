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
            Assert.True(HolidayHelper.IsWorkingDay(new DateTime(2025, 4, 22)));
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2025, 4, 19)));   // Saturday
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2025, 12, 24)));  // fixed holiday
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2025, 4, 21)));   // Easter Monday 2025
            Assert.False(HolidayHelper.IsWorkingDay(new DateTime(2024, 3, 29)));   // Good Friday 2024
            Assert.Equal("0401", HolidayHelper.GetEasterDate(2024));
        }

        private static Appointment App(int fromMin, int toMin)
        {
            return new Appointment { BeginTime = TimeSpan.FromMinutes(fromMin), EndTime = TimeSpan.FromMinutes(toMin) };
        }

        [Fact]
        public void Free_time_merges_overlapping_appointments_and_skips_gaps_shorter_than_the_duration()
        {
            var apps = new[] { App(480, 540), App(530, 600), App(620, 640) };   // 8:00-9:00, 8:50-10:00, 10:20-10:40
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

            var p = new AppToPatientWrapper(app);

            Assert.Equal("Novák", p.SureName);
            Assert.Equal("Jan Petr", p.ForeName);
            Assert.Equal("01.02.1980", p.Birth);
            Assert.Equal("+420 777 123 456", p.Phone);
            Assert.Equal("800201/1234", p.Rc);
            Assert.Equal("jan@example.cz", p.Email);
        }
    }
}
