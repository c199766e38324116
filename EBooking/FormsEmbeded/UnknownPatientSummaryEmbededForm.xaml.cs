/*
 * Appointments booked without a patient of the AIS (UnknownPatientSummaryEmbededFormModel): the
 * chosen one can be given the patient's data, saved, or the patient created in the AIS.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.FormsEmbeded
{
    public partial class UnknownPatientSummaryEmbededForm : UserControl
    {
        public UnknownPatientSummaryEmbededForm()
        {
            InitializeComponent();
        }

        private UnknownPatientSummaryEmbededFormModel Model => DataContext as UnknownPatientSummaryEmbededFormModel;

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Model?.SelectAppointmentInCalendarCtnl();
        }

        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.ModifyDetailOfSelectedApp();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.SaveCurrentPatient();
        }

        private void SaveToAisButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.SaveCurrentPatientToAis();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.Close();
        }
    }
}
