/*
 * A view model for a panel of calendars. It shows the parent's active calendars as item models,
 * keeps keyboard focus and a type-ahead search string, and passes pin, reorder and open requests
 * back to the parent. Most reads go through a short-lived snapshot of the parent's state. The
 * snapshot is rebuilt after 300 ms, or at once when the parent reports changes to its active,
 * pinned or single-selected calendars. Init must be called with the UI dispatcher. It subscribes
 * to the parent's PropertyChanged, moves those events onto the dispatcher, and turns them into
 * this model's own notifications. Dispose ends that subscription.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using EbookingContract.WorkingHours;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Reactive.Linq;
using static EBooking.MainWindowModel;

namespace EBooking
{
    /// <summary>
    /// Panel settings such as text size, name style and sort order are read and written straight on
    /// the parent. Calendar lists, the layout and the requested calendar are read through the
    /// cached snapshot.
    /// </summary>
    public class CalendarsPanelModel
        : ICalendarsPanelItemModel
        , INotifyPropertyChanged
        , IDisposable
        , ICalendarsPanelSettingsModel
    {
        public ICalendarsGroupsManagement CalendarsGroupsManagement;
        public ICalendarsManagementModelParent ParentCalendarsManagement;
        private CachedParentData cachedParentData;
        private Guid[] clickDocCalendarsWithPendingPreApps;
        private TimeSegmentFace[] filterByTimeSegmentColor;
        private CalendarsPanelTextSizeTypes textSizeType;
        private CalendarsPanelDisplNameTypes displNameType;
        private bool isScrollBarVisible;
        private bool keepFocusInPanel;
        private ICalendarsPanelModelParent parent;
        private IDisposable propertyChangedSubscription;

        /// <summary>
        /// The switch name is the lowercased type name, and its default value "1" turns it on. It
        /// controls only the PROPERTYCHANGED trace lines written in Init.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(CalendarsPanelModel).Name.ToLowerInvariant()
            , $"Protokoluje rozhranni {typeof(CalendarsPanelModel)}"
            , "1");

        public CalendarsPanelModel(ICalendarsPanelModelParent parent, ICalendarsManagementModelParent CalendarsManagementModelParent, ICalendarsGroupsManagement CalendarsGroupsManagement)
        {
            this.parent = parent;
            this.ParentCalendarsManagement = CalendarsManagementModelParent;
            this.CalendarsGroupsManagement = CalendarsGroupsManagement;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pass-through to the parent with no caching. The local TextSizeType follows this value
        /// only when the parent raises a change notification and UpdateTextSizeType runs.
        /// </summary>
        public CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType
        {
            get
            {
                return parent.CalendarsPanelTextSizeType;
            }
            set
            {
                parent.CalendarsPanelTextSizeType = value;
            }
        }

        public CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType
        {
            get
            {
                return parent.CalendarsPanelDisplNameType;
            }
            set
            {
                parent.CalendarsPanelDisplNameType = value;
            }
        }

        public CalendarsPanelSortTypes CalendarsPanelSortType
        {
            get
            {
                return parent.CalendarsPanelSortType;
            }
            set
            {
                parent.CalendarsPanelSortType = value;
            }
        }
        
        public bool CalendarsGroupsSortByName
        {
            get
            {
                return parent.CalendarsGroupsSortByName;
            }
        }

        /// <summary>
        /// Item models keyed by calendar id. They are kept across reads, so the same calendar keeps
        /// the same object, and focus and reference comparisons stay valid between calls.
        /// </summary>
        private Dictionary<Guid, CalendarsPanelItemModel> models = new Dictionary<Guid, CalendarsPanelItemModel>();

        public CalendarsPanelItemModel[] CalendarsPanelItemModels
        {
            get
            {
                // Reuses the stored model for each active calendar and creates one only for ids
                // seen for the first time. The result order follows the snapshot dictionary's
                // enumeration.
                CalendarsPanelItemModel[] ret = parentData.CachedActiveCalendarDictionary.Values
                    .Select(x =>
                        {
                            CalendarsPanelItemModel ret2;
                            if (!models.TryGetValue(x.Id, out ret2))
                            {
                                ret2 = new CalendarsPanelItemModel(this, x.Id);
                                models.Add(x.Id, ret2);
                            }

                            return ret2;
                        })
                    .ToArray();
                // Every read also prunes the cache. If the cache holds A, B and C and the snapshot
                // now has only A and C, then B is removed and disposed. This getter has side
                // effects and builds a new array on each call.
                foreach (var removeId in models.Keys.Except(ret.Select(c => c.CalendarId)).ToArray())
                {
                    var m = models[removeId];
                    models.Remove(removeId);

                    m.Dispose();
                }

                return ret;
            }

        }
        public CalendarWHTimeSegment[] CalendarWHTimeSegments
        {
            get
            {
                return parent.CalendarWHTimeSegments;
            }
        }

        public Guid[] CheckedCalendars
        {
            get
            {
                // Radio mode is read from the parent itself, not from the snapshot. In radio mode
                // the result has at most one id, and it is empty when nothing is single-selected.
                // Otherwise it is the snapshot's pinned ids.
                return (parent.IsCalendarsPanelRadioMode.HasValue && parent.IsCalendarsPanelRadioMode.Value)
                    ? (parentData.SingleSelectedCalendar.HasValue ? new Guid[] { parentData.SingleSelectedCalendar.Value } : new Guid[0])
                    : parentData.PinnedCalendars;
            }
        }

        public Guid[] ClickDocCalendars
        {
            get
            {
                return parentData.ClickDocCalendars;
            }
        }

        public Guid[] ClickDocCalendarsWithPendingPreApps
        {
            get
            {
                return this.clickDocCalendarsWithPendingPreApps;
            }
            set
            {
                this.clickDocCalendarsWithPendingPreApps = value;
                // Raises a notification so that bindings for the pending pre-app markers re-read
                // the new array.
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.ClickDocCalendarsWithPendingPreApps)));
            }
        }

        public bool DeactivateLoggedUserCalendar
        {
            get
            {
                bool ret = false;
                if (parentData.DeactivateLoggedUserCalendar.HasValue)
                {
                    ret = parentData.DeactivateLoggedUserCalendar.Value;
                }

                return ret;
            }
            set
            {
                parent.DeactivateLoggedUserCalendar = value;
            }
        }

        public TimeSegmentFace[] FilterByTimeSegmentColor
        {
            get
            {
                return this.filterByTimeSegmentColor;
            }
            set
            {
                this.filterByTimeSegmentColor = value;
                // A filter change also raises the search-not-found properties, so that the
                // not-found indicator is re-evaluated together with the filter.
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.FilterByTimeSegmentColor)));
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.IsSearchNotFound)));
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.SearchNotFoundText)));
            }
        }

        private CalendarsPanelItemModel _focusedItem;
        public CalendarsPanelItemModel FocusedItem
        {
            get
            {
                return _focusedItem;
            }
            set
            {
                _focusedItem = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FocusedItem"));
                }
            }
        }

        /// <summary>
        /// True only when the checked count equals the item count. An empty panel gives 0 == 0, so
        /// it counts as all checked. The getter builds the item array twice.
        /// </summary>
        public bool IsAllChecked
        {
            get
            {
                bool ret = false;
                if (CalendarsPanelItemModels != null)
                {
                    int count = CalendarsPanelItemModels.Length;
                    int countSelected = CalendarsPanelItemModels
                        .Where(x => x.IsChecked)
                        .Count();
                    if (count == countSelected)
                    {
                        ret = true;
                    }
                }
                return ret;
            }
        }
        
        /// <summary>
        /// Null and false from the snapshot both give false.
        /// </summary>
        public bool IsCalendarsPanelRadioMode
        {
            get
            {
                bool ret = false;
                if (parentData.IsCalendarsPanelRadioMode.HasValue
                    && parentData.IsCalendarsPanelRadioMode.Value)
                {
                    ret = true;
                }

                return ret;
            }
            set
            {
                parent.IsCalendarsPanelRadioMode = value;
            }
        }
        
        private bool _isFocused;
        public bool IsFocused
        {
            get
            {
                return _isFocused;
            }
            set
            {
                // Gaining focus puts focus on the first item, or null if the panel is empty.
                // Losing focus clears the focused item and the search. _isFocused is set before
                // SearchString is cleared, so the search setter's after-search step sees the panel
                // as unfocused and does nothing. _focusedItem is written directly, so no
                // FocusedItem notification is raised.
                _isFocused = value;
                if (_isFocused)
                {
                    _focusedItem = CalendarsPanelItemModels.FirstOrDefault();
                }
                else
                {
                    _focusedItem = null;
                    SearchString = string.Empty;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsFocused)));
                }
            }
        }

        [Bindable(true)]
        public CalendarsPanelTextSizeTypes TextSizeType
        {
            get
            {
                return textSizeType;
            }
            set
            {
                textSizeType = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.TextSizeType)));
                }
            }
        }
        
        public CalendarsPanelDisplNameTypes DisplNameType
        {
            get
            {
                return displNameType;
            }
            set
            {
                displNameType = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(DisplNameType)));
                }
            }
        }

        public bool IsScrollBarVisible
        {
            get
            {
                return isScrollBarVisible;
            }
            set
            {
                isScrollBarVisible = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsScrollBarVisible)));
                }
            }
        }

        /// <summary>
        /// True only when a search is active and no item is visible. With a search active and no
        /// items at all, All over an empty sequence gives true, so it reports not found.
        /// </summary>
        [Bindable(true)]
        public bool IsSearchNotFound
        {
            get
            {
                bool isSearchNotFound = false;
                if (!string.IsNullOrEmpty(SearchString))
                {
                    if (CalendarsPanelItemModels.All(x => !x.IsVisible))
                    {
                        isSearchNotFound = true;
                    }
                }

                return isSearchNotFound;
            }
        }
        
        public Calendar LoggedUserCalendar
        {
            get
            {
                return parentData.LoggedUserCalendar;
            }
        }

        public MainWindowLayouts MainWindowLayout
        {
            get
            {
                return parentData.MainWindowLayout;
            }
        }

        public Calendar RequestedCalendar
        {
            get
            {
                return parentData.RequestedCalendar;
            }
        }

        [Bindable(true)]
        public string SearchNotFoundText
        {
            get
            {
                // An empty string unless a search is active and every item is hidden. For the
                // search " abc " the result is "abc" in quotes, followed by a new line and the
                // fixed not-found text.
                string result = "";
                if (!string.IsNullOrEmpty(SearchString))
                {
                    if (CalendarsPanelItemModels.All(x => !x.IsVisible))
                    {
                        if (!string.IsNullOrEmpty(SearchString))
                        {
                            result = $"\"{SearchString.Trim()}\"\n  nenalezeno";
                        }
                        else
                        {
                            result = "nenalezeno";
                        }
                    }
                }

                return result;
            }
        }
        private string searchString = string.Empty;
        
        public string SearchString
        {
            get
            {
                return searchString;
            }
            // Only this class can change the search, through AddSearchChar, RemoveLastSearchChar,
            // ClearSearch and losing focus. Each assignment raises the three dependent
            // notifications and then moves focus to match the new results.
            private set
            {
                searchString = value;
                
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.SearchString)));
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.IsSearchNotFound)));
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.SearchNotFoundText)));
                }

                SelectCalPanelItemAfterSearch();
            }
        }

        /// <summary>
        /// Always Visible. Notifications raised for this property only make bindings read it again.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public void AddSearchChar(char ch)
        {
            // Appends one character; for example "ab" plus 'c' becomes "abc". Each call runs the
            // full setter logic, including moving focus.
            SearchString += ch.ToString();
        }

        public void ClearSearch()
        {
            SearchString = string.Empty;
        }

        public void ClickDocWebCalOpenRequested(Guid calendarId)
        {
            parent.ClickDocWebCalOpenRequested(calendarId);
        }

        public void ClickDocWebCalPendingAppsOpenRequested(Guid calendarId)
        {
            parent.ClickDocWebCalPendingAppsOpenRequested(calendarId);
        }

        public void CloseRequestedCalendar()
        {
            parent.CloseRequestedCalendar();
        }

        /// <summary>
        /// The field is set to null after disposing, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (propertyChangedSubscription != null)
            {
                propertyChangedSubscription.Dispose();
                propertyChangedSubscription = null;
            }
        }

        /// <summary>
        /// Reuses the snapshot while it is at most 300 ms old. Otherwise it builds a new one from
        /// the parent. ResetCachedData clears it so the next read always rebuilds.
        /// </summary>
        private CachedParentData parentData
        {
            get
            {
                if (cachedParentData != null && !cachedParentData.Expired)
                {
                    // jeste je platne, pouzij tyhle
                }
                else
                {
                    cachedParentData = new CachedParentData(this.parent);
                }
                return cachedParentData;
            }
        }

        /// <summary>
        /// A read-only snapshot of the parent values that the panel reads often. It is taken in one
        /// constructor call, and its fields never change after that.
        /// </summary>
        class CachedParentData
        {
            public readonly Dictionary<Guid, Calendar> CachedActiveCalendarDictionary;
            public readonly DateTime CachedTimeStamp = DateTime.UtcNow;
            public readonly Guid[] ClickDocCalendars;
            public readonly bool? DeactivateLoggedUserCalendar;
            public readonly bool? IsCalendarsPanelRadioMode;
            public readonly Calendar LoggedUserCalendar;
            public readonly MainWindowLayouts MainWindowLayout;
            public readonly Guid[] PinnedCalendars;
            public readonly Calendar RequestedCalendar;
            public readonly Guid? SingleSelectedCalendar;



            private const int EXPIRATION_TIMEOUT_MILISECONDS = 300;
            /// <summary>
            /// The snapshot lives 300 ms from the end of construction. This limits how often many
            /// property reads in one layout pass go back to the parent.
            /// </summary>
            public CachedParentData(ICalendarsPanelModelParent parent)
            {
                this.DeactivateLoggedUserCalendar = parent.DeactivateLoggedUserCalendar;
                this.IsCalendarsPanelRadioMode = parent.IsCalendarsPanelRadioMode;
                this.LoggedUserCalendar = parent.LoggedUserCalendar;
                this.MainWindowLayout = parent.MainWindowLayout;
                this.PinnedCalendars = parent.PinnedCalendars;
                this.ClickDocCalendars = parent.ClickDocCalendars;
                this.RequestedCalendar = parent.RequestedCalendar;
                // ToDictionary throws if two active calendars share an Id. It also throws if
                // ActiveCalendars is null.
                this.CachedActiveCalendarDictionary = parent.ActiveCalendars
                    .ToDictionary(c => c.Id);
                this.SingleSelectedCalendar = parent.SingleSelectedCalendar;
                // The timestamp is set again after all the parent reads, so the 300 ms age starts
                // when the snapshot is complete.
                this.CachedTimeStamp = DateTime.UtcNow;
            }

            public bool Expired
            {
                // Built at time t, the snapshot stays valid through t + 300 ms and counts as
                // expired only after that.
                get { return DateTime.UtcNow > this.CachedTimeStamp.AddMilliseconds(EXPIRATION_TIMEOUT_MILISECONDS); }
            }
        }

        /// <summary>
        /// Looks up only the active calendars in the snapshot. An unknown or inactive id gives
        /// null.
        /// </summary>
        public Calendar GetCalendarById(Guid calendarId)
        {
            if (!parentData.CachedActiveCalendarDictionary.TryGetValue(calendarId, out Calendar ret))
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// The index counts only visible items. For visible items [A, C, D] with focus on C the
        /// result is 1. It is -1 when nothing is focused or the focused item is hidden.
        /// </summary>
        public int GetIndexOfFocusedItem()
        {
            CalendarsPanelItemModel[] visibleItems = CalendarsPanelItemModels
                .Where(cal => cal.IsVisible)
                .ToArray();

            int index = -1;
            if (this.FocusedItem != null)
            {
                for (int i = 0; i < visibleItems.Length; i++)
                {
                    if (visibleItems[i].CalendarId == this.FocusedItem.CalendarId)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// FromEventPattern binds the parent's event by name, and ObserveOn runs each handler on
        /// the given dispatcher, so notifications reach bindings on that thread. Call Init only
        /// once; a second call replaces the stored subscription without disposing the first.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.propertyChangedSubscription =
                Observable.FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
                .ObserveOn(dispatcher)
                .Subscribe(propertyChangedEvent =>
                    {
                        // The cases match property names of the parent through nameof. A renamed
                        // parent property stops matching here without any error.
                        switch (propertyChangedEvent.EventArgs.PropertyName)
                        {
                            case nameof(this.parent.CalendarsPanelTextSizeType):
                                this.UpdateTextSizeType();
                                break;
                            case nameof(this.parent.CalendarsPanelDisplNameType):
                                this.UpdateDisplNameType();
                                break;
                            case nameof(this.parent.ActiveCalendars):
                                if (PropertyChanged != null)
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled,
                                        $"PROPERTYCHANGED|{this.ToString()}|{DateTime.Now.ToString("o")}|{nameof(this.parent.ActiveCalendars)}|{string.Empty}");

                                    // The cache is reset before the notifications. Otherwise
                                    // bindings reading again would get a snapshot up to 300 ms old
                                    // that lacks the new calendars.
                                    this.ResetCachedData();
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.CheckedCalendars)));
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.Visibility)));
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.CalendarsPanelItemModels)));
                                }

                                break;
                            // Both names share one handler, because CheckedCalendars is built from
                            // either the pinned ids or the single selection, depending on radio
                            // mode.
                            case nameof(parent.PinnedCalendars):
                            case nameof(parent.SingleSelectedCalendar):
                                if (PropertyChanged != null)
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled,
                                        $"PROPERTYCHANGED|{this.ToString()}|{DateTime.Now.ToString("o")}|{nameof(this.parent.PinnedCalendars)}|{string.Empty}");

                                    this.ResetCachedData();
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.CheckedCalendars)));
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.Visibility)));
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.CalendarsPanelItemModels)));
                                }
                                break;
                            case nameof(parent.MainWindowLayout):
                                if (PropertyChanged != null)
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled,
                                        $"PROPERTYCHANGED|{this.ToString()}|{DateTime.Now.ToString("o")}|{nameof(this.parent.MainWindowLayout)}|{string.Empty}");
                                    // Only the layout binding is refreshed. The item list and
                                    // checked calendars are not notified for this change.
                                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.MainWindowLayout)));
                                }
                                break;

                            case nameof(parent.IsEsPanelOpen):
                                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.Visibility)));
                                break;
                        }
                    });
            // After subscribing, it raises one notification for the item list and copies the
            // current text size and name style. This way the panel starts filled without waiting
            // for a change in the parent.
            this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.CalendarsPanelItemModels)));
            this.UpdateTextSizeType();
            this.UpdateDisplNameType();
        }

        /// <summary>
        /// Stores a one-time flag that PinCalendar reads and clears. A focused requested calendar
        /// is closed, and focus moves to the first visible item. Any other focused item has its
        /// checked state toggled.
        /// </summary>
        internal void PinFocusedCalendar(bool keepFocusInPanel)
        {
            this.keepFocusInPanel = keepFocusInPanel;
            if (FocusedItem != null)
            {
                if (FocusedItem.IsRequestedCalendar)
                {
                    CloseRequestedCalendar();
                    FocusedItem = CalendarsPanelItemModels
                            .Where(cal => cal.IsVisible)
                            .FirstOrDefault();
                }
                else
                {
                    FocusedItem.IsChecked = !FocusedItem.IsChecked;
                }
            }
        }

        public void InsertCalendarAt(CalendarsPanelItemModel itemModelDragged, CalendarsPanelItemModel itemModelDroppedOn)
        {
            parent.InsertCalendarAt(itemModelDragged.CalendarId, itemModelDroppedOn.CalendarId);
        }
        
        /// <summary>
        /// In radio mode the calendar becomes the single selection, and the selection flag is not
        /// used. Otherwise the parent pins or unpins it. After that, focus leaves the panel unless
        /// PinFocusedCalendar set the keep-focus flag. That flag holds for one call only.
        /// </summary>
        public void PinCalendar(Calendar calendar, bool selection)
        {
            if (parent.IsCalendarsPanelRadioMode.HasValue && parent.IsCalendarsPanelRadioMode.Value)
            {
                parent.SingleSelectedCalendar = calendar.Id;
            }
            else
            {
                parent.PinCalendar(calendar, selection);
            }

            if (keepFocusInPanel)
            {
                keepFocusInPanel = false;
            }
            else
            {
                IsFocused = false;
            }
        }

        public void RefreshLabels()
        {
            if (PropertyChanged != null)
            {
                // The notification name is the method's name, not a property name. Listeners must
                // match the string "RefreshLabels".
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(RefreshLabels)));
            }
        }

        /// <summary>
        /// Length 1 becomes empty, and "abc" becomes "ab". An empty search stays as it is, and no
        /// notification is raised.
        /// </summary>
        public void RemoveLastSearchChar()
        {
            if (SearchString.Length > 1)
            {
                SearchString = SearchString.Substring(0, SearchString.Length - 1);
            }
            else if (SearchString.Length == 1)
            {
                SearchString = string.Empty;
            }
        }

        /// <summary>
        /// Moves focus one step through the visible items only, and does nothing when fewer than
        /// two are visible. With visible items [A, B, C] and focus on B, moving up gives A and
        /// moving down gives C. Moving up at A or down at C returns without change.
        /// </summary>
        public void SelectCalPanelItem(bool moveUp)
        {
            CalendarsPanelItemModel lastFocusedItem = this.FocusedItem;
            CalendarsPanelItemModel[] visibleItems = CalendarsPanelItemModels
                .Where(cal => cal.IsVisible)
                .ToArray();
            if (visibleItems.Length > 1)
            {
                if (moveUp)
                {
                    if (visibleItems[0].CalendarId == this.FocusedItem.CalendarId)
                    {
                        return;
                    }
                    for (int i = 1; i < visibleItems.Length; i++)
                    {
                        if (visibleItems[i].CalendarId == this.FocusedItem.CalendarId)
                        {
                            this.FocusedItem = visibleItems[i - 1];
                            break;
                        }
                    }
                    // Focus did not move, which means the focused item was not among the visible
                    // ones. Focus then jumps to the first visible item.
                    if (lastFocusedItem == this.FocusedItem)
                    {
                        this.FocusedItem = visibleItems[0];
                    }
                }
                else
                {
                    // This edge check compares object references, while the loop compares ids.
                    // Both agree because each id has one reused model.
                    if (visibleItems[visibleItems.Length - 1] == this.FocusedItem)
                    {
                        return;
                    }
                    for (int i = 0; i < visibleItems.Length - 1; i++)
                    {
                        if (visibleItems[i].CalendarId == this.FocusedItem.CalendarId)
                        {
                            this.FocusedItem = visibleItems[i + 1];
                            break;
                        }
                    }
                    // As when moving up, a focused item that is no longer visible sends focus to
                    // the first visible item.
                    if (lastFocusedItem == this.FocusedItem)
                    {
                        this.FocusedItem = visibleItems[0];
                    }
                }
            }
        }

        /// <summary>
        /// The next parentData read rebuilds the snapshot from the parent, whatever the age of the
        /// old one.
        /// </summary>
        private void ResetCachedData()
        {
            this.cachedParentData = null;
        }

        /// <summary>
        /// Runs only while the panel is focused and a search is active. It keeps the current focus
        /// if that item is still visible. Otherwise it focuses the first visible match. When
        /// nothing matches, focus is left unchanged.
        /// </summary>
        private void SelectCalPanelItemAfterSearch()
        {
            if (!(this.IsFocused && !string.IsNullOrEmpty(this.searchString)))
            {
                return;
            }

            CalendarsPanelItemModel[] visibleItems = CalendarsPanelItemModels
                .Where(cal => cal.IsVisible)
                .ToArray();
            if (visibleItems.Length >= 1)
            {
                if (this.FocusedItem != null && this.FocusedItem.IsVisible)
                {
                    return;
                }

                this.FocusedItem = visibleItems[0];
            }
        }

        /// <summary>
        /// Copies the parent's value into the local property, so the change is raised as this
        /// model's own TextSizeType notification.
        /// </summary>
        private void UpdateTextSizeType()
        {
            this.TextSizeType = this.parent.CalendarsPanelTextSizeType;
        }

        /// <summary>
        /// Copies the parent's value in the same way, so DisplNameType raises its own notification.
        /// </summary>
        private void UpdateDisplNameType()
        {
            this.DisplNameType = this.parent.CalendarsPanelDisplNameType;
        }
    }
}
