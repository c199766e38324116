/*
 * Lets the user pick a colour through a command and holds the result as a SolidColorBrush
 * dependency property. Elements inside the control raise SelectColorCommand with a colour string
 * as the parameter, and the handler parses it into a new brush. The property-changed callback then
 * calls the public SelectedColorChanged delegate, so callers can react to every stored change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomWPFColorPicker
{
    /// <summary>
    /// Interaction logic for ColorSelector.xaml
    /// </summary>
    public partial class ColorSelector : UserControl
    {
        /// <summary>
        /// Elements inside the control raise this command with a colour text as CommandParameter;
        /// the constructor binds it to SelectColorCommandExecute.
        /// </summary>
        public static RoutedUICommand SelectColorCommand = new RoutedUICommand("SelectColorCommand", "SelectColorCommand", typeof(ColorSelector));

        /// <summary>
        /// Defaults to black; OnSelectedColorChanged runs whenever the stored value changes.
        /// </summary>
        public static DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(SolidColorBrush), typeof(ColorSelector),
            new PropertyMetadata(Brushes.Black, OnSelectedColorChanged));

        public ColorSelector()
        {
            // Set before InitializeComponent so bindings in the markup resolve against this
            // control's own properties.
            DataContext = this;
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(SelectColorCommand, SelectColorCommandExecute));
        }

        public SolidColorBrush SelectedColor
        {
            get { return (SolidColorBrush)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        public SelectedColorChangedHandler SelectedColorChanged;
        /// <summary>
        /// Static callback for every instance; casts the owner back and invokes its delegate field
        /// with empty EventArgs, skipping it when nothing is attached.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorSelector colorSelector = (ColorSelector)d;
            colorSelector.SelectedColorChanged?.Invoke(colorSelector, new EventArgs());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = false;
        }

        private void SelectColorCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // ColorConverter accepts names or hex text, for example "Red" or "#FFFF0000"; a null
            // parameter or text it cannot parse makes this line throw.
            SelectedColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(e.Parameter.ToString()));
        }
    }
}
