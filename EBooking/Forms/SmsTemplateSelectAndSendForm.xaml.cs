/*
 * Dialog that lets the user pick an SMS template and then closes its window with a ResultAction.
 * The constructor fills the list from the model and falls back to the single default template when
 * the model has none. Each selection writes the chosen template back to the model's
 * DefaultSmsTemplate, so the caller reads the choice from the model after SEND.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CxControls;

namespace EBooking.Forms
{
    public partial class SmsTemplateSelectAndSendForm : UserControl
    {
        /// <summary>
        /// Result passed to the hosting window: SEND from the OK button, NOTHING from cancel.
        /// </summary>
        public enum ResultAction
        {
            SEND,
            NOTHING
        }

        public SmsTemplateSelectAndSendForm(SmsTemplateSelectAndSendFormModel model)
        {
            this.DataContext = model;
            this.InitializeComponent();

            if(model != null)
            {
                // A null or empty template array falls back to one entry built from
                // DefaultSmsTemplate.
                SMSTemplate selected = model.DefaultSmsTemplate;
                if(model.AllSmsTemplates == null || model.AllSmsTemplates.Length == 0)
                {
                    this.combo.Enum.Add(new IoEnumItem(selected, selected.Name));
                }
                else
                {
                    foreach(var sms in model.AllSmsTemplates)
                    {
                        this.combo.Enum.Add(new IoEnumItem(sms, sms.Name));
                    }
                    selected = model.AllSmsTemplates.FirstOrDefault(sms => sms.Name == selected.Name) ?? selected;
                }
                // Preselects the entry whose name matches the current default template.
                this.combo.Value = selected;
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as SmsTemplateSelectAndSendFormModel;
            if(model != null)
            {
                this.Visibility = Visibility.Hidden;
            }
            this._QuitMyWnd(SmsTemplateSelectAndSendForm.ResultAction.SEND);
        }

        private void StornoBtn_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd(SmsTemplateSelectAndSendForm.ResultAction.NOTHING);
        }

        private void combo_ValueChanged(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as SmsTemplateSelectAndSendFormModel;
            if(model != null)
            {
                // Only SMSTemplate values update the model; any other value leaves the previous
                // default in place.
                if(this.combo.Value is SMSTemplate)
                {
                    model.DefaultSmsTemplate = this.combo.Value as SMSTemplate;
                }
            }
        }
    }
}
