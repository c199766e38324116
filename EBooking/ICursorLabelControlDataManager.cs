/*
 * Lookups the cursor label needs: one calendar by id and the list of users.
 */
namespace EBooking {
    public interface ICursorLabelControlDataManager {
        cz.valvivex.com.EBooking.Calendar GetCalendarById(System.Guid id);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.User> GetUsers();
    }
}
