/*
 * Presents an appointment for printing and for data-contract transfer, and maps it to and from
 * flat database rows. AppointmentPrintPresenter is filled from an Appointment, from an object
 * array of column values in GetTableDescription order, or from that array plus patient rows and
 * XML fragments. Its text properties (date, times, phone, email) and print flags are computed on
 * each read, and their setters discard what they are given. An optional IAppointmentConfig, passed
 * to a constructor or attached later, drives the print flags. AvatarDef and ClickDocCorrelators
 * are small serializable records that keep the same column-array pattern.
 */
using System;
using System.Collections.Generic;
using CalendarCntl.Contract;

namespace cz.valvivex.com.EBooking
{
    using System.Xml;
    using System.Runtime.Serialization;
    using System.Linq;
    using CalendarCntlTypes;
    using System.IO;
    using System.Text;
    using System.Diagnostics;

    [DataContract(Namespace = "http://ebooking.example/")]
    public class AppointmentPrintPresenter : CalendarCntl.Contract.IAppointment, CalendarCntl.Contract.IDocument, CalendarCntl.Contract.IDateSegmentRef
    {
        #region Datové prvky

        [DataMember]
        public System.Collections.Generic.IList < System.Xml.XmlElement > EsAppointments;

        [DataMember]
        public IList<Patient> Patients;

        /// <summary>
        /// Optional settings source; when it is null, both MarkNotPresent…Presence properties read
        /// as false.
        /// </summary>
        IAppointmentConfig appointmentConfig;

        /// <summary>
        /// The backing field, not the Label property, carries the DataMember, so the label is
        /// serialized under the name "Label" through this field.
        /// </summary>
        [DataMember(Name = "Label")]
        private string label;
        #endregion
        #region IAppointment Members
        [DataMember]
        public string Activity
        {
            get;
            set;
        }
        [DataMember]
        public TimeSpan BeginTime
        {
            get;
            set;
        }
        [DataMember]
        public string BeginTimeText
        {
            // The "h" specifier gives hours without padding, so 8:05 prints as "8:05"; EndTimeText
            // uses "hh" and prints "08:05".
            get { return String.Format("{0:h\\:mm}", BeginTime); }
            set {}
        }
        [DataMember]
        public Guid CalendarId
        {
            get;
            set;
        }

        [DataMember]
        public string CalendarLabel
        {
            get;
            set;
        }

        [DataMember]
        public bool Canceled
        {
            get;
            set;
        }
        [DataMember]
        public AppointmentFace Color
        {
            get;
            set;
        }
        [DataMember]
        public DateTime Date
        {
            get;
            set;
        }
        [DataMember]
        public string DateText
        {
            get
            {
                // Numeric day, month, year joined by dots; the switch then prefixes the Czech
                // weekday name, so a Friday comes out as "Pátek dd.MM.yyyy".
                string day = Date.ToString("dd.MM.yyyy");
                switch (Date.DayOfWeek)
                {
                    case DayOfWeek.Friday: day = "Pátek " + day;
                        break;
                    case DayOfWeek.Monday: day = "Pondělí " + day;
                        break;
                    case DayOfWeek.Saturday: day = "Sobota " + day;
                        break;
                    case DayOfWeek.Sunday: day = "Neděle " + day;
                        break;
                    case DayOfWeek.Thursday: day = "Čtvrtek " + day;
                        break;
                    case DayOfWeek.Tuesday: day = "Úterý " + day;
                        break;
                    case DayOfWeek.Wednesday: day = "Středa " + day;
                        break;
                }
                return day;
            }
            set
            {

            }
        }
        [DataMember]
        public int Duration
        {
            get {
                // Always derived from the two times and truncated to whole minutes: 08:30 to 09:15
                // gives 45. The setter ignores its value, so assigning Duration in the
                // constructors has no effect. An end before the begin gives a negative number.
                return (int)(EndTime - BeginTime).TotalMinutes;
            }
            set { }
        }

        [DataMember]
        public TimeSpan EndTime
        {
            get;
            set;
        }
        [DataMember]
        public string EndTimeText
        {
            get { return String.Format("{0:hh\\:mm}", EndTime); }
            set { }
        }
        [DataMember]
        public bool FreeAppointment
        {
            get;
            set;
        }

