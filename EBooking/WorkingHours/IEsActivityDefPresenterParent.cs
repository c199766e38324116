/*
 * Tells an Es activity presenter the edit mode and selected item, with property-change
 * notification.
 */
using System.ComponentModel;

namespace EBooking.WorkingHours
{
    public interface IEsActivityDefPresenterParent : INotifyPropertyChanged
    {
        bool IsEditMode { get; }
        EsActivityDefPresenter SelectedItem { get; }
    }
}
