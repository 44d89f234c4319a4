namespace Views
{
    /// <summary>
    /// The file command texts read as IOMessages.&lt;name&gt; (the S3 create-folder control's folder picker tool tip):
    /// each is the language text of its name, read through the desktop's language resources (Res), where an unknown
    /// name gives the name.
    /// </summary>
    internal static class IOMessages
    {
        public static string Folder_small => Res.Get(nameof(Folder_small));
    }
}
