/*
 * Lets the user pick the active activity or free time block for the calendar from a popup search
 * window, or clear both. When the DataContext changes, a handler queued at DataBind priority
 * subscribes to the model's PopActivitySelectionEvent, so the model can open the same popup that
 * the arrow button opens. Choosing an Activity clears the free time block, and choosing a
 * FreeTimeBlock clears the activity, so at most one of them is set. Every path that has a model
 * ends by returning focus to the calendar control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CxControls;

namespace EBooking.UserControls {
    /// <summary>
    /// Interaction logic for ActiveActivity.xaml
    /// </summary>
    public partial class ActiveActivity : UserControl {
        public ActiveActivity() {
            InitializeComponent();
            this.DataContextChanged += (s, e) => {
                // AfterdataBind
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
                    var model = this.DataContext as ActiveActivityModel;
                    if (model != null) {
                        model.PopActivitySelectionEvent += () => {
                            activePatient_SelectActivity();
                        };
                    }
                }));
            };
        }

        private void activePatient_SelectActivity() {
            // PointToScreen throws when the control is not attached to a presentation source, so
            // the popup is skipped while the control is not shown.
            if (PresentationSource.FromVisual(this) == null) return;

            FrameworkElement fe = this;
            // The anchor is the control's top-left corner moved by -20 and -17 and converted to
            // screen coordinates.
            var anchorPoint = PointToScreen(new Point(-20, -17));
            var model = this.DataContext as ActiveActivityModel;
            if (model != null) {
                var activitySearch = new ActivityTypesSearch(model.ActivityTypesSearch, false, false, null, null, false, false, true);
                object rsObj = fe._ShowAsEmptyWnd(activitySearch, anchorPoint, quitMode: QuitMode.ClickOut, animationMode: AnimationMode.Fade, animationTime: model.AnimationTime);
                // A null result leaves both selections unchanged, but focus still returns to the
                // calendar.
                if (rsObj != null) {
                    if (rsObj is Activity) {
                        // The free time block is cleared before the activity is set, and the
                        // mirror branch does the reverse, so the two never stay set together.
                        model.SetActiveFreeTimeBlock(null);
                        var activity = (Activity)rsObj;
                        model.SetActiveActivity(activity);
                    } else if (rsObj is cz.valvivex.com.EBooking.FreeTimeBlock) {
                        model.SetActiveActivity(null);
                        var ftb = (cz.valvivex.com.EBooking.FreeTimeBlock)rsObj;
                        model.SetActiveFreeTimeBlock(ftb);
                    }
                }
                model.FocusCalendarControl();
            }
        }

        private void arrowActivityListButton_Click(object sender, RoutedEventArgs e) {
            activePatient_SelectActivity();
        }

        private void cancelActivity_Click(object sender, RoutedEventArgs e) {
            // Clears both kinds of selection, so the calendar is left with no active activity and
            // no free time block.
            var model = this.DataContext as ActiveActivityModel;
            if (model != null) {
                model.SetActiveActivity(null);
                model.SetActiveFreeTimeBlock(null);
                model.FocusCalendarControl();
            }
        }
    }
}
