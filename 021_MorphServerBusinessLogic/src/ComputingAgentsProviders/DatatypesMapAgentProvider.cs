using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Database;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Reads the data types map the server sends to the agent and stores it for the engine's database
/// drivers.
/// </summary>
public class DatatypesMapAgentProvider : IDatatypesMapAgentProvider
{
    public async Task InstallDatatypesMapAsync(Stream datatypesMapContent, CancellationToken cancellationToken = default)
    {
        var dataTypesMap = new DataTypesMap();
        await dataTypesMap.ReadStreamAsync(datatypesMapContent, cancellationToken).ConfigureAwait(false);

        // The holder takes one map per process (as morph-cmd stores it): an in-process agent shares
        // the process with the server, so the first map stored stays. The check and the store are
        // one step under the holder's type, as agents that start together (or anything else in the
        // process that stores the map) would otherwise both find the holder empty.
        lock (typeof(DataTypesMapStorage))
        {
            if (!DataTypesMapStorage.IsDataTypesMapStored)
            {
                DataTypesMapStorage.StoreDataTypesMap(dataTypesMap);
            }
        }
    }
}
