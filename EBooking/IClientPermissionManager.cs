/*
 * One permission check for the logged user, given a role, the appointment before and after a
 * change, and a calendar id.
 */
namespace EBooking {
    public interface IClientPermissionManager {
        EbookingContract.PermissionResponse IsLoggedUserInRole(EbookingContract.PermissionRole role, cz.valvivex.com.EBooking.AppointmentCli origApp, cz.valvivex.com.EBooking.AppointmentCli newApp, System.Guid calendarID);
    }
}
