namespace Morph.DataDrivers.GoogleApi.Drive
{
    /// <summary>
    /// MIME types the Drive API gives its own items; a folder is an item of the folder type.
    /// </summary>
    public static class GoogleDriveApiMimeType
    {
        public const string FolderMimeType = MimeTypes.Folder;
    }
}
