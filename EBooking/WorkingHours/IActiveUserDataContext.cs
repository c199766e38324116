/*
 * Lists the available users and sets one of them as the current user.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours {
    public interface IActiveUserDataContext {
      cz.valvivex.com.EBooking.User[] GetUsers();
      void SetUser( cz.valvivex.com.EBooking.User user);
    }
}
