/*
 * Shows one label whose tooltip comes from the control's resources; the code-behind only loads the
 * markup.
 */
namespace EBooking.UserControls {
    using System.Windows;
    using System.Windows.Controls;
    using CxControls;

    /// <summary>
    /// Interaction logic for PatientAppsCounterByActivity.xaml
    /// </summary>
    public partial class PatientAppsCounterByActivity : UserControl {
        public PatientAppsCounterByActivity() {
            InitializeComponent();
        }
    }
}
