using Amazon.S3;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>
/// Ties a session to an S3 client.
/// </summary>
public class S3FileTransferSession(AmazonS3Client client) : FileTransferSession(client);
