/*
 * How a folder download treats an existing local destination: overwrite its files, or copy only
 * the missing ones.
 */
using System.ComponentModel;

namespace Morph.DataDrivers.FileManager.Conflicts;

public enum OnDownloadedFolderExists
{
    [Description("Overwrite existing files")]
    Overwrite = 0,

    [Description("Copy missing files")]
    // ReSharper disable once InconsistentNaming
    CopyMissingFiles
}
