using System;

namespace CalendarCntl
{
    /// <summary>
    /// Smer casove osy: Horizontal = dny ve sloupcich, hodiny shora dolu; Vertical = dny v radcich, hodiny zleva doprava
    /// </summary>
    public enum CalendarOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Seskupeni datovych segmentu: jen datum, podle data (kalendare jednoho dne vedle sebe), podle skupiny (kalendare)
    /// </summary>
    public enum DateSegmentGrouping
    {
        DateOnly,
        ByDate,
        ByGroup
    }

    /// <summary>
    /// Rozsah zobrazeni, podle nehoz se zkracuji texty hlavicek
    /// </summary>
    public enum ViewDateStyle
    {
        Day,
        Week,
        Month
    }

    /// <summary>
    /// Pravidla pro pusteni schuzky: jen do pracovni doby, s prekryvem, za sebou
    /// </summary>
    [Flags]
    public enum AppointmentDropStyle
    {
        None = 0,
        WorkingTimeOnly = 1,
        Overlaped = 2,
        Serial = 4,

        ByMouseWithoutOverlap = None,
        ByMouseWithOverlap = Overlaped,
        SnapToWorkingTimeWithoutOverlap = WorkingTimeOnly,
        SnapToWorkingTimeWithOverlap = WorkingTimeOnly | Overlaped
    }
}
