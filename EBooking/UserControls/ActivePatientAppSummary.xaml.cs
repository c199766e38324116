/*
 * Lets the user jump from the patient's appointment summary to the calendar. Double-clicking a row
 * in the summary grid asks the model to select that appointment in the calendar control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cz.valvivex.com.EBooking;

namespace EBooking.UserControls {
    /// <summary>
    /// Interaction logic for ActivePatientAppSummary.xaml
    /// </summary>
    public partial class ActivePatientAppSummary : UserControl {
        public ActivePatientAppSummary() {
            InitializeComponent();
        }

        private void EventH_DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            SelectAppointmentInControl(sender);
        }

        private void SelectAppointmentInControl(object sender) {
            var model = this.DataContext as ActivePatientAppSummaryModel;
            // Nothing happens when there is no model, no selected row, or the selected item is not
            // an AppDetail. The handler assumes the sender is a DataGrid.
            if (model != null && ((DataGrid)sender).SelectedItem is AppDetail) {
                var selectedAppointment = ((DataGrid)sender).SelectedItem as AppDetail;
                if (selectedAppointment != null) {
                    model.SelectAppointmentInCalendarCntl(selectedAppointment);
                }
            }
        }
    }
}
