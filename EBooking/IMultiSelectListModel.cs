/*
 * A titled, replaceable list of selectable objects.
 */
namespace EBooking {
    public interface IMultiSelectListModel {
        System.Collections.Generic.List<EBooking.ISelectable> ObjectsList { get; set; }
        string Title { get; }
    }
}
