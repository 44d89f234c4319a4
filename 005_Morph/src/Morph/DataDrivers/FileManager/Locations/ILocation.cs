using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Threading;
using System.Xml.Linq;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts;

namespace Morph.DataDrivers.FileManager.Locations
{
    /// <summary>
    /// One open storage place: its current partition and path, its connection state, tags, and
    /// saving to and loading from XML.
    /// </summary>
    public interface ILocation
    {
        /// <summary>
        /// validator
        /// </summary>
        IPathValidator PathValidator { get; }

        /// <summary>
        /// display name
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// path visible on the UI
        /// </summary>
        string DisplayPath { get; }

        /// <summary>
        /// true if partitions present
        /// </summary>
        bool HasPartitions { get; }

        /// <summary>
        /// partition display name
        /// </summary>
        string PartitionDisplayName { get; }

        /// <summary>
        /// partition instance
        /// </summary>
        Partition Partition { get; }

        /// <summary>
        /// Partition to fall back on when no other partition has been chosen.
        /// </summary>
        Partition DefaultPartition { get; }

        /// <summary>
        /// logical location path
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// folder name on the local file system
        /// </summary>
        string FolderName { get; }

        /// <summary>
        /// location state
        /// </summary>
        LocationState State { get; }

        /// <summary>
        /// whether the location is connected (its state is "Connected"); it is reported changed with the state
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// name of the icon resource that shows the location (its location type)
        /// </summary>
        string IconResname { get; }

        /// <summary>
        /// reason why a location disconnected. This becomes available when location's state is "Disconnected".
        /// </summary>
        string DisconnectReason { get; }

        /// <summary>
        /// location type
        /// </summary>
        LocationType LocationType { get; }

        /// <summary>
        /// creation date
        /// </summary>
        DateTime CreatedAt { get; }

        /// <summary>
        /// advances the location state from "Disconnected" to "Not Connected" or "Connected"
        /// </summary>
        Task DismissDisconnectedState(CancellationToken token);

        /// <summary>
        /// changes partition
        /// </summary>
        Task ChangePartition(Partition partition, CancellationToken token);

        /// <summary>
        /// Changes partition and path
        /// </summary>
        Task ChangePartitionAndPath(Partition partition, string path, CancellationToken token);

        /// <summary>
        /// provides navigation chain
        /// </summary>
        Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken);

        /// <summary>
        /// goes up one level up
        /// </summary>
        Task GoUp(CancellationToken token);

        /// <summary>
        /// query partitions
        /// </summary>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        Task<Partition[]> GetPartitions(CancellationToken token);

        /// <summary>
        /// lists files and folders in the current directory
        /// </summary>
        Task<ListCloudFilesResult> List(CancellationToken token);

        /// <summary>
        /// Create adapter for this <see cref="ILocation"/> <paramref name="fileTask"/>
        /// </summary>
        Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask);

        /// <summary>
        /// get caps from related adapter
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken token);

        /// <summary>
        /// gets tag
        /// </summary>
        /// <param name="optionalName">optional tag name</param>
        /// <typeparam name="TTag">tag type</typeparam>
        TTag GetTag<TTag>(string? optionalName = null) where TTag : class;

        /// <summary>
        /// sets tag
        /// </summary>
        /// <param name="tag">tag</param>
        /// <param name="optionalName">optional name to use</param>
        /// <typeparam name="TTag">tag type</typeparam>
        /// <returns>true if replaced, false if brand new tag placement</returns>
        bool SetTag<TTag>(TTag tag, string? optionalName = null) where TTag : class;

        /// <summary>
        /// explicitly sets tag - useful for swapping locations on-the-fly
        /// </summary>
        /// <param name="key"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        bool SetTagExplicit(string key, object? tag);

        /// <summary>
        /// read from XML
        /// </summary>
        void Read(XElement data);

        /// <summary>
        /// save as XML
        /// </summary>
        XElement Save(string name);

        /// <summary>
        /// Returns a new ILocation of the same kind.
        /// </summary>
        ILocation Clone();
    }
}
