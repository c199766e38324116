/*
 * Gives a WorkingHoursModel in the DataContext two callbacks that turn its validation errors and
 * captioned notes into message boxes over this control. The synchronize button hands the model an
 * action tied to this control's Dispatcher, through which it reports the result. The model decides
 * when any of these run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using cz.valvivex.com.EBooking;
using CxControls;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for WorkingHoursUserControl.xaml
    /// </summary>
    public partial class WorkingHoursUserControl : UserControl
    {
        public WorkingHoursUserControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += (sender, e) =>
            {
                // Deferred to DataBind priority so DataContext is read after pending binding work
                // on the queue. A context that is not a WorkingHoursModel leaves any earlier model
                // holding its old callbacks.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                {
                    WorkingHoursModel model = DataContext as WorkingHoursModel;
                    if (model != null)
                    {
                        model.ErrorMessageService = ShowErrors;
                        model.InfoMessageService = ShowMessage;
                    }
                }));
            };


        }

        private void ShowErrors(cz.valvivex.com.EBooking.ValidationError[] errors)
        {
            string message = string.Empty;
            foreach (cz.valvivex.com.EBooking.ValidationError err in errors)
            {
                // Each message ends with a line break, so errors "A" and "B" give "A", newline,
                // "B", newline. An empty array shows an empty box.
                message += string.Format("{0}{1}", err.Message, Environment.NewLine);
            }
            _Extensions._ShowAsMessageBox(this, "Chyba validace", message, new CxButton[] { CxButton.OK }, CxMessageIcons.Error);
        }

        private void ShowMessage(string caption, string msg)
        {
            TextBlock tb = new TextBlock();
            tb.Text = msg;
            tb.TextWrapping = TextWrapping.Wrap;
            // The 400-unit cap makes long text wrap instead of widening the box.
            tb.MaxWidth = 400;

            _Extensions._ShowAsMessageBox(this, caption, tb, new CxButton[] { CxButton.OK }, CxMessageIcons.Help);
        }

        private void SynchronizeCalendarDefinitionCxButton_Click(object sender, RoutedEventArgs e)
        {
            WorkingHoursModel model = this.DataContext as WorkingHoursModel;

            if (model != null)
            {
                Action<EBooking.EServices.MessageBoxInfo> dispatchedMessageAction =
                    (EBooking.EServices.MessageBoxInfo messageInfo) =>
                    {
                        _Extensions._ShowAsMessageBox(esButton, messageInfo.Title,
                                    new System.Windows.Controls.Label() { Content = messageInfo.Message },
                                    new CxButton[] { CxButton.OK }, messageInfo.IsSuccessful ? null : CxMessageIcons.Error, ParkingMode.TargetBottom);
                    };

                // The action is paired with this control's Dispatcher so it runs on the thread
                // that owns esButton. IsSuccessful false picks the error icon, and true leaves the
                // icon null.
                model.SynchronizeCalendarClick(new EBooking.EServices.DispatchedMessageBoxInfo(Dispatcher, dispatchedMessageAction));
            }
        }
    }
}