        /// <summary>
        /// Příznak, který vyznačuje patient not present but excused condition. For use in the print extension
        /// </summary>
        [DataMember]
        public bool HasPatientNotPresentButExcusedPresence
        {
            get;
            set;
        }

        /// <summary>
        /// Příznak, který vyznačuje patient not present but not excused condition. For use in the print extension
        /// </summary>
        [DataMember]
        public bool HasPatientNotPresentNotExcusedPresence
        {
            get;
            set;
        }

        [DataMember]
        public Guid Id
        {
            get;
            set;
        }
        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }
        /// <summary>
        /// Property being used for printing. <para>If there are patients marked at the not present but excused state (<see cref="HasPatientNotPresentButExcusedPresence"/>) and also the option for printing the not present but excused state is on (<see cref="MarkNotPresentButExcusedPresence"/>) then it´s the indication for marking patient status as not present but excused.</para>
        /// </summary>
        [DataMember]
        public bool MarkNotPresentButExcusedInPrint
        {
            // True only when a patient carries the excused flag and the settings ask to print it;
            // either false makes the result false.
            get { return this.HasPatientNotPresentButExcusedPresence && this.MarkNotPresentButExcusedPresence; }
            set { }
        }

        /// <summary>
        /// Indication from settings if the not present but excused state has to be printed
        /// </summary>
        [DataMember]
        public bool MarkNotPresentButExcusedPresence
        {
            // Returns false when there is no config or the config's nullable flag has no value;
            // otherwise returns the flag.
            get { if (appointmentConfig != null) if (appointmentConfig.MarkNotPresentButExcusedPatients != null) return appointmentConfig.MarkNotPresentButExcusedPatients.Value; return false; }
            set { }
        }

        /// <summary>
        /// Property being used for printing. <para>If there are patients marked at the not present but not excused state (<see cref="HasPatientNotPresentNotExcusedPresence"/>) and also the option for printing the not present but not excused state is on (<see cref="MarkNotPresentNotExcusedPresence"/>) then it´s the indication for marking patient status as not present but not excused.</para>
        /// </summary>
        [DataMember]
        public bool MarkNotPresentNotExcusedInPrint
        {
            get { return this.HasPatientNotPresentNotExcusedPresence && this.MarkNotPresentNotExcusedPresence; }
            set { }
        }

        /// <summary>
        /// Indication from settings if the not present but not excused state has to be printed
        /// </summary>
        [DataMember]
        public bool MarkNotPresentNotExcusedPresence
        {
            // Same null handling as the excused variant, reading the not-excused setting instead.
            get { if (appointmentConfig != null) if (appointmentConfig.MarkNotPresentNotExcusedPatients != null) return appointmentConfig.MarkNotPresentNotExcusedPatients.Value; return false; }
            set { }
        }
        [DataMember]
        public int MaxPatientNum
        {
            get;
            set;
        }
        [DataMember]
        public string Note
        {
            get;
            set;
        }
        [DataMember]
        public string Phone
        {
            get {
                // Looks only at the first patient. Contact types are tried in a fixed order:
                // personal mobile, work mobile, home phone, then work phone. The first contact of
                // the first type present wins. For example, with only a home phone and a work
                // phone, the home phone is returned.
                Contact contact = null;
                if (this.Patients != null && this.Patients.Count > 0) {
                    Patient patient = this.Patients[0];
                    if (patient.Contacts != null && patient.Contacts.Count > 0) {
                        IEnumerable<Contact> cont = patient.Contacts.Where(x => x.Type == ContactType.PersonalMobile);
                        if (cont.Count() > 0) {
                            contact = cont.First();
                        } else {
                            cont = patient.Contacts.Where(x => x.Type == ContactType.WorkMobile);
                            if (cont.Count() > 0) {
                                contact = cont.First();
                            } else {
                                cont = patient.Contacts.Where(x => x.Type == ContactType.HomePhone);
                                if (cont.Count() > 0) {
                                    contact = cont.First();
                                } else {
                                    cont = patient.Contacts.Where(x => x.Type == ContactType.WorkPhone);
                                    if (cont.Count() > 0) {
                                        contact = cont.First();
                                    }
                                }
                            }
                        }
                    }
                }
                if (contact != null)
                    return contact.ContactValue;
                // No patients, no contacts, or none of the four types gives an empty string rather
                // than null.
                return "";
            }
            set {
            }
        }
        [DataMember]
        public bool PreAppointment
        {
            get;
            set;
        }
        [DataMember]
        public bool ClickDocNotifyOff
        {
            get;
            set;
        }

