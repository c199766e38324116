/*
 * Display model for one of a patient's future appointments, filled through its setters by the
 * creating code. Two computed flags mark missed appointments as excused or not excused, depending
 * on both the appointment's presence state and the parent's marking switches. A handler subscribed
 * to the parent re-raises those two properties when either switch changes. Dispose must be called
 * to detach that handler from the parent.
 */
using System;
using System.Collections.Generic;
using cz.valvivex.com.EBooking;
using System.ComponentModel;
using System.Xml;
using System.Diagnostics;

namespace EBooking
{
    //Základní informace o budoucím termínu pacienta
    public class PatientAppPresenter : INotifyPropertyChanged, IDisposable
	{
        public event PropertyChangedEventHandler PropertyChanged;  
        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the exact delegate instance added in the
        /// constructor.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;
        
        /// <summary>
        /// Presenter je zrazaložen na vnější informaci
        /// </summary>
        /// <param name="parent">Odkud je objekt spawnován</param>
        public PatientAppPresenter(IPatientAppPresenterParent parent)
        {
            this.parent = parent;
            //trubince pro zavislosti na patent objektu
            this.propertyChangedHandler = (object s, PropertyChangedEventArgs e) =>
            {
                // Both computed flags are re-raised on either switch change, because the excused
                // flag also depends on the not-excused result.
                if (e.PropertyName == "MarkNotPresentNotExcusedPatients" || e.PropertyName == "MarkNotPresentButExcusedPatients")
                {
                    var rema = PropertyChanged;
                    if (rema != null)
                    {
                        rema(this, new PropertyChangedEventArgs("IsMarkedNotPresButExcAbsence"));
                        rema(this, new PropertyChangedEventArgs("IsMarkedNotPresNotExcAbsence"));
                    }
                }
            };

            parent.PropertyChanged += this.propertyChangedHandler;
        }
        public string Activity
        {
            get { return this.activity; }
            set { this.activity = value; }
        }
        public AppointmentCli App
        {
            get { return this.app; }
            set { this.app = value; } 
        }
        
        public string AppointmentTime
        {
            // Formats as hours and minutes. For example, 8:30 to 9:15 shows "08:30-09:15".
            get { return this.beginTime.ToString("hh\\:mm").ToString() + "-" + this.endTime.ToString("hh\\:mm").ToString();}
        }
        public TimeSpan BeginTime
        {
            get { return this.beginTime; }
            set { this.beginTime = value; }
        }
        public string Calendar
        {
            get { return this.calendar; }
            set { this.calendar = value; } 
        }

        public bool Canceled
        {
            get { return this.canceled; }
            set { this.canceled = value; } 
        }
        public DateTime Date
        {
            get { return this.date; }
            set { this.date = value; }
        }
        public TimeSpan EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }
        public IList<XmlElement> EsAppointment
        {
            get { return this.esAppointment; }
            set { this.esAppointment = value; }
        }
        /// <summary>
        /// Je termín stále relevantní
        /// </summary>
        public bool IsActual
        {
            // Compares with today's date at midnight, so an appointment dated today still counts
            // as relevant all day.
            get { return this.date >= DateTime.Now.Date; }
        }
        /// <summary>
        /// Je termín z nonáda
        /// </summary>
        public bool IsEsAppointment
        {
            // Only online booking counts here. Kiosk bookings do not.
            get { return this.source == AppointmentSource.BOOKING; }
        }
        /// <summary>
        /// Pokud je dostavka omluvená
        /// </summary>
        public bool IsMarkedNotPresButExcAbsence
        {
            get
            {
                // The not-excused mark takes precedence, so an appointment is never marked both
                // ways.
                if (this.IsMarkedNotPresNotExcAbsence)
                {
                    return false;
                }
                else
                {
                    return ((this.presenceState == PresenceState.NotPresentedButExcused) && this.parent.MarkNotPresentButExcusedPatients);
                }
            }
        }
        
        /// <summary>
        /// Pokud je dostavka neomluvená
        /// </summary>
        public bool IsMarkedNotPresNotExcAbsence
        {
            get
            {
                {
                    // True only when the presence state is not present and not excused, and the
                    // parent's matching marking switch is on.
                    return ((this.presenceState == PresenceState.NotPresentedNotExcused) && this.parent.MarkNotPresentNotExcusedPatients);
                }
            }
        }

        public string Label
        {
            get { return this.label; }
            set { this.label = value; }
        }
        public string Note
        {
            get { return this.note; }
            set { this.note = value; }
        }
        public PresenceState PresenceState
        {
            get { return this.presenceState; }
            set { this.presenceState = value; }
        }
        public AppointmentSource Source
        {
            get { return this.source; }
            set { this.source = value; }
        }
        #region internal
        string activity;
        AppointmentCli app;
        TimeSpan beginTime;
        string calendar;
        bool canceled;
        DateTime date;
        TimeSpan endTime;
        IList<XmlElement> esAppointment;
        string label;
        string note;
        IPatientAppPresenterParent parent;
        PresenceState presenceState;
        AppointmentSource source;

        public void Dispose()
        {
            // Without this, the parent would keep the presenter alive and keep raising
            // notifications on it.
            this.parent.PropertyChanged -= this.propertyChangedHandler;
        }
        #endregion
    }

}
