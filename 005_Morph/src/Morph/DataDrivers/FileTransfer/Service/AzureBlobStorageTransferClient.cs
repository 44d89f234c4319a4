/*
 * Wires an Azure Blob Storage transfer handler, built from the connector and session pool, into a
 * file transfer client and adds a capability query step. The base capability set is computed
 * first. If the handler offers the capability query feature, a session is fetched or opened for
 * the command context and the handler returns the final set.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;


namespace Morph.DataDrivers.FileTransfer.Service
{
	public class AzureBlobStorageTransferClient
		: FileTransferClient
	{
		public AzureBlobStorageTransferClient(AzureBlobStorageDataConnector connector,
			IFileSessionPool fileSessionPool)
			: base(new AzureBlobStorageFileTransferHandler(connector, fileSessionPool))
		{
		}


		public override async Task<ISet<FileManagerCapability>> GetCapabilities(
			FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
		{
			var result = await base.GetCapabilities(commandContext, cancellationToken);
			if (_handler.GetFeature<ICanQueryCapabilities>() is {} inputHandler)
			{
				// The session is only obtained when the feature exists, so handlers without it
				// never open one here.
				var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
				var context = new FileTransferHandlerContext(session, commandContext);
				// The handler gets the base set and its return value replaces it.
				result =  await inputHandler.QueryCapabilities(result, context, cancellationToken);
			}

			return result;
		}
	}
}
