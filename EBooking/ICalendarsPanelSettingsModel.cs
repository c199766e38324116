/*
 * Read-write calendars-panel settings: text size, name display, sort order and two flags. Nothing
 * here announces a change.
 */
namespace EBooking {
    public interface ICalendarsPanelSettingsModel {
        EbookingContract.CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType { get; set; }
        EbookingContract.CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType { get; set; }
        EbookingContract.CalendarsPanelSortTypes CalendarsPanelSortType { get; set; }
        bool DeactivateLoggedUserCalendar { get; set; }
        bool IsCalendarsPanelRadioMode { get; set; }
    }
}
