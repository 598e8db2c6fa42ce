using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralroto.SolidWorksAddIn
{
    internal static class AddInPictureLoader
    {
        /// <summary>
        /// Loads an embedded picture for a WPF window; null when the resource is missing. The image
        /// is read fully and frozen, so the stream can close at once.
        /// </summary>
        public static ImageSource Load(string resourceName)
        {
            using (Stream stream = typeof(AddInPictureLoader).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
