/*
 * Backs a WPF view that lists, filters, sorts and edits global activities, each wrapped in a
 * GlobalActivityPresenter, and sends every read and write to the IGlobalActivitiesModelParent
 * given to the constructor. Init must be called with the UI dispatcher before use. It sets up Rx
 * subscriptions that throttle filter and selection changes, and it starts LoadData, which builds
 * presenters on a background task and swaps them into _globalActivities on the dispatcher.
 * Commands switch between browsing and edit mode: New and Edit turn edit mode on, Save writes four
 * related definitions through the parent and reloads, and Storno restores the prior state. Dispose
 * releases the subscriptions.
 */
using cz.valvivex.com.EBooking;
namespace EBooking.WorkingHours
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Input;
    using System.Windows.Forms;
    using System.Windows.Threading;
    using System.Threading.Tasks;
    using System.Reactive.Linq;

    public class GlobalActivitiesModel: IGlobalActivityPresenterParent , INotifyPropertyChanged, IDisposable
    {
		/// <summary>
		/// Rows are sorted ascending by "label" by default. ActivityData starts empty and is filled
		/// only by the rules subscription set up in Init.
		/// </summary>
		public GlobalActivitiesModel(IGlobalActivitiesModelParent parent) : base()
		{
            this.parent = parent;
            _globalActivities = new List<GlobalActivityPresenter>();
            sortDirection = SortOrder.Ascending;
            sortColumnName = "label";

            ActivityData = new ObservableRangeCollection<AggregatedUserData>();
		}

	    /// <summary>
	    /// Releases the three subscriptions created by Init. Setting each to null makes a second
	    /// call do nothing.
	    /// </summary>
	    public void Dispose()
	    {
	        if (loadRulesSubscription != null)
	        {
	            loadRulesSubscription.Dispose();
	            loadRulesSubscription = null;
	        }
            if (filterSubscription != null)
	        {
	            filterSubscription.Dispose();
	            filterSubscription = null;
	        }
            if (editAllowedSubscription != null)
	        {
	            editAllowedSubscription.Dispose();
	            editAllowedSubscription = null;
	        }
	    }

		/// <summary>
		/// Raised by every FilterString set. Init observes it so that GlobalActivities is
		/// re-announced only after typing pauses.
		/// </summary>
		public event EventHandler FilterChanged;

		public ObservableRangeCollection<AggregatedUserData> ActivityData { get; set; }

        [Bindable(true)]
        public ICommand ClearFilterCommand
        {
            // Setting FilterString raises FilterChanged, so the list refresh still goes through
            // the throttled subscription. The explicit notification updates the bound filter text
            // at once.
            get { return _clearFilterClickCommand ?? (_clearFilterClickCommand = new CommandHandler(() => { this.FilterString = String.Empty; OnPropertyChanged("FilterString"); }, true)); }
        }

        [Bindable(true)]
		public bool DelEditButtonsEnabled
		{
			get
			{
                // True only while neither this list nor the calendar detail is editing, an item is
                // selected, and the parent reports the user as an activity contributor. The
                // calendar detail's edit state comes from CalendarDetailEditModeSubject.
                return !_isEditMode && !_calendarDetailIsEditMode && this.selectedItem != null && parent.IsLoggedUserActivityContributor;
			}
		}

		[Bindable(true)]
		public ICommand DeleteGlobalActCommand


		{
			get
			{
				return _delClickCommand ?? (_delClickCommand = new CommandHandler(() => { DeleteGlobalActivity(); }, true));
			}
		}

		[Bindable(true)]
		public ICommand EditGlobalActCommand
		{
			get
			{
				return _editClickCommand ?? (_editClickCommand = new CommandHandler(() => { EditGlobalActivity(); }, true));
			}
		}

		public System.Action<string> ErrorMessageService { get; set; }

		/// <summary>
		/// Built lazily on first read by LoadFaces(true). FacesEvents does the same with
		/// LoadFaces(false), which looks up category labels at index + 100.
		/// </summary>
		public AppoimtmentFaceItem[] Faces
		{
			get
			{
				if (_faces == null)
				{
					LoadFaces(true);
				}

				return _faces;
			}

			set
			{
				_faces = value;
			}
		}

	    public EsActivityDef[] GetEsActivities()
	    {
	        return parent.GetEsActivities();
	    }

        public AppoimtmentFaceItem[] FacesEvents
		{
			get
			{
				if (_facesEvents == null)
				{
					LoadFaces(false);
				}

				return _facesEvents;
			}

			set
			{
				_facesEvents = value;
			}
		}

		/// <summary>
		/// The setter raises no PropertyChanged itself. The list refresh comes from Init's
		/// subscription to FilterChanged, after 50 ms without further changes.
		/// </summary>
		[Bindable(true)]
		public string FilterString
		{
			get
			{
				return filterstring;
			}
			set
			{
				filterstring = value;
			    if (FilterChanged != null)
			    {
                    FilterChanged(this, new EventArgs());
			    }
            }
		}

		[Bindable(true)]
		public List<GlobalActivityPresenter> GlobalActivities
		{
			get
			{
				List<GlobalActivityPresenter> ret;

                // Recomputed on every read: a sorted copy of _globalActivities, then a
                // case-insensitive substring match on Label. For example, filter "ab" keeps "Tab"
                // and "ABC". Each read returns a new list.
                List<GlobalActivityPresenter> allactivities = SortActsBySpecificColumn().ToList();

			    if (!String.IsNullOrEmpty(filterstring))
			    {
			        ret = allactivities.Where(ga => ga.Label.ToLower().Contains(filterstring.ToLower())).ToList();
			    }
			    else
			    {
			        ret = allactivities;
			    }

				return ret;
			}

			// Replaces the backing list without raising any notification.
			set
			{
				_globalActivities = value;
			}
		}



		[Bindable(true)]
		public bool IsEditMode
		{
			get
			{
				return _isEditMode;
			}

			set
			{
				_isEditMode = value;
			}
		}

		[Bindable(true)]
		public bool IsEsEnabled
		{
			get
			{
			    return parent.IsEsEnabled;
			}
		}

		[Bindable(true)]
		public bool IsEsLabelFieldEditable
		{
			get
			{
                // Requires admin edit mode and a selected item whose EsActivity exists and is
                // enabled. RefreshFieldEditable re-raises this property when "EsActivityEnabled"
                // changes.
                return IsFieldEditable && SelectedItem != null && SelectedItem.EsActivity != null && SelectedItem.EsActivity.IsEnabled;
			}
		}

        [Bindable(true)]
		public bool IsFieldEditable
		{
			get
			{
                return IsLoggedUserAdmin && IsEditMode;
			}
		}

        [Bindable(true)]
        public bool IsLoggedUserAdmin
        {
            get
            {
                return parent.IsLoggedUserAdmin;
            }
        }

        [Bindable(true)]
		public bool IsNoPatEventFieldEditable
		{
			get
			{
                // Requires admin edit mode and a selected item flagged IsNoPatEvent.
                // RefreshFieldEditable re-raises it when "IsNoPatEvent" changes.
                return IsFieldEditable && SelectedItem != null && SelectedItem.IsNoPatEvent;
			}
		}



		[Bindable(true)]
		public bool NewButtonEnabled
		{
			get
			{
				// Same conditions as DelEditButtonsEnabled, except that no selection is needed.
				return !_isEditMode && !_calendarDetailIsEditMode && this.parent.IsLoggedUserActivityContributor;
			}
		}

		[Bindable(true)]
		public ICommand NewGlobalActCommand


		{
			get
			{
				return _newClickCommand ?? (_newClickCommand = new CommandHandler(() => { NewGlobalActivity(); }, true));
			}
		}

		/// <summary>
		/// Must be set by the view. While it is null, DeleteGlobalActivity does nothing.
		/// </summary>
		public Func<string, string, bool> QuestionMessageService { private get; set; }

		[Bindable(true)]
		public ICommand SaveGlobalActCommand
		{
			get
			{
				return _saveClickCommand ?? (_saveClickCommand = new CommandHandler(() => { SaveGlobalActivity(); }, true));
			}
		}

		[Bindable(true)]
		public GlobalActivityPresenter SelectedItem
		{
			get
			{
				return selectedItem;
			}
			set
			{
                // Selection changes are ignored during edit mode, so the item being edited stays
                // selected. The "SelectedItem" notification also triggers the rules reload
                // subscription from Init.
                if (!IsEditMode)
                {
				    selectedItem = value;
				    OnPropertyChanged("SelectedItem");
                    OnPropertyChanged("DelEditButtonsEnabled");
                }
			}
		}

		public ICommand SelectPrevNextActCommand
		{
			get
			{
				// The parameter is "up" or "down", and the move happens within the filtered,
				// sorted list. At either end nothing changes: at index 0, "up" would give -1 and
				// fails the check.
				return _selectPrevNextClickCommand ?? (_selectPrevNextClickCommand = new CommandParametrizedHandler(dir =>
				{
				    if (selectedItem==null || IsEditMode)
				    {
				        return;
				    }
				    string dirString = (string)dir;
				    List<GlobalActivityPresenter> allActs = GlobalActivities;
				    int idx = allActs.IndexOf(selectedItem);

				    if (dirString == "up" && idx - 1 >= 0)
				    {
				        SelectedItem = allActs.ElementAt(idx - 1);
                    }

				    if (dirString == "down" && idx + 1 < allActs.Count())
				    {
				        SelectedItem = allActs.ElementAt(idx + 1);
                    }
				}, true));

			}
		}

		[Bindable(true)]
		public ICommand SortCollectionCommand
		{
			get
			{
				// Clicking the same column toggles the direction, and a new column starts
				// ascending. The GlobalActivities notification makes the view re-read the list,
				// which is sorted again in the getter.
				return _sortClickCommand ?? (_sortClickCommand = new CommandParametrizedHandler(columnName =>
				{
				    SetSortInfo((string) columnName, true);
				    SortActsBySpecificColumn();
				    OnPropertyChanged("GlobalActivities");
				}, true));
			}
		}

		[Bindable(true)]
		public ICommand StornoGlobalActCommand
		{
			get
			{
				return _stornoClickCommand ?? (_stornoClickCommand = new CommandHandler(() => { StornoGlobalActivity(); }, true));
			}
		}

        public event PropertyChangedEventHandler PropertyChanged;

		public User User { get { return parent.User; } }

        /// <summary>
        /// Setting this raises PropertyChanged, which the rules subscription uses to reload or
        /// clear ActivityData.
        /// </summary>
        public bool DisplayingActivityRules
        {
           get { return displayingActivityRules; }
           set {
                displayingActivityRules = value;
                this.OnPropertyChanged("DisplayingActivityRules");
           }
        }

		public void Init(Dispatcher dispatcher)
		{
		    this.dispatcher = dispatcher;
		    // Rules are shown by default only below 50 calendars, because LoadRulesInfo walks the
		    // working-hour rules of every calendar. With 49 calendars this is true; with 50 it is
		    // false.
		    DisplayingActivityRules = parent.Calendars.Length < 50;

            var filterstring = Observable.FromEventPattern<EventArgs>(this, "FilterChanged");
            // Throttle turns a burst of filter changes into one notification 50 ms after the last
            // one. ObserveOn raises it on the dispatcher thread, because the throttle fires on a
            // timer.
            filterSubscription = filterstring.Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(this.dispatcher)
                .Subscribe(dummy =>
                {
                    OnPropertyChanged("GlobalActivities");
                });

		    // Each value from the parent's subject records whether the calendar detail is editing.
		    // It then re-raises every bound flag, so New, Delete and Edit turn off while the
		    // detail is editing.
		    editAllowedSubscription = parent.CalendarDetailEditModeSubject.SubscribeOn(dispatcher).Subscribe(isEditMode =>
		    {
		        _calendarDetailIsEditMode = isEditMode;
                NotifyView();
            });

            // Listens to this model's own PropertyChanged, keeping only SelectedItem and
            // DisplayingActivityRules. The 100 ms throttle means fast arrow navigation triggers
            // one load. LoadRulesInfo then runs synchronously on the dispatcher under a wait
            // cursor.
            loadRulesSubscription = Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(e => e.EventArgs.PropertyName == "SelectedItem" || e.EventArgs.PropertyName == "DisplayingActivityRules")
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(this.dispatcher)
                .Subscribe(e =>
                 {
                     if (DisplayingActivityRules)
                     {
                         Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                         var ai = LoadRulesInfo();
                         ActivityData.Clear();
						 ActivityData.AddRange(ai);
                         Mouse.OverrideCursor = null;
                     }
                     else
                     {
                         ActivityData.Clear();
                     }
                 });

			parent.PrepareCalendarsWHDefinitions();
            LoadData(dispatcher);
		}

        /// <summary>
        /// Writes every loaded presenter's ClickDoc definition with the given enabled flag. Each is
        /// linked to its presenter's global activity definition, and an Id is assigned first where
        /// it is empty. It iterates _globalActivities, so rows hidden by the filter change too, and
        /// it reloads afterwards.
        /// </summary>
        public void ModifyAllClickDocActivity(bool newEnabledStatus)
        {
            foreach (GlobalActivityPresenter ga in _globalActivities)
            {
                if (ga.ClickDocActivity.Id == Guid.Empty)
                {
                    ga.ClickDocActivity.Id = Guid.NewGuid();
                }

                GlobalActivityDef globalActivity = ga.GetDirtyGlobalActivityDef();
                ClickDocActivityDef clickda = ga.ClickDocActivity.GetDirtyClickDocActivityDef();
                clickda.GlobalActivity = globalActivity;
                clickda.IsEnabled = newEnabledStatus;
                parent.SetClickDocActivity(clickda);
            }
            this.LoadData(dispatcher);
        }

	    public void Refresh()
	    {
	        LoadData(dispatcher);
	    }

        /// <summary>
        /// "ClickDocActivityEnabled" is recognised but raises nothing. Unknown names are ignored.
        /// </summary>
        public void RefreshFieldEditable(string name)
        {
            switch (name)
            {
                case "EsActivityEnabled":
                    OnPropertyChanged("IsEsLabelFieldEditable");
                    break;
                case "ClickDocActivityEnabled":
                    break;
                case "IsNoPatEvent":
                    OnPropertyChanged("IsNoPatEventFieldEditable");
                    break;
            }
        }

        #region Private methods
        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		private void DeleteGlobalActivity()
		{
            // Needs a selection and a true answer from QuestionMessageService. The item is deleted
            // through the parent and removed locally instead of reloading. The first remaining
            // item becomes selected, or null when the list is empty.
            if (this.selectedItem !=null && QuestionMessageService != null && QuestionMessageService("Přejete si smazat vybranou činnost?", ""))
		    {
				parent.DeleteGlobalActivity(selectedItem.Model.ID);
				_globalActivities.Remove(selectedItem);
				selectedItem = _globalActivities.FirstOrDefault();

                this.NotifyView();
			}
		}

		private void EditGlobalActivity()
		{
			if (selectedItem != null)
			{
				// Only turns edit mode on. Edits are rolled back later by the presenter's
				// GoToPreviousState if Storno is used.
				this.IsEditMode = true;
				this.NotifyView();
			}
		}

	    private void LoadData(Dispatcher dispatcher)
	    {
	        // Runs on a thread-pool task. Each global activity is paired with its user activities
	        // by ID and sorted by Label. It is then paired with ClickDoc definitions through the
	        // nullable GlobalActivityID.
	        Task.Factory.StartNew(() =>
	        {
                GlobalActivityDef[] result = parent.GetGlobalActivities();
                UserActivityDef[] resultUA = parent.GetUserActivities();
                ClickDocActivityDef[] resultCD = parent.GetClickDocActivities();
                // Flattening yields one presenter per (user activity, ClickDoc) combination. A
                // missing user activity becomes a placeholder with Duration -1, and a missing
                // ClickDoc becomes an empty definition. A global with 2 user activities and 1
                // ClickDoc gives 2 presenters.
                var allglobals = result
                    .GroupJoin(resultUA,
                        g => g.ID,
                        u => u.GlobalActivityID, (g, globUser) => new {g, globUser})
                    .OrderBy(_ => _.g.Label)
                    .GroupJoin(resultCD, a => (Guid?)a.g.ID, cd => cd.GlobalActivityID, (a, globClickDoc) => new { a, globClickDoc })
                    .SelectMany(_ => _.a.globUser.DefaultIfEmpty<UserActivityDef>(new UserActivityDef(){ Duration = -1}), (_, item) => new { _, item })
                    .SelectMany(_ => _._.globClickDoc.DefaultIfEmpty<ClickDocActivityDef>(new ClickDocActivityDef()), (_, itemcd) => new GlobalActivityPresenter(this, _._.a.g, _.item, itemcd));


                // Keys are AisId strings, to match OwnerUserID. The current user is excluded when
                // User is set. A duplicate AisId makes ToDictionary throw, which faults the task
                // and reaches ErrorMessageService.
                Dictionary<string, User> users = parent.GetUsers().Where(u => User == null ? true : u.AisId != User.AisId).ToDictionary(u => u.AisId.ToString(), u => u);
                var presenters = allglobals.ToArray();

                // In parallel, each presenter gets the other users' activities for its global
                // activity. Owners not in the users dictionary and Duration -1 placeholders are
                // dropped. The parent is therefore called from several threads at once.
                presenters= presenters.AsParallel().Select(gap =>
                {
                    UserActivityDef[] userActivityDefs = parent.GetUserActivitiesByGlobalActivity(gap.Id);
                    gap.AllUserActivities = userActivityDefs.Where(u => users.ContainsKey(u.OwnerUserID) && u.Duration > -1).Select(u => new UserActivityDefPresenter(u, users[u.OwnerUserID].Name)).ToArray();
                    return gap;
                }).ToArray();

	            // The swap runs on the dispatcher because the bound view reads _globalActivities
	            // through GlobalActivities.
	            dispatcher.BeginInvoke(new Action(() =>
	            {
	                _globalActivities.Clear();
	                _globalActivities = presenters.ToList();
                    NotifyView();

	            }));
	        }).ContinueWith(t =>
	        {
	            // Runs only when the task faults. The base exception's message is shown through
	            // ErrorMessageService on the UI thread.
	            string message = t.Exception.GetBaseException().Message;
	            dispatcher.BeginInvoke(new Action(() =>
	            {
	                if (ErrorMessageService != null)
	                {
	                    ErrorMessageService(message);
	                }
	            }));
	        }, TaskContinuationOptions.OnlyOnFaulted);
	    }

	    /// <summary>
	    /// Creates one item fewer than the brush table has rows: 10 rows give items 0 to 8. Each
	    /// item takes the row's first three columns. Its label comes from the category whose Id
	    /// equals the index, or the index plus 100 for events, and is empty when no category
	    /// matches.
	    /// </summary>
	    private void LoadFaces(bool appFaces)
		{
            string[,] appFacesDefs=CalendarBrushes.GetCalendarBrushes().GetAppBrushesDefs();
         
            List<Category> catDefs = parent.GetCategories();

            int maxFaces = appFacesDefs.GetLength(0) -1;
            int count = maxFaces; 

            if (appFaces)
			{
                _faces = new AppoimtmentFaceItem[count];
			}
			else
			{
                _facesEvents = new AppoimtmentFaceItem[count];
			}

            int colorindex = 0;
			for (int ii = 0; ii < count; ii++)
			{
				colorindex = ii;
				string label = "";
				if (!appFaces)
				{
					colorindex += 100;
				}

                foreach (Category cat in catDefs)
                {
                    if (cat.Id == colorindex)
                    {
                        label = cat.Label;
                        break;
                    }
                }


				AppoimtmentFaceItem itm = new AppoimtmentFaceItem(ii, appFacesDefs[ii, 0], appFacesDefs[ii, 1], appFacesDefs[ii, 2], label);
				if (appFaces)
				{
					_faces[ii] = itm;
				}
				else
				{
					_facesEvents[ii] = itm;
				}
			}
		}

	    private AggregatedUserData[] LoadRulesInfo()
	    {
	        AggregatedUserData[] ret = new AggregatedUserData[0];

	        // With no selection the result is an empty array. Otherwise the walk goes calendar,
	        // user rules (keyed by user id), extended rule info, day definition, day segment. Each
	        // segment whose primary activity group contains the selected activity produces one
	        // AggregatedData row.
	        if (selectedItem != null)
	        {
                CalendarWHDef[] calDefs = parent.GetCalendarWHDefinitions(parent.Calendars.Select(cal => cal.Id).ToArray());

	            Dictionary<Guid, Calendar> calDicById = parent.Calendars.ToDictionary(cal=> cal.Id);
	            Dictionary<string, User> users = parent.GetUsers().ToDictionary(u => u.AisId.ToString());

	            var aggregatedData = calDefs.SelectMany(caldef => caldef.UsersWHRules
	                .SelectMany(kv => WHRuleAbstract.GetRuleExtendedInfoFromRuleDefs(kv.Value).SelectMany(r => 
	                    r.Rule.DaysDefinitions.SelectMany(dd => 
	                    dd.DaySegments.SelectMany(ds =>
	                    {
	                        if (ds.PrimaryActivityGroup != null && ds.PrimaryActivityGroup.Activities != null)
	                        {
                                return ds.PrimaryActivityGroup.Activities.Where(ga => 
                                {
                                    return ga.ID == selectedItem.Id;
                                }).Select(a => new AggregatedData
	                                    {
                                            CalendarID = caldef.CalendarId,
	                                        UserID = kv.Key,
                                            RuleID = r.Rule.Id,
                                            RuleType = r.Rule.Type,
                                            StartDate = r.Rule.StartDate,
                                            EndDate = r.EndDate,
                                            DayOfWeek = dd.DayOfWeek,
                                            DaySegmentID = ds.ID,
                                            ActivityID = a.ID
	                                    }
                                    );   
	                        }
	                        else
	                        {
	                            return new AggregatedData[0];
	                        }
	                    })))));

	            // Rows are grouped by user, and users absent from GetUsers are dropped. Each
	            // user's rows are grouped by calendar, then by (rule ID, type, start, end) with
	            // distinct days. For example, two Monday segments of one rule both naming the
	            // activity give Days = [Monday].
	            var grouped = aggregatedData.ToArray().GroupBy(a => a.UserID).ToArray();

	            Queue<AggregatedUserData> aggregatedUsers = new Queue<AggregatedUserData>();

	            foreach (var agregatedByUser in grouped)
	            {
	                if (users.ContainsKey(agregatedByUser.Key))
	                {
	                    var aggregatedUser = new AggregatedUserData
	                       {
	                           UserName=users[agregatedByUser.Key].Name,
	                           CalendarRules = agregatedByUser.GroupBy(a=>a.CalendarID).Select(groupedByCal=> new AggregatedCalData
	                           {
	                               CalendarName = calDicById[groupedByCal.Key].Name,
	                               Rules = groupedByCal.GroupBy(g => Tuple.Create(g.RuleID, g.RuleType, g.StartDate, g.EndDate)).Select(kv => new AggregatedRuleData
                                   { 
                                       Type=kv.Key.Item2,
                                       StartDate=kv.Key.Item3,
                                       EndDate=kv.Key.Item4,
                                       Days=kv.Select(dd=>dd.DayOfWeek).Distinct().ToArray()
                                   }).OrderBy(a=>a.StartDate).ToArray()
	                           }).ToArray()
	                       };

	                    aggregatedUsers.Enqueue(aggregatedUser);
	                }
	            }

	            ret = aggregatedUsers.ToArray();
	        }

	        return ret;
	    }

	    private void NewGlobalActivity()
		{
		     // The current selection is kept so that Storno can restore it. The new presenter gets
		     // fresh IDs, a recommended duration of 30 and a Duration -1 user placeholder. It is
		     // assigned to the field, bypassing the edit-mode guard in the setter, and is not in
		     // _globalActivities until Save reloads.
		     previouslySelectedItem = selectedItem;
             isNewItem = true;
             IsEditMode = true;
             selectedItem = new GlobalActivityPresenter(this, new GlobalActivityDef() { ID = Guid.NewGuid(), RecommendedDuration = 30}, new UserActivityDef() { ID = Guid.NewGuid(), Duration = -1 }, new ClickDocActivityDef() { ID = Guid.NewGuid() });

		    // No rules refer to the unsaved activity yet, so the rules panel is emptied.
		    this.ActivityData.Clear();
            this.NotifyView();
		}

		/// <summary>
		/// Raises every property derived from the list, the selection or the edit state, because
		/// any of them may have changed together.
		/// </summary>
		private void NotifyView()
		{
		    OnPropertyChanged("GlobalActivities");
			OnPropertyChanged("SelectedItem");
			OnPropertyChanged("IsEditMode");
			OnPropertyChanged("NewButtonEnabled");
			OnPropertyChanged("DelEditButtonsEnabled");
            OnPropertyChanged("IsFieldEditable");
			OnPropertyChanged("IsNoPatEventFieldEditable");
			OnPropertyChanged("IsEsLabelFieldEditable");
		}

		private void SaveGlobalActivity()
		{
            // Any empty IDs are filled in first. Then the definitions are written in order: Es,
            // Global, User, ClickDoc, with User and ClickDoc linked to the same GlobalActivityDef
            // instance. If a parent call throws, the remaining writes are skipped and edit mode
            // stays on.
            if (selectedItem != null && this.validate())
			{
				if (selectedItem.Id == Guid.Empty)
				{
					selectedItem.Id = Guid.NewGuid();
				}
				if (selectedItem.EsActivity.Id == Guid.Empty)
				{
					selectedItem.EsActivity.Id = Guid.NewGuid();
				}
				if (selectedItem.UserActivity.Id == Guid.Empty)
				{
					selectedItem.UserActivity.Id = Guid.NewGuid();
				}
                if (selectedItem.ClickDocActivity.Id == Guid.Empty)
                {
                    selectedItem.ClickDocActivity.Id = Guid.NewGuid();
                }

                EsActivityDef esa = selectedItem.EsActivity.GetDirtyEsActivityDef();
                parent.SetEsActivity(esa);
                GlobalActivityDef globalActivity = selectedItem.GetDirtyGlobalActivityDef();
				parent.SetGlobalActivity(globalActivity);
				UserActivityDef useractivity = selectedItem.UserActivity.GetDirtyUserActivityDef();
                useractivity.GlobalActivity = globalActivity;
				parent.SetUserActivity(useractivity);
                ClickDocActivityDef clickda = selectedItem.ClickDocActivity.GetDirtyClickDocActivityDef();
                clickda.GlobalActivity = globalActivity;
                parent.SetClickDocActivity(clickda);

                IsEditMode = false;
                isNewItem = false;
                this.LoadData(dispatcher);
			}
		}

		/// <summary>
		/// Example: sorted by "label" ascending, clicking "label" gives descending, again gives
		/// ascending, and "duration" resets to ascending. With false, only the column changes.
		/// </summary>
		private void SetSortInfo(string columnName, bool changeDirectionIfSameColumn)
		{
			if (changeDirectionIfSameColumn)
			{
				if (this.sortColumnName == columnName)
				{
					if (this.sortDirection == SortOrder.Ascending)
					{
						this.sortDirection = SortOrder.Descending;
					}
					else
					{
						this.sortDirection = SortOrder.Ascending;
					}
				}
				else
				{
					this.sortDirection = SortOrder.Ascending;
				}
			}

			this.sortColumnName = columnName;
		}

		/// <summary>
		/// Returns an empty array when _globalActivities is null. OrderBy is stable, so ties keep
		/// the Label order set by LoadData.
		/// </summary>
		GlobalActivityPresenter[] SortActsByFunctor(Func<GlobalActivityPresenter, object> func)
		{
			GlobalActivityPresenter[] ret = null;

			if (this._globalActivities != null)
			{
				if (this.sortDirection == SortOrder.Descending)
				{
					ret = _globalActivities.OrderByDescending(func).ToArray();
				}
				else
				{
					ret = _globalActivities.OrderBy(func).ToArray();
				}
			}

			return ret ?? new GlobalActivityPresenter[] { };
		}

		GlobalActivityPresenter[] SortActsBySpecificColumn()
		{
			GlobalActivityPresenter[] ret = new GlobalActivityPresenter[] { };

			// An unrecognised column name leaves ret empty, so GlobalActivities shows no rows.
			switch (this.sortColumnName)
			{
				case "label":
					ret = SortActsByFunctor(ga => ga.Label);
					break;
				case "duration":
					ret = SortActsByFunctor(ga => ga.RealDuration);
					break;
				case "note":
					ret = SortActsByFunctor(ga => ga.Note);
					break;
				case "eslabel":
					ret = SortActsByFunctor(ga => ga.EsActivity.Label);
					break;
				case "esactive":
					ret = SortActsByFunctor(ga => ga.EsActivity.IsEnabled);
					break;
                case "clickdocactive":
                    ret = SortActsByFunctor(ga => ga.ClickDocActivity.IsEnabled);
				    break;
				case "isevent":
					ret = SortActsByFunctor(ga => ga.IsNoPatEvent);
					break;
				case "inherited":
					ret = SortActsByFunctor(ga => ga.IsUserActivity);
					break;
			}

			return ret;
		}

		private void StornoGlobalActivity()
		{
			// A new or ID-less item is discarded, and the selection returns to the one remembered
			// by NewGlobalActivity. An existing item reverts its own edits through
			// GoToPreviousState.
			if (selectedItem.Id == Guid.Empty || isNewItem)
			{
				IsEditMode = false;
                isNewItem = false;
                selectedItem = previouslySelectedItem;
			}
			else
			{
				this.IsEditMode = false;
				selectedItem.GoToPreviousState();
			}

            this.NotifyView();
		}

		private bool validate()
		{
			// Only a negative RecommendedDuration fails, so zero passes. The message is shown
			// through ErrorMessageService when one is set.
			bool ret = true;

			if (selectedItem.RecommendedDuration < 0) 
			{
				if (ErrorMessageService != null)
				{
					ErrorMessageService("Musíte zadat doporučený trvání");
				}
				ret = false;
			}

			return ret;
		}
		#endregion //Private methods

		#region fields

        /// <summary>
        /// Set by Init and used by every later LoadData call and subscription.
        /// </summary>
        private Dispatcher dispatcher;
		private bool displayingActivityRules;
	    private IGlobalActivitiesModelParent parent;
        private IDisposable loadRulesSubscription;
        private IDisposable filterSubscription;
        private IDisposable editAllowedSubscription;

        private GlobalActivityPresenter previouslySelectedItem;
        private bool isNewItem;

	    private string filterstring;

		private string sortColumnName;
		private SortOrder sortDirection;
        
        /// <summary>
        /// The latest value pushed by the parent's CalendarDetailEditModeSubject.
        /// </summary>
        bool _calendarDetailIsEditMode = false;
		List<GlobalActivityPresenter> _globalActivities;
		GlobalActivityPresenter selectedItem = null;
		bool _isEditMode = false;

		AppoimtmentFaceItem[] _faces;
		AppoimtmentFaceItem[] _facesEvents;

		#endregion //fields

		#region commands

		ICommand _clearFilterClickCommand;
		ICommand _delClickCommand;	 
		ICommand _editClickCommand;
		ICommand _newClickCommand;
		ICommand _saveClickCommand;
		ICommand _selectPrevNextClickCommand;
		ICommand _sortClickCommand;
		ICommand _stornoClickCommand;

		#endregion //commands        

	    #region DataStructure

        /// <summary>
        /// One flat row per matching day segment, produced by LoadRulesInfo before grouping.
        /// </summary>
        public class AggregatedData
        {
            public Guid ActivityID { get; set; }
            public Guid CalendarID { get; set; }
            public DayOfWeekInIdentifier DayOfWeek { get; set; }
            public Guid DaySegmentID { get; set; }
            public DateTime EndDate { get; set; }
            public Guid RuleID { get; set; }
            public WHRuleType RuleType { get; set; }
            public DateTime StartDate { get; set; }
            public string UserID { get; set; }
        }

        /// <summary>
        /// One entry per user in ActivityData, holding that user's rules grouped by calendar.
        /// </summary>
        public class AggregatedUserData
        {
            public AggregatedCalData[] CalendarRules { get; set; }
            public string UserName { get; set; }
        }

        public class AggregatedCalData
        {
            public string CalendarName { get; set; }
            public AggregatedRuleData[] Rules { get; set; }
        }

        public class AggregatedRuleData
        {
            public DayOfWeekInIdentifier[] Days { get; set; }
            public string DaysString {
                get
                {
                    string ret = String.Empty;
                    if (Days!=null)
                    {
                        // Days are ordered by enum value and named with ToDayOfWeekName, then
                        // prefixed with "Dny : " and joined by ", ". A null Days gives an empty
                        // string.
                        var daysOrdered = Days.OrderBy(day => day).Select(day => day.ToDayOfWeekName()).ToArray();
                        ret = "Dny : " + String.Join(", ", daysOrdered);
                    }
                    return ret;
                }
            }
            
            public DateTime EndDate { get; set; }
            public DateTime StartDate { get; set; }
            public WHRuleType Type { get; set; }

            public string TypeString
            {
                get
                {
                    string ret = string.Empty;
                    switch (Type)
                    {
                        case WHRuleType.NORMAL:
                            // Dates use day and month without leading zeros, and the dots are
                            // quoted so the culture's separator is not used. ONE_DAY shows only
                            // the start date, and any other type gives an empty string.
                            ret = string.Format("Pravidlo od {0} do {1}.", StartDate.ToString("d'.'M'.'yyyy"), EndDate.ToString("d'.'M'.'yyyy"));
                            break;
                        case WHRuleType.ONE_WEEK:
                            ret = string.Format("Týdenní výjimka od {0} do {1}.", StartDate.ToString("d'.'M'.'yyyy"), EndDate.ToString("d'.'M'.'yyyy"));
                            break;
                        case WHRuleType.ONE_DAY:
                            ret = string.Format("Jednodenní výjimka na {0}.", StartDate.ToString("d'.'M'.'yyyy"));
                            break;
                    }
                    return ret;
                }
            }
        }
	    #endregion
    }
}
