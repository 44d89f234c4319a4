using System.ComponentModel;
using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// Qlik Cloud Command
    ///</summary>
    public enum QlikCloudCommandType
    {
        ///<summary>
        /// List applications
        ///</summary>
        [Description("List applications")]
        ListApps,

        ///<summary>
        /// Reload application
        ///</summary>
        [Description("Reload application")]
        ReloadApp,

        ///<summary>
        /// List files
        ///</summary>
        [Description("List files")]
        ListFiles,

        ///<summary>
        /// Upload file
        ///</summary>
        [Description("Upload file")]
        UploadFile,

        ///<summary>
        /// Delete file
        ///</summary>
        [Description("Delete file")]
        DeleteFile
    }
}
