/*
 * Extension methods on strings and dates the views and models use: search text without diacritics and the
 * Czech calendar facts of a date (weekend, name day, public holiday, week number, name of the weekday).
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EBooking
{
    public static class StringDateExtensions
    {
        private static readonly string[] czechDayNames = { "neděle", "pondělí", "úterý", "středa", "čtvrtek", "pátek", "sobota" };

        public static string RemoveDiacritics(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var decomposed = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            foreach (char c in decomposed.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark))
            {
                sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static bool IsWeekendDay(this DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        public static string NameDay(this DateTime date) => CxLibrary.DateTimeEx.NameDay(date, null);

        public static string NationalDay(this DateTime date) => CxLibrary.DateTimeEx.NationalDay(date, null);

        public static string GetDateOfWeekCzech(this DateTime date) => czechDayNames[(int)date.DayOfWeek];
    }
}
