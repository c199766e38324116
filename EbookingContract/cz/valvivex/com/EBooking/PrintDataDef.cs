/*
 * Flattens one appointment into printable fields, mostly strings, for data contract transfer. The
 * long constructor turns null strings into empty ones, passes RC through CxLibrary's formatter and
 * supplies a fixed color when none is given. The parameterless constructor leaves every property
 * at its default, for the serializer or for setting properties one by one.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using CalendarCntlTypes;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PrintDataDef
    {
        public PrintDataDef()
        {
        }

        public PrintDataDef(string calendarname, string patient, string phonenum, string doctor, DateTime startdate, TimeSpan begintime, TimeSpan endtime, int duration, string activity,
            string note, string patientnote, string rc, string zp, string patid, Guid calid, Guid appid,
            string email, string calendarNameShort, bool cancelled, DateTime presenceDate, string mobileNumber, string statusWeb,
            string cablePhoneNumber, AppointmentSource appSource, bool participationConfirmed, ParticipationBySmsReply participationBySmsReply, string appColor = null)
        {
            // Null strings become empty ones. patid and statusWeb are stored as given and can stay
            // null.
            this.CalendarName = calendarname ?? string.Empty;
            this.Patient = patient ?? string.Empty;
            this.Doctor = doctor ?? string.Empty;
            this.StartDate = startdate;
            this.BeginTime = begintime;
            this.EndTime = endtime;
            this.Duration = duration;
            this.Activity = activity ?? string.Empty;
            this.Note = note ?? string.Empty;
            this.PatientNote = patientnote ?? string.Empty;
            this.ZP = zp ?? string.Empty;
            this.RC = rc ?? string.Empty;
            // The null check runs first, so GetFormatedRc always receives a string, and its result
            // replaces RC.
            this.RC = CxLibrary.Patient.GetFormatedRc(RC);
            this.PhoneNumber = phonenum ?? string.Empty;
            this.PatientID = patid;
            this.CalendarID = calid;
            this.AppointmentID = appid;
            this.Email = email ?? string.Empty;
            this.CalendarNameShort = calendarNameShort ?? string.Empty;
            this.Cancelled = cancelled;
            this.PresenceDate = presenceDate;
            this.MobileNumber = mobileNumber ?? string.Empty;
            this.StatusWeb = statusWeb;
            this.AppSource = appSource;
            this.CablePhoneNumber = cablePhoneNumber ?? string.Empty;
            // A missing or null appColor falls back to MOBILE_APP_COLOR.
            AppColor = appColor ?? MOBILE_APP_COLOR;
            this.ParticipationConfirmed = participationConfirmed;
            this.ParticipationBySmsReply = participationBySmsReply;
        }

        /// <summary>
        /// This is the color used when the constructor gets no appColor.
        /// </summary>
        private const string MOBILE_APP_COLOR = "#B0C4DE";

        [DataMember()]
        public string Activity { get; set; }

        [DataMember()]
        public string AppColor { get; set; }

        [DataMember()]
        public Guid AppointmentID { get; set; }

        [DataMember()]
        public AppointmentSource AppSource { get; set; }

        [DataMember()]
        public TimeSpan BeginTime { get; set; }

        [DataMember()]
        public string CablePhoneNumber { get; set; }

        [DataMember()]
        public Guid CalendarID { get; set; }

        [DataMember()]
        public string CalendarName { get; set; }

        [DataMember()]
        public string CalendarNameShort { get; set; }

        [DataMember()]
        public bool Cancelled { get; set; }

        [DataMember()]
        public string Doctor { get; set; }

        [DataMember()]
        public int Duration { get; set; }

        [DataMember()]
        public string Email { get; set; }

        [DataMember()]
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Neither poor-presence mark is set by the constructor, so both stay false unless they are
        /// assigned afterwards.
        /// </summary>
        [DataMember()]
        public bool MarkPoorPresenceNotPresentedButExcused { get; set; }

        [DataMember()]
        public bool MarkPoorPresenceNotPresentedNotExcused { get; set; }

        [DataMember()]
        public string MobileNumber { get; set; }

        [DataMember()]
        public string Note { get; set; }

        [DataMember()]
        public string Patient { get; set; }

        [DataMember()]
        public string PatientID { get; set; }

        [DataMember()]
        public string PatientNote { get; set; }

        [DataMember()]
        public string PhoneNumber { get; set; }

        [DataMember()]
        public DateTime PresenceDate { get; set; }

        [DataMember()]
        public string RC { get; set; }

        [DataMember()]
        public DateTime StartDate { get; set; }

        [DataMember()]
        public string StatusWeb { get; set; }

        [DataMember()]
        public bool ParticipationConfirmed { get; set; }

        [DataMember()]
        public ParticipationBySmsReply ParticipationBySmsReply { get; set; }

        [DataMember()]
        public string ZP { get; set; }

        /// <summary>
        /// Gives the cancelled flag and the patient, for example "True - name".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", Cancelled.ToString(CultureInfo.InvariantCulture), Patient);
        }
    }
}
