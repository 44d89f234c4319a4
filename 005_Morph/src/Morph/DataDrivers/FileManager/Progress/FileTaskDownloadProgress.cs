/*
 * Progress report for downloading files, with a settable byte count that ForFile leaves null.
 */
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileManager.Progress;

public class FileTaskDownloadProgress : IFileTaskProgress
{
    public int? CurrentItemNumber { get; set; }
    public int? TotalItems { get; set; }
    public string CurrentName { get; set; }
    public long? TotalBytesTransferred { get; set; }
    /// <summary>
    /// Keeps only the last path segment with its extension and makes the zero-based nFile
    /// one-based, so nFile 4 of 5 reads as item 5 of 5.
    /// </summary>
    public static FileTaskDownloadProgress ForFile(string fileName, int nFile, int nTotal)
    {
        return new FileTaskDownloadProgress
        {
            CurrentName = NixBasedPathUtil.GetFileNameWithExtension(fileName),
            CurrentItemNumber = nFile + 1,
            TotalItems = nTotal
        };
    }
}
