/*
 * Gives a global activity presenter the selected item, current user, admin and field-editable
 * state, and a refresh of editability by name.
 */
using cz.valvivex.com.EBooking;
using System.ComponentModel;

namespace EBooking.WorkingHours
{
    public interface IGlobalActivityPresenterParent : INotifyPropertyChanged
    {
        bool IsFieldEditable { get; }
        bool IsLoggedUserAdmin { get; }
        GlobalActivityPresenter SelectedItem { get; }
        User User { get; }
        void RefreshFieldEditable(string name);
    }
}
