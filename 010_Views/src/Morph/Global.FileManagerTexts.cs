namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// Texts of the drop button on a file manager location tile (Views.FileItemView): the button shows what a drop
        /// on the tile does, beside the icon of that operation (ActionIcons.GetOperationIcon). The resource set holds
        /// no entry for them; each text is read off its name and the operation the button is tagged with.
        /// </summary>
        internal static class Morph
        {
            /// <summary>Files dragged in from outside are uploaded to the tile's location (DropAction.UploadFiles).</summary>
            public static string ResolveDropDataFilesAction => "Upload files";

            /// <summary>A folder dragged in from outside is uploaded to the tile's location (DropAction.UploadFolder).</summary>
            public static string ResolveDropDataFolderAction => "Upload folder";

            /// <summary>Files selected in the list are copied to the tile's location (DropAction.CopyListOfFiles).</summary>
            public static string ResolveDropHtmlSelectionAction => "Copy files";
        }

        /// <summary>
        /// The file manager's texts of the same drop button (see Global.Morph).
        /// </summary>
        internal static class FileManager
        {
            /// <summary>Files dropped on a local tile are downloaded to it (DropAction.DownloadFiles).</summary>
            public static string ResolveDropHtmlFilesAction => "Download files";

            /// <summary>A folder dropped on a local tile is downloaded to it (DropAction.DownloadFolder).</summary>
            public static string ResolveDropHtmlFolderAction => "Download folder";

            /// <summary>A folder is copied to the tile's location (DropAction.CopyFolder).</summary>
            public static string ResolveDropCopyFolderAction => "Copy folder";
        }
    }
}
