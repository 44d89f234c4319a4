namespace Views
{
    /// <summary>
    /// Names of the images the editors load through Global.GetImageSource.
    /// </summary>
    internal static class ImageType
    {
        /// <summary>
        /// The small folder image: the 16 pixel folder icon the OneDrive folder editors show in their path pickers.
        /// </summary>
        public const string SmallFolder = ResHelper.ICO_FOLDER_16;
    }
}
