/*
 * Declares async, cancellable handling of connectors. A connector is imported from a space, giving
 * a move result; it is then fetched or deleted by Guid alone, and the delete reports a boolean.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpacelessConnectorManager
{
    Task<MoveResult> ImportConnectorAsync(IServerSpace space, Guid connectorId, CancellationToken token);

    Task<DataConnectorBase> GetImportedConnector(Guid connectorId, CancellationToken token);

    Task<bool> DeleteConnector(Guid connectorId, CancellationToken token);
}
