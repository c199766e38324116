/*
 * Strategy for a selection list with a select-all entry. It reports the select-all state, object
 * and text; applies a click in a single list or in the first or next stage of a double list; and
 * extracts the selected objects.
 */
namespace EBooking {
    public interface IMultiSelectListStrategy {
        bool IsAllSelected { get; }
        object SelectAllObject { get; }
        string SelectAllText { get; }
        /// <summary>
        /// Each Execute variant receives both the clicked object and the select-all object, so it
        /// can update either one.
        /// </summary>
        void Execute(EBooking.MultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj);
        void ExecuteInFirstSelection(EBooking.DoubleMultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj);
        void ExecuteInNextSelection(EBooking.DoubleMultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj);
        System.Collections.Generic.List<object> GetSelectedObjects(System.Collections.Generic.List<EBooking.ISelectable> list);
    }
}
