/*
 * Models one calendar appointment that moves between a database row, another IAppointment, and XML
 * produced by DataContractSerializer. The row constructors read columns in the order
 * GetTableDescription lists, and CreateDbRecord writes them back in that same order, so the three
 * must be changed together. The extra constructor also attaches patients and raw XML requests to
 * the row. CrearteChangeRec and Equals compare two instances field by field. SaveToStream and
 * LoadFromStream round-trip the data-member fields, and ToString uses a trace switch to choose
 * between full XML and a short pipe-separated summary.
 */
using CalendarCntl;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Appointment : CalendarCntl.Contract.IAppointment
    {
        /// <summary>
        /// Gives every instance from this path an empty patient list and a capacity of one, and the
        /// row constructors chain here. The IAppointment copy constructor does not chain here and
        /// sets both values itself.
        /// </summary>
        public Appointment()
        {
            Patients = new List<Patient>();
            MaxPatientNum = 1;
        }

        /// <summary>
        /// Copies the scalar fields from another IAppointment and deep-copies its patients into new
        /// Patient objects. Canceled, Events, PrimaryAppointment, PresenceStateDate and
        /// AuthorUserID are not taken over, so they keep their defaults.
        /// </summary>
        public Appointment(IAppointment app)
        {
            Id = app.Id;
            CalendarId = app.CalendarId;
            Date = app.Date;
            BeginTime = app.BeginTime;
            EndTime = app.EndTime;
            // With patients present, the source label is replaced by the first patient's trimmed
            // name and Rc. For example, Name " Novak " and Rc " 123 " give "Novak 123", while an
            // empty Rc gives "Novak " with a trailing space.
            if (app.Patients != null && app.Patients.Count > 0)
            {
                var rc = string.Empty;
                if (!string.IsNullOrEmpty(app.Patients.First().Rc))
                {
                    rc = app.Patients.First().Rc.Trim();
                }
                Label = $"{app.Patients.First().Name.Trim()} {rc}";
            }
            else
            {
                Label = app.Label;
            }

            Activity = app.Activity;
            // The two enum types are matched by member name through ToString and Enum.Parse. A
            // name that AppointmentFace does not define throws ArgumentException, and the Source
            // conversion below works the same way.
            Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), app.Color.ToString());
            Note = app.Note;
            FreeAppointment = app.FreeAppointment;
            Source = (AppointmentSource)Enum.Parse(typeof(AppointmentSource), app.Source.ToString());
            MaxPatientNum = app.MaxPatientNum;
            PreAppointment = app.PreAppointment;
            ClickDocNotifyOff = app.ClickDocNotifyOff;
            PrivateEvent = app.PrivateEvent;
            WebSynchronized = app.WebSynchronized;
            Duration = app.Duration;
            PresenceState = app.PresenceState;
            ParticipationConfirmed = app.ParticipationConfirmed;
            Patients = new List<Patient>();
            if (app.Patients != null && app.Patients.Count > 0)
            {
                foreach (var pt in app.Patients)
                {
                    Patients.Add(new Patient(pt));
                }
            }
        }

        /// <summary>
        /// Reads one database row whose indices follow GetTableDescription. Column 15
        /// (primary_appointment) is not read, and column 14 goes to WebSynchronized, whose setter
        /// discards it. The boolean and int columns are unboxed directly, so they must hold exactly
        /// bool and int or an InvalidCastException is thrown.
        /// </summary>
        public Appointment(object[] rec)
            : this()
        {
            Id = Guid.Parse(rec[0].ToString());
            CalendarId = Guid.Parse(rec[1].ToString());
            Date = Convert.ToDateTime(rec[2]);
            // The time columns are parsed from their string form, which matches the
            // TimeSpan.ToString text that CreateDbRecord stores, for example "09:30:00".
            BeginTime = TimeSpan.Parse(rec[3].ToString());
            EndTime = TimeSpan.Parse(rec[4].ToString());
            Label = rec[5].ToString();
            Activity = rec[6].ToString();
            Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), rec[7].ToString());
            Note = rec[8].ToString();
            FreeAppointment = (bool)rec[9];
            Source = (AppointmentSource)Enum.Parse(typeof(AppointmentSource), rec[10].ToString());
            MaxPatientNum = (int)rec[11];
            PrivateEvent = (bool)rec[12];
            PreAppointment = (bool)rec[13];
            WebSynchronized = (bool)rec[14];
            Duration = (int)rec[16];
            Canceled = (bool)rec[17];
            ClickDocNotifyOff = (bool)rec[18];
        }

        /// <summary>
        /// Builds the appointment from its row and then adds one patient per row of pres. A
        /// patient's fields may first be seeded from the XML request in the matching dbXmls row,
        /// after which the pres columns overwrite the identity fields.
        /// </summary>
        public Appointment(object[] values, object[,] pres, object[,] dbXmls)
            : this(values)
        {
            for (int i = 0; i < pres.GetLength(0); i++)
            {
                Patient pr = new Patient();
                // When row i has a non-blank request XML, the first patient parsed from it becomes
                // the starting object, so its contacts and other data survive. Otherwise an empty
                // Patient is used.
                if (dbXmls.GetLength(0) > i)
                {
                    var xml = dbXmls[i, 0].ToString();
                    if (!string.IsNullOrWhiteSpace(xml))
                    {
                        global::EBooking.EServices.AppointmentRequest eRequest = new global::EBooking.EServices.AppointmentRequest(xml);
                        var appointment = eRequest.ToAppointment(null);
                        if (appointment != null && appointment.Patients != null && appointment.Patients.Count > 0)
                        {
                            pr = appointment.Patients[0];
                        }
                    }
                }

                // Column 0 of pres is not read. Columns 1 to 3 are always required, and the
                // forename and surname columns are read only when the array is wide enough.
                pr.PatientAisId = pres[i, 1].ToString();
                pr.Name = pres[i, 2].ToString();
                pr.Rc = pres[i, 3].ToString();
                if (pres.GetLength(1) > 4)
                {
                    pr.ForeName = pres[i, 4].ToString();
                }
                if (pres.GetLength(1) > 5)
                {
                    pr.SureName = pres[i, 5].ToString();
                }
                Patients.Add(pr);
            }

            // Keeps every non-blank stored request as an XmlElement. A DBNull cell converts to an
            // empty string and is skipped, so EsAppointments stays null when no row has XML.
            for (int i = 0; i < dbXmls.GetLength(0); i++)
            {
                var xml = dbXmls[i, 0].ToString();
                XmlDocument xmlDocument = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities referenced
                // by the stored XML.
                xmlDocument.XmlResolver = null;
                if (string.IsNullOrWhiteSpace(xml))
                {
                    continue;
                }
                xmlDocument.LoadXml(xml);
                if (EsAppointments == null)
                {
                    EsAppointments = new List<XmlElement>();
                }
                EsAppointments.Add(xmlDocument.DocumentElement);
            }
        }

        #region Interface members Offline Model

        [DataMember]
        public string Activity { get; set; }

        [DataMember]
        public int AuthorUserID { get; set; }

        [DataMember]
        public System.Xml.XmlElement ClickDocAppointmentRequest;

        [DataMember]
        public System.Xml.XmlElement EsAppointmentRequest;

        [DataMember]
        public IList<System.Xml.XmlElement> EsAppointments;

        /// <summary>
        /// Combines the calendar date with the start offset. For example, a Date of midnight and a
        /// BeginTime of 09:30 give 09:30 on that day. Any time part stored in Date is carried
        /// along.
        /// </summary>
        public DateTime BeginDateTime
        {
            get
            {
                return Date.Add(BeginTime);
            }
        }

        [DataMember]
        public TimeSpan BeginTime { get; set; }

        [DataMember]
        public Guid CalendarId { get; set; }

        [DataMember]
        public bool Canceled { get; set; }

        [DataMember]
        public AppointmentFace Color { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int Duration { get; set; }

        /// <summary>
        /// Only the first patient's work and personal e-mail contacts are joined with ", ". The
        /// result is an empty string when there are no patients, no contacts or no e-mails.
        /// </summary>
        public string Email
        {
            get
            {
                string strVys = string.Empty;
                if (Patients != null && Patients.Count > 0)
                {
                    var p = Patients.First();
                    if (p.Contacts != null)
                    {
                        var emails = p.Contacts.Where(cont => cont.Type == ContactType.WorkEmail || cont.Type == ContactType.PersonalEmail).Select(x => x.ContactValue).ToArray();
                        if (emails.Length > 0)
                        {
                            strVys = string.Join(", ", emails);
                        }
                    }
                }
                return strVys;
            }
        }

        [DataMember]
        public TimeSpan EndTime { get; set; }

        [DataMember]
        public EventData[] Events { get; set; }

        [DataMember]
        public bool FreeAppointment { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// True when any event has the e-mail-sent type. The constant is re-parsed as a Guid for
        /// each event compared.
        /// </summary>
        public bool IsEventEmail
        {
            get
            {
                bool izvEmail = false;
                if (Events != null)
                {
                    izvEmail = Events.Where(x => (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_EMAIL_SEND))).Count() > 0;
                }
                return izvEmail;
            }
        }

        public bool IsEventNote
        {
            get
            {
                // Counts a note as present only when it is non-null and non-empty, so a note of
                // only spaces still counts.
                return Note != null && Note.Length > 0;
            }
        }

        /// <summary>
        /// True when any event matches one of seven SMS-related event types, covering manual,
        /// automatic, bulk and save, date-change or cancel-triggered sends.
        /// </summary>
        public bool IsEventSms
        {
            get
            {
                bool izvEvSms = false;
                if (Events != null)
                {
                    izvEvSms = Events.Where(x => (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SEND_SMS_REALLY_SEND))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_AUTOMATIC_REMINDER))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_MANUAL_SEND))).Count() > 0;
                }
                return izvEvSms;
            }
        }

        /// <summary>
        /// True when a to-do task was either created or satisfied for this appointment.
        /// </summary>
        public bool IsEventTodoTask
        {
            get
            {
                bool izvEvCalRem = false;
                if (Events != null)
                {
                    izvEvCalRem = Events.Where(x => (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_TODOTASK_CREATED)) || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_TODOTASK_SATISFIED))).Count() > 0;
                }
                return izvEvCalRem;
            }
        }

        public bool IsEventFromClickDoc
        {
            get
            {
                return Source == AppointmentSource.ClickDoc;
            }
        }

        /// <summary>
        /// The property wraps a private field so that the serializer can store it under the member
        /// name "Label".
        /// </summary>
        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        [DataMember(Name = "Label")]
        private string label;

        [DataMember]
        public int MaxPatientNum { get; set; }

        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Like Email, this uses only the first patient, and it also counts contacts of type
        /// Unknown as phone numbers.
        /// </summary>
        public string Phone
        {
            get
            {
                string strVys = string.Empty;
                if (Patients != null && Patients.Count > 0)
                {
                    var p = Patients.First();
                    if (p.Contacts != null)
                    {
                        var phones = p.Contacts.Where(cont => cont.Type == ContactType.WorkPhone || cont.Type == ContactType.WorkMobile || cont.Type == ContactType.HomePhone || cont.Type == ContactType.Unknown).Select(x => x.ContactValue).ToArray();
                        if (phones.Length > 0)
                        {
                            strVys = string.Join(", ", phones);
                        }
                    }
                }
                return strVys;
            }
        }

        [DataMember]
        public bool PreAppointment { get; set; }

        [DataMember]
        public bool ClickDocNotifyOff { get; set; }

        [DataMember]
        public PresenceState PresenceState { get; set; }

        [DataMember]
        public DateTime PresenceStateDate { get; set; }

        [DataMember]
        public bool ParticipationConfirmed { get; set; }

        /// <summary>
        /// Picks the newest of the positive, negative and unrecognized SMS-reply events and maps
        /// its type to the result.
        /// </summary>
        public ParticipationBySmsReply ParticipationBySmsReply
        {
            get
            {
                ParticipationBySmsReply vys = ParticipationBySmsReply.Unknown;
                if (Events != null)
                {
                    // Events whose Time text does not parse sort as DateTime.MinValue, so any
                    // parseable time wins. On equal times the stable ordering keeps array order,
                    // so the earlier entry in Events is chosen.
                    EventData ed = Events.Where(x => (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED))
                        || (x.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED)))
                        .OrderByDescending(x => DateTime.TryParse(x.Time, out DateTime resultDate) ? resultDate : DateTime.MinValue)
                        .FirstOrDefault();

                    if (ed != null)
                    {
                        if (ed.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED))// ParticipationYes
                        {
                            vys = ParticipationBySmsReply.Confirmed;
                        }
                        else if (ed.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED)) // ParticipationNo
                        {
                            vys = ParticipationBySmsReply.Declined;
                        }
                        else if (ed.EventTypeId == Guid.Parse(EventConstants.EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED)) // ParticipationOther
                        {
                            vys = ParticipationBySmsReply.Unrecognized;
                        }
                    }
                }
                return vys;
            }
        }

        [DataMember]
        public Guid? PrimaryAppointment { get; set; }

        [DataMember]
        public bool PrivateEvent { get; set; }

        [DataMember]
        public AppointmentSource Source { get; set; }

        /// <summary>
        /// Always reads false and ignores assignments. Serialization therefore always writes false,
        /// and Equals and CrearteChangeRec never see a difference here.
        /// </summary>
        [DataMember]
        public bool WebSynchronized
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Returns a fresh array snapshot on each call. Edits to the returned list never reach
        /// Patients, and Add on it throws because arrays are fixed-size.
        /// </summary>
        IList<IPatient> IAppointment.Patients
        {
            get
            {
                IPatient[] p = new IPatient[Patients.Count];
                for (int i = 0; i < Patients.Count; i++)
                {
                    p[i] = Patients[i];
                }
                return p;
            }
        }

        [DataMember]
        public IList<Patient> Patients;
        #endregion Interface members Offline Model

        /// <summary>
        /// Lists the database column names in row order. CreateDbRecord sizes its array from this
        /// list, and the row constructor reads indices 0 to 18 in the same order.
        /// </summary>
        public static string[] GetTableDescription()
        {
            string[] desc = new string[]{
                "id",
                "calendar_id",
                "date",
                "begin_time",
                "end_time",
                "label",
                "activity",
                "color",
                "note",
                "free_appointment",
                "source",
                "max_patient_num",
                "private_event",
                "pre_appointment",
                "web_synchronized",
                "primary_appointment",
                "duration",
                "canceled",
                "clickdoc_notify_off"
            };

            return desc;
        }

        /// <summary>
        /// The switch defaults to off. ssIntfData below defaults to on, so ToString writes full XML
        /// unless that switch is configured off.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(Appointment).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(Appointment).ToString(), "0");

        private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(Appointment).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(Appointment).ToString() + " Data", "1");

        /// <summary>
        /// Reads one serialized Appointment without closing the caller's stream, so the caller
        /// still owns it and must dispose it.
        /// </summary>
        public static Appointment LoadFromStream(Stream stream)
        {
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Appointment));

            System.Xml.XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.CloseInput = false;
            Appointment retApp;
            using (XmlReader xmlReader = XmlReader.Create(stream, xmlReaderSettings))
            {
                retApp = serializer.ReadObject(xmlReader) as Appointment;
            }
            return retApp;
        }

        /// <summary>
        /// Builds a log string of the previous values of every field that differs between prev and
        /// this, as "Name=oldValue|" pairs. For example, a start moved from 09:30 gives
        /// "BeginTime=09:30:00|". The result is an empty string when nothing tracked differs.
        /// Canceled, Events, PrimaryAppointment and PresenceStateDate are not compared.
        /// </summary>
        public string CrearteChangeRec(Appointment prev)
        {
            string rec = "";

            if (this.CalendarId != prev.CalendarId)
            {
                rec += "CalendarId=" + prev.CalendarId.ToString() + "|";
            }
            if (this.Date != prev.Date)
            {
                // Only the date part of the previous date is written, in sortable "s" format, so
                // its time part always reads 00:00:00.
                rec += "Date=" + prev.Date.Date.ToString("s") + "|";
            }
            if (this.BeginTime != prev.BeginTime)
            {
                rec += "BeginTime=" + prev.BeginTime.ToString("c") + "|";
            }
            if (this.EndTime != prev.EndTime)
            {
                rec += "EndTime=" + prev.EndTime.ToString("c") + "|";
            }
            if (this.Label != prev.Label)
            {
                rec += "Label=" + prev.Label + "|";
            }
            if (this.Activity != prev.Activity)
            {
                rec += "Activity=" + prev.Activity + "|";
            }
            if (this.Color != prev.Color)
            {
                rec += "Color=" + prev.Color.ToString() + "|";
            }
            if (this.Note != prev.Note)
            {
                rec += "Note=" + prev.Note + "|";
            }
            if (this.FreeAppointment != prev.FreeAppointment)
            {
                rec += "FreeAppointment=" + prev.FreeAppointment.ToString() + "|";
            }
            if (this.Source != prev.Source)
            {
                rec += "Source=" + prev.Source.ToString() + "|";
            }
            if (this.MaxPatientNum != prev.MaxPatientNum)
            {
                rec += "MaxPatientNum=" + prev.MaxPatientNum.ToString() + "|";
            }
            if (this.PrivateEvent != prev.PrivateEvent)
            {
                rec += "PrivateEvent=" + prev.PrivateEvent.ToString() + "|";
            }
            if (this.PreAppointment != prev.PreAppointment)
            {
                rec += "PreAppointment=" + prev.PreAppointment.ToString() + "|";
            }
            if (this.ClickDocNotifyOff != prev.ClickDocNotifyOff)
            {
                rec += "ClickDocNotifyOff=" + prev.ClickDocNotifyOff.ToString() + "|";
            }
            if (this.WebSynchronized != prev.WebSynchronized)
            {
                rec += "WebSynchronized=" + prev.WebSynchronized.ToString() + "|";
            }
            if (this.Duration != prev.Duration)
            {
                rec += "Duration=" + prev.Duration.ToString() + "|";
            }

            if (this.PresenceState != prev.PresenceState)
            {
                rec += "PresenceState=" + prev.PresenceState.ToString() + "|";
            }
            if (this.ParticipationConfirmed != prev.ParticipationConfirmed)
            {
                rec += "ParticipationConfirmed=" + prev.ParticipationConfirmed.ToString() + "|";
            }

            // Patients are matched only by PatientAisId, and a null list counts as empty. For
            // example, this holding {A,B} and prev holding {B,C} appends "Patient+=A|Patient-=C|".
            if ((this.Patients != null && this.Patients.Count > 0) || (prev.Patients != null && prev.Patients.Count > 0))
            {
                foreach (var pp in this.Patients ?? Enumerable.Empty<Patient>())
                {
                    bool ok = false;
                    foreach (var ppOld in prev.Patients ?? Enumerable.Empty<Patient>())
                    {
                        if (pp.PatientAisId == ppOld.PatientAisId)
                        {
                            ok = true;
                        }
                    }
                    if (!ok)
                    {
                        rec += "Patient+=" + pp.PatientAisId + "|";
                    }
                }

                foreach (var pp in prev.Patients ?? Enumerable.Empty<Patient>())
                {
                    bool ok = false;
                    foreach (var ppn in this.Patients ?? Enumerable.Empty<Patient>())
                    {
                        if (ppn.PatientAisId == pp.PatientAisId)
                        {
                            ok = true;
                        }
                    }
                    if (!ok)
                    {
                        rec += "Patient-=" + pp.PatientAisId + "|";
                    }
                }
            }
            return rec;
        }

        /// <summary>
        /// Produces a row in GetTableDescription order for storage. Index 14 is always false, and
        /// index 15 (primary_appointment) is always an empty string.
        /// </summary>
        public object[] CreateDbRecord(bool dontResetCancelStatus)
        {
            var record = new object[GetTableDescription().Length];
            record[0] = Id.ToString();
            record[1] = CalendarId.ToString();
            record[2] = Date;
            record[3] = BeginTime.ToString();
            record[4] = EndTime.ToString();
            record[5] = Label ?? "";
            // Activity is trimmed on the way out, and null text fields become empty strings so the
            // row holds no nulls.
            record[6] = Activity?.Trim() ?? "";
            record[7] = Color.ToString();
            record[8] = Note ?? "";
            record[9] = FreeAppointment;
            record[10] = Source.ToString();
            record[11] = MaxPatientNum;
            record[12] = PrivateEvent;
            record[13] = PreAppointment;
            record[14] = false;
            record[15] = "";
            record[16] = Duration;
            // Canceled is stored only when the caller asks to keep it. Otherwise every saved row
            // is written as not canceled.
            record[17] = dontResetCancelStatus ? Canceled : false;
            record[18] = ClickDocNotifyOff;
            return record;
        }

        /// <summary>
        /// Compares the scalar fields only, so two appointments with different patients, events or
        /// PresenceStateDate can still be equal. Color is compared by its name.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            Appointment p = obj as Appointment;
            if ((System.Object)p == null)
                return false;

            if (Activity == p.Activity && BeginTime == p.BeginTime && CalendarId == p.CalendarId && Canceled == p.Canceled &&
                (Color.ToString()) == (p.Color.ToString()) && Date == p.Date && Duration == p.Duration && EndTime == p.EndTime &&
                FreeAppointment == p.FreeAppointment && Id == p.Id && Label == p.Label && MaxPatientNum == p.MaxPatientNum &&
                Note == p.Note && PreAppointment == p.PreAppointment && ClickDocNotifyOff == p.ClickDocNotifyOff && PrimaryAppointment == p.PrimaryAppointment &&
                PrivateEvent == p.PrivateEvent && Source == p.Source && WebSynchronized == p.WebSynchronized && (this.PresenceState) == (p.PresenceState))
                return true;

            return false;
        }

        /// <summary>
        /// The writer is disposed to flush the XML, but CloseOutput false leaves the caller's
        /// stream open. Callers such as ToString read the bytes afterwards.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Appointment));
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.CloseOutput = false;
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
            {
                serializer.WriteObject(xmlWriter, this);
            }
        }

        public override string ToString()
        {
            string ret;
            // With the data switch on, the full serialized XML is decoded as UTF-8 text.
            if (ssIntfData.Enabled)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    this.SaveToStream(stream);
                    ret = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            else
            {
                // The short form is Id|Canceled|CalendarId|Date|BeginTime|Label, using the default
                // formatting of each value.
                ret = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
                    Id, Canceled, CalendarId, Date, BeginTime, Label);
            }

            return ret;
        }
    }
}
