/*
 * Loads the control's XAML-defined layout; this code adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for CursorLabelControl.xaml
    /// </summary>
    public partial class CursorLabelControl : UserControl
    {
        public CursorLabelControl()
        {
            InitializeComponent();
        }
    }
}
