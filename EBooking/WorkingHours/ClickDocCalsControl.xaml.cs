/*
 * Code-behind for a list of calendar working-hour rows backed by a ClickDocCalsModel from the
 * DataContext. A DataContext change only queues the model's Init with this dispatcher. Row clicks
 * set the model's selected item and keys drive its previous and next command. The header's last
 * column follows the scroll bar state, and the first Loaded subscribes to the model once and
 * selects its first row.
 */
namespace EBooking.WorkingHours;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CxControls;
using System.ComponentModel;
using cz.valvivex.com.EBooking;

/// <summary>
/// Interaction logic for ClickDocCalsControl.xaml
/// </summary>
public partial class ClickDocCalsControl : UserControl
{
    private bool _isloaded = false;

    public ClickDocCalsControl()
    {
        InitializeComponent();

        DataContextChanged += (sender, e) =>
        {
            // Runs at DataBind priority after the change handler returns; unlike the user list, no
            // dialog callbacks are set here.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                var model = DataContext as ClickDocCalsModel;
                if (model != null)
                {

                    model.Init(this.Dispatcher);
                }
            }));
        };
    }

    private void GridItemTemplate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Only a plain Grid, the row template root, passes this exact-type check.
        if (sender != null && sender.GetType() == typeof(Grid))
        {
            var itempresenter = (sender as Grid).DataContext as ClickDocCalsWHInfoPresenter;

            var model = DataContext as ClickDocCalsModel;
            if (model != null && itempresenter != null)
            {
                model.SelectedItem = itempresenter;
            }
        }
    }
    private void headeritemscontrol_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        var model = DataContext as ClickDocCalsModel;
        if (model != null)
        {
            // Every key is lowercased, for example Key.Down becomes "down", and left unhandled for
            // the rest of the tree.
            model.SelectPrevNextActCommand.Execute(e.Key.ToString().ToLower());
        }
    }
    private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A replaced row collection can change whether the vertical bar is needed, so the header
        // is resized.
        if (e.PropertyName == "ClickDocCalsWHInfos")
        {
            ResizeLastColumnInGrid();
        }
    }

    private void ResizeLastColumnInGrid()
    {
        var scrollViewer = this.headeritemscontrol.GetChildOfType<ScrollViewer>();
        if (scrollViewer != null)
        {
            // A last column of 30 pixels without the vertical bar and 47 with it keeps the header
            // widened by 17 pixels while the bar shows.
            if (scrollViewer.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Visible)
            {
                System.Windows.GridLength length = new GridLength(30, GridUnitType.Pixel);
                this.lastColumnDef.Width = length;
            }
            else
            {
                System.Windows.GridLength length = new GridLength(47, GridUnitType.Pixel);
                this.lastColumnDef.Width = length;
            }
        }
    }

    private void scrollViewItemPres_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        this.ResizeLastColumnInGrid();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        this.ResizeLastColumnInGrid();

        if (!_isloaded)
        {
            var model = DataContext as ClickDocCalsModel;
            if (model != null)
            {
                // Subscribed only once, guarded by _isloaded, and only for the model present at
                // the first Loaded.
                model.PropertyChanged += model_PropertyChanged;
                var selectedItem = model.ClickDocCalsWHInfos.FirstOrDefault();
                if (selectedItem != null)
                {
                    model.SelectedItem = selectedItem;
                }
                _isloaded = true;
            }
        }
    }
}
