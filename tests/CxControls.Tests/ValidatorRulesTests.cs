/*
 * Drives the IoValidator family directly, with no control around it. ConvertToValue turns typed
 * text into a TimeSpan, DateTime, int, bool or string, or returns an IoError object instead of
 * throwing. ConvertToText formats a value back, and ConvertTextOnTheFly rewrites the text in place
 * while it is typed. A static constructor absorbs a one-time TypeLoadException before any test,
 * and the instance constructor sets cs-CZ again for each test, because xUnit builds a new instance
 * per test.
 */
using System;
using System.Globalization;
using CxControls;
using Xunit;

namespace CxControls.Tests
{
    // The validators turn short input into values the way a Czech user types them (cs-CZ culture).
    // The list-based rules (IoValidator_Enum, IoValidator_DayOfWeek, IsEnumOnly lists) cannot run here:
    // IoEnumItem holds a System.Windows.UIElement, and Mono has no PresentationCore to load it.
    public class ValidatorRulesTests
    {
        static ValidatorRulesTests()
        {
            // Mono fails the first compile of IoValidator.ConvertToValue/ConvertToText once (their enum-list
            // loop names IoEnumItem, whose UIElement field cannot be loaded without PresentationCore); later
            // calls run. Take that one failure here so that it does not land on a test.
            try { new IoValidator().ConvertToText(""); } catch (TypeLoadException) { }
            try { new IoValidator().ConvertToValue(""); } catch (TypeLoadException) { }
        }

        public ValidatorRulesTests()
        {
            CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
        }

        /// <summary>
        /// Evaluated at each use, so expected dates follow the day on which the test runs.
        /// </summary>
        private static DateTime Today => DateTime.Today;

        /// <summary>
        /// Three or four digits are read as HHMM, so 930 gives 9:30 and 1234 gives 12:34, while a
        /// colon or a dot separates the parts.
        /// </summary>
        [Theory]
        [InlineData("9", 9, 0, 0)]
        [InlineData("930", 9, 30, 0)]
        [InlineData("123", 12, 30, 0)]   // H H X: hours 12, tens of minutes 3
        [InlineData("1234", 12, 34, 0)]
        [InlineData("12:5", 12, 5, 0)]
        [InlineData("7.45", 7, 45, 0)]
        [InlineData("1:2:3", 1, 2, 3)]
        public void Time_ShortForms(string text, int h, int m, int s)
        {
            Assert.Equal(new TimeSpan(h, m, s), new IoValidator_Time().ConvertToValue(text));
        }

        /// <summary>
        /// Hour 24, minute or second 60, a sign or letters give an IoError value rather than an
        /// exception, which is why IsType is asserted.
        /// </summary>
        [Theory]
        [InlineData("2400")]
        [InlineData("25:00")]
        [InlineData("12:60")]
        [InlineData("10:00:60")]
        [InlineData("-5")]
        [InlineData("ab")]
        public void Time_OutOfRangeOrGarbage_IsError(string text)
        {
            Assert.IsType<IoError>(new IoValidator_Time().ConvertToValue(text));
        }

        [Fact]
        public void Time_EmptyMeansNow_AndFormatsHoursMinutes()
        {
            var v = new IoValidator_Time();
            var now = (TimeSpan)v.ConvertToValue("");
            // The text is empty, so the current time of day comes back; the one-minute tolerance
            // covers the clock moving between the two reads.
            Assert.True(Math.Abs((now - DateTime.Now.TimeOfDay).TotalMinutes) < 1);
            Assert.Equal("09:05", v.ConvertToText(new TimeSpan(9, 5, 0)));
        }

        [Fact]
        public void Date_ShortForms()
        {
            var v = new IoValidator_Date();
            Assert.Equal(new DateTime(Today.Year, Today.Month, 15), v.ConvertToValue("15"));
            Assert.Equal(new DateTime(Today.Year, 3, 15), v.ConvertToValue("1503"));
            Assert.Equal(new DateTime(Today.Year, 3, 15), v.ConvertToValue("15.3"));
            // A two-digit year stays in the current century: run in 2025, 2025 / 100 * 100 + 24
            // gives 2024.
            Assert.Equal(new DateTime(Today.Year / 100 * 100 + 24, 3, 15), v.ConvertToValue("150324"));
            Assert.Equal(new DateTime(Today.Year / 100 * 100 + 24, 3, 15), v.ConvertToValue("15.3.24"));
            Assert.Equal(new DateTime(2024, 3, 15), v.ConvertToValue("15032024"));
            Assert.Equal(new DateTime(2024, 3, 15), v.ConvertToValue("15.03.2024"));
            // Single letters pick a start point: d and . give today, m the first of this month, r
            // the first of January.
            Assert.Equal(Today, v.ConvertToValue("."));
            Assert.Equal(Today, v.ConvertToValue("d"));
            Assert.Equal(new DateTime(Today.Year, Today.Month, 1), v.ConvertToValue("m"));
            Assert.Equal(new DateTime(Today.Year, 1, 1), v.ConvertToValue("r"));
            Assert.Equal("15.03.2024", v.ConvertToText(new DateTime(2024, 3, 15)));
        }

