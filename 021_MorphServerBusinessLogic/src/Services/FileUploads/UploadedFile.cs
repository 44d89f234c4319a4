/*
 * Holds the stored metadata for one uploaded file, including its IV, key and HMAC, which default
 * to empty arrays, and converts it to an UploadedFileInfo.
 */
namespace Morph.Server.BusinessLogic.Services.FileUploads;

using System.Security.Cryptography;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;

public class UploadedFile {
    public string Id { get; set; }
    public string OriginalFileName { get; set; }
    public string OriginalExtension { get; set; }
    public string ContainerFilename { get; set; }
    public byte[] IV { get; set; } = [];
    public byte[] Key { get; set; } = [];
    public byte[] Hmac { get; set; } = [];
    public string ContentType { get; set; }
    public string WorkerUploadFilePath { get; set; } = string.Empty;
    public long? EstimatedSize { get; set; }
    /// <summary>
    /// Divides by 1024, so 2048 bytes gives 2.0, and stays null while the size is unknown.
    /// </summary>
    public float? EstimatedSizeKB => EstimatedSize != null ? EstimatedSize.Value / 1024f : null;

    /// <summary>
    /// Length falls back to 0 for an unknown size, and Exists is always true.
    /// </summary>
    public UploadedFileInfo ToUploadedFileInfo() {
        return new UploadedFileInfo {
            Length = EstimatedSize ?? default(long),
            Extension = OriginalExtension,
            FullName = WorkerUploadFilePath,
            Exists = true
        };
    }
}
