/*
 * Progress report for deleting files, giving the current item number, the total and the file name.
 */
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileManager.Progress;

public class FileTaskDeleteProgress : IFileTaskProgress
{
    public int? CurrentItemNumber { get; set; }
    public int? TotalItems { get; set; }
    public string CurrentName { get; set; }
    public long? TotalBytesTransferred => null;
    /// <summary>
    /// Turns the zero-based nFile into a one-based number, so nFile 0 of 3 reads as item 1 of 3;
    /// the byte count above is always null.
    /// </summary>
    public static FileTaskDeleteProgress ForFile(string fileName, int nFile, int nTotal)
    {
        return new FileTaskDeleteProgress
        {
            CurrentName = NixBasedPathUtil.GetFileNameWithExtension(fileName),
            CurrentItemNumber = nFile + 1,
            TotalItems = nTotal
        };
    }
}
