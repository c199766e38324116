/*
 * Item view for a GlobalActivityPresenterEmbeded: a single click toggles its selection and a
 * double click moves it to the other list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.WorkingHours;

/// <summary>
/// Interaction logic for GlobalActivityItemTemplate.xaml
/// </summary>
public partial class GlobalActivityItemTemplate : UserControl
{
    public GlobalActivityItemTemplate()
    {
        InitializeComponent();
    }

    private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var presenter = DataContext as GlobalActivityPresenterEmbeded;
        if (presenter != null)
        {
            // Marked handled so the double click goes no further, and selection is cleared first
            // so the item reaches the other side unselected whatever the clicks before it toggled.
            e.Handled = true;
            presenter.IsSelected = false;
            presenter.MoveToAnotherSide();
        }
    }

    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var presenter = DataContext as GlobalActivityPresenterEmbeded;
        if (presenter != null)
        {
            presenter.IsSelected = !presenter.IsSelected;
        }
    }
}
