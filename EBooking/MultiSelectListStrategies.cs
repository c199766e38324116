/*
 * Selection rules of the multi-select lists (MultiSelectListModel, DoubleMultiSelectListModel).
 * WithAll: the select-all entry stands for every item: checking or unchecking it checks or unchecks all,
 * it is checked exactly while all other items are, and the selection is the checked items' objects.
 * WithoutAll: the select-all entry is an item of its own (e.g. "whole organisation"): checking it clears
 * the other items, checking another item clears it, and the selection includes its object when checked.
 */
using System.Collections.Generic;
using System.Linq;

namespace EBooking
{
    /// <summary>
    /// The select-all entry of this strategy carries a null object, and GetSelectedObjects uses
    /// that to tell the entry apart from real items.
    /// </summary>
    public class MultiSelectListStrategySelectAllWithAll : IMultiSelectListStrategy
    {
        public const string SELECT_ALL_TEXT = "Vše";

        /// <summary>
        /// The entry always starts unchecked; only apply can check it afterwards.
        /// </summary>
        public bool IsAllSelected => false;

        public object SelectAllObject => null;

        public string SelectAllText => SELECT_ALL_TEXT;

        public void Execute(MultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            // Works on the model's full contents, so checking the entry also checks items that a
            // search has hidden.
            apply(model.ObjectsList, selectedObj, selectAllObj);
        }

        public void ExecuteInFirstSelection(DoubleMultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            apply(model.FirstObjectsList.ToList(), selectedObj, selectAllObj);
        }

        public void ExecuteInNextSelection(DoubleMultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            apply(model.NextObjectsList.ToList(), selectedObj, selectAllObj);
        }

        public List<object> GetSelectedObjects(List<ISelectable> list)
        {
            // Example: the entry plus items A and B, with A checked, gives [A's object]. A real
            // item titled like the entry is still counted when its object is not null.
            return list.Where(s => s.IsSelected && !(s is SelectableObject so && so.Title == SELECT_ALL_TEXT && so.SelectedObject == null))
                .Select(s => s.SelectedObject).ToList();
        }

        private static void apply(List<ISelectable> items, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            // Nothing happens when there is no select-all entry or no changed item.
            if (selectAllObj == null || selectedObj == null) return;
            // Items are compared by reference, so only the entry instance itself is excluded.
            var others = items.Where(i => !ReferenceEquals(i, selectAllObj)).ToList();
            if (ReferenceEquals(selectedObj, selectAllObj))
            {
                // Each assignment fires that item's PropertyChanged, and the model's inStrategy
                // guard keeps it from calling apply again.
                foreach (var item in others) item.IsSelected = selectAllObj.IsSelected;
            }
            else
            {
                // Example: when all three other items are checked, the entry becomes checked;
                // unchecking one of them unchecks it. With no other items the entry stays
                // unchecked.
                selectAllObj.IsSelected = others.Count > 0 && others.All(i => i.IsSelected);
            }
        }
    }

    public class MultiSelectListStrategySelectAllWithoutAll : IMultiSelectListStrategy
    {
        /// <summary>
        /// The three values fill the strategy's three properties as given; the model reads them
        /// when it builds its select-all entry.
        /// </summary>
        public MultiSelectListStrategySelectAllWithoutAll(string selectAllText, object selectAllObject, bool isAllSelected)
        {
            SelectAllText = selectAllText;
            SelectAllObject = selectAllObject;
            IsAllSelected = isAllSelected;
        }

        public bool IsAllSelected { get; }

        public object SelectAllObject { get; }

        public string SelectAllText { get; }

        public void Execute(MultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            // Only an entry becoming checked triggers a reaction; unchecking any entry changes
            // nothing else.
            if (selectedObj == null || !selectedObj.IsSelected || selectAllObj == null) return;
            // Checking the entry clears every other item, hidden ones included; checking any other
            // item clears the entry.
            if (ReferenceEquals(selectedObj, selectAllObj)) model.DeselectAllExcept(selectAllObj);
            else selectAllObj.IsSelected = false;
        }

        public void ExecuteInFirstSelection(DoubleMultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            if (selectedObj == null || !selectedObj.IsSelected || selectAllObj == null) return;
            if (ReferenceEquals(selectedObj, selectAllObj)) model.DeselectAllExceptInFirstSelection(selectAllObj);
            else selectAllObj.IsSelected = false;
        }

        public void ExecuteInNextSelection(DoubleMultiSelectListModel model, SelectableObject selectedObj, SelectableObject selectAllObj)
        {
            if (selectedObj == null || !selectedObj.IsSelected || selectAllObj == null) return;
            if (ReferenceEquals(selectedObj, selectAllObj)) model.DeselectAllExceptInNextSelection(selectAllObj);
            else selectAllObj.IsSelected = false;
        }

        /// <summary>
        /// The entry's object is part of the result when it is checked; for example, the entry
        /// checked alone gives [its object].
        /// </summary>
        public List<object> GetSelectedObjects(List<ISelectable> list)
        {
            return list.Where(s => s.IsSelected).Select(s => s.SelectedObject).ToList();
        }
    }
}
