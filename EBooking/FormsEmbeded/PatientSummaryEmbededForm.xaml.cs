/*
 * The appointments of the active patient (PatientSummaryEmbededModel) in the embedded area: a
 * double click shows the appointment in the calendar, the chosen appointments can be cancelled.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.FormsEmbeded
{
    public partial class PatientSummaryEmbededForm : UserControl
    {
        public PatientSummaryEmbededForm()
        {
            InitializeComponent();
        }

        private PatientSummaryEmbededModel Model => DataContext as PatientSummaryEmbededModel;

        private void AppGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each change of the single selected row tells the model with doubleClicked false.
            if (Model != null && appGrid.SelectedItem is PatientAppPresenter app)
            {
                Model.SelectedAppointment(app, false);
            }
        }

        private void AppGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Model != null && appGrid.SelectedItem is PatientAppPresenter app)
            {
                // The same call with doubleClicked true makes the model show the appointment in
                // the calendar.
                Model.SelectedAppointment(app, true);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes every selected row, so more than one appointment can be cancelled at once.
            var apps = appGrid.SelectedItems.OfType<PatientAppPresenter>().ToArray();
            // The question is asked only when a model is bound and at least one row is selected.
            if (Model != null && apps.Length > 0
                && MessageBox.Show(Window.GetWindow(this), "Zrušit vybrané termíny?", "Zrušení termínů", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Runs only after the user answers Yes.
                Model.CancelAppointments(apps);
            }
        }
    }
}
