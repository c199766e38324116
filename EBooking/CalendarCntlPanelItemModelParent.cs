using System.Globalization;
using CalendarCntlTypes;

namespace EBooking
{
    using valvivex.lib.service;
    using CalendarCntl.Contract;
    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using static EBooking.MainWindowModel;
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;

    /// <summary> Calendar Matrix Model Parent interface</summary>
    public interface ICalMatrixModelParent : INotifyPropertyChanged
    {
        double ActualHeight { get; }

        int CalendarsPanelItemModelsCount { get; }

        int? CalMatrixCount { get; set; }

        IDateTimeSegmentRef CurrentCursorRef { get; }

        DisplayRangeTypeEx DisplayRangeEx { get; }

        DateTime FirstDayForDisplayRange { get; }

        /// <summary> The invalidated date segment refs. </summary>
        IObservable<DateSegmentRef[]> InvalidatedDateSegmentRefs { get; }

        IObservable<DateTime[]> InvalidatedDayNotesObserver { get; }

        bool IsEsPanelOpen { get; }

        Guid[] PinnedCalendars { get; }

        /// <summary> The calendar control move cursor date. </summary>
        /// <param name="date"> The date. </param>
        void CalendarControlMoveCursorDate(DateTime date);

        /// <summary> Fetch appointments and time segments.</summary>
        /// <param name="dateSegmentRef"> The date segment ref. </param>
        /// <returns> The result dispatcher operation of <see cref="AppointmentsAndTimeSegments" />.</returns>
        IObservable<AppointmentsAndTimeSegments> FetchAppointmentsAndTimeSegments(DateSegmentRef[] dateSegmentRef);

        /// <summary> Fetches day notes</summary>
        /// <param name="dateSegmentRef"> The selected date segment ref </param>
        /// <returns> The result dispatcher operation of <see cref="DayNote" /> array. </returns>
        IObservable<DayNote[]> FetchDayNotes(DateSegmentRef[] dateSegmentRef);

        /// <summary> Gets the day note by dates.</summary>
        /// <param name="days"> The days. </param>
        /// <returns> .</returns>
        IObservable<DayNote[]> GetDayNoteByDatesObservable(DateTime[] days);
    }

    public interface ICalendarControlSnapshot
    {
        double AnimationScrollTime { get; }

        OrientationSwitchItemType CalendarControlOrientation { get; }

        int? CellsPerHour { get; }

        DisplayRangeTypeEx DisplayRangeEx { get; }

        bool? DontViewAppInCalendarCenter { get; }

        bool? DontViewCurrentTime { get; }

        bool EventIcons { get; }

        bool GroupByCalen { get; }

        bool? HighLightingEnabled { get; }

        Calendar[] SelCalens { get; }

        int? StyleTextSize { get; }

        int? ViewHourMax { get; }

        int? ViewHourMin { get; }

        TimeSpan? ViewTopTime { get; }
    }

    /// <summary> Common configuration for one day view </summary>
    public interface ICalendarControlCommandParent : ICalendarControlSnapshot
    {
        double AnimationDropTime { get; }

        int? HoursPerView { get; }

        bool? Overlap { get; }

        bool? WorkingTimeOnly { get; }
    }
}
