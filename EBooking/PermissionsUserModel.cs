/*
 * A view model for editing calendar permissions one user at a time, bound to the UI through
 * INotifyPropertyChanged. Every property reads from GetPermissionsForBinding. That returns the
 * active user's pending copy from the cache keyed by AuthUserId, or else the user's own
 * Permissions object. Each setter first calls AddActualUserToDirtyCache, so edits land in a deep
 * copy rather than the stored object. Three MultiSelectCalendarsModel selectors feed their chosen
 * GUIDs back into the allowed lists through subscriptions, and ActiveUserChanged pushes the lists
 * back into them. SavePermissions hands the whole cache to the parent and then empties it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    /// <summary>
    /// Acts as the active-user host for its own ActiveUserModel and as the calendar source for the
    /// three selectors, passing itself to each. Almost every member dereferences ActiveUser, so a
    /// user must be selected before the permission properties are read or written.
    /// </summary>
    public class PermissionsUserModel : IActiveUserModel, INotifyPropertyChanged, IMultiSelectCalendarsModel, IDisposable
    {
        #region Properties

        [Bindable(false)]
        public AuthorizedUser ActiveUser => _activeUser;

        [Bindable(true)]
        public ActiveUserModel ActiveUserModel => _activeUserModel;

        public string AisUserId => parent.AisUserId;

        [Bindable(true)]
        public bool AllowDefWHAllCalendars
        {
            // Reads the pending copy when the active user has one, otherwise the stored
            // permissions.
            get => GetPermissionsForBinding().AllowDefWHAllCalendars;
            set
            {
                // The dirty-cache call must come before the write. Otherwise
                // GetPermissionsForBinding would return ActiveUser.Permissions itself, and the
                // edit would change the stored object without being saved or flagged as changed.
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowDefWHAllCalendars = value;
                // Raising this name makes OnPropertyChanged re-evaluate the read-all rule, which
                // can force AllowReadAllCalendars to true.
                OnPropertyChanged("EnabledAllowReadSomeoneElsesCalendars");
            }
        }

        [Bindable(true)]
        public bool AllowDefWHSomeoneElsesCalendars
        {
            get => GetPermissionsForBinding().AllowDefWHSomeoneElsesCalendars;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowDefWHSomeoneElsesCalendars = value;
            }
        }

        [Bindable(true)]
        public List<Guid> AllowedDefWHCalendars
        {
            // The list is a fresh copy of the stored array, so changing it in place has no effect;
            // changes only take hold through the setter.
            get => GetPermissionsForBinding().AllowedDefWHCalendars.ToList();
            set
            {
                AddActualUserToDirtyCache();
                // The list is stored as a new array, so later changes to the caller's list are not
                // reflected; a null value throws.
                GetPermissionsForBinding().AllowedDefWHCalendars = value.ToArray();
            }
        }

        [Bindable(true)]
        public List<Guid> AllowedEditCalendars
        {
            get => GetPermissionsForBinding().AllowedEditCalendars.ToList();
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowedEditCalendars = value.ToArray();
            }
        }

        [Bindable(true)]
        public bool AllowEditAllCalendars
        {
            get => GetPermissionsForBinding().AllowEditAllCalendars;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowEditAllCalendars = value;
                // Same rule as the default-working-hours setter: setting edit-all to true disables
                // the read option and turns read-all on.
                OnPropertyChanged("EnabledAllowReadSomeoneElsesCalendars");
            }
        }

        [Bindable(true)]
        public bool AllowEditSomeoneElsesCalendars
        {
            get => GetPermissionsForBinding().AllowEditSomeoneElsesCalendars;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowEditSomeoneElsesCalendars = value;
            }
        }

        [Bindable(true)]
        public List<Guid> AllowedReadCalendars
        {
            get => GetPermissionsForBinding().AllowedReadCalendars.ToList();
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowedReadCalendars = value.ToArray();
            }
        }

        [Bindable(true)]
        public bool AllowReadAllCalendars
        {
            get => GetPermissionsForBinding().AllowReadAllCalendars;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowReadAllCalendars = value;
            }
        }

        [Bindable(true)]
        public bool AllowReadSomeoneElsesCalendars
        {
            get => GetPermissionsForBinding().AllowReadSomeoneElsesCalendars;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().AllowReadSomeoneElsesCalendars = value;
            }
        }

        public int AnimationTime => parent.AnimationTime;

        /// <summary>
        /// Exposes the live dictionary, so callers can add or remove pending edits directly.
        /// </summary>
        public Dictionary<string, UserPermissions> CachePermisions => cachePermisions;

        [Bindable(true)]
        public MultiSelectCalendarsModel EditCalendarsModel => _editCalendarsModel;

        [Bindable(false)]
        public bool EnabledAllowReadSomeoneElsesCalendars => !AllowEditAllCalendars && !AllowDefWHAllCalendars;

        [Bindable(true)]
        public bool ForbidCreateHistoricalAppointment
        {
            get => GetPermissionsForBinding().ForbidCreateHistoricalAppointment;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidCreateHistoricalAppointment = value;
            }
        }

        [Bindable(true)]
        public bool ForbidDefineActivityCategories
        {
            get => GetPermissionsForBinding().ForbidDefineActivityCategories;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidDefineActivityCategories = value;
            }
        }

        [Bindable(true)]
        public bool ForbidDefineCalendars
        {
            get => GetPermissionsForBinding().ForbidDefineCalendars;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidDefineCalendars = value;
            }
        }
    
        [Bindable(true)]
        public bool ForbidClickDocWebCalOpen
        {
            get => GetPermissionsForBinding().ForbidClickDocWebCalOpen;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidClickDocWebCalOpen = value;
            }
        }
    
        [Bindable(true)]
        public bool ForbidClickDocAppApproval
        {
            get => GetPermissionsForBinding().ForbidClickDocAppApproval;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidClickDocAppApproval = value;
            }
        }

        [Bindable(true)]
        public bool ForbidDefineWorkingHours
        {
            get => GetPermissionsForBinding().ForbidDefineWorkingHours;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidDefineWorkingHours = value;
            }
        }

        [Bindable(true)]
        public bool ForbidMultipleAppointmentsTimeSlot
        {
            get => GetPermissionsForBinding().ForbidMultipleAppointmentsTimeSlot;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidMultipleAppointmentsTimeSlot = value;
            }
        }

        [Bindable(true)]
        public bool ForbidOrderOutOfWorkingHoursMyCalendar
        {
            get => GetPermissionsForBinding().ForbidOrderOutOfWorkingHoursMyCalendar;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidOrderOutOfWorkingHoursMyCalendar = value;
            }
        }

        [Bindable(true)]
        public bool ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar
        {
            get => GetPermissionsForBinding().ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar = value;
            }
        }

        [Bindable(true)]
        public bool ForbidToOrder
        {
            get => GetPermissionsForBinding().ForbidToOrder;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ForbidToOrder = value;
            }
        }

        [Bindable(true)]
        public MultiSelectCalendarsModel ReadCalendarsModel => _readCalendarsModel;

        [Bindable(true)]
        public bool ReadOnlyMode
        {
            get => GetPermissionsForBinding().ReadOnlyMode;
            set
            {
                AddActualUserToDirtyCache();
                GetPermissionsForBinding().ReadOnlyMode = value;
            }
        }

        [Bindable(true)]
        public MultiSelectCalendarsModel WorkingHoursCalendarsModel => _workingHoursCalendarsModel;

        #endregion Properties

        #region Fields

        /// <summary>
        /// Pending, unsaved permission copies keyed by AuthUserId; a key present here means that
        /// user has edits awaiting SavePermissions.
        /// </summary>
        private readonly Dictionary<string, UserPermissions> cachePermisions;
        
        private IDisposable editCalendarsSelectedCalendarGuidsSubscribtion;
        
        /// <summary>
        /// Supplies users, calendars, timing and the final persistence call.
        /// </summary>
        private readonly IPermissionsServer parent;
        
        private IDisposable readCalendarsselectedCalendarGuidsSubscribtion;
        
        private IDisposable selectedUserSubscribtion;
        
        private IDisposable workingHoursCalendarsSelectedCalendarGuidsSubscribtion;
        
        private AuthorizedUser _activeUser;

        private ActiveUserModel _activeUserModel;

        private MultiSelectCalendarsModel _editCalendarsModel;

        private MultiSelectCalendarsModel _readCalendarsModel;

        private MultiSelectCalendarsModel _workingHoursCalendarsModel;

        #endregion Fields

        #region Constructors

        public PermissionsUserModel(IPermissionsServer parent)
        {
            this.parent = parent;

            cachePermisions = new Dictionary<string, UserPermissions>();
            _activeUserModel = new ActiveUserModel(this);

            // When the user model reports a new selection, the field is set before
            // ActiveUserChanged so the lists it reads belong to the new user.
            selectedUserSubscribtion = _activeUserModel.SelectedUser.Subscribe(user =>
            {
                _activeUser = user;

                ActiveUserChanged();
            });

            _readCalendarsModel = new MultiSelectCalendarsModel(this, "žádné");
            _workingHoursCalendarsModel = new MultiSelectCalendarsModel(this, "žádné");
            _editCalendarsModel = new MultiSelectCalendarsModel(this, "žádné");

            // Each change of selection in a selector writes the matching allowed list through its
            // setter. This marks the active user dirty, then notifies the UI that the selector
            // changed.
            readCalendarsselectedCalendarGuidsSubscribtion = _readCalendarsModel.SelectedCalendarGuids.Subscribe(
                allowed =>
                {
                    AllowedReadCalendars = allowed;
                    OnPropertyChanged("ReadCalendarsModel");
                });

            editCalendarsSelectedCalendarGuidsSubscribtion = _editCalendarsModel.SelectedCalendarGuids.Subscribe(
                allowedEdit =>
                {
                    AllowedEditCalendars = allowedEdit;
                    OnPropertyChanged("EditCalendarsModel");
                });

            workingHoursCalendarsSelectedCalendarGuidsSubscribtion = _workingHoursCalendarsModel.SelectedCalendarGuids.Subscribe(
                allowedWH =>
                {
                    AllowedDefWHCalendars = allowedWH;
                    OnPropertyChanged("WorkingHoursCalendarsModel");
                });
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Loads the active user's three calendar lists into the selectors. It then raises
        /// PropertyChanged with an empty name, which by INotifyPropertyChanged convention tells
        /// bindings to refresh every property at once.
        /// </summary>
        public void ActiveUserChanged()
        {
            ReadCalendarsModel.SetSelectedCalendarGuids(AllowedReadCalendars);
            EditCalendarsModel.SetSelectedCalendarGuids(AllowedEditCalendars);
            WorkingHoursCalendarsModel.SetSelectedCalendarGuids(AllowedDefWHCalendars);
            if (PropertyChanged != null)
            {
                // Traced only when the switch is on and at least one handler is attached.
                Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now.ToString("o")}||");
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        /// <summary>
        /// Gives every target user its own deep copy of the active user's current permissions,
        /// including unsaved edits. Any pending entry for that user is replaced. An empty list
        /// returns without changes. If an id appears twice, the last copy wins, and nothing is
        /// saved until SavePermissions.
        /// </summary>
        public void CopyPermissionsToUsers(List<AuthorizedUser> usersCopyTo)
        {
            var actualuser = ActiveUser.AuthUserId;
            var newperm = GetPermissionsForBinding();
            var auserids = usersCopyTo.Select(u => u.AuthUserId).ToList();
            if (auserids.Count < 1) return;

            foreach (var au in auserids)
            {
                // The key is removed before Add, because Add throws on an existing key.
                if (CachePermisions.ContainsKey(au)) CachePermisions.Remove(au);
                CachePermisions.Add(au, newperm.DeepCopy());
            }
        }

        /// <summary>
        /// Each subscription is disposed and nulled, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (selectedUserSubscribtion != null)
            {
                selectedUserSubscribtion.Dispose();
                selectedUserSubscribtion = null;
            }

            if (readCalendarsselectedCalendarGuidsSubscribtion != null)
            {
                readCalendarsselectedCalendarGuidsSubscribtion.Dispose();
                readCalendarsselectedCalendarGuidsSubscribtion = null;
            }

            if (editCalendarsSelectedCalendarGuidsSubscribtion != null)
            {
                editCalendarsSelectedCalendarGuidsSubscribtion.Dispose();
                editCalendarsSelectedCalendarGuidsSubscribtion = null;
            }

            if (workingHoursCalendarsSelectedCalendarGuidsSubscribtion != null)
            {
                workingHoursCalendarsSelectedCalendarGuidsSubscribtion.Dispose();
                workingHoursCalendarsSelectedCalendarGuidsSubscribtion = null;
            }
        }

        public List<Calendar> GetAllCalendars() => parent.GetAllCalendars();

        public List<AuthorizedUser> GetAuthUsers() => parent.GetAuthUsers();

        /// <summary>
        /// Explicit interface member; the selectors created here are told not to show the AIS
        /// user's own calendar.
        /// </summary>
        bool IMultiSelectCalendarsModel.ViewAisUserCalendar => false;

        /// <summary>
        /// Builds one row per user from the parent, using the selector to extract a single value.
        /// When the user has a pending copy, the row shows the pending value, and changed is true
        /// only if it differs from the stored value. For example, with p =&gt; p.ReadOnlyMode,
        /// pending true and stored false, the row shows true with changed true. Users without a
        /// pending copy show their stored value with changed false.
        /// </summary>
        public List<PermissionUserOverviewItem> GetAllUsersPermissionOverview(Func<UserPermissions, bool> permissionSelector)
        {
            var users = GetAuthUsers();
            var result = new List<PermissionUserOverviewItem>();
            foreach (var u in users)
            {
                UserPermissions tempPerms;
                var changed = false;
                if (cachePermisions.TryGetValue(u.AuthUserId, out tempPerms))
                {
                    changed = permissionSelector(tempPerms) != permissionSelector(u.Permissions);
                }
                else
                {
                    tempPerms = u.Permissions;
                }

                result.Add(new PermissionUserOverviewItem(u.Name,
                    permissionSelector(tempPerms),
                    ActiveUser != null && u.AuthUserId == ActiveUser.AuthUserId, changed));
            }

            return result;
        }

        /// <summary>
        /// Sends every pending copy in one call. Clearing happens afterwards, so if the call
        /// throws, the edits stay cached for a retry. Once cleared, reads fall back to each user's
        /// Permissions object.
        /// </summary>
        public void SavePermissions()
        {
            if (CachePermisions.Count > 0)
            {
                parent.SetUserPermissions(CachePermisions);
                CachePermisions.Clear();
            }
        }

        public void SelectLoggedUser()
        {
            // Finds the user whose AuthUserId equals the parent's AisAuthUserId; if none matches,
            // null is passed and the current selection stays.
            var actualuser = parent.GetAuthUsers().Where(u => u.AuthUserId == parent.AisAuthUserId).FirstOrDefault();
            SelectNewActiveUser(actualuser);
        }

        /// <summary>
        /// Sets the field directly instead of going through ActiveUserModel, then refreshes the
        /// selectors and bindings; null is ignored.
        /// </summary>
        public void SelectNewActiveUser(AuthorizedUser newActiveUser)
        {
            if (newActiveUser != null)
            {
                _activeUser = newActiveUser;
                ActiveUserChanged();
            }
        }

        #endregion Methods

        #region Other members

        /// <summary>
        /// Tracing switch named after the lowercased type name. The "1" default turns it on unless
        /// configuration sets otherwise.
        /// </summary>
        private readonly static BooleanSwitch ssIntf = new BooleanSwitch(
            typeof(PermissionsUserModel).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(PermissionsUserModel).ToString(),
            "1");

        #endregion Other members

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Other members

        /// <summary>
        /// Copies the stored permissions only on the first edit for this user. Later edits reuse
        /// the existing entry, so earlier pending changes are kept.
        /// </summary>
        private void AddActualUserToDirtyCache()
        {
            var actualuser = ActiveUser.AuthUserId;
            if (!CachePermisions.ContainsKey(actualuser))
            {
                var newperm = ActiveUser.Permissions.DeepCopy();
                CachePermisions.Add(actualuser, newperm);
            }
        }

        /// <summary>
        /// Cache first, stored object second; the result is returned by reference, so writes
        /// through it change whichever object was found.
        /// </summary>
        private UserPermissions GetPermissionsForBinding()
        {
            UserPermissions result;
            if (!CachePermisions.TryGetValue(ActiveUser.AuthUserId, out result))
            {
                result = ActiveUser.Permissions;
            }

            return result;
        }

        /// <summary>
        /// The read-all rule runs before the event itself is raised. It is safe from endless
        /// recursion because the AllowReadAllCalendars setter does not raise events.
        /// </summary>
        private void OnPropertyChanged(string propertyName = "")
        {
            if (propertyName == nameof(EnabledAllowReadSomeoneElsesCalendars))
            {
                if (!EnabledAllowReadSomeoneElsesCalendars)
                {
                    // Going through the setter marks the user dirty before read-all is forced on.
                    AllowReadAllCalendars = true;
                }

                // Notifies bindings about AllowReadAllCalendars whether or not its value was
                // forced.
                OnPropertyChanged(nameof(AllowReadAllCalendars));
            }

            switch (ssIntf.Enabled)
            {
                // Logs only when tracing is on and someone is listening, which matches the
                // condition in ActiveUserChanged.
                case true when PropertyChanged != null:
                    Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now.ToString("o")}|{propertyName}|");
                    break;
            }

            switch (PropertyChanged != null)
            {
                case true:
                    // Raised with the given name; the empty default means all properties changed.
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
                    break;
            }
        }

        #endregion
    }
}
