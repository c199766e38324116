/*
 * Wraps a session-based remote appointment service so each public operation gets a usable session
 * id, calls the service and turns its integer result into an EsError, where null means success.
 * GetSessionId keeps one session id in _sessionId across calls. It creates the session through
 * CreateSessionId (open, institution login, language) when none is held, and replaces it once
 * IsExpiredSessionId reports it too old. Each operation opens its own LifeClientLogConnection and
 * makes up to RETRY_COUNT attempts. RetryNotNeeded clears the session on an illegal-session result
 * so the next attempt starts with a new one, while any other non-zero result ends the loop with an
 * error. Dispose closes whatever session is still held.
 */
using EBooking.EServices;
using ebooking.web.services.aisDat1;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Configuration;

namespace EBookingServer.g3assist
{
    public partial class LifeClientReconnectable : ILifeClient, IDisposable
    {
        /// <summary>
        /// Result code that is reported as an error and also makes the operation close the current
        /// session on the server and clear _sessionId, so the next call opens a new session.
        /// </summary>
        public const int ERROR_46 = 46;
        /// <summary>
        /// Result code picked out by RetryNotNeeded: it drops the stored session id and lets the
        /// operation loop make another attempt with a new session.
        /// </summary>
        public const int ILLEGAL_SESSION_ID = 2;
        /// <summary>
        /// Attempts per operation, counting the first; with 2 an operation retries at most once,
        /// and only after an illegal-session result or a failed session setup.
        /// </summary>
        public const int RETRY_COUNT = 2;

        /// <summary>
        /// Each operation and Dispose build their own LifeClientLogConnection from this factory and
        /// dispose it before returning.
        /// </summary>
        private LifeClientLogFactory factory;
        /// <summary>
        /// Version sent in the systemSpecification when CreateSessionId opens a session.
        /// </summary>
        private string serverVersion;
        /// <summary>
        /// Institution id and key passed to loginOrganization; trace output only ever shows the
        /// key's length.
        /// </summary>
        private string vxInstitutionId;
        private string vxInstitutionKey;

        /// <summary>
        /// Session id shared by all operations of this instance; null means none is held. It is
        /// replaced by GetSessionId and cleared by RetryNotNeeded, the ERROR_46 branches, a failed
        /// CreateSessionId and Dispose.
        /// </summary>
        private string _sessionId = null;

        /// <summary>
        /// UTC time the current session finished setup. It is MinValue until the first successful
        /// CreateSessionId, which is harmless because expiry is only checked while _sessionId is
        /// non-null.
        /// </summary>
        private DateTime _sessionIdCreateTime = System.DateTime.MinValue;

        public LifeClientReconnectable(LifeClientLogFactory factory, string vxInstitutionId, string vxInstitutionKey,
            string serverVersion)
        {
            TraceLine("+LifeClientSessionSingleton");
            try
            {
                // Only stores the arguments; no session is opened until the first operation calls
                // GetSessionId.
                this.vxInstitutionId = vxInstitutionId;
                this.vxInstitutionKey = vxInstitutionKey;
                this.serverVersion = serverVersion;
                this.factory = factory;
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {e.ToString()}");
                throw;
            }
            finally
            {
                TraceLine("-LifeClientSessionSingleton");
            }
        }

        public string ServerVersion { get => serverVersion; }
        /// <summary>
        /// Returns the cached id as it is, possibly null or expired; reading it neither checks nor
        /// refreshes the session.
        /// </summary>
        public string SessionId { get => _sessionId; }
        public string VxInstitutionId { get => vxInstitutionId; }
        public string VxInstitutionKey { get => vxInstitutionKey; }

