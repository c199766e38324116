/*
 * Read-write calendar control orientation, with change notification.
 */
namespace EBooking {
    public interface IOrientationSwitchModelParent : System.ComponentModel.INotifyPropertyChanged {
        OrientationSwitchItemType CalendarControlOrientation { get; set; }
    }
}
