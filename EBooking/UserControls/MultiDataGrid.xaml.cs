/*
 * Only loads its XAML, whose content is a single empty Grid; it adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for MultiDataGrid.xaml
    /// </summary>
    public partial class MultiDataGrid : UserControl
    {
        public MultiDataGrid()
        {
            InitializeComponent();
        }
    }
}
