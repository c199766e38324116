/*
 * Drives the avatar picker for the logged-in user. Load asks the data manager for the user's
 * stored avatar and name, and the catalog of built-in avatars is built from the shared image
 * dictionary on first use. An image file can also be turned into a new custom avatar. UserAvatar
 * is the saved choice and SelectedAvatar the pending one: setting UserAvatar also resets the
 * selection, CancelEdit reverts the selection to the saved avatar, and SaveSelectedAvatar commits
 * it and sends its definition to the data manager.
 */
using EBooking.Avatars;
using cz.valvivex.com.EBooking;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Diagnostics;
using System;
using System.Windows.Threading;


namespace EBooking
{
    public class AvatarsModel : IAvatarModelParent, INotifyPropertyChanged, IDisposable
    {
        private AvatarWrapper[] availableAvatars;
        private IAvatarsModelDataManager parent;

        private AvatarWrapper _selectedAvatar;
        private AvatarWrapper _userAvatar;

        public AvatarsModel(IAvatarsModelDataManager parent)
        {
            this.parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AvatarWrapper[] AvailableAvatars
        {
            get
            {
                // Built once; later reads return the same wrappers, which the reference comparison
                // in IsSelected relies on.
                if (availableAvatars == null)
                {
                    availableAvatars = GetAvailableAvatars();
                }
                return availableAvatars;
            }
        }

        public AvatarWrapper SelectedAvatar
        {
            get
            {
                return _selectedAvatar;
            }
            set
            {
                _selectedAvatar = value;
                OnPropertyChanged("SelectedAvatar");
            }
        }

        public AvatarWrapper UserAvatar
        {
            get
            {
                return _userAvatar;
            }
            set
            {
                // Assigning the saved avatar also makes it the selection and raises
                // SelectedAvatar, so every wrapper refreshes IsSelected.
                _userAvatar = value;
                SelectedAvatar = value;
                OnPropertyChanged("UserAvatar");
            }
        }

        public string UserName
        {
            get;
            private set;
        }

        public void CancelEdit()
        {
            SelectedAvatar = UserAvatar;
        }

        public void CreteAvatarFromImage(string filepath)
        {
            // The file is scaled into an 86 by 86 bitmap, which feeds both the displayed image and
            // the Base64 string stored with the avatar.
            var image = resizeImage(86,86,filepath);

            var avatarWrapper = new AvatarWrapper(this);
            avatarWrapper.Type = AvatarType.CUSTOM_IMAGE;
            avatarWrapper.UserID = parent.LoginInfo.AisUserId.ToString();

            var avatarImage = BitmapExtensions.GetBitmapImageFromBitmap(image, BitmapCacheOption.OnLoad);

            avatarWrapper.AvatarImage = avatarImage;

            avatarWrapper.AvatarString = BitmapExtensions.GetBase64ImageStringFromBitmap(image);
            // Disposed only after both conversions have used it.
            image.Dispose();

            // The new avatar only becomes the selection; it is not saved until SaveSelectedAvatar.
            SelectedAvatar = avatarWrapper;
        }

        public void Dispose()
        {
            // Only a custom user avatar's image stream is disposed; any failure is swallowed and,
            // if the trace switch is on, a timestamped line is written.
            try
            {
                if (UserAvatar != null)
                {
                    if (UserAvatar.Type == AvatarType.CUSTOM_IMAGE)
                    {
                        UserAvatar.AvatarImage.StreamSource.Dispose();
                    }
                }
            }
            catch
            {
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Dispose|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            }
        }

        /// <summary>
        /// The dispatcher is not used; loading runs synchronously on the calling thread.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            Load();
        }

