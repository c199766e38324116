/*
 * Maps a row of ebooking.appointment_eservices: an appointment id, vxappointmentuid, and the
 * appointment as XML text, which AppointmentXmlDoc parses lazily.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Xml;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.appointment_eservices")]
    public class AppointmentEservicesDB
    {
        public string appointment { get; set; }
        
        private XmlDocument appointmentXmlDoc;
        public XmlDocument AppointmentXmlDoc
        { get
            {
                // Null or empty text gives null. After the first parse, the same document is
                // returned even if appointment changes.
                if (appointmentXmlDoc == null && !string.IsNullOrEmpty(appointment))
                {
                    appointmentXmlDoc = new XmlDocument();
                    appointmentXmlDoc.LoadXml(appointment);
                }
                return appointmentXmlDoc;
            }
        }
        public Guid appointment_id { get; set; }
        public string vxappointmentuid { get; set; }
        public static string[] GetTableDescription()
        {
            return new[] { "appointment_id", "vxappointmentuid", "appointment",};
        }

    }
}
