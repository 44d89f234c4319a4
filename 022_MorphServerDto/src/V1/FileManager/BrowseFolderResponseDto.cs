using System.Collections.Generic;
using Morph.Server.Dto.V1.Spaces;

namespace Morph.Server.Dto.V1.FileManager
{
    /// <summary>
    /// Result of browsing one folder of a space, split into folders, files and the breadcrumb
    /// chain.
    /// </summary>
    public class BrowseFolderResponseDto
    {
        /// <summary>
        /// The name of the space that was viewed, for backwards compatibility.
        /// </summary>
        public string SpaceName { get; set; }

        /// <summary>
        /// The capabilities supported by the requested space, for backwards compatibility.
        /// </summary>
        public string[] Capabilities { get; set; }

        /// <summary>
        /// The collection of items representing the breadcrumbs of the target of the request.
        /// </summary>
        public List<SpaceNavigationItem> NavigationChain { get; set; }

        /// <summary>
        /// The folders found on the target of the request.
        /// </summary>
        public List<SpaceFolderItemDto> Folders { get; set; }

        /// <summary>
        /// The files found on the target of the request.
        /// </summary>
        public List<SpaceFileItemDto> Files { get; set; }

        /// <summary>
        /// Values that may appear in Capabilities. They are compared as plain strings, so changing
        /// a value breaks clients that match on it.
        /// </summary>
        public static class CapabilityCodes
        {
            /// <summary>
            /// The ViaStream variants are separate codes, so a space may report one without the
            /// other.
            /// </summary>
            public const string DownloadFiles = "DownloadFiles";
            public const string DownloadFilesViaStream = "DownloadFilesViaStream";
            public const string UploadFile = "UploadFile";
            public const string UploadFileViaStream = "UploadFileViaStream";
            public const string RenameFile = "RenameFile";
            public const string DeleteFile = "DeleteFile";
            public const string MoveFile = "MoveFile";
            public const string ListFiles = "ListFiles";
            public const string ListFolders = "ListFolders";
            /// <summary>
            /// Separate from ListFiles and ListFolders, so clients need to check for this exact
            /// code.
            /// </summary>
            public const string ListFilesAndFolders = "ListFilesAndFolders";
            public const string CheckIsRemoteFileExists = "CheckIsRemoteFileExists";
            public const string CreateFolder = "CreateFolder";
            public const string RenameFolder = "RenameFolder";
            public const string DeleteFolder = "DeleteFolder";
            public const string MoveFolder = "MoveFolder";
            public const string CopyFolder = "CopyFolder";
            public const string CheckIsRemoteFolderExists = "CheckIsRemoteFolderExists";
            public const string RunCustomSql = "RunCustomSql";
            public const string CanBeOpenedInExplorer = "CanBeOpenedInExplorer";
            /// <summary>
            /// A space without this code is not expected to be browsed below its root.
            /// </summary>
            public const string CanNavigateDirectoryStructure = "CanNavigateDirectoryStructure";
            public const string ZipFiles = "ZipFiles";
            public const string ZipFolder = "ZipFolder";
            public const string UnzipFile = "UnzipFile";
            public const string CopyFolderMatching = "CopyFolderMatching";
            public const string CopyListOfFilesMatching = "CopyListOfFilesMatching";
        }
    }
}
