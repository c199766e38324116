/*
 * Presents the current user's name and the list of authorised users, and passes user choices on.
 * Picking a user does not change the parent directly. SetActiveUser only pushes the user into a
 * subject that others observe through SelectedUser, while copying permissions goes to the parent.
 * The name is refreshed when the parent reports ActiveUser or an empty property name.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Reactive.Subjects;

namespace EBooking
{
    public class ActiveUserModel : INotifyPropertyChanged
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActiveUserModel).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ActiveUserModel),
            "1");
        private IActiveUserModel parent;
        /// <summary>
        /// Subscribers only get users pushed after they subscribe; earlier values are not replayed.
        /// </summary>
        private Subject<AuthorizedUser> selectedUser = new Subject<AuthorizedUser>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ActiveUserModel(IActiveUserModel parent)
        {
            this.parent = parent;

            // An empty property name is taken by WPF bindings as all properties changed, so it
            // refreshes the name as well.
            this.parent.PropertyChanged += (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case "":
                    case "ActiveUser":
                        OnPropertyChanged("ActiveUserName");
                        break;
                }
            };
        }

        [Bindable(true)]
        public string ActiveUserName
        {
            get
            {
                // Reads the parent's ActiveUser on every call, so an active user has to be set
                // before the name is bound.
                return this.parent.ActiveUser.Name;
            }
        }

        [Bindable(false)]
        public int AnimationTime
        {
            get
            {
                return this.parent.AnimationTime;
            }
        }

        public IObservable<AuthorizedUser> SelectedUser
        {
            get
            {
                return this.selectedUser;
            }
        }

        /// <summary>
        /// Builds a new list from GetAuthUsers on each read, so the loop in GetSelectableUsers
        /// works on its own copy.
        /// </summary>
        [Bindable(false)]
        public List<AuthorizedUser> Users
        {
            get
            {
                return this.parent.GetAuthUsers().ToList();
            }
        }

        /// <summary>
        /// Wraps every user except the active one, matched by AuthUserId, in a SelectableObject
        /// labelled with the user's name.
        /// </summary>
        public List<ISelectable> GetSelectableUsers()
        {
            var list = new List<ISelectable>();
            var selectableObjects = Users;

            foreach (var selectableObject in selectableObjects)
            {
                if (selectableObject.AuthUserId != this.parent.ActiveUser.AuthUserId)
                {
                    var so = new SelectableObject(selectableObject, selectableObject.Name);
                    list.Add(so);
                }
            }
            return list;
        }

        public void SetActiveUser(AuthorizedUser newUser)
        {
            this.selectedUser.OnNext(newUser);
        }

        /// <summary>
        /// Items that are not AuthorizedUser are skipped, and an empty list is passed on as an
        /// empty list.
        /// </summary>
        public void SetSelectedUsers(List<object> list)
        {
            var users = new List<AuthorizedUser>();
            foreach (var item in list)
            {
                if (item is AuthorizedUser)
                {
                    users.Add(item as AuthorizedUser);
                }
            }
            this.parent.CopyPermissionsToUsers(users);
        }

        private void OnPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", propertyName, this.ToString(), DateTime.Now.ToString("o"), ""));
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
