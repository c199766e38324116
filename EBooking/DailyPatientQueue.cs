/*
 * Today's patient queue ("fronta") of a calendar as the host reads it (GetWaitListForDay, WaitListToday*):
 * the daily schedule (DenniRozpis) serialised by its data contract into an XML document, or an empty
 * schedule of today when the doctor has no calendar.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace EBooking
{
    public class DailyPatientQueue
    {
        public static XmlDocument DumpToStream(DenniRozpis rozpis)
        {
            var result = new XmlDocument { XmlResolver = null };
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, new XmlWriterSettings { OmitXmlDeclaration = true, CloseOutput = false, CheckCharacters = false }))
                {
                    new DataContractSerializer(typeof(DenniRozpis)).WriteObject(writer, rozpis);
                }
                ms.Seek(0, SeekOrigin.Begin);
                result.Load(ms);
            }
            return result;
        }

        public XmlDocument GenerateEmpty()
        {
            return DumpToStream(new DenniRozpis
            {
                Datum = DateTime.Today,
                DatumEnd = DateTime.Today,
                Appointments = new cz.valvivex.com.EBooking.Appointment[0],
                AppointmentsByDateCollection = new AppointmentsByDate[0],
            });
        }
    }
}
