/*
 * Lets a user search list users, all calendars and active ones, and set the active user.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public interface IUserSearchModel
    {
        Calendar[] GetUserActiveCals();
        Calendar[] GetAllCalendars();
        User[] GetUsers();
        void SetActiveUser(User user);
    }
}
