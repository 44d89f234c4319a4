using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models;
using Serilog;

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

/// <summary>
/// Returned when a <see cref="UploadedFile"/> is fetched for consumption.
/// Dispose the object to unlock the upload to start the task of next transferring to the Computing Agents
/// </summary>
public abstract class UploadRetrieval : IDisposable
{
    public abstract void Dispose();

    /// <summary>
    /// Wrapper around a compound <see cref="System.IO.Stream"/> object to free it when needed.
    /// Disposing this retrieval result will release the expiration lock.
    /// </summary>
    public class Found : UploadRetrieval
    {
        private readonly HashStream _hashStream;
        private readonly FileUploadsService _owner;
        private readonly InitiatorContext _initiatorContext;
        private readonly Stack<IDisposable> _disposableChain;
        private bool _disposed = false;
        public System.Security.Cryptography.CryptoStream ResultStream { get; }
        public UploadedFile Upload { get; }

        /// <summary>Hash of the decrypted upload file.</summary>
        private byte[] _resultHmac = System.Array.Empty<byte>();

        public Found(
            System.Security.Cryptography.CryptoStream resultStream,
            UploadedFile upload,
            HashStream hashStream,
            FileUploadsService owner,
            InitiatorContext initiatorContext,
            Stack<IDisposable> disposableChain
        ) {
            ResultStream = resultStream ?? throw new ArgumentNullException(nameof(resultStream));
            Upload = upload ?? throw new ArgumentNullException(nameof(upload));
            _hashStream = hashStream ?? throw new ArgumentNullException(nameof(hashStream));
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _initiatorContext = initiatorContext ??
                                throw new ArgumentNullException(nameof(initiatorContext));
            _disposableChain = disposableChain ??
                               throw new ArgumentNullException(nameof(disposableChain));
        }

        public override void Dispose() {
            // This can be called twice by design with using
            if (_disposed) {
                return;
            }

            foreach (var item in _disposableChain) {
                // Cryptostream flushes and "finishes" (i.e. remembers the stream postion)
                // but we don't want this to happen, because we need to read decrypted HMAC
                if (item is CryptoStream cs) {
                    cs.SilentlyDisposeCryptoStream();
                    continue;
                }

                item.Dispose();
            }

            _disposableChain.Clear();
            _disposed = true;

            // Now the data should fully be transformed.
            // DO NOT trigger a read here - it will create circular dependencies,
            // where reading a stream triggers this disposable to be disposed,
            // but we're here because of a read being triggered before.
            if (Upload.Hmac.Length == 0) {
                return; // no hash to check
            }

            if (_resultHmac == null || _resultHmac.Length == 0) {
                _resultHmac = _hashStream.Hash();
            }

            if (!CryptographicOperations.FixedTimeEquals(_resultHmac, Upload.Hmac)) {
                Loggers.WebConsole.Error(
                    "Upload {id} ({filename}) has been tampered with (HMAC mismatch)",
                    Upload.Id,
                    Upload.OriginalFileName
                );
            }
        }
    }

    /// <summary>
    /// Empty result for a failed upload retrieval, e.g. when the upload has expired or became unavailable.
    /// </summary>
    public class NotFound : UploadRetrieval
    {
        public NotFound(InitiatorContext initiatorContext)
        {
            InitiatorContext = initiatorContext;
        }

        public override void Dispose()
        {
        }
    }

    public InitiatorContext InitiatorContext { get; protected set; }
}
