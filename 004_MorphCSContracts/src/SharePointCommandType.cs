using System.ComponentModel;
using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// SharePointCommand
    ///</summary>
    public enum SharePointCommandType
    {
        ///<summary>
        /// List files
        ///</summary>
        [Description("List files")]
        ListFiles,

        ///<summary>
        /// Download
        ///</summary>
        [Description("Download file")]
        DownloadFile,

        ///<summary>
        /// Download
        ///</summary>
        [Description("Download list of files")]
        DownloadFiles,

        ///<summary>
        /// Download
        ///</summary>
        [Description("Download folder")]
        DownloadFolder,

        ///<summary>
        /// Upload file
        ///</summary>
        [Description("Upload file")]
        UploadFile,

        ///<summary>
        /// Upload list of files
        ///</summary>
        [Description("Upload list of files")]
        UploadFiles,

        ///<summary>
        /// Upload folder
        ///</summary>
        [Description("Upload folder")]
        UploadFolder,
        ///<summary>
        /// Delete file
        ///</summary>
        [Description("Delete file")]
        DeleteFile,

        ///<summary>
        /// Delete list of files
        ///</summary>
        [Description("Delete list of files")]
        DeleteFiles,

        ///<summary>
        /// List folders
        ///</summary>
        [Description("List folders")]
        ListFolders,

        ///<summary>
        /// Folder create
        ///</summary>
        [Description("Create folder")]
        CreateFolder,

        ///<summary>
        /// Rename folder
        ///</summary>
        [Description("Rename folder")]
        RenameFolder,

        ///<summary>
        /// Copy folder
        ///</summary>
        [Description("Copy folder")]
        CopyFolder,

        ///<summary>
        /// Delete folder
        ///</summary>
        [Description("Delete folder")]
        DeleteFolder,

        /// <summary>
        /// List libraries
        /// </summary>
        [Description("List libraries")]
        ListLibraries
    }
}
