/*
 * Keeps short-lived datasets that one caller stores under a ticket and another caller reads back
 * within the same space. Streamed datasets are encrypted with a fresh AES-256 key and IV per
 * ticket into a container file in the storage folder, and an HMAC-SHA256 over the ciphertext is
 * recorded alongside. Local files are only referenced by path. Every record, including its key and
 * IV, lives only in an in-memory dictionary keyed by ticket id and normalized space, so tickets do
 * not outlive the process. Reads report unknown or expired tickets as not found, and a ten-minute
 * timer prunes expired records and their containers.
 */
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange
{
    /// <summary>
    /// Derived classes supply the storage folder and a ticket prefix, and the prefix lets each
    /// store reject tickets issued by another store.
    /// </summary>
    public abstract class EncryptedDatasetExchangeStore : IDatasetExchangeStore
    {
        // THIS SECRET SHOULD NOT BE RESET AFTER A SERVER RESTART! (if it does, all snapshots become unusable and need to be re-fetched!)
        private static readonly byte[] AuthKeyBytes =
                Convert.FromBase64String("PLACEHOLDERAUTHKEYBASE64");

        /// <summary>
        /// Containers are named "{ticketId}.xdset", and startup cleanup deletes every top-level
        /// file in the storage folder that has this extension.
        /// </summary>
        private const string ContainerFileExt = "xdset";

        /// <summary>
        /// Because the space is part of the key, a valid ticket presented under a different space
        /// misses the lookup and reads as not found.
        /// </summary>
        private readonly ConcurrentDictionary<DatasetExchangeKey, DatasetRecord> _records = new();
        private readonly string _ticketPrefix;
        private readonly TimeSpan _cleanupInterval = TimeSpan.FromMinutes(10);

        private readonly string _storageFolder;
        private readonly IServerLogger? _serverLogger;
        /// <summary>
        /// The timer is created once during the first initialization, and PruneExpiredRecords
        /// pauses and resumes it through Change.
        /// </summary>
        private System.Threading.Timer? _cleanupTimer = null;

        private bool _initialized = false;
        private readonly object _initLock = new();

        protected EncryptedDatasetExchangeStore(string storageFolder, string ticketPrefix, IServerLogger? serverLogger = null)
        {
            // A relative folder is resolved against the current directory at construction time,
            // not at first use.
            _storageFolder = Path.GetFullPath(storageFolder);
            _ticketPrefix = ticketPrefix ?? throw new ArgumentNullException(nameof(ticketPrefix));
            _serverLogger = serverLogger;
        }

        /// <summary>
        /// The unlocked check skips the lock once setup has succeeded, and the second check stops
        /// two racing threads from both clearing the folder. The flag is set last, so if directory
        /// creation or cleanup throws, the next call retries.
        /// </summary>
        public void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            lock (_initLock)
            {
                if (_initialized)
                {
                    return;
                }

                Directory.CreateDirectory(_storageFolder);
                // Containers left from an earlier run cannot be decrypted, because their AES keys
                // were held only in _records.
                RemoveLeftoverContainerFiles();

                if (_cleanupTimer == null)
                {
                    // The first tick comes one interval after initialization, and later ticks
                    // follow every interval.
                    _cleanupTimer = new System.Threading.Timer(
                        _ => PruneExpiredRecords(),
                        null,
                        _cleanupInterval,
                        _cleanupInterval
                    );
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Encrypts whatever the handler writes into a new container and returns the ticket
        /// "{prefix}.{id}". The record is added only after writing has succeeded.
        /// </summary>
        public async Task<string> PutStreamAsync(
            Func<Stream, Task<long?>> pushToStreamHandler,
            string spaceNameNormalized,
            TimeSpan ttl,
            CancellationToken token
        )
        {
            ArgumentNullException.ThrowIfNull(pushToStreamHandler);

            EnsureInitialized();

            // The "N" format gives 32 hex digits with no hyphens, so a store with prefix "ds"
            // issues tickets of the form "ds." followed by those digits.
            var ticketId = Guid.NewGuid().ToString("N");
            var key = new DatasetExchangeKey(ticketId, NormalizeSpace(spaceNameNormalized));

            var record = new DatasetRecord
            {
                Kind = DatasetExchangeRecordKind.DatasetStream,
                ContainerFilename = Path.Combine(_storageFolder, $"{ticketId}.{ContainerFileExt}"),
                Expires = DateTime.UtcNow.Add(ttl <= TimeSpan.Zero ? DatasetExchangeDefaults.TicketTtl : ttl),
            };

            Aes aes = Aes.Create();
            try
            {
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                // The IV and key are generated per ticket and kept only in the record, never in
                // the container file.
                aes.GenerateIV();
                aes.GenerateKey();

                record.IV = aes.IV;
                record.Key = aes.Key;

                var encryptor = aes.CreateEncryptor(record.Key, record.IV);
                try
                {
                    await using (var containerStream = File.Create(record.ContainerFilename))
                    {
                        // Data flows from the handler into the CryptoStream, then into this
                        // HashStream, then into the file, so the HMAC covers the ciphertext
                        // exactly as written.
                        await using var authStream = new HashStream(containerStream, new HMACSHA256(AuthKeyBytes));
                        // With leaveOpen set to true, disposing csEncrypt flushes the final
                        // PKCS7-padded block into authStream without closing it. That flush must
                        // happen before Hash() is read, or the HMAC would miss the last block.
                        await using (var csEncrypt = new CryptoStream(authStream, encryptor, CryptoStreamMode.Write, true))
                        {
                            // The size the handler returns is stored as-is and may be null.
                            record.EstimatedSize = await pushToStreamHandler(csEncrypt).ConfigureAwait(false);
                        }

                        record.Hmac = authStream.Hash();
                    }
                }
                catch
                {
                    // Any failure, including one thrown by the handler, deletes the partial file
                    // and rethrows. No record is added, so no ticket refers to that file.
                    try
                    {
                        File.Delete(record.ContainerFilename);
                    }
                    catch (Exception ex)
                    {
                        _serverLogger?.LogWarn($"Could not delete dataset exchange container '{record.ContainerFilename}': {ex.Message}");
                    }

                    throw;
                }
                finally
                {
                    encryptor.Dispose();
                }
            }
            finally
            {
                aes.Dispose();
            }

            // The record is published only after the container is complete, so a concurrent read
            // cannot open a half-written file.
            _records[key] = record;

            return $"{_ticketPrefix}.{ticketId}";
        }

        /// <summary>
        /// Registers an existing file by path without copying or encrypting it, and does not call
        /// EnsureInitialized. The path must exist and must not be a directory.
        /// </summary>
        public Task<string> PutLocalFileAsync(
            string datasetFilePath,
            long? estimatedSize,
            string spaceNameNormalized,
            TimeSpan ttl,
            CancellationToken token
        )
        {
            token.ThrowIfCancellationRequested();

            if (String.IsNullOrWhiteSpace(datasetFilePath))
            {
                throw new ArgumentException("Local physical path is required.", nameof(datasetFilePath));
            }

            var fullPath = Path.GetFullPath(datasetFilePath);
            if (Directory.Exists(fullPath))
            {
                throw new InvalidOperationException("Dataset exchange local file path must point to a file.");
            }

            var fileInfo = new FileInfo(fullPath);
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException("Dataset exchange local file was not found.", fullPath);
            }

            var ticketId = Guid.NewGuid().ToString("N");
            var key = new DatasetExchangeKey(ticketId, NormalizeSpace(spaceNameNormalized));

            var record = new DatasetRecord
            {
                Kind = DatasetExchangeRecordKind.LocalFileReference,
                LocalPhysicalPath = fullPath,
                EstimatedSize = estimatedSize ?? fileInfo.Length,
                Expires = DateTime.UtcNow.Add(ttl <= TimeSpan.Zero ? DatasetExchangeDefaults.TicketTtl : ttl),
            };

            _records[key] = record;

            return Task.FromResult($"{_ticketPrefix}.{ticketId}");
        }

        /// <summary>
        /// Unknown and expired tickets yield a NotFound container, whereas a ticket carrying the
        /// wrong prefix throws from ParseKey.
        /// </summary>
        public Task<IDatasetExchangeContainer?> OpenReadAsync(string ticket, string spaceNameNormalized, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            EnsureInitialized();

            var key = ParseKey(ticket, spaceNameNormalized);
            if (!_records.TryGetValue(key, out var record))
            {
                return Task.FromResult<IDatasetExchangeContainer?>(DatasetExchangeContainer.NotFound());
            }

            // Expiry is also checked here so that a ticket cannot be read in the gap of up to ten
            // minutes before the timer prunes it. If the delete fails, the result is still not
            // found.
            if (record.Expires <= DateTime.UtcNow)
            {
                TryDeleteRecord(key);
                return Task.FromResult<IDatasetExchangeContainer?>(DatasetExchangeContainer.NotFound());
            }

            return record.Kind switch
            {
                DatasetExchangeRecordKind.DatasetStream => OpenDatasetRecord(record),
                DatasetExchangeRecordKind.LocalFileReference => OpenLocalFileRecord(record),
                _ => throw new InvalidOperationException($"Unknown dataset exchange record kind '{record.Kind}'."),
            };
        }

        /// <summary>
        /// Returns true only if the record existed and, for a streamed dataset, its container file
        /// was deleted.
        /// </summary>
        public Task<bool> DismissAsync(string ticket, string spaceNameNormalized)
        {
            var key = ParseKey(ticket, spaceNameNormalized);

            return Task.FromResult(TryDeleteRecord(key));
        }

        public void Dispose()
        {
            // Stops only the timer; records and container files remain.
            _cleanupTimer?.Dispose();
        }

        private DatasetExchangeKey ParseKey(string ticket, string spaceNameNormalized)
        {
            if (String.IsNullOrWhiteSpace(ticket))
            {
                throw new ArgumentException("Dataset ticket is required.", nameof(ticket));
            }

            var expectedPrefix = _ticketPrefix + ".";
            // The comparison is ordinal. With prefix "ds", the ticket "ds.abc" yields the id
            // "abc", while "DS.abc" or "dsabc" throws. The rest of the ticket is not validated, so
            // an unknown id simply misses the lookup.
            if (!ticket.StartsWith(expectedPrefix, StringComparison.Ordinal))
            {
                throw new InvalidOperationException($"Dataset ticket '{ticket}' does not belong to the '{_ticketPrefix}' store.");
            }

            var ticketId = ticket[expectedPrefix.Length..];
            return new DatasetExchangeKey(ticketId, NormalizeSpace(spaceNameNormalized));
        }

        private static string NormalizeSpace(string spaceNameNormalized)
        {
            if (String.IsNullOrWhiteSpace(spaceNameNormalized))
            {
                throw new ArgumentException("Space name is required.", nameof(spaceNameNormalized));
            }

            // Puts and reads normalize through the same helper, so any space names it maps to the
            // same value share tickets.
            return SpaceBaseHelper.NormalizeName(spaceNameNormalized);
        }

        private void RemoveLeftoverContainerFiles()
        {
            foreach (var file in Directory.GetFiles(_storageFolder, $"*.{ContainerFileExt}", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    // A file that cannot be deleted is logged and skipped, so one locked file does
                    // not stop initialization.
                    _serverLogger?.LogWarn($"Could not delete dataset exchange container '{file}': {ex.Message}");
                }
            }
        }

        private void PruneExpiredRecords()
        {
            if (_cleanupTimer == null)
            {
                return;
            }

            // Ticks are stopped while this pass runs so callbacks cannot overlap, and the finally
            // block restarts a full interval even if a delete throws.
            _cleanupTimer.Change(-1, -1);
            try
            {
                // Expired keys are copied into an array first, and records are removed only after
                // the scan.
                var expired = _records
                    .Where(x => x.Value.Expires < DateTime.UtcNow)
                    .Select(x => x.Key)
                    .ToArray();

                foreach (var key in expired)
                {
                    TryDeleteRecord(key);
                }
            }
            finally
            {
                _cleanupTimer.Change(_cleanupInterval, _cleanupInterval);
            }
        }

        private bool TryDeleteRecord(DatasetExchangeKey key)
        {
            // Removing first means that when callers race, only one of them gets the record and
            // deletes its file; the others get false.
            if (!_records.TryRemove(key, out var record))
            {
                return false;
            }

            // A referenced local file belongs to the caller, so it is left in place.
            if (record.Kind == DatasetExchangeRecordKind.LocalFileReference)
            {
                return true;
            }

            try
            {
                File.Delete(record.ContainerFilename);
                return true;
            }
            catch (Exception ex)
            {
                _serverLogger?.LogWarn($"Could not delete dataset exchange ticket '{key.TicketId}': {ex.Message}");
                // After a failed delete the record is put back so a later prune or dismiss can
                // retry. TryAdd keeps any entry already present for the key.
                _records.TryAdd(key, record);
                return false;
            }
        }

        /// <summary>
        /// Builds a read chain of file stream, HashStream and decrypting CryptoStream using the
        /// stored key and IV. It hands the stored HMAC and the hash stream to the container
        /// together with the disposables stack.
        /// </summary>
        private Task<IDatasetExchangeContainer?> OpenDatasetRecord(DatasetRecord record)
        {
            var disposables = new Stack<IDisposable>();
            try
            {
                var fileStream = File.OpenRead(record.ContainerFilename);
                disposables.Push(fileStream);

                var authStream = new HashStream(fileStream, new HMACSHA256(AuthKeyBytes));

                var aes = Aes.Create();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                disposables.Push(aes);

                var cs = new CryptoStream(authStream, aes.CreateDecryptor(record.Key, record.IV), CryptoStreamMode.Read, true);
                disposables.Push(cs);

                return Task.FromResult<IDatasetExchangeContainer?>(new DatasetExchangeContainer(cs, record.EstimatedSize, record.Hmac, authStream, disposables));
            }
            catch
            {
                // A Stack enumerates newest first, so on failure the crypto stream is released
                // before the AES object and then the file stream.
                foreach (var disposable in disposables)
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

                throw;
            }
        }

        /// <summary>
        /// Returns the raw file stream with an empty HMAC and no hash stream, because nothing was
        /// encrypted.
        /// </summary>
        private Task<IDatasetExchangeContainer?> OpenLocalFileRecord(DatasetRecord record)
        {
            try
            {
                var fileStream = File.OpenRead(record.LocalPhysicalPath);
                var disposables = new Stack<IDisposable>();
                disposables.Push(fileStream);

                return Task.FromResult<IDatasetExchangeContainer?>(new DatasetExchangeContainer(
                    fileStream,
                    record.EstimatedSize,
                    [],
                    null,
                    disposables
                ));
            }
            catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or UnauthorizedAccessException)
            {
                return Task.FromResult<IDatasetExchangeContainer?>(DatasetExchangeContainer.NotFound());
            }
        }

        internal enum DatasetExchangeRecordKind
        {
            DatasetStream = 1,
            LocalFileReference = 2,
        }

        /// <summary>
        /// Which members are filled depends on Kind. DatasetStream uses ContainerFilename, Key, IV
        /// and Hmac, while LocalFileReference uses only LocalPhysicalPath, and the rest keep their
        /// defaults.
        /// </summary>
        private sealed record DatasetRecord
        {
            public DatasetExchangeRecordKind Kind { get; init; }
            public DateTime Expires { get; init; }

            public long? EstimatedSize { get; set; }

            public byte[] IV { get; set; } = null!;
            public byte[] Key { get; set; } = null!;
            public byte[] Hmac { get; set; } = [];

            public string ContainerFilename { get; init; } = null!;

            public string LocalPhysicalPath { get; init; } = null!;
        }
    }
}
