/*
 * Builds a view model for choosing and sending an email template. Template data is converted in
 * both directions between the parent's XML and EmailTemplate objects. Sending is delegated to the
 * parent, using the request given at construction.
 */
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    public class EmailTemplateSelectAndSendFormModel : INotifyPropertyChanged
    {
        private IEmailTemplateSelectAndSendFormModelParent parent;

        private SendEmailRequest seRequest;

        public EmailTemplateSelectAndSendFormModel(IEmailTemplateSelectAndSendFormModelParent parent, SendEmailRequest seRequest)
        {
            this.parent = parent;
            this.seRequest = seRequest;

            // Each of the parent's XML templates is converted once, here, so later changes to the
            // parent's list are not reflected.
            this.AlEmailTemplates = this.parent.AllEmailTemplates.Select(x => ConfigHelper.GetEmailTemplateFormXml(x)).ToArray();
            this.onPropertyChanged("AlEmailTemplates");
        }

        [Bindable(true)]
        public EmailTemplate[] AlEmailTemplates { get; set; }

        public EmailTemplate DefaultEmailTemplate
        {
            get
            {
                // The parent's XML is converted again on every read, rather than a cached object
                // being returned.
                return ConfigHelper.GetEmailTemplateFormXml(this.parent.DefaultEmailTemplate);
            }

            set
            {
                // The template is turned back into XML, and the parent stores that XML as its
                // default.
                var outD = ConfigHelper.GetXmlFromEmailTemplate(value);
                this.parent.DefaultEmailTemplate = outD;
            }
        }

        public int SelectedIndex { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Send()
        {
            // The request passed to the constructor is sent unchanged.
            this.parent.SendEmailByRequest(this.seRequest);
        }

        private void onPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
