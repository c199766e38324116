/*
 * Presents one XML element as an appointment receipt whose four string properties each map to one
 * lowercase child element: appointmentidais, appointmentuid, calendarid and institutionnote.
 * Getters return the child's text, or null when the child is absent. Setters keep the XML in step
 * with the value: a non-null value overwrites or creates the child, null deletes it, and an empty
 * string keeps the child with no text. Reads and writes go straight to the wrapped element, so
 * changes land in its owner document at once.
 */
using System.Xml;
using EBooking;
using EBookingServer.sdkassist;

namespace EBooking.EServices
{
    public class AppointmentReceipt : IXmlDocument, IAppointmentReceipt, ISdkAppointmentReceipt
    {
        /// <summary>
        /// No null check here; a null element is only noticed when a property first touches it,
        /// which then throws NullReferenceException.
        /// </summary>
        public AppointmentReceipt(XmlElement el)
        {
            this.Element = el;
        }

        public string AppointmentIdAis
        {
            get
            {
                string res = null;

                // A bare name selects only direct children; with duplicate children the first one
                // wins, and the setter also touches only that one.
                XmlNode node = this.Element.SelectSingleNode("appointmentidais");
                if (node != null)
                {
                    res = node.InnerText;
                }

                return res;
            }
            set
            {
                XmlNode node = this.Element.SelectSingleNode("appointmentidais");
                if (node != null)
                {
                    if (value == null)
                    {
                        // Removing through ParentNode, which is this.Element for a direct child,
                        // deletes the whole child element, so a later get returns null rather than
                        // an empty string.
                        node.ParentNode.RemoveChild(node);
                    }
                    else
                    {
                        node.InnerText = value;
                    }
                    return;
                }

                if (value != null)
                {
                    // New children are created by the owner document, as XmlDocument requires for
                    // appending, and are added last, so their order follows the order of first
                    // assignment.
                    XmlNode newNode = this.Element.AppendChild(this.Element.OwnerDocument.CreateElement("appointmentidais"));
                    newNode.InnerText = value;
                }
            }
        }

        public string AppointmentUid
        {
            get
            {
                string res = null;

                XmlNode node = this.Element.SelectSingleNode("appointmentuid");
                if (node != null)
                {
                    res = node.InnerText;
                }

                return res;
            }
            set
            {
                XmlNode node = this.Element.SelectSingleNode("appointmentuid");
                // Written as three separate tests but behaves like AppointmentIdAis: replace the
                // text, remove on null, create when missing, and do nothing for null with no node.
                if (node != null && value != null)
                {
                    node.InnerText = value;
                    return;
                }
                if (node != null && value == null)
                {
                    node.ParentNode.RemoveChild(node);
                    return;
                }
                if (node == null && value != null)
                {
                    XmlNode newNode = this.Element.AppendChild(this.Element.OwnerDocument.CreateElement("appointmentuid"));
                    newNode.InnerText = value;
                }
            }
        }

        /// <summary>
        /// Public setter; pointing it at another element redirects every property, because none of
        /// them caches a node.
        /// </summary>
        public XmlElement Element { get; set; }

        public string EServicesCalendarId
        {
            get
            {
                string res = null;

                XmlNode node = this.Element.SelectSingleNode("calendarid");
                if (node != null)
                {
                    res = node.InnerText;
                }

                return res;
            }
            set
            {
                XmlNode node = this.Element.SelectSingleNode("calendarid");
                if (node != null)
                {
                    if (value == null)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    else
                    {
                        node.InnerText = value;
                    }
                    return;
                }

                if (value != null)
                {
                    XmlNode newNode = this.Element.AppendChild(this.Element.OwnerDocument.CreateElement("calendarid"));
                    newNode.InnerText = value;
                }
            }
        }

        public string InstitutionNote
        {
            get
            {
                string res = null;

                XmlNode node = this.Element.SelectSingleNode("institutionnote");
                if (node != null)
                {
                    res = node.InnerText;
                }

                return res;
            }
            set
            {
                XmlNode node = this.Element.SelectSingleNode("institutionnote");
                if (node != null && value != null)
                {
                    node.InnerText = value;
                    return;
                }
                if (node != null && value == null)
                {
                    node.ParentNode.RemoveChild(node);
                    return;
                }
                if (node == null && value != null)
                {
                    XmlNode newNode = this.Element.AppendChild(this.Element.OwnerDocument.CreateElement("institutionnote"));
                    newNode.InnerText = value;
                }
            }
        }

    }

}
