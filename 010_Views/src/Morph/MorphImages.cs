using System.Windows.Media;

namespace Morph
{
    /// <summary>
    /// The desktop's images that code names by a property: each loads the image of its name (a blank placeholder
    /// where the image is missing). The cell edit bar's expand button shows the dialog views: green while the value
    /// box is expanded to several lines, the multi-line view while it is one line.
    /// </summary>
    internal static class MorphImages
    {
        public static ImageSource DialogViewGreen => ResourceLoader.GetImage(nameof(DialogViewGreen));

        public static ImageSource DialogViewMulti => ResourceLoader.GetImage(nameof(DialogViewMulti));
    }
}
