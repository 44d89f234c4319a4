using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Read-side proxy over a dataset exchange ticket, released via Dispose.
/// If ticket is missing the container still resolves with `IsNotFound = true`, so callers could handle it gracefully.
/// </summary>
public interface IDatasetExchangeContainer : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// True when the supplied ticket does not exist at the time this container was opened.
    /// </summary>
    bool IsNotFound { get; }
    
    /// <summary>
    /// Byte length of the underlying content, or null when not found or unknown.
    /// </summary>
    long? EstimatedSize { get; }

    /// <summary>
    /// Stream over the ticket content.
    /// </summary>
    Stream Stream { get; }

}
