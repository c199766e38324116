/*
 * Lets the user choose which appointment-label fields are shown and in what order. Each field is a
 * horizontal StackPanel row tagged with its key. The row holds a checkbox plus down and up
 * buttons, and the rows live in ChckBoxes, which is the ListBox's ItemsSource. Values rebuilds the
 * rows from a stored key array and writes the checked keys back in row order. Rows are reordered
 * with the hover buttons or by dragging one row onto another, and dragPreviousPoint and isDragOn
 * track the drag. Set FullPatientInfo before Values, because the setter reads it to decide whether
 * the full-patient-info keys get rows.
 */
using CalendarCntlTypes;
using CxControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EBooking.UserControls
{
    public partial class AppointmentLabelImplementationControl : UserControl
    {
        /// <summary>
        /// Last mouse position recorded while no drag was starting; a move more than 2 px away from
        /// it on either axis starts a drag. resetDragDrop puts it back to the origin.
        /// </summary>
        private Point dragPreviousPoint = new Point(0, 0);
        /// <summary>
        /// Whether keys in AppointmentLabels.fullPatientInfoItems may get rows when Values is set;
        /// it stays false unless FullPatientInfo is set to true.
        /// </summary>
        private bool fullPatientInfo;
        /// <summary>
        /// True from the start of a drag until resetDragDrop runs, so further mouse moves do not
        /// call DoDragDrop again.
        /// </summary>
        private bool isDragOn;

        /// <summary>
        /// The collection and the Initialized handler are set up before InitializeComponent,
        /// because loading the XAML raises Initialized and that handler binds ChckBoxes to the
        /// list.
        /// </summary>
        public AppointmentLabelImplementationControl()
        {
            ChckBoxes = new ObservableCollection<FrameworkElement>();
            Initialized += AppointmentLabelImplementationControl_Initialized;
            MouseLeave += AppointmentLabelImplementationControl_MouseLeave;
            InitializeComponent();
        }

        public ObservableCollection<FrameworkElement> ChckBoxes { get; set; }

        /// <summary>
        /// Checking the default-setup box collapses the list, and unchecking it shows the list
        /// again; the setter applies the same visibility as the checkbox's ValueChanged handler.
        /// </summary>
        public bool DefaultSetup
        {
            get => (bool)defaultSetup.Value;

            set
            {
                defaultSetup.Value = value;
                setControlVisibility(value);
            }
        }

        /// <summary>
        /// Write-only; a null value counts as false.
        /// </summary>
        public bool? FullPatientInfo
        {
            set => fullPatientInfo = (value ?? false);
        }

        public string[] Values
        {
            // Returns the tags of checked rows in their current list order, so the order the user
            // arranged is kept. Rows with a null or empty tag are skipped. The catch also skips
            // any row whose first child is not a CxCheckBox or whose Value cannot be cast to bool.
            get
            {
                var queue = new Queue<string>();
                if (ChckBoxes != null)
                    foreach (var item in ChckBoxes)
                        try
                        {
                            if ((bool)((item as StackPanel).Children[0] as CxCheckBox).Value && item.Tag != null && item.Tag.ToString() != string.Empty)
                                queue.Enqueue(item.Tag.ToString());
                        }
                        catch (Exception)
                        {
                            // nebere v uvahu user control, ktery neni typu CxTextBox
                        }

                // When no row is checked, the single key "allDisabled" is returned, so an all-off
                // choice differs from an empty array, which the setter treats as everything on.
                if (queue.Count == 0)
                    queue.Enqueue("allDisabled");

                return queue.ToArray();
            }
            set
            {
                // Null or empty input means there is no saved choice, so every allowed item of
                // AppointmentLabels.allItems gets a checked row.
                if (value == null || value.Length == 0)
                {
                    setDefault();
                    return;
                }

                // The sentinel written by the getter restores every allowed row unchecked, in
                // allItems order.
                if (value.Contains("allDisabled"))
                {
                    setDefault(false);
                    return;
                }

                // Stored keys are added first, checked and in the stored order. Unknown keys are
                // ignored, and full-patient-info keys are added only when fullPatientInfo is true.
                ChckBoxes.Clear();
                foreach (var name in value)
                    if (AppointmentLabels.allItems.Contains(name) &&
                        !AppointmentLabels.fullPatientInfoItems.Contains(name))
                        addItem(name, true);
                    else if (fullPatientInfo && AppointmentLabels.fullPatientInfoItems.Contains(name))
                        addItem(name, true);

                // Allowed keys of allItems that got no row above are appended unchecked, in
                // allItems order. Example: stored ["time"] gives the time row checked first, then
                // every other allowed key unchecked.
                if (ChckBoxes.Count != AppointmentLabels.allItems.Length)
                    foreach (var item in AppointmentLabels.allItems)
                        if (ChckBoxes.Where(x => x.Tag.ToString() == item).Count() == 0)
                            if (AppointmentLabels.allItems.Contains(item) && !AppointmentLabels.fullPatientInfoItems.Contains(item))
                                addItem(item, false);
                            else if (fullPatientInfo && AppointmentLabels.fullPatientInfoItems.Contains(item))
                                addItem(item, false);
            }
        }

        /// <summary>
        /// Hit-tests the point and climbs the visual tree from the hit element until
        /// ItemFromContainer recognises an item container, then returns that item, which is one of
        /// the row StackPanels. Returns null when nothing is hit or when the climb reaches the
        /// ListBox itself, such as over empty space.
        /// </summary>
        private static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            var element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue) element = VisualTreeHelper.GetParent(element) as UIElement;

                    if (element == source) return null;
                }

                if (data != DependencyProperty.UnsetValue) return data;
            }

            return null;
        }


        /// <summary>
        /// Children 1 and 2 are the down and up buttons added by addItem. Hidden, unlike Collapsed,
        /// keeps their layout space, so the row does not shift while the pointer hovers over it.
        /// </summary>
        private static void setBtnsVisibility(StackPanel item, bool isVisible)
        {
            var visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
            (item.Children[1] as FrameworkElement).Visibility = visibility;
            (item.Children[2] as FrameworkElement).Visibility = visibility;
        }

        /// <summary>
        /// Builds one row: a StackPanel tagged with the key, holding the checkbox, then the down
        /// button, then the up button. The buttons carry the same key string instance as Tag, so
        /// the click handlers find their row by comparing Tag references.
        /// </summary>
        private void addItem(string name, bool value)
        {
            // Blank keys are ignored and get no row.
            if (string.IsNullOrWhiteSpace(name))
                return;

            var label = string.Empty;
            switch (name)
            {
                case "patientName":
                    label = "Jméno pacienta";
                    break;
                case "insuranceNumber":
                    label = "Rodné číslo";
                    break;
                case "activity":
                    label = "Činnost";
                    break;
                case "note":
                    label = "Poznámka";
                    break;
                case "time":
                    label = "Čas";
                    break;
                case "phoneNumber":
                    label = "Telefonní číslo";
                    break;
                case "insuranceCode":
                    label = "Zdravotní pojišťovna";
                    break;
                // Any key without a label here throws, so every key in AppointmentLabels.allItems
                // needs a case.
                default:
                    throw new NotImplementedException("nepodporovany parametr: " + name);
            }

            var chckBox = new CxCheckBox
            {
                Name = name,
                Label = label,
                Value = value
            };
            setChckBoxProperties(chckBox);

            double fontSize = 15;
            var btnfontFamily = new FontFamily("Webdings");
            double btnSize = 21;
            var btnMargin = new Thickness(10, 0, 0, 0);
            var visibility = Visibility.Hidden;
            // The buttons start hidden and unfocusable; stack_PreviewMouseMove shows them only for
            // the row under the pointer.
            var upButton = new CxButton
            {
                Width = btnSize,
                Height = btnSize,
                Content = "5",
                FontFamily = btnfontFamily,
                FontSize = fontSize,
                Tag = name,
                Name = "up",
                Margin = btnMargin,
                Visibility = visibility,
                Focusable = false
            };
            var downButton = new CxButton
            {
                Width = btnSize,
                Height = btnSize,
                Content = "6",
                FontFamily = btnfontFamily,
                FontSize = fontSize,
                Tag = name,
                Name = "down",
                Margin = btnMargin,
                Visibility = visibility,
                Focusable = false
            };

            // Both buttons react on PreviewMouseLeftButtonDown, so a row moves when the button is
            // pressed rather than when it is released.
            downButton.PreviewMouseLeftButtonDown += downButton_Click;
            upButton.PreviewMouseLeftButtonDown += upButton_Click;

            // A transparent background, unlike a null one, makes the whole row hit-testable, so
            // mouse moves over the gaps between controls still reach stack_PreviewMouseMove.
            var stack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Tag = name,
                Background = Brushes.Transparent
            };
            stack.PreviewMouseMove += stack_PreviewMouseMove;

            stack.Children.Add(chckBox);
            stack.Children.Add(downButton);
            stack.Children.Add(upButton);

            ChckBoxes.Add(stack);
        }

        private void AppointmentLabelImplementationControl_Initialized(object sender, EventArgs e)
        {
            listBox1.ItemsSource = ChckBoxes;
        }

        /// <summary>
        /// Hides every row's buttons once the pointer leaves the control.
        /// </summary>
        private void AppointmentLabelImplementationControl_MouseLeave(object sender, MouseEventArgs e)
        {
            foreach (var item in ChckBoxes) setBtnsVisibility(item as StackPanel, false);
        }

        /// <summary>
        /// Leaves the wheel event unhandled so it keeps routing past the checkbox.
        /// </summary>
        private void chckBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// A checkbox change resets the drag tracking, so a click on a checkbox re-arms dragging.
        /// </summary>
        private void chckBox_ValueChanged(object sender, RoutedEventArgs e)
        {
            resetDragDrop();
        }

        private void defaultSetup_ValueChanged(object sender, RoutedEventArgs e)
        {
            var value = (bool)((CxCheckBox)sender).Value;

            setControlVisibility(value);
        }

        /// <summary>
        /// Moves the row one place down, or from the bottom to the top. Scanning from the end,
        /// secondItem ends as the row just below the clicked one. If the clicked row is met first,
        /// it is the last row and secondItem becomes the first row. Example: in [A,B,C], down on A
        /// gives secondItem B at index 1, and removing A then inserting it at 1 gives [B,A,C]; down
        /// on C gives [C,A,B].
        /// </summary>
        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            var firstItem = ChckBoxes.Where(x => x.Tag == (sender as FrameworkElement).Tag).FirstOrDefault();
            FrameworkElement secondItem = null;

            for (var i = ChckBoxes.Count - 1; i >= 0; i--)
            {
                var chckBox = ChckBoxes[i];
                if (chckBox.Tag == firstItem.Tag && secondItem == null)
                {
                    secondItem = ChckBoxes.First();
                    break;
                }

                if (secondItem == null)
                    secondItem = chckBox;
                else
                {
                    if (chckBox.Tag == firstItem.Tag) break;
                    secondItem = chckBox;
                }
            }

            if (firstItem != null && secondItem != null)
            {
                // The index is taken before Remove. Because secondItem lies below firstItem, the
                // removal shifts it up one place, and inserting at the old index puts firstItem
                // just after it. In the wrap case the index is 0, so firstItem goes to the top.
                var index = ChckBoxes.IndexOf(secondItem);

                ChckBoxes.Remove(firstItem);
                ChckBoxes.Insert(index, firstItem);

                listBox1.SelectedItem = firstItem;
            }
        }

        /// <summary>
        /// Moves the dragged row to the index the target row held before the removal, so a row
        /// dragged down lands after the target and a row dragged up lands before it. Example: in
        /// [A,B,C], dropping A on C gives index 2 and [B,C,A]; dropping C on A gives [C,A,B].
        /// </summary>
        private void listBox1_Drop(object sender, DragEventArgs e)
        {
            var lb = sender as ListBox;
            var dragItem = e.Data.GetData(typeof(StackPanel)) as StackPanel;
            var dropItem = GetObjectDataFromPoint(lb, e.GetPosition(lb)) as StackPanel;
            // When the drop point falls between rows, a point 10 px above is tried, then a point
            // 10 px below.
            if (dropItem == null)
                dropItem = GetObjectDataFromPoint(lb,
                    new Point(e.GetPosition(lb).X, e.GetPosition(lb).Y - 10)) as StackPanel;

            if (dropItem == null)
                dropItem = GetObjectDataFromPoint(lb,
                    new Point(e.GetPosition(lb).X, e.GetPosition(lb).Y + 10)) as StackPanel;

            if (dragItem != null && dropItem != null)
            {
                var index = ChckBoxes.IndexOf(dropItem);

                ChckBoxes.Remove(dragItem);
                ChckBoxes.Insert(index, dragItem);

                listBox1.SelectedItem = dragItem;
            }

            // Drag state is reset even when no row was found under the drop point.
            resetDragDrop();
        }

        /// <summary>
        /// Starts dragging the row under the pointer once the left button is held and the pointer
        /// has moved more than 2 px on either axis from dragPreviousPoint; smaller moves only
        /// update that point. DoDragDrop blocks until the drop finishes.
        /// </summary>
        private void listBox1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragOn)
                return;

            var lb = sender as ListBox;
            if (!e.LeftButton.HasFlag(MouseButtonState.Pressed))
            {
                dragPreviousPoint = e.GetPosition(lb);
                return;
            }
            var drag = e.GetPosition(lb);

            if (Math.Abs(drag.X - dragPreviousPoint.X) > 2 || Math.Abs(drag.Y - dragPreviousPoint.Y) > 2)
            {
                var item = GetObjectDataFromPoint(lb, e.GetPosition(lb));
                for (DependencyObject d = lb.InputHitTest(drag) as Visual; d != null && d != lb; d = VisualTreeHelper.GetParent(d))
                    if (d is CxButton) return;

                isDragOn = true;
                var fe = item as FrameworkElement;

                try
                {
                    // The row StackPanel itself is the drag data, which listBox1_Drop reads back
                    // by the type StackPanel.
                    if (fe != null) DragDrop.DoDragDrop(lb, fe, DragDropEffects.Move);
                }
                catch
                {
                    // A failed drag resets the state so that a new drag can start.
                    resetDragDrop();
                }

                resetDragDrop();
            }
            else
            {
                dragPreviousPoint = drag;
            }
        }

        private void listBox1_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void resetDragDrop()
        {
            dragPreviousPoint = new Point(0, 0);
            isDragOn = false;
        }

        /// <summary>
        /// The fixed width of 150 makes the buttons start at the same horizontal position in every
        /// row.
        /// </summary>
        private void setChckBoxProperties(CxCheckBox chckBox)
        {
            chckBox.ValueChanged += chckBox_ValueChanged;
            chckBox.Width = 150;
            chckBox.Focusable = false;
            chckBox.FontSize = 12;
            chckBox.Foreground = Brushes.White;
            chckBox.PreviewMouseWheel += chckBox_PreviewMouseWheel;
        }

        /// <summary>
        /// The list is collapsed, taking no space, while the default setup is chosen.
        /// </summary>
        private void setControlVisibility(bool val)
        {
            if (val)
                listBox1.Visibility = Visibility.Collapsed;
            else
                listBox1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Replaces all rows with one row per item of AppointmentLabels.allItems, in that order,
        /// all checked or all unchecked. Full-patient-info items get rows only when fullPatientInfo
        /// is true.
        /// </summary>
        private void setDefault(bool defaultValue = true)
        {
            ChckBoxes.Clear();
            var items = AppointmentLabels.allItems.Where(x => fullPatientInfo || !AppointmentLabels.fullPatientInfoItems.Contains(x));
            if (defaultValue)
                foreach (var item in items) addItem(item, true);
            else
                foreach (var item in items) addItem(item, false);
        }

        /// <summary>
        /// Shows the buttons on the row under the pointer and hides them on all other rows. The
        /// visibility check stops this from running on every move within the same row. The catch
        /// swallows errors, such as those from a row with fewer children.
        /// </summary>
        private void stack_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var stack = sender as StackPanel;
            if (stack != null)
                try
                {
                    if ((stack.Children[1] as FrameworkElement).Visibility != Visibility.Visible)
                    {
                        setBtnsVisibility(stack, true);
                        foreach (StackPanel item in ChckBoxes)
                            if (item.Tag != stack.Tag)
                                setBtnsVisibility(item, false);
                    }
                }
                catch
                {
                    //do nothing
                }
        }

        /// <summary>
        /// Moves the row one place up, or from the top to the bottom. Scanning from the start,
        /// secondItem ends as the row just above the clicked one; if the clicked row is first,
        /// secondItem is the last row. Example: in [A,B,C], up on C gives index 1 and [A,C,B]; up
        /// on A gives index 2, and after the removal inserting at 2 appends A, giving [B,C,A].
        /// </summary>
        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            var firstItem = ChckBoxes.Where(x => x.Tag == (sender as FrameworkElement).Tag).FirstOrDefault();
            FrameworkElement secondItem = null;

            foreach (var chckBox in ChckBoxes)
            {
                if (chckBox.Tag == firstItem.Tag && secondItem == null)
                {
                    secondItem = ChckBoxes.Last();
                    break;
                }

                if (secondItem == null)
                    secondItem = chckBox;
                else
                {
                    if (chckBox.Tag == firstItem.Tag) break;
                    secondItem = chckBox;
                }
            }

            if (firstItem != null && secondItem != null)
            {
                var index = ChckBoxes.IndexOf(secondItem);

                ChckBoxes.Remove(firstItem);
                ChckBoxes.Insert(index, firstItem);

                listBox1.SelectedItem = firstItem;
            }
        }
    }
}
