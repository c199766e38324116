/*
 * Supplies the category list for holiday definition editing.
 */
namespace EBooking {
    public interface IHolidayDefinitionDataManager {
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> GetCategories();
    }
}
