/*
 * The settings ("Implementation") form over an ImplementationFormModel. Check boxes bind straight
 * to the configuration (the model's ImplementationFormConfig); the template choices, the activity
 * and free-time-block selections, the reminder calendars, the appointment label layout and the
 * user permissions are kept aside and written to the configuration by Save. It also opens the
 * ClickDoc activation and the service functions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using CxControls;
using EBooking.UserControls;

namespace EBooking.Forms
{
    public partial class ImplementationForm : UserControl
    {
        /// <summary>
        /// Disposed when the form unloads.
        /// </summary>
        private readonly ImplementationFormModel model;
        /// <summary>
        /// Stays null when permission settings are off; Save and the unload handler check for that.
        /// </summary>
        private readonly PermissionsUserModel permissionsModel;

        public ImplementationForm(ImplementationFormModel model)
        {
            this.model = model;
            this.InitializeComponent();

            IImplementationFormModelParent config = model.ImplementationFormConfig;
            // Each template model lists the templates kept as XML in the configuration and
            // preselects the one whose Id is the stored default.
            model.SmsTemplateModel = CreateSmsTemplateModel(config.AllSmsTemplates, config.DefaultSmsTemplateId);
            model.SmsForChDateTemplateModel = CreateSmsTemplateModel(config.AllSmsForChDateTemplates, config.DefaultSmsForChDateTemplateId);
            model.SmsForStornoTemplateModel = CreateSmsTemplateModel(config.AllSmsForStornoTemplates, config.DefaultSmsForStornoTemplateId);
            model.EmailTemplateModel = CreateEmailTemplateModel(config.AllEmailTemplates, config.DefaultEmailTemplateId);
            // Reminder calendars are handed to the model only when both the stored list and the
            // model's calendar list exist.
            if (config.SmsSelectedCalendarsForReminder != null && model.SMSForReminderSelectedCalendarsModel != null)
            {
                model.SetSmsForReminderSelectedCalendars(config.SmsSelectedCalendarsForReminder);
            }

            this.appointmentLabelControl.FullPatientInfo = config.FullPatientInfo;
            this.appointmentLabelControl.Values = config.AppointmentLabel;
            // A null customization flag counts as not customized, so the control starts in its
            // default setup.
            this.appointmentLabelControl.DefaultSetup = !(config.AppointmentLabelCustomizationEnabled ?? false);

            if (model.PermissionsSettingsEnabled())
            {
                this.permissionsModel = new PermissionsUserModel(model);
                // The permissions editor opens on the logged-in user.
                this.permissionsModel.SelectLoggedUser();
                this.permissionsControl.DataContext = this.permissionsModel;
            }
            else
            {
                this.permissionsTab.Visibility = Visibility.Collapsed;
            }

            this.DataContext = model;
            // Both models are disposed when the form is unloaded, whether it was closed by Save or
            // by Close.
            this.Unloaded += (s, e) =>
            {
                if (this.permissionsModel != null)
                {
                    this.permissionsModel.Dispose();
                }
                this.model.Dispose();
            };
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            IImplementationFormModelParent config = this.model.ImplementationFormConfig;

            SMSTemplate sms = this.model.SmsTemplateModel.SelectedTemplate;
            // A template is written only when one is selected; with none selected the configured
            // default stays as it was. The XML and the Id are both stored.
            if (sms != null)
            {
                config.DefaultSmsTemplate = ConfigHelper.GetXmlFromSmsTemplate(sms);
                config.DefaultSmsTemplateId = sms.Id;
            }
            sms = this.model.SmsForChDateTemplateModel.SelectedTemplate;
            if (sms != null)
            {
                config.DefaultSmsForChDateTemplate = ConfigHelper.GetXmlFromSmsTemplate(sms);
                config.DefaultSmsForChDateTemplateId = sms.Id;
            }
            sms = this.model.SmsForStornoTemplateModel.SelectedTemplate;
            if (sms != null)
            {
                config.DefaultSmsForStornoTemplate = ConfigHelper.GetXmlFromSmsTemplate(sms);
                config.DefaultSmsForStornoTemplateId = sms.Id;
            }
            EmailTemplate email = this.model.EmailTemplateModel.SelectedTemplate;
            if (email != null)
            {
                config.DefaultEmailTemplate = ConfigHelper.GetXmlFromEmailTemplate(email);
                config.DefaultEmailTemplateId = email.Id;
            }

            // Each Get… returns null when the user left that selection untouched.
            string[] values = this.model.GetSmsSelectedActivities();
            // The stored activity list is replaced only when the model returns a new one.
            if (values != null)
            {
                config.SmsSelectedActivities = values;
            }
            values = this.model.GetSmsForChDateSelectedActivities();
            if (values != null)
            {
                config.SmsForChDateSelectedActivities = values;
            }
            values = this.model.GetSmsForStornoSelectedActivities();
            if (values != null)
            {
                config.SmsForStornoSelectedActivities = values;
            }
            values = this.model.GetUserSelectedFreeTimeBlocks();
            if (values != null)
            {
                config.UserSelectedFreeTimeBlocks = values;
            }
            // Reminder calendars follow the same rule: null keeps the stored list.
            Guid[] reminderCalendars = this.model.GetSmsForReminderSelectedCalendars();
            if (reminderCalendars != null)
            {
                config.SmsSelectedCalendarsForReminder = reminderCalendars;
            }

            // The inverse of the mapping in the constructor: a default setup is stored as
            // customization off.
            config.AppointmentLabelCustomizationEnabled = !this.appointmentLabelControl.DefaultSetup;
            config.AppointmentLabel = this.appointmentLabelControl.Values;

            if (this.permissionsModel != null)
            {
                // Permissions are saved through their own model, not through the configuration.
                this.permissionsModel.SavePermissions();
            }

            // Save closes with the model's calendar-refresh flag; Close passes null instead.
            this._QuitMyWnd(this.model.IsCalendarRefreshNeeded);
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd(null);
        }

        private void clickDocBtn_Click(object sender, RoutedEventArgs e)
        {
            var activation = new ClickDocActivation(this.model.ImplementationFormModelDataManager);
            // The activation form opens 40 pixels right of and below this form's top-left corner,
            // in screen coordinates.
            this._ShowAsEmptyWnd(activation, this.PointToScreen(new Point(40, 40)));
        }

        private void serviceFunctionsBtn_Click(object sender, RoutedEventArgs e)
        {
            var serviceFunctionsModel = this.model.CreateServiceFunctionsModel();
            // The data is loaded before the form is shown, so the form opens already filled.
            serviceFunctionsModel.LoadData();
            var form = new ServiceFunctionsForm() { DataContext = serviceFunctionsModel };
            this._ShowAsEmptyWnd(form, this.PointToScreen(new Point(40, 40)));
        }

        private static SmsTemplateModel CreateSmsTemplateModel(XmlDocument[] templates, Guid defaultId)
        {
            var result = new SmsTemplateModel();
            // A missing template array gives an empty list; SMS templates that parse to null are
            // left out.
            result.Templates = (templates ?? new XmlDocument[0]).Select(ConfigHelper.GetSmsTemplateFromXml).Where(t => t != null).ToArray();
            // When no template has the default Id, nothing is selected and Save leaves that
            // default unchanged.
            result.SelectedTemplate = result.Templates.FirstOrDefault(t => t.Id == defaultId);
            return result;
        }

        private static EmailTemplateModel CreateEmailTemplateModel(XmlDocument[] templates, Guid defaultId)
        {
            var result = new EmailTemplateModel();
            // A missing template array gives an empty list here too.
            result.Templates = (templates ?? new XmlDocument[0]).Select(ConfigHelper.GetEmailTemplateFormXml).ToArray();
            result.SelectedTemplate = result.Templates.FirstOrDefault(t => t.Id == defaultId);
            return result;
        }
    }
}
