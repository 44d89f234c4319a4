using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// The local connector repository: a repository file (<see cref="DataConnectorRepository"/>) opened with its read
    /// password; its writes are signed with the private write key that the write password unlocks. A local file has
    /// no users of its own, so every permission is given.
    /// </summary>
    public sealed class FileRepositoryProvider : RepositoryProviderBase
    {
        readonly DataConnectorRepository _repository = new DataConnectorRepository();
        List<DataConnectorBase> _dataConnectors = new List<DataConnectorBase>();
        LocalMutableStateProvider _mutableStateProvider;

        public FileRepositoryProvider()
        {
        }

        public FileRepositoryProvider(string repositoryFilePath)
        {
            RepositoryFilePath = repositoryFilePath;
        }

        public string RepositoryFilePath { get; private set; } = string.Empty;

        /// <inheritdoc/>
        public override string Identity => RepositoryFilePath;

        /// <summary>
        /// False for a repository made without a write password (the empty one unlocks it).
        /// </summary>
        public override bool IsWritePasswordRequired => !_repository.IsWritePasswordValid(null);

        /// <summary>
        /// Creates the repository file (the name as given, in the folder) and opens it.
        /// </summary>
        public void CreateRepository(string folderPath, string repositoryName, string readPassword, string writePassword)
        {
            var path = Path.GetFullPath(Path.Combine(folderPath, repositoryName));
            _repository.Create(path, readPassword, writePassword);
            RepositoryFilePath = path;
            _dataConnectors = new List<DataConnectorBase>();
            _userEffectivePermissions = Enum.GetValues<RepositoryAccessPermission>().ToList();
        }

        /// <summary>
        /// The mutable states kept beside the connectors in the repository file (the shared memory of local runs). With
        /// no repository file open (none set, or it did not load) the provider has no repository, as the server's
        /// provider is given before its space loads: a run goes on, and only a shared memory use fails.
        /// </summary>
        public LocalMutableStateProvider GetLocalMutableStateProvider() => _repository.FileName == null
            ? new LocalMutableStateProvider()
            : _mutableStateProvider ??= LocalMutableStateProvider.ForSqliteRepository(_repository, _repository.CreateMutableStateEncryption());

        /// <summary>
        /// With no repository file open there are no states to keep: the provider of environments without states (not
        /// available, so a run's connectors and shared memory keep theirs detached), not one without a repository.
        /// </summary>
        public override MutableStateProviderBase GetMutableStateProvider() => _repository.FileName == null
            ? EmbeddedMutableStateProvider.NoMutableStateProvider
            : GetLocalMutableStateProvider();

        /// <inheritdoc/>
        public override DataConnectorCollection GetDataConnectorCollection() => new DataConnectorCollection(_dataConnectors);

        /// <inheritdoc/>
        protected override Task LoadDataConnetorCollectionAsync(string? readPassword, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // No repository file set (the desktop's default): no shared connectors, nothing to open.
            if (string.IsNullOrEmpty(RepositoryFilePath))
                return Task.CompletedTask;
            _repository.Open(RepositoryFilePath, readPassword);
            _dataConnectors = SelectConnectors();
            _userEffectivePermissions = Enum.GetValues<RepositoryAccessPermission>().ToList();
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<bool> IsPasswordValidAsync(string? password, CancellationToken cancellationToken) =>
            Task.FromResult(_repository.IsWritePasswordValid(WritePasswordHash(password)));

        /// <inheritdoc/>
        public override Task ChangeRepositoryPasswordAsync(string? oldPassword, string? newPassword, CancellationToken cancellationToken)
        {
            _repository.ChangeWritePassword(WritePasswordHash(oldPassword), WritePasswordHash(newPassword));
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override Task AddConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken)
        {
            _repository.Insert(dataConnector, WritePasswordHash(CachedWritePassword), false);
            _dataConnectors = SelectConnectors();
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override Task UpdateConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken)
        {
            _repository.Insert(dataConnector, WritePasswordHash(CachedWritePassword), true);
            _dataConnectors = SelectConnectors();
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override Task DropConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken)
        {
            _repository.Delete(dataConnector, WritePasswordHash(CachedWritePassword));
            _dataConnectors = SelectConnectors();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The stored connectors, each given the mutable states kept beside it in the repository file (as the server
        /// repository gives its connectors the space's).
        /// </summary>
        List<DataConnectorBase> SelectConnectors()
        {
            var connectors = _repository.Select();
            foreach (var connector in connectors)
                connector.InitializeMutableStateAsync(GetLocalMutableStateProvider(), CancellationToken.None);
            return connectors;
        }

        /// <summary>
        /// No password (null or empty) is the repository's own default one.
        /// </summary>
        static string WritePasswordHash(string password) =>
            string.IsNullOrEmpty(password) ? null : CalculatePasswordHash(password);
    }
}
