/*
 * The ClickDoc approval members of the main model: the embedded summary of ClickDoc requests
 * awaiting approval accepts or rejects the selected request through here. The data manager sends
 * the decision to the server and invalidates the request's day, so the calendar reloads it.
 */
using System;
using System.Diagnostics;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public partial class MainWindowModel
    {
        public void AcceptCurrentClickDocAppForApproval(Guid appId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|AcceptCurrentClickDocAppForApproval|{1:o}|{2}", ssIntf.DisplayName, DateTime.Now, appId));
            AppointmentCli app = dataManager.GetAppointmentById(appId);
            if (app != null)
            {
                dataManager.AcceptClickDocAppForApproval(app);
            }
        }

        public void RejectCurrentClickDocAppForApproval(Guid appId, string reason)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|RejectCurrentClickDocAppForApproval|{1:o}|{2}", ssIntf.DisplayName, DateTime.Now, appId));
            AppointmentCli app = dataManager.GetAppointmentById(appId);
            if (app != null)
            {
                dataManager.RejectClickDocAppForApproval(app, reason);
            }
        }
    }
}
