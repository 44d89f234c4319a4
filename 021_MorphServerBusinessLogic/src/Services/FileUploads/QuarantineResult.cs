using System;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

/// <summary>
/// Outcome of a quarantine scan.
/// </summary>
public class QuarantineResult
{
    /// <summary>
    /// <c>true</c>  - file is clean (all enabled scanners returned no infection).
    /// <c>false</c> - at least one scanner detected an infection or could not scan, and the upload must be rejected.
    /// <c>null</c>  - no scanner was able to execute; the upload was not scanned at all.
    /// </summary>
    public bool? IsSuccess { get; }

    /// <summary>
    /// Optional underlying exception when the scan encountered an error (e.g. scanner unavailable).
    /// </summary>
    public Exception Exception { get; }

    /// <summary>
    /// The threat/virus name reported by the scanner (empty when no threat was found).
    /// </summary>
    public string ThreatName { get; }

    /// <summary>
    /// Name of the scanner that performed the scan (e.g. "ClamAV").
    /// </summary>
    public string ScannerName { get; }

    /// <summary>
    /// Identifier of the scanner that performed the scan (e.g. "ClamAV").
    /// </summary>
    public string ScannerId { get; }
    
    /// <summary>
    /// Name of the offending uploaded file (empty when no threat was found).
    /// </summary>
    public string OriginalFileName { get; }

    /// <summary>
    /// True when the scanning step was skipped (as <c>IsSuccess</c> was <c>null</c>).
    /// </summary>
    public bool IsSkipped => !IsSuccess.HasValue;

    private QuarantineResult(bool? isSuccess, Exception exception, string scannerId, string scannerName, string threatName, string originalFileName)
    {
        IsSuccess = isSuccess;
        Exception = exception;
        ScannerId = scannerId;
        ScannerName = scannerName;
        ThreatName = threatName;
        OriginalFileName = originalFileName;
    }

    /// <summary>Creates a successful (clean) result.</summary>
    public static QuarantineResult Success() =>
        new QuarantineResult(true, null, string.Empty, string.Empty, string.Empty, string.Empty);

    /// <summary>Creates a failed result (scanner could not execute).</summary>
    public static QuarantineResult ScanFailure(Exception exception, string scannerId, string scannerName) =>
        new QuarantineResult(false, exception, scannerId, scannerName, string.Empty, string.Empty);

    /// <summary>Creates a skipped result.</summary>
    public static QuarantineResult SkippedNoScanners() =>
        new QuarantineResult(null, null, string.Empty, string.Empty, string.Empty, string.Empty);
    
    /// <summary>Creates an infected result with threat details.</summary>
    public static QuarantineResult ThreatFound(Exception exception, string threatName, string scannerId, string scannerName, string originalFileName) =>
        new QuarantineResult(false, exception, scannerId, scannerName, threatName, originalFileName);
}
