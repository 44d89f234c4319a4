/*
 * Constants for the MIME types Google Drive gives to its folders, its shortcuts and its native
 * Google files.
 */
namespace Morph.DataDrivers.GoogleApi
{
    public static class MimeTypes
    {
        /// <summary>
        /// Drive represents a folder as an item of this MIME type rather than as a separate kind of
        /// object.
        /// </summary>
        public const string Folder = "application/vnd.google-apps.folder";
        public const string Document = "application/vnd.google-apps.document";
        public const string Spreadsheet = "application/vnd.google-apps.spreadsheet";
        public const string Presentation = "application/vnd.google-apps.presentation";
        public const string Form = "application/vnd.google-apps.form";
        public const string Drawing = "application/vnd.google-apps.drawing";
        public const string Map = "application/vnd.google-apps.map Google";
        public const string FusionTable = "application/vnd.google-apps.fusiontable";
        /// <summary>
        /// A shortcut is a Drive item that points at another file or folder.
        /// </summary>
        public const string Shortcut = "application/vnd.google-apps.shortcut";
    }
}
