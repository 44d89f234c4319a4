using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RepositoryProviders;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;
using SharedConnectorsGetListResponse = Morph.DataDrivers.ExtendedMorphSdk.Model.SharedConnectorsGetListResponse;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The shared connectors of the spaces: one <see cref="SpaceSharedConnectorsProvider"/> per
    /// space, on the repository file of the space settings, rebuilt when that file changes. A
    /// frozen space (a repository being swapped) makes its callers wait until it is thawed or the
    /// freeze time has passed.
    /// </summary>
    public sealed class SpaceSharedConnectorsService : ISpaceSharedConnectorsService
    {
        private readonly ConcurrentDictionary<string, SpaceSharedConnectorsProvider> _providers = new();

        /// <summary>The read passwords given for repository files (a file made here has none).</summary>
        private readonly ConcurrentDictionary<string, FSharpOption<string>> _readPasswords = new(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, Dictionary<object, DateTime>> _frozen = new();

        private SpaceSharedConnectorsProvider GetProvider(IServerSpace serverSpace)
        {
            WaitThawed(serverSpace.NameNormalized);
            var repositoryFile = serverSpace.SpaceSettings.RepositoryFile;
            return _providers.AddOrUpdate(serverSpace.NameNormalized,
                name => new SpaceSharedConnectorsProvider(name, repositoryFile, ReadPasswordOf(repositoryFile)),
                (name, existing) => existing.RepositoryPath == repositoryFile
                    ? existing
                    : new SpaceSharedConnectorsProvider(name, repositoryFile, ReadPasswordOf(repositoryFile)));
        }

        private FSharpOption<string> ReadPasswordOf(string repositoryFile) =>
            _readPasswords.TryGetValue(repositoryFile, out var password) ? password : FSharpOption<string>.None;

        private static FSharpResult<T, Exception> Try<T>(Func<T> action)
        {
            try
            {
                return FSharpResult<T, Exception>.NewOk(action());
            }
            catch (Exception ex)
            {
                return FSharpResult<T, Exception>.NewError(ex);
            }
        }

        public FSharpResult<RepositoryCachingDetails, Exception> GetRepositoryCachingDetails(IServerSpace serverSpace) =>
            Try(() =>
            {
                var provider = GetProvider(serverSpace);
                return new RepositoryCachingDetails(provider.LastUpdated, provider.RepositoryPath, serverSpace.Name, RepositoryCachingScopeKind.SharedOnly, FSharpOption<string>.None);
            });

        public FSharpResult<SharedConnectorsGetListResponse, Exception> GetList(IServerSpace serverSpace) =>
            Try(() =>
            {
                var provider = GetProvider(serverSpace);
                return new SharedConnectorsGetListResponse
                {
                    Items = provider.GetSharedConnectors(),
                    IsWritePasswordRequired = provider.IsWritePasswordRequired,
                };
            });

        public FSharpResult<SharedConnector, Exception> CreateConnector(IServerSpace serverSpace, SharedConnectorCreateRequest request, InitiatorContext initiator) =>
            Try(() =>
            {
                var created = GetProvider(serverSpace).AddConnector(request.ConnectorData, request.RecordId, request.WritePasswordHash);
                created.UserName = request.UserName;
                return created;
            });

        public FSharpResult<SharedConnector, Exception> UpdateConnector(IServerSpace serverSpace, SharedConnectorUpdateRequest request, InitiatorContext initiator) =>
            Try(() =>
            {
                var updated = GetProvider(serverSpace).UpdateConnector(request.ConnectorData, request.RecordId, request.LastUpdated, request.WritePasswordHash);
                updated.UserName = request.UserName;
                return updated;
            });

        public FSharpResult<Unit, Exception> DeleteConnector(IServerSpace serverSpace, SharedConnectorDeleteRequest request, InitiatorContext initiator) =>
            Try(() =>
            {
                GetProvider(serverSpace).DeleteConnector(request.RecordId, request.LastUpdated, request.WritePasswordHash);
                return (Unit)null;
            });

        /// <summary>
        /// The web console sends the old and new write passwords as typed (None for no password).
        /// </summary>
        public FSharpResult<Unit, Exception> ChangeWritePassword(IServerSpace serverSpace, SharedConnectorChangeWritePasswordRequest request, InitiatorContext initiator) =>
            Try(() =>
            {
                GetProvider(serverSpace).ChangeWritePassword(request.OldPassword, request.NewPassword);
                return (Unit)null;
            });

        /// <summary>
        /// The repository file keeps its read key under the read password it was made with; no
        /// operation of it changes that password.
        /// </summary>
        public FSharpResult<Unit, Exception> ChangeReadPassword(IServerSpace serverSpace, SharedConnectorChangeReadPasswordRequest request, InitiatorContext initiator) =>
            FSharpResult<Unit, Exception>.NewError(new NotSupportedException("The repository file does not change its read password"));

        public FSharpResult<bool, Exception> IsWritePasswordValid(IServerSpace serverSpace, SharedConnectorValidateWritePasswordRequest request) =>
            Try(() => GetProvider(serverSpace).IsWritePasswordValid(request.PasswordHash));

        /// <summary>
        /// Creates the repository file of a new space; an existing file is refused.
        /// </summary>
        public void CreateConnectorsRepository(CreateSharedRepositoryRequest request, InitiatorContext initiator)
        {
            var folder = Path.GetDirectoryName(request.RepositoryFile);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            SpaceSharedConnectorsProvider.CreateRepository(request.RepositoryFile, request.WritePassword);
            _providers.TryRemove(request.SpaceNameNormalized, out _);
        }

        /// <summary>
        /// A space that uses an existing repository file (another space's): the file must open
        /// with the read password known for it.
        /// </summary>
        public void UseConnectorsRepository(UseSharedRepositoryRequest request, InitiatorContext initiator)
        {
            if (!IsReadPasswordValid(request.RepositoryFile, ReadPasswordOf(request.RepositoryFile)))
            {
                throw new WrongReadPasswordException($"Unable to open the repository '{request.RepositoryFile}'");
            }

            _providers.TryRemove(request.SpaceNameNormalized, out _);
        }

        public RepositoryMetadata GetSpaceRepositoryMetadata(IServerSpace serverSpace)
        {
            var repositoryFile = serverSpace.SpaceSettings.RepositoryFile;
            var errors = new List<string>();
            var hasWritePassword = false;
            try
            {
                hasWritePassword = GetProvider(serverSpace).IsWritePasswordRequired;
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
            }

            return new RepositoryMetadata(repositoryFile, errors.ToArray(), ReadPasswordOf(repositoryFile) != null, hasWritePassword);
        }

        public FSharpResult<CachedDataConnectorCollection, Exception> GetDataConnectorsCollection(IServerSpace serverSpace) =>
            Try(() =>
            {
                var provider = GetProvider(serverSpace);
                var connectors = provider.GetConnectorCollection();
                return new CachedDataConnectorCollection(connectors,
                    new RepositoryCachingDetails(provider.LastUpdated, provider.RepositoryPath, serverSpace.Name, RepositoryCachingScopeKind.SharedOnly, FSharpOption<string>.None),
                    new Dictionary<Guid, Morph.CSContracts.DataConnectors.Capsules.RuntimeConnectorCredentialStatus>());
            });

        public bool IsReadPasswordValid(string repositoryPath, FSharpOption<string> passedPassword) =>
            SpaceSharedConnectorsProvider.IsReadPasswordValid(repositoryPath, passedPassword);

        /// <summary>
        /// Points the space at another repository file; the read password must open it, and is kept
        /// for that file.
        /// </summary>
        public void ChangeRepositoryFile(IServerSpace serverSpace, SharedConnectorChangeRepositoryRequest request, InitiatorContext initiator)
        {
            if (!IsReadPasswordValid(request.RepositoryFilePath, request.ReadPassword))
            {
                throw new WrongReadPasswordException($"Unable to open the repository '{request.RepositoryFilePath}' with the given read password");
            }

            _readPasswords[request.RepositoryFilePath] = request.ReadPassword ?? FSharpOption<string>.None;
            _providers.TryRemove(serverSpace.NameNormalized, out _);
        }

        public void Freeze(string spaceName, object scope, DateTime till)
        {
            lock (_frozen)
            {
                if (!_frozen.TryGetValue(spaceName, out var scopes))
                {
                    _frozen[spaceName] = scopes = new Dictionary<object, DateTime>();
                }

                scopes[scope ?? _frozen] = till;
            }
        }

        public void Unfreeze(string spaceName, object scope)
        {
            lock (_frozen)
            {
                if (_frozen.TryGetValue(spaceName, out var scopes))
                {
                    if (scope == null) scopes.Clear(); else scopes.Remove(scope);
                    if (scopes.Count == 0) _frozen.Remove(spaceName);
                }

                Monitor.PulseAll(_frozen);
            }
        }

        private void WaitThawed(string spaceName)
        {
            lock (_frozen)
            {
                while (_frozen.TryGetValue(spaceName, out var scopes))
                {
                    var now = DateTime.UtcNow;
                    var till = DateTime.MinValue;
                    foreach (var item in scopes.Values) if (item > till) till = item;
                    if (till <= now)
                    {
                        _frozen.Remove(spaceName);
                        break;
                    }

                    Monitor.Wait(_frozen, till - now);
                }
            }
        }
    }
}
