/*
 * Arguments the host passes to Open2, identifying the activity, appointment, calendar and
 * date-time as text, plus several integer ids and a work-unit flag.
 */
namespace EBooking {
    public interface IOpenStruct {
        string Activity { get; set; }
        string AppointmentId { get; set; }
        string CalendarId { get; set; }
        string Datetime { get; set; }
        int G2CalenId { get; set; }
        bool IsWorkUnit { get; set; }
        int PacId { get; set; }
        int UserId { get; set; }
    }
}
