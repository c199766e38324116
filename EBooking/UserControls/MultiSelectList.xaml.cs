/*
 * Hosts a list in a CxControls window with Save and Close buttons. Save quits the window with
 * true, while Close and Escape quit it with no result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for MultiSelectList.xaml
    /// </summary>
    public partial class MultiSelectList : UserControl
    {
        public MultiSelectList()
        {
            InitializeComponent();
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd();
            }
        }

        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd(true);
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (this._IsMyWndReady())
                {
                    this._QuitMyWnd();
                }
                e.Handled = true;
            }

            // While Alt is held, WPF reports the letter in SystemKey. The shortcut fires only when
            // that letter equals the first letter of the save caption; for example, the caption
            // 'Uložit' gives 'U', so Alt+U saves. Escape does not return, so this check still runs
            // after it.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                int first;
                if (!string.IsNullOrEmpty((string)saveBt.Content))
                {
                    first = ((string)saveBt.Content).ToUpper()[0];
                }
                else
                {
                    first = 'x';
                }
                if (first == 'U' && e.SystemKey == Key.U)
                {
                    saveBt_Click(this, null);
                }
                if (first == 'V' && e.SystemKey == Key.V)
                {
                    saveBt_Click(this, null);
                }
            }

        }
    }
}
