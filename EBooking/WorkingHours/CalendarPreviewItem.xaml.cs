/*
 * Shows one person's working-hour schedule on a zoomable scale and lets the user add a new rule
 * for them. When a CalendarPreviewItemModel arrives as DataContext, the control gives it callbacks
 * for the scale width and for yes/no questions. It then initialises the model with the dispatcher
 * and a stream of size changes. The plus button opens a rule-choice dialog, turns the chosen
 * option into a rule type and start date, and passes them to CreateNewRule, showing an error box
 * for its duplicate exceptions. Ctrl with the mouse wheel over the scale zooms through the model.
 */
using CxControls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;
using EBooking.WorkingHours.Exceptions;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for CalendarPreviewItem.xaml
    /// </summary>
    public partial class CalendarPreviewItem : System.Windows.Controls.UserControl
    {
        public CalendarPreviewItem() {
            this.InitializeComponent();

            // The wiring is queued at DataBind priority instead of running inline, so it happens
            // after the new DataContext has settled. If the new context is not a
            // CalendarPreviewItemModel, nothing is wired.
            this.DataContextChanged += (sender, e) => {
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => {
                    var model = this.Model;
                    if (model != null) {
                        // The delegate reads ActualWidth on every call, so the model always gets
                        // the current width of the scale area rather than a value captured now.
                        model.ActualWidthService = () => this.scaleGrid.ActualWidth;
                        model.QuestionMessageService = (caption, msg) => {
                            var answer = this._ShowAsMessageBox(caption, msg, new[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Question) as CxButton;
                            // Only an explicit Yes counts as true; No, closing the box or any
                            // other result gives false.
                            return answer != null && answer.SysName == CxButton.Yes.SysName;
                        };
                        // Both services are set before Init and InitializeScales run, and Init
                        // receives the control's own SizeChanged events as an observable.
                        model.Init(this.Dispatcher, Observable.FromEventPattern<SizeChangedEventArgs>(this, "SizeChanged"));
                        model.InitializeScales();
                    }

                }));
            };
        }


        /// <summary>
        /// Defaults to Visible when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty LabelVisibilityProperty = DependencyProperty.Register(nameof(LabelVisibility), typeof(Visibility), typeof(CalendarPreviewItem),
            new FrameworkPropertyMetadata(Visibility.Visible));
        public Visibility LabelVisibility {
            get => (Visibility)GetValue(LabelVisibilityProperty);
            set => SetValue(LabelVisibilityProperty, value);
        }


        private CalendarPreviewItemModel Model {
            // Null whenever DataContext is empty or of another type, which is why the handlers
            // check it.
            get { return this.DataContext as CalendarPreviewItemModel;  }
        }

        private void plusButton_Click(object sender, RoutedEventArgs e) {
            if (this.Model != null) {
                var content = new RuleChoiceControl();
                // The dialog starts with the normal-rule option selected and its start dates
                // seeded from the current time.
                var model = new RuleChoiceControlModel { IsNormal = true };

                //datum start normal
                model.SetStartDates(DateTime.Now);

                //users
                var users = this.Model.WHRuleModels.Select(kv => kv.User).ToArray();
                model.Users = users;
                // Preselects the preview's current user by AisId; if no listed user matches, the
                // selection stays null and that null goes to CreateNewRule.
                model.SelectedUser = users.FirstOrDefault(u => u.AisId == this.Model.CurrentUser.AisId);


                content.DataContext = model;
                string msg = "Založení pravidla";
                var answer = this.plusButton._ShowAsMessageBox(msg, content, new[] { CxButton.OK, CxButton.Cancel }, CxMessageIcons.Insert) as CxButton;
                // Anything but OK, including closing the box, leaves the model untouched.
                if (answer != null && answer.SysName == CxButton.OK.SysName) {
                    //spusti se logika vkládání rule do modelu


                    //urceni datumu start
                    DateTime startDate = model.StartDateNormal;

                    //urceni type rulu podle radky kterou uzivatel zvolil kolecko
                    WHRuleType type = WHRuleType.NORMAL;

                    // pro weeek je to datum rulu , pokud prijde ruke na vice nez jedne dni, tak startDate musi ziskat datum prvniho dne obsahujiciho datum.
                    if (model.IsWeek) {
                        // Week is tested before one-day, so if both flags were set the week option
                        // wins; with neither set the rule stays Normal with StartDateNormal.
                        type = WHRuleType.ONE_WEEK;
                        startDate = model.StartDateWeekMonday;
                    }
                    else if (model.IsOneday) {
                        type = WHRuleType.ONE_DAY;
                        startDate = model.StartDateDay;
                    }

                    // Only the two duplicate exceptions are caught, and any other failure from
                    // CreateNewRule propagates out of the click handler. A level conflict is
                    // reported only for one-day and week types, so for a Normal rule it ends with
                    // no message.
                    try {
                        this.Model.CreateNewRule(startDate, type, model.SelectedUser);
                    }
                    catch (SameRuleExistsException) {
                        // The date is printed as day.month.year without leading zeros on day or
                        // month.
                        string msgDuplicateRule = string.Format("Pravidlo/výjimka pro datum {0} již existuje.", startDate.ToString("d'.'M'.'yyyy"));
                        this.plusButton._ShowAsMessageBox("Chyba", msgDuplicateRule, new[] { CxButton.OK }, CxMessageIcons.Error);
                    }
                    catch (SameRuleLevelExistsException) {
                        //pro type day
                        if(type == WHRuleType.ONE_DAY) {
                            string msgDuplicateRule = "Nelze zakládat denní výjimku v týdnu, ve kterém již existuje týdenní výjimka.";
                            this.plusButton._ShowAsMessageBox("Chyba", msgDuplicateRule, new[] { CxButton.OK }, CxMessageIcons.Error);
                        }
                        
                        //pro typ eweek
                        if (type == WHRuleType.ONE_WEEK) {
                            string msgDuplicateRule = "Nelze zakládat týdenní výjimku na týden, ve kterém již existuje denní výjimka.";
                            this.plusButton._ShowAsMessageBox("Chyba", msgDuplicateRule, new[] { CxButton.OK }, CxMessageIcons.Error);
                        }

                    }


                }
            }
        }

        private void scaleGrid_MouseWheel(object sender, MouseWheelEventArgs e) {
            if (Keyboard.IsKeyDown(Key.LeftCtrl)) {
                // Only the left Ctrl key enables zooming; a positive wheel delta passes true and a
                // negative one false.
                this.Model.ZoomScales(e.Delta > 0);
            }
        }
    }
}
