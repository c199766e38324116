/*
 * Handles mouse input on one pending appointment request whose DataContext is an
 * AppointmentRequestOperationModel. A double left click passes the request straight to the model.
 * A right click pops up a PendingAppointmentMenu near the cursor and calls the model only when the
 * menu returns the name of its open-patient button.
 */
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.EServices
{
    /// <summary>
    /// Interaktion-Logik für PendingAppointmentControl.xaml
    /// </summary>
    public partial class PendingAppointmentControl : UserControl
    {
        public PendingAppointmentControl()
        {
            InitializeComponent();
        }
        
        private void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                var aptModel = ((Control)sender).DataContext as AppointmentRequestOperationModel;
                aptModel.DoubleClickAppointmentRequest();
            }
        }

        private void item_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = (Control)sender;

            var aptModel = ((Control)sender).DataContext as AppointmentRequestOperationModel;
            if (aptModel != null)
            {
                var mousePosition = e.GetPosition(item);
                var positionOnScreen = item.PointToScreen(mousePosition);
                // The point is moved 35 pixels up and to the left, so a click at (500, 300) gives
                // (465, 265) and the menu opens around the cursor; the menu closes itself once the
                // mouse leaves it.
                positionOnScreen.X -= 35;
                positionOnScreen.Y -= 35;
                var menu = new PendingAppointmentMenu();
                var result = item._ShowAsEmptyWnd(menu, positionOnScreen);
                // The window result is the string the menu quit with; null becomes empty, which
                // matches no command.
                var res = ((string)result) ?? string.Empty;

                if (!string.IsNullOrEmpty(res) && res == "openPatientBt")
                {
                    aptModel.RightClickAppointmentRequest();
                }
            }
        }
    }
}
