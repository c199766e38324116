/*
 * Only loads its XAML, which holds a single empty ItemsControl named dataItemsControls.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for DataGridL.xaml
    /// </summary>
    public partial class DataGridL : UserControl
    {
        public DataGridL()
        {
            InitializeComponent();
        }
    }
}
