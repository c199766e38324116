/*
 * Holds the parameters for opening a calendar or appointment as an IOpenStruct. The class is
 * internal, so only this assembly can create it.
 */
namespace EBooking
{
    class OpenStruct : IOpenStruct
    {
        public string Activity { get; set; }
        public string AppointmentId { get; set; }
        public string CalendarId { get; set; }
        public string Datetime { get; set; }
        public int G2CalenId { get; set; }
        public bool IsWorkUnit { get; set; }
        public int PacId { get; set; }
        public int UserId { get; set; }
    }
}
