/*
 * Clears the canceled and web-synchronized flags of an appointment whatever its current state. It
 * revokes the unsynchronized-appointments cache and, when the earlier appointment was found, its
 * day segment cache. It then records a modify entry in the change log.
 */
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using MSQL;
using System;
using System.Diagnostics;

namespace EBookingServer
{
    public partial class DataManagerServerRaw : IDataManagerChangeLog
    {
        public void UnCancelAppointment(Guid appointmentUid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+UnCancelAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), this.dbid, appointmentUid));
            // The change log is created before the update so that the earlier appointment can be
            // read for the cache key.
            ChangeLog changeLog = new ChangeLog(EbookingContract.ActionType.Modify, DocType.eBooking_Appointment, appointmentUid, new DataManagerChangeLogAppointmentAdaptor(loginInfo, this, this.DelayedG2ChangeNotifier));
            cz.valvivex.com.EBooking.Appointment oldApp = changeLog.OriginalObject as cz.valvivex.com.EBooking.Appointment;

            // Unlike SetPreappointmentToFalse, the update runs even when the appointment was not
            // found or is not canceled.
            this.con.Update("appointments", new[] { "id", "web_synchronized", "canceled" }, new object[] { appointmentUid, false, false });
            this.cache.RevokeUnsynchronizedAppointments(this.dbid);

            if (oldApp != null)
            {
                this.cache.RevokeAppointments(new DateSegmentRef(oldApp.CalendarId, oldApp.Date));
            }

            // The log entry is written after the update and the cache revocations.
            changeLog.LogChange();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-UnCancelAppointment|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }
    }
}
