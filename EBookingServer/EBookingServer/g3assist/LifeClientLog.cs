/*
 * Wraps a LifeClient so that every call is traced: each public method writes an entry line,
 * forwards the call unchanged to the wrapped client, writes an EXCEPTION line if it throws, and
 * writes an exit line from a finally block. Lines are written only while the static BooleanSwitch
 * is enabled, and its default value "1" turns tracing on unless configuration overrides it. Every
 * line has the form "[switch name]|+ or -method|local time in round-trip 'o' format|R<managed
 * thread id>|arguments...". Object and array arguments are rendered with Json.NET. Only
 * acceptAppointments and rejectAppointments may convert an exception into a return value of 0. The
 * only state is the wrapped client reference, so the order of Open, openSession, loginOrganization
 * and later calls is whatever that client requires.
 */
using ebooking.web.services.aisDat1;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.ServiceModel.Description;
using System.Threading;

namespace EBookingServer.g3assist
{
    /// <summary>
    /// Trida pro logovani volani streamu a jednotlivych blokovacich operaci
    /// </summary>
    public class LifeClientLog
    {
        /// <summary>
        /// Zapisovat log rozhranni
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(
            typeof(LifeClientLog).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(LifeClientLog).ToString(), "1");

        /// <summary>
        /// stream protokolu
        /// </summary>
        private LifeClient inner;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="lifeClient"></param>
        public LifeClientLog(LifeClient lifeClient)
        {
            // The message, including the timestamp, is built before WriteLineIf tests the switch,
            // so the formatting cost is paid even when tracing is off; the same holds for the JSON
            // serialization in the other methods.
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+LifeClientLog|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            try
            {
                // The client is stored as given, and every other method calls through this
                // reference.
                this.inner = lifeClient;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ex.ToString()));
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
            finally
            {
                // Runs on both the normal and the exception path, so every "+" line is paired with
                // a "-" line.
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-LifeClientLog|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            }
        }

