/*
 * Converts a calendar synchronisation element into compact JSON. It reloads the element into a
 * separate document with no XmlResolver, then serialises the root while omitting the root wrapper
 * object.
 */
using Newtonsoft.Json;
using System.Xml;

namespace EBooking.EServices
{
    public class EservicesSupport
    {
        #region Methods

        public static string ConvertSynchronizeEsCalendarXml2Json(XmlElement synchronizeCalendarE)
        {
            XmlDocument doc = new XmlDocument() { XmlResolver = null };
            doc.LoadXml(synchronizeCalendarE.OuterXml);
            return JsonConvert.SerializeXmlNode(doc.DocumentElement, Newtonsoft.Json.Formatting.None, true);
        }

        #endregion Methods
    }
}