        [DataMember]
        public PresenceState PresenceState
        {
            get;
            set;
        }

        /// <summary>
        /// Has no DataMember, so it is not written by SaveToStream and is not restored when
        /// deserialized.
        /// </summary>
        public DateTime PresenceStateDate { get; internal set; }

        [DataMember]
        public bool ParticipationConfirmed { get; set; }

        /// <summary>
        /// Fixed value; this presenter does not track SMS replies.
        /// </summary>
        public ParticipationBySmsReply ParticipationBySmsReply { get { return ParticipationBySmsReply.Unknown; } }

        public string Email
        {
            get
            {
                // Empty string when there is no first patient or it has no contact list.
                if (Patients == null || Patients.Count == 0 || Patients[0].Contacts == null)
                    return string.Empty;
                // Joins every work and personal e-mail of the first patient with ", " in list
                // order. If the list has none, the result is an empty string.
                return string.Join(", ", Patients[0].Contacts.Where(c => c.Type == ContactType.WorkEmail || c.Type == ContactType.PersonalEmail).Select(c => c.ContactValue));
            }
        }

        // the print presenter carries no events of the appointment
        public bool IsEventEmail { get { return false; } }
        public bool IsEventSms { get { return false; } }
        public bool IsEventTodoTask { get { return false; } }
        /// <summary>
        /// Reported as an event whenever a note has text; whitespace-only notes count as text.
        /// </summary>
        public bool IsEventNote { get { return !string.IsNullOrEmpty(Note); } }
        public bool IsEventFromClickDoc { get { return Source == AppointmentSource.ClickDoc; } }

        [DataMember]
        public Guid? PrimaryAppointment
        {
            get;
            set;
        }
        [DataMember]
        public bool PrivateEvent
        {
            get;
            set;
        }
        [DataMember]
        public AppointmentSource Source
        {
            get;
            set;
        }
        [DataMember]
        public bool WebSynchronized
        {
            get
            {
                // Always false; the setter discards values, so the copy from Appointment and the
                // record column do not change it.
                return false;
            }
            set
            {
            }
        }
        #endregion

        System.Collections.Generic.IList<CalendarCntl.Contract.IPatient> CalendarCntl.Contract.IAppointment.Patients
        {
            get
            {
                // Builds a new array on each read, so resizing the result does not touch Patients,
                // though its elements are the same Patient objects. Patients must be non-null
                // here.
                CalendarCntl.Contract.IPatient[] a = new CalendarCntl.Contract.IPatient[Patients.Count];
                for (int i = 0; i < Patients.Count; i++) a[i] = Patients[i];
                return a;
            }
        }
        #region IDbTableDescription Members

        public static String[] GetTableDescription()
        {
            // Column names in the order used by the record arrays: position n in this list is
            // index n-1 in CreateDbRecord and in the record constructor.
            return new String[] {
                                    /*  1 */    "id",
                                    /*  2 */    "calendar_id",
                                    /*  3 */    "date",
                                    /*  4 */    "begin_time",
                                    /*  5 */    "end_time",
                                    /*  6 */    "label",
                                    /*  7 */    "activity",
                                    /*  8 */    "color",
                                    /*  9 */    "note",
                                    /* 10 */    "free_appointment",
                                    /* 11 */    "source",
                                    /* 12 */    "max_patient_num",
                                    /* 13 */    "private_event",
                                    /* 14 */    "pre_appointment",
                                    /* 15 */    "web_synchronized",
                                    /* 16 */    "primary_appointment",
                                    /* 17 */    "duration"              ,
                                    /* 18 */    "canceled"              ,
                                    /* 19 */    "clickdoc_notify_off"};
        }

        #endregion

