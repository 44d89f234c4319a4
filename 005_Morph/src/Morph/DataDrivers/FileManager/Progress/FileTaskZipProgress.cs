/*
 * Progress report for zipping, either one file among several or a whole folder counted as a single
 * item.
 */
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileManager.Progress;

public class FileTaskZipProgress : IFileTaskProgress
{
    public int? CurrentItemNumber { get; set; }
    public int? TotalItems { get; set; }
    public string CurrentName { get; set; }
    public long? TotalBytesTransferred { get; set; }
    /// <summary>
    /// Makes the zero-based nFile one-based, so nFile 2 of 10 reads as item 3 of 10.
    /// </summary>
    public static FileTaskZipProgress ForFile(string fileName, int nFile, int nTotal)
    {
        return new FileTaskZipProgress
        {
            CurrentName = NixBasedPathUtil.GetFileNameWithExtension(fileName),
            CurrentItemNumber = nFile + 1,
            TotalItems = nTotal
        };
    }

    /// <summary>
    /// Reports the folder's last path segment as item 1 of 1, returned through the interface type.
    /// </summary>
    public static IFileTaskProgress ForFolder(string folderName)
    {
        return new FileTaskZipProgress
        {
            CurrentName = NixBasedPathUtil.GetFileNameWithExtension(folderName),
            CurrentItemNumber = 1,
            TotalItems = 1
        };
    }
}
