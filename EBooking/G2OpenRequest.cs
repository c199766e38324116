/*
 * A request of the host (G2) to show the calendar: at a date, in a calendar (by AIS id or by id)
 * or on an appointment. OpenRequest carries it through the open pipeline of MainWindowModel.Init,
 * which fills in the appointment and the calendar it resolves.
 */
using System;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class G2OpenRequest
    {
        public G2OpenRequest(DateTime? date, int g2CalendarId, Guid? appointmentId, Guid? calendarId)
        {
            Date = date;
            G2CalendarId = g2CalendarId > 0 ? g2CalendarId : (int?)null;
            AppointmentId = appointmentId;
            CalendarId = calendarId;
        }

        public DateTime? Date { get; }
        public int? G2CalendarId { get; }
        public Guid? AppointmentId { get; }
        public Guid? CalendarId { get; }

        /// <summary>The host names no place: the calendar opens at the present time.</summary>
        public bool IsDefaultPosition => Date == null && G2CalendarId == null && AppointmentId == null && CalendarId == null;

        public override string ToString()
        {
            return string.Format("G2OpenRequest|{0:o}|{1}|{2}|{3}", Date, G2CalendarId, AppointmentId, CalendarId);
        }
    }

    public class OpenRequest
    {
        public OpenRequest(G2OpenRequest g2OpenRequest)
        {
            G2OpenRequest = g2OpenRequest;
        }

        public G2OpenRequest G2OpenRequest { get; }

        /// <summary>The (not cancelled) appointment to show.</summary>
        public AppointmentCli Appointment { get; set; }

        public Guid? CalendarId { get; set; }

        public DateTime? Date { get; set; }

        public override string ToString()
        {
            return string.Format("OpenRequest|{0}|{1}|{2}|{3:o}", G2OpenRequest, Appointment != null ? Appointment.Id.ToString() : "", CalendarId, Date);
        }
    }
}