        public AppointmentPrintPresenter(IAppointmentConfig appointmentConfig = null)
        {
            // Starts with an empty patient list and one allowed patient, so the other constructors
            // can Add to Patients.
            this.Patients = new List<Patient>();
            this.MaxPatientNum = 1;
            this.appointmentConfig = appointmentConfig;
        }
        public AppointmentPrintPresenter(Appointment app, IAppointmentConfig appointmentConfig, String calendarLabel)
        {
            this.CalendarLabel = calendarLabel;
            this.Id = app.Id;
            this.CalendarId = app.CalendarId;
            this.Date = app.Date;
            this.BeginTime = app.BeginTime;
            this.EndTime = app.EndTime;
            this.Label = app.Label;
            this.Activity = app.Activity;
            // Converts between the two enum types by member name. A name that the presenter's enum
            // lacks makes Enum.Parse throw.
            this.Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), app.Color.ToString());
            this.Note = app.Note;
            this.FreeAppointment = app.FreeAppointment;
            this.Source = (AppointmentSource)Enum.Parse(typeof(AppointmentSource), app.Source.ToString());
            this.MaxPatientNum = app.MaxPatientNum;
            this.PreAppointment = app.PreAppointment;
            this.ClickDocNotifyOff = app.ClickDocNotifyOff;
            this.PrivateEvent = app.PrivateEvent;
            this.WebSynchronized = app.WebSynchronized;
            this.Duration = app.Duration;
            this.PresenceState = app.PresenceState;
            this.PresenceStateDate = app.PresenceStateDate;
            this.ParticipationConfirmed = app.ParticipationConfirmed;
            this.Canceled = app.Canceled;
            this.PrimaryAppointment = app.PrimaryAppointment;
            // Takes the patient list exactly as app returns it, so this presenter's Patients may
            // be null if app's is.
            this.Patients = app.Patients;
            this.appointmentConfig = appointmentConfig;
        }

        /// <summary>
        /// rec follows GetTableDescription order. The casts to bool and int require values boxed as
        /// exactly those types; a long or a string in those slots throws InvalidCastException.
        /// </summary>
        public AppointmentPrintPresenter(Object[] rec, IAppointmentConfig appointmentConfig)
            : this(appointmentConfig)
        {
            this.Id = new Guid(rec[0].ToString());
            this.CalendarId = new Guid(rec[1].ToString());
            this.Date = Convert.ToDateTime(rec[2]);
            // Time columns are parsed as text, the same form CreateDbRecord writes with
            // TimeSpan.ToString, for example "08:30:00".
            this.BeginTime = TimeSpan.Parse(rec[3].ToString());
            this.EndTime = TimeSpan.Parse(rec[4].ToString());
            this.Label = rec[5].ToString();
            this.Activity = rec[6].ToString();
            this.Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), rec[7].ToString());
            this.Note = rec[8].ToString();
            this.FreeAppointment = (bool)rec[9];
            this.Source = (AppointmentSource)Enum.Parse(typeof(AppointmentSource), rec[10].ToString());
            this.MaxPatientNum = (int)rec[11];
            this.PrivateEvent = (bool)rec[12];
            this.PreAppointment = (bool)rec[13];
            this.WebSynchronized = (bool)rec[14];
            // Has no lasting effect, because the Duration setter discards the value.
            this.Duration = (int)rec[16];
            this.Canceled = (bool)rec[17];
            this.ClickDocNotifyOff = (bool)rec[18];
            this.appointmentConfig = appointmentConfig;
        }

        /// <summary>
        /// values is handed to the record constructor first, so the presenter already has its
        /// fields and an empty patient list before the loops run.
        /// </summary>
        public AppointmentPrintPresenter(Object[] values, object[,] pres, Object[,] dbXmls, IAppointmentConfig appointmentConfig = null) : this(values, appointmentConfig)
        {
            // Each row of pres is one patient: column 1 is the AIS id, column 2 the name and
            // column 3 the Rc value. Column 0 is not read.
            for (int i = 0; i < pres.GetLength(0); ++i)
            {
                Patient pp = new Patient();
                pp.PatientAisId = pres[i, 1].ToString();
                pp.Name = pres[i, 2].ToString();
                pp.Rc = pres[i, 3].ToString();
                this.Patients.Add(pp);
            }

            // Each row's column 0 must hold a complete XML document. Malformed text makes LoadXml
            // throw and stops the constructor.
            for (int i = 0; i < dbXmls.GetLength(0); ++i) {
                String xmlString = dbXmls[i, 0].ToString();
                XmlDocument doc = new XmlDocument();
                // With no resolver, references to external resources in the XML text are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(xmlString);
                if (EsAppointments == null) {
                    EsAppointments = new List<XmlElement>();
                }
                EsAppointments.Add(doc.DocumentElement);
            }
        }

        public static Appointment LoadFromStream(System.IO.Stream stream)
        {
            // Reads an Appointment rather than this presenter. The reader leaves the caller's
            // stream open, so the caller still owns and disposes it.
            DataContractSerializer serializer = new DataContractSerializer(typeof(Appointment));
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
            {
                return serializer.ReadObject(reader) as Appointment;
            }
        }

        /// <summary>
        /// Lets the print flags be enabled after construction, for example on an instance that was
        /// deserialized without a config.
        /// </summary>
        public void AttachAppointmentConfig(IAppointmentConfig appointmentConfig)
        {
            this.appointmentConfig = appointmentConfig;
        }

        /// <summary>
        /// Lists the previous values of changed fields as "Name=value|" segments in a fixed order.
        /// For example, moving the begin time from 08:00 to 09:00, with nothing else changed,
        /// returns "BeginTime=08:00:00|". An unchanged appointment returns an empty string.
        /// </summary>
        public string CrearteChangeRec(Appointment prev)
        {
            string diff = "";

            if (this.CalendarId != prev.CalendarId)
            {
                diff += "CalendarId=" + prev.CalendarId.ToString() + "|";
            }

            if (this.Date != prev.Date)
            {
                diff += "Date=" + prev.Date.ToString() + "|";
            }

            if (this.BeginTime != prev.BeginTime)
            {
                diff += "BeginTime=" + prev.BeginTime.ToString() + "|";
            }

            if (this.EndTime != prev.EndTime)
            {
                diff += "EndTime=" + prev.EndTime.ToString() + "|";
            }

            // Plain string equality, so a null label and an empty label count as different.
            if (this.Label != prev.Label)
            {
                diff += "Label=" + prev.Label + "|";
            }

            if (this.Activity != prev.Activity)
            {
                diff += "Activity=" + prev.Activity + "|" ;
            }

            if (this.Color != prev.Color)
            {
                diff += "Color=" + prev.Color.ToString() + "|";
            }

            if (this.Note != prev.Note)
            {
                diff += "Note=" + prev.Note + "|";
            }

            if (this.FreeAppointment != prev.FreeAppointment)
            {
                diff += "FreeAppointment=" + prev.FreeAppointment.ToString() + "|";
            }

            if (this.Source != prev.Source)
            {
                diff += "Source=" + prev.Source.ToString() + "|";
            }

            if (this.MaxPatientNum != prev.MaxPatientNum)
            {
                diff += "MaxPatientNum=" + prev.MaxPatientNum.ToString() + "|";
            }

            if (this.PrivateEvent != prev.PrivateEvent)
            {
                diff += "PrivateEvent=" + prev.PrivateEvent.ToString() + "|";
            }

            if (this.PreAppointment != prev.PreAppointment)
            {
                diff += "PreAppointment=" + prev.PreAppointment.ToString() + "|";
            }

            if (this.ClickDocNotifyOff != prev.ClickDocNotifyOff)
            {
                diff += "ClickDocNotifyOff=" + prev.ClickDocNotifyOff.ToString() + "|";
            }

            if (this.WebSynchronized != prev.WebSynchronized)
            {
                diff += "WebSynchronized=" + prev.WebSynchronized.ToString() + "|";
            }

            if (this.Duration != prev.Duration)
            {
                diff += "Duration=" + prev.Duration.ToString() + "|";
            }
            
            if (this.PresenceState != prev.PresenceState)
            {
                diff += "PresenceState=" + prev.PresenceState.ToString() + "|";
            }


            // Patients are matched only by PatientAisId, and a null list on either side counts as
            // empty. Each id present now but not before adds "Patient+=id|", and each id that was
            // present before but is gone now adds "Patient-=id|". A duplicated id is reported once
            // per copy.
            if ((this.Patients != null && this.Patients.Count > 0) || (prev.Patients != null && prev.Patients.Count > 0))
            {
                foreach (Patient actual in this.Patients ?? new List<Patient>())
                {
                    bool isFound = false;
                    foreach (Patient prevPatient in prev.Patients ?? new List<Patient>())
                    {
                        if (actual.PatientAisId == prevPatient.PatientAisId)
                        {
                            isFound = true;
                        }
                    }
                    if (!isFound)
                    {
                        diff += "Patient+=" + actual.PatientAisId + "|";
                    }
                }
                foreach (Patient prevPatient in prev.Patients ?? new List<Patient>())
                {
                    bool isFound = false;
                    foreach (Patient actual in this.Patients ?? new List<Patient>())
                    {
                        if (actual.PatientAisId == prevPatient.PatientAisId)
                        {
                            isFound = true;
                        }
                    }
                    if (!isFound)
                    {
                        diff += "Patient-=" + prevPatient.PatientAisId + "|";
                    }
                }
            }

            return diff;
        }

        #region IDbTableRecord Members

        public Object[] CreateDbRecord()
        {
            // The array length comes from Appointment's column list, and the indices written below
            // follow the 19 names in this class's list.
            Object[] rec = new Object[Appointment.GetTableDescription().Length];
            rec[0] = this.Id.ToString();
            rec[1] = this.CalendarId.ToString();
            rec[2] = this.Date;
            rec[3] = this.BeginTime.ToString();
            rec[4] = this.EndTime.ToString();
            rec[5] = this.Label == null ? "" : this.Label;
            // Null text fields become empty strings so the row carries no nulls. Activity is also
            // trimmed, which means a value read back can differ from the one held.
            rec[6] = this.Activity == null ? "" : this.Activity.Trim();
            rec[7] = this.Color.ToString();
            rec[8] = this.Note == null ? "" : this.Note;
            rec[9] = this.FreeAppointment;
            rec[10] = this.Source.ToString();
            rec[11] = this.MaxPatientNum;
            rec[12] = this.PrivateEvent;
            rec[13] = this.PreAppointment;
            rec[14] = this.WebSynchronized;
            // Columns 15 and 17 are written as fixed values, not taken from PrimaryAppointment and
            // Canceled.
            rec[15] = "";
            rec[16] = this.Duration;
            rec[17] = false; // Canceled
            rec[18] = this.ClickDocNotifyOff;
            return rec;
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Only Appointment instances can compare equal. Patients are not compared, and Color is
        /// compared by name because the two sides use different enum types.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Appointment app = obj as Appointment;
            if (app == null)
                return false;

            if ((this.Activity == app.Activity) &&
                (this.BeginTime == app.BeginTime) &&
                (this.CalendarId == app.CalendarId) &&
                (this.Canceled == app.Canceled) &&
                (this.Color.ToString() == app.Color.ToString()) &&
                (this.Date == app.Date) &&
                (this.Duration == app.Duration) &&
                (this.EndTime == app.EndTime) &&
                (this.FreeAppointment == app.FreeAppointment) &&
                (this.Id == app.Id) &&
                (this.Label == app.Label) &&
                (this.MaxPatientNum == app.MaxPatientNum) &&
                (this.Note == app.Note) &&
                (this.PreAppointment == app.PreAppointment) &&
                (this.ClickDocNotifyOff == app.ClickDocNotifyOff) &&
                (this.PrimaryAppointment == app.PrimaryAppointment) &&
                (this.PrivateEvent == app.PrivateEvent) &&
                (this.Source == app.Source) &&
                (this.WebSynchronized == app.WebSynchronized) &&
                (this.PresenceState == app.PresenceState)
                )
            {
                return true;
            }

            return false;
        }

        public void SaveToStream(System.IO.Stream stream)
        {
            // Writes every DataMember, including computed ones such as DateText and Phone as they
            // read at the moment of the call. The writer leaves the stream open, and disposing it
            // flushes the output.
            DataContractSerializer serializer = new DataContractSerializer(typeof(AppointmentPrintPresenter));
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { CloseOutput = false }))
            {
                serializer.WriteObject(writer, this);
            }
        }

        /// <summary>
        /// Switch names come from Appointment's type name in lower case. The last argument is the
        /// default: "0" means disabled and "1" means enabled, unless configuration overrides it.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(Appointment).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(Appointment).ToString(), "0");
        static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(Appointment).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(Appointment).ToString() + " Data", "1");

        public override string ToString()
        {
            // When the data switch is on, the whole presenter is returned as XML text, which
            // builds a stream and serializes on every call.
            if (ssIntfData.Enabled)
            {
                using (System.IO.MemoryStream memStr = new System.IO.MemoryStream())
                {
                    this.SaveToStream(memStr);
                    return Encoding.UTF8.GetString(memStr.ToArray());
                }
            }
            else
            {
                // Short form: id, canceled flag, calendar, date, begin time and label, separated
                // by "|".
                return String.Format("{0}|{1}|{2}|{3}|{4}|{5}", Id, Canceled, CalendarId, Date, BeginTime, Label);
            }
        }

        #endregion
    }

    /// <summary>
    /// Avatar row for one user; CreateDbRecord fills its array in the order of GetTableDescription.
    /// </summary>
    [DataContract(Namespace = "http://ebooking.example/")]
    public class AvatarDef
    {
        [DataMember]
        public string AvatarString
        {
            get;
            set;
        }
        [DataMember]
        public Guid DBID
        {
            get;
            set;
        }
        [DataMember]
        public string MD5Hash
        {
            get;
            set;
        }
        [DataMember]
        public AvatarType Type
        {
            get;
            set;
        }
        [DataMember]
        public String UserID
        {
            get;
            set;
        }
        #region IDbTableDescription Members

        public static String[] GetTableDescription()
        {
            return new String[] {
                                    /* 1 */    "dbid",
                                    /* 2 */    "user_id",
                                    /* 3 */    "type",
                                    /* 4 */    "avatar",
                                    /* 5 */    "md5hash" };
        }

        #endregion

        #region IDbTableRecord Members

        public Object[] CreateDbRecord()
        {
            Object[] rec = new Object[AvatarDef.GetTableDescription().Length];
            // The id is stored as a Guid value here, while the appointment row stores its ids as
            // strings.
            rec[0] = this.DBID;
            rec[1] = this.UserID;
            // Type is written by enum member name.
            rec[2] = this.Type.ToString();
            rec[3] = this.AvatarString;
            rec[4] = this.MD5Hash;
            return rec;
        }

        #endregion
    }

    /// <summary>
    /// Holds two lists of agenda and resource codes.
    /// </summary>
    [DataContract(Namespace = "http://ebooking.example/")]
    public class ClickDocCorrelators
    {
        [DataMember]
        public List <string> Agenda_dent_admin_code
        {
            get;
            set;
        }

        [DataMember]
        public List <string> Resource_dent_admin_code
        {
            get;
            set;
        }

        public ClickDocCorrelators () {
            Agenda_dent_admin_code = new List <string> ();
            Resource_dent_admin_code = new List <string> ();
        }

        /// <summary>
        /// Stores the given list references as they are, so the caller's later changes show through
        /// and null arguments stay null.
        /// </summary>
        public ClickDocCorrelators (List <string> agenda_dent_admin_code, List <string> resource_dent_admin_code) {
            Agenda_dent_admin_code = agenda_dent_admin_code;
            Resource_dent_admin_code = resource_dent_admin_code;
        }

        public ClickDocCorrelators (List <string> agenda_dent_admin_code) {
            Agenda_dent_admin_code = agenda_dent_admin_code;
            Resource_dent_admin_code = new List <string> ();
        }

        public override string ToString () {
            // Joins each list with ", " and separates the two lists with "|"; a null list prints
            // as empty, so two empty lists give "|".
            return String.Format (
                "{0}|{1}",
                Agenda_dent_admin_code == null ? String.Empty : String.Join (", ", Agenda_dent_admin_code.ToArray ()),
                Resource_dent_admin_code == null ? String.Empty : String.Join (", ", Resource_dent_admin_code.ToArray ())
                );
        }
    }

}
