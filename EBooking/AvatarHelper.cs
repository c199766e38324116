/*
 * Turns a stored avatar type and string into an image. Custom images are decoded from their Base64
 * string, and other types are looked up by name in the shared avatar dictionary. Any null result
 * falls back to the default avatar image.
 */
using EBooking.Avatars;
using cz.valvivex.com.EBooking;
using System.Windows.Media.Imaging;

namespace EBooking
{
    public class AvatarHelper
    {

        public const string DEFAULT_AVATAR_NAME = "unknownsquare.png";

        public BitmapImage GetAvatarImage(AvatarType avatarType, string avatarString)
        {
            BitmapImage image = null;

            if (avatarType == AvatarType.CUSTOM_IMAGE)
            {
                var decodedBitmap = BitmapExtensions.GetBitmapFromBase64String(avatarString);
                image = BitmapExtensions.GetBitmapImageFromBitmap(
                decodedBitmap, BitmapCacheOption.OnLoad);
                decodedBitmap.Dispose();
            }
            else
            {
                var imageName = avatarString;
                // NONE ignores the given string and uses the default name.
                if (avatarType == AvatarType.NONE)
                {
                    imageName = AvatarHelper.DEFAULT_AVATAR_NAME;
                }
                image = AvatarsImageDictionary.Instance[imageName];
            }
            if (image == null)
            {
                image = AvatarsImageDictionary.Instance[AvatarHelper.DEFAULT_AVATAR_NAME];
            }

            return image;
        }
    }
}
