using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using App.Connectors;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using Ply;

namespace Morph.Server.FSLogic.DriveMapping
{
    /// <summary>
    /// The network drives of one computing agent (one run-as account): the drives its settings map,
    /// the ones found mapped on the machine by something else, and those unmapped but kept as removal
    /// candidates until the agent stops. Its steps are the workflow closures of DriveMappingOps; map,
    /// unmap, undo and refresh take the semaphore, and are refused as busy until InitAsync is done.
    /// The drives the agent left mapped and those waiting for removal are remembered in the settings'
    /// mapped XML file (SaveMemo), read back at the next start.
    /// </summary>
    public class DriveMappingManager : IDriveMappingManager
    {
        internal const string MemoRootName = "MappedDrives";

        internal readonly string systemFolder;
        internal readonly IDriveMappingSettingsResolver settings;
        internal readonly INetworkDriveMapperProvider mapperProvider;
        internal readonly IFileSystem fileSystem;
        internal readonly IAgentFileSystemBase agentFileSystem;
        internal readonly string name;
        internal readonly FSharpFunc<string, Unit> logDebug;
        internal readonly FSharpFunc<string, Unit> logError;
        internal readonly FSharpFunc<Exception, FSharpFunc<string, Unit>> logException;
        internal readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        internal FSharpList<NetworkDrive> _networkDrivesList = FSharpList<NetworkDrive>.Empty;
        internal MappingInitState _mappingInitState = MappingInitState.NotStarted;

        /// <param name="systemFolder">The server's system folder; its drive (like the logs folder's) can't be unmapped.</param>
        /// <param name="name">The account the drives are mapped for, in log messages.</param>
        public DriveMappingManager(string systemFolder, IDriveMappingSettingsResolver settings, INetworkDriveMapperProvider mapperProvider,
            IFileSystem fileSystem, IAgentFileSystemBase agentFileSystem, IServerLogger serverLogger, string name)
        {
            this.systemFolder = systemFolder;
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.mapperProvider = mapperProvider ?? throw new ArgumentNullException(nameof(mapperProvider));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.agentFileSystem = agentFileSystem ?? throw new ArgumentNullException(nameof(agentFileSystem));
            this.name = name;
            this.logDebug = new DriveMappingOps.LevelLogAdapter(serverLogger, Morph.Scheduler.LogLevel.Debug);
            this.logError = new DriveMappingOps.TextLogAdapter(serverLogger, Morph.Scheduler.LogLevel.Error);
            this.logException = new DriveMappingOps.ExceptionLogAdapter(serverLogger);
        }

        public ReadOnlyCollection<NetworkDrive> Items => new ReadOnlyCollection<NetworkDrive>(this._networkDrivesList.ToList());

        /// <summary>
        /// Maps the drives of the settings (adopting those the machine still has from the last run)
        /// and lists the drives mapped by others; a failure is logged and leaves the manager ready.
        /// </summary>
        public Task InitAsync(CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask(new DriveMappingOps.MappingInitAttempt(this, cancellationToken));
        }

        public Task<string[]> GetAvailableDrivesForMappingAsync(CancellationToken cancellationToken)
        {
            return DriveMappingOps.GetAvailableDrivesAsync(this, cancellationToken);
        }

        public Task<NetworkDrive> MapDriveAsync(MapDriveRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return TplPrimitives.runAsTask(new DriveMappingOps.UncValidation(this, request, cancellationToken));
        }

        public Task<NetworkDrive> UnmapDriveAsync(UnMapDriveRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return DriveMappingOps.UnmapDriveAsync(this, request, cancellationToken);
        }

        public Task<NetworkDrive> UndoRemovalAsync(UndoDriveRemovalRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return DriveMappingOps.UndoRemovalAsync(this, request, cancellationToken);
        }

        public Task RefreshDrivesAsync(CancellationToken cancellationToken)
        {
            return DriveMappingOps.RefreshDrivesAsync(this, cancellationToken);
        }

        public Task PackAllRemovalCandidatesAsync(CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask(new DriveMappingOps.MappingInitCheck(this, cancellationToken));
        }

        public Task<LocalDriveInfo[]> GetLocalDrivesAsync(CancellationToken cancellationToken)
        {
            return DriveMappingOps.GetLocalDrivesAsync(this, cancellationToken);
        }

        /// <summary>
        /// Writes the memo: the mapped drives and the removal candidates, as the next start reads them.
        /// </summary>
        public void SaveMemo()
        {
            var memorized = ListModule.Choose(DriveMappingOps.MemorizedDriveSelector.Instance, this._networkDrivesList);
            var root = new XElement(MemoRootName, SeqModule.Map(DriveMappingOps.MemorizedDriveXmlSelector.Instance, memorized));
            this.fileSystem.File.WriteAllText(this.settings.MappedXmlConfigFilePath, root.ToString());
        }

        /// <summary>
        /// The drives of the memo, or None when there is no memo file.
        /// </summary>
        internal FSharpOption<FSharpList<MemorizedMappedDrive>> tryGetMemorizedDriveStates()
        {
            string path = this.settings.MappedXmlConfigFilePath;
            if (string.IsNullOrEmpty(path) || !this.fileSystem.File.Exists(path))
            {
                return null;
            }
            XElement root = XElement.Parse(this.fileSystem.File.ReadAllText(path));
            return FSharpOption<FSharpList<MemorizedMappedDrive>>.Some(
                ListModule.OfSeq(root.Elements("Map").Select(MemorizedMappedDrive.FromXml)));
        }

        /// <summary>
        /// "d", "d:" and "d:\folder" all become "D:".
        /// </summary>
        internal string normalizeDriveLetter(string drive)
        {
            if (string.IsNullOrWhiteSpace(drive))
            {
                throw new ArgumentException("drive is empty", nameof(drive));
            }
            return drive[0].ToString().ToUpperInvariant() + ":";
        }

        /// <summary>
        /// Adds the drive to the list, kept ordered by letter.
        /// </summary>
        internal NetworkDrive addDrive(NetworkDrive drive)
        {
            this._networkDrivesList = ListModule.SortWith(DriveMappingOps.DriveComparer.Instance, FSharpList<NetworkDrive>.Cons(drive, this._networkDrivesList));
            return drive;
        }

        internal void addExternallyMappedDrive(SystemMappedNetworkDrive systemMappedDrive)
        {
            this.addDrive(new NetworkDrive(
                new NetworkDriveInfo(this.normalizeDriveLetter(systemMappedDrive.Drive), systemMappedDrive.ResourceUnc, Guid.NewGuid()),
                NetworkDriveState.MappedExternally,
                DriveReachability.Unknown));
        }

        internal void removeDrive(NetworkDrive drive)
        {
            this._networkDrivesList = ListModule.Filter(DriveMappingOps.Not(new DriveMappingOps.DriveEqualityMatcher(drive)), this._networkDrivesList);
        }

        /// <summary>
        /// Puts the drive in place of the one with the id.
        /// </summary>
        internal void updateDrive(Guid id, NetworkDrive drive)
        {
            var others = ListModule.Filter(DriveMappingOps.Not(new DriveMappingOps.GuidMatcher(id)), this._networkDrivesList);
            this._networkDrivesList = ListModule.SortWith(DriveMappingOps.DriveComparer.Instance, FSharpList<NetworkDrive>.Cons(drive, others));
        }
    }
}
