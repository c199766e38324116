/*
 * Turns a pre-appointment into a regular appointment. It loads the current appointment through a
 * change log adaptor, and acts only if the appointment exists and is still a pre-appointment. It
 * then clears the pre-appointment, web-synchronized and canceled flags, revokes the
 * unsynchronized-appointments cache and the cached day segment, and records the change.
 */
using System;
using System.Diagnostics;
using System.Threading;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using MSQL;

namespace EBookingServer
{
    using System.Runtime.CompilerServices;

    public partial class DataManagerServerRaw
    {
        public void SetPreappointmentToFalse(Guid appointmentUid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetPreappointmentToFalse|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.dbid, appointmentUid));
            var changeLog = new ChangeLog(
                EbookingContract.ActionType.Modify,
                DocType.eBooking_Appointment,
                appointmentUid,
                new DataManagerChangeLogAppointmentAdaptor(this.loginInfo, this, this.DelayedG2ChangeNotifier)
            );
            // OriginalObject is read before the update, so the check and the cache key use the
            // values stored before this call.
            var oldApp = changeLog.OriginalObject as cz.valvivex.com.EBooking.Appointment;

            // A missing appointment or one that is already regular leads to no write, no
            // revocation and no log entry, so repeated calls change nothing more.
            if (oldApp != null && oldApp.PreAppointment)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetPreappointmentToFalse.preappointment is true|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.dbid, appointmentUid));

                // Values follow the order of the column names, and the id comes first as the row
                // key.
                object[] columnValues = { appointmentUid, false, false, false };

                this.con.Update("appointments", new[] { "id", "pre_appointment", "web_synchronized", "canceled" }, columnValues);
                this.cache.RevokeUnsynchronizedAppointments(this.dbid);

                if (oldApp != null)
                {
                    this.cache.RevokeAppointments(new DateSegmentRef(oldApp.CalendarId, oldApp.Date));
                }

                // The change is logged only after the update and the cache revocations.
                changeLog.LogChange();
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SetPreappointmentToFalse|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }
    }
}
