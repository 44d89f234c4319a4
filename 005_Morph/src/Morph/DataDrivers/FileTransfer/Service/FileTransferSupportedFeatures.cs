using System;

namespace Morph.DataDrivers.FileTransfer.Service
{
    /// <summary>
    /// Flags enum: features combine with bitwise OR. The first feature is 1 &lt;&lt; 1 = 2, so bit
    /// value 1 is unused.
    /// </summary>
    [Flags]
    public enum FileTransferSupportedFeatures
    {
        /// <summary>
        /// No features supported.
        /// </summary>
        None = 0,

        /// <summary>
        /// whether driver supports uploading files
        /// </summary>
        UploadFile = 1 << 1,

        /// <summary>
        /// whether driver supports downloading files
        /// </summary>
        DownloadFile = 1 << 2,

        /// <summary>
        /// whether driver supports deleting files
        /// </summary>
        DeleteFile = 1 << 3,

        /// <summary>
        /// whether driver supports testing if remote file exists
        /// </summary>
        RemoteFileExistsCheck = 1 << 4,

        /// <summary>
        /// Value 32: deleting many files in one operation.
        /// </summary>
        DeleteManyFiles = 1 << 5,

        /// <summary>
        /// Value 64: listing files.
        /// </summary>
        ListFiles = 1 << 6,
    }
}
