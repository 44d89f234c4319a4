using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange
{
    /// <summary>
    /// Ticket container holding a dataset exchange stream together with its chain of
    /// disposables. On dispose it verifies the HMAC accumulated by the hash stream and
    /// raises <see cref="CryptographicException"/> when it does not match the expected one.
    /// </summary>
    internal sealed class DatasetExchangeContainer : IDatasetExchangeContainer
    {
        private readonly byte[] _expectedHmac;
        private readonly HashStream? _hashStream;
        private readonly Stack<IDisposable> _disposableChain;
        private bool _disposed;

        public bool IsNotFound { get; }
        public long? EstimatedSize { get; }
        public Stream Stream { get; }


        /// <summary>
        /// Factory for the "absent" container — null stream, no size estimate and no HMAC.
        /// </summary>
        internal static DatasetExchangeContainer NotFound()
        {
            return new DatasetExchangeContainer(
                Stream.Null,
                null,
                System.Array.Empty<byte>(),
                null,
                new Stack<IDisposable>());
        }


        /// <summary>
        /// A null HMAC becomes an empty array, which turns verification off in Dispose.
        /// </summary>
        internal DatasetExchangeContainer(Stream stream, long? estimatedSize, byte[] expectedHmac, HashStream? hashStream, Stack<IDisposable> disposableChain)
        {
            Stream = stream;
            EstimatedSize = estimatedSize;
            _expectedHmac = expectedHmac ?? System.Array.Empty<byte>();
            _hashStream = hashStream;
            _disposableChain = disposableChain ?? new Stack<IDisposable>();
            // Stream.Null by reference marks the "not found" case, so only NotFound() should pass
            // it.
            IsNotFound = ReferenceEquals(stream, Stream.Null);
        }


        public ValueTask DisposeAsync()
        {
            // Runs the same disposable chain code as Dispose(), so that HasFlushedFinalBlock
            // and the hash stream's result are read before the crypto streams are disposed.
            Dispose();
            return default;
        }


        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            bool? hasFlushedFinalBlock = null;
            byte[]? computedHmac = null;

            try
            {
                // The chain is a stack, so it is disposed in reverse of the push order.
                foreach (var disposable in _disposableChain)
                {
                    if (disposable is CryptoStream cryptoStream)
                    {
                        // The HMAC is read only once a crypto stream has flushed its final block,
                        // i.e. the payload was fully processed; a partly read stream skips
                        // verification.
                        hasFlushedFinalBlock = cryptoStream.HasFlushedFinalBlock;
                        if (_expectedHmac.Length != 0 && hasFlushedFinalBlock == true
                            && computedHmac is null && _hashStream is not null)
                        {
                            // The hash is taken before the crypto stream is disposed, while the
                            // hash stream still holds the result.
                            computedHmac = _hashStream.Hash();
                        }
                        CryptoUtil.SilentlyDisposeCryptoStream(cryptoStream);
                    }
                    else
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                // Cleanup runs even when a disposable throws, so a second Dispose has nothing left
                // to release.
                _disposableChain.Clear();
                try
                {
                    _hashStream?.Dispose();
                }
                catch
                {
                    // Best-effort cleanup.
                }
            }

            // No verification without an expected HMAC or when the final block was never flushed.
            if (_expectedHmac.Length == 0 || hasFlushedFinalBlock != true)
            {
                return;
            }

            // The length check comes first because FixedTimeEquals returns false on a length
            // mismatch; the fixed-time compare keeps timing from revealing how many bytes matched.
            if (computedHmac is null
                || computedHmac.Length != _expectedHmac.Length
                || !CryptographicOperations.FixedTimeEquals(
                    new ReadOnlySpan<byte>(computedHmac),
                    new ReadOnlySpan<byte>(_expectedHmac)))
            {
                // Thrown from Dispose, so a using block over this container can throw on exit.
                throw new CryptographicException(
                    "Dataset exchange payload has been tampered with (HMAC mismatch)");
            }
        }
    }
}
