/*
 * Split button for accepting or rejecting. The main button runs the bound Command and shows a
 * label, and the arrow button opens a context menu with an accept item and a reject item. Choosing
 * an item stores its Tag in SelectedValue and its Header as the label. AcceptRejectConverter turns
 * the stored value into the label when the control loads. Setting IsOneChoiceButton to true hides
 * the arrow.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace OptinalButton
{
    public class AcceptRejectConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Only the exact string "accept" gives the accept label, and any other value gives the
        /// reject label. For example, the default "" gives "Zamítám". A null value throws
        /// NullReferenceException on ToString.
        /// </summary>
        public static object Id2Text(object value)
        {
            object res;
            if (value.ToString() == "accept") res = "Akceptuji"; else res = "Zamítám";
            return res;
        }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Id2Text(value);
        }
        /// <summary>
        /// Throws, so the converter supports one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("BoolToVisibilityConverter.ConvertBack");
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for ButtonWithSelectionControl.xaml
    /// </summary>
    public partial class ButtonWithSelectionControl : UserControl
    {
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty IsOneChoiceButtonProperty;
        public static readonly DependencyProperty SelectedValueProperty;
        
        static ButtonWithSelectionControl()
        {
            CommandProperty =
                DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonWithSelectionControl),
                new UIPropertyMetadata((PropertyChangedCallback)null));

            // Only a change to true acts, by collapsing the arrow button. A later change to false
            // leaves it collapsed.
            IsOneChoiceButtonProperty =
                DependencyProperty.Register("IsOneChoiceButton", typeof(bool), typeof(ButtonWithSelectionControl),
                new UIPropertyMetadata(false, (sender, e) =>
                {
                    Trace.WriteLine(sender);
                    Trace.WriteLine(e);
                    if((bool)e.NewValue)
                    {
                        ButtonWithSelectionControl b = sender as ButtonWithSelectionControl;
                        b.selectorButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }));

            // Holds the Tag of the chosen menu item, "accept" or "reject". It starts as "".
            SelectedValueProperty =
                DependencyProperty.Register("SelectedValue", typeof(string), typeof(ButtonWithSelectionControl),
                new UIPropertyMetadata(""));

        }
        public ButtonWithSelectionControl()
        {
            this.InitializeComponent();
        }
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public bool IsOneChoiceButton
        {
            get
            {
                return (bool)GetValue(IsOneChoiceButtonProperty);
            }
            set
            {
                SetValue(IsOneChoiceButtonProperty, value);
            }
        }

        public string SelectedValue
        {
            get
            {
                return (string)GetValue(SelectedValueProperty);
            }
            set
            {
                SetValue(SelectedValueProperty, value);
            }
        }

        /// <summary>
        /// The menu is attached to the StackPanel and would open on right-click, so the arrow opens
        /// it from code.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            cm.IsOpen = true;
        }

        /// <summary>
        /// The label is set once from SelectedValue at load. SelectedValue has no change callback,
        /// so setting it from outside later does not update the label.
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            object x = AcceptRejectConverter.Id2Text(this.GetValue(SelectedValueProperty));
            button.Content = x;
        }

        /// <summary>
        /// Both menu items share this handler. Tag supplies the stored value and Header supplies
        /// the button label.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedValue = ((MenuItem)sender).Tag.ToString();
            this.button.Content = ((MenuItem)sender).Header;
        }

        /// <summary>
        /// Places the context menu relative to the whole control rather than to where the mouse was
        /// clicked.
        /// </summary>
        private void StackPanel_Initialized(object sender, EventArgs e)
        {
            cm.PlacementTarget = this;
        }
    }

}
