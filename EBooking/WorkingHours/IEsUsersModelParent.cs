/*
 * Gives the Es users model the e-services model and admin status.
 */
using EBooking.EServices;

namespace EBooking.WorkingHours
{
    public interface IEsUsersModelParent
    {
        IEservicesModel Eservices { get; }
        bool IsLoggedUserAdmin { get; }
    }
}
