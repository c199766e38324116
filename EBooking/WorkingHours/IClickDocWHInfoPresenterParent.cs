/*
 * Shares the selected ClickDoc calendar WH item and announces property changes.
 */
using System.ComponentModel;

namespace EBooking.WorkingHours
{
    public interface IClickDocWHInfoPresenterParent : INotifyPropertyChanged
    {
        ClickDocCalsWHInfoPresenter SelectedItem { get; set; }
    }
}
