/*
 * Supports choosing a calendar to add to the user's working-hours calendars. CalendarPresenter
 * wraps one Calendar and shows its name in lists. Each time the list is read, NewCalendarModel
 * asks its parent for all calendars, for the user's calendars and for permissions. Its commands
 * switch into edit mode, add the selected calendar through the parent, or cancel. Clear resets the
 * selection and the mode after adding or cancelling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using cz.valvivex.com.EBooking;
using System.Windows;
using System.Windows.Input;
using CalendarCntl.Contract;
using EBooking.WorkingHours.Exceptions;

namespace EBooking.WorkingHours
{
    public class CalendarPresenter
    {
        #region Fields

        private Calendar calendar;
        #endregion

        #region Constructors
        public CalendarPresenter(Calendar calendar)
        {
            this.calendar = calendar;
        }
        #endregion

        #region Properties

        public Calendar Calendar
        {
            get { return calendar; }
        }

        #endregion

        #region Methods
        public override string ToString()
        {
            return calendar.Name;
        }
        #endregion
    }

    public class NewCalendarModel : INotifyPropertyChanged
    {
        #region Fields
        INewCalendarModelParent parent;

        ICommand _add;


        bool _canExecute;

        ICommand _new;
        CalendarPresenter _selectedCalendar;
        ICommand _storno;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        public NewCalendarModel(INewCalendarModelParent parent)
        {
            this.parent = parent;

            _canExecute = true;
        }
        #endregion

        #region Properties
        [Bindable(true)]
        public ICommand AddCalendarCommand
        {
            get
            {
                // Commands are created on first read and then reused; the can-execute flag is
                // captured at creation, and it is always true here.
                return _add ?? (_add = new CommandHandler(() => AddCalendarToUserCollectionClick(), _canExecute));
            }
        }

        [Bindable(true)]
        public List<CalendarPresenter> AllAvailableCalendars
        {
            get
            {
                // Recomputed on every read, leaving out calendars the user already has, rooms, and
                // calendars without working-hours edit permission. CalendarWHEditAllowed and
                // NewCalendarVisibility each call this again, so every read queries the parent
                // anew.
                Guid[] usedCals = parent.GetUserCaledars();
                return
                    parent.GetCalendars().Where(c => !usedCals.Contains(c.Id) && c.ResourceType != ResourceType.Room)
                        .Where(cal => parent.HasUserWHEditPermission(cal.Id))
                        .Select(c => new CalendarPresenter(c)).ToList();
            }
        }

        [Bindable(true)]
        public bool CalendarWHEditAllowed
        {
            get
            {
                // True when at least one calendar remains that can be added.
                return AllAvailableCalendars.Count > 0;
            }
        }

        public bool IsEditMode { get; set; }

        [Bindable(true)]
        public ICommand NewCalendarCommand
        {
            get
            {
                return _new ?? (_new = new CommandHandler(() => NewCalendarClick(), _canExecute));
            }
        }

        public Visibility NewCalendarVisibility
        {
            get
            {
                Visibility vis = Visibility.Collapsed;
                if (AllAvailableCalendars.Count > 0)
                    vis = Visibility.Visible;

                return vis;
            }
        }

        public CalendarPresenter SelectedCalendar
        {
            get { return _selectedCalendar; }
            set
            {
                _selectedCalendar = value;
                OnPropertyChanged("SelectedCalendar");
            }
        }

        [Bindable(true)]
        public ICommand StornoCommand
        {
            get
            {
                return _storno ?? (_storno = new CommandHandler(() => StornoClick(), _canExecute));
            }
        }
        #endregion

        #region Methods
        public void Clear()
        {
            SelectedCalendar = null;

            IsEditMode = false;

            // An empty property name tells bindings that every property changed, so the recomputed
            // calendar list and visibility are read again.
            OnPropertyChanged("");
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void AddCalendarToUserCollectionClick()
        {
            // With nothing selected, the command does nothing and edit mode stays on.
            if (SelectedCalendar == null)
                return;

            parent.AddCalendarToUserCalendars(SelectedCalendar.Calendar.Id);

            // Clearing after the add resets the selection and edit mode and refreshes all
            // bindings, so the list is rebuilt from the parent.
            Clear();
        }

        private void NewCalendarClick()
        {
            IsEditMode = true;
            OnPropertyChanged("IsEditMode");
        }

        private void StornoClick()
        {
            // Cancelling discards the selection without calling the parent.
            Clear();
        }
        #endregion
    }
}
