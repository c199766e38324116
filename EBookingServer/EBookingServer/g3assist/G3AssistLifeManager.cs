/*
 * Connects the EBooking appointment model to an ILifeClient service. Outgoing calls turn
 * XML-backed AppointmentRequest and AppointmentReceipt objects into the client's appointment,
 * patient and receipt entities. Incoming pending appointments are turned back into an XML
 * document. Dates and times are converted between compact forms (yyyyMMdd, HHmm) and hyphen/colon
 * forms on the way out and back. Bulk creation above 20 items is sent in chunks of 100 through
 * CreateAppointmentsInternal, while smaller batches go one at a time through CreateAppointment
 * with a pause. The public methods other than Dispose and GetPendingAppointmentCount write +/-
 * trace lines, gated by the shared static ssIntf switch and tagged with transId.
 */
using EBooking.EServices;
using ebooking.web.services.aisDat1;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace EBookingServer.g3assist {

    public class G3AssistLifeManager : EServices.IG3AssistLifeManager {

        #region Private Fields

        /// <summary>
        /// Every service call goes through this client, which is supplied by the caller and used as
        /// given.
        /// </summary>
        private ILifeClient lifeClient;

        /// <summary>
        /// Used only in trace output, to tie the entries of one transaction together.
        /// </summary>
        private string transId;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// The server URL is read and parsed into a Uri before the client is stored, so a malformed
        /// URL makes the constructor throw UriFormatException and no instance is created.
        /// </summary>
        public G3AssistLifeManager(string transId, ILifeClient lifeClient) {
            this.transId = transId;
            var eservicesUrl = G3AssistLifeManagerSupport.GetServerLifeUrl();

            EBooking.StartupToolboxSrv.createBindigMtom();
            var eservicesUrlUri = new Uri(eservicesUrl);

            Trace.WriteLine(string.Format("eservicesUrl: {0}", eservicesUrl));

            new EndpointAddress(eservicesUrlUri);
            this.lifeClient = lifeClient;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Read from the client on every access; GetPendingAppointments sends it as
        /// vxInstitutionUid.
        /// </summary>
        public string VxInstitutionId { get { return lifeClient.VxInstitutionId; } }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only the first child appointment element with updaterole 'old' and the first with 'new'
        /// are read. The old one is reduced to a receipt that identifies the existing booking, and
        /// the new one becomes a full appointment with the plain patient mapping. The service's
        /// error is returned unchanged.
        /// </summary>
        public EsError AdjustAppointment(XmlElement updatesE) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AdjustAppointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            var oldRoot = (XmlElement)updatesE.SelectSingleNode("appointment[@updaterole='old']");
            var newRoot = (XmlElement)updatesE.SelectSingleNode("appointment[@updaterole='new']");

            var appointmentRqOld = new EBooking.EServices.AppointmentRequest(oldRoot);
            var appointmentRqNew = new EBooking.EServices.AppointmentRequest(newRoot);

            var appointmentReceipt = AppointmentReceiptFromAppointmentReceipt(appointmentRqOld);
            var appointmentNew = FromAppointmentRequest(appointmentRqNew);

            var response
                = lifeClient.adjustAppointment(appointmentReceipt, appointmentNew, false);

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-AdjustAppointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            return response;
        }

        /// <summary>
        /// The request is sent with the broker-as-patient mapping. On success, the returned receipt
        /// whose appointmentIdAis matches the request copies its uid and calendar id back into the
        /// request. If no receipt matches, the same appointment is resent with appointmentIdAis
        /// cleared, and the first receipt of that second call is used.
        /// </summary>
        public EsError CreateAppointment(EBooking.EServices.AppointmentRequest appointmentRq, bool skipNotification) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CreateAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, appointmentRq.Element.OuterXml));

            var a = FromAppointmentRequest(appointmentRq, treatBrokerAsNormalPatient: true);
            appointmentReceipt[] appointmentReceipts;
            var error = lifeClient.createAppointments(new[] { a }, skipNotification, out appointmentReceipts);

            if (error == null) {
                // ToDictionary throws if two receipts share an appointmentIdAis or one has a null
                // id. When the key is missing, TryGetValue leaves receipt null, which drives the
                // retry below.
                if (appointmentReceipts.ToDictionary(ar => ar.appointmentIdAis).TryGetValue(appointmentRq.AppointmentIdAis, out var receipt)) {
                    appointmentRq.AppointmentUid = receipt.appointmentUid;
                    appointmentRq.EServicesCalendarId = receipt.calendarId;
                }

                // Example: the request carries id A, but the receipts come back keyed B. Then A is
                // dropped, the appointment is created again without an AIS id, and receipt[0]
                // supplies the uid.
                if (receipt == null) {
                    a.appointmentIdAis = null;
                    error = lifeClient.createAppointments(new[] { a }, skipNotification, out appointmentReceipts);
                    if (error == null && (appointmentReceipts.Length > 0)) {
                        receipt = appointmentReceipts[0];
                        appointmentRq.AppointmentUid = receipt.appointmentUid;
                        appointmentRq.EServicesCalendarId = receipt.calendarId;
                    }
                }
            }
            // Receipts are joined through their ToString for the trace; after the call the out
            // array is assigned, and the null check covers a client that returns null.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreateAppointment|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, error, appointmentReceipts != null ? string.Join(",", (object[])appointmentReceipts) : ""));

            return error;
        }

        /// <summary>
        /// The two paths return differently shaped results. The chunked path returns one entry per
        /// input item, repeating each chunk's shared error, which may be null. The small path
        /// returns only the non-null errors, so their positions do not match the inputs.
        /// </summary>
        public EsError[] CreateAppointments(EBooking.EServices.AppointmentRequest[] AppointmentXmls) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CreateAppointments|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, AppointmentXmls != null ? AppointmentXmls.Length : -1));

            var errors = new Queue<EsError>();
            var counter = 0;

            // Above 20 items the chunk count is (n + 99) / 100. Example: 250 items give 3 chunks
            // of 100, 100 and 50. From 21 to 100 items everything goes in a single chunk.
            if (AppointmentXmls.Length > 20) {
                for (int i = 0; i < ((AppointmentXmls.Length + 100 - 1) / 100); i++) {
                    var startPosition = i * 100;

                    // Only the underlying XML elements are passed on; CreateAppointmentsInternal
                    // builds new requests from them.
                    var chunk = AppointmentXmls.Skip(startPosition).Take(Math.Min(AppointmentXmls.Length - startPosition, 100)).Select(ar => ar.Element).ToArray();

                    var error = CreateAppointmentsInternal(chunk);

                    // One service call covers the whole chunk, so its single result is queued once
                    // for each item to keep the output aligned with the input.
                    for (int j = 0; j < chunk.Length; j++) {
                        errors.Enqueue(error);
                    }
                }
            } else {
                foreach (var item in AppointmentXmls) {
                    var error = CreateAppointment(item, skipNotification: false);
                    if (error != null) {
                        errors.Enqueue(error);
                    }

                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|beforesleep|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, counter++));
                    // The pause follows every item, including the last, so a batch of 20 takes at
                    // least 100 seconds.
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreateAppointments|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, errors.Count));

            return errors.ToArray();
        }

        public void Dispose() {
        }

        public EsError GetPendingAppointmentCount(out int appointmentCount) {
            // Passes a null calendar id, while GetPendingAppointments passes an empty string.
            return lifeClient.getPendingAppointmentCount(calendarId: null, out appointmentCount);
        }

        /// <summary>
        /// The result is always an envelope shaped like a custom-function call result. Its hr,
        /// callResult and errorMessage children are fixed at 0, 0 and empty, whatever the error.
        /// The returnParamJson child is attached only when the count is positive, the list call
        /// succeeds, and it returns a non-null list; otherwise the root has no returnParamJson. The
        /// result is set even when an error is returned.
        /// </summary>
        public EsError GetPendingAppointments(out XmlElement result) {
            result = null;
            EsError error = null;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPendingAppointmentsServerResult|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            var doc = new XmlDocument() {
                XmlResolver = null
            };

            var root = doc.CreateElement("getPendingAppointmentRequests");
            root.AppendChild(doc.CreateElement("operation")).InnerText = "StateCallCustomfunctionAsync";
            root.AppendChild(doc.CreateElement("plugin")).InnerText = "host:vitax";
            root.AppendChild(doc.CreateElement("function")).InnerText = "getPendingAppointmentRequests";
            var paramNameJson = root.AppendChild(doc.CreateElement("paramNameJson"));
            paramNameJson.AppendChild(doc.CreateElement("vxInstitutionUid")).InnerText = VxInstitutionId;
            root.AppendChild(doc.CreateElement("hr")).InnerText = "0";
            root.AppendChild(doc.CreateElement("callResult")).InnerText = "0";
            root.AppendChild(doc.CreateElement("errorMessage")).InnerText = "";
            var returnParamJson = doc.CreateElement("returnParamJson");

            // The count is checked first, so the list call is skipped when nothing is pending.
            error = lifeClient.getPendingAppointmentCount(calendarId: "", appointmentCount: out var count);
            if (error == null && (count > 0)) {
                error = lifeClient.getPendingAppointments(calendarId: "", appointments: out var appointments);
                if (error == null && (appointments != null)) {
                    foreach (var item in appointments) {
                        // Every entry goes through appointment2XmlElement, which throws on
                        // statuses other than CANCELLED, ORPHANED and REQUESTED. Such an entry
                        // aborts the whole call.
                        var element = appointment2XmlElement(doc, item);
                        returnParamJson.AppendChild(element);
                    }
                    root.AppendChild(returnParamJson);
                };
            }
            doc.AppendChild(root);
            result = doc.DocumentElement;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPendingAppointmentsServerResult|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            return error;
        }

        /// <summary>
        /// All requests are reduced to receipts, which carry identity and institution note only.
        /// They are sent in one accept or reject call with notifications on. Any other operation
        /// throws ArgumentException after the receipts are built.
        /// </summary>
        public EsError PerformAppointmentRequestOperation(OperationType operation, EBooking.EServices.AppointmentRequest[] AppointmentXmls) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+PerformAppointmentRequestOperation|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            EsError result;
            var receipts = AppointmentXmls.Select(ar => AppointmentReceiptFromAppointmentReceipt(ar)).ToArray();
            switch (operation) {
                case OperationType.accept:
                    result = lifeClient.acceptAppointments(receipts, skipNotification: false);
                    break;

                case OperationType.reject:
                    result = lifeClient.rejectAppointments(receipts, skipNotification: false);
                    break;

                default:
                    throw new ArgumentException(string.Format("default case {0}", operation));
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PerformAppointmentRequestOperation|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId));

            return result;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Produces the lowercase element layout of an appointment request, with objversion fixed
        /// at 0. The patient element is added only when a patient exists, and until and
        /// appointmentidais only when non-blank. The remaining children are always written.
        /// </summary>
        private static XmlElement appointment2XmlElement(XmlDocument doc, appointment appointment) {
            var element = doc.CreateElement("appointmentrequest");
            element.AppendChild(doc.CreateElement("appointmentstatus")).InnerText = fromAppointmentStatus(appointment.status, appointment.statusSpecified);
            element.AppendChild(doc.CreateElement("appointmenttype")).InnerText = appointment.type;
            element.AppendChild(doc.CreateElement("appointmenttypeid")).InnerText = appointment.typeExId;
            element.AppendChild(doc.CreateElement("appointmentuid")).InnerText = appointment.appointmentUid;
            element.AppendChild(doc.CreateElement("calendarid")).InnerText = appointment.calendarId;
            element.AppendChild(doc.CreateElement("date")).InnerText = fromIsoDate(appointment.date);
            element.AppendChild(doc.CreateElement("objversion")).InnerText = "0";
            if (appointment.patient != null) {
                element.AppendChild(patient2XmlElement(doc, appointment.patient));
            }
            element.AppendChild(doc.CreateElement("patientnote")).InnerText = appointment.note;
            element.AppendChild(doc.CreateElement("physician")).InnerText = appointment.physician;
            element.AppendChild(doc.CreateElement("physicianidentifierid")).InnerText = appointment.physicianExId;
            element.AppendChild(doc.CreateElement("time")).InnerText = fromIsoTime(appointment.from);
            if (!string.IsNullOrWhiteSpace(appointment.until)) {
                element.AppendChild(doc.CreateElement("until")).InnerText = fromIsoTime(appointment.until);
            }
            if (!string.IsNullOrWhiteSpace(appointment.appointmentIdAis)) {
                element.AppendChild(doc.CreateElement("appointmentidais")).InnerText = appointment.appointmentIdAis;
            }

            return element;
        }

        /// <summary>
        /// Copies the two ids, the calendar id and the institution note; nothing else of the source
        /// is carried over.
        /// </summary>
        private static appointmentReceipt AppointmentReceiptFromAppointmentReceipt(EBooking.EServices.AppointmentReceipt ar) {
            return new appointmentReceipt {
                appointmentIdAis = ar.AppointmentIdAis,
                appointmentUid = ar.AppointmentUid,
                calendarId = ar.EServicesCalendarId,
                institutionNote = ar.InstitutionNote,
            };
        }

        /// <summary>
        /// Time feeds both from and patientTime. Time, DateRaw and Until must each be long enough
        /// for the compact converters (4, 8 and 4 characters), or Substring throws. statusSpecified
        /// is always false, even when a status is parsed below.
        /// </summary>
        private static appointment FromAppointmentRequest(EBooking.EServices.AppointmentRequest ar, bool treatBrokerAsNormalPatient = false) {
            var appointment = new appointment {
                appointmentIdAis = ar.AppointmentIdAis,
                appointmentUid = ar.AppointmentUid,
                calendarId = ar.EServicesCalendarId,
                date = ToIsoDate(ar.DateRaw),
                from = ToIsoTime(ar.Time),
                institutionNote = treatBrokerAsNormalPatient ? GenerateBrokerInstitutionNote(ar) : ar.InstitutionNote,
                note = ar.PatientNote,
                patient = treatBrokerAsNormalPatient ? PatientFromAppointmentRequestTreatBrokerAsNormalPatient(ar) : PatientFromAppointmentRequest(ar),
                patientTime = ToIsoTime(ar.Time),
                physician = ar.Physician,
                physicianExId = ar.PhysicianIdentifierId,
                statusSpecified = false,
                type = ar.AppointmentType,
                until = ToIsoTime(ar.Until)
            };
            // Enum.TryParse is case-sensitive and also accepts numeric strings. When it fails,
            // status keeps its default value.
            if (Enum.TryParse(ar.Appointmentstatus, out appointmentStatus status)) {
                appointment.status = status;
            }
            return appointment;
        }

        /// <summary>
        /// REQUESTED becomes "requested" only when statusSpecified is set, otherwise
        /// "auto_accepted". Any value not listed throws ArgumentException.
        /// </summary>
        private static string fromAppointmentStatus(appointmentStatus appointmentStatus, bool statusSpecified) {
            switch (appointmentStatus) {
                case appointmentStatus.CANCELLED:
                    return "cancelled";

                case appointmentStatus.ORPHANED:
                    return "orphaned";

                case appointmentStatus.REQUESTED:
                    return statusSpecified ? "requested" : "auto_accepted";

                default:
                    throw new ArgumentException(string.Format("appointmentStatus default case {0}", appointmentStatus));
            }
        }

        /// <summary>
        /// Takes the first non-null detail whose type equals contactType exactly. Returns an empty
        /// string when the array is null or no entry matches.
        /// </summary>
        private static string fromContactDetails(string contactType, contactDetail[] contactDetails) {
            string result = "";
            if (contactDetails != null) {
                var item = contactDetails.Where(cd => cd != null).FirstOrDefault(cd => cd.type == contactType);
                if (item != null) {
                    result = item.value;
                }
            }
            return result;
        }

        /// <summary>
        /// UNKNOWN and every other unlisted value map to an empty string.
        /// </summary>
        private static string fromGender(gender gender) {
            switch (gender) {
                case gender.FEMALE:
                    return "f";

                case gender.MALE:
                    return "m";

                case gender.UNKNOWN:
                    return "";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Removes every hyphen, so yyyy-MM-dd becomes yyyyMMdd. Blank input gives null.
        /// </summary>
        private static string fromIsoDate(string dateInIso) {
            return !string.IsNullOrWhiteSpace(dateInIso) ? dateInIso.Replace("-", "") : null;
        }

        /// <summary>
        /// Removes colons, pads with zeros and keeps six characters. Example: "09:30" becomes
        /// "0930000000", cut to "093000"; "09:30:15" gives "093015".
        /// </summary>
        private static string fromIsoTime(string timeInIso) { return ((timeInIso.Replace(":", "")) + "000000").Substring(0, 6); }

        /// <summary>
        /// With a broker uid present, a fixed Czech prefix naming FullPatientName is put before the
        /// institution note. Without one, the note is passed through unchanged.
        /// </summary>
        private static string GenerateBrokerInstitutionNote(EBooking.EServices.AppointmentRequest ar) {
            return !string.IsNullOrWhiteSpace(ar.BrokerVxPatientUid)
                ? $"Objednávka pro {ar.FullPatientName}. {ar.InstitutionNote}"
                : ar.InstitutionNote;
        }

        /// <summary>
        /// kindofinsurance is always "GKV". Email, mobile and private phone are each looked up by
        /// their type code in the contact details.
        /// </summary>
        private static XmlNode patient2XmlElement(XmlDocument doc, patient patient) {
            var element = doc.CreateElement("patient");
            element.AppendChild(doc.CreateElement("dayofbirth")).InnerText = fromIsoDate(patient.birthDate);
            element.AppendChild(doc.CreateElement("emailaddress")).InnerText = fromContactDetails("EMAIL", patient.contactDetails);
            element.AppendChild(doc.CreateElement("firstname")).InnerText = patient.givenName;
            element.AppendChild(doc.CreateElement("kindofinsurance")).InnerText = "GKV";
            element.AppendChild(doc.CreateElement("lastname")).InnerText = patient.familyName;
            element.AppendChild(doc.CreateElement("mobilenumber")).InnerText = fromContactDetails("PHONEMOBILE", patient.contactDetails);
            element.AppendChild(doc.CreateElement("phonenumber")).InnerText = fromContactDetails("PHONEPRIVATE", patient.contactDetails);
            element.AppendChild(doc.CreateElement("sex")).InnerText = fromGender(patient.gender);
            element.AppendChild(doc.CreateElement("title")).InnerText = patient.title;
            element.AppendChild(doc.CreateElement("vxpatientnumber")).InnerText = patient.valvivexNumber;
            element.AppendChild(doc.CreateElement("vxpatientuid")).InnerText = patient.valvivexUid;

            return element;
        }

        /// <summary>
        /// Only the two patient identifiers are sent; names and birth date are left unset.
        /// </summary>
        private static patient PatientFromAppointmentRequest(EBooking.EServices.AppointmentRequest ar) {
            return new patient {
                valvivexNumber = ar.Vxpatientnumber,
                valvivexUid = ar.Vxpatientuid,
            };
        }

        /// <summary>
        /// FullPatientName goes into familyName. The broker's uid, when non-blank, replaces the
        /// patient uid. A blank raw birth date leaves birthDate null instead of reaching ToIsoDate.
        /// </summary>
        private static patient PatientFromAppointmentRequestTreatBrokerAsNormalPatient(EBooking.EServices.AppointmentRequest ar) {
            return new patient {
                givenName = ar.Firstname,
                familyName = ar.FullPatientName,
                birthDate = !string.IsNullOrWhiteSpace(ar.DayofbirthRaw) ? ToIsoDate(ar.DayofbirthRaw) : null,
                valvivexNumber = ar.Vxpatientnumber,
                valvivexUid = string.IsNullOrWhiteSpace(ar.BrokerVxPatientUid) ? ar.Vxpatientuid : ar.BrokerVxPatientUid,
            };
        }

        /// <summary>
        /// Needs at least 8 characters; anything past the eighth is ignored. Example: yyyyMMdd
        /// becomes yyyy-MM-dd.
        /// </summary>
        private static string ToIsoDate(string compactDate) {
            return compactDate.Substring(0, 4) + "-"
                    + compactDate.Substring(4, 2) + "-"
                    + compactDate.Substring(6, 2);
        }

        /// <summary>
        /// Keeps hours and minutes only. Example: "093015" becomes "09:30"; fromIsoTime then turns
        /// that back into "093000".
        /// </summary>
        private static string ToIsoTime(string compactTime) {
            return compactTime.Substring(0, 2) + ":"
                    + compactTime.Substring(2, 2);
        }

        /// <summary>
        /// Converts each element with the broker-as-patient mapping and sends all of them in one
        /// call. On success, receipts are matched to inputs by position. The uid and calendar id
        /// are written through a new AppointmentRequest built over the same XmlElement the caller's
        /// request exposes.
        /// </summary>
        private EsError CreateAppointmentsInternal(XmlElement[] AppointmentXmls) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CreateAppointmentsInternal|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, AppointmentXmls != null ? AppointmentXmls.Length : -1));

            var appointmentEntities = new Queue<appointment>();
            for (int i = 0; i < AppointmentXmls.Length; i++) {
                var appointmentEntity = FromAppointmentRequest(new EBooking.EServices.AppointmentRequest(AppointmentXmls[i]), treatBrokerAsNormalPatient: true);
                appointmentEntities.Enqueue(appointmentEntity);
            }

            appointmentReceipt[] receipts;
            EsError error = lifeClient.createAppointments(appointmentEntities.ToArray(), skipNotification: false, out receipts);

            if (error == null) {
                // Stops at the shorter array, so extra receipts or inputs without a receipt are
                // left untouched.
                for (int i = 0; i < Math.Min(receipts.Length, AppointmentXmls.Length); i++) {
                    var ar = new EBooking.EServices.AppointmentRequest(AppointmentXmls[i]);
                    var receipt = receipts[i];

                    ar.AppointmentUid = receipt.appointmentUid;
                    ar.EServicesCalendarId = receipt.calendarId;
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreateAppointmentsInternal|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), transId, error, receipts != null ? string.Join(",", (object[])receipts) : ""));

            return error;
        }

        #endregion Private Methods

        #region trasovani kodu interface

        /// <summary>
        /// Shared by all instances. The switch name is the lowercased class name, and its default
        /// value "1" turns tracing on unless configuration overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(nameof(G3AssistLifeManager).ToLowerInvariant(), $"Protokoluje rozhranni {typeof(G3AssistLifeManager)}", "1");

        #endregion trasovani kodu interface
    }
}
