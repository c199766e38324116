/*
 * Declares an XML-element holder, appointment-cache revocation by one date segment or across all
 * time segments, and message-template item kinds.
 */
using System.Xml;

namespace EBooking
{
    public interface IXmlDocument
    {
        XmlElement Element { get;}
    }

    public interface IAppointmentCache
    {
        void RevokeAppointmentsForDateSegmentRef(cz.valvivex.com.EBooking.DateSegmentRef dsr);
        void RevokeAllTimeSegments();
    }

    public enum messageTemplateItemType
    {
        PatientName,
        PhysicianName,
        Date,
        Time,
        Activity,
        PhysicianPhone,
        Text,
        Unknown
    };
}
