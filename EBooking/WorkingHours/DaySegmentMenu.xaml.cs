/*
 * Pop-up menu for a day segment that closes its hosting window without animation. It returns the
 * clicked button's Name as the window result, or an empty string when the mouse leaves the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;
using CxLibrary;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for DaySegmentMenu.xaml
    /// </summary>
    /// 
	public partial class DaySegmentMenu : System.Windows.Controls.UserControl
    {
        public DaySegmentMenu() {
            this.InitializeComponent();
        }

        private void close()
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd("", AnimationMode.None);
        }

        private void CxContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            this.close();
        }

        private void fceBt_Click(object sender, RoutedEventArgs e) {
            // Callers receive the XAML name itself (moveBt, copyBt or deleteBt), so renaming a
            // button changes the returned value.
            string fceId = ((System.Windows.Controls.Button)sender).Name;

            this._QuitMyWnd(fceId, AnimationMode.None);
        }
    }
   
}
