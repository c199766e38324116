/*
 * Maps a row of ebooking.esappointments, keyed by the string id. It holds the appointment as an
 * XmlDocument along with appointmentstatus, appointment_id, vxpatientuid and calendarid.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Xml;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.esappointments")]
    public class EsAppointmentDB
    {
        public XmlDocument appointment { get; set; }
        public string appointmentstatus { get; set; }
        public Guid appointment_id { get; set; }
        [Key]
        public string id { get; set; }
        public string vxpatientuid { get; set; }
        public Guid calendarid { get; set; }

        public static string[] GetTableDescription()
        {
            return new[] { "id", "appointment_id", "vxpatientuid", "appointment", "appointmentstatus", "calendarid"};
        }
    }
}
