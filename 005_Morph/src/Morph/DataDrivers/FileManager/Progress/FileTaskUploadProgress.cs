/*
 * Progress report for uploading files, with a settable byte count that ForFile leaves null.
 */
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileManager.Progress;

public class FileTaskUploadProgress : IFileTaskProgress
{
    public int? CurrentItemNumber { get; set; }
    public int? TotalItems { get; set; }
    public string CurrentName { get; set; }
    public long? TotalBytesTransferred { get; set; }
    /// <summary>
    /// Keeps only the last path segment with its extension and makes the zero-based nFile
    /// one-based, so nFile 0 of 2 reads as item 1 of 2.
    /// </summary>
    public static FileTaskUploadProgress ForFile(string fileName, int nFile, int nTotal)
    {
        return new FileTaskUploadProgress
        {
            CurrentName = NixBasedPathUtil.GetFileNameWithExtension(fileName),
            CurrentItemNumber = nFile + 1,
            TotalItems = nTotal
        };
    }
}
