/*
 * Wraps an appointment together with an optional patient record and writes it as XML elements for
 * appointment messages. CreateAppointment fills a caller-supplied element with physician,
 * identifiers, date and time, type, and patient or broker children. GenerateChangeElement pairs a
 * short "old" receipt, built from a previously stored request, with a full "new" element built by
 * CreateAppointment, and GenerateNewEsAppointment reads that "new" half back as a request.
 * IsChanged reports whether the date, times or calendar differ between the appointment and a
 * request. AppointmentId is a nullable Guid key with value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EBookingServer.EServices
{
    /// <summary>
    /// Read-only pairing; the constructor stores both references as given without checking them.
    /// </summary>
    public class AppointmentWitchEsPatient
    {
        public readonly cz.valvivex.com.EBooking.Appointment Appointment;
        public readonly EBooking.EServices.EsAbstractPatient EsPatient;

        public AppointmentWitchEsPatient(cz.valvivex.com.EBooking.Appointment appointment, EBooking.EServices.EsAbstractPatient esPatient)
        {
            this.Appointment = appointment;
            this.EsPatient = esPatient;
        }
        
        /// <summary>
        /// These properties read straight through to Appointment, so they throw
        /// NullReferenceException when it was constructed with null.
        /// </summary>
        public bool Canceled { get { return Appointment.Canceled; } }

        public System.Xml.XmlElement EsAppointmentRequest { get { return Appointment.EsAppointmentRequest; } }
        public System.Collections.Generic.IList<System.Xml.XmlElement> EsAppointments { get { return Appointment.EsAppointments; } }
        public Guid Id { get { return Appointment.Id; } }


        /// <summary>
        /// Appends children to appointmentE in a fixed order, and patient or broker always comes
        /// last. Every child is created by doc, so appointmentE must belong to doc or AppendChild
        /// throws. calendars must be non-null, because Array.Find throws on a null array.
        /// </summary>
        static public void CreateAppointment(System.Xml.XmlDocument doc, string appointmentUid, AppointmentWitchEsPatient appointment, System.Xml.XmlElement appointmentE, cz.valvivex.com.EBooking.Calendar[] calendars)
        {
            var appointmentCalendar = System.Array.Find(calendars, c => appointment.Appointment.CalendarId.Equals(c.Id));

            // Array.Find yields null when no calendar matches, and then the physician elements are
            // skipped. They are also skipped for any resource type other than User.
            if (appointmentCalendar != null)
            {
                if (appointmentCalendar.ResourceType == cz.valvivex.com.EBooking.ResourceType.User)
                {
                    var physiciaE = doc.CreateElement("physician");
                    physiciaE.InnerText = appointmentCalendar.Name;
                    appointmentE.AppendChild(physiciaE);

                    var physicianIdentifierE = doc.CreateElement("physicianidentifierid");
                    physicianIdentifierE.InnerText = appointmentCalendar.OwnerAisId;
                    appointmentE.AppendChild(physicianIdentifierE);
                }
            }

            // A null or blank uid produces no appointmentuid element, rather than an empty one.
            if (!string.IsNullOrWhiteSpace(appointmentUid))
            {
                var appointmentUidE = doc.CreateElement("appointmentuid");
                appointmentUidE.InnerText = appointmentUid;
                appointmentE.AppendChild(appointmentUidE);
            }

            var appointmentStatusE = doc.CreateElement("appointmentstatus");
            // Written for every appointment, whatever its state; Canceled is not consulted here.
            appointmentStatusE.InnerText = "accepted";
            appointmentE.AppendChild(appointmentStatusE);

            var appointmentAisE = doc.CreateElement("appointmentidais");
            appointmentAisE.InnerText = appointment.Appointment.Id.ToString();
            appointmentE.AppendChild(appointmentAisE);

            var ebookingCalendarIdE = doc.CreateElement("ebookingcalendarid");
            ebookingCalendarIdE.InnerText = appointment.Appointment.CalendarId.ToString();
            appointmentE.AppendChild(ebookingCalendarIdE);

            // The same CalendarId value is emitted under both ebookingcalendarid and calendarid.
            var calendarIdE = doc.CreateElement("calendarid");
            calendarIdE.InnerText = appointment.Appointment.CalendarId.ToString();
            appointmentE.AppendChild(calendarIdE);

            var dateE = doc.CreateElement("date");
            // Eight digits, year then month then day, with no separators.
            dateE.InnerText = appointment.Appointment.Date.ToString("yyyyMMdd");
            appointmentE.AppendChild(dateE);

            var beginTimeE = doc.CreateElement("time");
            // Six digits with no separators, the same pattern as the "until" element.
            beginTimeE.InnerText = appointment.Appointment.BeginTime.ToString("hhmmss");
            appointmentE.AppendChild(beginTimeE);

            var endTimeE = doc.CreateElement("until");
            endTimeE.InnerText = appointment.Appointment.EndTime.ToString("hhmmss");
            appointmentE.AppendChild(endTimeE);

            // When an EBooking-sourced appointment carries a stored request, the type name and
            // type id are both taken from that request. Otherwise only appointmenttype is written,
            // from Activity, and no appointmenttypeid appears.
            if (appointment.Appointment.Source == cz.valvivex.com.EBooking.AppointmentSource.EBooking && appointment.Appointment.EsAppointmentRequest != null)
            {
                var esAppointment = new EBooking.EServices.AppointmentRequest(appointment.Appointment.EsAppointmentRequest);

                var appointmentTypeE = doc.CreateElement("appointmenttype");
                appointmentTypeE.InnerText = esAppointment.AppointmentType;
                appointmentE.AppendChild(appointmentTypeE);

                var appointmentTypeIDE = doc.CreateElement("appointmenttypeid");
                appointmentTypeIDE.InnerText = esAppointment.AppointmentTypeID;
                appointmentE.AppendChild(appointmentTypeIDE);
            }
            else
            {
                var appointmentTypeE = doc.CreateElement("appointmenttype");
                appointmentTypeE.InnerText = appointment.Appointment.Activity;
                appointmentE.AppendChild(appointmentTypeE);
            }

            CreatePatientAndBroker(doc, appointment, appointmentE);
        }

        /// <summary>
        /// The returned appointmentUpdate element is created by doc but not attached; the caller
        /// must insert it. The "new" half reuses the stored request's AppointmentUid, so both
        /// halves carry the same uid.
        /// </summary>
        static public System.Xml.XmlElement GenerateChangeElement(System.Xml.XmlDocument doc, AppointmentWitchEsPatient dirtyAppointment, EBooking.EServices.AppointmentRequest esAppointment, cz.valvivex.com.EBooking.Calendar[] calendars)
        {
            var appointmentUpdateE = doc.CreateElement("appointmentUpdate");

            var appointmentOldE = doc.CreateElement("appointment");
            appointmentOldE.SetAttribute("updaterole", "old");
            CreateAppointmentReceipt(doc, esAppointment, appointmentOldE);
            appointmentUpdateE.AppendChild(appointmentOldE);


            var appointmentNewE = doc.CreateElement("appointment");
            appointmentNewE.SetAttribute("updaterole", "new");
            CreateAppointment(doc, esAppointment.AppointmentUid, dirtyAppointment, appointmentNewE, calendars);
            appointmentUpdateE.AppendChild(appointmentNewE);

            return appointmentUpdateE;
        }

        static public EBooking.EServices.AppointmentRequest GenerateNewEsAppointment(System.Xml.XmlElement changeElement)
        {
            // This XPath is relative to changeElement and matches only a direct child appointment
            // whose updaterole is "new". If none exists, appE is null and the cast passes null to
            // the constructor.
            var appE = changeElement.SelectSingleNode("appointment[@updaterole=\"new\"]");

            return new EBooking.EServices.AppointmentRequest((System.Xml.XmlElement)appE);
        }

        static public bool IsChanged(AppointmentWitchEsPatient appointment, EBooking.EServices.AppointmentRequest esAppointment)
        {
            // Only date, begin, end and calendar are compared, so a change to type or patient
            // alone returns false. Guid.Parse throws when EServicesCalendarId is null or not a
            // valid Guid.
            return appointment.Appointment.Date != esAppointment.Date ||
                   appointment.Appointment.BeginTime != esAppointment.BeginTime ||
                   appointment.Appointment.EndTime != esAppointment.EndTime ||
                   appointment.Appointment.CalendarId != Guid.Parse(esAppointment.EServicesCalendarId);
        }

        public EBooking.EServices.AppointmentRequest[] GetEsAppointmentsFromDirtyAppointments()
        {
            // Null entries are dropped before wrapping. A null list gives an empty array, so
            // callers never receive null.
            if (EsAppointments != null)
                return EsAppointments.Where(x => x!=null).Select(x => new EBooking.EServices.AppointmentRequest(x)).ToArray();

            return new EBooking.EServices.AppointmentRequest[0];
        }

        /// <summary>
        /// The "old" side holds only three identifiers: the request's uid, its appointmentidais and
        /// its calendar id. It has no times and no patient.
        /// </summary>
        private static void CreateAppointmentReceipt(System.Xml.XmlDocument doc, EBooking.EServices.AppointmentRequest esAppointment, System.Xml.XmlElement appointmentOld)
        {
            var appointmentUidE = doc.CreateElement("appointmentuid");
            appointmentUidE.InnerText = esAppointment.AppointmentUid;
            appointmentOld.AppendChild(appointmentUidE);

            var appointmentIdaisE = doc.CreateElement("appointmentidais");
            appointmentIdaisE.InnerText = esAppointment.AppointmentIdAis;
            appointmentOld.AppendChild(appointmentIdaisE);

            var calendarIdE = doc.CreateElement("calendarid");
            calendarIdE.InnerText = esAppointment.EServicesCalendarId;
            appointmentOld.AppendChild(calendarIdE);
        }

        private static void CreatePatientAndBroker(System.Xml.XmlDocument doc, AppointmentWitchEsPatient appointment, System.Xml.XmlElement appointmentNew)
        {
            // This is the same condition CreateAppointment uses for the type. It keeps the type
            // and the patient data coming from the same source.
            if (appointment.Appointment.Source == cz.valvivex.com.EBooking.AppointmentSource.EBooking &&
                appointment.Appointment.EsAppointmentRequest != null)
            {
                // Eservices appointment, patient and broker comes from eservices request
                var patient = appointment.Appointment.EsAppointmentRequest.SelectSingleNode("patient") as System.Xml.XmlElement;

                if (patient != null)
                {
                    // A deep ImportNode is needed because the node belongs to the request's own
                    // document. Appending it directly would throw. Importing also leaves the
                    // stored request untouched.
                    var importedPatient = doc.ImportNode(patient, true);
                    appointmentNew.AppendChild(importedPatient);
                }

                var broker = appointment.Appointment.EsAppointmentRequest.SelectSingleNode("broker") as System.Xml.XmlElement;

                if (broker != null)
                {
                    var importedBroker = doc.ImportNode(broker, true);
                    appointmentNew.AppendChild(importedBroker);
                }
            }
            else
            {
                // Created in EBooking directly, we need to create root <patient>
                if (appointment.EsPatient != null)
                {
                    if (appointment.EsPatient is EBooking.EServices.EsPatient)
                    {
                        var patientE = doc.CreateElement("patient");

                        var vxpatientuidE = doc.CreateElement("vxpatientuid");
                        vxpatientuidE.InnerText = ((EBooking.EServices.EsPatient)appointment.EsPatient).VxPatientUid;
                        patientE.AppendChild(vxpatientuidE);

                        appointmentNew.AppendChild(patientE);
                    }
                    else if (appointment.EsPatient is EBooking.EServices.EsPatientWithBroker)
                    {
                        // In this case the patient is identified by birth date, first name and
                        // last name. The separate broker element carries only the broker's
                        // vxpatientuid.
                        var dt = (EBooking.EServices.EsPatientWithBroker)appointment.EsPatient;

                        var patientE = doc.CreateElement("patient");
                        var dayOfBirthE = doc.CreateElement("dayofbirth");
                        // DayofbirthRaw is copied verbatim, with no reformatting into the yyyyMMdd
                        // pattern used for the appointment date.
                        dayOfBirthE.InnerText = dt.DayofbirthRaw;
                        patientE.AppendChild(dayOfBirthE);

                        var firstNameE = doc.CreateElement("firstname");
                        firstNameE.InnerText = dt.FirstName;
                        patientE.AppendChild(firstNameE);

                        var lastNameE = doc.CreateElement("lastname");
                        lastNameE.InnerText = dt.LastName;
                        patientE.AppendChild(lastNameE);

                        appointmentNew.AppendChild(patientE);

                        var brokerE = doc.CreateElement("broker");

                        var vxpatientuidE = doc.CreateElement("vxpatientuid");
                        vxpatientuidE.InnerText = dt.BrokerVxPatientUid;
                        brokerE.AppendChild(vxpatientuidE);

                        appointmentNew.AppendChild(brokerE);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Key type whose equality depends only on the nullable id, so two instances with equal ids
    /// match in dictionaries and sets.
    /// </summary>
    public class AppointmentId : IEquatable<AppointmentId>
    {
        public Guid? id { get; set; }
        
        /// <summary>
        /// Nullable Equals makes two instances whose ids are both null compare equal; a null other
        /// is never equal.
        /// </summary>
        public bool Equals(AppointmentId other)
        {
            bool res = false;

            if (other != null)
            {
                if (this.id.Equals(other.id))
                    res = true;
            }

            return res;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact runtime type must match, so an instance of a derived class never equals a
            // base instance through this overload.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals(obj as AppointmentId);
        }

        public override int GetHashCode()
        {
            // A null id hashes to 0, which stays consistent with Equals treating two null ids as
            // equal.
            return id.GetHashCode();
        }

        public override string ToString()
        {
            // A null id formats as an empty string; otherwise the result is the Guid's default
            // text.
            return String.Format("{0}", this.id);
        }
    }
}
