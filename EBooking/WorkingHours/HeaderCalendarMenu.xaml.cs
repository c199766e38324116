/*
 * Pop-up menu for a calendar header that closes its hosting window without animation. It returns
 * the clicked button's Name (splitDate, mergeDates or clear) as the result, or an empty string
 * when the mouse leaves or close is requested.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;
using CxLibrary;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for HeaderCalendarMenu.xaml
    /// </summary>
    /// 
	public partial class HeaderCalendarMenu : System.Windows.Controls.UserControl
	{
        public HeaderCalendarMenu(bool isMenuOnSingleDay) {
            this.InitializeComponent();

            // A single-day menu offers merging but not splitting, and any other menu offers the
            // reverse; clear stays visible in both.
            mergeDates.Visibility = isMenuOnSingleDay ? Visibility.Visible : Visibility.Collapsed;
            splitDate.Visibility  = isMenuOnSingleDay ? Visibility.Collapsed : Visibility.Visible;
        }

        private void close() {
            if (this._IsMyWndReady())
                this._QuitMyWnd("", AnimationMode.None);
        }

        private void closeBt_Click(object sender, RoutedEventArgs e) {
            this.close();
        }

        private void CxContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            this.close();
        }

        private void fceBt_Click(object sender, RoutedEventArgs e){
            string fceId = ((System.Windows.Controls.Button)sender).Name;

            if (this._IsMyWndReady())
                this._QuitMyWnd(fceId, AnimationMode.None);
        }
	}
}
