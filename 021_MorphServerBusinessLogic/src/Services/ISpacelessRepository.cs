using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using System.Linq;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// The connector repository of connectors that belong to no space.
/// </summary>
public interface ISpacelessRepository
{
    Task ImportConnectorAsync(DataConnectorBase sourceConnector, CancellationToken token);
    Task<DataConnectorBase> GetConnectorAsync(Guid connectorId, CancellationToken token);
    Task<int> DeleteConnectorAsync(Guid connectorId, CancellationToken token);
}
