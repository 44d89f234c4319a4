/*
 * Keeps a registry of open locations and a registry of running file tasks, and raises events as
 * either one appears, changes or goes away. Locations are found or built through a factory and
 * stored in a concurrent dictionary with their creation time. They are saved as XML through a
 * repository after each add and each successful close, and RestoreLocations reads them back. Every
 * file operation wraps its arguments in a lambda and hands it to StartNewFileTask, which registers
 * a FileTask and runs the lambda on the thread pool against an adapter made from the location.
 * Property and progress events of tasks and locations are forwarded through subscription bags
 * keyed by the source object. A task is dropped once its state reaches Completed, and Dispose
 * cancels the tasks and removes all subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Locations;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Progress;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.MorphServer;

namespace Morph.DataDrivers.FileManager
{
	public partial class FileManagerEngine : IFileManagerEngine, IFileTaskBuilder, IDisposable
	{
		/// <summary>
		/// Invoked anew on every lookup in GetConnectorByName, so each lookup sees the collection
		/// as it is at that moment.
		/// </summary>
		private readonly ConnectorProvider connectorProvider;
		private readonly IFileSessionPool fileSessionPool;
		private readonly ServerLinkProvider serverLinkProvider;
		private readonly IServerConnectionProvider connectionProvider;
		private readonly IFileManagerLicenseFilter licenseFilter;
		/// <summary>
		/// Keys are FileTask or ILocation instances; each bag holds that object's event
		/// subscriptions so they can all be removed in one Dispose call.
		/// </summary>
		private readonly ConcurrentDictionary<object, SubscriptionBag> bags = new ConcurrentDictionary<object, SubscriptionBag>();
		/// <summary>
		/// Keyed by task Id; filled in RegisterFileTask and emptied in UnregisterFileTask once a
		/// task reports Completed.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, FileTask> fileTasks = new ConcurrentDictionary<Guid, FileTask>();
		/// <summary>
		/// Used as a set of open locations; the value is the location's CreatedAt, which
		/// GetLocations sorts on.
		/// </summary>
		private readonly ConcurrentDictionary<ILocation, DateTime> locations = new ConcurrentDictionary<ILocation, DateTime>();
		/// <summary>
		/// Set by the first Dispose call so that later calls return at once.
		/// </summary>
		private bool disposed;
		private readonly ILocationFactory locationFactory;
		private readonly LocationRepository locationRepository;

		public delegate DataConnectorCollection ConnectorProvider();

		/// <summary>
		/// Called on each location search and server-link creation; it may return null, and
		/// FindMatchingLocationAsync then rejects every server-linked candidate.
		/// </summary>
		public delegate Morph.CSContracts.ServerLink.ServerLink ServerLinkProvider();

		/// <summary>
		/// LocationUpdated and TaskUpdated carry the name of the property that changed, as reported
		/// by the source object's PropertyChanged event.
		/// </summary>
		public event Action<ILocation, string> LocationUpdated;
		public event Action<ILocation> LocationAppeared;
		public event Action<ILocation> LocationDisappeared;
		public event Action<FileTask> TaskAppeared;
		public event Action<FileTask, string> TaskUpdated;
		public event Action<FileTask, Morph.DataDrivers.FileManager.Progress.IFileTaskProgress> TaskProgressChanged;
		public event Action<FileTask> TaskDisappeared;

		public FileManagerEngine(
			ConnectorProvider connectorProvider,
			LocationRepository locationRepository,
			ServerLinkProvider serverLinkProvider,
			IServerConnectionProvider connectionProvider,
			IFileSessionPool fileSessionPool,
			ILocationFactory locationFactory,
			IFileManagerLicenseFilter licenseFilter)
		{
			// The repository, the connection provider and the server-link provider are required.
			// The license filter, session pool and connector provider are stored as given.
			this.locationRepository = locationRepository ?? throw new ArgumentNullException(nameof(locationRepository));
			this.connectionProvider = connectionProvider ?? throw new ArgumentNullException(nameof(connectionProvider));
			this.licenseFilter = licenseFilter;
			this.serverLinkProvider = serverLinkProvider ?? throw new ArgumentNullException(nameof(serverLinkProvider));
			this.fileSessionPool = fileSessionPool;
			this.connectorProvider = connectorProvider;
			// Without an injected factory, a LocationFactory bound to this engine is used.
			this.locationFactory = locationFactory ?? new LocationFactory(this);
		}

		public IFileSessionPool FileSessionPool => this.fileSessionPool;

		/// <summary>
		/// Reuses the first open location that passes every check in FindMatchingLocationAsync; a
		/// new location is opened only when none passes.
		/// </summary>
		public async Task<ILocation> GetOrOpenLocation(LocationType locationType, DataConnectorBase connector, OpenLocationOptions options, CancellationToken token)
		{
			ILocation location = await this.FindMatchingLocationAsync(locationType, connector, options, token);
			if (location != null)
			{
				return location;
			}

			// This path passes true where the connector-less overload passes false; that flag and
			// the connector are the only differences between the two.
			location = await this.InternalOpenLocation(locationType, connector, options, true, token);
			return location;
		}

		public async Task<ILocation> GetOrOpenLocation(LocationType locationType, OpenLocationOptions options, CancellationToken token)
		{
			// Matching with a null connector rejects any connector-backed location whose
			// ConnectorName is not null. For example, a location bound to "sftp1" is skipped here.
			ILocation location = await this.FindMatchingLocationAsync(locationType, null, options, token);
			if (location != null)
			{
				return location;
			}

			location = await this.InternalOpenLocation(locationType, null, options, false, token);
			return location;
		}

		/// <summary>
		/// Always builds and persists a new location; unlike GetOrOpenLocation it does not look for
		/// an existing match first.
		/// </summary>
		public Task<ILocation> OpenLocation(LocationType locationType, DataConnectorBase connector, CancellationToken token)
		{
			return this.CreateLocationAsync(locationType, connector, connectorRequired: true, persist: true, token);
		}

		public Task<ILocation> OpenLocation(LocationType locationType, CancellationToken token)
		{
			// Throws InvalidOperationException from CreateLocationAsync if the factory returns a
			// location that needs a connector.
			return this.CreateLocationAsync(locationType, null, connectorRequired: false, persist: true, token);
		}

		public Task<ILocation> OpenLocation(DataConnectorBase connector, CancellationToken cancellationToken)
		{
			if (connector is null)
			{
				throw new ArgumentNullException(nameof(connector));
			}

			// The location type is derived from the connector itself; a null result means no
			// mapping exists, and the call fails rather than guessing a type.
			var locationType = LocationTypeResolver.GetMatchingLocationTypeFor(connector);
			if (!locationType.HasValue)
			{
				throw new InvalidOperationException(
					$"Missing mapping between connector {connector.Name} of type {connector.GetType().Name} and location type. Please open a separate location for a specific connector type.");
			}

			return this.OpenLocation(locationType.Value, connector, cancellationToken);
		}

		public async Task CloseLocation(ILocation location, CancellationToken token)
		{
			if (location is null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// A location that is not registered returns here without saving or raising events, so
			// a second close of the same location does nothing.
			if (!this.locations.TryRemove(location, out _))
			{
				return;
			}

			// The list is saved before LocationDisappeared is raised. If saving throws, the
			// location is already out of the dictionary, but its event subscriptions and the
			// disappearance event are left as they were.
			await this.SaveLocationsAsync(token);
			this.OnLocationRemoved(location);
		}

		public async Task<Partition[]> QueryPartitions(LocationType locationType, CancellationToken token)
		{
			// persist is false, so this location is used only for the partition query: it is never
			// added to the registry or saved, and no events fire for it.
			ILocation location = await this.CreateLocationAsync(locationType, null, connectorRequired: false, persist: false, token);
			return await location.GetPartitions(token);
		}

		public async Task<Partition[]> QueryPartitions(LocationType locationType, DataConnectorBase connector, CancellationToken token)
		{
			ILocation location = await this.CreateLocationAsync(locationType, connector, connectorRequired: true, persist: false, token);
			return await location.GetPartitions(token);
		}

		/// <summary>
		/// Runs synchronously and returns a completed task. Candidates are filtered by type, then
		/// by partition, path, connector name and server link, in that order, and the first
		/// survivor wins. ConcurrentDictionary does not guarantee an enumeration order, so when
		/// several locations match, which one is returned is not fixed.
		/// </summary>
		private Task<ILocation> FindMatchingLocationAsync(LocationType locationType, DataConnectorBase connectorOrNull, OpenLocationOptions options, CancellationToken token)
		{
			ILocation[] matchingLocations = this.locations.Keys.Where(l => l.LocationType == locationType).ToArray();
			if (matchingLocations.Length == 0)
			{
				return Task.FromResult<ILocation>(null);
			}

			// Read once per search, before the loop, even if no candidate turns out to be
			// server-linked.
			Morph.CSContracts.ServerLink.ServerLink serverLink = this.serverLinkProvider();
			foreach (var location in matchingLocations)
			{
				// A candidate is skipped only when all four conditions hold. For example, with
				// Partition "C:" and a partitioned location whose Partition is null, null != "C:"
				// and the candidate is skipped. A location without partitions passes this check
				// whatever partition was asked for.
				if (!options.UseAnyPartition && options.Partition != null && location.HasPartitions && location.Partition?.Name != options.Partition)
				{
					continue;
				}

				if (!options.UseAnyPath)
				{
					// Strips the partition prefix from the requested path before comparing it. For
					// example, Partition "C:" with Path "C:/data" compares "/data" against
					// location.Path, while Path "D:/data" is compared unchanged.
					string locationPathWithoutPartition = !string.IsNullOrWhiteSpace(options.Partition) &&
														!string.IsNullOrWhiteSpace(options.Path) &&
														options.Path.StartsWith(options.Partition)
						? options.Path.Substring(options.Partition.Length)
						: options.Path;

					if (!Location.ArePathsEqual(location.Path, locationPathWithoutPartition))
					{
						continue;
					}
				}

				var locationWithConnector = location as ILocationWithDataConnector;
				if (locationWithConnector is not null)
				{
					// A plain string comparison, so it is case-sensitive, whereas
					// GetConnectorByName ignores case.
					if (locationWithConnector.ConnectorName != connectorOrNull?.Name)
					{
						continue;
					}
				}

				if (location is IServerLinkLocation serverLinkedLocation)
				{
					// A server-linked location matches only if a link is currently available and
					// the location accepts it.
					if (serverLink == null || !serverLinkedLocation.Matches(serverLink))
					{
						continue;
					}
				}

				return Task.FromResult(location);
			}

			return Task.FromResult<ILocation>(null);
		}

		private async Task<ILocation> CreateLocationAsync(LocationType locationType, DataConnectorBase connector, bool connectorRequired, bool persist, CancellationToken token)
		{
			// Checked before the type branch, so even a ServerLink request with connectorRequired
			// true needs a non-null connector, although the ServerLink branch never uses it.
			if (connectorRequired && connector is null)
			{
				throw new ArgumentNullException(nameof(connector));
			}

			ILocation location =
				locationType == LocationType.ServerLink
					? this.locationFactory.CreateServerLinkLocation(this.serverLinkProvider, this.connectionProvider)
					: connectorRequired
						? this.locationFactory.CreateLocation(locationType, connector)
						: this.locationFactory.CreateLocation(locationType);

			// The factory decides which concrete type is returned; a connector-backed result is
			// accepted only when the caller supplied a connector.
			if (location is ILocationWithDataConnector locationWithConnector)
			{
				if (!connectorRequired)
				{
					throw new InvalidOperationException($"Attempting to Open a location of type {locationType.ToString()} which requires a connector to function, but skipping Python evaluation. " +
														"This usually means that the provided DataConnectorCollection does not contain a needed connector. Open this location manually and provide a basic set of connectors as a fallback.");
				}

				// The location is given GetConnectorByName so it can resolve connectors by name
				// through this engine.
				locationWithConnector.UseConnectorProvider(this.GetConnectorByName);
			}

			// Non-persisted locations go straight back to the caller: they are not registered,
			// saved or announced.
			if (!persist)
			{
				return location;
			}

			return await this.AddLocationAsync(location, token);
		}

		internal async Task RestoreLocations(CancellationToken token)
		{
			// The registry is cleared only after Restore returns, so a failing Restore leaves the
			// current set untouched.
			var restored = await this.locationRepository.Restore(token);
			this.locations.Clear();
			foreach (var element in restored)
			{
				try
				{
					// Each stored element is handled on its own: an element that fails to
					// deserialize or wire up is logged and skipped, and the rest are still
					// restored.
					var location = this.locationFactory.DeserializeLocation(element);
					if (location is ILocationWithDataConnector connectorLocation)
					{
						connectorLocation.UseConnectorProvider(this.GetConnectorByName);
					}

					if (location is IServerLinkLocation serverLinkedlocation)
					{
						// Restored server-linked locations receive the link and connection
						// providers here; new ones get them from the factory in
						// CreateLocationAsync.
						serverLinkedlocation.UseServerLinkProvider(this.serverLinkProvider, this.connectionProvider);
					}

					// If an equal key is already present, TryAdd returns false and no
					// LocationAppeared event or subscription is made for the duplicate.
					if (this.locations.TryAdd(location, location.CreatedAt))
					{
						this.OnLocationAdded(location);
					}
				}
				catch (Exception exc)
				{
					Loggers.FileManager.Warning(exc, "Skipping restore of a location");
				}
			}
		}

		/// <summary>
		/// Returns null for a null or empty name, for a null collection, or when nothing matches.
		/// Otherwise it returns the first connector whose name equals the given one ignoring case,
		/// so "Sftp" finds a connector named "SFTP".
		/// </summary>
		private Task<DataConnectorBase> GetConnectorByName(string name)
		{
			string safeConnectorName = name;
			if (String.IsNullOrEmpty(safeConnectorName))
			{
				return Task.FromResult<DataConnectorBase>(null);
			}

			var connectors = this.connectorProvider();
			if (connectors == null)
			{
				return Task.FromResult<DataConnectorBase>(null);
			}
			return Task.FromResult(connectors?.FirstOrDefault(c => string.Equals(c.Name, safeConnectorName, StringComparison.OrdinalIgnoreCase)));
		}

		public async Task SaveLocationsAsync(CancellationToken token)
		{
			// Select is lazy, so each Save(XmlElementNames.Location) call runs while the
			// repository enumerates the sequence; the order is GetLocations' newest-first order.
			IEnumerable<XElement> xLocations = this.GetLocations().Select(l => l.Save(XmlElementNames.Location));
			await this.locationRepository.Save(xLocations, token);
		}

		/// <summary>
		/// Each public operation has an internal Core twin that also takes a FileTaskStartContext
		/// carrying tag builders and the throw-on-errors flag. The public form passes an empty
		/// context of the matching kind.
		/// </summary>
		public FileTask UploadFiles(
			ILocation location,
			string[] sourceFilePaths,
			OnUploadedFileExists onUploadedFileExists,
			CancellationToken token)
		{
			return this.UploadFilesCore(location, sourceFilePaths, onUploadedFileExists, FileTaskStartContext.Empty(FileTaskKind.UploadFiles), token);
		}

		internal FileTask UploadFilesCore(
			ILocation location,
			string[] sourceFilePaths,
			OnUploadedFileExists onUploadedFileExists,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			// The lambda runs later on the pool, so location.Path is read at that point and
			// becomes the upload target folder.
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.UploadFiles(sourceFilePaths, onUploadedFileExists, location.Path),
				token);
		}

		public FileTask UploadFileStream(
			ILocation location,
			Stream sourceFileStream,
			string sourceFileName,
			OnUploadedFileExists onUploadedFileExists,
			CancellationToken token)
		{
			return this.UploadFileStreamCore(location, sourceFileStream, sourceFileName, onUploadedFileExists, FileTaskStartContext.Empty(FileTaskKind.UploadFiles), token);
		}

		internal FileTask UploadFileStreamCore(
			ILocation location,
			Stream sourceFileStream,
			string sourceFileName,
			OnUploadedFileExists onUploadedFileExists,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			// The stream is read only when the task body runs, so it has to stay open and readable
			// until the returned task finishes.
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.UploadFileStream(sourceFileStream, sourceFileName, onUploadedFileExists, location.Path),
				token);
		}

		public FileTask RenameFile(
			ILocation location,
			string oldFileName,
			string newFileName,
			CancellationToken token)
		{
			return this.RenameFileCore(location, oldFileName, newFileName, FileTaskStartContext.Empty(FileTaskKind.RenameFile), token);
		}

		internal FileTask RenameFileCore(
			ILocation location,
			string oldFileName,
			string newFileName,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			return this.StartNewFileTask(location, startContext, async a => await a.RenameFile(oldFileName, newFileName), token);
		}

		public FileTask RenameFolder(
			ILocation location,
			string oldFolderName,
			string newFolderName,
			CancellationToken token)
		{
			return this.RenameFolderCore(location, oldFolderName, newFolderName, FileTaskStartContext.Empty(FileTaskKind.RenameFolder), token);
		}

		internal FileTask RenameFolderCore(
			ILocation location,
			string oldFolderName,
			string newFolderName,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			return this.StartNewFileTask(location, startContext, async a => await a.RenameFolder(oldFolderName, newFolderName), token);
		}

		public FileTask CreateFolder(
			ILocation location,
			string folderName,
			CancellationToken token)
		{
			return this.CreateFolderCore(location, folderName, FileTaskStartContext.Empty(FileTaskKind.CreateFolder), token);
		}

		internal FileTask CreateFolderCore(
			ILocation location,
			string folderName,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			return this.StartNewFileTask(location, startContext, async a => await a.CreateFolder(folderName), token);
		}

		public FileTask DeleteFolder(
			ILocation location,
			string folderName,
			CancellationToken token)
		{
			return this.DeleteFolderCore(location, folderName, FileTaskStartContext.Empty(FileTaskKind.DeleteFolder), token);
		}

		internal FileTask DeleteFolderCore(
			ILocation location,
			string folderName,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			return this.StartNewFileTask(location, startContext, async a => await a.DeleteFolder(folderName), token);
		}

		public FileTask DownloadFiles(
			ILocation location,
			string[] remoteFileNames,
			string localDestinationFolder,
			OnDownloadedFileExists onConflict,
			CancellationToken token = default(CancellationToken))
		{
			return this.DownloadFilesCore(location, remoteFileNames, localDestinationFolder, onConflict, FileTaskStartContext.Empty(FileTaskKind.DownloadFiles), token);
		}

		internal FileTask DownloadFilesCore(
			ILocation location,
			string[] remoteFileNames,
			string localDestinationFolder,
			OnDownloadedFileExists onConflict,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			// The adapter receives the names, the conflict policy and then the destination folder,
			// in a different order from this method's parameters.
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.DownloadFiles(remoteFileNames, onConflict, localDestinationFolder),
				token);
		}

		public FileTask DownloadFileStream(
			ILocation location,
			string remoteFileName,
			Stream targetStream,
			CancellationToken token)
		{
			return this.DownloadFileStreamCore(location, remoteFileName, targetStream, FileTaskStartContext.Empty(FileTaskKind.DownloadFileStream), token);
		}

		internal FileTask DownloadFileStreamCore(
			ILocation location,
			string remoteFileName,
			Stream targetStream,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			// targetStream is written only once the task runs, so it has to stay writable until
			// the returned task finishes.
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.DownloadFileStream(remoteFileName, targetStream),
				token);
		}

		public FileTask DeleteFiles(
			ILocation location,
			string[] remoteFileNames,
			OnDeletedFileNotFound onDeletedFileNotFound,
			CancellationToken token)
		{
			return this.DeleteFilesCore(location, remoteFileNames, onDeletedFileNotFound, FileTaskStartContext.Empty(FileTaskKind.DeleteFiles), token);
		}

		internal FileTask DeleteFilesCore(
			ILocation location,
			string[] remoteFileNames,
			OnDeletedFileNotFound onDeletedFileNotFound,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			return this.StartNewFileTask(location, startContext, async a => await a.DeleteFiles(remoteFileNames, onDeletedFileNotFound), token);
		}

		public FileTask ZipFiles(
			ILocation location,
			string[] fileNames,
			string resultingArchiveName,
			ZipFileCollisionResolution collisionResolution,
			CancellationToken token)
		{
			return this.ZipFilesCore(
				location,
				fileNames,
				resultingArchiveName,
				collisionResolution,
				FileTaskStartContext.Empty(FileTaskKind.ZipFiles),
				token);
		}

		internal FileTask ZipFilesCore(
			ILocation location,
			string[] fileNames,
			string resultingArchiveName,
			ZipFileCollisionResolution collisionResolution,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.ZipFiles(fileNames, resultingArchiveName, collisionResolution),
				token);
		}

		public FileTask ZipFolder(ILocation location, string sourceFolder, string resultingArchiveName, CancellationToken token)
		{
			return this.ZipFolderCore(location, sourceFolder, resultingArchiveName, FileTaskStartContext.Empty(FileTaskKind.ZipFolder), token);
		}

		internal FileTask ZipFolderCore(
			ILocation location,
			string sourceFolder,
			string resultingArchiveName,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			string safeSource = sourceFolder;
			string safeArchive = resultingArchiveName;
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.ZipFolder(safeSource, safeArchive),
				token);
		}

		public FileTask UnzipFile(ILocation location, string sourceArchiveName, string targetFolder, FileExistsOptionWithRename collisionOption, CancellationToken token = default(CancellationToken))
		{
			return this.UnzipFileCore(location, sourceArchiveName, targetFolder, collisionOption, FileTaskStartContext.Empty(FileTaskKind.UnzipFile), token);
		}

		internal FileTask UnzipFileCore(
			ILocation location,
			string sourceArchiveName,
			string targetFolder,
			FileExistsOptionWithRename collisionOption,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			string safeSourceArchiveName = sourceArchiveName;
			string safeTargetFolder = targetFolder;
			FileExistsOptionWithRename safeCollisionOption = collisionOption;
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.UnzipFile(safeSourceArchiveName, safeTargetFolder, safeCollisionOption),
				token);
		}

		public FileTask CopyFolder(ILocation location, ILocation destinationFolderLocation, string folderName, OnCopiedFileExists collisionOption, CancellationToken token = default(CancellationToken))
		{
			return this.CopyFolderCore(location, destinationFolderLocation, folderName, collisionOption, FileTaskStartContext.Empty(FileTaskKind.CopyFolder), token);
		}

		internal FileTask CopyFolderCore(
			ILocation location,
			ILocation destinationFolderLocation,
			string folderName,
			OnCopiedFileExists collisionOption,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			string safeFolderName = folderName;

			// The adapter is built from the source location; the destination location travels only
			// as an argument to CopyFolder.
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.CopyFolder(destinationFolderLocation, safeFolderName, collisionOption),
				token);
		}

		public FileTask CopyListOfFiles(ILocation location, ILocation destinationLocation, string[] sourceFilePaths, OnCopiedFileExists collisionOption, CancellationToken token = default(CancellationToken))
		{
			return this.CopyListOfFilesCore(
				location,
				destinationLocation,
				sourceFilePaths,
				collisionOption,
				FileTaskStartContext.Empty(FileTaskKind.CopyListOfFiles),
				token);
		}


		public FileTask UploadFolder(
			ILocation location,
			string sourceFolderPath,
			OnUploadedFolderExists onUploadedFolderExists = OnUploadedFolderExists.Overwrite,
			CancellationToken token = default(CancellationToken))
		{
			return this.UploadFolderCore(location, sourceFolderPath, onUploadedFolderExists, FileTaskStartContext.Empty(FileTaskKind.UploadFolder), token);
		}

		internal FileTask UploadFolderCore(
			ILocation location,
			string sourceFolderPath,
			OnUploadedFolderExists onUploadedFolderExists,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			ILocation safeLocation = location;
			string safeFolderPath = sourceFolderPath;
			OnUploadedFolderExists safeFolderExists = onUploadedFolderExists;
			// The same location both creates the adapter and is passed to UploadFolder as an
			// argument.
			return this.StartNewFileTask(
				safeLocation,
				startContext,
				async a => await a.UploadFolder(safeLocation, safeFolderPath, safeFolderExists),
				token);
		}

		public FileTask DownloadFolder(
			ILocation location,
			string localDestinationFolder,
			string sourceFolderPath,
			OnDownloadedFolderExists onConflict = OnDownloadedFolderExists.Overwrite,
			CancellationToken token = default(CancellationToken))
		{
			return this.DownloadFolderCore(location, localDestinationFolder, sourceFolderPath, onConflict, FileTaskStartContext.Empty(FileTaskKind.UploadFolder), token);
		}

		internal FileTask DownloadFolderCore(
			ILocation location,
			string localDestinationFolder,
			string sourceFolderPath,
			OnDownloadedFolderExists onConflict,
			FileTaskStartContext startContext,
			CancellationToken token)
		{
			// The destination is a local folder and sourceFolderPath is the remote folder; the
			// location is also passed to the adapter call.
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.DownloadFolder(location, localDestinationFolder, sourceFolderPath, onConflict),
				token);
		}

		/// <summary>
		/// Unlike the other Core methods this one is public, and its token defaults to none.
		/// </summary>
		public FileTask CopyListOfFilesCore(
			ILocation location,
			ILocation destinationLocation,
			string[] sourceFilePaths,
			OnCopiedFileExists collisionOption,
			FileTaskStartContext startContext,
			CancellationToken token = default(CancellationToken))
		{
			return this.StartNewFileTask(
				location,
				startContext,
				async a => await a.CopyListOfFiles(destinationLocation, sourceFilePaths, collisionOption),
				token);
		}

		/// <summary>
		/// Order matters here. The FileTask is built first, then tagged; each tag builder receives
		/// the task, so tags can derive from it. The task is registered so TaskAppeared and the
		/// subscriptions exist before the body can change its state. Only then does the body start,
		/// and AssociateWith ties it to the started Task and its error policy. If the token is
		/// already cancelled, Task.Run returns a cancelled task without running the body.
		/// </summary>
		private FileTask StartNewFileTask(
			ILocation location,
			FileTaskStartContext startContext,
			Func<IFileManagerAdapter, Task> taskBody,
			CancellationToken token)
		{
			FileTask fileTask = new FileTask(startContext.TaskKind, token);
			foreach (var item in startContext.TagBuilders)
			{
				fileTask.SetTagExplicit(item.Key, item.Value(fileTask));
			}

			this.RegisterFileTask(fileTask);
			Task t = Task.Run(InternalTaskBody, token);
			fileTask.AssociateWith(t, startContext.ThrowOnErrors);
			return fileTask;

			async Task InternalTaskBody()
			{
				// The license filter runs before any adapter is created, so anything it raises
				// surfaces through the associated Task.
				this.licenseFilter.FilterOperation(location, fileTask);
				// The adapter is built from location.Clone() rather than the registered instance,
				// and the using block disposes it even when the body throws.
				using (IFileManagerAdapter manager = await location.Clone().CreateAdapterFor(fileTask))
				{
					// The state becomes Running only after the adapter exists, so a task that
					// fails during setup never reports Running.
					fileTask.State = FileTaskState.Running;
					await taskBody(manager).ConfigureAwait(false);
				}
			}
		}
		/// <summary>
		/// Cancels every tracked task's token, then disposes and clears all subscription bags so
		/// that no further task or location events are forwarded. The location and task
		/// dictionaries keep their entries.
		/// </summary>
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}

			this.disposed = true;
			foreach (var item in this.fileTasks)
			{
				item.Value.Cancellation.Cancel();
			}

			foreach (var bag in this.bags.Values)
			{
				bag.Dispose();
			}

			this.bags.Clear();
		}

		private void RegisterFileTask(FileTask fileTask)
		{
			if (fileTask is null)
			{
				throw new ArgumentNullException(nameof(fileTask));
			}

			// A task with an Id already present replaces the earlier entry.
			this.fileTasks.AddOrUpdate(fileTask.Id, fileTask, (a, b) => fileTask);
			this.OnTaskAppeared(fileTask);

			// Both subscriptions go into the task's own bag, so UnregisterFileTask can remove them
			// together.
			SubscriptionBag bag = this.GetOrCreateBag(fileTask);
			bag.Add(SubscribeUtil.Subscribe(
				() => fileTask.ProgressChanged += this.FileTaskOnProgressChanged,
				() => fileTask.ProgressChanged -= this.FileTaskOnProgressChanged));
			bag.Add(SubscribeUtil.Subscribe(
				() => fileTask.PropertyChanged += this.FileTaskOnPropertyChanged,
				() => fileTask.PropertyChanged -= this.FileTaskOnPropertyChanged));
		}

		private void UnregisterFileTask(FileTask fileTask)
		{
			if (fileTask is null)
			{
				throw new ArgumentNullException(nameof(fileTask));
			}

			// The bag is disposed first, so no further events from this task are forwarded while
			// it is removed and TaskDisappeared is raised.
			this.DisposeAndRemoveBag(fileTask);
			this.fileTasks.TryRemove(fileTask.Id, out _);
			this.OnTaskDisappeared(fileTask);
		}

		private void OnLocationAdded(ILocation location)
		{
			if (location is null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			this.OnLocationAppeared(location);
			// Only locations that implement INotifyPropertyChanged get a bag and a subscription;
			// others are announced but never produce LocationUpdated.
			if (location is INotifyPropertyChanged notifyingLocation)
			{
				SubscriptionBag bag = this.GetOrCreateBag(location);
				bag.Add(SubscribeUtil.Subscribe(
					() => notifyingLocation.PropertyChanged += this.LocationOnPropertyChanged,
					() => notifyingLocation.PropertyChanged -= this.LocationOnPropertyChanged));
			}
		}

		private void OnLocationRemoved(ILocation location)
		{
			if (location is null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// The subscriptions are removed before LocationDisappeared fires, so handlers see no
			// later updates from that location.
			this.DisposeAndRemoveBag(location);
			this.OnLocationDisappeared(location);
		}

		private void FileTaskOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (sender is not FileTask fileTask)
			{
				return;
			}

			// The update is forwarded before the Completed check, so listeners get the final state
			// change before TaskDisappeared. Only Completed removes a task; tasks in Error or
			// UserActionRequired stay listed.
			this.OnTaskUpdated(fileTask, e.PropertyName);
			if (fileTask.State == FileTaskState.Completed)
			{
				this.UnregisterFileTask(fileTask);
			}
		}

		private void LocationOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only senders of the concrete Location class are forwarded; other ILocation
			// implementations raising PropertyChanged are ignored here.
			if (sender is not Location location)
			{
				return;
			}

			this.OnLocationUpdated(location, e.PropertyName);
		}

		private void FileTaskOnProgressChanged(FileTask fileTask, IFileTaskProgress progress)
		{
			this.TaskProgressChanged?.Invoke(fileTask, progress);
		}

		protected virtual void OnTaskAppeared(FileTask fileTask)
		{
			this.TaskAppeared?.Invoke(fileTask);
		}

		protected virtual void OnTaskUpdated(FileTask fileTask, string propertyName)
		{
			this.TaskUpdated?.Invoke(fileTask, propertyName);
		}

		protected virtual void OnTaskDisappeared(FileTask fileTask)
		{
			this.TaskDisappeared?.Invoke(fileTask);
		}

		protected virtual void OnLocationUpdated(Location obj, string propertyName)
		{
			this.LocationUpdated?.Invoke(obj, propertyName);
		}

		protected virtual void OnLocationAppeared(ILocation obj)
		{
			this.LocationAppeared?.Invoke(obj);
		}

		protected virtual void OnLocationDisappeared(ILocation obj)
		{
			this.LocationDisappeared?.Invoke(obj);
		}

		public FileTask[] GetFileTasks()
		{
			// Error and UserActionRequired tasks sort first, then newest first within each group.
			// For example, Running A (10:00), Error B (09:00) and Running C (11:00) come back as
			// B, C, A.
			return this.fileTasks.Values.OrderBy(a => a.State is FileTaskState.Error or FileTaskState.UserActionRequired ? 0 : 1).ThenByDescending(a => a.CreatedAt).ToArray();
		}

		public ILocation[] GetLocations()
		{
			// Newest first by CreatedAt; SaveLocationsAsync writes in this same order.
			return this.locations.OrderByDescending(a => a.Value).Select(a => a.Key).ToArray();
		}

		SubscriptionBag GetOrCreateBag(object obj)
		{
			// GetOrAdd ensures each object has one bag, shared by all subscriptions added for it.
			return this.bags.GetOrAdd(obj, o => new SubscriptionBag());
		}

		void DisposeAndRemoveBag(object obj)
		{
			if (this.bags.TryRemove(obj, out SubscriptionBag bag))
			{
				bag.Dispose();
			}
		}

		public FileTaskBuilder UseTagBuilder<TTag>(Func<FileTask, TTag> tagBuilder, string optionalName = null) where TTag : class
		{
			// Each call starts a fresh builder bound to this engine, so settings from earlier
			// builders do not carry over.
			return new FileTaskBuilder(this).WithTagBuilder(tagBuilder, optionalName);
		}

		/// <summary>
		/// Sets whether to throw exceptions or not if any file task errors occurs
		/// </summary>
		/// <param name="throwOnErrors">true to rethrow exceptions immediately, false otherwise</param>
		public FileTaskBuilder ThrowOnErrors(bool throwOnErrors)
		{
			return new FileTaskBuilder(this).ThrowOnErrors(throwOnErrors);
		}

		internal async Task<ILocation> AddLocationAsync(ILocation location, CancellationToken token)
		{
			// The TryAdd result is not checked, so the save and LocationAppeared follow in every
			// case. The save runs first, so the location is already persisted when handlers are
			// notified.
			this.locations.TryAdd(location, location.CreatedAt);
			await this.SaveLocationsAsync(token);
			this.OnLocationAdded(location);
			return location;
		}
	}
}