        public EsError acceptAppointments(appointmentReceipt[] appointmentReceipts, bool skipNotification)
        {
            // Stays null until GetSessionId fills it, so the entry trace shows an empty session.
            string sessionId = null;
            TraceLine($"+acceptAppointments {sessionId} {JsonConvert.SerializeObject(appointmentReceipts)} {skipNotification}");
            EsError errEbooking = null;
            try
            {
                // A new connection for this call only; what persists between calls is the session
                // id, not the connection.
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    // Each pass first ensures a session. If GetSessionId fails, that error is kept
                    // and the loop goes on to the next pass, so when the last pass fails its error
                    // is the one returned.
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        errEbooking = GetSessionId(lifeClient.LifeClient, out sessionId);
                        TraceLine($"retry {sessionId} {errEbooking} {i}");
                        if (errEbooking == null)
                        {
                            var lifeRes = lifeClient.LifeClient.acceptAppointments(sessionId, appointmentReceipts, skipNotification);
                            // RetryNotNeeded returns false only for ILLEGAL_SESSION_ID, after
                            // clearing _sessionId; any other code, success included, ends the loop
                            // inside this block.
                            if (RetryNotNeeded(lifeRes))
                            {
                                if (lifeRes == 0)
                                    break;

                                // For ERROR_46 the session is closed on the server and forgotten
                                // before the error is built; the close result is only traced.
                                if (lifeRes == ERROR_46)
                                {
                                    int closeRes = lifeClient.LifeClient.closeSession(sessionId);
                                    TraceLine($"closeRes because of ERROR_46 {sessionId} {closeRes}");
                                    _sessionId = null;
                                }

                                // Other non-zero results are reported with code -1 and the
                                // operation name. The server code goes into errorCode with a Czech
                                // message saying the server returned that code; getLastError is
                                // not asked on this path.
                                errEbooking = new EsError(
                                        -1,
                                        nameof(acceptAppointments),
                                        new errorObject
                                        {
                                            errorCode = lifeRes,
                                            errorMessage = string.Format("Server vrátil chybu s kódem {0}", lifeRes)
                                        });
                                break;
                            }
                            // Reached only after an illegal-session result. Since _sessionId was
                            // just cleared, LogLastError takes its empty-session branch and builds
                            // the -9998 error without a server call; a following pass overwrites
                            // it, and after the last pass it is what is returned.
                            errEbooking = LogLastError(lifeClient.LifeClient, _sessionId, lifeRes, nameof(acceptAppointments));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {sessionId} {e.ToString()}");
                // Here and in rejectAppointments, an exception that CommunicationExceptionAnalyzer
                // treats as success is traced and the call returns null. Any other exception is
                // rethrown, as it always is in the remaining operations.
                if (CommunicationExceptionAnalyzer.TreatCommunicationExceptionAsSuccess(e))
                {
                    TraceLine($"ignoring EXCEPTION {sessionId}");
                    errEbooking = null;
                }
                else
                {
                    TraceLine($"throwing EXCEPTION {sessionId}");
                    throw;
                }
            }
            finally
            {
                TraceLine($"-acceptAppointments {sessionId} {JsonConvert.SerializeObject(appointmentReceipts)} {skipNotification} {errEbooking}");
            }
            return errEbooking;
        }

        public EsError adjustAppointment(appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification)
        {
            string sessionId = null;
            TraceLine($"+adjustAppointment {sessionId} {JsonConvert.SerializeObject(originalAppointmentReceipt)} {JsonConvert.SerializeObject(adjustedAppointment)} {skipNotification}");
            EsError errEbooking = null;
            try
            {
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        // Same attempt loop as acceptAppointments: ensure a session, call, and
                        // make a second pass only after an illegal-session result or a failed
                        // session setup.
                        errEbooking = GetSessionId(lifeClient.LifeClient, out sessionId);
                        TraceLine($"retry {sessionId} {errEbooking} {i}");
                        if (errEbooking == null)
                        {
                            var lifeRes = lifeClient.LifeClient.adjustAppointment(sessionId, originalAppointmentReceipt, adjustedAppointment, skipNotification);
                            if (RetryNotNeeded(lifeRes))
                            {
                                if (lifeRes == 0)
                                    break;

                                // ERROR_46 closes and forgets the session before the error is
                                // returned, so the next operation opens a fresh one.
                                if (lifeRes == ERROR_46)
                                {
                                    int closeRes = lifeClient.LifeClient.closeSession(sessionId);
                                    TraceLine($"closeRes because of ERROR_46 {sessionId} {closeRes}");
                                    _sessionId = null;
                                }

                                errEbooking = new EsError(
                                        -1,
                                        nameof(adjustAppointment),
                                        new errorObject
                                        {
                                            errorCode = lifeRes,
                                            errorMessage = string.Format("Server vrátil chybu s kódem {0}", lifeRes)
                                        });
                                break;
                            }
                            // Only after an illegal-session result, so _sessionId is empty and the
                            // -9998 error is produced locally.
                            errEbooking = LogLastError(lifeClient.LifeClient, _sessionId, lifeRes, nameof(adjustAppointment));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception is traced and rethrown; unlike acceptAppointments there is no
                // exemption for communication exceptions.
                TraceLine($"EXCEPTION {sessionId} {e.ToString()}");
                throw;
            }
            finally
            {
                TraceLine($"-adjustAppointment {sessionId} {JsonConvert.SerializeObject(originalAppointmentReceipt)} {JsonConvert.SerializeObject(adjustedAppointment)} {skipNotification} {errEbooking}");
            }
            return errEbooking;
        }

        public EsError createAppointments(appointment[] appointments, bool skipNotification, out appointmentReceipt[] appointmentReceipts)
        {
            string sessionId = null;
            TraceLine($"+createAppointments {sessionId} {JsonConvert.SerializeObject(appointments)} {skipNotification}");
            EsError errEbooking = null;
            // Cleared first so the out array has a value on every return path, including when both
            // session attempts fail and the service is never called.
            appointmentReceipts = null;
            try
            {
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        errEbooking = GetSessionId(lifeClient.LifeClient, out sessionId);
                        TraceLine($"retry {sessionId} {errEbooking} {i}");
                        if (errEbooking == null)
                        {
                            // The service writes appointmentReceipts. After an illegal-session
                            // result its value stays in the out parameter unless the next pass
                            // overwrites it.
                            var lifeRes = lifeClient.LifeClient.createAppointments(sessionId, appointments, skipNotification, out appointmentReceipts);
                            if (RetryNotNeeded(lifeRes))
                            {
                                if (lifeRes == 0)
                                    break;

                                // As in the other operations, ERROR_46 closes and clears the
                                // session before the -1 error is built.
                                if (lifeRes == ERROR_46)
                                {
                                    int closeRes = lifeClient.LifeClient.closeSession(sessionId);
                                    TraceLine($"closeRes because of ERROR_46 {sessionId} {closeRes}");
                                    _sessionId = null;
                                }

                                errEbooking = new EsError(
                                        -1,
                                        nameof(createAppointments),
                                        new errorObject
                                        {
                                            errorCode = lifeRes,
                                            errorMessage = string.Format("Server vrátil chybu s kódem {0}", lifeRes)
                                        });
                                break;
                            }
                            // Only after an illegal-session result; builds the -9998 error from
                            // the now-empty field.
                            errEbooking = LogLastError(lifeClient.LifeClient, _sessionId, lifeRes, nameof(createAppointments));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {sessionId} {e.ToString()}");
                throw;
            }
            finally
            {
                // Receipts are serialized into the exit trace alongside the input, so both sides
                // of the call are logged.
                TraceLine($"-createAppointments {sessionId} {JsonConvert.SerializeObject(appointments)} {skipNotification} {JsonConvert.SerializeObject(appointmentReceipts)} {errEbooking}");
            }
            return errEbooking;
        }

        public void Dispose()
        {
            TraceLine("+Close");
            try
            {
                // Nothing to close when no session is held, so calling Dispose again does nothing.
                if (_sessionId != null)
                {
                    // A fresh connection is needed because every operation disposes its own before
                    // returning.
                    using (var lifeClient = new LifeClientLogConnection(factory))
                    {
                        // The close result is ignored, and the field is cleared only if
                        // closeSession returns without throwing.
                        lifeClient.LifeClient.closeSession(_sessionId);
                        _sessionId = null;
                    }
                }
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {e.ToString()}");
                throw;
            }
            finally
            {
                TraceLine("-Close");
            }
        }

        public EsError getPendingAppointmentCount(string calendarId, out int appointmentCount)
        {
            string sessionId = null;
            TraceLine($"+getPendingAppointmentCount {sessionId} {calendarId}");
            EsError errEbooking = null;
            // Zeroed so the count has a value even when no service call is made.
            appointmentCount = 0;
            try
            {
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    // Same attempt loop as the other operations; the count is only meaningful when
                    // the returned error is null.
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        errEbooking = GetSessionId(lifeClient.LifeClient, out sessionId);
                        TraceLine($"retry {sessionId} {errEbooking} {i}");
                        if (errEbooking == null)
                        {
                            var lifeRes = lifeClient.LifeClient.getPendingAppointmentCount(sessionId, calendarId, out appointmentCount);
                            if (RetryNotNeeded(lifeRes))
                            {
                                if (lifeRes == 0)
                                    break;

                                // ERROR_46 closes and drops the session, then the -1 error below
                                // is returned.
                                if (lifeRes == ERROR_46)
                                {
                                    int closeRes = lifeClient.LifeClient.closeSession(sessionId);
                                    TraceLine($"closeRes because of ERROR_46 {sessionId} {closeRes}");
                                    _sessionId = null;
                                }

                                errEbooking = new EsError(
                                        -1,
                                        nameof(getPendingAppointmentCount),
                                        new errorObject
                                        {
                                            errorCode = lifeRes,
                                            errorMessage = string.Format("Server vrátil chybu s kódem {0}", lifeRes)
                                        });
                                break;
                            }
                            // Only after an illegal-session result; the error comes from the
                            // empty-session branch of LogLastError.
                            errEbooking = LogLastError(lifeClient.LifeClient, _sessionId, lifeRes, nameof(getPendingAppointmentCount));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {sessionId} {e.ToString()}");
                throw;
            }
            finally
            {
                TraceLine($"-getPendingAppointmentCount {sessionId} {calendarId} {appointmentCount} {errEbooking}");
            }
            return errEbooking;
        }

        public EsError getPendingAppointments(string calendarId, out appointment[] appointments)
        {
            string sessionId = null;
            TraceLine($"+getPendingAppointments {sessionId} {calendarId}");
            EsError errEbooking = null;
            // Set to null so the out array has a value even when both session attempts fail.
            appointments = null;
            try
            {
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        errEbooking = GetSessionId(lifeClient.LifeClient, out sessionId);
                        TraceLine($"retry {sessionId} {errEbooking} {i}");
                        if (errEbooking == null)
                        {
                            // The service fills appointments. With a non-zero result the returned
                            // error, not the array, tells the caller what happened.
                            var lifeRes = lifeClient.LifeClient.getPendingAppointments(sessionId, calendarId, out appointments);
                            if (RetryNotNeeded(lifeRes))
                            {
                                if (lifeRes == 0)
                                    break;

                                if (lifeRes == ERROR_46)
                                {
                                    int closeRes = lifeClient.LifeClient.closeSession(sessionId);
                                    TraceLine($"closeRes because of ERROR_46 {sessionId} {closeRes}");
                                    _sessionId = null;
                                }

                                errEbooking = new EsError(
                                        -1,
                                        nameof(getPendingAppointments),
                                        new errorObject
                                        {
                                            errorCode = lifeRes,
                                            errorMessage = string.Format("Server vrátil chybu s kódem {0}", lifeRes)
                                        });
                                break;
                            }
                            // Only after an illegal-session result, with _sessionId already
                            // cleared.
                            errEbooking = LogLastError(lifeClient.LifeClient, _sessionId, lifeRes, nameof(getPendingAppointments));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {sessionId} {e.ToString()}");
                throw;
            }
            finally
            {
                TraceLine($"-getPendingAppointments {sessionId} {calendarId} {JsonConvert.SerializeObject(appointments)} {errEbooking}");
            }
            return errEbooking;
        }

        /// <summary>
        /// Returns null for a zero result. Otherwise it pairs the code with details from
        /// getLastError for sessionId, or with a locally built error object when there is no
        /// session or the fetch throws, and writes one pipe-separated trace line.
        /// </summary>
        public EsError LogLastError(LifeClientLog inner, string sessionId, int resOperation, string funcName)
        {
            if (resOperation != 0)
            {
                errorObject lastError;
                // With no session getLastError cannot be called, so a fixed error object with code
                // -9998 is used.
                if (string.IsNullOrEmpty(sessionId))
                {
                    lastError = new errorObject
                    {
                        errorCode = -9998,
                        errorDetails = "CommunicationException",
                        errorMessage = "ILLEGAL_SESSION_ID"
                    };
                }
                else
                {
                    try
                    {
                        // Any exception from getLastError becomes a -9999 object carrying its
                        // message, so reporting an error does not throw here.
                        inner.getLastError(sessionId, out lastError);
                    }
                    catch (Exception e)
                    {
                        lastError = new errorObject
                        {
                            errorCode = -9999,
                            errorDetails = "CommunicationException",
                            errorMessage = e.Message
                        };
                    }
                }
                EsError esError = new EsError(resOperation, funcName, lastError);
                // Written with Trace.WriteLine directly. For example, a loginOrganization result
                // of 5 whose last error has code 12 traces as
                // loginOrganization|5|12|details|message.
                Trace.WriteLine($"{funcName}|{resOperation}|{lastError.errorCode}|{lastError.errorDetails}|{lastError.errorMessage}");
                return esError;
            }
            else
                return null;
        }

        public EsError LogLastError(int resOperation, string funcName)
        {
            // Opens a connection only when a session is held. Without one it returns a -999 error
            // with no error object, whatever resOperation is, even 0.
            if (!string.IsNullOrEmpty(_sessionId))
            {
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    return LogLastError(lifeClient.LifeClient, _sessionId, resOperation, funcName);
                }
            }
            else
            {
                return new EsError(-999, nameof(LogLastError), null);
            }
        }

        public EsError rejectAppointments(appointmentReceipt[] appointmentReceipts, bool skipNotification)
        {
            string sessionId = null;
            TraceLine($"+rejectAppointments {sessionId} {JsonConvert.SerializeObject(appointmentReceipts)} {skipNotification}");
            EsError errEbooking = null;
            try
            {
                using (var lifeClient = new LifeClientLogConnection(factory))
                {
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        // Same attempt loop as acceptAppointments, with the same handling of
                        // illegal-session and ERROR_46 results.
                        errEbooking = GetSessionId(lifeClient.LifeClient, out sessionId);
                        TraceLine($"retry {sessionId} {errEbooking} {i}");
                        if (errEbooking == null)
                        {
                            var lifeRes = lifeClient.LifeClient.rejectAppointments(sessionId, appointmentReceipts, skipNotification);
                            if (RetryNotNeeded(lifeRes))
                            {
                                if (lifeRes == 0)
                                    break;

                                if (lifeRes == ERROR_46)
                                {
                                    int closeRes = lifeClient.LifeClient.closeSession(sessionId);
                                    TraceLine($"closeRes because of ERROR_46 {sessionId} {closeRes}");
                                    _sessionId = null;
                                }

                                errEbooking = new EsError(
                                        -1,
                                        nameof(rejectAppointments),
                                        new errorObject
                                        {
                                            errorCode = lifeRes,
                                            errorMessage = string.Format("Server vrátil chybu s kódem {0}", lifeRes)
                                        });
                                break;
                            }
                            // Only after an illegal-session result; gives the -9998 error from the
                            // empty-session branch.
                            errEbooking = LogLastError(lifeClient.LifeClient, _sessionId, lifeRes, nameof(rejectAppointments));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLine($"EXCEPTION {sessionId} {e.ToString()}");
                // Like acceptAppointments, exceptions the analyzer accepts are turned into a null
                // result instead of being thrown.
                if (CommunicationExceptionAnalyzer.TreatCommunicationExceptionAsSuccess(e))
                {
                    TraceLine($"ignoring EXCEPTION {sessionId}");
                    errEbooking = null;
                }
                else
                {
                    TraceLine($"throwing EXCEPTION {sessionId}");
                    throw;
                }
            }
            finally
            {
                TraceLine($"-rejectAppointments {sessionId} {JsonConvert.SerializeObject(appointmentReceipts)} {skipNotification} {errEbooking}");
            }
            return errEbooking;
        }

        /// <summary>
        /// Opens a session, logs the institution in and sets the language to cs/CZ; the time is
        /// stamped and sessionId kept only when all three return 0. GetSessionId passes out
        /// _sessionId and ref _sessionIdCreateTime, so assignments here write the instance fields,
        /// and these parameters shadow the fields of the same names.
        /// </summary>
        EsError CreateSessionId(LifeClientLog lifeClientLog, out string sessionId, string vxInstitutionId, string vxInstitutionKey, string serverVersion, ref DateTime _sessionIdCreateTime)
        {
            // Only the key's length is traced, never the key itself.
            TraceLine($"+Init {vxInstitutionId} {(vxInstitutionKey == null ? "" : vxInstitutionKey.Length.ToString())} {serverVersion}");
            EsError errEbooking = null;

            var lifeRes = lifeClientLog.openSession(new systemSpecification { name = "ebooking", version = serverVersion }, out sessionId);
            if (lifeRes == 0)
            {
                try
                {
                    lifeRes = lifeClientLog.loginOrganization(sessionId, vxInstitutionId, vxInstitutionKey);
                    if (lifeRes == 0)
                    {
                        lifeRes = lifeClientLog.setLanguage(sessionId, "cs", "CZ");
                        if (lifeRes != 0)
                        {
                            TraceLine($"cannot set setLanguage {lifeRes}");
                            // Logged before the finally block closes the session, so getLastError
                            // can still read the failure from that session.
                            errEbooking = LogLastError(lifeClientLog, sessionId, lifeRes, "setLanguage");
                        }
                        else
                        {
                            // Stamped only on full success; IsExpiredSessionId measures the
                            // session's age from this time.
                            _sessionIdCreateTime = System.DateTime.UtcNow;
                        }
                    }
                    else
                    {
                        TraceLine($"Cannot login organization {lifeRes}");
                        // As with setLanguage, the error is fetched while the session is still
                        // open.
                        errEbooking = LogLastError(lifeClientLog, sessionId, lifeRes, "loginOrganization");
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                    // An exception from login or language setup closes the session and is
                    // rethrown. lifeRes is still 0 at that point, so the finally block does not
                    // close it a second time.
                    int closeRes = lifeClientLog.closeSession(sessionId);
                    TraceLine($"closeRes after exception {closeRes}");
                    throw;
                }
                finally
                {
                    // A non-zero login or language result closes the session and clears sessionId,
                    // so GetSessionId stores null and the next attempt starts over.
                    if (lifeRes != 0)
                    {
                        int closeRes = lifeClientLog.closeSession(sessionId);
                        TraceLine($"closeRes after failure {closeRes}");
                        sessionId = null;
                    }
                }
            }
            else
            {
                TraceLine($"Cannot open session {lifeRes}");
                // openSession failed, so there is no session to close; the error carries the open
                // result and no error object.
                errEbooking = new EsError(lifeRes, "openSession", null);
            }
            TraceLine($"-Init {lifeRes}");
            return errEbooking;
        }

        EsError GetSessionId(LifeClientLog lifeClientLog, out string sessionId)
        {
            EsError errEbooking;
            // Three cases: no session creates one, an expired session is closed and replaced, and
            // a live session is reused with no error.
            if (_sessionId == null)
            {
                errEbooking = CreateSessionId(lifeClientLog, out _sessionId, vxInstitutionId, vxInstitutionKey, serverVersion, ref _sessionIdCreateTime);
            }
            else if (IsExpiredSessionId(_sessionIdCreateTime))
            {
                TraceLine($"Session expired {_sessionId} {_sessionIdCreateTime}");
                // Closing the old session never stops the replacement from being created, because
                // TryCloseSession only traces a failure.
                TryCloseSession(lifeClientLog, _sessionId);
                errEbooking = CreateSessionId(lifeClientLog, out _sessionId, vxInstitutionId, vxInstitutionKey, serverVersion, ref _sessionIdCreateTime);
            }
            else
            {
                errEbooking = null;
            }
            // The caller gets whatever the field now holds: null when creation failed, otherwise
            // the id to use.
            sessionId = _sessionId;
            return errEbooking;
        }

        /// <summary>
        /// Boolean trace switch keyed by the lowercased class name, with a Czech description; its
        /// "1" default leaves it enabled unless configuration sets it off under that name.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new BooleanSwitch(typeof(LifeClientReconnectable).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(LifeClientReconnectable).ToString(), "1");

        /// <summary>
        /// sessionId je kontrolována periodicky po dobu delší jak 24h
        /// </summary>
        bool IsExpiredSessionId(DateTime sessionIdCreateTime)
        {
            TimeSpan age;
            // The limit is read from appSettings on each check rather than kept in a field; a
            // missing, blank or non-integer value falls back to 24 hours.
            string reconnectSessionAgeSetting = System.Configuration.ConfigurationManager.AppSettings["reconnectSessionAgeMinutes"];
            int age_minuts;
            if (!string.IsNullOrWhiteSpace(reconnectSessionAgeSetting) && int.TryParse(reconnectSessionAgeSetting, out age_minuts))
            {
                age = TimeSpan.FromMinutes(age_minuts);
                TraceLine($"reconnectSessionAgeMinutes {age_minuts}");
            }
            else
            {
                age = TimeSpan.FromHours(24);
            }
            // Expired when the creation time is strictly before now minus the limit. With 90
            // minutes and a session created at 10:00 UTC, a check at 11:31 gives a cutoff of
            // 10:01, so it is expired; at 11:30 the cutoff equals the creation time and the
            // session is kept.
            var sessionExp = DateTime.UtcNow;
            sessionExp = sessionExp.Subtract(age);
            return sessionExp.CompareTo(sessionIdCreateTime) > 0 ? true : false;
        }

        bool RetryNotNeeded(int resOperation)
        {
            // Besides returning the answer, on ILLEGAL_SESSION_ID it clears _sessionId so the next
            // GetSessionId opens a new session; every other code, errors included, means no retry.
            bool retryNotNeeded = true;
            if (resOperation == ILLEGAL_SESSION_ID)
            {
                TraceLine("ILLEGAL_SESSION_ID - reset sessionid");
                _sessionId = null;
                retryNotNeeded = false;
            }
            return retryNotNeeded;
        }

        void TryCloseSession(LifeClientLog lifeClientLog, string sessionId)
        {
            try
            {
                // Any exception is traced and swallowed, so a failing close cannot prevent
                // GetSessionId from opening the replacement session.
                lifeClientLog.closeSession(sessionId);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("closeSession failed {0}", e.Message));
            }
        }
    }
}
