/*
 * Handler capability that works out the FileManagerCapability set for a handler context, starting
 * from the base set passed in.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Capabilities;

namespace Morph.DataDrivers.FileTransfer.Handlers;

public interface ICanQueryCapabilities
{
    Task<ISet<FileManagerCapability>> QueryCapabilities(ISet<FileManagerCapability> baseCapabilities,
        FileTransferHandlerContext handlerContext,
        CancellationToken cancellationToken);
}
