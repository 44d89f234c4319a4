/*
 * Declares fetching the guarded data connector collection for a given server space.
 */
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISystemScopedConnectorsService
{
    DataConnectorCollection GetGuardedConnectorsCollection(IServerSpace serverSpace);
}
