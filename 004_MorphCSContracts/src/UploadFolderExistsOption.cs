/*
 * What an upload does when the target folder already exists: fail, overwrite it, or copy only the
 * missing files.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum UploadFolderExistsOption
    {
        [Description("Fail")]
        Fail = 0,
        [Description("Overwrite")]
        Overwrite = 1,
        [Description("Copy missing files")]
        CopyMissingFiles = 2
    }
}
