/*
 * Model contract exposing the active authorized user and animation time, listing authorized users,
 * and copying permissions onto a list of users, with changes announced through
 * INotifyPropertyChanged.
 */
namespace EBooking
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using CalendarCntl.Contract;
    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using EBooking.EmbededFormsModels;

    public interface IActiveUserModel : INotifyPropertyChanged
    {
        AuthorizedUser ActiveUser { get; }

        int AnimationTime { get; }

        /// <summary> Copy permissions to users.</summary>
        /// <param name="usersCopyTo"> The users copy to.</param>
        void CopyPermissionsToUsers(List<AuthorizedUser> usersCopyTo);

        List<AuthorizedUser> GetAuthUsers();
    }
}
