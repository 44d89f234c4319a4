/*
 * Connects the shared transfer-service adapter to Azure Blob Storage by supplying a transfer
 * client from the connector and session pool, and a command context naming the container.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager.Adapters;

public class AzureBlobStorageAdapter : FileTransferServiceBasedAdapter
{
	private readonly AzureBlobStorageDataConnector dataConnector;

	public AzureBlobStorageAdapter(FileTask task, AzureBlobStorageDataConnector dataConnector, IFileSessionPool fileSessionPool, AzureBlobStorageLocation location) : base(task, location, fileSessionPool)
	{
		this.dataConnector = dataConnector;
	}

	protected override Task<FileTransferClient> CreateFileTransferClientAsync()
	{
		return Task.FromResult((FileTransferClient)new AzureBlobStorageTransferClient(dataConnector, FileSessionPool));
	}

	protected override Task<FileTransferCommandContextBase> CreateFileTransferContext()
	{
		// Reads the partition from the base class's SourceLocation; unlike the S3 adapter there is
		// no connector default to fall back on.
		var partitionName = SourceLocation.Partition?.Name;
		if (string.IsNullOrWhiteSpace(partitionName))
		{
			// A missing or blank partition name stops context creation.
			throw new ArgumentException(StringResolver.Lookup(-1523412784), StringResolver.Lookup(-1523412814));
		}

		// Nothing here is awaited, so the result is wrapped in a completed task.
		return Task.FromResult((FileTransferCommandContextBase)new AzureBlobStorageTransferCommandContext(partitionName));
	}
}
