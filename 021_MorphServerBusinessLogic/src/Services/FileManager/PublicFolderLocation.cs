/*
 * Represents a space's public folder as a file manager location whose Path is a slash-separated
 * path from the base path, empty at the root. Listing and other work run through a new
 * PublicFolderAdapter built for each task from the same space, base path and resolving service.
 * The location itself normalizes incoming paths and builds display names and navigation chains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager
{
    /// <summary>
    /// Location representing the per-space <b>Public folder</b>, accessed through the space's computing agent.
    /// </summary>
    [MatchesLocationType(LocationType.PublicFolder, null)]
    public sealed class PublicFolderLocation : Location
    {
        private readonly IServerSpace _space;
        private readonly string _basePath;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        /// <summary>
        /// Path validator used for public folder paths.
        /// </summary>
        public static readonly IPathValidator PublicFolderPathValidator = DefaultPathValidator.Instance;


        /// <summary>
        /// After the null checks it starts at the root with an empty Path and calls
        /// AssumeConnected.
        /// </summary>
        public PublicFolderLocation(FileManagerEngine engine, IServerSpace space, string basePath, IComputingAgentResolvingService computingAgentResolvingService) : base(engine)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (basePath == null) throw new ArgumentNullException(nameof(basePath));
            if (computingAgentResolvingService == null) throw new ArgumentNullException(nameof(computingAgentResolvingService));

            _space = space;
            _basePath = basePath;
            _computingAgentResolvingService = computingAgentResolvingService;
            Path = string.Empty;
            AssumeConnected();
        }


        #region Display & capabilities

        /// <summary>
        /// These accessors expose the constructor arguments within the assembly; CreateAdapterFor
        /// passes the same values to the adapter directly.
        /// </summary>
        internal IServerSpace Space => _space;

        internal string BasePath => _basePath;

        internal IComputingAgentResolvingService ComputingAgentResolvingService => _computingAgentResolvingService;

        /// <summary>
        /// When true, the listing will include hidden files and folders. Defaults to false.
        /// </summary>
        internal bool ShowHiddenFiles { get; set; }

        /// <summary>
        /// A blank Path or "/" shows as "Public folder"; any other path shows FolderName.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Path) && Path != "/")
                    return FolderName;

                return "Public folder";
            }
        }

        /// <summary>
        /// A blank Path shows as "/", otherwise the Path itself, so the root never reads as empty.
        /// </summary>
        public override string DisplayPath
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Path))
                    return Path;
                return "/";
            }
        }

        public override bool HasPartitions { get { return false; } }

        protected override string GetRootPath()
        {
            return string.Empty;
        }

        /// <summary>
        /// A blank path or "/" maps to the empty root path; anything else goes through
        /// PathValidator.NormalizePath.
        /// </summary>
        protected override string PrepareExternalPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path == "/")
                return string.Empty;
            return PathValidator.NormalizePath(path);
        }

        #endregion


        #region Navigation

        /// <summary>
        /// The root gives an empty chain. Otherwise a leading slash is added before
        /// NixBasedPathUtil builds the chain, and each tuple's second item becomes the first
        /// NavigationChainItem argument.
        /// </summary>
        public override Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(Path))
                return Task.FromResult(new List<NavigationChainItem>());

            return Task.FromResult(NixBasedPathUtil.GetNavigationChain("/" + Path)
                .Select(p => new NavigationChainItem(p.Item2, p.Item1))
                .ToList());
        }

        #endregion


        #region List core

        /// <summary>
        /// Lists through a detached List task and a fresh adapter, disposing the adapter once the
        /// listing completes or fails.
        /// </summary>
        protected override async Task<ListCloudFilesResult> ListCore(CancellationToken token)
        {
            using (var handler = await CreateAdapterFor(FileTask.CreateDetached(FileTaskKind.List, token)))
            {
                return await handler.List();
            }
        }

        #endregion


        #region Create adapter

        /// <summary>
        /// Each call builds a new adapter bound to this location, so it reads Path and
        /// ShowHiddenFiles from the location when each operation runs.
        /// </summary>
        public override Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask)
        {
            return Task.FromResult<IFileManagerAdapter>(new PublicFolderAdapter(fileTask, this, _space, _basePath, _computingAgentResolvingService));
        }

        #endregion
    }
}
