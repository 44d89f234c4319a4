/*
 * Flags choosing files, folders or both when listing; FilesAndFolders equals 3.
 */
using System;

namespace Morph.DataDrivers.FileTransfer.Models
{
    [Flags]
    public enum BrowseEntityTypes
    {
        Files = 1,

        Folders = 2,

        FilesAndFolders = Files | Folders,

    }
}
