/*
 * Gives an item the current grouping value and lets it select another one.
 */
namespace EBooking {
    public interface IGroupingSwitchItemModelParent : System.ComponentModel.INotifyPropertyChanged {
        GroupingSwitchItemtype SelectedValue { get; }
        void SelectValue(GroupingSwitchItemtype value);
    }
}
