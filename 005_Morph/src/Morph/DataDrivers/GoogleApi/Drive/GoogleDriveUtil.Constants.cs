namespace Morph.DataDrivers.GoogleApi.Drive
{
    public static partial class GoogleDriveUtil
    {
        /// <summary>The application name the Drive service is created with (as the Sheets writer names it).</summary>
        private const string _applicationName = "Morph";

        /// <summary>The Drive API address the service is created with; null takes the package's own (a test points it at a server on this machine).</summary>
        internal static string DriveBaseUri { get; set; }

        /// <summary>File lists go across every drive the user can reach: My Drive and the shared drives.</summary>
        private const string _corpora = "allDrives";

        /// <summary>The Drive API's alias of the id of the root folder of My Drive.</summary>
        private const string fileIdRoot = "root";

        /// <summary>MIME type of a Drive folder.</summary>
        private const string folderMimeType = MimeTypes.Folder;

        /// <summary>MIME type of a Drive shortcut (an item that points to another file or folder).</summary>
        private const string shortcutMimeType = "application/vnd.google-apps.shortcut";
    }
}
