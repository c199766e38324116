/*
 * Exposes the AIS and ClickDoc appointment ids and the row version of an appointment element used
 * exactly as given, without the normalization the agenda variant applies. The element must
 * therefore already use the local_appointment_id, remote_appointment_id and row_version child
 * names.
 */
using System.Xml;
using cz.valvivex.com.EBooking;

namespace EBooking.ClickDoc
{
    public class ClickDocAppointmentBase : IAppointmentBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="el">AppointmentInfo</param>
        public ClickDocAppointmentBase(XmlElement el)
        {
            // The caller's element itself is stored, so the id setter changes the caller's XML
            // directly.
            Element = el;
        }

        public string AppointmentIdAis
        {
            get
            {
                string value = null;
                if (Element != null)
                {
                    XmlNode node1 = Element.SelectSingleNode("local_appointment_id");
                    if (node1 != null)
                    {
                        value = node1.InnerText;
                    }
                }
                return value;
            }
            set
            {
                // Unlike the getters, the setter does not check Element for null, so it needs a
                // non-null element. Null removes the node, and other values overwrite or append
                // it.
                XmlNode node1 = Element.SelectSingleNode("local_appointment_id");
                if (node1 != null)
                {
                    if (value == null)
                    {
                        node1.ParentNode.RemoveChild(node1);
                    }
                    else
                    {
                        node1.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("local_appointment_id")).InnerText = value;
                }
            }
        }

        public string AppointmentIdClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    XmlNode node2 = Element.SelectSingleNode("remote_appointment_id");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        public XmlElement Element { get; set; }

        public int RowVersion
        {
            get
            {
                int result = 0;
                if (Element != null)
                {
                    XmlNode node1 = Element.SelectSingleNode("row_version");
                    if (node1 != null)
                    {
                        // A missing, empty or non-numeric row_version reads as 0, as does a null
                        // Element.
                        int.TryParse(node1.InnerText, out result);
                    }
                }
                return result;
            }
        }
    }
}
