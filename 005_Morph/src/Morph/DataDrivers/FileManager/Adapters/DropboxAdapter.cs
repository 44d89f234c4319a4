/*
 * Connects the shared transfer-service adapter to Dropbox by overriding only client creation, so
 * the command context comes from the base class.
 */
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager.Adapters;

public class DropboxAdapter : FileTransferServiceBasedAdapter
{
	private readonly DropboxDataConnector dataConnector;

	public DropboxAdapter(FileTask task, DropboxDataConnector dataConnector, IFileSessionPool fileSessionPool, DropboxLocation location) : base(task, location, fileSessionPool)
	{
		this.dataConnector = dataConnector;
	}

	protected override Task<FileTransferClient> CreateFileTransferClientAsync()
	{
		// The client is built synchronously from the connector and the shared session pool, then
		// returned as an already completed task.
		return Task.FromResult((FileTransferClient)new DropboxFileTransferClient(dataConnector, FileSessionPool));
	}
}
