/*
 * Backs a window with two alternative lists of selectable items, of which only one is shown at a
 * time, chosen by NextSelectionIsOn. Each list may start with a select-all entry, and every item's
 * PropertyChanged is routed through the CollectionChanged handlers to the strategy, which decides
 * how the other items react. Setting SearchText rebuilds both visible lists from snapshots of
 * their unfiltered contents; a snapshot is taken at the first non-empty search and restored when
 * the search is cleared. GetSelectedObjects asks the strategy for the selection over the shown
 * list's full contents, so items hidden by a search still count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EBooking
{
    public class DoubleMultiSelectListModel : IDisposable, INotifyPropertyChanged
    {
        // help variables for filter - store original content for future usage
        Queue<ISelectable> firstItemsOriginal = null;
        /// <summary>
        /// Plays the same role as firstItemsOriginal for the second list: null while no search is
        /// active, otherwise the full contents from before filtering.
        /// </summary>
        Queue<ISelectable> nextItemsOriginal = null;
        /// <summary>
        /// Select-all entries, null when the strategy's SelectAllObject rules them out; they are
        /// passed to the strategy on every selection change.
        /// </summary>
        SelectableObject selectAllFirstItem;
        SelectableObject selectAllNextItem;
        /// <summary>
        /// Supplies the select-all text and state, reacts to selection changes and extracts the
        /// selected objects.
        /// </summary>
        IMultiSelectListStrategy selectStrategy;
        ObservableCollection<ISelectable> _firstObjectsList;
        ObservableCollection<ISelectable> _nextObjectsList;
        string _firstSelectionTitle;
        string _nextSelectionTitle;
        string _selectionSwitchTitle;
        /// <summary>
        /// False shows the first list and true shows the second.
        /// </summary>
        bool _nextSelectionIsOn;
        string searchText = string.Empty;
        /// <summary>
        /// Default button captions, replaced only by non-empty constructor arguments.
        /// </summary>
        string _firstBtnText = "Uložit";
        string _secondBtnText = "Zpět";

        /// <summary>
        /// Both source lists are copied into new collections, so later changes to the passed lists
        /// do not reach the model.
        /// </summary>
        public DoubleMultiSelectListModel(List<ISelectable> _firstObjectsList, string firstTitle, List<ISelectable> _nextObjectsList, string nextTitle, string selectionSwitchTitle, IMultiSelectListStrategy selectStrategy,
            string firstBtnText = "", string secondBtnText = "")
        {
            // The handler is attached before inserting, so each item inserted gets its
            // PropertyChanged subscription; items must be SelectableObject because the handler
            // casts them.
            ObservableCollection<ISelectable> _firstObservable = new ObservableCollection<ISelectable>();
            _firstObservable.CollectionChanged += ObservableFirstObjectList_CollectionChanged;

            foreach (ISelectable _first in _firstObjectsList)
                _firstObservable.Insert(_firstObservable.Count(), _first);

            ObservableCollection<ISelectable> _nextObservable = new ObservableCollection<ISelectable>();
            _nextObservable.CollectionChanged += ObservableNextObjectList_CollectionChanged;

            foreach (ISelectable _next in _nextObjectsList)
                _nextObservable.Insert(_nextObservable.Count(), _next);

            this.selectStrategy = selectStrategy;
            // Add Select all options
            if (selectStrategy.SelectAllObject == null || (selectStrategy.SelectAllObject is Guid &&
                (Guid)selectStrategy.SelectAllObject != UserControlsModels.MultiselectComboActivitiesModel.ALL_ITEMS_SELECTED && (Guid)selectStrategy.SelectAllObject != UserControlsModels.MultiselectComboFreeTimeBlocksModel.ALL_ITEMS_SELECTED))
            {
                // The entry is added when SelectAllObject is null or a Guid other than the two
                // ALL_ITEMS_SELECTED constants. Either constant, or a non-null object of another
                // type, leaves both lists without the entry and the select-all fields null.
                // IsSelected is set before insertion, while no handler is attached yet, so the
                // initial state never reaches the strategy.
                selectAllFirstItem = new SelectableObject(selectStrategy.SelectAllObject, selectStrategy.SelectAllText);
                selectAllFirstItem.IsSelected = selectStrategy.IsAllSelected;
                _firstObservable.Insert(0, selectAllFirstItem);

                selectAllNextItem = new SelectableObject(selectStrategy.SelectAllObject, selectStrategy.SelectAllText);
                selectAllNextItem.IsSelected = selectStrategy.IsAllSelected;
                _nextObservable.Insert(0, selectAllNextItem);
            }

            this._firstObjectsList = _firstObservable;
            this._nextObjectsList = _nextObservable;

            _firstSelectionTitle = firstTitle;
            _nextSelectionTitle = nextTitle;
            _selectionSwitchTitle = selectionSwitchTitle;

            if (!String.IsNullOrEmpty(firstBtnText))
                _firstBtnText = firstBtnText;

            if (!String.IsNullOrEmpty(secondBtnText))
                _secondBtnText = secondBtnText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Window Variables

        public ObservableCollection<ISelectable> FirstObjectsList
        {
            get { return _firstObjectsList; }
        }

        public ObservableCollection<ISelectable> NextObjectsList
        {
            get { return _nextObjectsList; }
        }

        public string SearchText
        {
            get { return searchText; }
            // Every set refilters both lists, even with an unchanged value, and raises no
            // PropertyChanged; a null value makes the filters throw on Trim.
            set
            {
                searchText = value;
                filterFirstItemsList();
                filterNextItemsList();
            }
        }

        public string FirstBtnText
        {
            get { return _firstBtnText; }
            set { _firstBtnText = value; }
        }

        public string SecondBtnText
        {
            get { return _secondBtnText; }
            set { _secondBtnText = value; }
        }

        public string FirstSelectionTitle
        {
            get
            {
                return _firstSelectionTitle;
            }
        }

        public string NextSelectionTitle
        {
            get
            {
                return _nextSelectionTitle;
            }
        }

        public string SelectionSwitchTitle
        {
            get
            {
                return _selectionSwitchTitle;
            }
        }

        [Bindable(true)]
        public bool NextSelectionIsOn
        {
            get
            {
                return _nextSelectionIsOn;
            }
            set
            {
                if (_nextSelectionIsOn != value)
                {
                    _nextSelectionIsOn = value;
                    // These strings must match the property names below exactly, or bound
                    // visibilities stay stale.
                    this.OnPropertyChanged("NextSelectionIsOn");
                    this.OnPropertyChanged("FirstSelectionVisibilty");
                    this.OnPropertyChanged("NextSelectionVisibilty");
                }
            }
        }

        [Bindable(true)]
        public Visibility FirstSelectionVisibilty
        {
            get
            {
                // Exactly one of the two visibilities is Visible at any time.
                Visibility res = Visibility.Collapsed;

                if (!_nextSelectionIsOn)
                    res = Visibility.Visible;

                return res;
            }
        }

        [Bindable(true)]
        public Visibility NextSelectionVisibilty
        {
            get
            {
                Visibility res = Visibility.Collapsed;

                if (_nextSelectionIsOn)
                    res = Visibility.Visible;

                return res;
            }
        }
        #endregion

        #region Methods
        public void DeselectAllInFirstSelection()
        {
            SetSelectionToAllInFirstSelection(false);
        }

        public void DeselectAllInNextSelection()
        {
            SetSelectionToAllInNextSelection(false);
        }

        public void DeselectAllExceptInFirstSelection(ISelectable selectAllObj)
        {
            // Leaves selectAllObj and anything equal to it untouched and clears every other
            // visible item; each change reaches the strategy through the item handlers.
            foreach (ISelectable sel in _firstObjectsList)
                if (!selectAllObj.Equals(sel))
                    sel.IsSelected = false;
        }

        public void DeselectAllExceptInNextSelection(ISelectable selectAllObj)
        {
            foreach (ISelectable sel in _nextObjectsList)
                if (!selectAllObj.Equals(sel))
                    sel.IsSelected = false;
        }

        /// <summary>
        /// Empties both visible lists and detaches the list handlers; snapshots taken by a search
        /// are not touched.
        /// </summary>
        public void Dispose()
        {
            ClearFirstObjectsList();
            _firstObjectsList.CollectionChanged -= ObservableFirstObjectList_CollectionChanged;

            ClearNextObjectsList();
            _nextObjectsList.CollectionChanged -= ObservableNextObjectList_CollectionChanged;
        }

        public List<object> GetSelectedObjects()
        {
            List<object> res = new List<object>();
            
            // Reads only the list currently shown. While a search is active it passes that list's
            // snapshot, so items hidden by the filter, and any select-all entry, are included.
            if (NextSelectionIsOn)
            {
                if (nextItemsOriginal != null)
                {
                    res = selectStrategy.GetSelectedObjects(nextItemsOriginal.ToList());
                }
                else res = selectStrategy.GetSelectedObjects(_nextObjectsList.ToList());
            } else
            {
                if (firstItemsOriginal != null)
                {
                    res = selectStrategy.GetSelectedObjects(firstItemsOriginal.ToList());
                }
                else res = selectStrategy.GetSelectedObjects(_firstObjectsList.ToList());
            }

            return res;
        }

        public void SelectAllInFirstSelection()
        {
            SetSelectionToAllInFirstSelection(true);
        }

        public void SelectAllInNextSelection()
        {
            SetSelectionToAllInNextSelection(true);
        }
        #endregion

        #region Private methods
        void filterFirstItemsList()
        {
            if (_firstObjectsList != null)
            {
                // Text that is empty or only whitespace counts as no search: the snapshot, if any,
                // is copied back in its original order and then dropped.
                if (SearchText.Trim() == string.Empty)
                {
                    if (firstItemsOriginal != null)
                    {
                        ClearFirstObjectsList();
                        foreach (ISelectable item in firstItemsOriginal)
                        {
                            this.FirstObjectsList.Add(item);
                        }

                        firstItemsOriginal = null;
                    }
                }
                else
                {   // filter list by input criteria
                    var currentlyDisplayedFirstItems = _firstObjectsList.ToArray();
                    Queue<ISelectable> filteredFirstItems = new Queue<ISelectable>();

                    // The snapshot is taken only at the first non-empty search, so each later
                    // search filters the full original list rather than the previous result;
                    // narrowing and then widening the text brings back items the narrower text
                    // hid.
                    if (firstItemsOriginal == null)
                    {
                        firstItemsOriginal = new Queue<ISelectable>();

                        foreach (ISelectable currentlyDisplayedFirstItem in currentlyDisplayedFirstItems)
                        {
                            firstItemsOriginal.Enqueue(currentlyDisplayedFirstItem);
                        }

                    }

                    foreach (ISelectable item in firstItemsOriginal)
                    {
                        // The select-all entry never appears in filtered results; it is recognised
                        // by its title, so any item titled like SelectAllText is hidden too.
                        if (item.Title != selectStrategy.SelectAllText)
                        {
                            if (CalendarNameFinder.Find(item.Title, this.SearchText))
                            {
                                filteredFirstItems.Enqueue(item);
                            }
                        }
                    }

                    // Clearing and refilling replaces the visible items in place, so bindings keep
                    // the same collection instance.
                    ClearFirstObjectsList();
                    foreach (ISelectable filteredItem in filteredFirstItems)
                    {
                        _firstObjectsList.Add(filteredItem);
                    }
                }
            }
        }

        void filterNextItemsList()
        {
            // Runs the same algorithm as filterFirstItemsList on the second list and its own
            // snapshot.
            if (_nextObjectsList != null)
            {
                if (SearchText.Trim() == string.Empty)
                {
                    if (nextItemsOriginal != null)
                    {
                        ClearNextObjectsList();
                        foreach (ISelectable item in nextItemsOriginal)
                        {
                            this.NextObjectsList.Add(item);
                        }

                        nextItemsOriginal = null;
                    }
                }
                else
                {   // filter list by input criteria
                    var currentlyDisplayedNextItems = _nextObjectsList.ToArray();
                    Queue<ISelectable> filteredNextItems = new Queue<ISelectable>();

                    if (nextItemsOriginal == null)
                    {
                        nextItemsOriginal = new Queue<ISelectable>();

                        foreach (ISelectable currentlyDisplayedNextItem in currentlyDisplayedNextItems)
                        {
                            nextItemsOriginal.Enqueue(currentlyDisplayedNextItem);
                        }
                    }

                    foreach (ISelectable item in nextItemsOriginal)
                    {
                        if (item.Title != selectStrategy.SelectAllText)
                        {
                            if (CalendarNameFinder.Find(item.Title, this.SearchText))
                            {
                                filteredNextItems.Enqueue(item);
                            }
                        }
                    }

                    ClearNextObjectsList();
                    foreach (ISelectable filteredItem in filteredNextItems)
                    {
                        _nextObjectsList.Add(filteredItem);
                    }
                }
            }
        }

        private void ObservableFirstObjectList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            // Keeps item subscriptions in step with list membership: removed items stop reporting
            // and added ones start.
            if (e.OldItems != null)
                foreach (object t in e.OldItems)
                    ((SelectableObject)t).PropertyChanged -= SelectableFirstObjectPropertyChanged;

            if (e.NewItems != null)
                foreach (object t in e.NewItems)
                    ((SelectableObject)t).PropertyChanged += SelectableFirstObjectPropertyChanged;
        }

        private void ObservableNextObjectList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            if (e.OldItems != null)
                foreach (object t in e.OldItems)
                    ((SelectableObject)t).PropertyChanged -= SelectableNextObjectPropertyChanged;

            if (e.NewItems != null)
                foreach (object t in e.NewItems)
                    ((SelectableObject)t).PropertyChanged += SelectableNextObjectPropertyChanged;
        }

        private void SelectableFirstObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Handlers are detached from every visible item while the strategy runs, so the
            // selection changes it makes on other items do not call back into this method; they
            // are reattached afterwards. Any property change of an item triggers the strategy, not
            // only IsSelected.
            foreach (SelectableObject sel in _firstObjectsList)
            {
                sel.PropertyChanged -= SelectableFirstObjectPropertyChanged;
            }

            selectStrategy.ExecuteInFirstSelection(this, sender as SelectableObject, selectAllFirstItem);

            foreach (SelectableObject sel in _firstObjectsList)
            {
                sel.PropertyChanged += SelectableFirstObjectPropertyChanged;
            }
        }

        private void SelectableNextObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the first-list handler, passing selectAllNextItem to ExecuteInNextSelection.
            foreach (SelectableObject sel in _nextObjectsList)
            {
                sel.PropertyChanged -= SelectableNextObjectPropertyChanged;
            }
            
            selectStrategy.ExecuteInNextSelection(this, sender as SelectableObject, selectAllNextItem);

            foreach (SelectableObject sel in _nextObjectsList)
            {
                sel.PropertyChanged += SelectableNextObjectPropertyChanged;
            }
        }

        void SetSelectionToAllInFirstSelection(bool value)
        {
            // Touches only the items visible under the current filter, including the select-all
            // entry; each change goes through the item handlers to the strategy.
            foreach (ISelectable sel in _firstObjectsList)
                sel.IsSelected = value;
        }

        void SetSelectionToAllInNextSelection(bool value)
        {
            foreach (ISelectable sel in _nextObjectsList)
                sel.IsSelected = value;
        }

        private void ClearFirstObjectsList()
        {
            foreach (SelectableObject sel in _firstObjectsList)
                sel.PropertyChanged -= SelectableFirstObjectPropertyChanged;
            _firstObjectsList.Clear();
        }

        private void ClearNextObjectsList()
        {
            foreach (SelectableObject sel in _nextObjectsList)
                sel.PropertyChanged -= SelectableNextObjectPropertyChanged;
            _nextObjectsList.Clear();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }


}
