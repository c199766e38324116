/*
 * Grouping by calendar is read as a property but changed only through SetGroupByCalen.
 */
namespace EBooking {
    public interface IGroupingSwitchModelParent : System.ComponentModel.INotifyPropertyChanged {
        bool GroupByCalen { get; }
        void SetGroupByCalen(bool value);
    }
}
