/*
 * Adds an AppointmentUid setter that hides the inherited getter-only member.
 */
namespace EBookingServer.sdkassist
{
    public interface ISdkAppointmentRequestModificatable : ISdkAppointmentRequest
    {
        new string AppointmentUid { set; }
    }
}
