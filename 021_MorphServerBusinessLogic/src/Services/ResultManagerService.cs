/*
 * Stores datasets as encrypted files in a results folder and keeps an in-memory map from a result
 * id plus lowercased space name to the record needed to read each file back. It also deletes
 * results when they are dismissed or when they expire. Initialize must run first: it resolves and
 * creates the folder, clears leftover container files and starts the periodic prune timer. Every
 * save path goes through BuildResultRecordAsync, which gives each file its own AES key and IV and
 * computes an HMAC-SHA256 over the ciphertext, before the record is registered. GetResult builds
 * the matching decrypting stream chain and hands it, with the service itself, to a
 * CatalogResultContainer. Deleting a result removes its map entry and file, raises
 * DatasetResultRemoved and cascades to any linked child result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Dashboards.Workers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public class ResultManagerService : IResultManagerService, IDisposable
    {
        /// <summary>
        /// Base64 text decoded once into _resultManagerAuthKeyBytes, the HMAC-SHA256 key used both
        /// when writing in BuildResultRecordAsync and when reading in GetResult.
        /// </summary>
        private const string ResultManagerAuthKey = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystem _fileSystem;
        private readonly IServerLogger _serverLogger;
        private readonly IEventBusPipe<ResultManagerService> _eventBusPipe;
        private readonly byte[] _resultManagerAuthKeyBytes = Convert.FromBase64String(ResultManagerAuthKey);

        /// <summary>
        /// Records are keyed by ResultKey, a struct whose default equality compares both fields, so
        /// the same id under another space is a different entry.
        /// </summary>
        private readonly ConcurrentDictionary<ResultKey, ResultRecord>
            _results = new ConcurrentDictionary<ResultKey, ResultRecord>();

        /// <summary>
        /// Used both as the first delay and as the period of _cleanupTimer;
        /// PruneExpiredResultRecords suspends the timer and re-arms it with this value.
        /// </summary>
        private readonly TimeSpan _clenaupInterval = TimeSpan.FromMinutes(10); // 10 min
        /// <summary>
        /// Lifetime of a new result, counted from the moment it is saved.
        /// </summary>
        private readonly TimeSpan _resultExpireTime = TimeSpan.FromHours(24); // 24 hour
        /// <summary>
        /// OnResultConsumed keeps the earlier of the current expiry and now plus this value, so
        /// consuming a result can shorten its lifetime but never extend it.
        /// </summary>
        private readonly TimeSpan _consumedResultExpireTime = TimeSpan.FromHours(24); // 24 hour
        /// <summary>
        /// Set only by Initialize; every container file path is built under it.
        /// </summary>
        private string _resultsFolder;
        /// <summary>
        /// RemoveResultFiles searches for the literal pattern "*.xbin", which matches this
        /// extension.
        /// </summary>
        internal const string ResultFileExt = "xbin";
        /// <summary>
        /// Null until Initialize succeeds and again after Dispose; PruneExpiredResultRecords does
        /// nothing while it is null.
        /// </summary>
        private Timer _cleanupTimer;

        public ResultManagerService(
            ISettingsManager settingsManager,
            IFileSystem fileSystem,
            IServerLogger serverLogger,
            IEventBusPipe<ResultManagerService> eventBusPipe)
        {
            _settingsManager = settingsManager;
            _fileSystem = fileSystem;
            _serverLogger = serverLogger;
            _eventBusPipe = eventBusPipe;
        }

        public void Initialize()
        {
            // Any failure is logged and not rethrown, so the service stays usable with no results
            // folder or cleanup timer set.
            try
            {
                _resultsFolder = Path.GetFullPath(_settingsManager.CurrentSettings.CatalogResultsFolder);
                if (!_fileSystem.Directory.Exists(_resultsFolder))
                {
                    _fileSystem.Directory.CreateDirectory(_resultsFolder);
                }

                // The map is empty at startup and keys and IVs live only in memory, so files left
                // from an earlier run cannot be decrypted and are removed before anything new is
                // saved.
                RemoveResultFiles();

                // The first prune runs one interval after startup, not immediately.
                _cleanupTimer = new Timer(_ => { PruneExpiredResultRecords(); }, null, _clenaupInterval,
                    _clenaupInterval);
            }
            catch (Exception e)
            {
                _serverLogger.LogError($"ResultManager initialization failed: {e}");
            }
        }

        public Task<string> SaveResult(
            Stream datasetStream,
            string defaultFilename,
            string spaceNameNormalized,
            CancellationToken token)
        {
            return SaveResultInternal(async target =>
            {
                // The value returned by the copy becomes the record's EstimatedSize.
                return await datasetStream.CopyToStreamAsync(target, token);
            }, defaultFilename, spaceNameNormalized, DateTime.UtcNow + _resultExpireTime, token);
        }

        /// <summary>
        /// Saves dataset streamed by pushToStreamHandler and returns resultId. Used to save a dataset from agent
        /// to ResultsManager
        /// </summary>
        public Task<string> PushResult(
            Func<Stream, Task<long?>> pushToStreamHandler,
            string defaultFilename,
            string spaceNameNormalized,
            CancellationToken token)
        {
            // The caller's handler writes straight into the encrypting stream, with no
            // intermediate copy.
            return SaveResultInternal(pushToStreamHandler, defaultFilename, spaceNameNormalized,
                DateTime.UtcNow + _resultExpireTime,
                token);
        }

        public async Task<string> SaveResultWithChild(
            Stream datasetStream,
            Stream childDatasetStream,
            string defaultFilename,
            string childDefaultFilename,
            string spaceNameNormalized,
            CancellationToken token)
        {
            // One expiry is computed up front so that parent and child expire together.
            var expires = DateTime.UtcNow + _resultExpireTime;

            (var parentKey, var parentRecord) = await BuildResultRecordAsync(async target =>
            {
                return await datasetStream.CopyToStreamAsync(target, token);
            }, defaultFilename, spaceNameNormalized, expires, token);

            // With no child, only the parent is registered and ChildResultId stays unset.
            if (childDatasetStream == null)
            {
                _results.AddOrUpdate(
                    parentKey,
                    parentRecord,
                    (key, existing) => parentRecord);
                return parentKey.ResultId;
            }

            (ResultKey childKey, ResultRecord childRecord) childResult;
            // If the child fails to build, BuildResultRecordAsync has already deleted the child's
            // file; here the parent's file is deleted too, and the parent was never registered, so
            // nothing is left behind.
            try
            {
                (var childKey, var childRecord) = await BuildResultRecordAsync(
                    async target =>
                    {
                        return await childDatasetStream.CopyToStreamAsync(target, token);
                    }, childDefaultFilename, spaceNameNormalized, expires, token);
                childResult = (childKey, childRecord);
            }
            catch
            {
                try
                {
                    _fileSystem.File.Delete(parentRecord.ContainerFilename);
                }
                catch
                {
                }

                throw;
            }

            // The link is set before either record is published, and the child is added first, so
            // any reader that sees the parent can already resolve its child.
            parentRecord.ChildResultId = childResult.childKey.ResultId;

            _results.AddOrUpdate(
                childResult.childKey,
                childResult.childRecord,
                (key, existing) => childResult.childRecord);
            _results.AddOrUpdate(
                parentKey,
                parentRecord,
                (key, existing) => parentRecord);

            return parentKey.ResultId;
        }

        internal async Task<string> SaveResultInternal(
            Func<Stream, Task<long?>> pushToStreamHandler,
            string defaultFilename,
            string spaceNameNormalized,
            DateTime expires,
            CancellationToken token)
        {
            (ResultKey resultKey, ResultRecord record) = await BuildResultRecordAsync(pushToStreamHandler, defaultFilename, spaceNameNormalized, expires, token);

            // The id is a fresh GUID, so the update branch only replaces a record if a key
            // collides.
            _results.AddOrUpdate(
                resultKey,
                record,
                (guid, existing) => record);
            return resultKey.ResultId;
        }

        private async Task<(ResultKey resultKey, ResultRecord record)> BuildResultRecordAsync(
            Func<Stream, Task<long?>> pushToStreamHandler,
            string defaultFilename,
            string spaceNameNormalized,
            DateTime expires,
            CancellationToken token)
        {
            // The file name and the result id come from two separate GUIDs, so neither can be
            // derived from the other.
            var result = new ResultRecord
            {
                Expires = expires,
                DefaultFilename = defaultFilename,
                ContainerFilename = Path.GetFullPath(Path.Combine(_resultsFolder, $"{Guid.NewGuid():D}.{ResultFileExt}"))
            };

            // Format "N" gives 32 hex digits with no hyphens.
            string resultId = Guid.NewGuid().ToString("N");

            try
            {
                // A new 256-bit key and IV are generated for every result and kept only in the
                // record, which is why files from a previous process cannot be read.
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128; // AES algorithm block size must be constant 128
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.GenerateIV();
                    aes.GenerateKey();

                    result.IV = aes.IV;
                    result.Key = aes.Key;

                    // Write chain: the handler writes plaintext into cryptoStream, which encrypts
                    // into hashStream, which passes the bytes on to the file, so the HMAC is
                    // computed over the ciphertext.
                    using (var encryptor = aes.CreateEncryptor(result.Key, result.IV))
                    await using (var cipherStream = File.Create(result.ContainerFilename))
                    {
                        var hasher = new HMACSHA256(_resultManagerAuthKeyBytes);
                        await using (var hashStream = new HashStream(cipherStream, hasher))
                        {
                            // leaveOpen keeps hashStream open when cryptoStream is disposed, so
                            // the final padded block can be flushed through it before its hash is
                            // read.
                            await using (var cryptoStream =
                                   new CryptoStream(hashStream, encryptor, CryptoStreamMode.Write, leaveOpen: true))
                            {
                                result.EstimatedSize = await pushToStreamHandler.Invoke(cryptoStream);
                            }
                            // This is read only after the CryptoStream's disposal has written the
                            // last PKCS7 block, so the HMAC covers the complete file content.
                            result.Hmac = hashStream.Hash();
                        }
                    }
                }
            }
            catch
            {
                // On any failure, including cancellation inside the handler, the partial file is
                // deleted; errors from that delete are swallowed so the original exception is
                // rethrown.
                try
                {
                    _fileSystem.File.Delete(result.ContainerFilename);
                }
                catch
                {
                }

                throw;
            }

            // ResultKey lowercases the space name, so lookups are case-insensitive on the space.
            var resultKey = new ResultKey(resultId, spaceNameNormalized);

            return (resultKey, result);
        }

        public Task<bool> DismissResult(string resultId, string spaceNameNormalized)
        {
            var resultKey = new ResultKey(resultId, spaceNameNormalized);
            // Deletion is synchronous; the Task only wraps TryDeleteResult's result.
            return Task.FromResult(TryDeleteResult(resultKey));
        }

        public bool SetResultMetadata(string resultId, string spaceNameNormalized, string catalogItemPath,
            string catalogItemType)
        {
            var resultKey = new ResultKey(resultId, spaceNameNormalized);
            // The stored record is changed in place, so the change is visible to anyone already
            // holding it; unknown keys return false.
            if (_results.TryGetValue(resultKey, out ResultRecord storedRecord))
            {
                storedRecord.CatalogEntityPath = catalogItemPath;
                storedRecord.CatalogEntityType = catalogItemType;
                return true;
            }

            return false;
        }

        public bool SetResultSource(string resultId, string spaceNameNormalized, EventSourceType resultSource)
        {
            var resultKey = new ResultKey(resultId, spaceNameNormalized);
            if (_results.TryGetValue(resultKey, out ResultRecord storedRecord))
            {
                storedRecord.ResultSource = resultSource;
                return true;
            }

            return false;
        }

        public Task<CatalogResultContainer> GetResult(
            InitiatorContext initiatorContext,
            string resultId,
            string spaceNameNormalized,
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var resultKey = new ResultKey(resultId, spaceNameNormalized);
            // An unknown key returns a NotFound container instead of null or an exception.
            if (!_results.TryGetValue(resultKey, out ResultRecord storedRecord))
            {
                return Task.FromResult(CatalogResultContainer.NotFound(initiatorContext));
            }

            // The stack records every disposable in creation order; enumerating a Stack yields
            // them last-in first, so the decryptor is released before the file.
            var disposeStack = new Stack<IDisposable>();

            try
            {
                // Open the cipher stream (file reading directly from disk).
                FileStream cipherStream = File.OpenRead(storedRecord.ContainerFilename);
                disposeStack.Push(cipherStream);

                var hasher = new HMACSHA256(_resultManagerAuthKeyBytes);

                var hashStream = new HashStream(cipherStream, hasher);

                var aes = Aes.Create();
                aes.KeySize = 256;
                aes.BlockSize = 128; // AES algorithm block size must be constant 128
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                disposeStack.Push(aes);

                // The read chain mirrors the write chain: file, then hash stream, then a decryptor
                // built from the record's own key and IV.
                var cryptoStream = new CryptoStream(
                    hashStream,
                    aes.CreateDecryptor(storedRecord.Key, storedRecord.IV),
                    CryptoStreamMode.Read, leaveOpen: true);
                disposeStack.Push(cryptoStream);

                // From here on, the container owns the streams in disposeStack and the service no
                // longer disposes them.
                return Task.FromResult(new CatalogResultContainer(
                    cryptoStream,
                    storedRecord,
                    resultKey,
                    hashStream,
                    this,
                    initiatorContext,
                    disposeStack));
            }
            catch (Exception)
            {
                // Stream was not handed over to CatalogResultContainer
                // Let's dispose it here
                foreach (var disposable in disposeStack)
                {
                    // CryptoStreams are released through the SilentlyDisposeCryptoStream extension
                    // instead of a plain Dispose.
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
        /// Initially removes result files from the server results folder during service startup.
        /// Any artifacts that cannot be removed are saved in the log for future references
        /// </summary>
        private void RemoveResultFiles()
        {
            // Hash sets collapse repeated paths and identical error messages into one warning.
            var problemPaths = new HashSet<string>();
            var problemMessages = new HashSet<string>();

            // Only the top level of the folder is scanned; a file that cannot be deleted is
            // recorded and the loop continues.
            foreach (var path in Directory.GetFiles(_resultsFolder, "*.xbin", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    _fileSystem.File.Delete(path);
                }
                catch (Exception e)
                {
                    problemPaths.Add(path);
                    problemMessages.Add(e.Message);
                }
            }

            if (problemPaths.Any())
            {
                _serverLogger.LogWarn(
                    $"Could not delete {string.Join(", ", problemPaths)} from catalog " +
                    $"result directory during startup: {string.Join(";", problemMessages)}");
            }
        }

        /// <summary>
        /// The timer is disabled while pruning runs and re-armed in finally, so slow deletions
        /// cannot overlap with the next tick and an exception still leaves the timer running.
        /// </summary>
        internal void PruneExpiredResultRecords()
        {
            var timer = _cleanupTimer;
            if (timer == null)
            {
                return;
            }

            // -1 is Timeout.Infinite for both the due time and the period, which stops further
            // callbacks.
            timer.Change(-1, -1);
            try
            {
                // ToArray takes a snapshot, so records removed during the loop do not disturb
                // enumeration; only expiries strictly before now count.
                var expired = _results.Where(r => r.Value.Expires < DateTime.UtcNow).ToArray();
                foreach (var result in expired)
                {
                    // A parent's child is removed by the cascade in TryDeleteResult; when the
                    // child comes up later in the snapshot, its lookup fails and false is returned
                    // harmlessly.
                    TryDeleteResult(result.Key);
                }
            }
            finally
            {
                timer.Change(_clenaupInterval, _clenaupInterval);
            }
        }

        /// <summary>
        /// The first bytes of a result, at most maxBytes (the dataset's header with its analysis view stands there), read
        /// out for a reader of its header; null when the result is not there.
        /// </summary>
        public async Task<Stream> OpenResultHeaderAsync(string resultId, string spaceNameNormalized, int maxBytes, CancellationToken token)
        {
            // The container is disposed when this method returns, so the header is copied into
            // memory instead of handing back the decrypting stream.
            using var result = await GetResult(null, resultId, spaceNameNormalized, token);
            if (result.IsNotFound)
            {
                return null;
            }

            var header = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            // Each read asks for at most the bytes still missing; for example, with maxBytes
            // 100000 the first read asks for 81920 and the second for 18080, so the header never
            // exceeds maxBytes. It stops early at end of stream, and a maxBytes of zero or less
            // gives an empty stream.
            while (header.Length < maxBytes
                   && (read = await result.ResultStream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, maxBytes - header.Length)), token)) > 0)
            {
                header.Write(buffer, 0, read);
            }
            // The stream is rewound so the caller reads from the first byte.
            header.Position = 0;
            return header;
        }

        public ResultMetadata GetMetadata(string resultId, string spaceNameNormalized)
        {
            var resultKey = new ResultKey(resultId, spaceNameNormalized);
            if (!_results.TryGetValue(resultKey, out ResultRecord record))
            {
                return null;
            }

            // Only the child id and the entity type are exposed; null means the result is unknown.
            return new ResultMetadata
            {
                ChildResultId = record.ChildResultId,
                CatalogEntityType = record.CatalogEntityType
            };
        }

        private bool TryDeleteResult(ResultKey resultKey)
        {
            // The record is fetched first so it can be put back if deleting its file fails.
            if (!_results.TryGetValue(resultKey, out ResultRecord storedRecord))
            {
                // Probably race condition?
                return false;
            }

            try
            {
                // If another thread removed the key in the meantime, this call reports false and
                // does nothing more.
                if (!_results.TryRemove(resultKey, out ResultRecord removedRecord))
                {
                    return false;
                }

                // The cipher stream isn't open for the life of the process, so we can unlink it without
                // algorithm corruption (and hence no need to talk to foreign processes)
                _fileSystem.File.Delete(removedRecord.ContainerFilename);

                // The removal event is raised only after the file delete has succeeded.
                _eventBusPipe.EnqueueEvent(new DatasetResultRemoved(resultKey.ResultId, resultKey.SpaceNameNormalized));
                if (!string.IsNullOrEmpty(removedRecord.ChildResultId))
                {
                    // A linked child is deleted recursively under the parent's space; the child's
                    // outcome does not change the parent's true result.
                    TryDeleteResult(new ResultKey(removedRecord.ChildResultId, resultKey.SpaceNameNormalized));
                }

                return true;
            }
            catch (Exception e)
            {
                _serverLogger.LogWarn($"Could not delete result {resultKey.ResultId}: {e.Message}");
                // On failure the record is restored so the result stays reachable and a later
                // prune retries it; TryAdd does not overwrite an entry added under the same key in
                // the meantime.
                _results.TryAdd(resultKey, storedRecord);
            }

            return false;
        }

        public void OnResultConsumed(InitiatorContext initiatorContext, ResultKey resultKey, 
            string catalogEntityPath, EventSourceType resultSource)
        {
            if (!_results.TryGetValue(resultKey, out ResultRecord storedRecord))
            {
                return;
            }

            DateTime currentExpires = storedRecord.Expires;
            DateTime newExpires = DateTime.UtcNow + _consumedResultExpireTime;
            // Example: a result saved 2 hours ago expires in 22 hours, and now plus 24 hours is
            // later, so the 22-hour expiry stays.
            storedRecord.Expires = currentExpires > newExpires ? newExpires : currentExpires;

            // A catalog path takes priority over a SQL query source; when there is neither, no
            // event is raised.
            if (!string.IsNullOrWhiteSpace(catalogEntityPath))
            {
                _eventBusPipe.EnqueueEvent(new CatalogResultDatasetRetrievedEvent(
                    initiatorContext: initiatorContext,
                    spaceName: resultKey.SpaceNameNormalized,
                    path: catalogEntityPath));
            }
            else if (resultSource is EventSourceType.SqlQuery resultSourceQuery)
            {
                _eventBusPipe.EnqueueEvent(new SqlQueryResultDatasetRetrievedEvent(
                    initiatorContext: initiatorContext,
                    spaceName: resultKey.SpaceNameNormalized,
                    queryBookPath: resultSourceQuery.querybookName,
                    queryName: resultSourceQuery.queryName));
            }
        }

        public void Dispose()
        {
            // Nulling the field makes any later PruneExpiredResultRecords call return early.
            _cleanupTimer?.Dispose();
            _cleanupTimer = null;
        }

        /// <summary>
        /// A mutable record shared by reference between the map and its readers; Key and IV are the
        /// only means of decrypting its ContainerFilename.
        /// </summary>
        internal class ResultRecord
        {
            public byte[] IV { get; set; }
            public byte[] Key { get; set; }
            public string DefaultFilename { get; set; }
            public long? EstimatedSize { get; set; }
            public DateTime Expires { get; set; }
            public string ContainerFilename { get; set; }
            /// <summary>
            /// Stays empty until BuildResultRecordAsync finishes writing.
            /// </summary>
            public byte[] Hmac { get; set; } = Array.Empty<byte>();
            public string CatalogEntityPath { get; set; }
            public string CatalogEntityType { get; set; }
            public EventSourceType ResultSource { get; set; }
            public string ChildResultId { get; set; }
        }

        public struct ResultKey
        {
            public string ResultId;
            public string SpaceNameNormalized;

            public ResultKey(string resultId, string spaceNameNormalized)
            {
                ResultId = resultId;
                // Lowercased so that space names differing only in case map to the same entry; a
                // null space name stays null.
                SpaceNameNormalized = spaceNameNormalized?.ToLowerInvariant();
            }
        }
    }
}
