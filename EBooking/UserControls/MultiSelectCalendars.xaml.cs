/*
 * Shows the selected calendars in a label next to a drop-down arrow button. Clicking either one
 * opens a MultiSelectList dialog built from the MultiSelectCalendarsModel in DataContext, and a
 * confirmed dialog writes the chosen calendars back to that model. The label passes a completed
 * click on to the button, so both paths run the same handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CxControls;
using CalendarCntlTypes;
using System.Windows.Input;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for MultiSelectCalendars.xaml
    /// </summary>
    public partial class MultiSelectCalendars : UserControl
    {
        /// <summary>
        /// Set when a press starts on the label and cleared on leave or release, so a click counts
        /// only if both the press and the release happen on the label.
        /// </summary>
        private bool isMouseDown = false;
        public MultiSelectCalendars()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Width of the selected-calendars label. The default of 340 matches the Width set in XAML,
        /// because the callback runs only when the value changes.
        /// </summary>
        public static readonly DependencyProperty LabelSelectedCalendarsWeightProperty = DependencyProperty.Register(
            nameof(LabelSelectedCalendarsWeight), typeof(double),
            typeof(MultiSelectCalendars),
            new PropertyMetadata(340.0, OnLabelSelectedCalendarsWeightChanged));

        public double LabelSelectedCalendarsWeight
        {
            get { return (double)GetValue(LabelSelectedCalendarsWeightProperty); }
            set { SetValue(LabelSelectedCalendarsWeightProperty, value); }
        }

        private static void OnLabelSelectedCalendarsWeightChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiSelectCalendars c)
            {
                c.selectedCalendarsNameLabel.Width = c.LabelSelectedCalendarsWeight;
            }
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
            // Skipped when the control is disabled, so the label opens nothing then.
            if (isMouseDown && IsEnabled)
            {
                //raise event for laber
                arrowUserListButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            isMouseDown = false;
        }

        private void SelectCalendarBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MultiSelectCalendarsModel model)
            {
                // The using block disposes the list model once the dialog returns, after its
                // selection has been read.
                using (MultiSelectListModel mmodel = new MultiSelectListModel(
                    model.GetSelectableCalendars(), model.SelectionTitle,
                    new MultiSelectListStrategySelectAllWithAll()))
                {
                    MultiSelectList mc = new MultiSelectList();
                    mc.DataContext = mmodel;
                    var btn = sender as Button;

                    if (mc._ShowAsDialogBub(btn,ParkingMode.SetInvisible, QuitMode.ClickOut) != null)
                    {
                        model.SetSelectedCalendars(mmodel.GetSelectedObjects());
                    }
                }
            }
        }
    }
}
