/*
 * Renders one print column header that can filter its data and be resized by dragging. Once an
 * IPrintColumnExtended data context arrives, the filter button follows the model's IsFiltered
 * notifications and hover. The button opens a FilterMultiSelectList popup, and an accepted
 * selection becomes the column's FilteredObjects. For a PrintHeaderColumnModel, a press on moveRec
 * records a start point, and positions later sent through the model's MouseMoved event set the
 * column Width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using CxControls;

namespace EBooking.Print
{
    /// <summary>
    /// Interaction logic for PrintColumnControl.xaml
    /// </summary>
    public partial class PrintColumnControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender for every left-button press on the label.
        /// </summary>
        public event MouseButtonEventHandler PreviewMouseLeftButtonDownToDragAndDrop;
        /// <summary>
        /// Top-left corner of this control, recorded when the resize handle is pressed. It is
        /// cleared only when MouseMoved gets no position, and while it is set, moves change the
        /// width.
        /// </summary>
        System.Nullable<System.Windows.Point> startPoint;
        /// <summary>
        /// Model whose events this control currently listens to.
        /// </summary>
        IPrintColumnExtended hookedModel;
        
        public PrintColumnControl()
        {
            InitializeComponent();

            DataContextChanged += (sender, e) =>
                {
                    // Deferred to the dispatcher so the hookup reads DataContext after the change
                    // event has finished.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        var c = this.DataContext as IPrintColumnExtended;
                        if (hookedModel != null)
                        {
                            hookedModel.PropertyChanged -= Model_PropertyChanged;
                            if (hookedModel is PrintHeaderColumnModel)
                            {
                                (hookedModel as PrintHeaderColumnModel).MouseMoved -= PrintColumnControl_MouseMoved;
                            }
                        }
                        hookedModel = c;
                        if (c != null)
                        {
                            c.PropertyChanged += Model_PropertyChanged;
                            // Run once at once so the button matches a filter the model already
                            // has.
                            SetFilterVisibility();

                            if (c is PrintHeaderColumnModel)
                            {
                                (c as PrintHeaderColumnModel).MouseMoved += PrintColumnControl_MouseMoved; 
                            }
                        }
                    }));
                };
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFiltered")
            {
                SetFilterVisibility();
            }
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            IPrintColumnExtended c = this.DataContext as IPrintColumnExtended;
            if (c != null)
            {
                // The selection is read inside the using block, before the list model is disposed.
                using (MultiSelectListModel msl = new MultiSelectListModel(c.GetSelectableData(), "", new MultiSelectListStrategySelectAllWithAll(), "", ""))
                {
                    FilterMultiSelectList flil = new FilterMultiSelectList();
                    flil.DataContext = msl;

                    Button filterButton = FilterButton;
                    // The popup is anchored at a fixed offset from the button, converted to screen
                    // coordinates.
                    Point TopPosPoint = filterButton.PointToScreen(new Point(33, -4));
                    object AcceptPopup = filterButton._ShowAsEmptyWnd(flil, TopPosPoint, QuitMode.DOUBLEQUIT, AnimationMode.TOPFROMBUTTON, 500);

                    // Only a non-null result is applied, and an accepted empty selection stores an
                    // empty array.
                    if (AcceptPopup != null)
                    {
                        List<object> SelectedObjects = msl.GetSelectedObjects();
                        c.FilteredObjects = SelectedObjects.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Zobrazi, skryje ikonu filtru
        /// </summary>
        private void SetFilterVisibility()
        {
            var model = this.DataContext as IPrintColumnExtended;
            // Visible only when FilteredObjects has at least one item; null or empty hides the
            // button.
            if ((model != null) && (model.FilteredObjects != null) && (model.FilteredObjects.Count() > 0))
            {
                FilterButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                FilterButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering shows the filter button on any extended column, filtered or not. The resize
            // handle appears only on header columns that are not the last one.
            if (this.DataContext is IPrintColumnExtended)
            {
                FilterButton.Visibility = System.Windows.Visibility.Visible;
            }
            
            var target = this.DataContext as PrintHeaderColumnModel;
            if ((target != null)&&!target.IsLastHeaderColumn)
            {
                moveRec.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restores the button to match the filter state and always hides the handle.
            SetFilterVisibility();
            moveRec.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Label_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PreviewMouseLeftButtonDownToDragAndDrop != null)
            {
                PreviewMouseLeftButtonDownToDragAndDrop(this, e);
            }
        }
        private void moveRec_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // start point relativne vuci oknu
            startPoint = this.TranslatePoint(new Point(0, 0), Window.GetWindow(this));
            // Handled so the press on the handle stops bubbling to ancestors.
            e.Handled = true;
        }
        private void PrintColumnControl_MouseMoved(Point? currentPosition)
        {
            // A null position ends the resize.
            if( currentPosition.HasValue == false)
            {
                startPoint = null;
            }
            if (startPoint != null)
            {
                //namiram doprava
                if (startPoint.Value.X < currentPosition.Value.X)
                {
                    // The width is the horizontal distance from the recorded start; for example, a
                    // start X of 120 and a pointer X of 300 give 180. A pointer at or left of the
                    // start leaves Width unchanged.
                    var width = Math.Abs(startPoint.Value.X - currentPosition.Value.X);
                    var target = this.DataContext as PrintHeaderColumnModel;
                    if (target != null)
                    {
                        target.Width = width;
                    }
                }
            }
        }
    }
}
