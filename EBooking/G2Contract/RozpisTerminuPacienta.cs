/*
 * Data contract for the patient schedule that PrehledTerminuPacientaBuilder serializes, holding
 * full appointment presenters, calendars and doctors along with id-reference subsets.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking.G2Contract
{
    /// <summary>
    /// Serialized in the same namespace that the builder registers under the prefix "t".
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class RozpisTerminuPacienta
    {
        [DataMember]
        public Guid AisDbId;
        [DataMember]
        public PatientAppointmentPresenter[] Appointments;
        [DataMember]
        public Calendar[] Calendars;
        [DataMember]
        public CalendarRef CurrentUserCalendar;
        [DataMember]
        public AppointmentRef[] CurrentUserCalendarAppointments;
        [DataMember]
        public DoctorRef CurrentUserDoctor;
        [DataMember]
        public DateTime Datum;

        /// <summary>
        /// Computed from Datum using the current culture's long date pattern at serialization time;
        /// the empty setter lets the serializer read the value back but throws it away.
        /// </summary>
        [DataMember]
        public string DatumText
        {
            get { return Datum.ToString("D", CultureInfo.CurrentCulture); }
            set { }
        }

        [DataMember]
        public DoctorPresenter[] Doctors;
        [DataMember]
        public AppointmentSubset FutureAppointments;
        [DataMember]
        public AppointmentRef[] FutureCurrentUserCalendarAppointments;
        [DataMember]
        public AppointmentSubset PastAppointments;
        [DataMember]
        public AppointmentRef[] PastCurrentUserCalendarAppointments;
    }
}
