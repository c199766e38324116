/*
 * Wraps another ILifeClient and can inject simulated failures, delays and timeouts into its calls,
 * driven by configuration. Each of the six operations writes entry and exit trace lines and asks
 * IsErrorSimulationRequested about its own method name. If no simulation is requested, it forwards
 * to the wrapped client; otherwise it returns a synthetic EsError with code 1 and never reaches
 * the wrapped client. The check reads an app setting and then a JSON file on every call, so edits
 * to the file take effect on the next call without a restart. The four properties simply pass
 * through to the wrapped client.
 */
using EBooking.EServices;
using ebooking.web.services.aisDat1;
using System;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using System.Threading;
using valvivex.servermanager;
using Newtonsoft.Json.Linq;

namespace EBookingServer.g3assist
{
    public class LifeClientWithErrorCheck : ILifeClient
    {

        #region traceSwitch
        /// <summary>
        /// The default value "1" leaves the switch enabled unless configuration overrides it. All
        /// entry, exit and simulation tracing in this class is gated on it, except the "forcing ...
        /// to FAIL" lines, which are always written.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(LifeClientWithErrorCheck).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(LifeClientWithErrorCheck).ToString(), "1");
        #endregion

        /// <summary>
        /// The text placed in errorMessage of every synthetic errorObject built below.
        /// </summary>
        private const string SIMULATED_ERROR_MESSAGE="Simulovana chyba.";
        /// <summary>
        /// The text placed in errorDetails of every synthetic errorObject built below.
        /// </summary>
        private const string SIMULATED_ERROR_DESCRIPTION="Simulovana chyba.";

        /// <summary>
        /// The wrapped client. Every real call and the public properties are delegated to it.
        /// </summary>
        private ILifeClient lifeClient;
        public LifeClientWithErrorCheck(ILifeClient lifeClientLog)
        {
            this.lifeClient = lifeClientLog;
        }

        public string ServerVersion { get { return lifeClient.ServerVersion; } }

        public string SessionId { get { return lifeClient.SessionId; } }

        public string VxInstitutionId { get { return lifeClient.VxInstitutionId; } }

        public string VxInstitutionKey { get { return lifeClient.VxInstitutionKey; } }

        /// <summary>
        /// A null-tolerant copy of SessionId used only in trace lines, so tracing yields null
        /// rather than throwing when no wrapped client is set.
        /// </summary>
        private string sessionId { get { String res = null; if (lifeClient != null) { res = lifeClient.SessionId; } return res; } }

