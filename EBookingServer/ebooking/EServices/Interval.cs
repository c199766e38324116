/*
 * Expands one time-segment definition into the dates it falls on within the half-open window
 * [from, until). The constructor computes the dates once and stores them, and the remaining
 * properties read through to the stored definition. GetDataSegmentRefs then pairs each date with
 * the definition's calendar id.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EBooking.EServices
{
    public class Interval
    {
        public readonly DateTime[] Dates;
        public readonly DateTime from;
        public readonly DateTime until;
        private TimeSegmentDefInfo tsdi;

        public Interval(TimeSegmentDefInfo tsdi, DateTime from, DateTime until)
        {
            this.tsdi = tsdi;

            this.Dates = GenerateDates(tsdi.repeatPeriod, tsdi.startDate, tsdi.calendarId, tsdi.dayType, from, until);
            this.from = from;
            this.until = until;
        }
        public Guid calendarId { get => this.tsdi.calendarId; }

        public DayOfWeek dayType => this.tsdi.dayType;

        public RepeatPeriod repeatPeriod => this.tsdi.repeatPeriod;

        public Guid TimeSegmentId { get => this.tsdi.TimeSegmentId; }

        /// <summary>
        /// Throws when from is after until, and from equal to until yields an empty array. A None
        /// segment yields startDate only if it lies in [from, until), and otherwise falls through
        /// to the empty array. Odd and Even keep only the weekly dates that DateToolbox.isWeekParit
        /// rejects or accepts.
        /// </summary>
        public static DateTime[] GenerateDates(RepeatPeriod repeatPeriod, DateTime startDate, Guid calendarId, DayOfWeek dayType, DateTime from, DateTime until)
        {
            if (from > until)
            {
                throw new ArgumentException("Parametr until musí být větší než from!", nameof(until));
            }
            switch (repeatPeriod)
            {
                case RepeatPeriod.None:
                    if (startDate < until && from <= startDate)
                        return new[] { startDate };
                    break;
                case RepeatPeriod.Weekly:
                    return generateWeekDays(from, startDate, dayType, until, (d) => true);
                case RepeatPeriod.Odd:
                    return generateWeekDays(from, startDate, dayType, until, (d) => !EBooking.DateToolbox.isWeekParit(d));
                case RepeatPeriod.Even:
                    return generateWeekDays(from, startDate, dayType, until, (d) => EBooking.DateToolbox.isWeekParit(d));
                default:
                    throw new ArgumentException($"neznamy RepeatPeriod", nameof(repeatPeriod));
            }
            return new DateTime[0];
        }

        public DateSegmentRef[] GetDataSegmentRefs()
        {
            var ranges = new Queue<DateSegmentRef>();

            foreach (var date in Dates)
            {
                DateSegmentRef range = new DateSegmentRef();
                range.CalendarId = this.calendarId;
                range.Date = date;
                ranges.Enqueue(range);
            }

            return ranges.ToArray();
        }

        /// <summary>
        /// Starts at the later of startDate and from, moves forward to the first dayType, then
        /// steps 7 days at a time while still before stopDate. For example, start on a Wednesday
        /// with dayType Friday and stopDate 17 days later: start moves to day 2, days 2, 9 and 16
        /// are tested, and day 23 is past stop. AddDays keeps the time of day, so stopDate is
        /// compared including the time.
        /// </summary>
        private static DateTime[] generateWeekDays(DateTime from, DateTime startDate, DayOfWeek dayType, DateTime stopDate, Predicate<DateTime> include)
        {
            var result = new Queue<DateTime>();
            DateTime start = startDate > from ? startDate : from;

            // If no dayType day occurs before stopDate, the loop ends at stopDate and the result
            // is empty.
            while (start.DayOfWeek != dayType && start < stopDate)
            {
                start = start.AddDays(1);
            }

            if (start < stopDate)
            {
                for (; start < stopDate; start = start.AddDays(7))
                {
                    if (include(start))
                    {
                        result.Enqueue(start);
                    }
                }
            }
            return result.ToArray();
        }

    }
}
