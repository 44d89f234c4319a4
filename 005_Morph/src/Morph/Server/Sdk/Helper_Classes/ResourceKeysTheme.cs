namespace Morph.Server.Sdk.Helper_Classes
{
    /// <summary>
    /// Resource keys of the theme brushes the desktop text and image panels read (013 AutoTooltipTextBlock,
    /// ThemedImageControl): each key is the name of its member.
    /// </summary>
    public static class ResourceKeysTheme
    {
        public const string DarkColorBrushKey = "DarkColorBrushKey";
        public const string ControlDefaultForegroundKey = "ControlDefaultForegroundKey";
        public const string ControlDefaultBackgroundKey = "ControlDefaultBackgroundKey";
    }
}
