/*
 * Selected orientation that an item reads and can write back, with change notification.
 */
namespace EBooking {
    public interface IOrientationSwitchItemModelParent : System.ComponentModel.INotifyPropertyChanged {
        OrientationSwitchItemType SelectedValue { get;  set; }
    }
}