        [Fact]
        public void Date_RelativeForms_CountFromToday_OrFromTheTypedDate()
        {
            var v = new IoValidator_Date();
            Assert.Equal(Today.AddDays(7), v.ConvertToValue("+7"));
            Assert.Equal(Today.AddDays(-1), v.ConvertToValue("-1"));
            // with a unit the result is a date as well (no time of day)
            Assert.Equal(Today.AddDays(7), v.ConvertToValue("+7d"));
            // Here t counts weeks, so 2t is 14 days.
            Assert.Equal(Today.AddDays(14), v.ConvertToValue("2t"));
            Assert.Equal(Today.AddMonths(3), v.ConvertToValue("3m"));
            Assert.Equal(Today.AddYears(-1), v.ConvertToValue("-1r"));
            Assert.Equal(new DateTime(2024, 4, 15), v.ConvertToValue("15.03.2024+1m"));
            // A typed date followed by an offset counts from that date: 15 March 2024 minus three
            // weeks (21 days) crosses the leap day, 29 February, and lands on 23 February.
            Assert.Equal(new DateTime(2024, 2, 23), v.ConvertToValue("15032024-3w"));
        }

        /// <summary>
        /// April has no 31st, February 2024 has no 30th, and day 0 and month 13 do not exist.
        /// </summary>
        [Theory]
        [InlineData("31.4")]
        [InlineData("30.2.2024")]
        [InlineData("0")]
        [InlineData("1.13")]
        [InlineData("xyz")]
        public void Date_ImpossibleOrGarbage_IsError(string text)
        {
            Assert.IsType<IoError>(new IoValidator_Date().ConvertToValue(text));
        }

        [Fact]
        public void DateNullable_EmptyIsNoDate_OtherwiseLikeDate()
        {
            var v = new IoValidator_Date_nullable();
            // Empty text gives null here instead of the current date, and null is written back as
            // an empty string.
            Assert.Null(v.ConvertToValue(""));
            Assert.Equal(Today, v.ConvertToValue("."));
            Assert.Equal(Today.AddDays(-2), v.ConvertToValue("-2"));
            Assert.Equal(new DateTime(2024, 3, 15), v.ConvertToValue("15.3.2024"));
            Assert.IsType<IoError>(v.ConvertToValue("31.4"));
            Assert.Equal("", v.ConvertToText(null));
        }

        [Theory]
        [InlineData("45", 0, 45)]
        [InlineData("90", 1, 30)]    // up to two digits are minutes
        [InlineData("130", 1, 30)]   // three or four digits are HHMM
        [InlineData("1:30", 1, 30)]
        public void Span_ShortForms(string text, int h, int m)
        {
            Assert.Equal(new TimeSpan(h, m, 0), new IoValidator_Span().ConvertToValue(text));
        }

        /// <summary>
        /// Span refuses 2400 and 24:00:00, yet the two-part 100:30 further down is accepted as a
        /// length.
        /// </summary>
        [Theory]
        [InlineData("2400")]
        [InlineData("1:x")]
        [InlineData("24:00:00")]
        public void Span_Garbage_IsError(string text)
        {
            Assert.IsType<IoError>(new IoValidator_Span().ConvertToValue(text));
        }

        [Fact]
        public void Integer_ParsesOrFails()
        {
            var v = new IoValidator_Integer();
            // Surrounding spaces are ignored. 99999999999 is beyond the int range and fails like
            // letters do. A long given to ConvertToText is not formatted and yields ???.
            Assert.Equal(42, v.ConvertToValue(" 42 "));
            Assert.Equal(-3, v.ConvertToValue("-3"));
            Assert.IsType<IoError>(v.ConvertToValue("4x"));
            Assert.IsType<IoError>(v.ConvertToValue("99999999999"));
            Assert.Equal("7", v.ConvertToText(7));
            Assert.Equal("???", v.ConvertToText(7L));
        }

