/*
 * El returns the root of a private XmlDocument with XmlResolver disabled; for a new document this
 * is null.
 */
using System.Xml;

namespace EBooking.EServices
{
    public class RequestedUpdate
    {

        public RequestedUpdate()
        {
            doc = new XmlDocument();
            doc.XmlResolver = null;
        }
        private XmlDocument doc;

        public XmlElement El { get => doc.DocumentElement; }
    }
}
