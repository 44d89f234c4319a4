using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// A result of the result manager opened for reading: the decrypting stream over its container file, the
    /// HMAC stored with it and the HMAC of the bytes read so far. Disposing it closes the streams (wrappers
    /// first) and tells the result manager the result was consumed.
    /// </summary>
    public sealed class CatalogResultContainer : IResultContainer, IDisposable
    {
        private readonly ResultManagerService.ResultRecord _record;
        private readonly ResultManagerService.ResultKey _resultKey;
        private readonly HashStream _hashStream;
        private readonly ResultManagerService _resultManagerService;
        private readonly InitiatorContext _initiatorContext;
        private readonly Stack<IDisposable> _disposeStack;
        private bool _disposed;

        private CatalogResultContainer(InitiatorContext initiatorContext)
        {
            _initiatorContext = initiatorContext;
            IsNotFound = true;
            ResultStream = Stream.Null;
        }

        internal CatalogResultContainer(Stream resultStream, ResultManagerService.ResultRecord record,
            ResultManagerService.ResultKey resultKey, HashStream hashStream, ResultManagerService resultManagerService,
            InitiatorContext initiatorContext, Stack<IDisposable> disposeStack)
        {
            ResultStream = resultStream ?? throw new ArgumentNullException(nameof(resultStream));
            _record = record ?? throw new ArgumentNullException(nameof(record));
            _resultKey = resultKey;
            _hashStream = hashStream;
            _resultManagerService = resultManagerService;
            _initiatorContext = initiatorContext;
            _disposeStack = disposeStack;
        }

        public static CatalogResultContainer NotFound(InitiatorContext initiatorContext) => new CatalogResultContainer(initiatorContext);

        public Stream ResultStream { get; }

        public string DefaultFileName => _record?.DefaultFilename;

        public byte[] ExpectedHmac => _record?.Hmac ?? Array.Empty<byte>();

        /// <summary>
        /// The stored HMAC of the container file, which changes with its content.
        /// </summary>
        public string Etag => _record == null || _record.Hmac.Length == 0 ? null : "\"" + Convert.ToHexString(_record.Hmac) + "\"";

        public bool IsNotFound { get; }

        public long? EstimatedSize => _record?.EstimatedSize;

        public byte[] CalculateHmac() => _hashStream?.Hash() ?? Array.Empty<byte>();

        public void Dispose()
        {
            if (_disposed || IsNotFound)
            {
                return;
            }

            _disposed = true;
            foreach (var disposable in _disposeStack)
            {
                if (disposable is CryptoStream cryptoStream)
                {
                    cryptoStream.SilentlyDisposeCryptoStream();
                }
                else
                {
                    disposable.Dispose();
                }
            }

            _resultManagerService.OnResultConsumed(_initiatorContext, _resultKey, _record.CatalogEntityPath, _record.ResultSource);
        }
    }
}
