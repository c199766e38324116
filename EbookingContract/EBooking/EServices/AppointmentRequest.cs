/*
 * Wraps one appointment request XML element and reads and edits its child elements (patient data,
 * date, times, calendar, physician and recommendation fields) through properties that query the
 * element with relative XPath on every access, so all state lives in the XML and changes are made
 * in place. Setters follow one pattern: overwrite the text of an existing node, remove it when
 * given null, or create it (and a missing parent such as patient or broker) when absent.
 * FromAnonymousAppointment copies slot data from an Appointment into the XML, and ToAppointment
 * builds a new Appointment back from it. ToDbXml and the string constructor let the element be
 * stored as text and rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using cz.valvivex.com.EBooking;
using Calendar = cz.valvivex.com.EBooking.Calendar;
using EBookingServer.sdkassist;

namespace EBooking.EServices
{
    /// <summary>
    /// Appointment request representation received from EServices. It presumes the element given to the constructor comes
    /// from eservices itself and is correct (not validating, eg. date parsing failure will raise exceptions)
    /// </summary>
    public class AppointmentRequest : AppointmentReceipt, ISdkAppointmentRequestModificatable
    {
        /// <summary>
        /// Rebuilds a request from stored text, such as the output of ToDbXml; the text is parsed
        /// by string2Xml before the base constructor runs, so malformed XML throws here.
        /// </summary>
        public AppointmentRequest(string dbXml) : base(string2Xml(dbXml))
        {
        }

        public AppointmentRequest(XmlElement el) : base(el)
        {
        }

        /// <summary>
        /// Status text from the appointmentstatus child, lowercased by the getter so callers such
        /// as ToAppointment can compare with lowercase literals whatever casing arrived.
        /// </summary>
        public string Appointmentstatus
        {
            get
            {
                string appointmentstatus = null;
                XmlNode resAppointmentstatus = Element.SelectSingleNode("appointmentstatus");
                if (resAppointmentstatus != null)
                {
                    appointmentstatus = resAppointmentstatus.InnerText;
                }

                if (appointmentstatus != null) appointmentstatus = appointmentstatus.ToLowerInvariant();
                return appointmentstatus;
            }
            set
            {
                // Four cases: node and value present overwrite the text, node present with null
                // removes it, node missing with a value appends it, and node missing with null
                // changes nothing.
                XmlNode existing = Element.SelectSingleNode("appointmentstatus");
                if (existing != null && value != null)
                {
                    existing.InnerText = value;
                }
                else if (existing != null && value == null)
                {
                    existing.ParentNode.RemoveChild(existing);
                }
                else if (existing == null && value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("appointmentstatus")).InnerText = value;
                }
            }
        }

        /// <summary>
        /// Appointment type as chosen in portal - name of the type. This is set to be equal to CalendarCntl Activity property
        /// </summary>
        public string AppointmentType
        {
            get
            {
                string appType = null;
                XmlNode resAppointmenttype = Element.SelectSingleNode("appointmenttype");
                if (resAppointmenttype != null)
                {
                    appType = resAppointmenttype.InnerText;
                }

                return appType;
            }
        }

        /// <summary>
        /// Raw activity id text; ToAppointment passes it through EsActivityIdHelper.GetActivityGuid
        /// to match activity definitions.
        /// </summary>
        public string AppointmentTypeID
        {
            get
            {
                string appTypeId = null;
                XmlNode resAppointmenttype = Element.SelectSingleNode("appointmenttypeid");
                if (resAppointmenttype != null)
                {
                    appTypeId = resAppointmenttype.InnerText;
                }

                return appTypeId;
            }
        }

        /// <summary>
        /// Parses the raw time text as hours, minutes and seconds, e.g. "093000" gives 09:30:00; a
        /// missing or differently formatted time throws rather than returning a default.
        /// </summary>
        public TimeSpan BeginTime
        {
            get
            {
                // eservices should guarantee format consistency
                return TimeSpan.ParseExact(Time, "hhmmss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// VXID of patient who brokers appointment to the one specified by Vxpatientuid
        /// </summary>
        public string BrokerVxPatientUid
        {
            get
            {
                string vxPatientId = null;
                XmlNode resVxpatient = Element.SelectSingleNode("broker/vxpatientuid");
                if (resVxpatient != null)
                {
                    vxPatientId = resVxpatient.InnerText;
                }

                return vxPatientId;
            }
            set
            {
                // The vxpatientuid node sits under broker; removing it leaves the broker element
                // in place, and a missing broker is created before the node is appended.
                XmlNode existing = Element.SelectSingleNode("broker/vxpatientuid");
                if (existing != null)
                {
                    if (value == null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                    else
                    {
                        existing.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    XmlNode brokerEl = Element.SelectSingleNode("broker");
                    if (brokerEl == null)
                    {
                        brokerEl = Element.AppendChild(Element.OwnerDocument.CreateElement("broker"));
                    }

                    brokerEl.AppendChild(Element.OwnerDocument.CreateElement("vxpatientuid")).InnerText = value;
                }
            }
        }

        public DateTime Date
        {
            // Returns DateTime.MinValue when the date node is missing, blank or not in yyyyMMdd
            // form, because TryParseExact leaves d at its default on failure.
            get
            {
                DateTime d = DateTime.MinValue;
                string dS = DateRaw;
                if (!string.IsNullOrWhiteSpace(dS))
                {
                    DateTime.TryParseExact(dS, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
                }

                return d;
            }
            set
            {
                // Stored as yyyyMMdd through DateRaw, the same form the getter parses, e.g. 5
                // March 2024 becomes "20240305".
                string dS = value.ToString("yyyyMMdd");
                DateRaw = dS;
            }
        }

        public string DateRaw
        {
            get
            {
                string date = null;
                XmlNode resDate = Element.SelectSingleNode("date");
                if (resDate != null)
                {
                    date = resDate.InnerText;
                }

                return date;
            }
            set
            {
                XmlNode existing = Element.SelectSingleNode("date");
                if (existing != null)
                {
                    if (value == null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                    else
                    {
                        existing.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("date")).InnerText = value;
                }
            }
        }

        public string DayofbirthRaw
        {
            get
            {
                string dateOfBirth = null;
                XmlNode res = Element.SelectSingleNode("patient/dayofbirth");
                if (res != null)
                {
                    dateOfBirth = res.InnerText;
                }

                return dateOfBirth;
            }
            // Same pattern as the other setters; removing dayofbirth leaves the patient element
            // behind, and a missing patient element is created first.
            set
            {
                XmlNode existing = Element.SelectSingleNode("patient/dayofbirth");
                if (existing != null)
                {
                    if (value == null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                    else
                    {
                        existing.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    XmlNode pat = Element.SelectSingleNode("patient");
                    if (pat == null)
                    {
                        pat = Element.AppendChild(Element.OwnerDocument.CreateElement("patient"));
                    }

                    pat.AppendChild(Element.OwnerDocument.CreateElement("dayofbirth")).InnerText = value;
                }
            }
        }

        public string DayofbirthText
        {
            // Reformats the yyyyMMdd birth date for display, e.g. "20010305" becomes "05.03.2001";
            // returns null when the value is missing or does not parse.
            get
            {
                string text = null;
                DateTime dob;
                if (!string.IsNullOrWhiteSpace(DayofbirthRaw))
                {
                    if (DateTime.TryParseExact(DayofbirthRaw, "yyyyMMdd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out dob))
                    {
                        text = dob.ToString("dd.MM.yyyy");
                    }
                }

                return text;
            }
        }

        public Guid? EbookingCalendarId
        {
            // Returns null both when calendarid is absent and when its text is not a Guid;
            // ToAppointment uses this to decide whether any appointment can be built.
            get
            {
                Guid? res = null;

                XmlNode nEbcalId = Element.SelectSingleNode("calendarid");
                Guid eBcalId;
                if (nEbcalId != null)
                {
                    if (Guid.TryParse(nEbcalId.InnerText, out eBcalId))
                    {
                        res = eBcalId;
                    }
                }

                return res;
            }
            set
            {
                // The node is created before the value is checked, so a null value appends the
                // element and then removes it again, leaving no calendarid child.
                XmlElement nEbcalId = (XmlElement) Element.SelectSingleNode("calendarid");
                if (nEbcalId == null)
                {
                    nEbcalId = (XmlElement) Element.AppendChild(Element.OwnerDocument.CreateElement("calendarid"));
                }

                if (value.HasValue) nEbcalId.InnerText = value.Value.ToString();
                else Element.RemoveChild(nEbcalId);
            }
        }

        public string Emailaddress
        {
            get
            {
                string email = null;
                XmlNode res = Element.SelectSingleNode("patient/emailaddress");
                if (res != null)
                {
                    email = res.InnerText;
                }

                return email;
            }
        }

        /// <summary>
        /// Invalid until parsing input XML does not check format
        /// </summary>
        public TimeSpan EndTime
        {
            // Parsed like BeginTime from the until text; throws when that text is missing or not
            // in hhmmss form.
            get
            {
                // eservices should guarantee format consistency
                return TimeSpan.ParseExact(Until, "hhmmss", CultureInfo.InvariantCulture);
            }
        }

        public string Firstname
        {
            get
            {
                string firstName = null;
                XmlNode resFirstname = Element.SelectSingleNode("patient/firstname");
                if (resFirstname != null)
                {
                    firstName = resFirstname.InnerText;
                }

                return firstName;
            }
            set
            {
                XmlNode resFirstname = Element.SelectSingleNode("patient/firstname");
                if (resFirstname != null)
                {
                    if (value == null)
                    {
                        resFirstname.ParentNode.RemoveChild(resFirstname);
                    }
                    else
                    {
                        resFirstname.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    XmlNode pat = Element.SelectSingleNode("patient");
                    if (pat == null)
                    {
                        pat = Element.AppendChild(Element.OwnerDocument.CreateElement("patient"));
                    }

                    pat.AppendChild(Element.OwnerDocument.CreateElement("firstname"))
                        .InnerText = value;
                }
            }
        }

        /// <summary>
        /// Full name of the patient in format LASTNAME + FIRSTNAME, whitespace separated
        /// </summary>
        public string FullPatientName
        {
            // Joins last name and first name with one space, skipping blank parts: "Novak" and
            // "Jan" give "Novak Jan", only one name gives that name alone, none gives an empty
            // string.
            get
            {
                StringBuilder name = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(Lastname))
                {
                    name.Append(Lastname);
                }

                if (!string.IsNullOrWhiteSpace(Firstname))
                {
                    if (name.Length > 0) name.Append(" ");
                    name.Append(Firstname);
                }

                return name.ToString();
            }
        }

        public string Kindofinsurance
        {
            get
            {
                string kindOfInsurance = null;
                XmlNode res = Element.SelectSingleNode("patient/kindofinsurance");
                if (res != null)
                {
                    kindOfInsurance = res.InnerText;
                }

                return kindOfInsurance;
            }
        }

        public string Lastname
        {
            get
            {
                string lastName = null;
                XmlNode resLastname = Element.SelectSingleNode("patient/lastname");
                if (resLastname != null)
                {
                    lastName = resLastname.InnerText;
                }

                return lastName;
            }
            set
            {
                XmlNode resLastname = Element.SelectSingleNode("patient/lastname");
                if (resLastname != null)
                {
                    if (value == null)
                    {
                        resLastname.ParentNode.RemoveChild(resLastname);
                    }
                    else
                    {
                        resLastname.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    XmlNode pat = Element.SelectSingleNode("patient");
                    if (pat == null)
                    {
                        pat = Element.AppendChild(Element.OwnerDocument.CreateElement("patient"));
                    }

                    pat.AppendChild(Element.OwnerDocument.CreateElement("lastname"))
                        .InnerText = value;
                }
            }
        }

        public string Mobilenumber
        {
            get
            {
                string mobileNumber = null;
                XmlNode res = Element.SelectSingleNode("patient/mobilenumber");
                if (res != null)
                {
                    mobileNumber = res.InnerText;
                }

                return mobileNumber;
            }
        }

        /// <summary>
        /// Full AIS id formated as dwid_systemid_id
        /// </summary>
        public string PatientAisId
        {
            // Holds the full underscore-separated id; toShortAisId takes its last segment when a
            // Patient is built.
            get
            {
                string patId = null;
                XmlNode res = Element.SelectSingleNode("patient/patientaisid");
                if (res != null)
                {
                    patId = res.InnerText;
                }

                return patId;
            }
            set
            {
                // The patientaisid node is created up front, so with a null value it is appended
                // and then removed; the patient parent it may have created stays.
                XmlNode existing = Element.SelectSingleNode("patient/patientaisid");
                if (existing == null)
                {
                    XmlNode pat = Element.SelectSingleNode("patient");
                    if (pat == null)
                    {
                        pat = Element.AppendChild(Element.OwnerDocument.CreateElement("patient"));
                    }

                    existing = pat.AppendChild(Element.OwnerDocument.CreateElement("patientaisid"));
                }

                if (value == null)
                {
                    if (existing != null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                }
                else
                {
                    existing.InnerText = value;
                }
            }
        }

        public string PatientNote
        {
            get
            {
                string patientNote = null;
                XmlNode resNote = Element.SelectSingleNode("patientnote");
                if (resNote != null)
                {
                    patientNote = resNote.InnerText;
                }

                return patientNote;
            }
        }

        public string PatientTitle
        {
            get
            {
                string title = null;
                XmlNode res = Element.SelectSingleNode("patient/title");
                if (res != null)
                {
                    title = res.InnerText;
                }

                return title;
            }
        }

        public string Phonenumber
        {
            get
            {
                string phoneNumber = null;
                XmlNode res = Element.SelectSingleNode("patient/phonenumber");
                if (res != null)
                {
                    phoneNumber = res.InnerText;
                }

                return phoneNumber;
            }
        }

        public string Physician
        {
            get
            {
                string physician = null;
                XmlNode resPhysician = Element.SelectSingleNode("physician");
                if (resPhysician != null)
                {
                    physician = resPhysician.InnerText;
                }

                return physician;
            }
            set
            {
                // Unlike PatientAisId, nothing is created when the node is missing and the value
                // is null.
                XmlNode resPhysician = Element.SelectSingleNode("physician");
                if (resPhysician != null && value != null)
                {
                    resPhysician.InnerText = value;
                }
                else if (resPhysician != null && value == null)
                {
                    resPhysician.ParentNode.RemoveChild(resPhysician);
                }
                else if (resPhysician == null && value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("physician")).InnerText = value;
                }
            }
        }

        public string PhysicianIdentifierId
        {
            get
            {
                string resourceId = null;
                XmlNode resPhysician = Element.SelectSingleNode("physicianidentifierid");
                if (resPhysician != null)
                {
                    resourceId = resPhysician.InnerText;
                }

                return resourceId;
            }
            set
            {
                XmlNode resPhysician = Element.SelectSingleNode("physicianidentifierid");
                if (resPhysician != null && value != null)
                {
                    resPhysician.InnerText = value;
                }
                else if (resPhysician != null && value == null)
                {
                    resPhysician.ParentNode.RemoveChild(resPhysician);
                }
                else if (resPhysician == null && value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("physicianidentifierid")).InnerText =
                        value;
                }
            }
        }

        public OperationType? RecommendedDecition
        {
            // Null when recommendedoperation is missing or its text does not parse as an
            // OperationType name via Enum.TryParse.
            get
            {
                OperationType? dec = null;
                XmlNode nDec = Element.SelectSingleNode("recommendedoperation");
                OperationType opDec;
                if (nDec != null)
                {
                    if (Enum.TryParse(nDec.InnerText, out opDec))
                    {
                        dec = opDec;
                    }
                }

                return dec;
            }
            set
            {
                // Writes the enum member name lowercased; a null value first ensures the node
                // exists, then removes it.
                XmlElement nDec = (XmlElement) Element.SelectSingleNode("recommendedoperation");
                if (nDec == null)
                {
                    nDec = (XmlElement) Element.AppendChild(Element.OwnerDocument.CreateElement("recommendedoperation"));
                }

                if (value.HasValue) nDec.InnerText = value.Value.ToString().ToLowerInvariant();
                else Element.RemoveChild(nDec);
            }
        }

        public RecommendedDecitionSeverity? RecommendedDecitionSeverity
        {
            get
            {
                // Same null rules as RecommendedDecition, applied to the
                // recommendeddecitionseverity child and its own enum.
                RecommendedDecitionSeverity? dec = null;
                XmlNode nDec = Element.SelectSingleNode("recommendeddecitionseverity");
                RecommendedDecitionSeverity opDec;
                if (nDec != null)
                {
                    if (Enum.TryParse(nDec.InnerText, out opDec))
                    {
                        dec = opDec;
                    }
                }

                return dec;
            }
            set
            {
                XmlElement nDec = (XmlElement) Element.SelectSingleNode("recommendeddecitionseverity");
                if (nDec == null)
                {
                    nDec = (XmlElement) Element.AppendChild(Element.OwnerDocument.CreateElement(
                        "recommendeddecitionseverity"));
                }

                if (value.HasValue) nDec.InnerText = value.Value.ToString().ToLowerInvariant();
                else Element.RemoveChild(nDec);
            }
        }

        public string RecommendedInstitutionNote
        {
            get
            {
                string val = null;
                XmlNode res = Element.SelectSingleNode("recommendedinstitutionnote");
                if (res != null)
                {
                    val = res.InnerText;
                }

                return val;
            }
            set
            {
                // Creates the node when missing and then removes it again if the value is null, so
                // null always leaves no recommendedinstitutionnote child.
                XmlElement nDec = (XmlElement) Element.SelectSingleNode("recommendedinstitutionnote");
                if (nDec == null)
                {
                    nDec = (XmlElement) Element.AppendChild(Element.OwnerDocument.CreateElement(
                        "recommendedinstitutionnote"));
                }

                if (value != null) nDec.InnerText = value;
                else Element.RemoveChild(nDec);
            }
        }

        public string Sex
        {
            get
            {
                string sex = null;
                XmlNode res = Element.SelectSingleNode("patient/sex");
                if (res != null)
                {
                    sex = res.InnerText;
                }

                return sex;
            }
        }

        public string Time
        {
            get
            {
                string time = null;
                XmlNode resTime = Element.SelectSingleNode("time");
                if (resTime != null)
                {
                    time = resTime.InnerText;
                }

                return time;
            }
            set
            {
                XmlNode existing = Element.SelectSingleNode("time");
                if (existing != null)
                {
                    if (value == null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                    else
                    {
                        existing.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("time")).InnerText = value;
                }
            }
        }

        public string Until
        {
            get
            {
                string until = null;
                XmlNode resUntil = Element.SelectSingleNode("until");
                if (resUntil != null)
                {
                    until = resUntil.InnerText;
                }

                return until;
            }
            set
            {
                XmlNode existing = Element.SelectSingleNode("until");
                if (existing != null)
                {
                    if (value == null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                    else
                    {
                        existing.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("until")).InnerText = value;
                }
            }
        }

        public string VxInstitutionUid
        {
            get
            {
                // Looks outside the request: the XPath climbs to a returnParamJson parent and its
                // getPendingAppointmentRequests parent, then reads the sibling
                // paramNameJson/vxInstitutionUid and trims it.
                string vxInstitutionId = null;

                // assumes the calling path <getPendingAppointmentRequests>/<returnParamJson>/<appointment>
                XmlNode res = Element.SelectSingleNode(
                    "parent::returnParamJson/parent::getPendingAppointmentRequests/paramNameJson/vxInstitutionUid");
                // Null whenever the element is not nested that way, for example when it was
                // rebuilt from text by the string constructor and is itself the document root.
                if (res != null)
                {
                    vxInstitutionId = res.InnerText.Trim();
                }

                return vxInstitutionId;
            }
        }

        public string Vxpatientnumber
        {
            get
            {
                string vxpatientnumber = null;
                XmlNode resVxpatient = Element.SelectSingleNode("patient/vxpatientnumber");
                if (resVxpatient != null)
                {
                    vxpatientnumber = resVxpatient.InnerText;
                }

                return vxpatientnumber;
            }
        }

        public string Vxpatientuid
        {
            get
            {
                string vxPatientId = null;
                XmlNode resVxpatient = Element.SelectSingleNode("patient/vxpatientuid");
                if (resVxpatient != null)
                {
                    vxPatientId = resVxpatient.InnerText;
                }

                return vxPatientId;
            }
            set
            {
                // Same create-then-remove flow as PatientAisId, writing into patient/vxpatientuid.
                XmlNode existing = Element.SelectSingleNode("patient/vxpatientuid");
                if (existing == null)
                {
                    XmlNode pat = Element.SelectSingleNode("patient");
                    if (pat == null)
                    {
                        pat = Element.AppendChild(Element.OwnerDocument.CreateElement("patient"));
                    }

                    existing = pat.AppendChild(Element.OwnerDocument.CreateElement("vxpatientuid"));
                }

                if (value == null)
                {
                    if (existing != null)
                    {
                        existing.ParentNode.RemoveChild(existing);
                    }
                }
                else
                {
                    existing.InnerText = value;
                }
            }
        }

        /// <summary>
        /// Identity is AppointmentUid alone, so two wrappers over different XML with the same uid
        /// are equal; GetHashCode uses the same value to keep hashed collections consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool res = false;
            if (obj is AppointmentRequest)
            {
                AppointmentRequest r = ((AppointmentRequest) obj);
                res = AppointmentUid.Equals(r.AppointmentUid);
            }

            return res;
        }

        /// <summary>
        /// Fills in calendar, time and physician data from appointment using given calendar set. Other data received from eservices earlier stays intact
        /// </summary>
        /// <param name="appointment"></param>
        /// <param name="calendars"></param>
        public void FromAnonymousAppointment(Appointment appointment, Calendar[] calendars)
        {
            // Overwrites the eservices calendar id, AIS appointment id, date and times from the
            // appointment; other request data such as patient fields is left as it was.
            EServicesCalendarId = appointment.CalendarId.ToString();
            AppointmentIdAis = appointment.Id.ToString();

            Date = appointment.Date;

            // TimeSpan custom format producing the hhmmss text that BeginTime and EndTime parse
            // back, e.g. 9:30 becomes "093000".
            Time = appointment.BeginTime.ToString("hhmmss");
            Until = appointment.EndTime.ToString("hhmmss");

            // Physician fields are only replaced when the appointment's calendar is in the given
            // set and is a User resource; otherwise any existing physician values stay.
            Calendar c = Array.Find(calendars, e => appointment.CalendarId.Equals(e.Id));
            if (c != null && c.ResourceType == ResourceType.User)
            {
                Physician = c.Name;
                PhysicianIdentifierId = c.OwnerAisId;
            }
        }

        public override int GetHashCode()
        {
            return AppointmentUid.GetHashCode();
        }

        /// <summary>
        /// Try best conversion to Appointment object. Does not need to have Patient records, ignores them if not present.
        /// A patient is created from patient data only when the AIS patient id is known.
        /// The original request element is attached to the appointment.
        /// </summary>
        public Appointment ToAppointment(GlobalActivityDef[] activities)
        {
            // Returns null when no valid calendarid Guid is present; otherwise builds a
            // one-patient Appointment from the XML.
            Appointment apt = null;
            if (EbookingCalendarId.HasValue)
            {
                AppointmentFace color = AppointmentFace.White;
                // The loop does not stop at a match, so when several activities match the last
                // one's colour wins; with no match or no activities the colour stays White.
                if (activities != null)
                {
                    foreach (GlobalActivityDef a in activities)
                    {
                        if (a.ID == EsActivityIdHelper.GetActivityGuid(AppointmentTypeID))
                        {
                            color = a.Color;
                        }
                    }
                }

                apt = new Appointment();

                apt.BeginTime = BeginTime;
                apt.Activity = AppointmentType;
                apt.CalendarId = EbookingCalendarId.Value;
                apt.Color = color;
                apt.Date = Date;
                // Duration in whole minutes from the two parsed times, truncated by the cast, e.g.
                // 093000 to 101500 gives 45.
                apt.Duration = (int) (EndTime.Subtract(BeginTime)).TotalMinutes;
                apt.EndTime = EndTime;
                Guid apId;
                // Keeps the AIS id when it parses to a non-empty Guid; a missing, unparseable or
                // all-zero id gets a fresh random Guid, so repeated calls give different ids for
                // such requests.
                if (AppointmentIdAis != null && Guid.TryParse(AppointmentIdAis, out apId))
                {
                    // Specific case when Empty is not allowed
                    if (!Guid.Empty.Equals(apId))
                    {
                        apt.Id = apId;
                    }
                    else
                    {
                        apt.Id = Guid.NewGuid();
                    }
                }
                else
                {
                    apt.Id = Guid.NewGuid();
                }

                apt.Label = FullPatientName;
                apt.MaxPatientNum = 1;

                // Appointmentstatus is already lowercased, so these comparisons match any input
                // casing; every other status, including a missing one, gives a
                // non-pre-appointment.
                if (Appointmentstatus == "requested" || Appointmentstatus == "adjusted_requested")
                {
                    apt.PreAppointment = true;
                }
                else
                {
                    apt.PreAppointment = false;
                }

                // Marks the appointment as already synchronized and sourced from EBooking.
                apt.WebSynchronized = true;
                apt.Source = AppointmentSource.EBooking;

                // assume better AIS patient id known
                if (!string.IsNullOrEmpty(PatientAisId))
                {
                    Patient pat = new Patient();
                    // Keeps only the last underscore segment of the full AIS id; see toShortAisId.
                    pat.PatientAisId = toShortAisId(PatientAisId);
                    DateTime d;
                    // An absent or malformed birth date leaves Birthday unset instead of failing
                    // the conversion.
                    if (DateTime.TryParseExact(DayofbirthRaw, "yyyyMMdd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out d))
                    {
                        pat.Birthday = d;
                    }

                    pat.ForeName = Firstname;
                    pat.SureName = Lastname;

                    if (!string.IsNullOrWhiteSpace(PatientTitle))
                    {
                        pat.DegreePref = new string[] {PatientTitle};
                    }

                    // Each contact is added only when its text is non-blank, so the Contacts list
                    // may stay null when none are present.
                    AddContactIfPresent(pat, ContactType.PersonalEmail, Emailaddress);
                    AddContactIfPresent(pat, ContactType.PersonalMobile, Mobilenumber);
                    AddContactIfPresent(pat, ContactType.HomePhone, Phonenumber);

                    apt.Patients.Add(pat);
                    pat.Name = FullPatientName;
                }

                // Note text comes from the embedded XSL transform of this element and is null when
                // that resource cannot be found.
                apt.Note = GenerateNote();

                // Attaches this wrapper's live XML element to the appointment.
                apt.EsAppointmentRequest = Element;
            }

            return apt;
        }

        /// <summary>
        /// Converts to DB extension XML
        /// </summary>
        /// <returns></returns>
        public string ToDbXml()
        {
            // Serializes the children of Element inside a new appointment root; WriteContentTo
            // writes child nodes only, so attributes on the current element are not carried into
            // the stored text.
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings wrSets = new XmlWriterSettings();
            // With the declaration omitted, WriteStartDocument adds no XML header to the text,
            // which the string constructor can load back.
            wrSets.OmitXmlDeclaration = true;
            wrSets.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(sb, wrSets))
            {
                w.WriteStartDocument();
                w.WriteStartElement("appointment");
                Element.WriteContentTo(w);
                w.WriteEndElement();
                w.WriteEndDocument();

                w.Flush();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pipe-separated dump of the identifying fields, with empty slots where values are null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("AppointmentRequest|{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", EServicesCalendarId,
                AppointmentIdAis, DateRaw, Time, Until, PatientAisId, Vxpatientuid, AppointmentUid);
        }

        /// <summary>
        /// Loads the text into a new XmlDocument and returns its root element, which keeps the
        /// document reachable through OwnerDocument.
        /// </summary>
        private static XmlElement string2Xml(string dbXml)
        {
            XmlElement res;
            using (StringReader sr = new StringReader(dbXml))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referenced from the text are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(sr);
                res = doc.DocumentElement;
            }

            return res;
        }

        /// <summary>
        /// Returns the text after the last underscore, e.g. "a_b_c" gives "c"; text without an
        /// underscore is returned whole and null or empty input gives an empty string.
        /// </summary>
        private static string toShortAisId(string aisId)
        {
            string shortAis = string.Empty;
            if (!string.IsNullOrEmpty(aisId))
            {
                string[] parts = aisId.Split('_');
                shortAis = parts[parts.Length - 1];
            }

            return shortAis;
        }

        private void AddContactIfPresent(Patient pat, ContactType contactType, string contactValue)
        {
            if (!string.IsNullOrWhiteSpace(contactValue))
            {
                // Creates the contact list lazily on the first non-blank value.
                if (pat.Contacts == null)
                {
                    pat.Contacts = new List<Contact>();
                }

                pat.Contacts.Add(new Contact(contactType, contactValue));
            }
        }

        /// <summary>
        /// Generates note from appointment in xml
        /// </summary>
        /// <returns></returns>
        private string GenerateNote()
        {
            // Loads the embedded stylesheet on every call and transforms the request element into
            // plain text; a missing resource stream yields null rather than an exception.
            string res = null;
            XslCompiledTransform xsl = new XslCompiledTransform();
            using (Stream cap =
                Assembly.GetExecutingAssembly().GetManifestResourceStream("EbookingContract.ESERVICES.EsAppointment2note.xsl"))
            {
                if (cap != null)
                {
                    xsl.Load(XmlReader.Create(cap));
                    StringWriter sw = new StringWriter();
                    xsl.Transform(Element, null, sw);

                    res = sw.ToString();
                }
            }

            return res;
        }
    }
}
