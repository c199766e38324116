/*
 * State the cursor label shows: the cursor position, the selected calendars, the selected
 * appointment and the working-hours user. It also provides the data manager used to resolve ids,
 * and change notifications let the label follow updates.
 */
namespace EBooking {
    public interface ICursorLabelControlModelParent : System.ComponentModel.INotifyPropertyChanged {
        CalendarCntl.Contract.IDateTimeSegmentRef CurrentCursorRef { get; }
        ICursorLabelControlDataManager CursorLabelControlDataManager { get; }
        cz.valvivex.com.EBooking.Calendar[] SelCalens { get; }
        CalendarCntl.Contract.IAppointment SelectedAppointment { get; }
        string SelectedWHTimeSegmentUser { get; }
    }
}
