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
            _initiatorContext = InitiatorContext = initiatorContext ??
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
