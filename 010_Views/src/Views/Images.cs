namespace Views
{
    /// <summary>
    /// Names of the images that the command pages load through Global.GetImageSource.
    /// </summary>
    internal static class Images
    {
        /// <summary>
        /// The find image of the path boxes' browse buttons ("Open file...", "Open folder...").
        /// </summary>
        public const string Find = "Find";
    }
}
