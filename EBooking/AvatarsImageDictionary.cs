/*
 * Loads a fixed set of avatar images from the assembly's embedded resources into one shared
 * dictionary keyed by file name, created on first access to Instance. The private constructor
 * calls AddImage once per name, which asks GetImageFromResources to decode the resource stream and
 * adds the result only when it is not null. Dispose walks the entries and disposes each image's
 * stream source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.IO;

namespace EBooking
{
	public class AvatarsImageDictionary : Dictionary<String, BitmapImage>, IDisposable
	{
		private AvatarsImageDictionary()
		{
         AddImage("unknownsquare.png");
			AddImage("boysquare.png");
			AddImage("femalesquare.png");
			AddImage("girlsquare.png");
			AddImage("malesquare.png");
		}

		private static AvatarsImageDictionary _instance;

		public static AvatarsImageDictionary Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AvatarsImageDictionary();
				}
				return _instance;
			}
		}

		public void Dispose()
		{
			foreach (var item in this)
			{
				item.Value.StreamSource.Dispose();
			}
		}

		private void AddImage(string imageName)
		{
			BitmapImage image = GetImageFromResources(imageName);

			if (image != null)
				Add(imageName, image);
		}

		private BitmapImage GetImageFromResources(string imageName)
		{
			BitmapImage image = null;
			try
			{
				using( Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream ("EBooking.Avatars.Images." + imageName) ) {
					image = new BitmapImage();
					image.BeginInit ();
					// OnLoad decodes all pixels during EndInit, so the image stays usable after
					// the using block closes the resource stream.
					image.CacheOption = BitmapCacheOption.OnLoad;
					image.StreamSource = stream;
					image.EndInit();
				}
			}
			catch (Exception ex)
			{
      		Trace.TraceError (ex.Message);
			}
			return image;
		}
	}
}
