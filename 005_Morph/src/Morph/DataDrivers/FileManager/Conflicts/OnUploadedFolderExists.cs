/*
 * How a folder upload treats an existing destination folder: overwrite its files, or copy only the
 * missing ones.
 */
using System.ComponentModel;

namespace Morph.DataDrivers.FileManager.Conflicts;

public enum OnUploadedFolderExists
{
    [Description("Overwrite existing files")] Overwrite = 0,
    [Description("Copy missing files")]
    // ReSharper disable once InconsistentNaming
    CopyMissingFiles
}
