using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Resolves opaque ticket strings to read containers, routing tickets to their underlying partitions.
/// </summary>
public interface IDatasetExchangeTicketResolver
{
    /// <summary>
    /// Routes ticket to its underlying partition and returns a container handle for its content.
    /// </summary>
    Task<IDatasetExchangeContainer> OpenReadAsync (string ticket, string spaceNameNormalized, CancellationToken token);
    
    /// <summary>
    /// Routes ticket to its underlying partition and invalidates it if it is known for that partition.
    /// </summary>
    Task DismissAsync (string ticket, string spaceNameNormalized, CancellationToken token);
}
