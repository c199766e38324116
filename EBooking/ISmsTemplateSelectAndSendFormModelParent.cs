/*
 * Template source for the SMS select-and-send form. For plain, ChDate and Storno messages it lists
 * all XmlDocument templates, holds a settable default template and exposes an AlwaysSelect flag.
 */
namespace EBooking
{
    using System;
    using System.Xml;

    using cz.valvivex.com.EBooking;

    public interface ISmsTemplateSelectAndSendFormModelParent
    {
        #region Public Properties

        XmlDocument[] AllSmsForChDateTemplates
        {
            get;
        }

        XmlDocument[] AllSmsForStornoTemplates
        {
            get;
        }

        XmlDocument[] AllSmsTemplates { get; }

        XmlDocument DefaultSmsForChDateTemplate
        {
            get; set;
        }

        XmlDocument DefaultSmsForStornoTemplate
        {
            get; set;
        }

        XmlDocument DefaultSmsTemplate
        {
            get; set;
        }

        Boolean SmsForChDateTemplateAlwaysSelect
        {
            get;
        }

        Boolean SmsForStornoTemplateAlwaysSelect
        {
            get ;
        }

        Boolean SmsTemplateAlwaysSelect { get; }

        #endregion
    }
}
