/*
 * Client-side proxy for a remote booking service that forwards each call to the service channel
 * and writes entry and exit trace lines around it. Every method follows the same path: trace
 * "+Name" with an ISO 8601 timestamp, call the matching operation on the channel, then trace
 * "-Name" with the timestamp and often the result. The three synchronous Delete methods first
 * raise the channel's operation timeout. The End methods finish asynchronous operations and must
 * get the IAsyncResult returned by the matching Begin call. Two switches, ssIntf for call tracing
 * and ssIntfData for payload dumps, are read by every method.
 */
#pragma warning disable 1591

using cz.valvivex.com.EBooking;
    
    public partial class DataManagerProxy : System.ServiceModel.ClientBase<cz.valvivex.com.EBooking.IDataManagerServerAsync>, cz.valvivex.com.EBooking.IDataManagerServer, cz.valvivex.com.EBooking.IeMessageServer, cz.valvivex.com.EBooking.IDataManagerServerAsync, EBooking.EServices.IEservicesServer, EBooking.EServices.IHolidayServer {
        
        /// <summary>
        /// Deletes a group by id on the server and returns nothing; a server fault comes back as an
        /// exception and the exit trace is skipped.
        /// </summary>
        public void DeleteUserActivityGroup(System.Guid groupid) {
            // The line reads "[DisplayName]|+DeleteUserActivityGroup|timestamp|", where "+" marks
            // entry and "-" marks exit. The "o" format gives a round-trip timestamp such as
            // 2000-01-01T10:00:00.0000000+01:00, so entry and exit lines can be paired to measure
            // call time. In a build with TRACE defined, string.Format runs on every call even when
            // ssIntf.Enabled is false, because the arguments are evaluated before WriteLineIf
            // checks the flag.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+DeleteUserActivityGroup|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = System.TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // The timeout assigned just above is a property of the shared channel, so it stays in
            // force for later calls on this proxy until something sets it again.
            base.Channel.DeleteUserActivityGroup(groupid);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-DeleteUserActivityGroup|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Deletes a working-hours exception described by the whole definition object rather than
        /// by an id, using the same longer timeout as the other deletes.
        /// </summary>
        public void DeleteWHException(cz.valvivex.com.EBooking.WHExceptionDef wHExceptionDef) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+DeleteWHException|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = System.TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // The definition object is sent unchanged; any check on it is made by the service.
            base.Channel.DeleteWHException(wHExceptionDef);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-DeleteWHException|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Deletes a working-hours rule by id; unlike the two deletes above, it passes back the
        /// server's ValidationResponse instead of returning nothing.
        /// </summary>
        public cz.valvivex.com.EBooking.ValidationResponse DeleteWHRule(System.Guid ruleid) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+DeleteWHRule|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = System.TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // The response is kept in a local so the exit trace can be written before it is
            // returned.
            var resultValue = base.Channel.DeleteWHRule(ruleid);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-DeleteWHRule|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            // The exit trace does not include the response, so its contents never appear in the
            // log.
            return resultValue;
        }


        /// <summary>
        /// Completes an asynchronous cancel; any error from the server is rethrown here rather than
        /// at the Begin call.
        /// </summary>
        public void EndCancelAppointment(System.IAsyncResult result) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndCancelAppointment|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            // For a one-way result there is nothing to return, but this call is still needed to
            // observe the outcome and release the async operation.
            base.Channel.EndCancelAppointment(result);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndCancelAppointment|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Completes a commit of a pending appointment and passes back the untyped object the
        /// server returns.
        /// </summary>
        public object EndCommitPendingAppointment(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndCommitPendingAppointment|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var e = base.Channel.EndCommitPendingAppointment(asyncResult);
            // The result is formatted with ToString; a null result prints as an empty field after
            // the last "|".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndCommitPendingAppointment|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), e));
            return e;
        }
        
        /// <summary>
        /// Completes generation of a calendar definition and returns it as an XML element.
        /// </summary>
        public System.Xml.XmlElement EndGenerateEservicesCalendarDefinition(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGenerateEservicesCalendarDefinition|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            // The exit trace formats the XmlElement with ToString, which does not print its
            // markup, unlike EndGetEsAppointments, which logs OuterXml.
            var result = base.Channel.EndGenerateEservicesCalendarDefinition(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGenerateEservicesCalendarDefinition|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes a single appointment lookup; the exit trace shows the appointment's ToString
        /// text.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment EndGetAppointmentById(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetAppointmentById|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetAppointmentById(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetAppointmentById|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes an appointment query and writes two kinds of trace: a count under ssIntf and
        /// the full list under ssIntfData.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] EndGetAppointments(System.IAsyncResult asyncResult) {
            // The entry line also records the IAsyncResult's ToString text, so it can be matched
            // with a Begin call that logged the same object.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetAppointments|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            var result = base.Channel.EndGetAppointments(asyncResult);
            // The exit line records only result.Length, for example "|12" for twelve appointments,
            // so the normal trace stays short.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetAppointments|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result.Length));
            // The data dump joins every appointment's ToString with "|", for example "A|B|C" for
            // three items. The join is built before WriteLineIf is called, so with TRACE defined
            // its cost is paid even when ssIntfData is off.
            System.Diagnostics.Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{0}]|-EndGetAppointmentsData|{1}", ssIntfData.DisplayName, string.Join<object>("|",result)));
            return result;
        }

        /// <summary>
        /// Completes an appointment query by label. Unlike EndGetAppointments, the full joined list
        /// goes to the ssIntf trace, not to the data switch.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] EndGetAppointmentsByLabel(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetAppointmentsByLabel|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            var result = base.Channel.EndGetAppointmentsByLabel(asyncResult);
            // string.Join<object> calls ToString on each element and separates them with "|".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetAppointmentsByLabel|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), string.Join<object>("|", result)));
            return result;
        }

        /// <summary>
        /// Completes an appointment query whose filter was sent as XML; the exit line logs the
        /// whole joined list like EndGetAppointmentsByLabel.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] EndGetAppointmentsByXml(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetAppointmentsByXml|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            var result = base.Channel.EndGetAppointmentsByXml(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetAppointmentsByXml|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), string.Join<object>("|",result)));
            return result;
        }

        /// <summary>
        /// Completes a query for appointments whose patient is unknown.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] EndGetAppointmentsWithUnknownPatient(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetAppointmentsWithUnknownPatient|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetAppointmentsWithUnknownPatient(asyncResult);
            // Passing the array itself to string.Format prints its type name, not its elements, so
            // this line shows that the call finished but not what came back.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetAppointmentsWithUnknownPatient|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Filtered variant of the unknown-patient query; it traces in the same way, with the
        /// array's type name in the exit line.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] EndGetAppointmentsWithUnknownPatientFilter(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetAppointmentsWithUnknownPatientFilter|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetAppointmentsWithUnknownPatientFilter(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetAppointmentsWithUnknownPatientFilter|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes a query for pending pre-appointments and returns them unchanged.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] EndGetClickDocPendingPreAppointments2(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetClickDocPendingPreAppointments2|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetClickDocPendingPreAppointments2(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetClickDocPendingPreAppointments2|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes a lookup of one calendar; the exit trace shows the calendar's ToString text.
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar EndGetCalendar(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetCalendar|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetCalendar(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetCalendar|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes a lookup of several calendars; as with other array results passed straight to
        /// string.Format, the trace shows the array type, not its count or items.
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar[] EndGetCalendars(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetCalendars|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetCalendars(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetCalendars|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes a configuration fetch and returns the XML element as received.
        /// </summary>
        public System.Xml.XmlElement EndGetConfig(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetConfig|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetConfig(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetConfig|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes a date-segment appointment query. It is one of the few methods here that logs
        /// server failures, and it reports both the result count and the not-cached count.
        /// </summary>
        public cz.valvivex.com.EBooking.GetAppointmentsDoc EndGetDateSegmentRefsAppointments(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetDateSegmentRefsAppointments|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            cz.valvivex.com.EBooking.GetAppointmentsDoc resultValue;
            // The try block only wraps the channel call, so an exception from the trace lines
            // below is not caught here.
            try {
                resultValue = base.Channel.EndGetDateSegmentRefsAppointments(asyncResult);
            }
            catch(System.Exception ex)
            {
                // On failure, an exit line tagged ".EX" with the full exception text takes the
                // place of the normal exit line.
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetDateSegmentRefsAppointments.EX|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), ex));
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the server fault as if this wrapper were not there.
                throw;
            }
            // Each count is guarded against a null document and a null array. For example, a
            // Result of 3 items and a null NotCached gives "resultKeys=3|notCached=null", and a
            // null document gives "null" for both.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetDateSegmentRefsAppointments|{1}|resultKeys={2}|notCached={3}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), (resultValue != null && resultValue.Result != null)?resultValue.Result.Length.ToString():"null", (resultValue != null && resultValue.NotCached != null)? resultValue.NotCached.Length.ToString():"null"));

            // Because the check comes first, the join below is built only when the data switch is
            // on.
            if (ssIntfData.Enabled)
            {
                // The data tag lacks the "End" prefix, and a null document or Result prints the
                // text "null".
                System.Diagnostics.Trace.WriteLine(string.Format("[{0}]|-GetDateSegmentRefsAppointments|{1}", ssIntfData.DisplayName, (resultValue != null && resultValue.Result != null)? string.Join<object>("|",resultValue.Result): "null"));
            }

            return resultValue;
        }
        
        /// <summary>
        /// Completes a fetch of day notes with the same failure logging as EndGetDaysNotes's
        /// neighbours: ".EX" on error, then a rethrow.
        /// </summary>
        public EbookingContract.DayNote[] EndGetDaysNotes(System.IAsyncResult result) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetDaysNotes|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            EbookingContract.DayNote[] resultValue;
            try
            {
                resultValue = base.Channel.EndGetDaysNotes(result);
            }
            catch(System.Exception ex)
            {
                // The exception is logged with its full ToString text, including the inner
                // exception and stack trace, before it is rethrown.
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetDaysNotes.EX|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), ex));
                throw;
            }
            // Only the count is traced, for example "|5", or "null" when the server sent no array.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetDaysNotes|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), resultValue == null?"null":resultValue.Length.ToString()));
            return resultValue;
        }
        
        /// <summary>
        /// Completes a fetch of e-services appointments as XML.
        /// </summary>
        public System.Xml.XmlElement EndGetEsAppointments(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetEsAppointments|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetEsAppointments(asyncResult);
            // The whole element's OuterXml goes to the call trace, so large results make long
            // lines; a null result logs as an empty field.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetEsAppointments|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result != null?result.OuterXml:""));
            return result;
        }
        
        /// <summary>
        /// Completes a fetch of e-services information; the exit trace shows its ToString text.
        /// </summary>
        public cz.valvivex.com.EBooking.EServicesInfo EndGetEServicesInfo(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetEServicesInfo|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetEServicesInfo(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetEServicesInfo|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes a single patient lookup.
        /// </summary>
        public cz.valvivex.com.EBooking.Patient EndGetPatientInfo(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPatientInfo|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetPatientInfo(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPatientInfo|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes a lookup of several patients; the exit trace shows the array's type name.
        /// </summary>
        public cz.valvivex.com.EBooking.Patient[] EndGetPatientsInfo(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPatientsInfo|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetPatientsInfo(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPatientsInfo|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Second form of the patient lookup, which returns PaciCrate items instead of Patient; it
        /// is traced the same way.
        /// </summary>
        public cz.valvivex.com.EBooking.PaciCrate[] EndGetPatientsInfo2(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPatientsInfo2|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetPatientsInfo2(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPatientsInfo2|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes a fetch of patient notes; on error it traces ".EX" and rethrows, as
        /// EndGetDaysNotes does.
        /// </summary>
        public EbookingContract.PatientNote[] EndGetPatientsNote(System.IAsyncResult result) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPatientsNote|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            EbookingContract.PatientNote[] resultValue;
            try
            {
                resultValue = base.Channel.EndGetPatientsNote(result);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPatientsNote.EX|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), ex));
                throw;
            }
            // A null array traces as "null" and an empty one as "0", so the two cases can be told
            // apart in the log.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPatientsNote|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), resultValue == null?"null":resultValue.Length.ToString()));
            return resultValue;
        }
        
        /// <summary>
        /// Completes a fetch of patient presence records and returns them unchanged.
        /// </summary>
        public EbookingContract.PatientPresence[] EndGetPatientsPresence(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPatientsPresence|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetPatientsPresence(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPatientsPresence|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes a fetch of pending appointments as XML and writes the markup to both switches.
        /// </summary>
        public System.Xml.XmlElement EndGetPendingAppointments(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPendingAppointments|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetPendingAppointments(asyncResult);
            // The data line comes first, so with both switches on the same OuterXml appears twice,
            // once under each switch.
            System.Diagnostics.Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{0}]|result.OuterXml|{1}", ssIntfData.DisplayName, result != null ? result.OuterXml : ""));
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPendingAppointments|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result != null ? result.OuterXml : ""));
            return result;
        }
        
        /// <summary>
        /// Completes the server-result form of the pending-appointments fetch, with the same double
        /// trace as EndGetPendingAppointments.
        /// </summary>
        public System.Xml.XmlElement EndGetPendingAppointmentsServerResult(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetPendingAppointmentsServerResult|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetPendingAppointmentsServerResult(asyncResult);
            // Here a null result is passed as null instead of "", but string.Format prints a null
            // argument as an empty string, so the output is the same.
            System.Diagnostics.Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{0}]|result.OuterXml|{1}", ssIntfData.DisplayName, result != null ? result.OuterXml : null));
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetPendingAppointmentsServerResult|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result != null ? result.OuterXml : ""));
            return result;
        }
        
        /// <summary>
        /// Completes a protocol-document fetch that returns an untyped object array.
        /// </summary>
        public object[] EndGetProtocolDocument(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetProtocolDocument|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetProtocolDocument(asyncResult);
            // The array is formatted as a whole, so the trace shows its type name, not its items.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetProtocolDocument|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Completes a query for to-do task suggestions and returns the typed array.
        /// </summary>
        public EbookingContract.ToDoTaskSatisfactionSugest[] EndGetSatisfactoryToDoTasks(System.IAsyncResult asresult)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetSatisfactoryToDoTasks|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asresult));
            var result = base.Channel.EndGetSatisfactoryToDoTasks(asresult);
            // The exit line records only the number of suggestions, for example "|4".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetSatisfactoryToDoTasks|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result.Length));
            return result;
        }

        /// <summary>
        /// Completes a to-do task query; the exit trace lists every task's ToString text joined
        /// with "|".
        /// </summary>
        public EbookingContract.ToDoTask[] EndGetToDoTasks(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetToDoTasks|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            var result = base.Channel.EndGetToDoTasks(asyncResult);
            // An empty array joins to an empty string, so the line ends right after the last "|".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetToDoTasks|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), string.Join<object>("|",result)));
            return result;
        }

        /// <summary>
        /// Completes a to-do task query filtered by patient, traced with the same joined list as
        /// EndGetToDoTasks.
        /// </summary>
        public EbookingContract.ToDoTask[] EndGetToDoTasksByPatient(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetToDoTasksByPatient|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            var result = base.Channel.EndGetToDoTasksByPatient(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetToDoTasksByPatient|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), string.Join<object>("|",result)));
            return result;
        }

        /// <summary>
        /// Completes a fetch of per-user configuration as XML; the exit trace formats the element
        /// with ToString.
        /// </summary>
        public System.Xml.XmlElement EndGetUserConfig(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetUserConfig|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndGetUserConfig(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetUserConfig|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes a working-hours query, with ".EX" logging and a rethrow on failure like the
        /// other try-wrapped End methods.
        /// </summary>
        public cz.valvivex.com.EBooking.TimeSegment[] EndGetWorkingHours(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndGetWorkingHours|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), asyncResult));
            cz.valvivex.com.EBooking.TimeSegment[] resultValue;
            try
            {
                resultValue = base.Channel.EndGetWorkingHours(asyncResult);
            }
            catch (System.Exception ex)
            {
                // The exit line here reports the exception, so a failed call still leaves a "-"
                // line that pairs with its "+" line.
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetWorkingHours.EX|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), ex));
                throw;
            }
            // Each time segment's ToString is joined with "|", so the log shows every returned
            // segment.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndGetWorkingHours|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), string.Join<object>("|", resultValue)));
            return resultValue;
        }
        
        /// <summary>
        /// Completes an import started asynchronously; it returns nothing, and a server error is
        /// rethrown from the channel call.
        /// </summary>
        public void EndImportDataFromAIS(System.IAsyncResult result) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndImportDataFromAIS|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            base.Channel.EndImportDataFromAIS(result);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndImportDataFromAIS|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
        }
        
        /// <summary>
        /// Completes an appointment request operation and returns the server's untyped result.
        /// </summary>
        public object EndPerformAppointmentRequestOperation(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndPerformAppointmentRequestOperation|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var result = base.Channel.EndPerformAppointmentRequestOperation(asyncResult);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndPerformAppointmentRequestOperation|{1}|{2}", ssIntf.DisplayName, System.DateTime.Now.ToString("o"), result));
            return result;
        }
        
        /// <summary>
        /// Completes an asynchronous save of an appointment. Its entry line lacks the trailing "|"
        /// that most entry lines have.
        /// </summary>
        public void EndSetAppointment(System.IAsyncResult result) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndSetAppointment|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            base.Channel.EndSetAppointment(result);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndSetAppointment|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
        }
        
        /// <summary>
        /// Completes a configuration save and returns the server's object result.
        /// </summary>
        public object EndSetConfig(System.IAsyncResult asyncResult) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndSetConfig|{1}|", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            var resultValue = base.Channel.EndSetConfig(asyncResult);
            // The exit line omits the result, so what the server returned is not visible in the
            // log.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndSetConfig|{1}", ssIntf.DisplayName, System.DateTime.Now.ToString("o")));
            return resultValue;
        }

        /// <summary>
        /// Completes a streamed call. asyncResult must be an unstarted Task&lt;Rs&gt;; any other
        /// IAsyncResult makes the cast throw InvalidCastException. Rq is not used in the body.
        /// </summary>
        public Rs EndStreamedInvoke<Rq, Rs>(System.IAsyncResult asyncResult) where Rq : class where Rs : class
        {
            // warning, need to wait until it's finished. Otherwise stream will be disposed.
            var t = (System.Threading.Tasks.Task<Rs>)asyncResult;
            // RunSynchronously runs the task on the current scheduler and blocks until it ends, so
            // the response is fully read before this method returns.
            t.RunSynchronously();
            // The task has already finished, so Result returns at once; if the task failed, Result
            // throws an AggregateException that wraps the original error.
            return t.Result;
        }
    }

#pragma warning restore 1591
