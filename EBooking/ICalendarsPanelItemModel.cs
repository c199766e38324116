/*
 * Read-only panel state that one calendars-panel item reads, plus three calls back to its owner.
 * Change notifications let an item follow shared state such as the focused item, the search string
 * or the text size.
 */
namespace EBooking {
    public interface ICalendarsPanelItemModel : System.ComponentModel.INotifyPropertyChanged {
        EbookingContract.WorkingHours.CalendarWHTimeSegment[] CalendarWHTimeSegments { get; }
        System.Guid[] CheckedCalendars { get; }
        System.Guid[] ClickDocCalendars { get; }
        System.Guid[] ClickDocCalendarsWithPendingPreApps { get; }
        bool DeactivateLoggedUserCalendar { get; }
        cz.valvivex.com.EBooking.TimeSegmentFace[] FilterByTimeSegmentColor { get; }
        /// <summary>
        /// Typed as the concrete CalendarsPanelItemModel rather than an interface, so an
        /// implementer must return that class.
        /// </summary>
        EBooking.CalendarsPanelItemModel FocusedItem { get; }
        bool IsCalendarsPanelRadioMode { get; }
        bool IsFocused { get; }
        EbookingContract.CalendarsPanelTextSizeTypes TextSizeType { get; }
        EbookingContract.CalendarsPanelDisplNameTypes DisplNameType { get; }
        bool IsScrollBarVisible { get; }
        cz.valvivex.com.EBooking.Calendar LoggedUserCalendar { get; }
        EBooking.MainWindowModel.MainWindowLayouts MainWindowLayout { get; }
        cz.valvivex.com.EBooking.Calendar RequestedCalendar { get; }
        string SearchString { get; }
        void CloseRequestedCalendar();
        cz.valvivex.com.EBooking.Calendar GetCalendarById(System.Guid calendarId);
        /// <summary>
        /// Takes a calendar and a selection flag; this contract does not fix what the flag does.
        /// </summary>
        void PinCalendar(cz.valvivex.com.EBooking.Calendar calendar, bool selection);
    }
}
