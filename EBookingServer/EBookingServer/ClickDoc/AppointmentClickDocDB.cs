/*
 * Maps a row of ebooking.appointment_clickdoc through Dapper.Contrib: an appointment id,
 * appointment_clickdoc_id, and the appointment as XML text. AppointmentXmlDoc parses that text on
 * first read, and GetTableDescription lists the three column names.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Xml;

namespace EBookingServer.ClickDoc
{
    [Table("ebooking.appointment_clickdoc")]
    internal class AppointmentClickDocDB
    {
        public string appointment { get; set; }

        private XmlDocument appointmentXmlDoc;
        public XmlDocument AppointmentXmlDoc
        {
            get
            {
                // Null or empty text gives null. Once parsed, the same document is returned on
                // later reads, even if appointment is set again.
                if (appointmentXmlDoc == null && !string.IsNullOrEmpty(appointment))
                {
                    appointmentXmlDoc = new XmlDocument();
                    appointmentXmlDoc.LoadXml(appointment);
                }
                return appointmentXmlDoc;
            }
        }
        public string appointment_clickdoc_id { get; set; }
        public Guid appointment_id { get; set; }

        public static string[] GetTableDescription()
        {
            return new[] { "appointment_id", "appointment_clickdoc_id", "appointment", };
        }
    }
}
