/*
 * Exposes values from a user configuration XML element as read-only strings for SMS messaging
 * settings and licence data. Each property runs its own relative XPath query against the wrapped
 * element on every access, so later edits to that element are visible at once and nothing is
 * cached. A missing node gives null, while a present but empty node gives an empty string. Every
 * path except the one in EMessageSMSData reads the text of a child of the sms or g2licence
 * element.
 */
using System.Xml;
using EbookingContract;

namespace EBooking
{
    public class UConfWrapper : IEmessageConfig, IG2LicenceConfig
    {
        /// <summary>
        /// Held by reference and never null-checked; passing null to the constructor succeeds, and
        /// the first property read then throws NullReferenceException.
        /// </summary>
        private readonly XmlElement userConfig;

        public UConfWrapper(XmlElement userConfig)
        {
            this.userConfig = userConfig;
        }

        public string EMessageDbId
        {
            get
            {
                string res = null;
                // Paths are relative to the wrapped element, so sms must be its direct child; if
                // several nodes match, only the first in document order is returned.
                XmlNode node = this.userConfig.SelectSingleNode("sms/dbid");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessageLogin
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("sms/login");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessagePassword
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("sms/password");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessagePhoneNumberMO
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("sms/phonenumbermo");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessageProvider
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("sms/provider");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessageReceiveAllowed
        {
            get
            {
                string res = null;
                // Returned as raw text; nothing here converts it to a bool or number, so callers
                // must interpret the value themselves.
                XmlNode node = this.userConfig.SelectSingleNode("sms/receiveallowed");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessageReceiveNotification
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("sms/receivenotification");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string EMessageSMSData
        {
            get
            {
                string res = null;
                // Unlike the other properties this returns the InnerXml of the whole sms element,
                // that is the markup of all its children, including login and password, rather
                // than text.
                XmlNode node = this.userConfig.SelectSingleNode("sms");
                if (node != null)
                {
                    res = node.InnerXml;
                }
                return res;
            }
        }

        public string EMessageUrl
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("sms/url");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string G2LicenceKey
        {
            get
            {
                string res = null;
                // Licence values come from a separate g2licence element beside sms; a config with
                // sms but no g2licence yields null here.
                XmlNode node = this.userConfig.SelectSingleNode("g2licence/key");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }

        public string G2LicenceSerial
        {
            get
            {
                string res = null;
                XmlNode node = this.userConfig.SelectSingleNode("g2licence/serial");
                if (node != null)
                {
                    res = node.InnerText;
                }
                return res;
            }
        }
    }
}
