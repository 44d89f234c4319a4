using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Coordinator for the low-level per-partition dataset exchange store.
/// </summary>
public interface IDatasetExchangeStore
{
    /// <summary>
    /// Streams bytes into a new partition file via caller-supplied push handler. Returns the ticket assigned on success.
    /// </summary>
    Task<string> PutStreamAsync (Func<Stream, Task<long?>> pushToStreamHandler, string spaceNameNormalized, TimeSpan ttl, CancellationToken token);
    
    /// <summary>
    /// Imports an existing plain file on disk into a new partition. Returns the ticket.
    /// </summary>
    Task<string> PutLocalFileAsync (string datasetFilePath, long? estimatedSize, string spaceNameNormalized, TimeSpan ttl, CancellationToken token);

    /// <summary>
    /// Opens the partition file for read by ticket. For a missing ticket a not-found container is returned.
    /// </summary>
    Task<IDatasetExchangeContainer> OpenReadAsync (string ticket, string spaceNameNormalized, CancellationToken token);

    /// <summary>
    /// Initializes the underlying storage. Safe to call multiple times.
    /// </summary>
    void EnsureInitialized();

    /// <summary>
    /// Removes the backing file and invalidates the ticket.
    /// </summary>
    Task<bool> DismissAsync(string ticket, string spaceNameNormalized);
}
