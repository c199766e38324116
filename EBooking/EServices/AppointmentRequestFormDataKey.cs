/*
 * An immutable dictionary key pairing uid with status. Equals compares both strings ordinally, and
 * GetHashCode adds the two string hashes, so equal keys hash alike.
 */
using System;

namespace EBooking.EServices
{
    public class AppointmentRequestFormDataKey
    {
        public readonly string AppointmentStatus;
        public readonly string AppointmentUid;

        public AppointmentRequestFormDataKey(string appointmentUid, string appointmentStatus)
        {
            AppointmentUid = appointmentUid;
            AppointmentStatus = appointmentStatus;
        }

        public override bool Equals(object obj)
        {
            AppointmentRequestFormDataKey k = (obj as AppointmentRequestFormDataKey);
            // A non-key argument or a null one yields false.
            bool retval = (k != null);
            if (retval)
                retval = string.Equals(AppointmentUid, k.AppointmentUid) && string.Equals(AppointmentStatus, k.AppointmentStatus);
            return retval;
        }

        public override int GetHashCode()
        {
            return AppointmentUid.GetHashCode() + AppointmentStatus.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("AppointmentRequestFormDataKey|{0}|{1}", AppointmentUid, AppointmentStatus);
        }

    }
}
