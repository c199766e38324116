/*
 * Contract for the calendar matrix control. It covers the collapse state, observables for the
 * calendar count and the visible dates, and calls to lay out dates, set or read the calendar
 * count, and set or reset workload and day-note marks for given dates.
 */
namespace EBooking {
    public interface IMatrixControl {
        bool CalMatrixCollapsed { get; set; }
        System.IObservable<int> CalMatrixCountObservable { get; }
        System.Collections.Generic.IEnumerable<System.DateTime> VisibleDates { get; }
        System.IObservable<object> VisibleDatesObservable { get; }
        void ArrangeCalenMatrix(System.DateTime dateTime, System.Collections.Generic.List<System.DateTime> list);
        int GetCountOfVisibleCalendars();
        void ResetWorkload(System.Collections.Generic.List<System.DateTime> dates);
        void ResetWorkloadDayNote(System.Collections.Generic.List<System.DateTime> dates);
        void SetCountOfCalendars(int calendarCount);
        /// <summary>
        /// Workloads are set from segments, while the two reset calls take plain date lists.
        /// </summary>
        void SetWorkload(System.Collections.Generic.IEnumerable<CalendarCntlTypes.WorkLoadSegment> workLoads);
    }
}
