/*
 * Turns appointment operations into JSON requests for an SDK call made through an injected
 * ISdkInvokeWebPost, and turns the result into an EsError that is null on success. Each public
 * operation writes an entry trace line and builds a JObject starting with the institution uid. It
 * then passes the JObject and a function name to CallLifeSdk, writes an exit trace line and
 * returns the error. CallLifeSdk invokes the SDK and sends the status code and body to
 * BuildEsErrorFromResult, or turns any exception into a -1 error. createAppointmentReceipt and
 * createAppointment are the shared JSON builders, and only CreateAppointment parses the response
 * body, into an Appointmentreceipt.
 */
using ebooking.web.services.aisDat1;
using EBooking.EServices;
using System;
using System.Collections.Generic;
using System.Linq;
using EBookingServer.g3assist;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EBookingServer.sdkassist
{
    public class G3SdkAssistLifeCore
    {
        /// <summary>
        /// Only 200, 201 and 204 are treated as success, in BuildEsErrorFromResult.
        /// </summary>
        private const int CREATED = 201;

        private const int INTERNAL_SERVER_ERROR = 500;

        private const int NETWORK_AUTHENTICATION_REQUIRED = 511;

        private const int NO_CONTENT = 204;

        private const int OK = 200;

        private const int UNAUTHORIZED = 401;

        private readonly ISdkInvokeWebPost invoker;

        /// <summary>
        /// Trace switch named after the lower-cased class name; its default value "1" keeps tracing
        /// on unless configuration sets the switch otherwise.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(G3SdkAssistLifeCore).Name.ToLowerInvariant(),
                                                "Protokoluje rozhranni " + typeof(G3SdkAssistLifeCore).ToString(), "1");

        public G3SdkAssistLifeCore(ISdkInvokeWebPost invokeWebPost)
        {
            this.invoker = invokeWebPost;
        }

        /// <summary>
        /// Read from the invoker on each access, so every request body and trace line uses its
        /// current value.
        /// </summary>
        private string vxInstitutionUid
        {
            get
            {
                return invoker.VxInstitutionUid;
            }
        }

        /// <summary>
        /// Read-only view over one element of the create response. Each property looks up a
        /// lower-case key, and the JObject lookup is case-sensitive; a missing key yields null from
        /// the indexer, so ToString throws NullReferenceException.
        /// </summary>
        public class Appointmentreceipt
        {
            private Newtonsoft.Json.Linq.JObject appointmentreceipt;

            public Appointmentreceipt(JObject appointmentreceipt)
            {
                this.appointmentreceipt = appointmentreceipt;
            }

            public string AppointmentIdAis
            {
                get
                {
                    return appointmentreceipt["appointmentidais"].ToString();
                }
            }

            public string AppointmentUid
            {
                get
                {
                    return appointmentreceipt["appointmentuid"].ToString();
                }
            }

            public string CalendarId
            {
                get
                {
                    return appointmentreceipt["calendarid"].ToString();
                }
            }
        }

        private class CreateEsAppointmentsResponse
        {
            private Newtonsoft.Json.Linq.JObject outputJ;

            public CreateEsAppointmentsResponse(JObject outputJ)
            {
                this.outputJ = outputJ;
            }

            /// <summary>
            /// Lazy because of yield: nothing is read until the sequence is enumerated. A missing
            /// "appointmentreceipt" key gives a null array, which throws at that point, and any
            /// element that is not a JSON object fails the cast to JObject.
            /// </summary>
            public IEnumerable<Appointmentreceipt> Appointmentreceipt
            {
                get
                {
                    var outputJArray = this.outputJ["appointmentreceipt"] as JArray;
                    foreach (Newtonsoft.Json.Linq.JObject output in outputJArray)
                    {
                        yield return new Appointmentreceipt(output);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts appointments.
        /// </summary>
        /// <param name="appointmentReceipts">Identifiers of the appoitments to accept.</param>
        public EsError AcceptAppointment(IEnumerable<ISdkAppointmentReceipt> appointmentReceipts)
        {
            // 1) sestaví vstupní JSON
            // 2) zavolá AssistLife
            // 3) vrací error

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AcceptAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), vxInstitutionUid, appointmentReceipts));

            // For two receipts the body is {"vxInstitutionUid": ..., "appointmentReceipt": [{...},
            // {...}]}. The array is attached before it is filled, which works because it is added
            // by reference. An empty sequence sends an empty array.
            var inputJobject = new Newtonsoft.Json.Linq.JObject();
            inputJobject.Add("vxInstitutionUid", vxInstitutionUid);
            var appointmentReceiptJobject = new Newtonsoft.Json.Linq.JArray();
            inputJobject.Add("appointmentReceipt", appointmentReceiptJobject);
            foreach (var appointmentReceipt in appointmentReceipts)
            {
                var appoitmentReceiptO = createAppointmentReceipt(appointmentReceipt);
                appointmentReceiptJobject.Add(appoitmentReceiptO);
            }

            string userStr;
            // The response body is discarded; the caller learns only whether the call failed.
            var error = CallLifeSdk("acceptEsAppointments", inputJobject, out userStr);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AcceptAppointment|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            return error;
        }

        private static EsError BuildEsErrorFromException(string function, Exception ex)
        {
            // Exceptions are reported with status and error code -1, the exception message, and
            // empty details.
            return new EsError(-1, function, new errorObject { errorCode = -1, errorMessage = ex.Message, errorDetails = "" });
        }

        private static EsError BuildEsErrorFromResult(string function, int statusCode, string output)
        {
            // Success returns null, which is what callers test for.
            if (statusCode == OK || statusCode == CREATED || statusCode == NO_CONTENT) return null;

            var status = statusCode;
            // If the body is blank the message falls back to the code, e.g. "status code: 500".
            // Otherwise the raw body is the message unless it parses as JSON with an errorMessage
            // field.
            var message = string.IsNullOrWhiteSpace(output) ? "status code: " + statusCode : output;
            var moduleErrorCode = "";
            if (!string.IsNullOrWhiteSpace(output))
            {
                // Example: HTTP 400 with body
                // {"status":409,"errorMessage":"x","moduleErrorCode":"M1"} yields status 409,
                // message "x", details "M1". A body that is not JSON is swallowed, keeping the
                // HTTP code and the raw body. An exception partway through stops reading the later
                // fields but keeps values already read. Fields holding objects or arrays are not
                // JValue and are ignored.
                try
                {
                    var responseObj = Newtonsoft.Json.Linq.JObject.Parse(output);
                    if (responseObj["status"] is Newtonsoft.Json.Linq.JValue statusValue)
                    {
                        status = Convert.ToInt32(statusValue.Value);
                    }
                    if (responseObj["errorMessage"] is Newtonsoft.Json.Linq.JValue messageValue)
                    {
                        message = Convert.ToString(messageValue.Value);
                    }
                    if (responseObj["moduleErrorCode"] is Newtonsoft.Json.Linq.JValue moduleErrorCodeValue)
                    {
                        moduleErrorCode = Convert.ToString(moduleErrorCodeValue.Value);
                    }
                }
                catch { }
            }
            return new EsError(status, function, new errorObject { errorCode = status, errorMessage = message, errorDetails = moduleErrorCode });
        }

        private EsError CallLifeSdk(string function, Newtonsoft.Json.Linq.JObject inputJ, out string output)
        {
            EsError error;
            try
            {
                // The body is serialised with JObject.ToString(), which produces indented JSON.
                var statusCode = invoker.InvokeSdkCall(function, inputJ.ToString(), out output);
                error = BuildEsErrorFromResult(function, statusCode, output);
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on every path; null marks "no response".
                output = null;
                error = BuildEsErrorFromException(function, ex);
            }

            return error;
        }

        private Newtonsoft.Json.Linq.JObject createAppointment(ISdkAppointmentRequest appointmentRequest)
        {
            // Starts from the receipt fields, so the same identity fields (note, appointment uid,
            // AIS id, calendar id) head every appointment object.
            var appointmentJobject = createAppointmentReceipt(appointmentRequest);
            appointmentJobject.Add("appointmentTypeId", appointmentRequest.AppointmentTypeID);
            appointmentJobject.Add("physicianIdentifierId", appointmentRequest.PhysicianIdentifierId);
            appointmentJobject.Add("date", appointmentRequest.DateRaw);
            appointmentJobject.Add("time", appointmentRequest.Time);
            appointmentJobject.Add("appointmentStatus", appointmentRequest.Appointmentstatus);
            appointmentJobject.Add("until", appointmentRequest.Until);
            appointmentJobject.Add("physician", appointmentRequest.Physician);
            appointmentJobject.Add("appointmentType", appointmentRequest.AppointmentType);
            appointmentJobject.Add("patientNote", appointmentRequest.PatientNote);
            appointmentJobject.Add("patientId", appointmentRequest.PatientAisId);

            var patientJobject = new Newtonsoft.Json.Linq.JObject();
            // With a broker uid, the patient object omits the patient's own uid and number, and a
            // separate "broker" object carries the broker uid instead.
            if (string.IsNullOrWhiteSpace(appointmentRequest.BrokerVxPatientUid))
            {
                patientJobject.Add("vxPatientUid", appointmentRequest.Vxpatientuid);
                patientJobject.Add("vxPatientNumber", appointmentRequest.Vxpatientnumber);
            }
            patientJobject.Add("firstName", appointmentRequest.Firstname);
            patientJobject.Add("lastName", appointmentRequest.Lastname);
            patientJobject.Add("dayOfBirth", appointmentRequest.DayofbirthRaw);
            patientJobject.Add("title", appointmentRequest.PatientTitle);
            patientJobject.Add("sex", appointmentRequest.Sex);
            patientJobject.Add("emailAddress", appointmentRequest.Emailaddress);
            patientJobject.Add("phoneNumber", appointmentRequest.Phonenumber);
            patientJobject.Add("mobileNumber", appointmentRequest.Mobilenumber);

            appointmentJobject.Add("patient", patientJobject);

            if (!string.IsNullOrWhiteSpace(appointmentRequest.BrokerVxPatientUid))
            {
                var brokerJobject = new Newtonsoft.Json.Linq.JObject();

                brokerJobject.Add("vxPatientUid", appointmentRequest.BrokerVxPatientUid);

                appointmentJobject.Add("broker", brokerJobject);
            }

            return appointmentJobject;
        }

        /// <summary>
        /// Appointment receipt location is specified by three attributes - calendar id
        /// appointment id and AIS appointment id.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject createAppointmentReceipt(ISdkAppointmentReceipt appointmentReceipt)
        {
            var appointmentReceiptJobject = new Newtonsoft.Json.Linq.JObject();

            // The note is sent only when non-blank. The three identity fields are always written,
            // even when null.
            if (!string.IsNullOrWhiteSpace(appointmentReceipt.InstitutionNote))
                appointmentReceiptJobject.Add("institutionNote", appointmentReceipt.InstitutionNote);
            appointmentReceiptJobject.Add("appointmentUid", appointmentReceipt.AppointmentUid);
            appointmentReceiptJobject.Add("appointmentIdAis", appointmentReceipt.AppointmentIdAis);
            appointmentReceiptJobject.Add("calendarId", appointmentReceipt.EServicesCalendarId);

            return appointmentReceiptJobject;
        }

        /// <summary>
        /// Adjust one  appointment according to very flexibile specification.
        /// Consider AIS appointment receipts. AIS appointment is agregating several
        /// appointment created for different services. Certain services may nor may not be
        /// updated at the discretion of the caller. This rule is qualifyied by rules for individual
        /// services.
        /// The entire adjustement is performed with one api call, so it is all or nothing.
        /// </summary>
        /// <param name="originalAppointmentReceiptW">Identifies the appointment before adjustement.
        ///          Consists of institutional calendar identifayer and appointment id, or an AIS identifier.
        ///          AIS identifier is identitification of the appoiment stored in AIS.
        ///          Calendar ide and appointment id is available at time of entry of appointment to EBooking. 
        ///          AIS appointment id should be supplied with the acceptance by the servi ce.
        ///          See Appointment export.</param>
        /// <param name="adjustedAppointmentW">Specification of attributes to change.</param>
        public EsError AdjustAppointment(ISdkAppointmentReceipt originalAppointmentReceiptW,
            ISdkAppointmentRequest adjustedAppointmentW)
        {
            // 1) sestaví vstupní JSON
            // 2) zavolá AssistLife
            // 3) vrací error

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AdjustAppointment|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));


            // Unlike accept and reject, this sends a single receipt object, not an array,
            // alongside one appointment object, so one appointment is changed per call.
            var inputJobject = new Newtonsoft.Json.Linq.JObject();
            inputJobject.Add("vxInstitutionUid", vxInstitutionUid);
            var appointmentReceiptJobject = createAppointmentReceipt(originalAppointmentReceiptW);
            inputJobject.Add("appointmentReceipt", appointmentReceiptJobject);
            var appointmentJobject = createAppointment(adjustedAppointmentW);
            inputJobject.Add("appointment", appointmentJobject);

            string userStr;
            // Only the error is returned; the response body is discarded.
            var error = CallLifeSdk("adjustEsAppointment", inputJobject, out userStr);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AdjustAppointment|{1}|{2}|{3}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), vxInstitutionUid, error));

            return error;
        }

        /// <summary>
        /// Creates one appointment in all services. The entire execution is performed in
        /// one call, so it is executed completly or not.
        /// This interface is intendent for eBooking.
        /// </summary>
        /// <param name="appointmentRq">Details of an appointment</param>
        /// <returns>see EsError: NULL or response error from ES</returns>
        public EsError CreateAppointment(ISdkAppointmentRequest appointmentRq, bool skipNotification, out Appointmentreceipt r)
        {
            // 1) sestaví vstupní JSON
            // 2) zavolá AssistLife
            // 3) vrací error

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CreateAppointment|{1}|{2}|{3}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                vxInstitutionUid, appointmentRq?.ToString()));

            var inputJobject = new Newtonsoft.Json.Linq.JObject();
            inputJobject.Add("vxInstitutionUid", vxInstitutionUid);
            // The flag is sent only when true, so false leaves the key out rather than sending
            // false.
            if (skipNotification)
            {
                inputJobject.Add("skipNotification", skipNotification);
            }
            // The request is wrapped in a one-element array even though only one appointment is
            // created.
            var appointmentJobject = new Newtonsoft.Json.Linq.JArray();
            var appointmentJ1 = createAppointment(appointmentRq);
            appointmentJobject.Add(appointmentJ1);
            inputJobject.Add("appointment", appointmentJobject);

            string userStr;
            var error = CallLifeSdk("createEsAppointments", inputJobject, out userStr);

            if (error is null)
            {
                // The body is parsed only on success. Parsing runs outside CallLifeSdk's exception
                // handling, so an exception from it reaches the caller instead of becoming an
                // EsError. An empty receipt array makes the out value null.
                var r0 = new CreateEsAppointmentsResponse(Newtonsoft.Json.Linq.JObject.Parse(userStr));
                r = r0.Appointmentreceipt.FirstOrDefault();
            }
            else
            {
                r = null;
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreateAppointment|{1}|{2}|{3}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                vxInstitutionUid, error));

            return error;
        }

        /// <summary>
        /// Releases nothing itself; it only writes a trace line with the institution uid.
        /// </summary>
        public void Dispose()
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Dispose|{1}|{2}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                vxInstitutionUid));
        }

        public EsError GetPendingAppointments(out string output)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPendingAppointments|{1}|{2}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                vxInstitutionUid));

            var inputJobject = new Newtonsoft.Json.Linq.JObject();
            inputJobject.Add("vxInstitutionUid", vxInstitutionUid);
            // The raw body is passed to the caller unparsed; on an exception it is null and the
            // error is non-null.
            var error = CallLifeSdk("getPendingAppointmentRequests", inputJobject, out output);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPendingAppointments|{1}|{2}|{3}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                vxInstitutionUid, error));

            return error;
        }

        /// <summary>
        /// Rejects appointments.
        /// </summary>
        /// <param name="appointmentReceipts">Identifiers of the appoitments to reject.</param>
        /// <returns>see EsError: NULL or response error from ES</returns>
        public EsError RejectAppointment(IEnumerable<ISdkAppointmentReceipt> appointmentReceipts)
        {
            // 1) sestaví vstupní JSON
            // 2) zavolá AssistLife
            // 3) vrací error

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RejectAppointment|{1}|{2}|{3}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                vxInstitutionUid, appointmentReceipts));

            // Same shape as AcceptAppointment; only the function name differs. Each receipt's
            // non-blank institution note is included.
            var inputJobject = new Newtonsoft.Json.Linq.JObject();
            inputJobject.Add("vxInstitutionUid", vxInstitutionUid);
            var appointmentReceiptsJobject = new Newtonsoft.Json.Linq.JArray();
            inputJobject.Add("appointmentReceipt", appointmentReceiptsJobject);
            foreach (var appointmentReceipt in appointmentReceipts)
            {
                var appointmentReceiptJobject = createAppointmentReceipt(appointmentReceipt);
                appointmentReceiptsJobject.Add(appointmentReceiptJobject);
            }

            string userStr;
            // The response body is discarded; only the error reaches the caller.
            var error = CallLifeSdk("rejectEsAppointments", inputJobject, out userStr);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RejectAppointment|{1}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            return error;
        }
    }
}
