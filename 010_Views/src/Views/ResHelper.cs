namespace Views
{
    /// <summary>
    /// The names of the images the command editors load as ResHelper.&lt;name&gt; through the desktop's image loaders
    /// (Global.GetImageSource, ResourceLoader.GetImage): the OneDrive delete-folder editor's folder picker and the
    /// catalog item target's browse button. Each name is the image's resource name, as in Morph.Assets.ImageResources.
    /// </summary>
    internal static class ResHelper
    {
        public const string ICO_FOLDER_16 = nameof(ICO_FOLDER_16);
        public const string ICO_CATALOGITEM_16 = nameof(ICO_CATALOGITEM_16);
    }
}
