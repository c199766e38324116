using System;
using EBooking;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The patient's age in years, months and days that the active patient's panel shows (VekObj).
    /// </summary>
    public class PatientAgeTests
    {
        [Fact]
        public void The_days_after_the_last_full_month_are_counted_in_the_month_before_the_reference_date()
        {
            var age = new VekObj();
            age.Calculate(new DateTime(2023, 5, 20), new DateTime(2023, 7, 5));

            Assert.Equal("0 roků, 1 měsíc, 15 dní", age.ToString());
        }
    }
}
