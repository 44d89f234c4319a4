/*
 * Plugs SFTP into the shared file-transfer adapter: the base class gets the task, location and
 * session pool, and asks this class for a client, which is built from the stored SSH connector and
 * the base's session pool.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System.Threading.Tasks;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager.Adapters;

public class SftpAdapter : FileTransferServiceBasedAdapter
{
	private readonly SshDataConnector _dataConnector;

	public SftpAdapter(FileTask task, SshDataConnector dataConnector, IFileSessionPool sessionPool,
		SftpLocation location) : base(task, location, sessionPool)
	{
		_dataConnector = dataConnector;
	}

	protected override Task<FileTransferClient> CreateFileTransferClientAsync()
	{
		// Building the client needs no asynchronous work, so it is wrapped in an already completed
		// task.
		return Task.FromResult((FileTransferClient)
			new SftpFileTransferClient(_dataConnector, FileSessionPool));
	}
}
