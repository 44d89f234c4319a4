using System.Windows.Media;
using Morph.CSContracts.Util;

/// <summary>
/// The images the analysis tab header shows on its buttons, each loaded by its resource name; an image that the
/// desktop does not hold loads as the blank placeholder (ImageLoader).
/// </summary>
internal static class ApplicationImageCache
{
    public static ImageSource ChangeTabBackgroundColor => ImageLoader.GetImage(nameof(ChangeTabBackgroundColor));

    public static ImageSource ToggleTabLock => ImageLoader.GetImage(nameof(ToggleTabLock));

    public static ImageSource ToggleTabUnlock => ImageLoader.GetImage(nameof(ToggleTabUnlock));

    public static ImageSource CloseTab => ImageLoader.GetImage(nameof(CloseTab));
}

/// <summary>The error image the analysis tab header shows for an invalid tab (see ApplicationImageCache).</summary>
internal static class MiscImageCache
{
    public static ImageSource Error => ImageLoader.GetImage(nameof(Error));
}
