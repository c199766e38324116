/*
 * Minimal data access for an embedded summary: the calendar list and appointments returned for an
 * XmlElement query.
 */
namespace EBooking
{
    using System.ServiceModel;

    using EbookingContract;

    using System.Xml;

    public interface ISummaryEmbededDataManager
    {
        cz.valvivex.com.EBooking.Calendar[] Calendars { get; }

        cz.valvivex.com.EBooking.AppointmentCli[] GetAppointmentsByXml(XmlElement xmlElement);
    }
}
