/*
 * Shares the selected user WH item and announces property changes.
 */
using System.ComponentModel;

namespace EBooking.WorkingHours
{
    public interface IUserWHInfoPresenterParent : INotifyPropertyChanged
    {
        UserWHInfoPresenter SelectedItem { get; set; }
    }
}
