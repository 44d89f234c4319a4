namespace Views
{
    /// <summary>
    /// The texts the Google Drive download-folder editor (GoogleDriveDownloadEditor) gives its remote folder box:
    /// the browse picker's caption and the empty box's placeholder; each is the language text of its name, read
    /// through the desktop's language resources (Res), where an unknown name gives the name.
    /// </summary>
    internal static class ConfigurationConst
    {
        public static string BROWSE_GOOGLEDRIVE_DOWNLOADFOLDER => Res.Get(nameof(BROWSE_GOOGLEDRIVE_DOWNLOADFOLDER));

        public static string PLACEHOLDER_GOOGLEDRIVE_FOLDER => Res.Get(nameof(PLACEHOLDER_GOOGLEDRIVE_FOLDER));
    }
}
