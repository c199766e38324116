/*
 * Returns the typed date text as the dialog result when Enter is pressed, and null when Escape is
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.Forms
{
    /// <summary>
    /// Interaction logic for GoToFunction.xaml
    /// </summary>
    public partial class GoToFunction : System.Windows.Controls.UserControl
    {
        public GoToFunction()
        {
            InitializeComponent();
        }

        private void dateTb_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The text is passed on unchecked, so whoever reads the result must parse it;
                // marking the key handled stops it from travelling further.
                this._QuitMyWnd(this.dateTb.Text);
                e.Handled = true;
            }

            if (e.Key == Key.Escape)
            {
                this._QuitMyWnd(null);
                e.Handled = true;
            }
        }
    }
}
