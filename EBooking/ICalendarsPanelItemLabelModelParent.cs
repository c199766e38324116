/*
 * Contract a calendars-panel label reads from its parent: check state, ownership flag and text
 * size, with change notifications.
 */
namespace EBooking {
    public interface ICalendarsPanelItemLabelModelParent : System.ComponentModel.INotifyPropertyChanged {
        bool IsChecked { get; set; }
        bool IsLoggedUserCalendar { get; }
        EbookingContract.CalendarsPanelTextSizeTypes TextSizeType { get; }
    }
}