        public void Load()
        {
            var protocolAvatars = parent.GetUsersAvatars(new string[] { parent.LoginInfo.AisUserId.ToString() });
            try
            {
                var userAvatar = protocolAvatars.FirstOrDefault(a => a.UserID == parent.LoginInfo.AisUserId.ToString());
                // No stored avatar for this user means the catalog entry named by the default
                // avatar constant.
                if (userAvatar == null)
                {
                    UserAvatar = AvailableAvatars.FirstOrDefault(a => a.AvatarString == AvatarHelper.DEFAULT_AVATAR_NAME);
                }
                else
                {
                    switch (userAvatar.Type)
                    {
                        case AvatarType.AVATAR:
                            // A built-in avatar is matched by its string against the catalog; an
                            // unknown string leaves UserAvatar null.
                            UserAvatar = AvailableAvatars.FirstOrDefault(a => a.AvatarString == userAvatar.AvatarString);
                            break;
                        case AvatarType.CUSTOM_IMAGE:

                            var avatar = new AvatarWrapper(this, userAvatar);

                            // A custom avatar is decoded from its Base64 string into a new wrapper
                            // rather than taken from the catalog.
                            var decodedBitmap = BitmapExtensions.GetBitmapFromBase64String(userAvatar.AvatarString);
                            BitmapImage image = BitmapExtensions.GetBitmapImageFromBitmap(
                                decodedBitmap,
                                BitmapCacheOption.OnLoad);
                            decodedBitmap.Dispose();

                            avatar.AvatarImage = image;

                            UserAvatar = avatar;
                            
                            break;
                        default:

                            UserAvatar =
                            AvailableAvatars.FirstOrDefault(a => a.AvatarString == AvatarHelper.DEFAULT_AVATAR_NAME);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while resolving the avatar, such as an undecodable string, is traced
                // and replaced by the default catalog entry.
                Trace.TraceError(ex.Message);
                UserAvatar = AvailableAvatars.FirstOrDefault(a => a.AvatarString == AvatarHelper.DEFAULT_AVATAR_NAME);
            }

            // The display name is looked up separately and stays unchanged when no user matches
            // the login id.
            var userInfo = parent.GetUsers().FirstOrDefault(u => u.AisId == parent.LoginInfo.AisUserId);
            if (userInfo != null)
            {
                UserName = userInfo.Name;
                OnPropertyChanged("UserName");
            }
        }

        public void SaveSelectedAvatar()
        {
            // Requires a selection: with SelectedAvatar null the definition cannot be built.
            UserAvatar = SelectedAvatar;
            parent.SetUserAvatar(SelectedAvatar.GetAvatarDef());
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private AvatarWrapper[] GetAvailableAvatars()
        {
            var dict = AvatarsImageDictionary.Instance;
            // One wrapper per dictionary entry, with the entry's key as avatar string, AVATAR as
            // type, the current user's id and the dictionary's image.
            return (from kv in dict
                    select new AvatarWrapper(this, new AvatarDef()
                    {
                        AvatarString = kv.Key,
                        Type = AvatarType.AVATAR,
                        UserID = parent.LoginInfo.AisUserId.ToString() 
                    })
                        {
                            AvatarImage = dict.ContainsKey(kv.Key) ? dict[kv.Key] : null
                        }).ToArray();
        }

        /// <summary>
        /// Fits the image into the target box keeping its aspect ratio and pads the rest with
        /// black. For a 200 by 100 source in an 86 by 86 box: scaleW 0.43, scaleH 0.86, so scale is
        /// 0.43, the image is drawn 86 by 43, and destY (86 - 43) / 2 = 21.5 rounds to 22.
        /// </summary>
        private System.Drawing.Bitmap resizeImage(int newWidth, int newHeight, string stPhotoPath)
        {
            System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(stPhotoPath);

            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;



            // For a portrait source the box's width and height are swapped; with the square box
            // used here this changes nothing.
            if (sourceWidth < sourceHeight)
            {
                int buff = newWidth;

                newWidth = newHeight;
                newHeight = buff;
            }

            int sourceX = 0, sourceY = 0, destX = 0, destY = 0;
            float scale = 0;

            float scaleW = (float)newWidth / (float)sourceWidth;
            float scaleH = (float)newHeight / (float)sourceHeight;

            if (scaleH < scaleW)
            {
                scale = scaleH;
                // Convert.ToInt16 rounds to the nearest integer, halves to even.
                destX = System.Convert.ToInt16((newWidth - (sourceWidth * scale)) / 2);
            }
            else
            {
                scale = scaleW;
                destY = System.Convert.ToInt16((newHeight - (sourceHeight * scale)) / 2);
            }

            int newSourceWidth = (int)(sourceWidth * scale);
            int newSourceHeight = (int)(sourceHeight * scale);

            System.Drawing.Bitmap bmPhoto = new System.Drawing.Bitmap(newWidth, newHeight,
                                         System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

            using (System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhoto))
            {
                // The bitmap has no alpha channel, so this black clear fills the bands around the
                // scaled image.
                grPhoto.Clear(System.Drawing.Color.Black);
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                grPhoto.DrawImage(imgPhoto,
                    new System.Drawing.Rectangle(destX, destY, newSourceWidth, newSourceHeight),
                    new System.Drawing.Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                    System.Drawing.GraphicsUnit.Pixel);
            }

            // Disposing the source releases the file, which Image.FromFile keeps open until then.
            imgPhoto.Dispose();


            return bmPhoto;


        }

        /// <summary>
        /// Trace switch named after this class in lower case, enabled by default with value 1
        /// unless configuration overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AvatarsModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AvatarsModel), "1");
    }
}
