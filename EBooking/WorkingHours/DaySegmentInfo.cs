/*
 * Groups a calendar, a day segment definition and a user in one record.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public class DaySegmentInfo
    {
        public Calendar Calendar { get; set; }
        public DaySegmentDef DaySegment { get; set; }
        public User User { get; set; }
    }
}
