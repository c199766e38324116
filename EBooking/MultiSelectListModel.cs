/*
 * Backs a window with one list of selectable items (the single-list sibling of DoubleMultiSelectListModel).
 * The list may start with a select-all entry; every item's PropertyChanged goes to the strategy, which
 * decides how the other items react. Setting SearchText shows only the items whose title matches, from a
 * snapshot of the unfiltered contents taken at the first non-empty search and restored when it is cleared.
 * GetSelectedObjects asks the strategy for the selection over the full contents, hidden items included.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    /// <summary>
    /// Owns the items' PropertyChanged subscriptions. Items gain and lose them through
    /// itemsSource's CollectionChanged, and Dispose removes whatever subscriptions are left.
    /// </summary>
    public class MultiSelectListModel : IMultiSelectListModel, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the select-all entry's text, object and initial state, and decides every
        /// reaction to an item change. The model only routes events to it.
        /// </summary>
        private readonly IMultiSelectListStrategy selectStrategy;
        /// <summary>
        /// Null when no select-all entry was created. Both strategies return at once when they
        /// receive a null entry.
        /// </summary>
        private readonly SelectableObject selectAllItem;
        private readonly ObservableCollection<ISelectable> itemsSource = new ObservableCollection<ISelectable>();
        /// <summary>
        /// Snapshot of the full contents while a search is active, and null otherwise. Every member
        /// that must also see hidden items reads this before itemsSource.
        /// </summary>
        private List<ISelectable> itemsOriginal;
        private string searchText = string.Empty;
        private string firstBtnText = "Uložit";
        private string secondBtnText = "Zavřít";

        public MultiSelectListModel(IEnumerable<ISelectable> objects, string title, IMultiSelectListStrategy selectStrategy, string firstBtnText = "", string secondBtnText = "")
        {
            this.selectStrategy = selectStrategy;
            Title = title;
            // Attached before any item is added, so the select-all entry and each item get their
            // PropertyChanged subscription through the handler.
            itemsSource.CollectionChanged += itemsSource_CollectionChanged;
            // Same rule as DoubleMultiSelectListModel: no select-all entry for the two ALL_ITEMS_SELECTED markers.
            if (selectStrategy.SelectAllObject == null || (selectStrategy.SelectAllObject is Guid &&
                (Guid)selectStrategy.SelectAllObject != UserControlsModels.MultiselectComboActivitiesModel.ALL_ITEMS_SELECTED && (Guid)selectStrategy.SelectAllObject != UserControlsModels.MultiselectComboFreeTimeBlocksModel.ALL_ITEMS_SELECTED))
            {
                // A non-null SelectAllObject yields an entry only when it is a Guid other than
                // both markers; any other non-null object gives no entry. The entry starts checked
                // exactly when the strategy's IsAllSelected is true.
                selectAllItem = new SelectableObject(selectStrategy.SelectAllObject, selectStrategy.SelectAllText, selectStrategy.IsAllSelected);
                itemsSource.Add(selectAllItem);
            }
            // A null sequence leaves only the select-all entry, if one was created.
            foreach (var item in objects ?? Enumerable.Empty<ISelectable>())
            {
                itemsSource.Add(item);
            }
            // A null or empty button text keeps the default label.
            if (!string.IsNullOrEmpty(firstBtnText)) this.firstBtnText = firstBtnText;
            if (!string.IsNullOrEmpty(secondBtnText)) this.secondBtnText = secondBtnText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; }

        public ObservableCollection<ISelectable> ItemsSource => itemsSource;

        public List<ISelectable> ObjectsList
        {
            // Builds a new list on each call. It includes the select-all entry and, during a
            // search, the hidden items, so changing the returned list never changes the model.
            get { return (itemsOriginal ?? itemsSource.ToList()).ToList(); }
            set
            {
                // Dropping the snapshot shows the new contents unfiltered, and the next non-empty
                // search takes its snapshot from them.
                itemsOriginal = null;
                itemsSource.Clear();
                if (selectAllItem != null) itemsSource.Add(selectAllItem);
                // A null value leaves only the select-all entry, if any.
                foreach (var item in value ?? new List<ISelectable>()) itemsSource.Add(item);
                OnPropertyChanged(nameof(ObjectsList));
            }
        }

        public string FirstBtnText => firstBtnText;

        public string SecondBtnText => secondBtnText;

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Null is stored as empty, so filterItems never calls Trim on null.
                searchText = value ?? string.Empty;
                filterItems();
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public List<object> GetSelectedObjects()
        {
            return selectStrategy.GetSelectedObjects(itemsOriginal ?? itemsSource.ToList());
        }

        /// <summary>
        /// The WithoutAll strategy calls this from inside Execute, so the inStrategy guard stops
        /// each cleared item from running the strategy again. Items hidden by a search are cleared
        /// as well.
        /// </summary>
        public void DeselectAllExcept(ISelectable keep)
        {
            foreach (var item in itemsOriginal ?? itemsSource.ToList())
                if (!object.Equals(keep, item))
                    item.IsSelected = false;
        }

        /// <summary>
        /// Handlers are removed from both the shown and the hidden items, because a search leaves
        /// hidden items subscribed.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in itemsSource.OfType<SelectableObject>()) item.PropertyChanged -= item_PropertyChanged;
            itemsSource.Clear();
            // Detached after Clear. Clear's Reset carries no OldItems, so the handler would remove
            // nothing at that point anyway.
            itemsSource.CollectionChanged -= itemsSource_CollectionChanged;
            if (itemsOriginal != null)
            {
                foreach (var item in itemsOriginal.OfType<SelectableObject>()) item.PropertyChanged -= item_PropertyChanged;
                itemsOriginal = null;
            }
        }

        private void filterItems()
        {
            // Text made only of whitespace counts as empty; for example "  " restores the full
            // list.
            if (searchText.Trim() == string.Empty)
            {
                if (itemsOriginal != null)
                {
                    // The snapshot is taken out before Clear and re-added with the collection
                    // handler attached. The handler's remove-then-add leaves one subscription per
                    // item.
                    var original = itemsOriginal;
                    itemsOriginal = null;
                    itemsSource.Clear();
                    foreach (var item in original) itemsSource.Add(item);
                }
                return;
            }
            if (itemsOriginal == null)
            {
                // Taken once per search session, so typing "no" and then "nov" filters the full
                // contents both times, not the previous result.
                itemsOriginal = itemsSource.ToList();
            }
            // While a search is active, any entry titled like the select-all text is hidden, the
            // select-all entry included.
            var filtered = itemsOriginal.Where(item => item.Title != selectStrategy.SelectAllText && CalendarNameFinder.Find(item.Title, searchText)).ToList();
            // items hidden by the filter keep reporting to the strategy
            itemsSource.CollectionChanged -= itemsSource_CollectionChanged;
            itemsSource.Clear();
            foreach (var item in filtered) itemsSource.Add(item);
            itemsSource.CollectionChanged += itemsSource_CollectionChanged;
        }

        private void itemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems.OfType<SelectableObject>())
                    item.PropertyChanged -= item_PropertyChanged;
            if (e.NewItems != null)
                foreach (var item in e.NewItems.OfType<SelectableObject>())
                {
                    // Clear raises a Reset without OldItems, so items removed that way keep their
                    // handler. Removing the handler before adding it stops a re-added item from
                    // being subscribed twice.
                    item.PropertyChanged -= item_PropertyChanged;
                    item.PropertyChanged += item_PropertyChanged;
                }
        }

        /// <summary>
        /// A single flag for the whole model: while the strategy runs, changes coming from any item
        /// are ignored.
        /// </summary>
        private bool inStrategy;

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // the changes the strategy makes on other items do not call it again
            if (inStrategy) return;
            inStrategy = true;
            // The finally block clears the flag even when the strategy throws, so later changes
            // still reach the strategy.
            try
            {
                // Any property change runs the strategy, not only a change of IsSelected. Only
                // SelectableObject items are subscribed, so the cast yields the changed item.
                selectStrategy.Execute(this, sender as SelectableObject, selectAllItem);
            }
            finally
            {
                inStrategy = false;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
