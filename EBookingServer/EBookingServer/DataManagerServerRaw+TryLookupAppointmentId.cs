/*
 * Resolves an appointment id and then reads its canceled and pre-appointment flags. The id is
 * parsed from the given string or, when that string is blank, looked up in the external
 * appointment table by the external id.
 */
using System;
using System.Diagnostics;
using System.Threading;
using EBooking;
using EbookingContract;
using MSQL;

namespace EBookingServer
{
    using System.Runtime.CompilerServices;

    public partial class DataManagerServerRaw
    {
        public bool TryLookupAppointmentId(string vxAppointmentUid, string appointmentIdA, out Guid appointmentId, out bool canceled, out bool preAppointment)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+TryLookupAppointmentId|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), this.dbid, vxAppointmentUid));
            // These defaults are what a failed lookup returns: canceled false and preAppointment
            // true.
            canceled = false;
            preAppointment = true;

            bool ok;
            // Only a null, empty or whitespace string falls back to the external-id mapping.
            if (string.IsNullOrWhiteSpace(appointmentIdA))
            {
                object[] columns = { vxAppointmentUid, null };
                ok = this.con.Get("esappointments", new string[] { "id", "appointment_id" }, ref columns);
                if (ok) {
                    appointmentId = (Guid)columns[1];
                } else {
                    appointmentId = Guid.Empty;
                }
            }
            else
            {
                // A non-blank string that is not a valid Guid fails here with no database read,
                // and TryParse leaves appointmentId as Guid.Empty.
                ok = Guid.TryParse(appointmentIdA, out appointmentId);
            }
            
            if (ok)
            {
                object[] columns = { appointmentId, null, null };
                // True is returned only if the appointment row exists too. A mapping or a parsed
                // Guid alone is not enough, though appointmentId keeps the resolved value either
                // way.
                ok = this.con.Get("appointments", new string[] { "id", "canceled", "pre_appointment" }, ref columns);   // found only when the appointment is there
                if (ok)
                {
                    canceled = (bool)columns[1];
                    preAppointment = (bool)columns[2];
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-TryLookupAppointmentId|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), this.dbid, ok, appointmentId, canceled));

            return ok;
        }
    }
}
