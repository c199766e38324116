/*
 * Converts images between a GDI+ Bitmap, a Base64 string of PNG bytes and a WPF BitmapImage,
 * passing each one through an in-memory stream. Both the Base64 encoding and the WPF conversion
 * re-save the bitmap as PNG, so a string from GetBase64ImageStringFromBitmap can be turned back
 * into a Bitmap with GetBitmapFromBase64String.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace EBooking.Avatars
{
    public static class BitmapExtensions
    {
        public static string GetBase64ImageStringFromBitmap(this Bitmap bitmap)
        {   
            string Base64imageString = string.Empty;

            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                Base64imageString = Convert.ToBase64String(ms.ToArray());
            }
            
            return Base64imageString;
        }

        public static Bitmap GetBitmapFromBase64String(this string base64String)
        {
            Bitmap bitmap = null;

            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = Convert.FromBase64String(base64String);
                ms.Write(buffer, 0, buffer.Length);
                ms.Position = 0;
                // A Bitmap built from a stream needs that stream for its whole life, so the
                // decoded image is copied into a new Bitmap that outlives both the temporary and
                // the stream.
                using (Bitmap decoded = new Bitmap(ms))
                {
                    bitmap = new Bitmap(decoded);
                }
            }

            return bitmap;
        }

        public static BitmapImage GetBitmapImageFromBitmap(this Bitmap bitmap,BitmapCacheOption cacheoption)
        {
            BitmapImage animageToReturn = new BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                animageToReturn.BeginInit();
                animageToReturn.StreamSource = ms;
                // With BitmapCacheOption.OnLoad, EndInit reads the whole stream at once, which
                // matters because the stream is disposed when the using block ends.
                animageToReturn.CacheOption = cacheoption;
                animageToReturn.EndInit();
            }
            return animageToReturn;
        }

    }
}
