/*
 * Exposes Google Drive as a file-manager location whose partitions are My Drive followed by one
 * partition per shared drive the connector reports. Listing partitions, creating adapters and
 * resolving paths each begin by obtaining a connector through GetConnector. Breadcrumb navigation
 * rests on LoadNavigationChain, which caches the chain for the current Partition and Path.
 * GetNavigationChain returns a trimmed copy of that chain, and GoUp moves Path to the parent entry
 * and edits the cache so it stays valid for the new path.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.DataDrivers.FileManager.Attributes;
using Partition = Morph.DataDrivers.FileManager.Partition;

namespace Morph.DataDrivers.FileManager.Locations
{
    [MatchesLocationType(LocationType.GoogleDrive)]
    public class GoogleDriveLocation
        : LocationWithDataConnector<GoogleDriveDataConnector>
    {
        public const string GoogleDrivePartitionDisplayName = "Drive";
        /// <summary>
        /// The cached chain is reused only while Partition and Path still equal cachedPartition and
        /// cachedPath; a change to either forces a reload.
        /// </summary>
        private List<NavigationChainItem> cachedNavigationChain;

        private string cachedPath;
        private Partition cachedPartition;
        /// <summary>
        /// Lets only one caller at a time rebuild the cached chain.
        /// </summary>
        private readonly SemaphoreSlim navigationChainLock = new SemaphoreSlim(1, 1);

        private object syncRoot = new object();
        public GoogleDriveLocation(FileManagerEngine engine) : base(engine)
        {
        }
        /// <summary>
        /// An empty partition name stands for My Drive, and PartitionFactory maps null or empty
        /// paths to this shared instance.
        /// </summary>
        public static Partition MyDrivePartition = new Partition(string.Empty, GoogleDriveDataConnector.MyDriveDisplayName, StringResolver.Lookup(-1523417022));

        public override bool HasPartitions => true;
        public override string PartitionDisplayName
        {
            get => StringResolver.Lookup(-1523417022);
        }

        public override async Task<Partition[]> GetPartitions(CancellationToken token)
        {
            GoogleDriveDataConnector connector = await GetConnector(true, token);
            IEnumerable<Partition> partitions = ((await GoogleDriveActions.GetSharedDrivesList(connector, token)))
                .Select(CreatePartition);

            // My Drive always comes first. For example, shared drives named "Team" and "Ops" give
            // the order [My Drive, Team, Ops].
            return (new[] { MyDrivePartition }).Concat(partitions).ToArray();
        }

        public override Partition DefaultPartition
            => new Partition(
                CachedConnector.DefaultPartition,
                CachedConnector.DefaultPartitionDisplayName,
                PartitionDisplayName);

        protected override Partition PartitionFactory(string path)
        {
            if (string.IsNullOrEmpty(path))
                return MyDrivePartition;
            else
                return base.PartitionFactory(path);
        }

        public override async Task<Adapters.IFileManagerAdapter> CreateAdapterFor(FileTask fileTask)
        {
            var fileTask2 = fileTask;
            var connector = await GetConnector(true, fileTask2.Cancellation.Token);
            return new Adapters.GoogleDriveAdapter(fileTask2, connector, Engine.FileSessionPool, this);
        }

        public override async Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken)
        {
            try
            {
                // The chain is copied so that removing an item here leaves the cached list intact.
                // For example, [C, B, root] is returned as [C, B]. An empty chain makes RemoveAt
                // throw, and the general catch then returns an empty list.
                var fullPath = new List<NavigationChainItem>(await LoadNavigationChain(cancellationToken));

                // Drop the top item of the chain to avoid double nesting
                fullPath.RemoveAt(fullPath.Count - 1);

                return fullPath;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return new List<NavigationChainItem>();
            }
        }

        public override async Task GoUp(CancellationToken cancellationToken)
        {
            try
            {
                var pathList = await LoadNavigationChain(cancellationToken);
                // A single item means the current folder has no parent.
                if (pathList.Count == 1) return;

                var item = pathList[1];
                Path = item.FolderPath;
                // Index 0 is the current folder, so removing it from the cached list and syncing
                // cachedPath lets the next LoadNavigationChain return the shortened chain without
                // reloading.
                pathList.RemoveAt(0);
                cachedPath = Path;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            return;
        }

        private async Task<List<NavigationChainItem>> LoadNavigationChain(CancellationToken cancellationToken)
        {
            // This fast path skips the semaphore when the cache already matches.
            if (!(cachedNavigationChain == null || Partition != cachedPartition || Path != cachedPath))
                return cachedNavigationChain;

            await navigationChainLock.WaitAsync(cancellationToken);
            try
            {
                // The check is repeated after waiting, because another caller may have filled the
                // cache meanwhile.
                if (!(cachedNavigationChain == null || Partition != cachedPartition || Path != cachedPath))
                    return cachedNavigationChain;

                var connector = await GetConnector(true, cancellationToken);

                var chain = await GetPathChain(connector, Path, cancellationToken);
                cachedNavigationChain = chain;

                cachedPartition = Partition;
                cachedPath = Path;

                return cachedNavigationChain;
            }
            finally
            {
                navigationChainLock.Release();
            }
        }
        private async Task<List<NavigationChainItem>> GetPathChain(GoogleDriveDataConnector connector, string path, CancellationToken cancellationToken)
        {
            // Any partition other than MyDrivePartition is treated as a shared drive, and
            // Partition.Name selects it.
            var isSharedDrive = (Partition != MyDrivePartition);

            var googleDriveActions = await GoogleDriveActions.CreateAsync(connector, isSharedDrive, Partition.Name, cancellationToken);
            var chain = (await googleDriveActions.GetPathInfo(path, cancellationToken)).GetNavigationChain();

            // Each tuple's first and second items become the two NavigationChainItem constructor
            // arguments, in that order.
            return chain
                .Select((item) => new NavigationChainItem(item.Item1, item.Item2))
                .ToList();
        }

        private Partition CreatePartition(string driveName)
                    => new Partition(driveName, driveName, PartitionDisplayName);
    }
}
