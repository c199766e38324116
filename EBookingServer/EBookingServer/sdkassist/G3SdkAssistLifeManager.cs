/*
 * Turns eServices appointment requests into calls on a G3SdkAssistLifeCore, which the constructor
 * builds around an SDK invoker that sends its requests through G3SdkAssistWebPost. Errors come
 * back as EsError values, with null meaning success. Single-appointment calls write paired +/-
 * trace lines tagged with the transaction id given at construction. Batch creation reuses the
 * single call for each item, and Dispose passes disposal on to the core.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EBookingServer.EServices;
using Newtonsoft.Json;

namespace EBookingServer.sdkassist
{
    /// <summary>
    /// eServices přes G3 SDK assist (JSON volání acceptEsAppointments, adjustEsAppointment, createEsAppointments,
    /// getPendingAppointmentRequests, rejectEsAppointments; přihlášení loginInstitution řeší G3SdkAssistLifeSdkInvoker).
    /// </summary>
    public class G3SdkAssistLifeManager : IG3AssistLifeManager
    {
        /// <summary>
        /// Named after the lowercased class name and on by default ("1"); the trace strings are
        /// still formatted when it is off, because they are evaluated as arguments before
        /// WriteLineIf checks it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G3SdkAssistLifeManager).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G3SdkAssistLifeManager).ToString(), "1");

        private readonly G3SdkAssistLifeCore core;
        /// <summary>
        /// Used only in trace lines, so that the calls of one transaction can be matched in the
        /// log.
        /// </summary>
        private readonly string transId;

        public G3SdkAssistLifeManager(string vxInstitutionUid, string vxInstitutionKey, string lifeserver, string transId, InstitutionBlacklist institutionBlacklist)
        {
            this.transId = transId;
            // Each manager builds its own invoker and web post, so the institution uid, key,
            // server and blacklist stay fixed for its lifetime.
            var invoker = new G3SdkAssistLifeSdkInvoker(vxInstitutionUid, vxInstitutionKey, lifeserver, new G3SdkAssistWebPost(), institutionBlacklist);
            this.core = new G3SdkAssistLifeCore(invoker);
        }

        public EsError AdjustAppointment(XmlElement updatesE)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AdjustAppointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            // The update element must carry two appointment children, told apart by updaterole
            // 'old' and 'new'; the core receives both.
            var appointmentRqOld = new AppointmentRequest((XmlElement)updatesE.SelectSingleNode("appointment[@updaterole='old']"));
            var appointmentRqNew = new AppointmentRequest((XmlElement)updatesE.SelectSingleNode("appointment[@updaterole='new']"));
            var error = core.AdjustAppointment(appointmentRqOld, appointmentRqNew);

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AdjustAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, error));
            return error;
        }

        public EsError CreateAppointment(AppointmentRequest appointmentXml, bool skipNotification)
        {
            // Unlike the other entry traces, this one also logs the full request XML.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CreateAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, appointmentXml.Element.OuterXml));

            var error = core.CreateAppointment(appointmentXml, skipNotification, out var receipt);
            // The portal's appointment uid and calendar id are written back into the caller's
            // request object only when there is no error and a receipt exists, so callers read
            // them from the object they passed in.
            if (error == null && receipt != null)
            {
                appointmentXml.AppointmentUid = receipt.AppointmentUid;
                appointmentXml.EServicesCalendarId = receipt.CalendarId;
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreateAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, error));
            return error;
        }

        public EsError[] CreateAppointments(AppointmentRequest[] AppointmentXmls)
        {
            // A failed item does not stop the loop, and notifications are never skipped here. The
            // result holds only the errors, in item order, so an empty array means every item was
            // created.
            var errors = new Queue<EsError>();
            foreach (var item in AppointmentXmls)
            {
                var error = CreateAppointment(item, skipNotification: false);
                if (error != null)
                {
                    errors.Enqueue(error);
                }
            }
            return errors.ToArray();
        }

        /// <summary>
        /// Vrací getPendingAppointmentRequests/returnParamJson (JSON odpověď SDK převedená do XML), stejně jako klientský assist.
        /// </summary>
        public EsError GetPendingAppointments(out XmlElement result)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPendingAppointments|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            var error = core.GetPendingAppointments(out string output);

            // With no resolver set, the document resolves no external resources.
            var doc = new XmlDocument() { XmlResolver = null };
            // The result always has this root, even on error or empty output, so the out parameter
            // is never null.
            var root = doc.AppendChild(doc.CreateElement("getPendingAppointmentRequests"));
            // Only output that starts with '{' is converted; an array or plain text leaves the
            // root empty. For example, {"a":1} becomes returnParamJson with child a holding 1,
            // under the root.
            if (error == null && !string.IsNullOrWhiteSpace(output) && output.TrimStart().StartsWith("{"))
            {
                var returnParamJson = JsonConvert.DeserializeXmlNode(output, "returnParamJson");
                // The converted node belongs to a different XmlDocument, so it is imported before
                // it can be appended.
                root.AppendChild(doc.ImportNode(returnParamJson.DocumentElement, true));
            }
            result = doc.DocumentElement;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPendingAppointments|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, error));
            return error;
        }

        public EsError PerformAppointmentRequestOperation(OperationType Operation, AppointmentRequest[] AppointmentXmls)
        {
            // Any value other than accept, reject or Cancel throws an ArgumentException instead of
            // returning an EsError.
            switch (Operation)
            {
                case OperationType.accept:
                    return core.AcceptAppointment(AppointmentXmls);

                case OperationType.reject:
                case OperationType.Cancel:   // the SDK has no other call that withdraws an appointment from the portal
                    return core.RejectAppointment(AppointmentXmls);

                default:
                    throw new ArgumentException(string.Format("default case {0}", Operation));
            }
        }

        public void Dispose()
        {
            core.Dispose();
        }
    }
}
