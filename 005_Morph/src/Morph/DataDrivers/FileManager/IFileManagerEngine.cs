using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Progress;
using System;
using Morph.CSContracts;
using Morph.DataDrivers.MorphServer;

namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// Holds the configured locations and the file tasks, and raises events as locations and tasks
    /// appear, change and go away. Inherits the task-creation methods from IFileTaskBuilder.
    /// </summary>
    public interface IFileManagerEngine : IFileTaskBuilder
    {
        /// <summary>
        /// get all file tasks - including the active one
        /// </summary>
        /// <returns></returns>
        FileTask[] GetFileTasks();

        /// <summary>
        /// returns configured locations
        /// </summary>
        ILocation[] GetLocations();

        /// <summary>
        /// closes the connection with the passed location (without removing from the list of locations)
        /// </summary>
        Task CloseLocation(ILocation location, CancellationToken token);

        /// <summary>
        /// open a QueryService-backed connector-based location. It is added to the list of locations and is kept open/connected.
        /// </summary>
        Task<ILocation> OpenLocation(LocationType locationType, DataConnectorBase connector, CancellationToken token);

        /// <summary>
        /// open a non-connector-based location. It is added to the list of locations and is kept open/connected.
        /// </summary>
        Task<ILocation> OpenLocation(LocationType locationType, CancellationToken token);

        /// <summary>
        /// Gets or opens a QueryService-backed connector-based location. It is added to the list of locations and is kept open/connected.
        /// </summary>
        Task<ILocation> GetOrOpenLocation(LocationType locationType, DataConnectorBase connector, OpenLocationOptions options,
            CancellationToken token);

        /// <summary>
        /// Gets or opens a non-connector-based location. It is added to the list of locations and is kept open/connected.
        /// </summary>
        Task<ILocation> GetOrOpenLocation(LocationType locationType, OpenLocationOptions options, CancellationToken token);

        /// <summary>
        /// query partitions for a non-connector-based location. It is added to the list of locations and is kept open/connected.
        /// </summary>
        Task<Partition[]> QueryPartitions(LocationType locationType, CancellationToken token);

        /// <summary>
        /// query partitions for a connector-based location. It is added to the list of locations and is kept open/connected.
        /// </summary>
        Task<Partition[]> QueryPartitions(LocationType locationType, DataConnectorBase connector, CancellationToken token);

        /// <summary>
        /// Chain with tag creator
        /// </summary>
        /// <param name="tagBuilder">tag builder</param>
        /// <param name="optionalName">optional name</param>
        /// <typeparam name="TTag">tag type</typeparam>
        /// <returns></returns>
        FileTaskBuilder UseTagBuilder<TTag>(Func<FileTask, TTag?> tagBuilder, string? optionalName = null) where TTag : class;

        /// <summary>
        /// whether to throw on errors or not
        /// </summary>
        /// <param name="throwOnErrors">throw on errors</param>
        /// <returns></returns>
        FileTaskBuilder ThrowOnErrors(bool throwOnErrors);

        /// <summary>
        /// save locations to Engine's settings folder
        /// </summary>
        Task SaveLocationsAsync(CancellationToken token);

        /// <summary>
        /// any event
        /// </summary>
        event Action<ILocation, string>? LocationUpdated;

        /// <summary>
        /// location appeared in the list of locations
        /// </summary>
        event Action<ILocation> LocationAppeared;

        /// <summary>
        /// location disappeared from the list of locations
        /// </summary>
        event Action<ILocation> LocationDisappeared;

        /// <summary>
        /// task created 
        /// </summary>
        event Action<FileTask> TaskAppeared;

        /// <summary>
        /// any task event
        /// </summary>
        event Action<FileTask, string> TaskUpdated;

        /// <summary>
        /// task completed (cancelled, failed or completed)
        /// </summary>
        event Action<FileTask> TaskDisappeared;

        /// <summary>
        /// task progress report
        /// </summary>
        event Action<FileTask, IFileTaskProgress> TaskProgressChanged;
    }
}
