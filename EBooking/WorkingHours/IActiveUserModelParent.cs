/*
 * Publishes active-user changes through a Subject and lists the users.
 */
using cz.valvivex.com.EBooking;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface IActiveUserModelParent
    {
        Subject<User> ActiveUser { get; }
        User[] GetUsers();
    }
}
