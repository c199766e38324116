/*
 * Offers SMS templates for one kind of appointment action: creating, changing the date of, or
 * cancelling an appointment. The action type of the request given at construction decides which of
 * the parent's three template lists is loaded. It also decides which of the parent's three
 * default-template slots the DefaultSmsTemplate property reads and writes. The parent holds
 * templates as XML, and ConfigHelper converts them to and from SMSTemplate objects.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace EBooking
{
    public class SmsTemplateSelectAndSendFormModel : INotifyPropertyChanged
    {
        private ISmsTemplateSelectAndSendFormModelParent parent;

        private SendSmsRequest seRequest;

        public SmsTemplateSelectAndSendFormModel(ISmsTemplateSelectAndSendFormModelParent parent, SendSmsRequest seRequest)
        {
            this.parent = parent;
            this.seRequest = seRequest;

            // For example, ChDateApp loads AllSmsForChDateTemplates here and later uses
            // DefaultSmsForChDateTemplate. Any other action type leaves AllSmsTemplates null.
            switch (this.seRequest.SmsTypeAction)
            {
                case EbookingContract.SmsForActionTypeEnum.CreateApp:
                    // Get all templates
                    this.AllSmsTemplates = this.parent.AllSmsTemplates.Select(x => ConfigHelper.GetSmsTemplateFromXml(x)).ToArray();
                    break;
                case EbookingContract.SmsForActionTypeEnum.ChDateApp:
                    // Get alternative Templates
                    this.AllSmsTemplates = this.parent.AllSmsForChDateTemplates.Select(x => ConfigHelper.GetSmsTemplateFromXml(x)).ToArray();
                    break;
                case EbookingContract.SmsForActionTypeEnum.CancelApp:
                    // Get alternative Templates
                    this.AllSmsTemplates = this.parent.AllSmsForStornoTemplates.Select(x => ConfigHelper.GetSmsTemplateFromXml(x)).ToArray();
                    break;
                default:
                    break;
            }
        }

        public SMSTemplate[] AllSmsTemplates { get; set; }

        public SMSTemplate DefaultSmsTemplate
        {
            get
            {
                SMSTemplate ret = null;

                // The action types match the constructor's switch. Any other action type returns
                // null.
                switch (this.seRequest.SmsTypeAction)
                {
                    case EbookingContract.SmsForActionTypeEnum.CreateApp:
                        ret = ConfigHelper.GetSmsTemplateFromXml(this.parent.DefaultSmsTemplate);
                        break;
                    case EbookingContract.SmsForActionTypeEnum.ChDateApp:
                        ret = ConfigHelper.GetSmsTemplateFromXml(this.parent.DefaultSmsForChDateTemplate);
                        break;
                    case EbookingContract.SmsForActionTypeEnum.CancelApp:
                        ret = ConfigHelper.GetSmsTemplateFromXml(this.parent.DefaultSmsForStornoTemplate);
                        break;
                }

                return ret;
            }

            set
            {
                // The value is converted before the switch. For an action type that matches no
                // case, the converted XML is simply not stored.
                XmlDocument OutTribe = ConfigHelper.GetXmlFromSmsTemplate(value);
                switch (this.seRequest.SmsTypeAction)
                {
                    case EbookingContract.SmsForActionTypeEnum.CreateApp:
                        this.parent.DefaultSmsTemplate = OutTribe;
                        break;
                    case EbookingContract.SmsForActionTypeEnum.ChDateApp:
                        this.parent.DefaultSmsForChDateTemplate = OutTribe;
                        break;
                    case EbookingContract.SmsForActionTypeEnum.CancelApp:
                        this.parent.DefaultSmsForStornoTemplate = OutTribe;
                        break;
                }
            }
        }

        public int SelectedIndex { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
