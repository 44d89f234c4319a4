namespace Morph.Commands
{
    /// <summary>
    /// Names of the desktop images (Global.GetImageSource) that the command editors show on their pickers.
    /// </summary>
    internal static class ImageNames
    {
        /// <summary>The image of the picker button of the Amazon upload-folder editor's remote folder.</summary>
        public const string Control = "Control";
    }
}
