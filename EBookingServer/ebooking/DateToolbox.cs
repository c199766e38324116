/*
 * Computes ISO 8601 week numbers and their parity.
 */
using System;

namespace EBooking
{
    public class DateToolbox
    {
        /// <summary>
        /// Get week using ISO 8601
        /// </summary>
        /// <param name="fromDate"></param>
        /// <returns></returns>
        public static int getWeekNumber(DateTime fromDate)
        {
            DateTime beginOfYear = fromDate.AddDays(-fromDate.Day + 1).AddMonths(-fromDate.Month + 1);
            DateTime endOfYear = beginOfYear.AddYears(1).AddDays(-1);
            // Offset indexed by 1 January's weekday (Sunday=0). Example: 1 January on a Friday
            // gives (0+4)/7 = 0, so early January falls into the previous year's last week.
            int[] starts = { 6, 7, 8, 9, 10, 4, 5 };

            int WeekNumber = (fromDate.Subtract(beginOfYear).Days + starts[(int)beginOfYear.DayOfWeek]) / 7;

            switch (WeekNumber)
            {
                case 0:
                    // Recomputes from 31 December of the previous year.
                    return getWeekNumber(beginOfYear.AddDays(-1));
                case 53:
                    // Sunday through Wednesday compare below Thursday, so in those cases week 53
                    // becomes week 1.
                    if (endOfYear.DayOfWeek < DayOfWeek.Thursday)
                        return 1;
                    return WeekNumber;
                default:
                    return WeekNumber;
            }
        }
        public static Boolean isWeekParit(DateTime date)
        {
            return getWeekNumber(date) % 2 == 0 ? true : false;
        }
    }
}
