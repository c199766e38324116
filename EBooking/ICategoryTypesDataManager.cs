/*
 * Reads and writes categories; the setter takes the edited list together with the original one.
 * The logged-user permission check is inherited.
 */
namespace EBooking {
    public interface ICategoryTypesDataManager : EBooking.IClientPermissionManager {
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> GetCategories();
        void SetCategories(System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> categories, System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> origCategs);
    }
}
