using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Morph.Util
{
    internal static class ResourceHelper
    {
        /// <summary>
        /// To add new images into the project, right click -> Add new item -> Bitmap file and then make sure that the Build Action property is set to Resource.
        /// </summary>
        public static ImageSource GetImageSource(string name)
            => WpfUtil.UriToImageSource($"pack://application:,,,/Images/{name}.png");

        /// <summary>
        /// To add new images into the project, right click -> Add new item -> Bitmap file and then make sure that the Build Action property is set to Resource.
        /// </summary>
        public static ImageSource GetIconSource(string name)
            => WpfUtil.UriToImageSource($"pack://application:,,,/{name}.ico");

        /// <summary>
        /// To add new images into the project, right click -> Add new item -> Bitmap file and then make sure that the Build Action property is set to Resource.
        /// </summary>
        public static Icon GetDrawingIcon(string name, string path = "images")
        {
            if (!string.IsNullOrEmpty(path))
                path = path.PrependIfNotStartsWith("/");

            // GetResourceStream returns null when no resource matches, and dereferencing .Stream
            // would then throw. Names must match a file whose Build Action is Resource.
            using (var stream = Application.GetResourceStream(new System.Uri($"pack://application:,,,{path}/{name}.ico"))
                .Stream)
                return new Icon(stream);
        }

        /// <summary>
        /// The dictionary loads through its Source URI. A name that does not match a packaged XAML
        /// file throws at assignment.
        /// </summary>
        public static ResourceDictionary GetResourceDictionary(string name, string path)
        {
            if (!string.IsNullOrEmpty(path))
                path = path.PrependIfNotStartsWith("/");

            var result = new ResourceDictionary
            {
                Source = new System.Uri($"pack://application:,,,{path}/{name}.xaml")
            };
            return result;
        }
    }
}
