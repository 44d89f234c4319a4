/*
 * Installs a datatypes map read from a stream, with optional cancellation.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IDatatypesMapAgentProvider
{
    Task InstallDatatypesMapAsync(Stream datatypesMapContent, CancellationToken cancellationToken = default);
}
