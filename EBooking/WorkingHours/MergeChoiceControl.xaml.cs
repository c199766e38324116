/*
 * Reads which of four merge reasons the user chose.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for MergeChoiceControl.xaml
    /// </summary>
    public partial class MergeChoiceControl : System.Windows.Controls.UserControl
    {
        public MergeChoiceControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the Tag text of the first checked button, in order rb1 to rb4, or "0" when none
        /// is checked; an indeterminate button is skipped.
        /// </summary>
        public string GetSelectedValue() {
            string retVal = "0";
            RadioButton[] buttons = { rb1, rb2, rb3, rb4 };
            foreach (RadioButton rb in buttons) {
                if (rb.IsChecked != null) {
                    if (rb.IsChecked.Value) {
                        retVal = (string)rb.Tag;
                        break;
                    }
                }
            }
            return retVal;
        }

    }
}
