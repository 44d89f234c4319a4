using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// How a file or folder of the other folder differs from the base folder.
    /// </summary>
    public enum DifferenceType
    {
        FileAdded = 0,
        FileModified = 1,
        FileMissing = 2,
        FileAccessError = 3,
        FolderAccessError = 4
    }

    /// <summary>
    /// One difference found by a folder comparison; the path is relative to the compared folders.
    /// </summary>
    public sealed class FolderCompareItem
    {
        public FolderCompareItem(string relativePath, DifferenceType differenceType)
        {
            RelativePath = relativePath;
            DifferenceType = differenceType;
        }

        public string RelativePath { get; }

        public DifferenceType DifferenceType { get; }
    }

    /// <summary>
    /// The differences between two folders; empty when they hold the same files.
    /// </summary>
    public sealed class FolderCompareResult
    {
        public List<FolderCompareItem> Values { get; set; } = new();
    }

    /// <summary>
    /// Compares the files of two folders.
    /// </summary>
    public interface IFolderCompareUtility
    {
        FolderCompareResult Compare(string baseFolderPath, string otherFolderPath, System.Threading.CancellationToken cancellationToken);
    }
}
