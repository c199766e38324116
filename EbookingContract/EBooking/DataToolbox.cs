/*
 * Static helpers for composite identifiers of the form "<guid>_<int>" and for reading contact
 * values from an appointment's patient. CreateFullPacid builds such an identifier, and the Extract
 * methods split one on '_', giving null or an empty string when a part is missing or does not
 * parse. IsWorkplaceCalendar compares the integer part with a fixed id. The Get methods look at
 * the first patient's Contacts and return an empty string when nothing fits.
 */
using System;
using System.Linq;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class DataToolbox
    {
        /// <summary>
        /// IsWorkplaceCalendar compares this value with the integer part of a composite identifier.
        /// </summary>
        public const int WORKPLACE_CALENDAR_USER_ID = 4242;

        /// <summary>
        /// Parses the part before the first '_' as a Guid: "&lt;guid&gt;_7" gives the guid. A
        /// string without '_' is parsed whole. A non-string argument or an unparsable part gives
        /// null.
        /// </summary>
        public static Guid? ExtractDbidFromComplexUId(object compledUserUId)
        {
            Guid? result = null;
            if (compledUserUId is string && compledUserUId != null)
            {
                string[] uidParts = compledUserUId.ToString().Split('_');
                Guid dbid;
                if (uidParts.Length > 0)
                {
                    if (Guid.TryParse(uidParts[0], out dbid))
                    {
                        result = dbid;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only the second '_'-separated part is parsed, so "&lt;guid&gt;_7_9" gives 7 and
        /// "&lt;guid&gt;" gives null.
        /// </summary>
        public static int? ExtractUIdFromComplexUId(object compledUserUId)
        {

            int? result = null;
            if (compledUserUId is string && compledUserUId != null)
            {
                string[] uidParts = compledUserUId.ToString().Split('_');
                int uid;
                if (uidParts.Length > 1)
                {
                    if (int.TryParse(uidParts[1], out uid))
                    {
                        result = uid;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The Guid is written in its default hyphenated form, which Guid.TryParse accepts, so the
        /// two Extract methods recover both values.
        /// </summary>
        public static string CreateFullPacid(Guid aisDbid, int pacid)
        {
            return string.Format("{0}_{1}", aisDbid, pacid);
        }



        /// <summary>
        /// An empty string stands for a missing or unparsable integer part.
        /// </summary>
        public static string ExtractUIdFromComplexUIdGetString(object compledUserUId)
        {
            string retVal = string.Empty;
            int? uid = ExtractUIdFromComplexUId(compledUserUId);
            if (uid != null)
            {
                retVal = uid.ToString();
            }

            return retVal;
        }

        public static string GetPatientMobilePhone(Appointment app)
        {

            Contact contact = null;

            if (null != app.Patients && app.Patients.Count > 0)
            {
                Patient patient = app.Patients[0];
                if (null != patient.Contacts && patient.Contacts.Count > 0)
                {
                    // Filtering on a single type makes the OrderBy keep list order, since it is
                    // stable, so the first PersonalMobile contact is returned.
                    contact = patient.Contacts.Where(c => c.Type == ContactType.PersonalMobile).OrderBy(c => c.Type).FirstOrDefault();
                }
            }

            if (null != contact)
            {
                return contact.ContactValue;
            }

            return string.Empty;
        }

        public static string GetPatientPhone(Appointment app)
        {
            Contact contact = null;

            if (null != app.Patients && app.Patients.Count > 0)
            {
                Patient patient = app.Patients[0];
                if (null != patient.Contacts && patient.Contacts.Count > 0)
                {
                    // Among the matching phone types, the contact whose ContactType value sorts
                    // lowest wins, and ties keep list order.
                    contact =
                        patient.Contacts.Where(c => c.Type == ContactType.HomePhone || c.Type == ContactType.WorkMobile || c.Type == ContactType.HomePhone || c.Type == ContactType.WorkPhone)
                            .OrderBy(c => c.Type)
                            .FirstOrDefault();
                }
            }

            if (null != contact)
            {
                return contact.ContactValue;
            }

            return string.Empty;
        }

        public static string GetPatientCablePhone(Appointment app)
        {
            Contact contact = null;

            if (null != app.Patients && app.Patients.Count > 0)
            {
                Patient patient = app.Patients[0];
                if (null != patient.Contacts && patient.Contacts.Count > 0)
                {
                    contact =
                        patient.Contacts.Where(c => c.Type == ContactType.HomePhone)
                        .OrderBy(c => c.Type)
                        .FirstOrDefault();
                }
            }

            if (null != contact)
            {
                return contact.ContactValue;
            }

            return string.Empty;
        }

        public static string GetPatientEmail(Appointment app)
        {
            string email = string.Empty;
            // Unlike the phone getters, this needs exactly one patient; with two or more it
            // returns empty. It takes the first personal or work e-mail in list order.
            if (null != app.Patients && app.Patients.Count == 1)
            {
                Patient patient = app.Patients.First();
                Contact contact = null;
                if (null != patient.Contacts)
                {
                    contact =
                        patient.Contacts.Where(x => x.Type == ContactType.PersonalEmail || x.Type == ContactType.WorkEmail)
                            .FirstOrDefault();
                }

                if (null != contact)
                {
                    email = contact.ContactValue;
                }
            }

            return email;
        }

        /// <summary>
        /// "&lt;guid&gt;_4242" gives true. A non-string, a missing second part or any other number
        /// gives false.
        /// </summary>
        public static bool IsWorkplaceCalendar(object compledUserUId)
        {
            bool retVal = false;
            int? uid = ExtractUIdFromComplexUId(compledUserUId);
            if (uid != null && uid.Value == WORKPLACE_CALENDAR_USER_ID)
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
