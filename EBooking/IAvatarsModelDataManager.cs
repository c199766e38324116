/*
 * The data manager gives login info, the user list, avatars fetched for a set of user ids and
 * storage of one avatar; the parent holds the selected avatar and reports changes.
 */
namespace EBooking
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using valvivex.lib.service;

    using cz.valvivex.com.EBooking;

    /// <summary> Avatars model data manager interface</summary>
    public interface IAvatarsModelDataManager
    {
        ILoginInfoClientSide LoginInfo { get; }

        List<User> GetUsers();

        AvatarDef[] GetUsersAvatars(string[] userids);

        void SetUserAvatar(AvatarDef avatarDef);
    }

    /// <summary> AvatarModelParent abstraction</summary>
    public interface IAvatarModelParent : INotifyPropertyChanged
    {
        AvatarWrapper SelectedAvatar { get; set; }
    }
}
