/*
 * Wraps an array of appointments together with a content fingerprint, so two sets of appointments
 * can be compared and used as keys by their serialized content rather than by reference. The
 * constructor normalizes the input and computes the SHA-1 based Hash once. Equals, GetHashCode and
 * ToString all build on that Hash. A static helper also builds a string key from a date segment
 * reference.
 */
using System;
using System.IO;

namespace EBooking
{
    //Implementation of GetAppRefs pseudo-method. Now provides only simple
    //approach. Only one calendar, so only one reference appointment block.
    public class AppointmentsForDateSegmentRef
    {
        /// <summary>
        /// Never null after construction, because a null argument is replaced by an empty array.
        /// </summary>
        public readonly cz.valvivex.com.EBooking.Appointment[] Appointments;
        /// <summary>
        /// Forty lowercase hex characters, fixed at construction. Changing elements of Appointments
        /// afterwards does not update it.
        /// </summary>
        public readonly string Hash;

        /// <summary>
        /// Null and an empty array give the same Hash, since both end up serializing an empty
        /// array.
        /// </summary>
        public AppointmentsForDateSegmentRef(cz.valvivex.com.EBooking.Appointment[] appointments)
        {
            if (appointments == null)
            {
                this.Appointments = new cz.valvivex.com.EBooking.Appointment[0];
            }
            else
            {
                this.Appointments = appointments;
            }
            this.Hash = CalculateAppointmentsHash(this.Appointments);
        }

        /// <summary>
        /// Returns the element count boxed as an object, or 0 when Appointments is null.
        /// </summary>
        public object Length
        {
            get
            {
                int length = 0;
                if (Appointments != null)
                    length = Appointments.Length;
                return length;
            }
        }

        /// <summary>
        /// Serializes the array with DataContractSerializer into memory and hashes those bytes with
        /// SHA-1. Equal hashes therefore mean equal serialized XML, not equal object references.
        /// </summary>
        public static string CalculateAppointmentsHash(cz.valvivex.com.EBooking.Appointment[] apps)
        {
            string hash;
            using (System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed())
            {
                System.Runtime.Serialization.DataContractSerializer dcs
                    = new System.Runtime.Serialization.DataContractSerializer(typeof(cz.valvivex.com.EBooking.Appointment[]));
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    //Warning: What if there is an object containing all serializable data
                    //and an other one containing also non-serializable data. Serialization
                    //will then fail as data is not omiting non-serializable parts!
                    if (apps != null)
                    {
                        // A null argument writes nothing, so the hash is taken over zero bytes.
                        dcs.WriteObject(ms, apps);
                    }
                    ms.Flush();
                    // WriteObject leaves the stream positioned at its end. Without rewinding,
                    // ComputeHash would read no bytes and every input would produce the same hash.
                    ms.Seek(0, SeekOrigin.Begin);
                    byte[] appsHashA = sha1.ComputeHash(ms);
                    // Formats the 20-byte digest as two lowercase hex digits per byte, in order,
                    // giving a 40-character string.
                    hash = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}{6:x2}{7:x2}{8:x2}{9:x2}{10:x2}{11:x2}{12:x2}{13:x2}{14:x2}{15:x2}{16:x2}{17:x2}{18:x2}{19:x2}",
                        appsHashA[0],
                        appsHashA[1],
                        appsHashA[2],
                        appsHashA[3],
                        appsHashA[4],
                        appsHashA[5],
                        appsHashA[6],
                        appsHashA[7],
                        appsHashA[8],
                        appsHashA[9],
                        appsHashA[10],
                        appsHashA[11],
                        appsHashA[12],
                        appsHashA[13],
                        appsHashA[14],
                        appsHashA[15],
                        appsHashA[16],
                        appsHashA[17],
                        appsHashA[18],
                        appsHashA[19]
                        );
                }
            }
            return hash;
        }

        [Obsolete("Generuje jiny klic nez ClientCache (DateSegmentRef|.. x AppointmentsKey|..). Pouzijte ClientCache.GetDateSegmentRefAppointmentsKey.")]
        public static string GetAppointmentsKey(cz.valvivex.com.EBooking.DateSegmentRef dsr)
        {
            // Builds "DateSegmentRef|", then the date as yyyyMMdd, then the calendar Guid as 32
            // hex digits without hyphens.
            return string.Format("DateSegmentRef|{0}|{1}", dsr.Date.ToString("yyyyMMdd"), dsr.CalendarId.ToString("N"));
        }

        /// <summary>
        /// Equality depends only on Hash, so two instances holding separately built but identically
        /// serialized arrays are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            AppointmentsForDateSegmentRef afdsr = obj as AppointmentsForDateSegmentRef;
            if (afdsr != null)
            {
                result = string.Equals(this.Hash, afdsr.Hash);
            }
            return result;
        }

        /// <summary>
        /// Uses the same Hash as Equals, which keeps equal instances in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Hash.GetHashCode();
        }

        public override string ToString()
        {
            // Produces hash|count|first|last. For an empty array this gives the hash, then "0",
            // then two empty fields.
            return string.Format("{0}|{1}|{2}|{3}",
                this.Hash,
                this.Appointments != null ? this.Appointments.Length.ToString() : string.Empty,
                this.Appointments != null && this.Appointments.Length > 0 ? this.Appointments[0].ToString() : string.Empty,
                this.Appointments != null && this.Appointments.Length > 0 ? this.Appointments[this.Appointments.Length - 1].ToString() : string.Empty
                );
        }
    }
}
