/*
 * Reads all users' WH info and saves one user's info.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public interface IEsUsersModelDatamanager
    {
        UserWHInfoDef[] GetUsersWHInfo();
        void SetUserWHInfo(UserWHInfoDef userWHInfoDef);
    }
}
