/*
 * Hosts the working-hours, activities, users and calendar tabs over one WorkingHoursMainModel. The
 * model is initialised with the dispatcher once a DataContext arrives. The users tab's button
 * starts calendar synchronisation and shows its result in a message box. Selecting the activities
 * tab while a rule is being edited shows an error.
 */
using EBooking.EServices;
using EBooking.WorkingHours;
using CxControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EBooking.UserControls;
using System;

namespace EBooking.Forms
{
  /// <summary>
  /// Interaction logic for WorkingHoursNewForm.xaml
  /// </summary>
  public partial class WorkingHoursNewForm : UserControl
  {
    public WorkingHoursNewForm()
    {
      InitializeComponent();

      DataContextChanged += (sender, e) =>
      {
        // The call is deferred through the dispatcher, so whichever DataContext is current when it
        // runs gets initialised; any other type is skipped.
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
          {
            var model = DataContext as WorkingHoursMainModel;
            if (model != null)
            {
              model.Init(Dispatcher);
            }
          }));
      };
    }

    private void SynchronizeCalendarDefinitionCxButton_Click(object sender, RoutedEventArgs e)
    {
      var model = DataContext as WorkingHoursMainModel;

      if (model != null)
      {
        // The model reports its result through this action. A successful result shows no icon, and
        // a failure shows the error icon.
        Action<MessageBoxInfo> msgAction = (MessageBoxInfo messageInfo) =>
          {
            esButton._ShowAsMessageBox(
            messageInfo.Title,
              new Label() { Content = messageInfo.Message },
              new[] { CxButton.OK },
              (messageInfo.IsSuccessful) ? null : CxMessageIcons.Error,
              ParkingMode.LeftTop);
          };

        model.SynchronizeCalendarClick(new DispatchedMessageBoxInfo(Dispatcher, msgAction));
      }
    }

    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (activityTab != null && activityTab.IsSelected == true)
      {
        var model = DataContext as WorkingHoursMainModel;
        if (model != null && model.WorkingHoursModel.CalendarDetailModel.IsEditMode == true)
        {
          // Only a warning is shown; the tab switch itself still happens.
          this._ShowAsMessageBub("V průběhu editace pravidla není možné manipulovat s činnostmi.",
                string.Empty,
                new[] { CxButton.OK }, CxMessageIcons.Error);
        }
      }
    }
  }
}
