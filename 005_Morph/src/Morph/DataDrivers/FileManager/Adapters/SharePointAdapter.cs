/*
 * Adapts SharePoint to the shared file-transfer adapter. Both the client and the command context
 * take the site path from the location's partition name. The client is created asynchronously with
 * the base class's cancellation token, and it uses the session pool that the constructor passed on
 * to the base class.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager.Adapters;

public class SharePointAdapter : FileTransferServiceBasedAdapter
{
	private readonly SharePointDataConnector _dataConnector;
	private readonly SharePointLocation _location;

	public SharePointAdapter(FileTask task, SharePointLocation location, IFileSessionPool sessionPool,
		SharePointDataConnector dataConnector) : base(task, location, sessionPool)
	{
		_location = location;
		_dataConnector = dataConnector;
	}

	protected override async Task<FileTransferClient> CreateFileTransferClientAsync()
	{
		// A null partition or an empty name stops client creation with an exception before the
		// client is built.
		var sitePath = _location.Partition?.Name;
		if (string.IsNullOrEmpty(sitePath))
			throw new InvalidOperationException("Site path is not available for SharePoint.");
		return await SharePointFileTransferClient.Create(_dataConnector, FileSessionPool, sitePath, Cancellation);
	}

	protected override Task<FileTransferCommandContextBase> CreateFileTransferContext()
	{
		// Unlike client creation, the site path here is not checked, so the context may receive
		// null.
		return Task.FromResult((FileTransferCommandContextBase)new SharePointFileTransferCommandContext(
			_location.Partition?.Name));
	}
}
