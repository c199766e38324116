using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public interface IActiveUserModelParent
    {
        Subject<User> ActiveUser { get; }
        User[] GetUsers();
    }
}
