/*
 * Holds a list of per-calendar working-hours info presenters for a bound view, along with the
 * current selection and sort state. Init stores the UI dispatcher and starts a background load
 * from the data manager. The results are wrapped in presenters and handed back to the dispatcher,
 * which restores the selection and raises change notifications. The list getter sorts the stored
 * array on every read, so the sort command only changes the column and direction and then signals
 * the view to read the list again.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

namespace EBooking.WorkingHours
{
    public class ClickDocCalsModel : INotifyPropertyChanged, IClickDocWHInfoPresenterParent
    {
        IClickDocCalsModelDatamanager datamanager;
        Dispatcher dispatcher;

        IClickDocCalsModelParent parent;
        ClickDocCalsWHInfoPresenter selectedItem;
        String sortColumnName;
        SortOrder sortDirection;

        ClickDocCalsWHInfoPresenter[] _clickDocCalsWHInfos;
        ICommand _selectPrevNextClickCommand;
        ICommand _sortClickCommand;

        public ClickDocCalsModel(IClickDocCalsModelParent parent, IClickDocCalsModelDatamanager datamanager)
        {
            this.parent = parent;
            this.datamanager = datamanager;

            _clickDocCalsWHInfos = new ClickDocCalsWHInfoPresenter[0];
            // The initial sort is the "hasclickdoccal" column, descending, and SetSortInfo toggles
            // from this state.
            sortDirection = SortOrder.Descending;
            sortColumnName = "hasclickdoccal";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Bindable(true)]
        public ClickDocCalsWHInfoPresenter[] ClickDocCalsWHInfos
        {
            // Each read builds a new sorted array from the stored one. The setter stores the array
            // without raising a change, so the view only sees it after a notification.
            get { return SortActsBySpecificColumn(); }
            set { _clickDocCalsWHInfos = value; }
        }

        [Bindable(true)]
        public ClickDocCalsWHInfoPresenter SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        public ICommand SelectPrevNextActCommand
        {
            get
            {
                if (_selectPrevNextClickCommand == null)
                    _selectPrevNextClickCommand = new CommandParametrizedHandler(dir =>
                    {
                        if (this.selectedItem != null)
                        {
                            String direction = (String)dir;
                            // Navigation follows the sorted order that the view shows. If the
                            // selection is not in that list, IndexOf yields -1, so "down" picks
                            // the first item and "up" does nothing. At either end of the list the
                            // selection stays where it is.
                            List<ClickDocCalsWHInfoPresenter> items = this.ClickDocCalsWHInfos.ToList();
                            int index = items.IndexOf(this.selectedItem);
                            if (direction == "up" && index - 1 >= 0)
                            {
                                SelectedItem = items.ElementAt(index - 1);
                            }
                            if (direction == "down" && index + 1 < items.Count())
                            {
                                SelectedItem = items.ElementAt(index + 1);
                            }
                        }
                    }, true);

                return _selectPrevNextClickCommand;
            }
        }

        [Bindable(true)]
        public ICommand SortCollectionCommand
        {
            get
            {
                if (_sortClickCommand == null)
                    _sortClickCommand = new CommandParametrizedHandler(columnName =>
                    {
                        // Raising the change afterwards makes bindings read ClickDocCalsWHInfos
                        // again, and its getter applies the new column and direction.
                        this.SetSortInfo((String)columnName, true);
                        this.SortActsBySpecificColumn();
                        OnPropertyChanged("ClickDocCalsWHInfos");
                    }, true);

                return _sortClickCommand;
            }
        }

        /// <summary>
        /// Must run before Refresh, which reuses the dispatcher stored here.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            this.LoadData(dispatcher);
        }

        public void Refresh()
        {
            this.LoadData(this.dispatcher);
        }

        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Calls the data manager on a worker task and sends every UI step through the given
        /// dispatcher. On an exception only its message is shown, and the current list and
        /// selection are kept. A null result also keeps the previous list, but the selection and
        /// notifications still run.
        /// </summary>
        private void LoadData(Dispatcher dispatcher)
        {
                Task.Factory.StartNew(() =>
                {

                    ClickDocCalsWHInfoDef[] calInfos;
                    try
                    {
                        calInfos = this.datamanager.GetClickDocCalsWHInfo();
                    }
                    catch (Exception ex)
                    {
                        dispatcher.BeginInvoke(new Action(() => MessageBox.Show(ex.Message)));
                        return;
                    }
                    if (calInfos != null)
                        _clickDocCalsWHInfos = calInfos.Select(u => new ClickDocCalsWHInfoPresenter(u, this)).ToArray();

                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The presenters are new instances, so the selection is matched again by
                        // CalendarName. If no calendar of that name remains, it falls back to the
                        // first item, or to null when the list is empty. The field is written
                        // directly, so only NotifyView raises the events.
                        if (this.selectedItem != null)
                        {
                            selectedItem = this._clickDocCalsWHInfos.FirstOrDefault(u => u.CalendarName == this.selectedItem.CalendarName);
                        }

                        if (this.selectedItem == null)
                        {
                            selectedItem = this._clickDocCalsWHInfos.FirstOrDefault();
                        }
                        NotifyView();
                    }));
                });
        }

        private void NotifyView()
        {
            OnPropertyChanged("ClickDocCalsWHInfos");
            OnPropertyChanged("SelectedItem");
        }

        /// <summary>
        /// Choosing the same column again flips the direction, and a different column starts at
        /// Ascending. For example, from the default "hasclickdoccal" descending, choosing
        /// "calendarname" gives ascending, and choosing it again gives descending. With
        /// changeDirectionIfSameColumn false, only the column changes.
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
        /// Orders by the key that the functor returns, in the current direction. It always returns
        /// a new array, which is empty when nothing is stored.
        /// </summary>
        private ClickDocCalsWHInfoPresenter[] SortActsByFunctor(Func<ClickDocCalsWHInfoPresenter, object> func)
        {
            ClickDocCalsWHInfoPresenter[] acts = null;
            if (this._clickDocCalsWHInfos != null)
            {
                if (sortDirection == SortOrder.Descending)
                {
                    acts = this._clickDocCalsWHInfos.OrderByDescending(func).ToArray();
                }
                else
                {
                    acts = this._clickDocCalsWHInfos.OrderBy(func).ToArray();
                }
            }

            return acts != null ? acts : new ClickDocCalsWHInfoPresenter[] { };
        }

        private ClickDocCalsWHInfoPresenter[] SortActsBySpecificColumn()
        {
            ClickDocCalsWHInfoPresenter[] acts = this._clickDocCalsWHInfos;

            // Column names are matched exactly in lower case, and any other name returns the
            // stored array unsorted.
            switch (this.sortColumnName)
            {
                case "calendarname":
                    acts = SortActsByFunctor((ClickDocCalsWHInfoPresenter itm) => itm.CalendarName);
                    break;

                case "hasclickdoccal":

                    acts = SortActsByFunctor((ClickDocCalsWHInfoPresenter itm) => itm.HasClickDocCalendar);
                    break;
                default:
                    break;
            }

            return acts;
        }
    }
}
