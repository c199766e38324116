/*
 * Builds avatar wrappers for the IDs in UserIDs, filling in user names and images from the data
 * manager, and releases custom image streams when the dispatcher shuts down. UserIDs must be set
 * before Init, and Init must run before Dispose, because Dispose walks the Avatars array that Init
 * fills.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace EBooking
{
    public class InfoSegmentModel : INotifyPropertyChanged, IDisposable
    {
        private DataManager dataManager;
        private EventHandler shutdownStartedHandler;

        public InfoSegmentModel(DataManager dataManager)
        {
            this.dataManager = dataManager;
        }

        public AvatarWrapper[] Avatars { get; set; }
        public string[] UserIDs { get; set; }

        public void Dispose()
        {
            // Entries may be null for IDs with no avatar, so those are skipped.
            foreach (var avatar in Avatars)
            {
                if (avatar != null && avatar.Type == cz.valvivex.com.EBooking.AvatarType.CUSTOM_IMAGE)
                {
                    avatar.AvatarImage.StreamSource.Dispose();
                }
            }
        }

        public void Init(Dispatcher dispatcher)
        {
            var aDefs = dataManager.GetUsersAvatars(UserIDs);
            var users = dataManager.GetUsers();
            var avatarHelper = new AvatarHelper();
            var avatars = aDefs.Select(a =>
            {
                var result = new AvatarWrapper(a);
                // Users are matched by comparing the text form of AisId with the string UserID.
                var user = users.FirstOrDefault(u => u.AisId.ToString() == a.UserID);
                if (user != null) result.UserName = user.Name;
                result.AvatarImage = avatarHelper.GetAvatarImage(result.Type, result.AvatarString);
                return result;
            }).ToArray();

            // Slot i holds the avatar for UserIDs[i], or null if none came back; for example,
            // UserIDs {"7","3"} with only "3" found gives {null, wrapper for 3}.
            var orderedAvatars = new AvatarWrapper[UserIDs.Length];
            for (int i = 0; i < UserIDs.Length; i++)
            {
                orderedAvatars[i] = avatars.FirstOrDefault(a => a.UserID == UserIDs[i]);
            }
            Avatars = orderedAvatars;

            // The handler removes itself before disposing, so it runs once and the dispatcher
            // stops referencing this model.
            shutdownStartedHandler = (s, e) =>
            {
                dispatcher.ShutdownStarted -= shutdownStartedHandler;
                Dispose();
            };
            dispatcher.ShutdownStarted += shutdownStartedHandler;

            OnPropertyChanged("Avatars");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // subscriber is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion  
    }
}
