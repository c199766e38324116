/*
 * The left part of the working-hours editor: the calendars in which the edited user works (the
 * user's own calendar first, then the others) with their rules on time scales that move and zoom
 * together. It also changes the edited user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Builds one CalendarPreviewItemModel for each calendar the edited user works in and acts as
    /// parent to all of them, mostly passing their calls on to its own parent. LoadData is the
    /// single rebuild path. It disposes the old rows, pairs each active calendar id with its
    /// calendar and working-hours definition, puts the calendar owned by the user into its own
    /// slot, and puts the rest into a collection sorted by name. Actions that change the user or
    /// their calendar list are forwarded to the parent, and LoadData runs after them. Scale moves
    /// and zooms are applied to every row in turn, so the scales stay aligned.
    /// </summary>
    public class UserCalendarsPreviewModel : INotifyPropertyChanged, IDisposable, ICalendarPreviewItemModelParent, IUserSearchModel, INewCalendarModelParent
    {
        private readonly IUserCalendarsPreviewModelParent parent;
        /// <summary>
        /// Null when none of the loaded calendars is owned by the edited user.
        /// </summary>
        private CalendarPreviewItemModel userPersonalCalendarPreviewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserCalendarsPreviewModel(IUserCalendarsPreviewModelParent parent)
        {
            this.parent = parent;
            RegisteredCalendarsPreviewModels = new ObservableCollection<CalendarPreviewItemModel>();
            NewCalendarModel = new NewCalendarModel(this);
        }

        /// <summary>The calendar owned by the edited user, if the user has one.</summary>
        public CalendarPreviewItemModel UserPersonalCalendarPreviewModel => userPersonalCalendarPreviewModel;

        /// <summary>The other calendars in which the edited user works.</summary>
        public ObservableCollection<CalendarPreviewItemModel> RegisteredCalendarsPreviewModels { get; }

        /// <summary>
        /// Recomputed on every read: the own calendar first, if there is one, then the registered
        /// rows in their collection order.
        /// </summary>
        public IEnumerable<CalendarPreviewItemModel> AllCalendarsPreviewModels =>
            (userPersonalCalendarPreviewModel != null ? new[] { userPersonalCalendarPreviewModel } : new CalendarPreviewItemModel[0])
            .Concat(RegisteredCalendarsPreviewModels);

        /// <summary>Adding a calendar to the edited user's calendars.</summary>
        public NewCalendarModel NewCalendarModel { get; }

        public Subject<RuleSelectInfo> SelectedRule => parent.SelectedRule;

        public RuleSelectInfo LastSelectedRule => parent.LastSelectedRule;

        public User User => parent.User;

        public bool IsEditMode => parent.IsEditMode;

        public ICopyRulesModelParent CopyRuleDataManager => parent.CopyRuleDataManager;

        /// <summary>Builds the calendar rows of the edited user.</summary>
        public void LoadData()
        {
            // The old rows are disposed before the new ones are built, which ends their size
            // subscriptions and disposes their rule presenters.
            DisposeItems();
            User user = parent.User;
            Calendar[] calendars = parent.GetCalendars();
            // An id is dropped when its calendar is missing from the full list or it has no
            // definition. For example, with active ids A, B and C where B has no definition, only
            // A and C become rows.
            var rows = GetUserCaledars()
                .Select(id => new { Calendar = calendars.FirstOrDefault(c => c.Id == id), Def = parent.GetCalendarWHDefinition(id) })
                .Where(x => x.Calendar != null && x.Def != null)
                .ToList();
            // The owner id is taken out of the complex id before it is compared; when there is no
            // edited user, no row counts as own.
            var own = rows.FirstOrDefault(x => user != null && DataToolbox.ExtractUIdFromComplexUId(x.Calendar.OwnerAisId) == user.AisId);
            userPersonalCalendarPreviewModel = own != null ? new CalendarPreviewItemModel(this, own.Calendar, own.Def) : null;
            // The old items were already disposed above; the collection is now refilled in name
            // order, without the own calendar.
            RegisteredCalendarsPreviewModels.Clear();
            foreach (var row in rows.Where(x => x != own).OrderBy(x => x.Calendar.Name))
            {
                RegisteredCalendarsPreviewModels.Add(new CalendarPreviewItemModel(this, row.Calendar, row.Def));
            }
            OnPropertyChanged(nameof(UserPersonalCalendarPreviewModel));
            // The collection is the same instance, but it is notified anyway so that bindings to
            // the property read it again.
            OnPropertyChanged(nameof(RegisteredCalendarsPreviewModels));
            OnPropertyChanged(nameof(User));
        }

        #region ICalendarPreviewItemModelParent

        public WHRuleDef CreateNewRule(Guid calendarid, DateTime dateTime, WHRuleType type, User user)
        {
            return parent.CreateWHRule(calendarid, dateTime, type, user);
        }

        public ValidationResponse DeleteWHRule(Guid guid) => parent.DeleteWHRule(guid);

        public void CopyRuleToUser(User user, WHRuleDefPresenter wHRuleDefPresenter) => parent.CopyRuleToUser(user, wHRuleDefPresenter);

        public CalendarWHDef GetCalendarWHDefinition(Guid calendarID) => parent.GetCalendarWHDefinition(calendarID);

        public User[] GetUsers() => parent.GetUsers();

        public bool HasUserWHEditPermission(Guid calendarID) => parent.HasUserWHEditPermission(calendarID);

        public void RemoveCalendarFromUserCalendars(Guid calendarID)
        {
            // The parent removes the calendar for the user, then the whole list is rebuilt without
            // it.
            parent.RemoveCalendarFromUserCalendars(calendarID);
            LoadData();
        }

        /// <summary>Moves all scales by the number of days.</summary>
        public void GenerateScales(int offset)
        {
            // Every row's scale is moved by the same offset, so the rows stay in step.
            foreach (var item in AllCalendarsPreviewModels)
            {
                item.ScaleModel.Render(offset);
            }
        }

        /// <summary>Moves all scales so that they start at the date.</summary>
        public void GoToDateScales(DateTime dateTime)
        {
            foreach (var item in AllCalendarsPreviewModels)
            {
                // All rows jump to the same start date.
                item.ScaleModel.GoToDate(dateTime);
            }
        }

        public void ZoomScales(bool clockwise)
        {
            foreach (var item in AllCalendarsPreviewModels)
            {
                // Each row zooms through its own Zoom, which uses that row's current width.
                item.Zoom(clockwise);
            }
        }

        #endregion

        #region IUserSearchModel

        public Calendar[] GetUserActiveCals() => parent.GetUserActiveCals();

        public Calendar[] GetAllCalendars() => parent.GetCalendars();

        public void SetActiveUser(User user)
        {
            // The parent switches the edited user first, because LoadData reads the user from the
            // parent.
            parent.SetActiveUser(user);
            LoadData();
        }

        #endregion

        #region INewCalendarModelParent

        public void AddCalendarToUserCalendars(Guid calendarID)
        {
            // LoadData reads the definitions again, including the one for the calendar just added.
            parent.AddCalendarToUserCalendars(calendarID);
            LoadData();
        }

        public Calendar[] GetCalendars() => parent.GetCalendars();

        /// <summary>Calendars in which the edited user has rules or which were added to the user.</summary>
        public Guid[] GetUserCaledars() => parent.GetUserActiveCals().Select(c => c.Id).ToArray();

        #endregion

        public void Dispose()
        {
            // Disposes the rows but does not clear the collection.
            DisposeItems();
        }

        private void DisposeItems()
        {
            // ToArray takes a snapshot of the own and registered rows before any of them is
            // disposed.
            foreach (var item in AllCalendarsPreviewModels.ToArray())
            {
                item.Dispose();
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
