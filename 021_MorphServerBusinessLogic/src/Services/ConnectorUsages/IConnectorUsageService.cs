/*
 * Finds where a named connector is used within a server space, returning a usage report
 * asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages;

public interface IConnectorUsageService
{
    Task<ConnectorUsageReport> FindUsagesAsync(IServerSpace space, string connectorName, CancellationToken cancellationToken);
}
