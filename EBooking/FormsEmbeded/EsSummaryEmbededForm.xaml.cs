/*
 * The eServices summary (EsSummaryEmbededModel) in the embedded area: the status buttons choose
 * which requests are listed, a double click shows the appointment in the calendar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.FormsEmbeded
{
    public partial class EsSummaryEmbededForm : UserControl
    {
        public EsSummaryEmbededForm()
        {
            InitializeComponent();
        }

        private EsSummaryEmbededModel Model => DataContext as EsSummaryEmbededModel;

        private void EsFilter_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                Model.EsFilterType = (EsFilterTypeEnum)Enum.Parse(typeof(EsFilterTypeEnum), (string)((Button)sender).Tag);
            }
        }

        private void AppGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Model != null && appGrid.SelectedItem is PatientAppPresenter app)
            {
                Model.SelectedAppointment(app, true);
            }
        }
    }
}
