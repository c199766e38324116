/*
 * Read-only receipt fields: appointment ids, institution note and calendar id.
 */
namespace EBookingServer.sdkassist
{
    public interface ISdkAppointmentReceipt
    {
        string AppointmentUid { get;}
        string AppointmentIdAis { get; }
        string InstitutionNote { get; }
        string EServicesCalendarId { get; }
    }
}
