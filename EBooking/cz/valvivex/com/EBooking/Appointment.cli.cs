/*
 * Wraps an Appointment for display, printing and service exchange, forwarding almost every
 * property straight to the wrapped object. The wrapper adds behaviour that depends on the
 * IAppointmentConfig passed to every constructor. Event icon flags appear only when event icons
 * are enabled, the label comes from the first patient for appointments that take patients, and
 * absence marks for print follow the presence state and config switches. Inner exposes the wrapped
 * object, and stream saving, text and equality are handed to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using System.Linq;
using System.Runtime.Serialization;

using System.Xml;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using CxLibrary;
using EbookingContract;

namespace cz.valvivex.com.EBooking 
{
    [DataContract(
        Namespace = "http://cz.valvivex.com/" 
    )]
    public class AppointmentCli : IAppointment
    {
        /// <summary>
        /// Trace switch named appointmentcliData, built from the lowercased type name; its default
        /// value 1 leaves it enabled unless configuration sets it otherwise.
        /// </summary>
        private static readonly BooleanSwitch ssIntfData = new BooleanSwitch(
            typeof(AppointmentCli).Name.ToLowerInvariant() + "Data",
            "Protokoluje rozhranni " + typeof(AppointmentCli) + " Data", "1"
        ); 

        private IAppointmentConfig appointmentConfig;
        /// <summary>
        /// The wrapped appointment that holds all state; every constructor sets it, and the
        /// forwarding properties read and write it directly.
        /// </summary>
        Appointment inner;

        /// <summary>
        /// Keeps the given instance without copying it, so changes made through this wrapper are
        /// seen by anyone else holding inner.
        /// </summary>
        public AppointmentCli(Appointment inner, IAppointmentConfig appointmentConfig)
        {
            this.appointmentConfig = appointmentConfig ;
            this.inner = inner;
        }

        public AppointmentCli(IAppointmentConfig appointmentConfig)
        {
            this.appointmentConfig = appointmentConfig;
            this.inner = new Appointment();
        }

        /// <summary>
        /// Wraps a new Appointment built from app rather than app itself.
        /// </summary>
        public AppointmentCli(IAppointment app, IAppointmentConfig appointmentConfig)
        {
            this.appointmentConfig = appointmentConfig;
            this.inner = new Appointment(app);
        }

        /// <param name="rec"> Pole velikosti delky AP_XXXX </param>
        public AppointmentCli(object[] rec, IAppointmentConfig appointmentConfig)
            : this(appointmentConfig)
        {
            this.appointmentConfig = appointmentConfig;
            // The chained constructor first creates an empty Appointment, which is replaced here
            // by one built from rec.
            this.inner = new Appointment(rec);
        }

        public AppointmentCli(
            object[] values, object[,] pres,
            object[,] dbXmls, IAppointmentConfig appointmentConfig) : this(values,appointmentConfig)
        {
            this.appointmentConfig = appointmentConfig;

            // The chain first builds an Appointment from values alone, which is replaced here by
            // one built from values together with the presence and XML arrays.
            this.inner = new Appointment(values, pres, dbXmls);
        }

        public string Activity { get { return inner.Activity; } set { inner.Activity = value; } }
        public int AuthorUserID { get { return inner.AuthorUserID; } set { inner.AuthorUserID = value; } }
        public TimeSpan BeginTime { get { return inner.BeginTime; } set { inner.BeginTime = value; } }
        public Guid CalendarId { get { return inner.CalendarId; } set { inner.CalendarId = value; } }

        public bool Canceled
        {
            get { return inner.Canceled; }
            set { inner.Canceled = value; }
        }

        public AppointmentFace Color { get { return inner.Color; } set { inner.Color = value; } }
        public DateTime Date { get { return inner.Date; } set { inner.Date = value; } }
        public int Duration { get { return inner.Duration; } set { inner.Duration = value; } }
        public String Email { get { return inner.Email; } }
        public TimeSpan EndTime { get { return inner.EndTime; } set { inner.EndTime = value; } }
        public IList<XmlElement> EsAppointments { get { return inner.EsAppointments; } set { inner.EsAppointments = value; } }
        public System.Xml.XmlElement ClickDocAppointmentRequestXml { get { return inner.ClickDocAppointmentRequest; } set { inner.ClickDocAppointmentRequest = value; } }
        public EventData[] Events { get { return inner.Events; } set { inner.Events = value; } }

        public bool FreeAppointment
        {
            get { return inner.FreeAppointment; }
            set { inner.FreeAppointment = value; }
        }

        public Guid Id { get { return inner.Id; } set { inner.Id = value; } }
        public Appointment Inner { get { return inner; } }

        /// <summary>
        /// Each IsEvent flag reports inner's value only while event icons are enabled in the config
        /// and false otherwise, so turning icons off hides all five markers at once.
        /// </summary>
        public bool IsEventEmail
        {
            get
            {
                bool result = false;
                if (isEventIconsEnable)
                {
                    result = inner.IsEventEmail;
                }
                return result;
            }
        }

        public bool IsEventNote
        {
            get
            {
                bool result = false;
                if (isEventIconsEnable)
                {
                    result = inner.IsEventNote;
                }
                return result;
            }
        }

        public bool IsEventSms
        {
            get
            {
                bool result = false;
                if (isEventIconsEnable)
                {
                    result = inner.IsEventSms;
                }
                return result;
            }
        }

        public bool IsEventTodoTask
        {
            get
            {
                bool result = false;
                if (isEventIconsEnable)
                {
                    result = inner.IsEventTodoTask;
                }
                return result;
            }
        }

        public bool IsEventFromClickDoc
        {
            get
            {
                bool result = false;
                if (isEventIconsEnable)
                {
                    result = inner.IsEventFromClickDoc;
                }
                return result;
            }
        }

        public string Label
        {
            get
            {
                // When the appointment allows patients (MaxPatientNum non-zero) and has at least
                // one, the label is built from the first patient and inner.Label is ignored;
                // otherwise inner.Label is used, and a null result becomes an empty string. For
                // example, with MaxPatientNum 2 and patients A and B, only A's label is shown.
                string result = inner.Label;
                if (this.MaxPatientNum != 0 && this.Patients != null && this.Patients.Count != 0)
                {
                    IPatient firstPatient = Patients.First();
                    result = CxLibrary.Patient.BuildLabel(firstPatient, appointmentConfig, true, false);
                }

                if (result == null)
                {
                    result = string.Empty;
                }

                return result;
            }
            set
            {
                // The setter always writes inner.Label, but the getter shows that value only while
                // the patient rule above does not apply.
                inner.Label = value;
            }
        }

        public bool MarkNotPresentButExcusedInPrint
        {
            get
            {
                // True only when the patient is absent with an excuse, a config is present and its
                // MarkNotPresentButExcusedPatients switch is set to true; an unset switch counts
                // as false.
                if (this.PresenceState == PresenceState.NotPresentedButExcused
                     && this.appointmentConfig != null)
                {
                    if (appointmentConfig.MarkNotPresentButExcusedPatients.HasValue)
                    {
                        return appointmentConfig.MarkNotPresentButExcusedPatients.Value;
                    }
                }
                return false;
            }
        }

        public bool MarkNotPresentNotExcusedInPrint
        {
            get
            {
                // Same rule for patients absent without an excuse, driven by
                // MarkNotPresentNotExcusedPatients.
                if (this.PresenceState == PresenceState.NotPresentedNotExcused
                     && this.appointmentConfig != null)
                {
                    if (appointmentConfig.MarkNotPresentNotExcusedPatients.HasValue)
                    {
                        return appointmentConfig.MarkNotPresentNotExcusedPatients.Value;
                    }
                }
                return false;
            }
        }

        public int MaxPatientNum 
        {
            get
            {
                return inner.MaxPatientNum;
            }
            set
            {
                inner.MaxPatientNum = value;
            }
        }

        public string Note { get { return inner.Note; } set { inner.Note = value; } }
        public IList<Patient> Patients { get { return inner.Patients; } set { inner.Patients = value; } }
        public String Phone { get { return inner.Phone; } }
        public Boolean PreAppointment { get { return inner.PreAppointment; } set { inner.PreAppointment = value; } }
        /// <summary>
        /// Pokud je clickDocNotifyOff true  je na strane EBookingu notifikace vypnuta
        /// </summary>
        public bool ClickDocNotifyOff {  get { return inner.ClickDocNotifyOff; } set { inner.ClickDocNotifyOff = value; } }
        public PresenceState PresenceState { get { return inner.PresenceState; } set { inner.PresenceState = value; } }
        public DateTime PresenceStateDate { get { return inner.PresenceStateDate; } set { inner.PresenceStateDate = value; } }
        public Boolean ParticipationConfirmed { get { return inner.ParticipationConfirmed; } set { inner.ParticipationConfirmed = value; } }
        public ParticipationBySmsReply ParticipationBySmsReply { get { return inner.ParticipationBySmsReply; } }
        public Guid? PrimaryAppointment { get { return inner.PrimaryAppointment; } set { inner.PrimaryAppointment = value; } }
        public Boolean PrivateEvent { get { return inner.PrivateEvent; } set { inner.PrivateEvent = value; } }
        public AppointmentSource Source { get { return inner.Source; } set { inner.Source = value; } }
        public Boolean WebSynchronized { get { return inner.WebSynchronized; } set { inner.WebSynchronized = value; } }

        /// <summary>
        /// Interface callers get a new array holding the same patient references, so replacing an
        /// array slot leaves inner.Patients unchanged while changes to a patient object are shared;
        /// being an array, the returned list has a fixed size.
        /// </summary>
        IList<IPatient> IAppointment.Patients
        {
            get
            {
                // Vytvari kopii, takze nove pridavani jiz spravne v klietu uchova
                IPatient[] patients = new IPatient[inner.Patients.Count];

                for (int i = 0; i < inner.Patients.Count; i++)
                    patients[i] = inner.Patients[i];

                return patients;
            }
        }

        /// <summary>
        /// Equality is decided by inner, which receives the compared object as given.
        /// </summary>
        public override bool Equals(object obj)
        {
            return inner.Equals(obj);            
        }

        /// <summary>
        /// False when there is no config or its EventIcons setting is unset, so icon flags stay
        /// hidden by default.
        /// </summary>
        private bool isEventIconsEnable
        {
            get
            {
                if (this.appointmentConfig != null)
                {
                    if (appointmentConfig.EventIcons.HasValue)
                    {
                        return appointmentConfig.EventIcons.Value;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Writes the wrapped appointment; values the wrapper derives from the config, such as the
        /// patient label, are computed on read and are not stored in inner.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            inner.SaveToStream(stream);
        }

        public override string ToString()
        {
            return inner.ToString();
        }
    }
}
