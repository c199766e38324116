/*
 * Computes Czech public holidays and checks days against them and against calendar exceptions.
 * GenerateHolidaysForYear returns a dictionary keyed by "MMdd" text, mixing fixed dates with Good
 * Friday and Easter Monday worked out from the year. IsWorkingDay rejects weekends and then looks
 * the day up in that dictionary. The appointment-based checks instead look for WhException entries
 * on the requested date, or for a day-long entry whose activity contains "Dovolená".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;

namespace EbookingContract
{
    public static class HolidayHelper
    {
        public static Dictionary<string, string> GenerateHolidaysForYear(int currYear)
        {
            // Keys are "MMdd". The two movable dates fall in March or April, where no fixed key
            // lies, so the initializer's Add never meets a duplicate key, which would throw.
            Dictionary<string, string> fixedHolidays = new Dictionary<string, string>{
                { "0101", "Den obnovy českého státu (1993) + Nový rok" },                
                { "0501", "Svátek práce" },
                { "0508", "Den osvobození (1945)" },
                { "0705", "Den slovanských věrozvěstů - Cyrila a Metoděje (863)" },
                { "0706", "Den upálení mistra Jana Husa (1415)" },
                { "0928", "Den české státnosti" },
                { "1028", "Den vzniku československého státu (1918)" },
                { "1117", "Mezinárodní den studentstva a den boje za svobodu a demokracii" },
                { "1224", "Štědrý den" },
                { "1225", "1. svátek vánoční" },
                { "1226", "2. svátek vánoční" },
                { GetEasterDate(currYear), "Velikonoční pondělí"}, // Easter Monday
                { GetGoodFridayDate(currYear), "Velký pátek"} // Good Friday
            };

            return fixedHolidays;
        }

        public static string GetEasterDate(int year)
        {
            // Returns the Easter Monday date as "MMdd"; for example, month 4 and day 1 give
            // "0401".
            var easter = GetEasterMonday(year);
            return String.Format("{0:00}{1:00}", easter.Month, easter.Day);
        }

        public static string GetGoodFridayDate(int year)
        {
            var easter = GetEasterMonday(year);
            // Good Friday is three days before Easter Monday.
            var goodFriday = easter.AddDays(-3);
            return String.Format("{0:00}{1:00}", goodFriday.Month, goodFriday.Day);
        }

        /// <summary>
        /// Computes Easter Sunday with integer arithmetic and returns the following day. f lies
        /// between -6 and 29, so g is 3 (March) when f &lt; 4 and 4 (April) otherwise. h is f + 28
        /// as a March day, or f - 3 as an April day, because 31 * (g / 4) subtracts March's 31 days
        /// only when g is 4. For example, f = 3 gives g = 3 and h = 31, and f = 4 gives g = 4 and h
        /// = 1.
        /// </summary>
        private static DateTime GetEasterMonday(int year)
        {
            // will return Date of Easter Monday            
            int a = year % 19;
            int b = year / 100;
            int c = (b - b / 4 - (8 * b + 13) / 25 + 19 * a + 15) % 30;
            int d = c - c / 28 * (1 - c / 28 * (29 / (c + 1)) * ((21 - a) / 11));
            int e = (year + year / 4 + d + 2 - b + b / 4) % 7;
            int f = d - e;

            int g = 3 + (f + 40) / 44;
            int h = f + 28 - 31 * (g / 4);

            var easter = new DateTime(year, g, h, 0, 0, 0, 0);
            return easter.AddDays(1);
        }
        /// <summary>
        /// Find out if the day has been marked as holiday
        /// </summary>
        /// <param name="appointments"></param>
        /// <param name="dateRq"></param>
        /// <returns></returns>
        public static bool IsPartDayHoliday(IEnumerable<CalendarCntl.Contract.IAppointment> appointments, CalendarCntl.Contract.IDateSegmentRef dateRq)
        {
            var result = false;
            // True when any appointment on the requested date has source WhException, whatever its
            // length, so whole-day exceptions count here too.
            var holidayIsNotWholeDay = appointments.Where(x => x.Date == dateRq.Date && x.Source == AppointmentSource.WhException).ToArray();
            if (holidayIsNotWholeDay != null && holidayIsNotWholeDay.Length > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Find out if the day has been marked as holiday
        /// </summary>
        /// <param name="appointments"></param>
        /// <param name="dateRq"></param>
        /// <returns></returns>
        public static bool IsWholeDayHoliday(IEnumerable<CalendarCntl.Contract.IAppointment> appointments,
                                             CalendarCntl.Contract.IDateSegmentRef dateRq)
        {
            var result = false;
            // An exception counts as whole-day when Duration equals 1439 or when EndTime minus
            // BeginTime is exactly 86399 seconds, one second short of 24 hours.
            var holidayIsWholeDay = appointments.Where(x => x.Date == dateRq.Date && x.Source == AppointmentSource.WhException && (x.Duration == 1439 || (x.EndTime - x.BeginTime).TotalSeconds == 86399)).ToArray();
            if (holidayIsWholeDay != null && holidayIsWholeDay.Length > 0)
            {
                result = true;
            }

            return result;
        }

        public static bool IsWholeDayHoliday(CalendarCntl.Contract.IAppointment appointment)
        {
            // The added minute lets an entry from 00:00 to 23:59 reach exactly one day, and .Days
            // == 1 accepts totals from one day up to just under two. The activity must also
            // contain "Dovolená" somewhere, ignoring case. Regex.IsMatch throws on a null
            // Activity.
            return (appointment.EndTime - appointment.BeginTime + new TimeSpan(0, 1, 0)).Days == 1 && System.Text.RegularExpressions.Regex.IsMatch(appointment.Activity, "Dovolená", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public static bool IsWorkingDay(DateTime dateTime)
        {
            bool result = true;
            // Saturday and Sunday are never working days. Other days are looked up by their "MMdd"
            // key, so the first of May, "0501", is not a working day.
            switch (dateTime.DayOfWeek)
            { 
                case DayOfWeek.Saturday:
                case DayOfWeek.Sunday:
                    result = false;
                    break;
                default:
                    // The dictionary, including the Easter computation, is rebuilt on every call.
                    var currHolydays = GenerateHolidaysForYear(dateTime.Year);
                    var day = String.Format("{0:MMdd}", dateTime);
                    result = !currHolydays.ContainsKey(day);
                    break;
            }

            return result;
        }        
    }
}
