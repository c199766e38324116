/*
 * Wraps one normalized ClickDoc appointment XML element and reads every field on demand through
 * XPath lookups on Element, so each property reflects the element's current content instead of a
 * cached value. The base class builds that element from raw ClickDoc data. The constructor then
 * writes the AIS calendar id into it, and the AIS-side setters for label, patient and appointment
 * id write back into the same element. ToAppointment combines the parsed times, identifiers,
 * activity match, patient data and a generated note into an Appointment, and returns null when no
 * AIS calendar id is present. Most getters return null, false or a Min value when Element or the
 * child node is missing.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace EBooking.ClickDoc
{
    /* Entita pro zapouzdreni dat ze zdroje dat ClickDoc */

    /// <summary>
    /// Informa about appointment for calendar
    /// </summary>
    public class ClickDocAgendaAppointment : ClickDocAgendaAppointmentBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="calendarIdAis">Calendar ID from AIS</param>
        /// <param name="el">AppointmentInfo</param>
        public ClickDocAgendaAppointment(Guid? calendarIdAis, XmlElement el) : base(el)
        {
            // This runs after the base constructor has replaced el with its normalized copy, so
            // the id is written into that copy. A null id removes the local_agenda_id node, which
            // later makes ToAppointment return null. The setter reads Element without a null
            // check, so el must not be null.
            CalendarIdAis = calendarIdAis;
        }

        /// <summary>
        /// Specific Datatype for Appointment (patient or general)
        /// </summary>
        public AppointmentDataType AppDataType
        {
            get
            {
                AppointmentDataType appDataType = AppointmentDataType.GeneralAppointment;
                if (Element != null)
                {
                    // The base transform always writes type as the integer text of the enum, for
                    // example the value of GeneralAppointment when the source had no patient
                    // marker.
                    XmlNode node2 = Element.SelectSingleNode("type");
                    if (node2 != null)
                    {
                        // Enum.TryParse accepts both that numeric text and member names. On a
                        // failed parse it sets the out value to the enum's zero value, which
                        // replaces the GeneralAppointment preset.
                        Enum.TryParse(node2.InnerText, out appDataType);
                    }
                }
                return appDataType;
            }
        }

        /// <summary>
        /// Name of the appointment
        /// </summary>
        public string AppointmentSubject
        {
            get
            {
                string value = null;
                if (Element != null)
                {
                    // The base transform copies subject unchanged from the source. ToAppointment
                    // compares it, after trimming, with the matched activity label.
                    XmlNode node2 = Element.SelectSingleNode("subject");
                    if (node2 != null)
                    {
                        value = node2.InnerText;
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Approval status of appointment
        /// </summary>
        public ApprovalStatus ApprovalStatus
        {
            get
            {
                ApprovalStatus approval = ApprovalStatus.None;
                if (Element != null)
                {
                    XmlNode node2 = Element.SelectSingleNode("approval");
                    if (node2 != null)
                    {
                        // Approval text is copied verbatim from the source, and this overload
                        // matches member names case-sensitively or accepts numeric text. A failed
                        // parse stores the enum's zero value in approval instead of keeping the
                        // None preset.
                        Enum.TryParse(node2.InnerText, out approval);
                    }
                }
                return approval;
            }
        }

        /// <summary>
        /// Begining date ob this appointment.
        /// </summary>
        public DateTime BeginDate
        {
            get
            {
                DateTime result = DateTime.MinValue;
                string tempStr = StartTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(tempStr))
                {
                    // The start text has no offset, so the parsed value keeps the clock time as
                    // written, and Date is its calendar day. A failed parse leaves start at its
                    // default, whose Date equals DateTime.MinValue, so missing, blank and
                    // unparseable text all give MinValue.
                    DateTimeOffset.TryParse(tempStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset start);
                    result = start.Date;
                }
                return result;
            }
        }

        /// <summary>
        /// Begining time of this appointment.
        /// </summary>
        public TimeSpan BeginTime
        {
            get
            {
                TimeSpan result = TimeSpan.MinValue;
                string tempStr = StartTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(tempStr))
                {
                    DateTimeOffset.TryParse(tempStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset start);
                    // A start of 17:30 yields 17:30:00. Missing or blank text returns
                    // TimeSpan.MinValue. Unparseable text leaves start at its default and yields
                    // TimeSpan.Zero, which looks the same as a start at midnight.
                    result = start.DateTime.TimeOfDay;
                }
                return result;
            }
        }

        /// <summary>
        /// Birthday of patient which belongs to this appointment in "yyyy-MM-dd" format
        /// </summary>
        public string BirthdayFromClickDoc
        {
            get
            {
                string birthdayStr = null;
                if (Element != null)
                {
                    XmlNode node2 = Element.SelectSingleNode("birthday");
                    if (node2 != null)
                    {
                        // The raw text is returned unchecked. BirthdayText and ToAppointment
                        // accept it only when it is exactly yyyy-MM-dd.
                        birthdayStr = node2.InnerText;
                    }
                }
                return birthdayStr;
            }
        }

        /// <summary>
        /// Birthday of a patient in string format "dd.MM.yyyy"
        /// </summary>
        public string BirthdayText
        {
            get
            {
                string result = null;
                // Only exact yyyy-MM-dd text converts. For example, month 08 and day 12 come out
                // as 12.08 followed by the four-digit year, and any other format returns null
                // instead of throwing.
                if (!string.IsNullOrWhiteSpace(BirthdayFromClickDoc) && DateTime.TryParseExact(BirthdayFromClickDoc, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthday))
                {
                    result = birthday.ToString("dd.MM.yyyy");
                }
                return result;
            }
        }

        /// <summary>
        /// Calendar ID from AIS
        /// </summary>
        public Guid? CalendarIdAis
        {
            get
            {
                Guid? result = null;
                if (Element != null)
                {
                    XmlNode node = Element.SelectSingleNode("local_agenda_id");
                    // Text that is not a valid Guid reads as null, just like a missing node. The
                    // base transform creates this node empty, so the value is null until the
                    // setter writes one.
                    if (node != null && Guid.TryParse(node.InnerText, out Guid id))
                    {
                        result = id;
                    }
                }
                return result;
            }
            set
            {
                // The node is created on demand, so a value can be written again after an earlier
                // null assignment removed the node. Guid.ToString() writes the hyphenated form,
                // which the getter parses back.
                XmlElement node = (XmlElement)Element.SelectSingleNode("local_agenda_id");
                if (node == null)
                {
                    node = (XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement("local_agenda_id"));
                }

                if (value.HasValue)
                {
                    node.InnerText = value.Value.ToString();
                }
                else
                {
                    // A null value removes the node entirely, including one just appended above,
                    // so the getter then returns null.
                    Element.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Calendar ID from ClickDoc agenda
        /// </summary>
        public string CalendarIdClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // This is the ClickDoc-side agenda id, copied by the base transform from the
                    // source agenda_id child.
                    XmlNode node2 = Element.SelectSingleNode("remote_agenda_id");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// Date of appointment
        /// </summary>
        public DateTime Date
        {
            get
            {
                DateTime result = DateTime.MinValue;
                string tempStr = StartTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(tempStr))
                {
                    // This is the same computation as BeginDate. It reads start_time, not the
                    // separate date node that DateFromClickDoc exposes.
                    DateTimeOffset.TryParse(tempStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset start);
                    result = start.Date;
                }
                return result;
            }
        }

        /// <summary>
        /// Date of appointment in "yyyy-MM-dd" format
        /// </summary>
        public string DateFromClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // The base transform fills date with the part of start_time before the first
                    // space.
                    XmlNode node2 = Element.SelectSingleNode("date");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// If appointment is deleted
        /// </summary>
        public bool Deleted
        {
            get
            {
                bool result = false;
                if (Element != null)
                {
                    XmlNode node1 = Element.SelectSingleNode("deleted");
                    if (node1 != null)
                    {
                        // The base transform writes only true or false here. XmlConvert.ToBoolean
                        // also accepts 1 and 0, and any other text throws FormatException.
                        result = XmlConvert.ToBoolean(node1.InnerText);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Email address of patient which belongs to this appointment
        /// </summary>
        public string EmailAddress
        {
            get
            {
                string result = null;
                if (Element != null)
                {
                    // Contact fields are read from raw_origin_data, where the base transform
                    // groups them.
                    XmlNode node1 = Element.SelectSingleNode("raw_origin_data/email");
                    if (node1 != null)
                    {
                        result = node1.InnerText;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Ending date of this appointment.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                DateTime result = DateTime.MinValue;
                string tempStr = EndTimeFromClickDoc;
                if (!string.IsNullOrWhiteSpace(tempStr))
                {
                    // This mirrors BeginDate on end_time. Missing, blank and unparseable text all
                    // give MinValue.
                    DateTimeOffset.TryParse(tempStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset end);
                    result = end.Date;
                }
                return result;
            }
        }

        /// <summary>
        /// Ending time of this appointment.
        /// </summary>
        public TimeSpan EndTime
        {
            get
            {
                TimeSpan result = TimeSpan.MinValue;
                if (!string.IsNullOrWhiteSpace(EndTimeFromClickDoc))
                {
                    // Unlike BeginTime, this uses Parse, so unparseable end_time text throws
                    // FormatException. An end of 18:00 yields 18:00:00, and missing or blank text
                    // gives TimeSpan.MinValue.
                    result = (DateTimeOffset.Parse(EndTimeFromClickDoc, CultureInfo.InvariantCulture)).DateTime.TimeOfDay;
                }
                return result;
            }
        }

        /// <summary>
        /// Ending time of appoinntment in "yyyy-MM-dd HH:mm" format
        /// </summary>
        public string EndTimeFromClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    XmlNode node2 = Element.SelectSingleNode("end_time");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// First (given) name of patient which belongs to this appointment
        /// </summary>
        public string FirstName
        {
            get
            {
                string result = null;
                if (Element != null)
                {
                    XmlNode node1 = Element.SelectSingleNode("first_name");
                    if (node1 != null)
                    {
                        result = node1.InnerText;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Full name of patient which belongs to this appointment
        /// </summary>
        public string FullPatientName
        {
            get
            {
                // The name is built surname first. Last name A and first name B give "A B", either
                // one alone gives just that part, and both blank give an empty string, never null.
                var fullName = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(LastName))
                {
                    fullName.Append(LastName);
                }
                if (!string.IsNullOrWhiteSpace(FirstName))
                {
                    if (fullName.Length > 0)
                    {
                        fullName.Append(" ");
                    }
                    fullName.Append(FirstName);
                }
                return fullName.ToString();
            }
        }

        /// <summary>
        /// Label background color
        /// </summary>
        public string LabelBackgroundColor
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // ToAppointment passes this color text to AppointmentTypeFaceConverter when no
                    // enabled activity matches the subject.
                    XmlNode node2 = Element.SelectSingleNode("label_background_color");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// Label ID from AIS
        /// </summary>
        public string LabelIdAis
        {
            get
            {
                string value = null;
                if (Element != null)
                {
                    // The base transform creates local_label_id empty, so this reads an empty
                    // string until the setter assigns an id. ToAppointment compares it with the
                    // string form of each activity ID.
                    XmlNode node1 = Element.SelectSingleNode("local_label_id");
                    if (node1 != null)
                    {
                        value = node1.InnerText;
                    }
                }
                return value;
            }
            set
            {
                // A null value removes the node, and any other value overwrites its text or
                // appends a new node. Assigning null when the node is absent changes nothing.
                XmlNode node1 = Element.SelectSingleNode("local_label_id");
                if (node1 != null)
                {
                    if (value == null)
                    {
                        node1.ParentNode.RemoveChild(node1);
                    }
                    else
                    {
                        node1.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("local_label_id")).InnerText = value;
                }
            }
        }

        /// <summary>
        /// Label ID from ClickDoc agenda
        /// </summary>
        public string LabelIdClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // This is the ClickDoc-side label id, copied from the source label_id child.
                    XmlNode node2 = Element.SelectSingleNode("remote_label_id");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// Surname (last name) of patient which belongs to this appointment
        /// </summary>
        public string LastName
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    XmlNode node2 = Element.SelectSingleNode("last_name");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// Mobile number of patient which belongs to this appointment
        /// </summary>
        public string MobileNumber
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // The base transform copies the source gsm child here.
                    XmlNode node2 = Element.SelectSingleNode("raw_origin_data/gsm");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// NOTE(ClickDoc schedule request from patients field)
        /// </summary>
        public string NoteClickDoc
        {
            get
            {
                // This returns an empty string, never null, when the note is missing or empty.
                string Note = string.Empty;
                if (Element != null)
                {
                    XmlNode node2 = Element.SelectSingleNode("note");
                    if ((node2 != null) && !string.IsNullOrEmpty(node2.InnerText))
                    {
                        Note = node2.InnerText;
                    }
                }
                return Note;
            }
        }

        /// <summary>
        /// PatientID from AIS
        /// </summary>
        public string PatientIdAis
        {
            get
            {
                string value = null;
                if (Element != null)
                {
                    // The base transform creates local_person_id empty, so this stays empty until
                    // the setter runs. ToAppointment attaches a Patient only when the value is
                    // non-empty.
                    XmlNode node1 = Element.SelectSingleNode("local_person_id");
                    if (node1 != null)
                    {
                        value = node1.InnerText;
                    }
                }
                return value;
            }
            set
            {
                // This follows the same rules as the LabelIdAis setter: null removes the node,
                // other values overwrite or append it, and null on a missing node does nothing.
                XmlNode node1 = Element.SelectSingleNode("local_person_id");
                if (node1 != null)
                {
                    if (value == null)
                    {
                        node1.ParentNode.RemoveChild(node1);
                    }
                    else
                    {
                        node1.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("local_person_id")).InnerText = value;
                }
            }
        }

        /// <summary>
        /// PatientID from ClickDoc agenda
        /// </summary>
        public string PatientIdClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // This is the ClickDoc-side person id, copied from the source patient_id
                    // child.
                    XmlNode node2 = Element.SelectSingleNode("remote_person_id");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// Phone number of patient which belongs to this appointment
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                string result = null;
                if (Element != null)
                {
                    XmlNode node1 = Element.SelectSingleNode("raw_origin_data/phone");
                    if (node1 != null)
                    {
                        result = node1.InnerText;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Rodné číslo pacienta (Personal Identification Number of a Czech Citizen in format "YYMMDDNNNNN" where NNNNN is pure number) which belongs to this appointment
        /// </summary>
        public string Rc
        {
            get
            {
                string result = null;
                if (Element != null)
                {
                    // The text is returned as stored, with no check of its format or length.
                    XmlNode node1 = Element.SelectSingleNode("raw_origin_data/nationality_insurance_number");
                    if (node1 != null)
                    {
                        result = node1.InnerText;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Set to true, if a patient is to receive sms reminder
        /// </summary>
        public bool SendSMSReminder
        {
            get
            {
                var result = false;
                if (Element != null)
                {
                    XmlNode node1 = Element.SelectSingleNode("raw_origin_data/send_reminder_sms");
                    if (node1 != null)
                    {
                        // The text is copied raw from the source. XmlConvert.ToBoolean accepts 1,
                        // 0, true and false, and empty or any other text throws FormatException.
                        result = XmlConvert.ToBoolean(node1.InnerText);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Is first visit?
        /// </summary>
        public bool FirstVisit
        {
            get
            {
                bool first = false;
                if (Element != null)
                {
                    XmlNode node = Element.SelectSingleNode("raw_origin_data/first_visit");
                    if (node != null)
                    {
                        // Only the exact text 1 counts as true. Values such as true, or 1 with
                        // surrounding whitespace, read as false.
                        first = node.InnerText.Equals("1");
                    }
                }
                return first;
            }
        }

        /// <summary>
        /// Begining time of appoinntment in "yyyy-MM-dd HH:mm" format
        /// </summary>
        public string StartTimeFromClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // This raw text is what BeginDate, BeginTime and Date parse. The base
                    // transform copies it unchanged from the source start_time.
                    XmlNode node2 = Element.SelectSingleNode("start_time");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// Converts an entity object to an Appointment object from ClickDoc book interface
        /// </summary>
        /// <param name="clickDocActivities"></param>
        /// <param name="source"></param>
        /// <returns>Parsed Appointment or null if no calendar ID is set</returns>
        public Appointment ToAppointment(ClickDocActivityDef[] clickDocActivities, AppointmentSource source)
        {
            Appointment app;

            // Without an AIS calendar id the conversion stops and returns null, so the id must
            // come from the constructor or be set before this call.
            if (CalendarIdAis != null)
            {
                string activityActivitySubjectStr = "";
                AppointmentFace activityColor = default(AppointmentFace);

                // Get activity (not from other calendar activities)
                var acts = from itm in clickDocActivities where itm.IsEnabled && itm.ID.ToString() == LabelIdAis select itm.GlobalActivity;
                var curAct = acts.FirstOrDefault();

                // The activity is used only if its label equals the subject after trimming both,
                // compared case-sensitively. For example, the label "Checkup " matches the subject
                // "Checkup". A match supplies both the activity text and the color.
                if (curAct != null && AppointmentSubject != null && curAct.Label.Trim().Equals(AppointmentSubject.Trim()))
                {
                    activityActivitySubjectStr = curAct.Label;
                    activityColor = curAct.Color;
                }
                else
                {  // workaround
                    var converter = new AppointmentTypeFaceConverter();
                    // Without a match, the color comes from the ClickDoc label color. If the
                    // converter returns null, the color stays at the default AppointmentFace
                    // value, and the activity text stays empty in either case.
                    AppointmentFace? appColor = converter.GetEBAppColorByClickDocColor(LabelBackgroundColor);
                    if (appColor.HasValue)
                    {
                        activityColor = appColor.Value;
                    }
                }
                app = new Appointment();
                // Empty activity text means no activity matched, so the raw subject is used. A
                // null subject leaves Activity unset.
                if (string.IsNullOrEmpty(activityActivitySubjectStr))
                {
                    if (AppointmentSubject != null)
                    {
                        app.Activity = AppointmentSubject;
                    }
                }
                else
                {
                    app.Activity = activityActivitySubjectStr;
                }
                app.CalendarId = CalendarIdAis.Value;
                app.Color = activityColor;
                app.BeginTime = BeginTime;
                app.Date = Date;
                // Only the time-of-day parts are subtracted, and the dates are not used. A start
                // of 17:30 and an end of 18:00 give a Duration of 30. If either value is MinValue,
                // Duration is left unset. EndTime is evaluated first here, so unparseable end text
                // throws at this point.
                if (EndTime != TimeSpan.MinValue && BeginTime != TimeSpan.MinValue)
                {
                    app.Duration = (int)((EndTime - BeginTime).TotalMinutes);
                }
                app.EndTime = EndTime;

                Guid id;
                // An existing, non-empty AIS appointment id is reused. Otherwise a new Guid is
                // generated, so converting an appointment without an AIS id twice gives two
                // different Ids.
                if (AppointmentIdAis != null && Guid.TryParse(AppointmentIdAis, out id) && !Guid.Empty.Equals(id))
                {
                    app.Id = id;
                }
                else
                {
                    app.Id = Guid.NewGuid();
                }

                app.Label = string.Empty;
                // A general appointment takes the subject as its label, but a non-blank patient
                // name replaces it. A patient appointment always uses the name, even when that
                // name is empty, and allows one patient instead of zero.
                if (AppDataType == AppointmentDataType.GeneralAppointment)
                {
                    app.MaxPatientNum = 0;
                    // General appointments
                    app.Label = AppointmentSubject;

                    if (!string.IsNullOrWhiteSpace(FullPatientName))
                    {
                        app.Label = FullPatientName;
                    }
                }
                else
                {
                    app.MaxPatientNum = 1;
                    // PacientAppointment
                    app.Label = FullPatientName;
                }

                // Only the two listed approval states mark the appointment as a pre-appointment.
                // Every other state marks it as final.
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

                // The birthday below is kept only when it parses as exact yyyy-MM-dd. Otherwise
                // Birthday is left unset.
                if (!string.IsNullOrEmpty(PatientIdAis))
                {
                    // patient information
                    var pat = new Patient();
                    // ID pacienta v AISu
                    pat.PatientAisId = PatientIdAis;
                    // Do tohoto pole již musí chodit hodnoty ve formatu YYYY-MM-DD
                    if (BirthdayFromClickDoc != null && DateTime.TryParseExact(BirthdayFromClickDoc, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthday))
                    {
                        pat.Birthday = birthday;
                    }

                    pat.ForeName = FirstName;
                    pat.SureName = LastName;
                    pat.Name = FullPatientName;

                    // Each contact is added only when its text is non-empty. AddContactIfPresent
                    // creates the Contacts list on first use if it is still null.
                    if (!string.IsNullOrEmpty(EmailAddress))
                    {
                        AddContactIfPresent(pat, ContactType.PersonalEmail, EmailAddress);
                    }

                    if (!string.IsNullOrEmpty(MobileNumber))
                    {
                        AddContactIfPresent(pat, ContactType.PersonalMobile, MobileNumber);
                    }

                    if (!string.IsNullOrEmpty(PhoneNumber))
                    {
                        AddContactIfPresent(pat, ContactType.HomePhone, PhoneNumber);
                    }

                    app.Patients.Add(pat);
                }

                // Patient details are added to the note only for appointments whose source is
                // EBooking.
                bool isFromEBOOKINGSource = (source == AppointmentSource.EBooking);
                app.Note = GenerateNote(isFromEBOOKINGSource);

                // The Appointment keeps a reference to this same normalized element, so later
                // writes through the AIS setters are visible through it.
                app.ClickDocAppointmentRequest = Element;
            }
            else
            {
                app = null;
            }
            return app;
        }
        #region helper methods

        /// <summary>
        /// Create method for appoiment Note
        /// </summary>
        /// <param name="generatePatientInfo"></param>
        /// <returns></returns>
        private string GenerateNote(bool generatePatientInfo)
        {
            // The note is built in two parts. The first is the ClickDoc note, extended with a
            // first-visit line and a reason-for-contact line. The second, only when
            // generatePatientInfo is true, is a patient block with name, birthday, contacts and
            // rc. Each added line gets a leading newline only when text already comes before it.
            string retval = null;
            string origNote = string.Empty;

            // zapocne s puvodni poznamkou
            XmlNode node = Element.SelectSingleNode("note");
            if ((node != null) && !string.IsNullOrEmpty(node.InnerText))
            {
                origNote = node.InnerText;
            }

            // prvni navsteva
            if (FirstVisit)
            {
                // The Contains check stops a note that already holds this sentence from getting it
                // a second time.
                if (!origNote.Contains("Toto je moje první návštěva."))
                {
                    origNote += (origNote.Length == 0 ? "" : "\n") + "Toto je moje první návštěva.";
                }
            }

            // reason_for_contact
            node = Element.SelectSingleNode("raw_origin_data/reason_for_contact");
            if ((node != null) && !string.IsNullOrEmpty(node.InnerText))
            {
                // Only the prefix is checked, so if the note already has any reason line, the
                // current reason text is not added.
                if (!origNote.Contains("Důvod kontaktu: "))
                {
                    origNote += (origNote.Length == 0 ? "" : "\n") + "Důvod kontaktu: " + node.InnerText;
                }
            }

            // retval starts as null, and string concatenation treats null as empty, so retval now
            // equals origNote and is never null below.
            retval += origNote;

            if (!generatePatientInfo)
            {
                return retval;
            }

            // The name order is last then first, and missing parts concatenate as empty. For
            // example, a patient with no names gives "PACIENT:" followed by two spaces. With an
            // empty note, this line starts the text with no leading newline.
            retval += (retval.Length == 0 ? "" : "\n") + "PACIENT: " + LastName + " " + FirstName;
            if (!string.IsNullOrEmpty(BirthdayText))
            {
                // BirthdayText is non-empty only for a valid yyyy-MM-dd birthday, so an
                // unparseable birthday is left out of the note silently.
                retval += " (narozen " + BirthdayText + ")";
            }

            String email = string.Empty;
            // Email, mobile and phone are read directly from the nodes, not through the
            // properties. Each one is added on its own line only when non-empty.
            node = Element.SelectSingleNode("raw_origin_data/email");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                email = node.InnerText;
                retval += "\nemail: " + email;
            }

            String gsm = string.Empty;
            node = Element.SelectSingleNode("raw_origin_data/gsm");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                gsm = node.InnerText;
                retval += "\nmobil: " + gsm;
            }

            String phone = string.Empty;
            node = Element.SelectSingleNode("raw_origin_data/phone");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                phone = node.InnerText;
                retval += "\ntelefon: " + phone;
            }

            if (!string.IsNullOrEmpty(Rc))
            {
                // Rc is appended as stored, without any format check.
                retval += "\nrc: " + Rc;
            }

            return retval;
        }

        /// <summary>
        /// Adds a contact to the patient, creating the contact list if needed
        /// </summary>
        /// <param name="pat"></param>
        /// <param name="contactType"></param>
        /// <param name="contactValue"></param>
        private void AddContactIfPresent(Patient pat, ContactType contactType, string contactValue)
        {
            // Make empty contact list *only if* some contact parameter is used (for email, mobile, phone...)
            if (pat.Contacts == null)
            {
                // The list is created only when a contact is actually added, so a patient without
                // contacts keeps whatever Contacts value it started with.
                pat.Contacts = new List<Contact>();
            }

            // Duplicates are not checked, so two calls with the same type and value add two
            // contacts.
            pat.Contacts.Add(new Contact(contactType, contactValue));
        }
        #endregion

    }
}