        /// <summary>
        /// Unlike most methods here, a communication exception that CommunicationExceptionAnalyzer
        /// accepts is swallowed, and the call then reports 0 instead of throwing.
        /// </summary>
        public int acceptAppointments(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+acceptAppointments|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(appointmentReceipts), skipNotification));
            // Nullable so the finally block can log a result that was never set; on the rethrow
            // path the last field of the exit line is empty.
            int? ret = null;
            try
            {
                ret = this.inner.acceptAppointments(sessionId, appointmentReceipts, skipNotification);
            }
            catch (Exception ex)
            {
                // The exception is logged before the decision, so an exception that is later
                // ignored still appears in the trace.
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                // If the analyzer returns true, the exception is not rethrown; for example, an
                // exception accepted by the analyzer makes the method log "ignoring EXCEPTION",
                // log an exit line ending in 0, and return 0.
                if (CommunicationExceptionAnalyzer.TreatCommunicationExceptionAsSuccess(ex))
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                                        string.Format("[{0}]|ignoring EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId));
                    // Gives ret a value so that the ret.Value below does not throw on the
                    // swallowed path.
                    ret = 0;
                }
                else
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                                        string.Format("[{0}]|throwing EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId));
                    throw;
                }
            }
            finally
            {
                // The whole receipts array is serialized a second time, so large batches appear
                // twice in the log.
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-acceptAppointments|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(appointmentReceipts), skipNotification, ret));
            }
            // Reached only when the inner call returned or the exception was swallowed, so ret
            // always has a value here.
            return ret.Value;
        }

        /// <summary>
        /// Any exception from the inner call is logged and rethrown; there is no success conversion
        /// here, unlike accept and reject.
        /// </summary>
        public int adjustAppointment(string sessionId, appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+adjustAppointment|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(originalAppointmentReceipt), JsonConvert.SerializeObject(adjustedAppointment), skipNotification));
            // Stays null if the inner call throws, and the exit line then ends with an empty
            // field.
            int? ret = null;
            try
            {
                ret = this.inner.adjustAppointment(sessionId, originalAppointmentReceipt, adjustedAppointment, skipNotification);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-adjustAppointment|{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(originalAppointmentReceipt), JsonConvert.SerializeObject(adjustedAppointment), skipNotification, ret));
            }
            return ret.Value;
        }

        /// <summary>
        /// Has no result, so only entry, exception and exit lines are written.
        /// </summary>
        public void Close()
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+Close|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            try
            {
                this.inner.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-Close|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            }
        }

        /// <summary>
        /// Returns the inner client's code unchanged; the exception log line includes the session
        /// id so failures can be matched to a session.
        /// </summary>
        public int closeSession(string sessionId)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+closeSession|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId));
            int? ret = null;
            try
            {
                ret = this.inner.closeSession(sessionId);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-closeSession|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ret));
            }
            return ret.Value;
        }

        /// <summary>
        /// The receipts are produced by the inner call, and the exit line serializes both the input
        /// appointments and the returned receipts.
        /// </summary>
        public int createAppointments(string sessionId, appointment[] appointments, bool skipNotification, out appointmentReceipt[] appointmentReceipts)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+createAppointments|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(appointments), skipNotification));
            int? ret = null;
            // An out parameter must be assigned before the finally block reads it; if the inner
            // call throws before setting it, the exit line logs JSON null.
            appointmentReceipts = null;
            try
            {
                // The inner call writes straight into the caller's out variable, so whatever it
                // assigned is visible even if it throws afterwards.
                ret = this.inner.createAppointments(sessionId, appointments, skipNotification, out appointmentReceipts);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-createAppointments|{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(appointments), skipNotification, JsonConvert.SerializeObject(appointmentReceipts), ret));
            }
            return ret.Value;
        }

        /// <summary>
        /// The error object is serialized in the exit line, so the last error returned by the
        /// client is recorded with the session id.
        /// </summary>
        public int getLastError(string sessionId, out errorObject errorObject)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+getLastError|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId));
            int? ret = null;
            // Assigned first so the finally block can serialize it; an exception leaves it null in
            // the trace.
            errorObject = null;
            try
            {
                ret = this.inner.getLastError(sessionId, out errorObject);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-getLastError|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(errorObject), ret));
            }
            return ret.Value;
        }

        public int getPendingAppointmentCount(string sessionId, string calendarId, out int appointmentCount)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+getPendingAppointmentCount|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, calendarId));
            int? ret = null;
            // Preset to 0 so the exit line reports 0 when the inner call fails without setting the
            // count.
            appointmentCount = 0;
            try
            {
                ret = this.inner.getPendingAppointmentCount(sessionId, calendarId, out appointmentCount);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-getPendingAppointmentCount|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, calendarId, appointmentCount, ret));
            }
            return ret.Value;
        }

        public int getPendingAppointments(string sessionId, string calendarId, out appointment[] appointments)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+getPendingAppointments|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, calendarId));
            int? ret = null;
            // Preset to null for the finally block, which serializes the returned appointments
            // array.
            appointments = null;
            try
            {
                ret = this.inner.getPendingAppointments(sessionId, calendarId, out appointments);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-getPendingAppointments|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, calendarId, JsonConvert.SerializeObject(appointments), ret));
            }
            return ret.Value;
        }

        /// <summary>
        /// The key is never written to the trace: the entry line logs only its length, or -1 when
        /// it is null, and the exit line logs "..." in its place.
        /// </summary>
        public int loginOrganization(string sessionId, string organizationId, string key)
        {
            // Logging the length lets a trace show whether a key was passed, and whether it was
            // empty, without revealing it.
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+loginOrganization|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, organizationId, key != null ? key.Length : -1));
            int? ret = null;
            try
            {
                ret = this.inner.loginOrganization(sessionId, organizationId, key);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-loginOrganization|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, organizationId, "...", ret));
            }
            return ret.Value;
        }

        public void Open()
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+Open|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            try
            {
                // Exceptions from opening the client are logged and rethrown unchanged.
                this.inner.Open();
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-Open|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            }
        }

        /// <summary>
        /// The system specification is serialized on both entry and exit, and the exit line adds
        /// the session id that was handed out.
        /// </summary>
        public int openSession(systemSpecification system, out string sessionId)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+openSession|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), (JsonConvert.SerializeObject(system))));
            int? ret = null;
            // Preset to null for the finally block and the exception line; the exception line
            // shows null unless the inner call had already set it.
            sessionId = null;
            try
            {
                ret = this.inner.openSession(system, out sessionId);
            }
            catch (Exception ex)
            {
                // Logs the session id instead of the request, which is usually null at this point.
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-openSession|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), (JsonConvert.SerializeObject(system)), sessionId, ret));
            }
            return ret.Value;
        }

        /// <summary>
        /// Mirrors acceptAppointments: a communication exception that the analyzer accepts becomes
        /// a return value of 0 instead of an exception.
        /// </summary>
        public int rejectAppointments(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+rejectAppointments|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(appointmentReceipts), skipNotification));
            int? ret = null;
            try
            {
                ret = this.inner.rejectAppointments(sessionId, appointmentReceipts, skipNotification);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                if (CommunicationExceptionAnalyzer.TreatCommunicationExceptionAsSuccess(ex))
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                        string.Format("[{0}]|ignoring EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId));
                    // Gives ret a value so that ret.Value does not throw after the exception is
                    // swallowed.
                    ret = 0;
                }
                else
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                                        string.Format("[{0}]|throwing EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId));
                    throw;
                }

            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-rejectAppointments|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, JsonConvert.SerializeObject(appointmentReceipts), skipNotification, ret));

            }
            // Reached only when the inner call returned or the exception was swallowed.
            return ret.Value;
        }

        /// <summary>
        /// Set the language of messages returned by Life.
        /// </summary>
        /// <param name="sessionId">Session id for which this configuration applies.</param>
        /// <param name="language">ISO language.</param>
        /// <param name="country">ISO country.</param>
        /// <returns>0 if the operation was successful.</returns>
        public int setLanguage(string sessionId, string language, string country)
        {
            // The entry line records the requested language and country next to the session id.
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+setLanguage|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, language, country));
            int? ret = null;
            try
            {
                ret = this.inner.setLanguage(sessionId, language, country);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|EXCEPTION|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, ex.ToString()));
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|-setLanguage|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), sessionId, language, country, ret));
            }
            // Returns the inner client's code without interpreting it.
            return ret.Value;
        }

    }
}
