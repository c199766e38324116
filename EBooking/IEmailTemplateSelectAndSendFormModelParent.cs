/*
 * Template list, default template and always-select flag for the email template form, plus a send
 * call that takes a request.
 */
namespace EBooking {
    public interface IEmailTemplateSelectAndSendFormModelParent {
        System.Xml.XmlDocument[] AllEmailTemplates { get; }
        System.Xml.XmlDocument DefaultEmailTemplate { get; set; }
        bool EmailTemplateAlwaysSelect { get; }
        void SendEmailByRequest(EBooking.SendEmailRequest seRequest);
    }
}
