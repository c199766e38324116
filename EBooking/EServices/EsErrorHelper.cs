/*
 * Turns service error records held in XML into user-facing text. GetEsErrors wraps each esError
 * child of a node in an EservicesErrorXmlWrapper. Its properties read named child elements on
 * demand through GetElementValue. ErrorMessage picks a fixed text for two known cases and
 * otherwise composes a multi-line message headed by EsErrorHelper.UniErrorMessage.
 */
using System;
using System.ComponentModel;
using System.Runtime.Caching;
using System.Text;
using System.Xml;

namespace EBooking.EServices
{
    #region EsErrorHelper

    public static class EsErrorHelper
    {
        #region Properties

        public static string UniErrorMessage
        {
            get
            {
                // The four {0} placeholders become Environment.NewLine, so the text spans five
                // lines.
                return string.Format("Nelze se připojit do{0}MEDIX eSERVICES,{0}zkontrolujte prosím své{0}internetové připojení{0}nebo vyčkejte.", Environment.NewLine);
            }
        }

        #endregion Properties
    }

    #endregion EsErrorHelper

    #region EservicesError XML

    internal class EservicesErrorXmlWrapper : IEservicesError
    {
        #region Constructors

        public EservicesErrorXmlWrapper(XmlElement el)
        {
            this.el = el;
        }

        #endregion Constructors

        #region Properties

        public string Description { get { return GetElementValue("Description"); } }

        /// <summary>
        /// The branches are checked in order. Code 410 wins whatever the function is. Code 400 gets
        /// its own text only together with function createEsAppointments. Everything else,
        /// including records with missing elements, gets the composed message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                string error;
                string function = GetElementValue("Function");
                string errorCode = GetElementValue("ErrorCode");
                string relatedAppInfo = GetElementValue("RelatedAppInfo");

                if ("410".Equals(errorCode)) // 410 GONE -  web service has been disconnected
                {
                    error = string.Format("Služba MEDIX eServices byla odpojena.\r\nV případě, že máte znovu zájem tuto službu využívat, obrať se na naše Servisní oddělení (podpora.medix.example/kontakty).");
                }
                else if ("createEsAppointments".Equals(function) && "400".Equals(errorCode))
                {
                    error = string.Format("Nedaří se synchronizovat objednávky do některého z webových kalendářů. Je třeba \"Odeslat definici kalendáře\". Případně se obraťte na servis MEDIX.");
                }
                else
                {
                    // The message is built as: the generic text, a blank line, RelatedAppInfo only
                    // when non-empty, then Function and ErrorMessage. A missing Function or
                    // ErrorMessage element adds just an empty line, because AppendLine accepts
                    // null.
                    StringBuilder s = new StringBuilder();
                    s.AppendLine(EsErrorHelper.UniErrorMessage);
                    s.AppendLine();
                    if (!string.IsNullOrEmpty(relatedAppInfo))
                    {
                        s.AppendLine(relatedAppInfo);
                    }

                    s.AppendLine(function);
                    s.AppendLine(GetElementValue("ErrorMessage"));
                    error = s.ToString();
                }

                return error;
            }
        }

        public string Function { get { return GetElementValue("Function"); } }
        /// <summary>
        /// A missing or unparsable Timestamp yields a DateTime of zero ticks instead of throwing.
        /// </summary>
        public DateTime Timestamp { get { if (!DateTime.TryParse(GetElementValue("Timestamp"), out DateTime ts)) { ts = new DateTime(0); } return ts; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This is an iterator, so wrappers are created only as the caller enumerates. The relative
        /// XPath matches direct esError children only, and the cast holds because a name test
        /// selects elements.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<IEservicesError> GetEsErrors(XmlNode el)
        {
            var selResult = el.SelectNodes("esError");
            for (int i = 0; i < selResult.Count; i++)
            {
                EservicesErrorXmlWrapper error = new EservicesErrorXmlWrapper((XmlElement)selResult[i]);
                yield return error;
            }
        }

        /// <summary>
        /// Returns the InnerText of the first child element with this name, or null when there is
        /// none. Every property read runs the query again.
        /// </summary>
        string GetElementValue(string elementName)
        {
            string val = null;
            XmlElement subEle = el.SelectSingleNode(elementName) as XmlElement;
            if(subEle != null)
            {
                val = subEle.InnerText;
            }
            return val;
        }

        #endregion Methods

        #region Fields

        private XmlElement el;

        #endregion Fields
    }

    #endregion EservicesError XML
}
