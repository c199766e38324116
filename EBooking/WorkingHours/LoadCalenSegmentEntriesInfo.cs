/*
 * Bundles the appointments, date-segment references and time segments loaded for a calendar,
 * tagged with a request Guid.
 */
using System;
using System.Collections.Generic;
using CalendarCntl.Contract;

namespace EBooking.WorkingHours
{
    public class LoadCalenSegmentEntriesInfo
    {
        #region Fields
        public IEnumerable<IAppointment> Appointments;

        public IEnumerable<IDateSegmentRef> Daterefs;

        public Guid Request;

        public IEnumerable<ITimeSegment> Timesegments;
        #endregion
        public LoadCalenSegmentEntriesInfo()
        {
        }
    }
}
