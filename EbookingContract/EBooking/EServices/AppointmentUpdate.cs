/*
 * Wraps an update element that holds an old and a new appointment child, told apart by the
 * updaterole attribute. Each property query returns the first matching child, builds a fresh
 * AppointmentRequest over it on every access, and returns null when that child is missing.
 */
using System.Xml;

namespace EBooking.EServices
{
    public class AppointmentUpdate
    {
        public readonly XmlElement Element;

        public AppointmentUpdate(XmlElement el)
        {
            Element = el;
        }

        public AppointmentRequest NewAppointment
        {
            get
            {
                AppointmentRequest res;
                XmlElement appNew = Element.SelectSingleNode("appointment[@updaterole='new']") as XmlElement;
                if (appNew != null)
                {
                    res = new AppointmentRequest(appNew);
                }
                else
                {
                    res = null;
                }

                return res;
            }
        }

        public AppointmentRequest OldAppointment
        {
            get
            {
                AppointmentRequest res;
                XmlElement appOld = Element.SelectSingleNode("appointment[@updaterole='old']") as XmlElement;
                if (appOld != null)
                {
                    res = new AppointmentRequest(appOld);
                }
                else
                {
                    res = null;
                }

                return res;
            }
        }
    }
}
