/*
 * The patient info panel over the ActivePatientInfoModel in DataContext; it holds a long
 * lastClickTime starting at 0.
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