        [Fact]
        public void Bool_AnoNe_AndSpaceToggles()
        {
            var v = new IoValidator_Bool();
            string t = "ano";
            // A recognised word returns the bool and replaces the typed text with its one-letter
            // form, so ano becomes A.
            Assert.Equal(true, v.ConvertTextOnTheFly(ref t));
            Assert.Equal("A", t);
            t = "n";
            Assert.Equal(false, v.ConvertTextOnTheFly(ref t));
            t = " ";
            // A space flips the current value passed as the second argument: false becomes true
            // (text A), and true becomes false.
            Assert.Equal(true, v.ConvertTextOnTheFly(ref t, false));
            Assert.Equal("A", t);
            t = " ";
            Assert.Equal(false, v.ConvertTextOnTheFly(ref t, true));
            t = "x";
            Assert.IsType<IoError>(v.ConvertTextOnTheFly(ref t));
            Assert.Equal(false, v.ConvertToValue(""));
            Assert.Equal(true, v.ConvertToValue("Ano"));
            Assert.Equal("Ne", v.ConvertToText(false));
        }

        [Fact]
        public void Name_CapitalisesWordsWhileTyping_KeepsTrailingSpace()
        {
            var v = new IoValidator_Name();
            string t = "nováková JANA";
            // While typing, no value is returned; each word gets a capital first letter and lower
            // case after it.
            Assert.Null(v.ConvertTextOnTheFly(ref t));
            Assert.Equal("Nováková Jana", t);
            t = "novák ";
            // The trailing space survives, so the next word can be typed after it.
            v.ConvertTextOnTheFly(ref t);
            Assert.Equal("Novák ", t);
            Assert.Equal("x", v.ConvertToValue("x"));
        }

        [Fact]
        public void AppDuration_LimitsByWorkingHoursOverlapAndMidnight()
        {
            var v = new IoValidator_AppDuration
            {
                MaxDurationToEndOfWorkingHours = 60,
                MaxDurationToOverlap = 90,
                MaxDurationToMidnight = 120,
            };
            string t = "30";
            // The second argument is the previous value. 30 minutes is within all three limits, so
            // the number comes back and ErrMessage is empty.
            Assert.Equal(30, v.ConvertTextOnTheFly(ref t, 15));
            Assert.Equal("", v.ErrMessage);

            t = "70";
            // 70 passes the overlap (90) and midnight (120) limits but not the working hours (60).
            // An IoError comes back, yet ValidatorValue still holds 70.
            Assert.IsType<IoError>(v.ConvertTextOnTheFly(ref t, 30));
            Assert.Equal("Objednávka neleží v pracovní době!", v.ErrMessage);
            Assert.Equal(70, v.ValidatorValue);

            t = "100";
            v.ConvertTextOnTheFly(ref t, 30);
            // 100 exceeds both 60 and 90, and the overlap message is the one reported.
            Assert.Equal("Přesah do další objednávky!", v.ErrMessage);

            t = "150";
            // 150 exceeds all three limits; the midnight message wins, and both the text and
            // ValidatorValue are cut to 120.
            Assert.IsType<IoError>(v.ConvertTextOnTheFly(ref t, 30));
            Assert.Equal("Objednávka zasahuje do dalšího dne!", v.ErrMessage);
            Assert.Equal("120", t);   // cut to midnight
            Assert.Equal(120, v.ValidatorValue);

            t = "abc";
            // Unreadable text yields null, and the text is reset to the previous value, 45 here.
            Assert.Null(v.ConvertTextOnTheFly(ref t, 45));
            Assert.Equal("45", t);    // the previous value comes back
        }

        [Fact]
        public void Base_EmptyText_RequiredOrNullable()
        {
            var req = new IoValidator_Text() { IsRequired = true };
            Assert.IsType<IoError>(req.ConvertToValue(""));
            Assert.Equal("", new IoValidator_Text().ConvertToValue(""));
            // Built with true, the base validator gives null for empty text even with IsRequired
            // set, whereas the required text validator gives an IoError.
            Assert.Null(new IoValidator(true) { IsRequired = true }.ConvertToValue(""));
        }

        [Fact]
        public void Time_FourDigitsWithLeadingZero_AreHoursAndMinutes()
        {
            // Four digits stay HHMM even with a leading zero: 0005 is 0:05.
            Assert.Equal(new TimeSpan(0, 5, 0), new IoValidator_Time().ConvertToValue("0005"));
        }

        [Fact]
        public void Span_HundredHoursOrMore_KeepsTheHours()
        {
            // Hours are not folded into days: 100:30 is 100 hours and 30 minutes.
            Assert.Equal(new TimeSpan(100, 30, 0), new IoValidator_Span().ConvertToValue("100:30"));
        }

        [Fact]
        public void AppDuration_GarbageWithNoPreviousValue_IsNoValue()
        {
            string t = "abc";
            Assert.Null(new IoValidator_AppDuration().ConvertTextOnTheFly(ref t));
        }
    }
}
