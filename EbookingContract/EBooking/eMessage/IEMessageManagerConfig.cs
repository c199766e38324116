using System.Xml;

namespace EBooking.eMessage
{
    public interface IEMessageManagerConfig : EbookingContract.IEmessageConfig,
                                              EbookingContract.IG2LicenceConfig
    {
        /// <summary>
        /// Sms template for create and appointment event
        /// </summary>
        XmlDocument DefaultSmsTemplate { get; }
        /// <summary>
        /// Sms template for chDate appointment event
        /// </summary>
        XmlDocument DefaultSmsForChDateTemplate { get; }
        /// <summary>
        /// Sms template for cancel appointment event
        /// </summary>
        XmlDocument DefaultSmsForStornoTemplate { get; }

        XmlDocument[] AllSmsTemplates { get; }
    }
}
