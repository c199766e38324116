/*
 * Lets a press and release on one of the entry's labels toggle the entry's pin. A press sets
 * isMouseDown and leaving the label clears it. A release while the flag is still set searches the
 * visual tree for the element named pinButton and flips its checked state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EBooking.UserControls.CalendarsPanel
{
    /// <summary>
    /// Interaction logic for CalendarsPanelItem.xaml
    /// </summary>
    public partial class CalendarsPanelItem : UserControl
    {
        /// <summary>
        /// Set by a press and cleared by leave or release, so a release toggles only after a press
        /// that never left the label.
        /// </summary>
        private bool isMouseDown = false;

        public CalendarsPanelItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Obtiene un control hijo de un parent con el nombre dado.
        /// </summary>
        public DependencyObject FindChild(DependencyObject parent, string childName)
        {
            // Depth-first search: each child is compared by Name, then its whole subtree is
            // searched before the next sibling, and the first match ends the loop. A null parent,
            // an empty name or no match returns null.
            if (parent == null) return null;
            DependencyObject foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child != null && !string.IsNullOrEmpty(childName))
                {
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName) foundChild = child;
                    else foundChild = FindChild(child, childName);
                }
                if (foundChild != null) break;
            }
            return foundChild;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = true;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseDown = false;
        }

        private void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isMouseDown)
            {
                var pinButton = FindChild(this, "pinButton");
                if (pinButton != null && pinButton is System.Windows.Controls.Primitives.ToggleButton)
                {
                    var pinToggleButton = pinButton as System.Windows.Controls.Primitives.ToggleButton;
                    // IsChecked is a nullable bool, so negation swaps true and false but leaves
                    // null as null.
                    pinToggleButton.IsChecked = !pinToggleButton.IsChecked;
                }
            }
            isMouseDown = false;
        }
    }
}
