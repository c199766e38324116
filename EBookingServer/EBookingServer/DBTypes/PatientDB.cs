/*
 * Maps a row of ebooking.appointed_patients, one patient attached to an appointment. It implements
 * IPatient, so it can be used wherever the contract expects a patient. getPatientLabel builds a
 * short label from Name and a year taken from Rc.
 */
using CalendarCntl.Contract;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using cz.valvivex.com.EBooking;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.appointed_patients")]
    public class PatientDB : IPatient
    {
        public PatientDB()
        {
        }

        [Key]
        public Guid Appointment_Id { get; set; }
        public List<Contact> Contacts { get; set; }
        public string[] DegreePref { get; set; }
        [DataMember]
        public string[] DegreeSuf { get; set; }
        public string ForeName { get; set; }
        public bool HasPoorPresenceNotPresentedButExcused { get; set; }
        public bool HasPoorPresenceNotPresentedNotExcused { get; set; }
        public string Name { get; set; }
        public string PatientAisId { get; set; }
        [DataMember]
        public string Rc { get; set; }
        [DataMember]
        public string SureName { get; set; }
        [DataMember]
        public string ZP { get; set; }

        public static string[] GetTableDescription()
        {
            return new[] { "appointment_id", "patient_ais_id", "name", "rc" };
        }

        public string getPatientLabel()
        {
            // The first two characters of Rc give the year: 53 or more, or 9 characters once '/'
            // is removed, means the 1900s; otherwise the 2000s. A year after the current one loses
            // 100. Examples: "850101/1234" gives 1985 and "050101/1234" gives 2005. An Rc shorter
            // than 2 characters gives Name plus " ?", and unparsable digits count as 0.
            int l_year = 0;
            if (Rc.Length < 2)
                return Name + " ?";

            Int32.TryParse(Rc.Substring(0, 2), out l_year);
            if (l_year >= 53 || Rc.Replace("/", "").Length == 9)
            {
                l_year += 1900;
            }
            else
            {
                l_year += 2000;
            }
            if (DateTime.Now.Year < l_year)
            {
                l_year -= 100;
            }
            return Name + " " + l_year.ToString();
        }
    }
}