        public EsError acceptAppointments(appointmentReceipt[] appointmentReceipts, bool skipNotification)
        {
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "acceptAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId
                ));
            EsError res;
            // GetCurrentMethod().Name yields "acceptAppointments", which is the key looked up in
            // the JSON file. A negative value there makes this call throw
            // OperationCanceledException, so neither the wrapped client nor the exit trace below
            // is reached.
            if (!IsErrorSimulationRequested(System.Reflection.MethodInfo.GetCurrentMethod().Name))
            {
                res = lifeClient.acceptAppointments(appointmentReceipts, skipNotification);
            }
            else
            {
                // Unlike adjust, create and the two get operations, a requested simulation here
                // depends on timeout-is-error mode. With the mode on, the caller gets the
                // synthetic error. With it off, the method returns null, the same value a caller
                // would see with no error object.
                if (CommunicationExceptionAnalyzer.IsModeTimeoutIsErrorEnabled()) {
                    res = new EsError(1, "acceptAppointments", new errorObject() { errorCode = 1, errorDetails = SIMULATED_ERROR_DESCRIPTION, errorMessage = SIMULATED_ERROR_MESSAGE });
                    Trace.WriteLine(String.Format("forcing {0} to FAIL|{1}", "acceptAppointments", res));
                }
                else {
                    Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|ignoring EXCEPTION|{1}|{2}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                    sessionId
                    ));
                    // A null result is still passed through the exit trace and returned as is.
                    res = null;
                }
            }
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}|{4}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "acceptAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId,
                res
                ));
            return res;
        }

        public EsError adjustAppointment(appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification)
        {
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "adjustAppointment",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId
                ));
            EsError res;
            // Here a requested simulation always produces the synthetic error, with no check of
            // timeout-is-error mode.
            if (!IsErrorSimulationRequested(System.Reflection.MethodInfo.GetCurrentMethod().Name))
            {
                res = lifeClient.adjustAppointment(originalAppointmentReceipt, adjustedAppointment, skipNotification);
            }
            else
            {
                res = new EsError(1, "adjustAppointment", new errorObject() { errorCode = 1, errorDetails = SIMULATED_ERROR_DESCRIPTION, errorMessage = SIMULATED_ERROR_MESSAGE });
                Trace.WriteLine(String.Format("forcing {0} to FAIL|{1}", "adjustAppointment", res));
            }
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}|{4}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "adjustAppointment",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId,
                res
                ));
            return res;
        }

        public EsError createAppointments(appointment[] appointments, bool skipNotification, out appointmentReceipt[] appointmentReceipts)
        {
            // An out parameter must be assigned on every path, so the simulated branch returns
            // null receipts.
            appointmentReceipts = null;
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "createAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId
                ));
            EsError res;
            if (!IsErrorSimulationRequested(System.Reflection.MethodInfo.GetCurrentMethod().Name))
            {
                // Only this real call can replace the null receipts with the wrapped client's
                // values.
                res = lifeClient.createAppointments(appointments, skipNotification, out appointmentReceipts);
            }
            else
            {
                res = new EsError(1, "createAppointments", new errorObject() { errorCode = 1, errorDetails = SIMULATED_ERROR_DESCRIPTION, errorMessage = SIMULATED_ERROR_MESSAGE });
                Trace.WriteLine(String.Format("forcing {0} to FAIL|{1}", "createAppointments", res));
            }
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}|{4}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "createAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId,
                res
                ));
            return res;
        }

        public EsError getPendingAppointmentCount(string calendarId, out int appointmentCount)
        {
            // On the simulated path the caller sees a count of 0 together with the error.
            appointmentCount = 0;
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "getPendingAppointmentCount",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId
                ));
            EsError res;
            // A simulation request always yields the synthetic error here, so the count stays 0.
            if (!IsErrorSimulationRequested(System.Reflection.MethodInfo.GetCurrentMethod().Name))
            {
                res = lifeClient.getPendingAppointmentCount(calendarId, out appointmentCount);
            }
            else
            {
                res = new EsError(1, "getPendingAppointmentCount", new errorObject() { errorCode = 1, errorDetails = SIMULATED_ERROR_DESCRIPTION, errorMessage = SIMULATED_ERROR_MESSAGE });
                Trace.WriteLine(String.Format("forcing {0} to FAIL|{1}", "getPendingAppointmentCount", res));
            }
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}|{4}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "getPendingAppointmentCount",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId,
                res
                ));
            return res;
        }

        public EsError getPendingAppointments(string calendarId, out appointment[] appointments)
        {
            // Assigned first so the simulated branch can return with a null array.
            appointments =null;
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "getPendingAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId
                ));
            EsError res;
            if (!IsErrorSimulationRequested(System.Reflection.MethodInfo.GetCurrentMethod().Name))
            {
                res = lifeClient.getPendingAppointments(calendarId, out appointments);
            }
            else
            {
                res = new EsError(1, "getPendingAppointments", new errorObject() { errorCode = 1, errorDetails = SIMULATED_ERROR_DESCRIPTION, errorMessage = SIMULATED_ERROR_MESSAGE });
                Trace.WriteLine(String.Format("forcing {0} to FAIL|{1}", "getPendingAppointments", res));
            }
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}|{4}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "getPendingAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId,
                res
                ));
            return res;
        }

        public EsError rejectAppointments(appointmentReceipt[] appointmentReceipts, bool skipNotification)
        {
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "rejectAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId
                ));
            EsError res;
            // Follows the same pattern as acceptAppointments: with simulation on, the result
            // depends on timeout-is-error mode.
            if (!IsErrorSimulationRequested(System.Reflection.MethodInfo.GetCurrentMethod().Name))
            {
                res = lifeClient.rejectAppointments(appointmentReceipts, skipNotification);
            }
            else
            {
                if (CommunicationExceptionAnalyzer.IsModeTimeoutIsErrorEnabled())
                {
                    res = new EsError(1, "rejectAppointments", new errorObject() { errorCode = 1, errorDetails = SIMULATED_ERROR_DESCRIPTION, errorMessage = SIMULATED_ERROR_MESSAGE });
                    Trace.WriteLine(String.Format("forcing {0} to FAIL|{1}", "rejectAppointments", res));
                }
                else
                {
                    Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|ignoring EXCEPTION|{1}|{2}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                    sessionId
                    ));
                    res = null;
                }
            }
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}|{4}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "rejectAppointments",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                sessionId,
                res
                ));
            return res;
        }

        /// <summary>
        /// Returns true when the JSON file has a non-null entry named functionName, after an
        /// optional delay. Returns false when the setting is off, the file is absent, the key is
        /// absent, or reading or parsing fails. For example, an entry of 5 sleeps 5 seconds and
        /// returns true. An entry of -30 sleeps 30 seconds and then throws. A value that is not an
        /// integer returns true at once.
        /// </summary>
        private bool IsErrorSimulationRequested(string functionName)
        {
            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|+{1}|{2}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "IsErrorSimulationRequested", 
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)
                ));
            
            bool res=false;
            // Only set inside the try block, while the throw stays outside it, so the catch below
            // cannot swallow the simulated timeout.
            bool raiseException = false;
            try
            {
                string configSetting = "";

                // The app setting must be exactly the string "1". Any other value or a missing key
                // skips the file entirely.
                if ("1".Equals(ConfigurationManager.AppSettings["lifeClientErrorSimulation"]))
                {
                    // The file is looked up beside the running process's main executable, not
                    // beside this assembly.
                    string configFile = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName),"lifeClientErrorSimulation.json");

                    Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|configFile|{1}", LifeClientWithErrorCheck.ssIntf.DisplayName, configFile));
                    
                    // JSON soubor obsahuje tokeny se jmenem funkce. Pokud je token nalezen je simulovano selhani a interpretuje se jako hodnota tokenu
                    // cislo = sleep od cisla sekund
                    // zaporne cislo = abs (cislo) sekund sleep a pote raise OperationCanceledException ( simulace timeoutu)
                    //
                    JToken configTokenValue;
                    // The file is read and parsed on every call, with no caching. The && chain
                    // stops at the first false test, so a missing file is never read.
                    if (File.Exists(configFile) && valvivex.servermanager.JObjectParser.Parse(File.ReadAllText(configFile)).TryGetValue(functionName, out configTokenValue) && configTokenValue!=null)
                    {
                        Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|found token|{1}", LifeClientWithErrorCheck.ssIntf.DisplayName, configTokenValue));
                        // Set before the value is examined, so any found entry requests a
                        // simulation whether or not its value parses as a number.
                        res = true;
                        if (configTokenValue!=null)
                        {
                            string intString= configTokenValue.ToString();
                            int sleepSeconds;
                            // Int32.TryParse accepts only whole numbers, so a value such as 2.5
                            // fails the parse and skips the sleep.
                            if (intString!=null && Int32.TryParse(intString, out sleepSeconds))
                            {
                                Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|sleeping...|{1}", LifeClientWithErrorCheck.ssIntf.DisplayName, sleepSeconds));
                                // The calling thread blocks for the absolute value, so both 10 and
                                // -10 wait 10 seconds.
                                Thread.Sleep(TimeSpan.FromSeconds(System.Math.Abs(sleepSeconds)));
                                // Zero sleeps for no time and does not throw.
                                if (sleepSeconds < 0) {
                                    raiseException = true;
                                }
                                Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|...woke up|{1}", LifeClientWithErrorCheck.ssIntf.DisplayName, sleepSeconds));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse error is logged and otherwise ignored. res keeps the value it
                // had when the error struck, which is false for a missing or bad file, so the real
                // call proceeds.
                Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|configFile load FAILED|{1}", LifeClientWithErrorCheck.ssIntf.DisplayName, ex.ToString()));
                // configFile is unavailable...
            }
            
            if (raiseException)
            {
                Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}.RAISEEXCEPTION|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                    "IsErrorSimulationRequested",
                    String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                    res
                ));

                // Thrown after the full sleep. The exception leaves the public operation that
                // called this method, before the wrapped client is called and before that
                // operation's exit trace.
                throw new System.OperationCanceledException("Simulovany timeout");
            }

            Trace.WriteLineIf(LifeClientWithErrorCheck.ssIntf.Enabled, String.Format("[{0}]|-{1}|{2}|{3}", LifeClientWithErrorCheck.ssIntf.DisplayName,
                "IsErrorSimulationRequested",
                String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                res
                ));

            // A true result makes the caller build the synthetic error instead of calling the
            // wrapped client. For accept and reject, it may instead return null when
            // timeout-is-error mode is off.
            return res;
        }
    }
}
