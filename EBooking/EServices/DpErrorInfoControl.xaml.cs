/*
 * Forwards a double-click on a failed online booking request to its
 * AppointmentRequestOperationModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.EServices {
    /// <summary>
    /// Interaction logic for DpErrorInfoControl.xaml
    /// </summary>
    public partial class DpErrorInfoControl : UserControl {
        public DpErrorInfoControl() {
            InitializeComponent();
        }

        private void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Single clicks do nothing, and a DataContext of another type is ignored.
            if (e.ClickCount == 2) {
                AppointmentRequestOperationModel dataItem = ((Control)sender).DataContext as AppointmentRequestOperationModel;
                if (dataItem != null) {
                    dataItem.DoubleClickAppointmentRequest();
                }
            }
        }
    }
}
