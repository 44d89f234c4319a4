/*
 * Location that browses an S3-compatible store through its data connector, exposing buckets as
 * partitions with the root at "/". Paths from outside are normalised with leading slashes trimmed,
 * and GoUp moves to the parent path. Both partition listing and adapter creation fetch the
 * connector before they reach S3.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Adapters;
using Amazon.S3.Model;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.FileManager.Attributes;

namespace Morph.DataDrivers.FileManager.Locations
{
    /// <summary>
    /// The attribute ties this class to LocationType.AmazonS3 and the case-sensitive path
    /// validator. Its generic base gives LocationTypeResolver the connector type.
    /// </summary>
    [MatchesLocationType(
        LocationType.AmazonS3,
        typeof(CaseSensitivePathValidator))]
    public sealed class AmazonS3Location : LocationWithDataConnector<AmazonS3CompatibleDataConnector>
    {
        public AmazonS3Location(FileManagerEngine engine) : base(engine)
        {
            Path = GetRootPath();
        }

        protected override string GetRootPath()
        {
            return "/";
        }

        protected override string PrepareExternalPath(string path)
        {
            // Empty, whitespace or "/" input maps to the root. Any other input is normalised with
            // leading slashes trimmed.
            return string.IsNullOrWhiteSpace(path) || path == "/"
                ? GetRootPath()
                : NixBasedPathUtil.PreparePath(path, trimLeadingSlashesIfNonDevice: true);
        }

        public override Task GoUp(CancellationToken token)
        {
            // Both slash kinds are trimmed, so "/" or "\" alone leaves nothing and goes back to
            // the root instead of being split.
            var trimmed = Path.TrimEnd('/', '\\');
            if (string.IsNullOrWhiteSpace(trimmed))
            {
                Path = GetRootPath();
                return Task.CompletedTask;
            }
            var navigateUp = NixBasedPathUtil.SplitPath(trimmed).Item1;
            Path = NixBasedPathUtil.PreparePath(navigateUp, trimLeadingSlashesIfNonDevice: true);
            return Task.CompletedTask;
        }

        public override bool HasPartitions => true;

        public override string PartitionDisplayName => Localizer.Localize<AmazonS3Location>("Bucket");

        public override async Task<Partition[]> GetPartitions(CancellationToken token)
        {
            var amazonS3Connector = await GetConnector(failIfNotFound: true, token);
            using var amazonS3Client = AmazonConnectionBuilder.BuildClientWithDefaultRegion(
                amazonS3Connector,
                token);
            var response = await amazonS3Client.ListBucketsAsync(token);
            // A null response or bucket list gives an empty array. Otherwise buckets are ordered
            // newest first by creation date.
            var partition = response?.Buckets is not null
                ? response.Buckets
                    .OrderByDescending(a => a.CreationDate)
                    .Select(a => new Partition(a.BucketName, PartitionDisplayName))
                    .ToArray()
                : [];
            return partition;
        }

        /// <summary>
        /// Reads the connector that is already cached. A blank default bucket yields
        /// Partition.None.
        /// </summary>
        public override Partition DefaultPartition =>
            string.IsNullOrWhiteSpace(CachedConnector.DefaultPartition)
                ? Partition.None
                : new Partition(CachedConnector.DefaultPartition, PartitionDisplayName);

        public override async Task<Adapters.IFileManagerAdapter> CreateAdapterFor(FileTask fileTask)
        {
            var amazonS3Connector = await GetConnector(failIfNotFound: true, fileTask.Cancellation.Token);
            // The adapter gets the task, the connector, the engine's shared session pool and this
            // location. The connector lookup uses the task's cancellation token.
            var adapter = new AmazonS3Adapter(
                fileTask,
                amazonS3Connector,
                Engine.FileSessionPool,
                this);
            return adapter;
        }

        private Partition MapToPartition(S3Bucket s3Bucket) => new(s3Bucket.BucketName, PartitionDisplayName);
    }
}
