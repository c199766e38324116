/*
 * Wraps an array of time segments, replacing null with an empty array, and builds a string key
 * from a date segment reference's date and calendar id.
 */
using System;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class TimeSegmentsForDateSegmentRef
    {
        /// <summary>
        /// in UTC !!!
        /// </summary>
        private readonly DateTime utcStart = DateTime.UtcNow;

        public readonly TimeSegment[] TimeSegments;

        public const string TIMESEGMENTSKEY_PREFIX = "TimeSegmentsKeyDateSegmentRef";

        public TimeSegmentsForDateSegmentRef(TimeSegment[] timeSegments)
        {
            if (timeSegments == null)
            {
                this.TimeSegments = new TimeSegment[0];
                return;
            }
            this.TimeSegments = timeSegments;
        }
        /// <summary>
        /// The key is the prefix, the date as eight digits yyyyMMdd and CalendarId formatted with
        /// "N", joined by '|'; two refs with the same date and calendar give the same key.
        /// </summary>
        public static string GetTimeSegmentsKey(DateSegmentRef dsr)
        {
            return string.Format("{0}|{1}|{2}", TIMESEGMENTSKEY_PREFIX, dsr.Date.ToString("yyyyMMdd"), dsr.CalendarId.ToString("N"));
        }

        /// <summary>
        /// Returns the count boxed as object; it is 0 only for an empty array, since the
        /// constructor never leaves TimeSegments null.
        /// </summary>
        public object Length
        {
            get
            {
                int res = 0;
                if (this.TimeSegments != null)
                    res = this.TimeSegments.Length;

                return res;
            }
        }

        /// <summary>
        /// Produces count|first|last, so an empty wrapper prints "0||".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}", this.TimeSegments != null ? this.TimeSegments.Length.ToString() : string.Empty,
                this.TimeSegments != null && this.TimeSegments.Length >0 ? this.TimeSegments[0].ToString() : string.Empty,
                this.TimeSegments != null && this.TimeSegments.Length > 0 ? this.TimeSegments[this.TimeSegments.Length-1].ToString() : string.Empty);

        }
    }
}
