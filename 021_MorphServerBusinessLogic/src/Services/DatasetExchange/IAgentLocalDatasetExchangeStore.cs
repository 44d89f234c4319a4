using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// The dataset exchange store of an agent host: its tickets start with <c>agt.</c>.
/// </summary>
public interface IAgentLocalDatasetExchangeStore : IDatasetExchangeStore
{
    /// <summary>
    /// <see cref="IDatasetExchangeStore.PutLocalFileAsync"/> under the names the agent passes: the
    /// size hint, and the space name as the ticket's security value.
    /// </summary>
    new Task<string> PutLocalFileAsync(string datasetFilePath, long? estimatedSizeHint, string securityValue, TimeSpan ttl, CancellationToken cancellationToken);
}
