/*
 * Opens an S3-compatible file transfer session: builds a client from the connector and region,
 * then wraps it in an S3FileTransferSession.
 */
using System.Threading;
using Amazon;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    public static class S3AuthenticationBroker
    {
        public static FileTransferSession Connect(AmazonS3CompatibleDataConnector amazonS3CompatibleDataConnector, RegionEndpoint region, CancellationToken cancellationToken)
        {
            var s3Client = AmazonConnectionBuilder.BuildClient(amazonS3CompatibleDataConnector, region, cancellationToken);
            // Returned as the base FileTransferSession type, so callers see only that type's
            // members.
            return new S3FileTransferSession(s3Client);
        }
    }
}
