/*
 * Read-only view of an appointment: two ids, its XML element and a row version.
 */
using System.Xml;

namespace EBooking.ClickDoc
{
    public interface IAppointmentBase
    {
        string AppointmentIdAis { get; }
        string AppointmentIdClickDoc { get; }
        XmlElement Element { get; }
        int RowVersion { get; }
    }
}
