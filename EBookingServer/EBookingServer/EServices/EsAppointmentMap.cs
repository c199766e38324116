/*
 * Value object that pairs an appointment Guid with a string appointment uid. Equality, hashing and
 * the text form are all built from both fields, so instances can serve as set or dictionary keys.
 */
using System;

namespace EBookingServer.EServices
{
    public class EsAppointmentMap : IEquatable<EsAppointmentMap>
    {
        public Guid? appointment_id { get; set; }
        public string vxappointmentuid { get; set; }

        public bool Equals(EsAppointmentMap other)
        {
            bool eq = false;
            if (other != null)
            {
                // Two null Guids compare equal here. The uid comparison is ordinal and
                // case-sensitive, and two null uids also count as equal.
                if (this.appointment_id.Equals(other.appointment_id) && string.Equals(this.vxappointmentuid, other.vxappointmentuid))
                {
                    eq = true;
                }
            }
            return eq;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance holding the same values.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals(obj as EsAppointmentMap);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + appointment_id.GetHashCode();
                hash = hash * 31 + (vxappointmentuid != null ? vxappointmentuid.GetHashCode() : 0);
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}|{1}", appointment_id, vxappointmentuid);
        }
    }
}
