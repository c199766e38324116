/*
 * Wraps one appointment request received from ClickDoc as an XML element. Its properties read
 * fields on demand by querying child nodes with XPath, and each returns null, empty, false or a
 * minimum value when the element or node is missing. Nothing is cached: every property read
 * queries Element again, and derived properties such as BeginTime, FullPatientName and
 * BirthdayText build on the raw text properties. ToAppointment combines these values with a list
 * of activity definitions into an Appointment with color, times, label, patient and note.
 * ToClickDocHoliday turns requests whose note carries the holiday prefix into a ClickDocHoliday,
 * and both return null when local_agenda_id is missing or not a Guid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using cz.valvivex.com.EBooking;
using EbookingContract.ClickDoc;

namespace EBooking.ClickDoc
{
    /// <summary>
    ///     Requests from ClickDoc to make new calendars
    ///     MAPS: EContract.AppointmentRequest
    /// </summary>
    public class ClickDocAppointmentRequest : ClickDocAppointmentBase
    {
        /// <summary>
        /// Parses the XML text into its root element first, so malformed text makes string2Xml
        /// throw before the base constructor runs.
        /// </summary>
        public ClickDocAppointmentRequest(string dbXml) : base(string2Xml(dbXml))
        {
        }

        public ClickDocAppointmentRequest(XmlElement el) : base(el)
        {
        }

        /// <summary>
        /// Reads "type" as an AppointmentDataType name or number. A missing node gives
        /// GeneralAppointment, but present text that does not parse makes TryParse overwrite
        /// appOrig with the enum's zero value.
        /// </summary>
        public AppointmentDataType AppDataType
        {
            get
            {
                var appOrig = AppointmentDataType.GeneralAppointment;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("type");
                    if (xmlNode != null)
                        Enum.TryParse(xmlNode.InnerText, out appOrig);
                }

                return appOrig;
            }
        }

        /// <summary>
        /// Nullable subject text. ToAppointment uses it to confirm the matched activity and as the
        /// label fallback.
        /// </summary>
        public string AppointmentSubject
        {
            get
            {
                string sub = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("subject");
                    if (xmlNode != null)
                        sub = xmlNode.InnerText;
                }

                return sub;
            }
        }

        /// <summary>
        /// Constant text that does not depend on the XML.
        /// </summary>
        public string AppointmentType
        {
            get { return "CLICKDOC - kontrola"; }
        }

        /// <summary>
        /// A missing "approval" node gives None. Present text that does not parse makes TryParse
        /// overwrite appro with the enum's zero value.
        /// </summary>
        public ApprovalStatus ApprovalStatus
        {
            get
            {
                var appro = ApprovalStatus.None;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("approval");
                    if (xmlNode != null)
                        Enum.TryParse(xmlNode.InnerText, out appro);
                }

                return appro;
            }
        }

        /// <summary>
        /// Keeps only the calendar date of start_time's local clock time; the offset is dropped,
        /// not converted. If the text does not parse, TryParse yields a default DateTimeOffset, so
        /// the result is the date of DateTime.MinValue.
        /// </summary>
        public DateTime BeginDate
        {
            get
            {
                var dt = DateTime.MinValue;
                var beginDT = StartTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(beginDT))
                {
                    DateTimeOffset beginDate;
                    //2016-04-21T12:00:00+02:00
                    DateTimeOffset.TryParse(beginDT, CultureInfo.InvariantCulture, DateTimeStyles.None, out beginDate);
                    dt = beginDate.DateTime.Date;
                }

                return dt;
            }
        }

        /// <summary>
        /// Same parse as BeginDate, but returns the time of day. For example, "T12:00:00+02:00"
        /// gives 12:00 even though that is 10:00 UTC. A blank or missing start_time gives
        /// TimeSpan.MinValue, which ToAppointment treats as unknown, while unparsable text gives
        /// TimeSpan.Zero.
        /// </summary>
        public TimeSpan BeginTime
        {
            get
            {
                var ts = TimeSpan.MinValue;
                var beginDT = StartTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(beginDT))
                {
                    DateTimeOffset beginDate;
                    //2016-04-21T12:00:00+02:00
                    DateTimeOffset.TryParse(beginDT, CultureInfo.InvariantCulture, DateTimeStyles.None, out beginDate);
                    ts = beginDate.DateTime.TimeOfDay;
                }

                return ts;
            }
        }


        /// <summary>
        /// Prefers the nested raw_origin_data/patient/birthday node and falls back to a top-level
        /// birthday node. FirstName and LastName follow the same order.
        /// </summary>
        public string BirthdayFromClickDoc
        {
            get
            {
                string pBirthday = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/patient/birthday");
                    if (xmlNode != null)
                    {
                        pBirthday = xmlNode.InnerText;
                    }
                    else
                    {
                        xmlNode = Element.SelectSingleNode("birthday");
                        if (xmlNode != null)
                            pBirthday = xmlNode.InnerText;
                    }
                }

                return pBirthday;
            }
        }

        /// <summary>
        /// Reformats a yyyy-MM-dd birthday as dd.MM.yyyy. Any other format, or missing text, gives
        /// null.
        /// </summary>
        public string BirthdayText
        {
            get
            {
                string btText = null;
                DateTime bt;
                if (!string.IsNullOrWhiteSpace(BirthdayFromClickDoc))
                    if (DateTime.TryParseExact(BirthdayFromClickDoc, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out bt))
                        btText = bt.ToString("dd.MM.yyyy");

                return btText;
            }
        }

        /// <summary>
        ///     MAP: EBCalendarIDAis
        /// </summary>
        public Guid? CalendarIdAis
        {
            // Null unless local_agenda_id parses as a Guid. ToAppointment and ToClickDocHoliday
            // both return null without this value.
            get
            {
                Guid? calIdAis = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("local_agenda_id");
                    Guid aisGuid;
                    if (xmlNode != null && Guid.TryParse(xmlNode.InnerText, out aisGuid))
                        calIdAis = aisGuid;
                }

                return calIdAis;
            }
        }

        public string CalendarIdAisFromClickDoc
        {
            // Returns the raw text of the same node even when it is not a Guid, so ToString can
            // show what arrived.
            get
            {
                string calIdAis = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("local_agenda_id");
                    if (xmlNode != null)
                        calIdAis = xmlNode.InnerText;
                }

                return calIdAis;
            }
        }

        /// <summary>
        ///     MAP: RemoteAgendaId
        /// </summary>
        public string CalendarIdClickDoc
        {
            // Raw remote_agenda_id text, not validated.
            get
            {
                string calIdCD = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("remote_agenda_id");
                    if (xmlNode != null)
                        calIdCD = xmlNode.InnerText;
                }

                return calIdCD;
            }
        }

        public DateTime Date
        {
            // Unlike BeginDate, keeps the full local clock time of the "date" node rather than
            // only its date part. Both a missing node and unparsable text give DateTime.MinValue.
            get
            {
                var dt = DateTime.MinValue;
                var beginDT = DateFromClickDoc;
                if (!string.IsNullOrWhiteSpace(beginDT))
                {
                    DateTimeOffset beginDate;
                    DateTimeOffset.TryParse(beginDT, CultureInfo.InvariantCulture, DateTimeStyles.None, out beginDate);
                    dt = beginDate.DateTime;
                }

                return dt;
            }
        }

        public string DateFromClickDoc
        {
            get
            {
                string date = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("date");
                    if (xmlNode != null)
                        date = xmlNode.InnerText;
                }

                return date;
            }
        }

        public bool Deleted
        {
            // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws FormatException on
            // other text. A malformed deleted node therefore makes this property and
            // ToClickDocHoliday throw.
            get
            {
                var delet = false;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("deleted");
                    if (xmlNode != null)
                        delet = XmlConvert.ToBoolean(xmlNode.InnerText);
                }

                return delet;
            }
        }
        
        public string EmailAddress
        {
            // Email, gsm and phone are read only from raw_origin_data, with no top-level fallback,
            // unlike the name fields.
            get
            {
                string email = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/email");
                    if (xmlNode != null)
                        email = xmlNode.InnerText;
                }

                return email;
            }
        }

        public DateTime EndDate
        {
            // Same parsing rules as BeginDate, applied to end_time.
            get
            {
                var dt = DateTime.MinValue;
                var endDT = EndTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(endDT))
                {
                    DateTimeOffset endDate;
                    //2016-04-21T12:00:00+02:00
                    DateTimeOffset.TryParse(endDT, CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate);
                    dt = endDate.DateTime.Date;
                }

                return dt;
            }
        }

        public TimeSpan EndTime
        {
            // Uses Parse rather than TryParse, so unparsable end_time throws FormatException
            // instead of giving a default. A blank or missing value gives TimeSpan.MinValue.
            get
            {
                var ts = TimeSpan.MinValue;
                if (!string.IsNullOrWhiteSpace(EndTimeFromClickDoc))
                    ts = DateTimeOffset.Parse(EndTimeFromClickDoc, CultureInfo.InvariantCulture).DateTime.TimeOfDay;

                return ts;
            }
        }

        public string EndTimeFromClickDoc
        {
            get
            {
                string end = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("end_time");
                    if (xmlNode != null)
                        end = xmlNode.InnerText;
                }

                return end;
            }
        }

        public string FirstName
        {
            get
            {
                string pFirstName = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/patient/first_name");
                    if (xmlNode != null)
                    {
                        pFirstName = xmlNode.InnerText;
                    }
                    else
                    {
                        xmlNode = Element.SelectSingleNode("first_name");
                        if (xmlNode != null)
                            pFirstName = xmlNode.InnerText;
                    }
                }

                return pFirstName;
            }
        }

        public string FullPatientName
        {
            // Joins LastName then FirstName with one space and skips blank parts. For example,
            // last "A" and first "B" give "A B", first "B" alone gives "B", and neither gives an
            // empty string, never null.
            get
            {
                var sb = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(LastName))
                    sb.Append(LastName);
                if (!string.IsNullOrWhiteSpace(FirstName))
                {
                    if (sb.Length > 0)
                        sb.Append(" ");
                    sb.Append(FirstName);
                }

                return sb.ToString();
            }
        }

        public string LabelBackgroundColor
        {
            // Raw ClickDoc color text, passed to AppointmentTypeFaceConverter in ToAppointment
            // when no matching activity is found.
            get
            {
                string labelBackgroundColor = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("label_background_color");
                    if (xmlNode != null)
                        labelBackgroundColor = xmlNode.InnerText;
                }

                return labelBackgroundColor;
            }
        }

        /// <summary>
        /// MAP: EBAppCategoryIDAis
        /// </summary>
        public string LabelIdAis
        {
            // ToAppointment compares this as a string with each activity ID's ToString(), so the
            // text must match that format exactly.
            get
            {
                string labIdAis = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("local_label_id");
                    if (xmlNode != null)
                        labIdAis = xmlNode.InnerText;
                }

                return labIdAis;
            }
        }

        /// <summary>
        /// MAP: RemoteLabelId
        /// </summary>
        public string LabelIdClickDoc
        {
            get
            {
                string labIdCD = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("remote_label_id");
                    if (xmlNode != null)
                        labIdCD = xmlNode.InnerText;
                }

                return labIdCD;
            }
        }

        public string LastName
        {
            get
            {
                string pLastName = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/patient/last_name");
                    if (xmlNode != null)
                    {
                        pLastName = xmlNode.InnerText;
                    }
                    else
                    {
                        xmlNode = Element.SelectSingleNode("last_name");
                        if (xmlNode != null)
                            pLastName = xmlNode.InnerText;
                    }
                }

                return pLastName;
            }
        }

        public string MobileNumber
        {
            get
            {
                string tel = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/gsm");
                    if (xmlNode != null)
                        tel = xmlNode.InnerText;
                }

                return tel;
            }
        }

        public string NoteClickDoc
        {
            // Returns string.Empty, not null, when the note is missing or empty. This lets
            // ToClickDocHoliday call StartsWith directly.
            get
            {
                var poznamka = string.Empty;
                if(Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("note");
                    if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
                        poznamka = xmlNode.InnerText;
                }

                return poznamka;
            }
        }

        public string PatientIdAis
        {
            // ToAppointment attaches a Patient only when this text is non-empty.
            get
            {
                string patiencIdAis = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("local_person_id");
                    if (xmlNode != null)
                        patiencIdAis = xmlNode.InnerText;
                }

                return patiencIdAis;
            }
        }

        public string PhoneNumber
        {
            get
            {
                string tel = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/phone");
                    if (xmlNode != null)
                        tel = xmlNode.InnerText;
                }

                return tel;
            }
        }

        public string Rc
        {
            // Raw nationality_insurance_number text, appended to the note after "rc:" when patient
            // info is generated.
            get
            {
                string rc = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/nationality_insurance_number");
                    if (xmlNode != null)
                        rc = xmlNode.InnerText;
                }

                return rc;
            }
        }

        public bool SendSMSReminder
        {
            // Follows the same XmlConvert.ToBoolean rules as Deleted, and a missing node gives
            // false.
            get
            {
                bool noSMS = false;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/send_reminder_sms");
                    if (xmlNode != null)
                        noSMS = XmlConvert.ToBoolean(xmlNode.InnerText);
                }

                return noSMS;
            }
        }

        public bool FirstVisit
        {
            // Only the exact text "1" counts as a first visit, so "true" or " 1" give false.
            get
            {
                var fv = false;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("raw_origin_data/first_visit");
                    if (xmlNode != null)
                        fv = xmlNode.InnerText.Equals("1");
                }

                return fv;
            }
        }

        public string StartTimeFromClickDoc
        {
            // Raw start_time text shared by BeginDate and BeginTime.
            get
            {
                string start = null;
                if (Element != null)
                {
                    var xmlNode = Element.SelectSingleNode("start_time");
                    if (xmlNode != null)
                        start = xmlNode.InnerText;
                }

                return start;
            }
        }

        /// <summary>
        /// MAPPINGS for fields are in AISControl\Infra\ebooking.mappings
        /// </summary>
        /// <param name="clickDocActivities">ClickDoc activities/appoitment types for creating Appointment with the right color</param>
        /// <param name="source">Source of the request, mostly From - Clickdoc for the ClickDoc transactions, else origin for VALVIVEX</param>
        /// <returns>null if Calendar is not set and Appoitnemnt can't be done due to this</returns>
        public Appointment ToAppointment(ClickDocActivityDef[] clickDocActivities, AppointmentSource source)
        {
            // Stays null, and null is returned, when CalendarIdAis is missing or not a Guid.
            // Everything below runs only for a valid calendar.
            Appointment app = null;
            if (CalendarIdAis != null)
            {
                app = new Appointment();

                // lets find what Label exactly it is by the AppointmemntTypeID
                var activ  = "";
                var appFace = AppointmentFace.Face0;
                // Takes the first enabled activity whose ID text equals LabelIdAis. Later
                // duplicates are ignored, and no match gives null.
                var activGlob = clickDocActivities
                    .Where(itm => itm.IsEnabled && (itm.ID.ToString() == LabelIdAis))
                    .Select(itm => itm.GlobalActivity)
                    .FirstOrDefault();

                // check if Activity specified in ClickDoc is the same as the one in Activity specified by ID
                if (activGlob != null && AppointmentSubject != null && activGlob.Label.Trim().Equals(AppointmentSubject.Trim()))
                {
                    activ = activGlob.Label;
                    appFace = activGlob.Color;
                }
                else
                {
                    // if activity is missing or not equal, use converter from ClickDoc label color 
                    var appConv = new AppointmentTypeFaceConverter();
                    // If the converter returns null, appFace keeps Face0.
                    var colorFace = appConv.GetEBAppColorByClickDocColor(LabelBackgroundColor);
                    if (colorFace != null)
                        appFace = (AppointmentFace)colorFace;
                }

                // activ is non-empty only after an activity match. Otherwise Activity takes the
                // subject, or stays unset when there is no subject.
                if (string.IsNullOrEmpty(activ))
                {
                    if (AppointmentSubject != null)
                        app.Activity = AppointmentSubject;
                }
                else
                {
                    app.Activity = activ;
                }

                // The cast cannot fail, because the surrounding if already checked CalendarIdAis
                // for null.
                app.CalendarId = (Guid) CalendarIdAis;
                app.Color = appFace;
                app.BeginTime = BeginTime;
                app.Date = Date;
                // Duration in minutes is set only when both times are known; for example, begin
                // 12:00 and end 12:45 give 45. Each read of EndTime or BeginTime parses the XML
                // again.
                if (EndTime != TimeSpan.MinValue && BeginTime != TimeSpan.MinValue)
                    app.Duration = (int) (EndTime.Subtract(BeginTime)).TotalMinutes;
                app.EndTime = EndTime;
                Guid guid;
                // Reuses the inherited AppointmentIdAis when it is a non-empty Guid. Otherwise a
                // new Guid is made on every call, so two conversions of the same request get
                // different Ids.
                if (AppointmentIdAis != null && Guid.TryParse(AppointmentIdAis, out guid) && !Guid.Empty.Equals(guid))
                    app.Id = guid;
                else
                    app.Id = Guid.NewGuid();
                app.Label = string.Empty;
                // General appointments get MaxPatientNum 0 and show the patient name if any, else
                // the subject. Other types get MaxPatientNum 1 and show the name, which may be an
                // empty string.
                if (AppDataType == AppointmentDataType.GeneralAppointment)
                {
                    app.MaxPatientNum = 0;
                    app.Label = AppointmentSubject;
                    if (!string.IsNullOrWhiteSpace(FullPatientName))
                        app.Label = FullPatientName;
                }
                else
                {
                    app.MaxPatientNum = 1;
                    app.Label = FullPatientName;
                }

                // Only Cekajici and Zamitnuto mark a pre-appointment. Every other status,
                // including None, gives false.
                switch (ApprovalStatus)
                {
                    case ApprovalStatus.Cekajici:
                    case ApprovalStatus.Zamitnuto:
                        app.PreAppointment = true;
                        break;
                    default:
                        app.PreAppointment = false;
                        break;
                }

                app.WebSynchronized = true;
                app.Source = source;

                // notes will be added to the Appointment. 

                // Create correspondent patient only if there is any PatientIdAis, else no patient is needed
                if (!string.IsNullOrEmpty(PatientIdAis))
                {
                    var patient = new Patient();
                    patient.PatientAisId = PatientIdAis;

                    DateTime birthDT;
                    // Birthday is set only when the text is exactly yyyy-MM-dd; otherwise the
                    // Patient keeps its default.
                    if (BirthdayFromClickDoc != null)
                        if (DateTime.TryParseExact(BirthdayFromClickDoc, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out birthDT))
                            patient.Birthday = birthDT;

                    patient.ForeName = FirstName;
                    patient.SureName = LastName;
                    patient.Name = FullPatientName;
                    // Each non-empty contact is added in the order email, mobile, phone.
                    // AddContactIfPresent creates the Contacts list on first use.
                    if (!string.IsNullOrEmpty(EmailAddress)) AddContactIfPresent(patient, ContactType.PersonalEmail, EmailAddress);
                    if (!string.IsNullOrEmpty(MobileNumber)) AddContactIfPresent(patient, ContactType.PersonalMobile, MobileNumber);
                    if (!string.IsNullOrEmpty(PhoneNumber)) AddContactIfPresent(patient, ContactType.HomePhone, PhoneNumber);

                    app.Patients.Add(patient);
                }

                // Ordination for ALL sources except ClickDoc for VALVIVEX patients / appointments is because origin data are in NOTE and not in GUI
                var generatePatientInfo = source == AppointmentSource.Ordination;
                // Patient details go into the note only for AppointmentSource.Ordination. For
                // other sources the note holds just the user note, the first-visit sentence and
                // the contact reason.
                app.Note = GenerateNote(generatePatientInfo);

                // The XML element itself is attached to the appointment.
                app.ClickDocAppointmentRequest = Element;
            }

            return app;
        }

        public ClickDocHoliday ToClickDocHoliday()
        {
            ClickDocHoliday holiday = null;

            // A request counts as a holiday only when its note starts with the holiday prefix and
            // its calendar Guid is valid.
            var cdHolidayNote = NoteClickDoc.StartsWith(ClickDocHoliday.ClickDocHoliday_NotePrefix());
            if (cdHolidayNote && CalendarIdAis != null)
            {
                holiday = new ClickDocHoliday();
                Guid guid;
                // Same Id rule as ToAppointment: reuse a non-empty AppointmentIdAis, otherwise
                // make a new Guid.
                if (AppointmentIdAis != null && Guid.TryParse(AppointmentIdAis, out guid) && !Guid.Empty.Equals(guid))
                    holiday.Id = guid;
                else
                    holiday.Id = Guid.NewGuid();

                holiday.ClickDocId = AppointmentIdClickDoc;
                holiday.CalendarId = (Guid) CalendarIdAis;
                // Times and dates are taken separately from start_time and end_time. EndTime
                // throws if end_time does not parse, even though EndDate would not.
                holiday.BeginTime = BeginTime;
                holiday.EndTime = EndTime;
                holiday.BeginDate = BeginDate;
                holiday.EndDate = EndDate;
                // Canceled mirrors the deleted flag, so a malformed deleted node throws here.
                holiday.Canceled = Deleted;
            }

            return holiday;
        }

        public override string ToString()
        {
            // Joins the class name, raw local calendar id, ClickDoc calendar id, local appointment
            // id and ClickDoc appointment id with "|". A null value appears as an empty segment.
            return string.Format("ClickDocAppointmentRequest|{0}|{1}|{2}|{3}",
                CalendarIdAisFromClickDoc, CalendarIdClickDoc,
                AppointmentIdAis, AppointmentIdClickDoc);
        }

        #region Internals

        /// <summary>
        ///     Little trick for transforming XmlData represented by a string into XmlElement
        /// </summary>
        /// <param name="dbXml"></param>
        /// <returns></returns>
        private static XmlElement string2Xml(string dbXml)
        {
            // Load throws XmlException on malformed text, and a null dbXml makes the StringReader
            // constructor throw ArgumentNullException.
            XmlElement xclinic;
            using (var rdr = new StringReader(dbXml))
            {
                var dbDocument = new XmlDocument();
                dbDocument.XmlResolver = null; // safe XML parsing
                dbDocument.Load(rdr);
                xclinic = dbDocument.DocumentElement;
            }

            return xclinic;
        }

        private void AddContactIfPresent(Patient pat, ContactType contactType, string contactValue)
        {
            // Adds the contact without checking its value, relying on the callers in ToAppointment
            // to skip empty ones.
            if (pat.Contacts == null)
                pat.Contacts = new List<Contact>();
            pat.Contacts.Add(new Contact(contactType, contactValue));
        }

        private string GenerateNote(bool generatePatientInfo)
        {
            // Builds the note in a fixed order: user note, first-visit sentence, contact reason,
            // then, if requested, a patient block with name, birthday, email, mobile, phone and
            // rc, each on its own line.
            string note = null;

            // append note from user
            var poznamka = string.Empty;
            var xmlNode = Element.SelectSingleNode("note");
            if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
                poznamka = xmlNode.InnerText;

            // nova navsteva
            if (FirstVisit && !poznamka.Contains("Toto je moje první návštěva."))
                poznamka += (poznamka.Length == 0 ? "" : "\n") + "Toto je moje první návštěva.";

            // duvod kontaktu
            xmlNode = Element.SelectSingleNode("raw_origin_data/reason_for_contact");
            // The contact reason is added only if the note does not already contain its "Důvod
            // kontaktu: " prefix, so a note that already carries it gets no second copy. The
            // first-visit sentence above follows the same rule.
            if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
                if (!poznamka.Contains("Důvod kontaktu: "))
                    poznamka += (poznamka.Length == 0 ? "" : "\n") + "Důvod kontaktu: " + xmlNode.InnerText;
            // After this line note is never null, because null plus a string gives that string.
            // That is why note.Length below can be read directly.
            note += poznamka;

            // addd patient info only for appoitnemtn created in Ordination 
            if (!generatePatientInfo) return note;

            // Writes LastName, one space, then FirstName even when either is null. For example, a
            // last name "A" alone gives "PACIENT: A " with a trailing space.
            note += (note.Length == 0 ? "" : "\n") + "PACIENT: " + LastName + " " + FirstName;
            // The birthday is appended in dd.MM.yyyy form only when the source text is yyyy-MM-dd.
            if (!string.IsNullOrEmpty(BirthdayText))
                note += " (narozen " + BirthdayText + ")";
            var email = string.Empty;
            xmlNode = Element.SelectSingleNode("raw_origin_data/email");
            // Email, mobile and phone are read again from the same raw_origin_data nodes as the
            // properties. Each goes on a new line only when non-empty.
            if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
            {
                email = xmlNode.InnerText;
                note += "\nemail: " + email;
            }

            var mob = string.Empty;
            xmlNode = Element.SelectSingleNode("raw_origin_data/gsm");
            if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
            {
                mob = xmlNode.InnerText;
                note += "\nmobil: " + mob;
            }

            var phone = string.Empty;
            xmlNode = Element.SelectSingleNode("raw_origin_data/phone");
            if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
            {
                phone = xmlNode.InnerText;
                note += "\ntelefon: " + phone;
            }

            // rc comes last, after the contact lines, and is skipped when empty.
            if (!string.IsNullOrEmpty(Rc))
                note += "\nrc: " + Rc;

            return note;
        }

        #endregion
    }
}
