/*
 * Hosts the attendance filter toggle buttons; the code-behind only forwards double-clicks to event
 * models.
 */
namespace EBooking.UserControls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for PresenceEvents.xaml
    /// </summary>
    public partial class PresenceEvents : UserControl {
        public PresenceEvents() {
            InitializeComponent();
        }
        /// <summary>
        /// Reads the data context of the element that raised the event, not this control's own.
        /// Elements whose context is not an AppointmentEventModel are ignored.
        /// </summary>
        private void CxLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            AppointmentEventModel model = (sender as FrameworkElement).DataContext as AppointmentEventModel;
            if (model != null) {
                model.DoubleClick();
            }
        }
    }
}
