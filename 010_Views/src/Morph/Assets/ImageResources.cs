namespace Morph.Assets
{
    /// <summary>
    /// The names of the desktop's images that the workflow editor's tool bar loads through ResourceLoader.GetImage
    /// (the favorite project and module auto-run buttons); each name is the image's resource name.
    /// </summary>
    internal static class ImageResources
    {
        public const string AddFavorite = nameof(AddFavorite);
        public const string RemoveFavorite = nameof(RemoveFavorite);
        public const string AutoRunOn = nameof(AutoRunOn);
        public const string AutoRunOff = nameof(AutoRunOff);
    }
}
