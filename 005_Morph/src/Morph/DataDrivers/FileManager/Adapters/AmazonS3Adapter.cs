/*
 * Connects the shared transfer-service adapter to S3-compatible storage by supplying a transfer
 * client built from the connector and session pool, plus a command context carrying a bucket name
 * and its resolved region.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager.Adapters;

public class AmazonS3Adapter : FileTransferServiceBasedAdapter
{
	private readonly AmazonS3Location location;
	private readonly AmazonS3CompatibleDataConnector s3DataConnector;

	public AmazonS3Adapter(FileTask task, AmazonS3CompatibleDataConnector s3DataConnector, IFileSessionPool fileSessionPool, AmazonS3Location location) : base(task, location, fileSessionPool)
	{
		this.location = location;
		this.s3DataConnector = s3DataConnector;
	}

	protected override async Task<FileTransferCommandContextBase> CreateFileTransferContext()
	{
		// The location's own partition wins; a missing or blank one falls back to the connector's
		// DefaultPartition.
		var partitionName = location.Partition?.Name;
		if (string.IsNullOrWhiteSpace(partitionName))
		{
			partitionName = s3DataConnector.DefaultPartition;
		}

		// Both sources blank means there is no bucket to address, so context creation fails with
		// an exception.
		if (string.IsNullOrWhiteSpace(partitionName))
		{
			throw new ArgumentException(StringResolver.Lookup(-1523412755), StringResolver.Lookup(-1523346393));
		}

		// The bucket's region is looked up before the context is built, and the lookup honours the
		// adapter's cancellation token.
		var regionEndpoint = await AmazonConnectionBuilder.ResolveBucketRegionAsync(s3DataConnector, partitionName, Cancellation);

		return new S3FileTransferCommandContext(partitionName, regionEndpoint);
	}

	protected override Task<FileTransferClient> CreateFileTransferClientAsync()
	{
		return Task.FromResult((FileTransferClient)new S3FileTransferClient(s3DataConnector, FileSessionPool));
	}
}
