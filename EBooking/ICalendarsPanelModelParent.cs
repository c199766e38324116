/*
 * State and callbacks the calendars panel as a whole needs from its owner. The owner supplies the
 * calendar lists and the display and sort settings, and handles requests such as pinning,
 * reordering, or opening web calendar pages for a calendar id. Change notifications let the panel
 * follow changes to those lists and settings.
 */
namespace EBooking {
    public interface ICalendarsPanelModelParent : System.ComponentModel.INotifyPropertyChanged {
        cz.valvivex.com.EBooking.Calendar[] ActiveCalendars { get; }
        EbookingContract.CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType { get; set; }
        EbookingContract.CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType { get; set; }
        EbookingContract.CalendarsPanelSortTypes CalendarsPanelSortType { get; set; }
        bool CalendarsGroupsSortByName { get; }
        EbookingContract.WorkingHours.CalendarWHTimeSegment[] CalendarWHTimeSegments { get; }
        System.Guid[] ClickDocCalendars { get; }
        /// <summary>
        /// These two are nullable here but plain bool in the settings interface, so code that maps
        /// between them must decide what null becomes.
        /// </summary>
        bool? DeactivateLoggedUserCalendar { get; set; }
        bool? IsCalendarsPanelRadioMode { get; set; }
        bool IsEsPanelOpen { get; }
        cz.valvivex.com.EBooking.Calendar LoggedUserCalendar { get; }
        EBooking.MainWindowModel.MainWindowLayouts MainWindowLayout { get; }
        System.Guid[] PinnedCalendars { get; }
        cz.valvivex.com.EBooking.Calendar RequestedCalendar { get; }
        System.Guid? SingleSelectedCalendar { get; set; }
        void ClickDocWebCalOpenRequested(System.Guid calendarId);
        void ClickDocWebCalPendingAppsOpenRequested(System.Guid calendarId);
        void CloseRequestedCalendar();
        /// <summary>
        /// Takes two ids: the calendar to move, and the calendar whose current position it should
        /// take.
        /// </summary>
        void InsertCalendarAt(System.Guid calIdToInsert, System.Guid calIdOnIndex);
        void PinCalendar(cz.valvivex.com.EBooking.Calendar calendar, bool selection);
    }
}
