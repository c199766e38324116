/*
 * Switches the calendar grouping between "by calendar" and "by date". Each button click is
 * forwarded to ButtonClick on the matching sub-model of GroupingSwitchModel. Without such a
 * DataContext, clicks do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for GroupingSwitch.xaml
    /// </summary>
    public partial class GroupingSwitch : UserControl
    {
        public GroupingSwitch()
        {
            InitializeComponent();
        }

        private void byCalenButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as GroupingSwitchModel;
            if (model != null)
            {
                model.ByCalenButtonModel.ButtonClick();
            }
        }

        private void byDateButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as GroupingSwitchModel;
            if (model != null)
            {
                model.ByDateButtonModel.ButtonClick();
            }
        }
    }
}
