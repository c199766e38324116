/*
 * Adapts the user-search interface to the parent working-hours model. The user list comes from the
 * parent, and choosing a user pushes it into the parent's ActiveUser stream through OnNext, so
 * subscribers there react. User holds the shown user, and SelectedUserName yields an empty string
 * until one is set.
 */
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;

namespace EBooking.WorkingHours
{
    public class ActiveUserModel : IUserSearchModel
    {
        private IActiveUserModelParent parent;

        public ActiveUserModel(IActiveUserModelParent parent)
        {
            this.parent = parent;
        }

        [Bindable(true)]
        public String SelectedUserName {
            get
            {
                var result = String.Empty;
                if(User != null)
                {
                    result = User.Name; 
                }
                return result;
            }
        }

        public User User { get; set; }
        
        public Calendar[] GetUserActiveCals()
        {
            return null;
        }

        public Calendar[] GetAllCalendars()
        {
            return null;
        }

        public User[] GetUsers()
        {
            return parent.GetUsers();
        }

        public void SetActiveUser(User user)
        {
            parent.ActiveUser.OnNext(user);
        }
    }
}
