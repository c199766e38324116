/*
 * Ends the dialog through _QuitMyWnd. Close and Escape pass null, while Save and its Alt shortcut
 * pass true, and each acts only when _IsMyWndReady returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using CxControls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for DoubleMultiSelectList.xaml
    /// </summary>
    public partial class DoubleMultiSelectList : UserControl
    {
        public DoubleMultiSelectList()
        {
            InitializeComponent();
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd(null);
        }

        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd(true);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Control access, Close and Save buttons
            if (e.Key == Key.Escape)
            {
                if (this._IsMyWndReady())
                    this._QuitMyWnd(null);

                // Marked handled so that Escape goes no further.
                e.Handled = true;
            }

            // With Alt held, WPF reports the letter in SystemKey instead of Key. The shortcut
            // follows the upper-cased first letter of the Save button's text, with 'x' when the
            // text is empty. So a caption starting with "u" saves on Alt+U, and Alt+V works only
            // for a caption starting with V.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                int first = !string.IsNullOrEmpty((string)saveBt.Content) ? ((string)saveBt.Content).ToUpper()[0] : 'x';
                if (first == 'U' && e.SystemKey == Key.U) // Uloz
                    this.saveBt_Click(this, null);
                if (first == 'V' && e.SystemKey == Key.V) // Vloz
                    this.saveBt_Click(this, null);
            }
        }
    }
}
