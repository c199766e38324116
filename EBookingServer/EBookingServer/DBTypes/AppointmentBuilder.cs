/*
 * Builds the contract Appointment from an AppointmentDB row, copying fields one by one and parsing
 * the begin and end times that the row holds as text.
 */
using System.Linq;

namespace EBookingServer.DBTypes
{
    public class AppointmentBuilder    
    {
        public static cz.valvivex.com.EBooking.Appointment GetAppointment(AppointmentDB appDb)
        {
            // TimeSpan.Parse throws on null or malformed text, so the times must be in a form such
            // as "08:30:00", as TimeSpan.ToString writes them in AppointmentDB's constructor.
            // Patients becomes a new list with each item cast to Patient; an item of any other
            // type makes Cast throw.
            return new cz.valvivex.com.EBooking.Appointment
            {
                BeginTime = System.TimeSpan.Parse(appDb.BeginTime),
                EndTime = System.TimeSpan.Parse(appDb.EndTime),
                Activity = appDb.Activity,
                AuthorUserID = appDb.AuthorUserID,
                CalendarId = appDb.CalendarId,
                Canceled = appDb.Canceled,
                Color = appDb.Color,
                Date = appDb.Date,
                Duration = appDb.Duration,
                FreeAppointment = appDb.FreeAppointment,
                Id = appDb.Id,
                Label = appDb.Label,
                MaxPatientNum = appDb.MaxPatientNum,
                Note = appDb.Note,
                Patients = appDb.Patients != null ? appDb.Patients.Cast<cz.valvivex.com.EBooking.Patient>().ToList() : null,
                PreAppointment = appDb.PreAppointment,
                ClickDocNotifyOff = appDb.ClickDocNotifyOff,
                PresenceState = appDb.PresenceState,
                PresenceStateDate = appDb.PresenceStateDate,
                PrimaryAppointment = appDb.PrimaryAppointment,
                PrivateEvent = appDb.PrivateEvent,
                Source = appDb.Source,
                WebSynchronized = appDb.WebSynchronized
            };
        }
    }
}
