/*
 * Parent of the day note control: cursor position, a writable expanded state, the data manager, ES
 * panel state, and the width of a left panel item for layout.
 */
namespace EBooking {
    public interface IDayNoteModelParent : System.ComponentModel.INotifyPropertyChanged {
        CalendarCntl.Contract.IDateTimeSegmentRef CurrentCursorRef { get; }
        bool DayNoteControlExpanded { get; set; }
        EBooking.IDayNoteModelDataManager DayNoteModelDataManager { get; }
        bool IsEsPanelOpen { get; }
        double LeftInfoPannelItemWidth { get; }
    }
}
