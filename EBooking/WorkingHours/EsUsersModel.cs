/*
 * Holds a sortable list of per-user working-hour presenters for a bound view, plus one selected
 * entry that an admin can edit, save or revert. LoadData fetches users from the data manager on a
 * worker task. It then uses the dispatcher given to Init to restore the selection by UserAisID and
 * raise change notifications, so Init must run before Refresh or Save. The stored array stays in
 * load order, and every read of UserWHInfos sorts a fresh copy by the current column and
 * direction. While IsEditMode is true the selection is frozen: SelectedItem ignores writes and
 * prev/next navigation does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Forms;

namespace EBooking.WorkingHours
{
    public class EsUsersModel : INotifyPropertyChanged, IUserWHInfoPresenterParent
    {

        #region Fields

        private IEsUsersModelDatamanager datamanager;
        private Dispatcher dispatcher;
        private IEsUsersModelParent parent;
        private UserWHInfoPresenter selectedItem;
        /// <summary>
        /// Only "username", "esname" and "hasescal" cause sorting; any other value leaves
        /// UserWHInfos in load order.
        /// </summary>
        private string sortColumnName;
        private SortOrder sortDirection;

        private ICommand _editClickCommand = null;
        private bool _isEditMode = false;
        private ICommand _saveClickCommand = null;
        private ICommand _selectPrevNextClickCommand = null;
        private ICommand _sortClickCommand = null;
        private ICommand _stornoClickCommand = null;
        /// <summary>
        /// Backing array in load order; LoadData replaces it as a whole.
        /// </summary>
        private UserWHInfoPresenter[] _userWHInfos = null;

        #endregion Fields

        #region Constructors

        public EsUsersModel(IEsUsersModelParent parent, IEsUsersModelDatamanager datamanager)
        {
            this.parent = parent;
            this.datamanager = datamanager;

            // Starts empty so sorting and FirstOrDefault have an array to work on before the first
            // load completes.
            _userWHInfos = new UserWHInfoPresenter[0];
            // Initial order is descending by HasEsCalendar.
            sortDirection = SortOrder.Descending;
            sortColumnName = "hasescal";
        }

        #endregion Constructors

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        [Bindable(true)]
        public bool EditButtonEnabled
        {
            get
            {
                // Has no change event of its own; NotifyView raises it together with IsEditMode.
                return IsLoggedUserAdmin && !IsEditMode;
            }
        }

        [Bindable(true)]
        public ICommand EditGlobalActCommand
        {
            get
            {
                // The command is created on first read and reused afterwards.
                return _editClickCommand ?? (_editClickCommand = new CommandHandler(() => EditGlobalActivity(), true));
            }
        }

        /// <summary>
        /// Receives exception messages from LoadData on the dispatcher thread; when unset, load
        /// errors produce no message.
        /// </summary>
        public Action<string> ErrorMessageService { get; set; }

        [Bindable(true)]
        public bool IsEditMode
        {
            get
            {
                return _isEditMode;
            }
            // Raises no notification; callers follow up with NotifyView or a reload.
            set
            {
                _isEditMode = value;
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

        public Func<string, string, bool> QuestionMessageService { private get; set; }

        [Bindable(true)]
        public ICommand SaveGlobalActCommand
        {
            get
            {
                return _saveClickCommand ?? (_saveClickCommand = new CommandHandler(() => SaveGlobalActivity(), true));
            }
        }

        [Bindable(true)]
        public UserWHInfoPresenter SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Writes during editing are discarded without a change event, so the selection
                // cannot move away from the row being edited.
                if (!this.IsEditMode)
                {
                    this.selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                }
            }
        }

        public ICommand SelectPrevNextActCommand
        {
            get
            {
                return _selectPrevNextClickCommand ?? (_selectPrevNextClickCommand = new CommandParametrizedHandler((x) => {

                    if (this.selectedItem != null && !IsEditMode)
                    {
                        // The parameter must be the string "up" or "down". Navigation follows the
                        // sorted order from UserWHInfos, and at either end the selection stays
                        // put. Example: with three rows and the second selected, "down" selects
                        // the third, and another "down" does nothing.
                        string dir = (string)x;
                        List<UserWHInfoPresenter> values = this.UserWHInfos.ToList();
                        int sel = values.IndexOf(this.selectedItem);
                        if (dir == "up" && sel - 1 >= 0)
                        {
                            this.SelectedItem = values.ElementAt(sel - 1);
                        }
                        if (dir == "down" && sel + 1 < values.Count())
                        {
                            this.SelectedItem = values.ElementAt(sel + 1);
                        }
                    }

                }, true));
            }
        }

        [Bindable(true)]
        public ICommand SortCollectionCommand
        {
            get
            {
                return _sortClickCommand ?? (_sortClickCommand = new CommandParametrizedHandler((culumnName) => {

                    // The same column flips direction; a different column starts ascending.
                    this.SetSortInfo((string)culumnName, true);
                    // This result is discarded; the notification below makes the view reread
                    // UserWHInfos, which sorts again.
                    this.SortActsBySpecificColumn();
                    this.OnPropertyChanged("UserWHInfos");

                }, true));
            }
        }

        [Bindable(true)]
        public ICommand StornoGlobalActCommand
        {
            get
            {
                return _stornoClickCommand ?? (_stornoClickCommand = new CommandHandler(() => StornoGlobalActivity(), true));
            }
        }

        [Bindable(true)]
        public UserWHInfoPresenter[] UserWHInfos
        {
            get
            {
                // Each read returns a newly sorted array, so a value passed to the setter is only
                // seen through this sort.
                return SortActsBySpecificColumn();
            }
            set
            {
                _userWHInfos = value;
            }
        }
        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Stores the dispatcher for later reloads and starts the first load.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            LoadData(dispatcher);
        }

        public void Refresh()
        {
            LoadData(this.dispatcher);
        }
        
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void EditGlobalActivity()
        {
            if (this.selectedItem != null)
            {
                IsEditMode = true;
                NotifyView();
            }
        }

        /// <summary>
        /// The data manager call runs off the UI thread. On a null result or an exception, the
        /// previous array is kept. The dispatcher post below runs in both the success and the
        /// failure case.
        /// </summary>
        private void LoadData(Dispatcher dispatcher)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var info = this.datamanager.GetUsersWHInfo();
                    if (info != null)
                    {
                        _userWHInfos = info.Select(u => new UserWHInfoPresenter(u, this)).ToArray();
                    }
                }
                catch (Exception ex)
                {
                    var errorService = this.ErrorMessageService;
                    if (errorService != null)
                    {
                        dispatcher.BeginInvoke(new Action(() => errorService(ex.Message)), DispatcherPriority.Normal);
                    }
                }

                dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (selectedItem != null)
                            {
                                // The old selected instance is not in the new array, so it is
                                // looked up again by UserAisID; this gives null if that user is
                                // gone.
                                selectedItem = _userWHInfos.FirstOrDefault(u => u.UserAisID == selectedItem.UserAisID);
                            }

                            if (selectedItem == null)
                            {
                                // Falls back to the first row in load order, not sorted order, or
                                // to null when the list is empty.
                                selectedItem = _userWHInfos.FirstOrDefault();
                            }

                            this.NotifyView();
                        }),
                        DispatcherPriority.Normal);
            });
        }

        private void NotifyView()
        {
            OnPropertyChanged("UserWHInfos");
            OnPropertyChanged("SelectedItem");
            OnPropertyChanged("IsEditMode");
            OnPropertyChanged("EditButtonEnabled");
        }

        /// <summary>
        /// When validation fails nothing happens and edit mode stays on.
        /// </summary>
        private void SaveGlobalActivity()
        {
            if (this.selectedItem != null)
            {
                if (validate())
                {
                    // The save call runs on the calling thread; if it throws, edit mode stays on
                    // and no reload happens.
                    datamanager.SetUserWHInfo(this.selectedItem.GetDirtyModel());
                    this.IsEditMode = false;
                    // The reload replaces all presenters and raises NotifyView when it completes.
                    LoadData(this.dispatcher);
                };
            }
        }

        /// <summary>
        /// Example: starting from "hasescal" descending, a click on "hasescal" gives ascending. A
        /// click on "username" then gives ascending by username, and a second click gives
        /// descending. With changeDirectionIfSameColumn false, only the column changes.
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
        /// Builds a sorted copy; OrderBy is stable, so rows with equal keys keep load order. A null
        /// backing array yields an empty array.
        /// </summary>
        private UserWHInfoPresenter[] SortActsByFunctor(Func<UserWHInfoPresenter, object> func)
        {
            UserWHInfoPresenter[] ret = null;
            if (this._userWHInfos != null)
            {
                if (this.sortDirection == SortOrder.Descending)
                {
                    ret = this._userWHInfos.OrderByDescending(func).ToArray();
                }
                else
                {
                    ret = this._userWHInfos.OrderBy(func).ToArray();
                }
            }

            return ret ?? new UserWHInfoPresenter[0];
        }

        private UserWHInfoPresenter[] SortActsBySpecificColumn()
        {
            UserWHInfoPresenter[] ret = this._userWHInfos;
            switch (this.sortColumnName)
            {
                case "username":
                    ret = SortActsByFunctor(uwhi => uwhi.UserName);
                    break;

                case "esname":
                    ret = SortActsByFunctor(uwhi => uwhi.UserEsName);
                    break;

                case "hasescal":
                    ret = SortActsByFunctor(uwhi => uwhi.HasEsCalendar);
                    break;

            }
            return ret;
        }

        /// <summary>
        /// Ends edit mode and has the selected presenter restore its pre-edit state, without
        /// reloading from the data manager.
        /// </summary>
        private void StornoGlobalActivity()
        {
            this.IsEditMode = false;
            selectedItem.GoToPreviousState();
            NotifyView();
        }

        /// <summary>
        /// The one rule checked is that the selected user's UserEsName is non-empty.
        /// </summary>
        private bool validate()
        {
            bool ret = true;

            if (string.IsNullOrEmpty(selectedItem.UserEsName))
            {
                ret = false;
            }

            return ret;
        }
        #endregion Methods
    }
}
