/*
 * An empty patient info view that only builds its XAML and holds a long lastClickTime starting at
 * 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for ActivePatientInfo.xaml
    /// </summary>
    public partial class ActivePatientInfo : UserControl
    {       
        public ActivePatientInfo()
        {
            InitializeComponent();
        }       
        
        long lastClickTime = 0;
    }
}
