/*
 * Describes a patient for data contract transfer, implementing IPatient and ICloneable. The
 * IPatient constructor copies only the identity and name fields. getPatientLabel builds a display
 * label from the name plus a birth year. Clone produces a new instance with its own contact list.
 */
using CalendarCntl.Contract;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Patient : IPatient, ICloneable
    {
        public Patient()
            : base()
        {

        }

        /// <summary>
        /// Copies Rc, PatientAisId, the names and the degrees. Birthday, Contacts, ZP, the flags
        /// and ExternalSystem keep their defaults, and the degree arrays are shared with pac rather
        /// than copied.
        /// </summary>
        public Patient(IPatient pac)
        {
            if (pac == null)
            {
                throw new ArgumentNullException("pac");
            }

            Rc = pac.Rc;
            PatientAisId = pac.PatientAisId;
            Name = pac.Name;
            DegreeSuf = pac.DegreeSuf;
            DegreePref = pac.DegreePref;
            ForeName = pac.ForeName;
            SureName = pac.SureName;
        }

        [DataMember()]
        public DateTime? Birthday
        {
            get;
            set;
        }

        [DataMember()]
        public List<Contact> Contacts { get; set; }

        [DataMember()]
        public string[] DegreePref
        {
            get;
            set;
        }

        [DataMember()]
        public string[] DegreeSuf
        {
            get;
            set;
        }

        [DataMember()]
        public bool Excluded
        {
            get;
            set;
        }

        [DataMember()]
        public string[] ExternalSystem
        {
            get;
            set;
        }

        [DataMember()]
        public string ForeName
        {
            get;
            set;
        }

        [DataMember()]
        public bool HasPoorPresenceNotPresentedButExcused
        {
            get;
            set;
        }

        [DataMember()]
        public bool HasPoorPresenceNotPresentedNotExcused
        {
            get;
            set;
        }

        [DataMember()]
        public string Name
        {
            get;
            set;
        }

        [DataMember()]
        public string PatientAisId
        {
            get;
            set;
        }

        [DataMember()]
        public string Rc { get; set; }

        [DataMember()]
        public string SureName { get; set; }

        [DataMember()]
        public string ZP { get; set; }

        /// <summary>
        /// The first column, appointment_id, has no matching property in this class.
        /// </summary>
        public static string[] GetTableDescription()
        {
            return (new string[] { "appointment_id", "patient_ais_id", "name", "rc", "forename", "surname" });
        }

        /// <summary>
        /// A Birthday later than DateTime.MinValue wins. Otherwise the year comes from the first
        /// two characters of Rc, and an Rc shorter than two characters gives the name followed by "
        /// ?".
        /// </summary>
        public string getPatientLabel()
        {
            string patientLabel = string.Empty;

            if (this.Birthday != null && this.Birthday > DateTime.MinValue)
            {
                patientLabel = String.Format("{0} {1}", this.Name, this.Birthday.Value.Year);
            }
            else
            {
                int year = 0;

                if (Rc == null || Rc.Length < 2)
                {
                    return Name + " ?";
                }

                // A non-numeric prefix leaves year at 0, which becomes 2000 unless the nine-digit
                // rule applies.
                int.TryParse(Rc.Substring(0, 2), out year);

                string rcAsNum = Rc;

                // Removes the character at index 6 after trimming, which assumes the form
                // 855612/1234. Without a slash, Rc is used as is.
                if (Rc.Contains("/"))
                {
                    rcAsNum = Rc.Trim().Remove(6, 1);
                }
                //k 2000 zacina byt v roce 53
                if (year >= 53 || rcAsNum.Length == 9)
                {
                    // A nine-digit number, or a prefix of 53 or more, lands in the 1900s. For
                    // example, 855612/1234 gives 1985, 450101/123 gives 1945 and 0101011234 gives
                    // 2001.
                    year += 1900;
                }
                else
                {
                    year += 2000;
                }

                //testuje na narozeni v nasledujicim roce tzn. prijde ve zurnalu do nalesujiciho roku
                if (DateTime.Now.Year < year)
                {
                    // For example, a prefix of 40 gives 2040; while the current year is earlier,
                    // this becomes 1940.
                    year = year - 100;
                }

                patientLabel = Name + " " + year.ToString();
            }

            return patientLabel;
        }

        /// <summary>
        /// Contacts are rebuilt as new Contact objects, so edits to the clone's list leave the
        /// original alone, and a null list stays null. DegreePref, DegreeSuf and ExternalSystem are
        /// assigned by reference, so those arrays are shared by the original and the clone.
        /// </summary>
        public object Clone()
        {
            List<Contact> cons = null;
            if (this.Contacts != null)
            {
                cons = new List<Contact>();
                foreach (var con in this.Contacts)
                {
                    cons.Add(new Contact() { ContactValue = con.ContactValue, Type = con.Type });
                }
            }

            return new Patient() { Birthday = this.Birthday, Contacts = cons, DegreePref = this.DegreePref, DegreeSuf = this.DegreeSuf, Excluded = this.Excluded, ExternalSystem = this.ExternalSystem, ForeName = this.ForeName, HasPoorPresenceNotPresentedButExcused = this.HasPoorPresenceNotPresentedButExcused, HasPoorPresenceNotPresentedNotExcused = this.HasPoorPresenceNotPresentedNotExcused, Name = this.Name, PatientAisId = this.PatientAisId, Rc = this.Rc, SureName = this.SureName, ZP = this.ZP };

        }
    }
}
