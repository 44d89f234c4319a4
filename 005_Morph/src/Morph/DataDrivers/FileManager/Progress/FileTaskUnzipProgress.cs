/*
 * Progress report for unzipping that treats the whole archive as a single item.
 */
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileManager.Progress;

public class FileTaskUnzipProgress : IFileTaskProgress
{
    public int? CurrentItemNumber { get; set; }
    public int? TotalItems { get; set; }
    public string CurrentName { get; set; }
    public long? TotalBytesTransferred { get; set; }

    /// <summary>
    /// Always reports item 1 of 1 with the archive's name and extension; the byte count stays null
    /// until a caller sets it.
    /// </summary>
    public static FileTaskUnzipProgress ForFile(string fileName)
    {
        return new FileTaskUnzipProgress
        {
            CurrentName = NixBasedPathUtil.GetFileNameWithExtension(fileName),
            CurrentItemNumber = 1,
            TotalItems = 1
        };
    }
}
