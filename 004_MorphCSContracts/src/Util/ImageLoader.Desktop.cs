using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Loads the desktop's images from the application's resources (Resources/ of the Morph assembly) by name: a
    /// path (with a leading '/' from the assembly root, otherwise below Resources/) or a bare name, taken as a PNG.
    /// An image the resources do not hold gives a blank placeholder.
    /// </summary>
    public static class ImageLoader
    {
        private const int PlaceholderSize = 16;

        private static readonly Lazy<ImageSource> blank = new Lazy<ImageSource>(CreateBlank);

        public static ImageSource GetImage(string name) => Load(name);

        public static ImageSource Get(string name) => Load(name);

        public static ImageSource LoadImage(string name) => Load(name);

        public static ImageSource GetImageSource(string name) => Load(name);

        /// <summary>A JPEG image: the name with or without its .jpg extension.</summary>
        public static ImageSource LoadJpg(string name) =>
            Load(name != null && !name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ? name + ".jpg" : name);

        public static ImageSource Load(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return blank.Value;
            }
            try
            {
                var info = Application.GetResourceStream(ToUri(name));
                if (info != null)
                {
                    using (var stream = info.Stream)
                    {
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
            catch (IOException)
            {
            }
            catch (InvalidOperationException)
            {
                // No application to load from (a design view or a test).
            }
            catch (NotSupportedException)
            {
                // Not an image.
            }
            return blank.Value;
        }

        private static Uri ToUri(string name)
        {
            if (name.StartsWith("pack:", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(name, UriKind.Absolute);
            }
            string path = name.Replace('\\', '/');
            if (!path.StartsWith("/"))
            {
                path = "/Resources/" + path;
            }
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
            {
                path += ".png";
            }
            return new Uri("pack://application:,,,/Morph;component" + path, UriKind.Absolute);
        }

        private static ImageSource CreateBlank()
        {
            var pixels = new byte[PlaceholderSize * PlaceholderSize * 4];
            var image = BitmapSource.Create(PlaceholderSize, PlaceholderSize, 96, 96, PixelFormats.Bgra32, null, pixels, PlaceholderSize * 4);
            image.Freeze();
            return image;
        }
    }
}
