using Amazon;

namespace Morph.DataDrivers.FileTransfer.Models;

public class S3FileTransferCommandContext
	: FileTransferCommandContextBase
{
	public S3FileTransferCommandContext(string bucketName, RegionEndpoint bucketRegion)
	{
		BucketName = bucketName;
		BucketRegion = bucketRegion;
	}

	public string BucketName { get; }

	public RegionEndpoint BucketRegion { get; }
}
