/*
 * Models one of the machine's local drives as a location: the drive is the partition and Path is a
 * folder relative to it. The display and external paths join the partition name and Path into a
 * full OS path. When no partition is set, the shared localized text stands in for the path.
 * Listing runs through a LocalFileAdapter built for a detached List task. PrepareExternalPath
 * turns a base-prepared path back into one relative to the partition.
 */
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Morph.DataDrivers.FileManager.Locations
{
    /// <summary>    
    /// Handles path translation, file listing, etc. for the project's local file system
    /// </summary>
    [MatchesLocationType(LocationType.Local)]
    public class LocalFileSystemLocation : Location
    {
        public LocalFileSystemLocation                   (FileManagerEngine engine) : base(engine) { }

        /// <summary>
        /// Shared text used both as each partition's display name and as DisplayPath when no
        /// partition is chosen.
        /// </summary>
        static  readonly string pooh                     = Localizer.Localize<Location>("Drives");
        /// <summary>
        /// Needs both a partition and a path. For example, "C:\" with "Users\Docs" yields "Docs";
        /// otherwise, including at a drive root, the result is "\".
        /// </summary>
        public override string  DisplayName              => !string.IsNullOrWhiteSpace(Partition?.Name) && !string.IsNullOrWhiteSpace(Path) 
                                                              ? System.IO.Path.GetFileName(System.IO.Path.Combine(Partition.Name, Path)) 
                                                                  : "\\";

        protected override void OnDisplayPathChanged()
        {
            // ExternalPath is computed from DisplayPath, so its listeners must be told as well.
            OnPropertyChanged(nameof(ExternalPath));
            base.OnDisplayPathChanged();
        }

        /// <summary>The location's folder as the operating system names it (the display path).</summary>
        public string ExternalPath => DisplayPath;

        public override bool   HasPartitions             => true;
        public override string PartitionDisplayName      => pooh;
        /// <summary>
        /// A null Path counts as empty, so the drive root is shown; GetFullPath also resolves
        /// segments, turning "C:\" plus "a\..\b" into "C:\b".
        /// </summary>
        public override string DisplayPath               => !string.IsNullOrWhiteSpace(Partition?.Name) 
                                                              ? System.IO.Path.GetFullPath(System.IO.Path.Combine(Partition.Name, Path ?? string.Empty)) 
                                                                  : pooh;

        protected override async Task<ListCloudFilesResult> ListCore(CancellationToken token)
        {
            // The using declaration disposes the adapter only after the awaited List call
            // completes.
            using var adapter = await CreateAdapterFor(FileTask.CreateDetached(FileTaskKind.List, token));
            return await adapter.List();
        }

        public override Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each drive DriveInfo reports becomes one partition, named by its root, such as "C:\".
        /// </summary>
        public override Task<Partition[]> GetPartitions (CancellationToken token)        => Task.FromResult(DriveInfo.GetDrives().Select(a => new Partition(a.Name, PartitionDisplayName)).ToArray());
        public override Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask) => Task.FromResult<IFileManagerAdapter>(new LocalFileAdapter(fileTask, this));

        public override async Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken token)
        {
            var result = await base.GetCapabilities(token);
            // Local folders can additionally be opened in the OS file explorer.
            result.Add(FileManagerCapability.CanBeOpenedInExplorer);
            return result;
        }

        protected override string PrepareExternalPath(string path)
        {
            // Null or blank input is returned as is, without the base preparation.
            if (string.IsNullOrWhiteSpace(path))
                return path;
            path = base.PrepareExternalPath(path);

            // The external path of a local file system location refers to OS paths,
            // so the filesystem partition name is removed from the path.
            if (!string.IsNullOrWhiteSpace(Partition?.Name) && path.StartsWith(Partition.Name, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(Partition.Name.Length);
            // Strips the separators left after the prefix: with partition "C:", "C:\Users" becomes
            // "\Users" and then "Users".
            path = path.TrimStart('\\', '/');

            return path;
        }

        /// <summary>
        /// Builds the same kind of partition GetPartitions yields, for a single known drive name.
        /// </summary>
        public static Partition PartitionForDrive(string drive) => new(drive, pooh);
    }
}
