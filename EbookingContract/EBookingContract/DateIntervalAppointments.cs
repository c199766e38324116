/*
 * Declares three serializable data-contract types: a calendar date range with its appointments, a
 * note tied to a patient identifier, and a pair of absence flags for a patient. PatientNote also
 * converts to and from untyped record arrays whose column names GetTableDescription lists.
 */
namespace EbookingContract
{
    using System;

using System.Linq.Expressions;
using System.Runtime.Serialization;
    using cz.valvivex.com.EBooking;
    using Newtonsoft.Json;
    using System.Xml.Serialization;

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DateIntervalAppointments
    {
        /// <summary>
        /// Only the calendar and the range are set here; Appointments stays null until assigned,
        /// and ToString leaves it out.
        /// </summary>
        public DateIntervalAppointments(Guid calendarId, DateTime startdate, DateTime enddate)
        {
            this.CalendarId = calendarId;
            this.StartDate = startdate;
            this.EndDate = enddate;
        }

        [DataMember]
        public Appointment[] Appointments { get; set; }

        [DataMember]
        public Guid CalendarId { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}", this.CalendarId, this.StartDate, this.EndDate);
        }
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PatientNote
    {
        public PatientNote() { }

        public PatientNote(string patId, string note) : this()
        {
            this.PatientAisId = patId;
            this.Note = note;
        }

        public PatientNote(PatientNote dayNote) : this()
        {
            this.PatientAisId = dayNote.PatientAisId;
            this.Note = dayNote.Note;
        }

        /// <summary>
        /// Reads the identifier from index 0 and the note from index 1; the as casts turn any
        /// non-string entry into null, and an array shorter than two throws
        /// IndexOutOfRangeException.
        /// </summary>
        public PatientNote(object[] rec) : this()
        {
           this.PatientAisId = rec[0] as string;
            this.Note = rec[1] as string; 
        }

        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// The private setter means only the constructors, or deserialization, assign the
        /// identifier, while Note stays writable.
        /// </summary>
        [DataMember]
        public string PatientAisId { get; private set; }

        public static string[] GetTableDescription()
        {
            return new string[] { "dbid", "userid", "note" };

        }

        /// <summary>
        /// Positions match GetTableDescription: dbid is left null, userid receives PatientAisId and
        /// note receives Note.
        /// </summary>
        public object[] CreateDbRecord()
        {
            return new object[] { null, this.PatientAisId, this.Note };
        }


        public override string ToString()
        {
            return string.Format("PatientNote:{0},{1}", this.PatientAisId, this.Note);
        }
    }


    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PatientPresence
    {
        [DataMember]
        public bool HasPoorPresenceNotPresentedButExcused { get; set; }

        [DataMember]
        public bool HasPoorPresenceNotPresentedNotExcused { get; set; }

        [DataMember]
        public string PatientAisID { get; set; }
    }
}
