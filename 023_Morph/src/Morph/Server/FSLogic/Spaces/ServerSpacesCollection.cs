using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Spaces
{
    /// <summary>
    /// The spaces of the server, one folder each under the spaces root folder, each with its config
    /// file. Spaces are found by their normalized name; every change is written to the space's
    /// config file before it is kept.
    /// </summary>
    public sealed class ServerSpacesCollection : IDisposable
    {
        private readonly ICryptor _cryptor;
        private readonly IServerSpaceAccessConfigReader _accessConfigReader;
        private readonly object _sync = new object();
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        private readonly List<IServerSpace> _spaces = new List<IServerSpace>();
        private SpaceStorageConfiguration _spaceStorageConfiguration;

        public ServerSpacesCollection(ICryptor cryptor, IServerSpaceAccessConfigReader accessConfigReader)
        {
            _cryptor = cryptor;
            _accessConfigReader = accessConfigReader ?? throw new ArgumentNullException(nameof(accessConfigReader));
        }

        public bool IsEmpty
        {
            get { lock (_sync) return _spaces.Count == 0; }
        }

        /// <summary>The root folder the spaces were loaded from (empty before loading).</summary>
        public string SpacesRootFolder => _spaceStorageConfiguration?.RootFolder ?? string.Empty;

        public ReadOnlyCollection<IServerSpace> ToList()
        {
            lock (_sync) return _spaces.ToList().AsReadOnly();
        }

        public bool ContainsSpace(string spaceName) => GetSpace(spaceName) != null;

        public FSharpOption<IServerSpace> GetSpace(string spaceName)
        {
            lock (_sync)
            {
                var space = _spaces.FirstOrDefault(x => SpaceBaseHelper.NormalizedNameEquals(x.Name, spaceName));
                return space == null ? FSharpOption<IServerSpace>.None : FSharpOption<IServerSpace>.Some(space);
            }
        }

        /// <summary>
        /// Reads every space folder of the storage root that holds a config file, in name order;
        /// the root folder is created when it does not exist.
        /// </summary>
        public async Task LoadFromAsync(SpaceStorageConfiguration spaceStorageConfiguration)
        {
            _spaceStorageConfiguration = spaceStorageConfiguration ?? throw new ArgumentNullException(nameof(spaceStorageConfiguration));
            var fileSystem = spaceStorageConfiguration.FileSystem;
            if (!fileSystem.Directory.Exists(spaceStorageConfiguration.RootFolder))
            {
                fileSystem.Directory.CreateDirectory(spaceStorageConfiguration.RootFolder);
            }

            var loaded = new List<IServerSpace>();
            foreach (var folder in fileSystem.Directory.GetDirectories(spaceStorageConfiguration.RootFolder).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            {
                var spaceName = fileSystem.Path.GetFileName(folder);
                var configFilePath = fileSystem.Path.Combine(folder, ServerSpace.SpaceConfigFileName);
                if (!fileSystem.File.Exists(configFilePath))
                {
                    continue;
                }

                try
                {
                    var text = await fileSystem.File.ReadAllTextAsync(configFilePath).ConfigureAwait(false);
                    loaded.Add(ServerSpace.XmlDeserialize(spaceName, XDocument.Parse(text), spaceStorageConfiguration, _cryptor, _accessConfigReader));
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to deserialize space config file {configFilePath}. {ex.Message}", ex);
                }
            }

            lock (_sync)
            {
                _spaces.Clear();
                _spaces.AddRange(loaded);
            }
            RefreshCrossLinks();
        }

        /// <summary>
        /// A new space of this storage, not yet part of the collection (see <see cref="AddSpaceAsync"/>).
        /// </summary>
        public IServerSpace BuildNew(string spaceName)
        {
            if (_spaceStorageConfiguration == null) throw new InvalidOperationException("Spaces are not loaded");
            return new ServerSpace(spaceName.Trim(), _spaceStorageConfiguration, _cryptor);
        }

        /// <summary>
        /// Writes the space's folder and config file and adds it; a space of the same name is refused.
        /// </summary>
        public async Task AddSpaceAsync(IServerSpace space)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            await _updateLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (ContainsSpace(space.Name))
                {
                    throw new Exception($"Space '{space.Name}' already exists");
                }

                await SaveAsync(space).ConfigureAwait(false);
                lock (_sync) _spaces.Add(space);
                RefreshCrossLinks();
            }
            finally
            {
                _updateLock.Release();
            }
        }

        /// <summary>
        /// Applies the update to the space and writes its config file; an unknown space throws.
        /// </summary>
        public async Task<IServerSpace> UpdateSpaceAsync<TRequest>(string spaceName, TRequest request, Func<IServerSpace, TRequest, Task> update)
        {
            var found = GetSpace(spaceName);
            if (found == null)
            {
                throw new Exception($"Space '{spaceName}' not found");
            }

            var space = found.Value;
            await _updateLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await update(space, request).ConfigureAwait(false);
                await SaveAsync(space).ConfigureAwait(false);
                RefreshCrossLinks();
                return space;
            }
            finally
            {
                _updateLock.Release();
            }
        }

        /// <summary>
        /// Removes the space and its config file; the rest of its folder (its repository, which
        /// another space may share) stays.
        /// </summary>
        public void DropSpace(string spaceName)
        {
            var found = GetSpace(spaceName);
            if (found == null)
            {
                return;
            }

            var space = found.Value;
            var fileSystem = space.SpaceStorageConfiguration.FileSystem;
            var configFilePath = fileSystem.Path.Combine(space.SpaceRootFolder, ServerSpace.SpaceConfigFileName);
            if (fileSystem.File.Exists(configFilePath))
            {
                fileSystem.File.Delete(configFilePath);
            }

            lock (_sync) _spaces.Remove(space);
            RefreshCrossLinks();
        }

        /// <summary>
        /// Tells each space the other spaces that share its repository file (the space and dashboard views show them).
        /// </summary>
        private void RefreshCrossLinks()
        {
            lock (_sync)
            {
                foreach (var space in _spaces)
                {
                    space.SetCrossLinks(new ServerCrossLinks
                    {
                        byRepositoryPath = _spaces.Where(x => x != space && !string.IsNullOrEmpty(x.SpaceSettings?.RepositoryFile) && string.Equals(x.SpaceSettings?.RepositoryFile, space.SpaceSettings?.RepositoryFile, StringComparison.Ordinal))
                            .Select(x => x.Name).ToArray()
                    });
                }
            }
        }

        private static async Task SaveAsync(IServerSpace space)
        {
            var fileSystem = space.SpaceStorageConfiguration.FileSystem;
            if (!fileSystem.Directory.Exists(space.SpaceRootFolder))
            {
                fileSystem.Directory.CreateDirectory(space.SpaceRootFolder);
            }

            await fileSystem.File.WriteAllTextAsync(fileSystem.Path.Combine(space.SpaceRootFolder, ServerSpace.SpaceConfigFileName),
                space.XmlSerialize().ToString()).ConfigureAwait(false);
        }

        public void Dispose()
        {
            lock (_sync) _spaces.Clear();
        }
    }
}
