/*
 * Forwards every operation to an inner G3AssistLifeManager except GetPendingAppointments, which
 * prefers the client-pushed document but only after checking it against the server. A server count
 * of zero produces a locally built empty reply without looking at the client document. Otherwise
 * the client document must be present and carry the same institution uid. Its number of
 * appointmentrequest elements must equal the server count, and its set of appointmentuid values
 * must equal the set in the full server document. Only when every check passes is the client
 * document returned with no error. Each mismatch is reported as an EsError with code -1.
 */
using ebooking.web.services.aisDat1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EBookingServer.g3assist;
using System.Xml;
using System.Diagnostics;
using cz.valvivex.com.EBooking;
using EBooking.EServices;

namespace EBookingServer.EServices
{
    class G3AssistLifeManagerIntegrated : IG3AssistLifeManager, IDisposable
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G3AssistLifeManagerIntegrated).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G3AssistLifeManagerIntegrated).ToString(), "1");

        /// <summary>
        /// Receives every delegated call; it is built with the same transaction id and client as
        /// this wrapper.
        /// </summary>
        private G3AssistLifeManager inner;
        /// <summary>
        /// This snapshot is taken once in the constructor, so documents pushed to the factory later
        /// are not seen by this instance. It may be null.
        /// </summary>
        private PendingAppointmentsFromClientLifeClient pendingAppointmentsFromClientLifeClient;

        public G3AssistLifeManagerIntegrated(string transId, PendingAppointmentsFromClientLifeClient pendingAppointmentsFromClientLifeClient, LifeClientWithErrorCheck lifeClient)
        {
            this.inner = new G3AssistLifeManager(transId, lifeClient);
            this.pendingAppointmentsFromClientLifeClient = pendingAppointmentsFromClientLifeClient;
        }

        public EsError AdjustAppointment(XmlElement updatesE)
        {
            return inner.AdjustAppointment(updatesE);
        }

        public EsError CreateAppointment(AppointmentRequest appointmentXml, bool skipNotification)
        {
            return inner.CreateAppointment(appointmentXml, skipNotification);
        }

        public EsError[] CreateAppointments(AppointmentRequest[] AppointmentXmls)
        {
            return inner.CreateAppointments(AppointmentXmls);
        }

        /// <summary>
        /// Only the inner manager is disposed; the client document snapshot is not owned here.
        /// </summary>
        public void Dispose()
        {
            inner.Dispose();
        }

        /// <summary>
        /// The result document comes from the client snapshot or is built locally; the server
        /// document is used only for comparison.
        /// </summary>
        public EsError GetPendingAppointments(out XmlElement resultDoc)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPendingAppointments|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{inner.VxInstitutionId}");
            resultDoc = null;

            int currentPendingAppointmentCount;
            // The server count is fetched first, and its error, if any, is kept in err and
            // returned as it stands.
            var err = inner.GetPendingAppointmentCount(out currentPendingAppointmentCount);

            // With no pending appointments on the server, the reply is synthesized, so a missing
            // or stale client document cannot cause an error.
            if (currentPendingAppointmentCount == 0)
            {
                // Setting XmlResolver to null stops the document from resolving external
                // resources.
                XmlDocument resultEmptyDoc = new XmlDocument() { XmlResolver = null };

                // The built reply uses the same paths the checks below read:
                // paramNameJson/vxInstitutionUid and returnParamJson, here with no
                // appointmentrequest children.
                XmlNode root = resultEmptyDoc.AppendChild(resultEmptyDoc.CreateElement("getPendingAppointmentRequests"));

                root.AppendChild(resultEmptyDoc.CreateElement("operation")).InnerText = "StateCallCustomfunctionAsync";
                root.AppendChild(resultEmptyDoc.CreateElement("plugin")).InnerText = "host:vitax";
                root.AppendChild(resultEmptyDoc.CreateElement("function")).InnerText = "getPendingAppointmentRequests";
                root.AppendChild(resultEmptyDoc.CreateElement("paramNameJson")).AppendChild(resultEmptyDoc.CreateElement("vxInstitutionUid")).InnerText = inner.VxInstitutionId;

                // The status fields are set to "0", and errorMessage and returnParamJson are left
                // empty.
                root.AppendChild(resultEmptyDoc.CreateElement("hr")).InnerText = "0";
                root.AppendChild(resultEmptyDoc.CreateElement("callResult")).InnerText = "0";
                root.AppendChild(resultEmptyDoc.CreateElement("errorMessage"));
                root.AppendChild(resultEmptyDoc.CreateElement("returnParamJson"));

                resultDoc = resultEmptyDoc.DocumentElement;
            }
            else if (err == null)
            {
                if (pendingAppointmentsFromClientLifeClient != null && pendingAppointmentsFromClientLifeClient.PendingAppointments != null)
                {
                    resultDoc = pendingAppointmentsFromClientLifeClient.PendingAppointments;

                    if (resultDoc != null)
                    {
                        var vxInstitutionUidNode = resultDoc.SelectSingleNode("paramNameJson/vxInstitutionUid");

                        // The uid must be non-blank and is compared trimmed and
                        // case-insensitively, so " ABC " matches "abc".
                        if (vxInstitutionUidNode != null && !string.IsNullOrWhiteSpace(vxInstitutionUidNode.InnerText) && string.Equals(inner.VxInstitutionId, vxInstitutionUidNode.InnerText.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            var appointmentrequestNodes = resultDoc.SelectNodes("returnParamJson/appointmentrequest");
                            // This cheap count check runs first, and the full server document is
                            // fetched only when the counts agree.
                            if (appointmentrequestNodes.Count == currentPendingAppointmentCount)
                            {
                                // If the full fetch fails or yields no document, err from this
                                // call is returned without the set comparison.
                                err = inner.GetPendingAppointments(out XmlElement serverResultDoc);
                                if(err == null && serverResultDoc != null)
                                {
                                    var serverAppointmentrequestNodes = serverResultDoc.SelectNodes("returnParamJson/appointmentrequest");

                                    // The deep check guards against equal counts with different
                                    // appointments, for example a client list of a,b against a
                                    // server list of a,c.
                                    if (EqualsAppointmentRequests(serverAppointmentrequestNodes, appointmentrequestNodes))
                                    {
                                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|result document is available|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{err}|{inner.VxInstitutionId}");
                                    }
                                    else
                                    {
                                        err = new EsError(-1, "getpendingappointments", new errorObject { errorCode = -1, errorMessage = "Nesoulad getpendingappointments klientského a serverového dokumentu při hlubokém porovnání." });
                                    }
                                }
                            }
                            else
                            {
                                err = new EsError(-1, "getpendingappointments", new errorObject { errorCode = -1, errorMessage = "Nesoulad getpendingappointments klientského a serverového dokumentu." });
                            }
                        }
                        else
                        {
                            err = new EsError(-1, "getpendingappointments", new errorObject { errorCode = -1, errorMessage = "Nesoulad getpendingappointments klientského a serverového vxInstitutionUid." });
                        }
                    }
                    else
                    {
                        err = new EsError(-1, "getpendingappointments", new errorObject { errorCode = -1, errorMessage = "klientský dokument není k dispozici." });
                    }
                }
                else
                {                    
                    err = new EsError(-1, "getpendingappointments", new errorObject { errorCode = -1, errorMessage = "Není k dispozici klientský getpendingappointments" });
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPendingAppointments|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{err}|{resultDoc?.OuterXml}");
            return err;
        }

        public EsError PerformAppointmentRequestOperation(OperationType Operation, AppointmentRequest[] AppointmentXmls)
        {
            return inner.PerformAppointmentRequestOperation(Operation, AppointmentXmls);
        }
        /// <summary>
        /// Collects the trimmed appointmentuid texts of each list, sorts them, joins them with "|",
        /// and compares the two strings. Order is ignored but duplicates count: server b,a and
        /// client "a ",b both give "a|b" and match, while a,a against a does not. Elements without
        /// an appointmentuid child are skipped.
        /// </summary>
        private bool EqualsAppointmentRequests(XmlNodeList serverAppointmentrequestNodes, XmlNodeList appointmentrequestNodes)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+EqualsAppointmentRequests|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{serverAppointmentrequestNodes?.Count ?? -1}|{appointmentrequestNodes?.Count ?? -1}");

            Queue<string> appointmenuidsCombingedListQueue = new Queue<string>();
            // The server list is processed first and the client list second, which fixes the order
            // of the two strings in the trace.
            foreach (var appointmentrequestNodeList in new XmlNodeList[] { serverAppointmentrequestNodes, appointmentrequestNodes })
            {
                Queue<string> appointmenuidsQueue = new Queue<string>();

                foreach (XmlElement current in appointmentrequestNodeList)
                {
                    if (current != null)
                    {
                        if (current.SelectSingleNode("appointmentuid") is XmlElement appointmentuidNode && appointmentuidNode.InnerText != null)
                        {
                            appointmenuidsQueue.Enqueue(appointmentuidNode.InnerText.Trim());
                        }
                    }
                }
                // Both arrays are sorted with the same default comparer, so equal sets always
                // produce the same joined string.
                string[] appointmenuids = appointmenuidsQueue.ToArray();
                Array.Sort(appointmenuids);
                appointmenuidsCombingedListQueue.Enqueue(string.Join("|", appointmenuids));
            }

            // A single distinct value means the two joined strings are equal. Two empty lists both
            // give "" and therefore match.
            bool result = appointmenuidsCombingedListQueue.Distinct().Count() == 1;

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EqualsAppointmentRequests|{ string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{string.Join("$", appointmenuidsCombingedListQueue.ToArray())}|{result}");
            return result;
        }
    }
}
