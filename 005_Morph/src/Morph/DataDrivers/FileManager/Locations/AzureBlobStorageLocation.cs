/*
 * Presents Azure Blob Storage as a file manager location whose partitions are blob containers, and
 * registers it for the AzureBlobStorage location type with CaseSensitivePathValidator. Listing
 * containers and creating adapters both obtain the connector through GetConnector(true, token) and
 * share the engine's FileSessionPool.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Attributes;

namespace Morph.DataDrivers.FileManager.Locations
{
    [MatchesLocationType(LocationType.AzureBlobStorage, typeof(CaseSensitivePathValidator))]
    public class AzureBlobStorageLocation : LocationWithDataConnector<AzureBlobStorageDataConnector>
    {
        public AzureBlobStorageLocation(FileManagerEngine engine) : base(engine) { }

        public override bool HasPartitions => true;

        public override string PartitionDisplayName => Localizer.Localize<AzureBlobStorageLocation>("Container");

        public override Partition DefaultPartition
        {
            get
            {
                // The property is synchronous, so it reads CachedConnector; an empty or
                // whitespace-only default gives Partition.None instead of a blank-named partition.
                if (string.IsNullOrWhiteSpace(CachedConnector.DefaultPartition))
                    return Partition.None;
                return new Partition(CachedConnector.DefaultPartition, PartitionDisplayName);
            }
        }

        public override async Task<Partition[]> GetPartitions(CancellationToken token)
        {
            var connector = await GetConnector(true, token).ConfigureAwait(false);
            var driver = new AzureBlobStorageDriver(connector, Engine.FileSessionPool, null);
            var containers = await driver.ListContainersAsync(token).ConfigureAwait(false);
            // Each container name becomes one Partition labelled with the localized display name,
            // so three containers yield a three-element array in listing order.
            return containers.Select(c => new Partition(c, PartitionDisplayName)).ToArray();
        }

        public override async Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask)
        {
            var connector = await GetConnector(true, fileTask.Cancellation.Token).ConfigureAwait(false);
            // The adapter receives this location as well, tying it back to its origin.
            return new AzureBlobStorageAdapter(fileTask, connector, Engine.FileSessionPool, this);
        }
    }
}
