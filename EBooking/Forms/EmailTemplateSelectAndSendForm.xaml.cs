/*
 * Lets the user pick an e-mail template from a list and send it through
 * EmailTemplateSelectAndSendFormModel. The constructor fills the list from the model's templates
 * and preselects the default one by name. Each change of selection writes the chosen template back
 * to the model's DefaultEmailTemplate, so OK sends whatever was selected last. Cancel and Escape
 * close without sending.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.Forms
{
    /// <summary>
    /// Interaction logic for EmailTemplateSelectAndSendForm.xaml
    /// </summary>
    public partial class EmailTemplateSelectAndSendForm : UserControl
    {
        public EmailTemplateSelectAndSendForm(EmailTemplateSelectAndSendFormModel model)
        {
            if (model != null) this.DataContext = model;
            InitializeComponent();
            combo.Validator = null;
            if (model != null)
            {


                // A null or empty template array falls back to a one-item list holding just the
                // default template.
                EmailTemplate selected = model.DefaultEmailTemplate;
                if (model.AlEmailTemplates == null || model.AlEmailTemplates.Length == 0)
                {
                    combo.Enum.Add(new IoEnumItem(selected, selected.Name));

                }
                else
                {
                    foreach (EmailTemplate og in model.AlEmailTemplates)
                    {
                        combo.Enum.Add(new IoEnumItem(og, og.Name));
                    }
                    selected = model.AlEmailTemplates.FirstOrDefault(x => x.Name == selected.Name) ?? selected;
                }
                // The preselection is matched by the default template's name, not by the object.
                combo.Value = selected;
            }
        }

        private void combo_ValueChanged(object sender, RoutedEventArgs e)
        {
            EmailTemplateSelectAndSendFormModel model = this.DataContext as EmailTemplateSelectAndSendFormModel;
            
            // Text with surrounding spaces is trimmed first, and this call ends without touching
            // the model; for example " Reminder " becomes "Reminder".
            if (combo.Text.Trim().Length != combo.Text.Length)
            {
                combo.Text = combo.Text.Trim();
                return;
            }

            if (model != null)
            {
                // Value may be the EmailTemplate object itself. Otherwise it is matched by name
                // against the trimmed template names, so "Reminder" finds a template named
                // "Reminder ". If nothing matches, the previous default is kept.
                EmailTemplate newEmailTemplateData = combo.Value as EmailTemplate;
                if (newEmailTemplateData != null)
                {
                    EmailTemplate newEmailTemplate = combo.Value as EmailTemplate;
                    model.DefaultEmailTemplate = newEmailTemplate;
                }
                else
                {
                    EmailTemplate ogEditRecord = (from x in model.AlEmailTemplates where x.Name.Trim() == combo.Value.ToString() select x).FirstOrDefault();
                    if (ogEditRecord != null)
                    {
                        model.DefaultEmailTemplate = ogEditRecord;
                    }
                }
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            EmailTemplateSelectAndSendFormModel model = this.DataContext as EmailTemplateSelectAndSendFormModel;
            
            if (model != null)
            {
                // Sends and closes only when a model is present; without one, OK does nothing.
                model.Send();
                this._QuitMyWnd("", null);
            }
        }

        private void StornoBtn_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd("", null);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown sees Escape before the child controls do, so it closes the dialog
            // even while the list has focus.
            if (e.Key == Key.Escape)
            {
                this._QuitMyWnd("", null);
            }
        }
    }
}
