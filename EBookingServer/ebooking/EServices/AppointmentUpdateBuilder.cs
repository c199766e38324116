/*
 * Pairs an old and a new appointment request into one appointmentUpdate XML element. The
 * constructor makes the new request carry the old request's AppointmentUid before either is
 * stored, and GenerateElement then copies both requests' elements under the update element, tagged
 * old and new.
 */
using cz.valvivex.com.EBooking;
using System.Xml;

namespace EBooking.EServices
{
  public class AppointmentUpdateBuilder
  {
    public readonly AppointmentRequest NewAppointment;
    public readonly AppointmentRequest OldAppointment;

    public AppointmentUpdateBuilder(AppointmentRequest oldAppointment, AppointmentRequest newAppointment)
    {
      // Overwrites the caller's new request in place, so the new request always shows the uid of
      // the appointment being changed.
      newAppointment.AppointmentUid = oldAppointment.AppointmentUid;
      OldAppointment = oldAppointment;
      NewAppointment = newAppointment;
    }

    public XmlElement GenerateElement(XmlDocument doc)
    {
      // The element is created by the given document but is not appended to it; the caller must
      // place the returned element.
      XmlElement updElem = doc.CreateElement("appointmentUpdate");

      ((XmlElement)updElem.AppendChild(doc.ImportNode(OldAppointment.Element, true))).SetAttribute("updaterole", "old");
      ((XmlElement)updElem.AppendChild(doc.ImportNode(NewAppointment.Element, true))).SetAttribute("updaterole", "new");

      return updElem;
    }


  }
}
