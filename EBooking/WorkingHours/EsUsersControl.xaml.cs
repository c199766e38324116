/*
 * Code-behind for a list of user working-hour rows whose selection and editing state live in the
 * EsUsersModel taken from the DataContext. When the DataContext changes, the model is given dialog
 * callbacks and then Init with this control's dispatcher. On the first Loaded the view subscribes
 * to the model's property changes and selects the first row. Row clicks and every key pressed in
 * the list go to the model, and the header's last column is resized whenever the vertical scroll
 * bar may have appeared or vanished.
 */
namespace EBooking.WorkingHours;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CxControls;
using System.ComponentModel;
using cz.valvivex.com.EBooking;

/// <summary>
/// Interaction logic for EsUsersControl.xaml
/// </summary>
public partial class EsUsersControl : UserControl
{
    /// <summary>
    /// Set once a model has been subscribed and given its first selection, so later Loaded events
    /// do not add model_PropertyChanged a second time.
    /// </summary>
    private bool _isloaded = false;

    public EsUsersControl()
    {
        InitializeComponent();

        DataContextChanged += (sender, e) =>
        {
            // Queued at DataBind priority, so the wiring runs after this handler returns instead
            // of during the DataContext change itself.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                var model = DataContext as EsUsersModel;
                if (model != null)
                {
                    model.QuestionMessageService = (caption, msg) =>
                    {
                        var result = this._ShowAsMessageBox(caption, msg, new List<CxButton>() { CxButton.Yes, CxButton.No }, CxMessageIcons.Question, ParkingMode.Dislocation) as CxButton;

                        // A null result, as when the dialog closes without a button, counts as No.
                        return result != null && result.SysName == CxButton.Yes.SysName;
                    };
                    model.ErrorMessageService = (msg) =>
                    {
                        this._ShowAsMessageBub("Chyba", msg, new List<CxButton>() { CxButton.OK }, CxMessageIcons.Error, ParkingMode.Dislocation, QuitMode.Modal);
                        return;
                    };
                    model.Init(this.Dispatcher);
                }
            }));
        };
    }

    private void GridItemTemplate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The exact-type test lets only a plain Grid through, which is the row template's root; a
        // type derived from Grid would be ignored.
        if (sender != null && sender.GetType() == typeof(Grid))
        {
            var itempresenter = (sender as Grid).DataContext as UserWHInfoPresenter;

            var model = DataContext as EsUsersModel;
            if (model != null && itempresenter != null)
            {
                model.SelectedItem = itempresenter;
            }
        }
    }
    private void headeritemscontrol_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        var model = DataContext as EsUsersModel;
        if (model != null)
        {
            // The key name is lowercased before the model sees it, for example Key.Up becomes
            // "up"; every key is passed on and the event is not marked handled.
            model.SelectPrevNextActCommand.Execute(e.Key.ToString().ToLower());
        }
    }
    private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "UserWHInfos")
        {
            ResizeLastColumnInGrid();
        }
        // Focus moves to labelEsTb only when the edit button state changes while the model is in
        // edit mode.
        if (e.PropertyName == "EditButtonEnabled" && ((DataContext as EsUsersModel).IsEditMode))
        {
            labelEsTb.Focus();
        }
    }

    private void ResizeLastColumnInGrid()
    {
        var scrollViewer = this.headeritemscontrol.GetChildOfType<ScrollViewer>();
        if (scrollViewer != null)
        {
            // The header sits above the ScrollViewer, so its last column is 30 pixels without a
            // vertical bar and 47 with one, leaving 17 extra pixels while the bar shows.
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
            var model = DataContext as EsUsersModel;
            if (model != null)
            {
                // Only the model present at the first Loaded is subscribed; a model set later
                // still gets Init but no PropertyChanged handler from here.
                model.PropertyChanged += model_PropertyChanged;
                var selectedItem = model.UserWHInfos.FirstOrDefault();
                if (selectedItem != null)
                {
                    model.SelectedItem = selectedItem;
                }
                _isloaded = true;
            }
        }
    }
}
