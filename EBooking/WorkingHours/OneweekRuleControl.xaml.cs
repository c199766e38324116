/*
 * Hosts a one-week rule on the timeline; releasing the right mouse button passes the click and
 * this control to RuleControlsHelper, which shows the rule menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace EBooking.WorkingHours
{
    public partial class OneWeekRuleControl : UserControl
    {
        public OneWeekRuleControl()
        {
            InitializeComponent();
        }
        private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            RuleControlsHelper helper = new RuleControlsHelper();
            helper.ShowMenu(e, this);
        }
    }
}
