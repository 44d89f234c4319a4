namespace Morph.Server.BusinessLogic.Services.FileUploads;

public interface IQuarantineFileScanner
{
    /// <summary>
    /// Unique JSON-encoding name of the scanner implementation returned by scanner registry and stored in the environment configuration. 
    /// </summary>
    string Id { get; }
    /// <summary>
    /// Human-readable name, unlike the stored Id.
    /// </summary>
    string DisplayName { get; }

    Task<ScannerStatus> GetStatusAsync(CancellationToken token);
    /// <summary>
    /// The file on disk is scanned; the original name is passed separately because the stored path
    /// may differ.
    /// </summary>
    Task<QuarantineScanResult> ScanFileAsync(string filePath, string originalFileName, CancellationToken token);
}
