/*
 * Supplies the categories for category search as an array.
 */
namespace EBooking {
    public interface ICategorySearchModelParent {
        cz.valvivex.com.EBooking.Category[] GetCategories();
    }
}
