/*
 * Keeps a local cache of the connectors stored in one server space and answers reads about them
 * under a reader-writer lock. LoadDataConnetorCollectionAsync fetches the list through
 * RequestApiCallAsync and initializes each connector's mutable state outside the lock. It then
 * swaps in the connector list, editor policies, permissions and flags together under the write
 * lock. A forbidden response clears that cache instead. GetDataConnectorCollection and
 * GetEditorPolicy read the last loaded snapshot, and each connector's credential status comes from
 * its editor policy and whether the session belongs to a signed-in user.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.FSContracts;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// Shared connector repository provider.
    /// </summary>
    public sealed partial class ServerRepositoryProvider : RepositoryProviderBase
    {
        /// <summary>
        /// Taken from the last list response and reset to false when a forbidden response clears
        /// the cache.
        /// </summary>
        bool _isWritePasswordRequired;
        bool _isDisposed;
        readonly ServerSpaceIdentifier _spaceIdentifier;
        /// <summary>
        /// True only after a load through a non-null, non-anonymous session; it is passed as
        /// isAdministrator when credential statuses are built.
        /// </summary>
        bool _userCanManageConnectors;
        /// <summary>
        /// ExecutionAndPublication makes the factory run once even when loads and callers of
        /// GetMutableStateProvider race for the first value.
        /// </summary>
        readonly Lazy<MutableStateProviderBase> _mutableStateProvider;
        readonly IServerConnectionProvider _connectionProvider;
        readonly IDataConnectorBaseSerializer _serializer = new DataConnectorBaseSerializer();
        /// <summary>
        /// Replaced wholesale under the write lock rather than edited in place, so a reader holding
        /// the read lock sees one whole snapshot.
        /// </summary>
        List<DataConnectorBase> _dataConnectors = new List<DataConnectorBase>();
        /// <summary>
        /// Holds entries only for connectors whose list response carried an editor policy; a
        /// missing entry is read as a null policy.
        /// </summary>
        Dictionary<Guid, ConnectorEditorPolicy> _editorPolicies = new Dictionary<Guid, ConnectorEditorPolicy>();
        readonly ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// The third argument receives the connection's space name, and the operation gets no
        /// token, so callers capture their own in the closure.
        /// </summary>
        delegate Task<FSharpResult<TResult, Exception>> ApiOperation<TResult>(IExtendedMorphServerApiClient client, ApiSession session, string endpoint);

        public ServerRepositoryProvider(ServerSpaceIdentifier spaceIdentifier, IServerConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
            _spaceIdentifier = spaceIdentifier;
            _mutableStateProvider = new Lazy<MutableStateProviderBase>(
                () => MorphServerMutableStateProvider.UsingConnectionProvider(_connectionProvider, _spaceIdentifier),
                LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <inheritdoc/>
        public override MutableStateProviderBase GetMutableStateProvider()
        {
            return _mutableStateProvider.Value;
        }

        /// <inheritdoc/>
        public override bool IsWritePasswordRequired => _isWritePasswordRequired;

        /// <summary>
        /// Opens or reuses the space's connection, runs the operation, converts a forbidden error
        /// into RepositoryProviderException and throws any error, so callers see either the ok
        /// value or an exception.
        /// </summary>
        async Task<TResult> RequestApiCallAsync<TResult>(ApiOperation<TResult> requestFunction, CancellationToken cancellationToken)
        {
            // The repository lives in its space: the provider keeps one connection per space (it is pooled, not disposed here).
            IServerConnection connection = await _connectionProvider.GetOrOpenConnectionAsync(_spaceIdentifier, cancellationToken);
            {
                var response = await requestFunction(connection.ApiClient, connection.ApiSession, connection.SpaceName);
                var result = response.Either(
                    x => FSharpResult<TResult, Exception>.NewOk(x),
                    ex => FSharpResult<TResult, Exception>.NewError(TransformKnownException(ex)));
                if (!result.IsOk) throw result.ErrorValue;
                return result.ResultValue;
            }
        }

        /// <summary>
        /// Only forbidden errors are replaced; every other exception is returned as the same
        /// object.
        /// </summary>
        Exception TransformKnownException(Exception exc)
        {
            if (exc is MorphApiForbiddenException accessDenied)
            {
                return new RepositoryProviderException(accessDenied.Message);
            }
            return exc;
        }

        /// <summary>
        /// A null list gives an empty result, and names that do not parse are skipped; matching
        /// ignores case, and duplicates are kept.
        /// </summary>
        List<RepositoryAccessPermission> ParseEffectivePermissions(List<string>? names)
        {
            var result = new List<RepositoryAccessPermission>();
            if (names == null) return result;
            foreach (var name in names)
            {
                if (Enum.TryParse<RepositoryAccessPermission>(name, ignoreCase: true, out var permission))
                {
                    result.Add(permission);
                }
            }
            return result;
        }

        /// <summary>
        /// Synchronously updates one connector through the V6 API and returns the updated connector.
        /// </summary>
        public DataConnectorBase UpdateConnectorV6(
            DataConnectorBase dataConnector,
            string? sharedSaveToken,
            string? capsuleSaveToken,
            CancellationToken cancellationToken)
        {
            // Checks first, so an already-cancelled token starts no background work.
            cancellationToken.ThrowIfCancellationRequested();
            // Running the async update on the thread pool keeps its continuations off the caller's
            // synchronization context, so blocking on it below does not wait on the thread it
            // needs.
            var task = Task.Run(() => UpdateConnectorV6Async(dataConnector, sharedSaveToken, capsuleSaveToken, cancellationToken));
            // Cancellation here only stops the wait with OperationCanceledException while the
            // background update goes on; a failed update surfaces as AggregateException.
            task.Wait(cancellationToken);
            return task.Result;
        }

        /// <inheritdoc/>
        public override Task ChangeRepositoryPasswordAsync(string? oldPassword, string? newPassword, CancellationToken cancellationToken)
        {
            // Throws synchronously instead of returning a faulted task.
            throw new NotSupportedException("Shared Repository does not support password change.");
        }

        /// <inheritdoc/>
        public override Task<bool> IsPasswordValidAsync(string? password, CancellationToken cancellationToken)
        {
            // A null or empty password becomes an empty hash, so a repository without a password
            // is checked against the empty string.
            var hash = string.IsNullOrEmpty(password)
                ? string.Empty
                : CalculatePasswordHash(password);
            return IsPasswordHashValidAsync(hash, cancellationToken);
        }

        /// <inheritdoc/>
        public override DataConnectorCollection GetDataConnectorCollection()
        {
            _rwLock.EnterReadLock();
            try
            {
                // GetCredentialStatus reads _editorPolicies and _userCanManageConnectors without
                // its own lock, so it depends on the read lock held here.
                var credentialStatuses = _dataConnectors.ToDictionary(
                    connector => connector.Id,
                    GetCredentialStatus);
                return new DataConnectorCollection(_dataConnectors, credentialStatuses);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Any scope other than per-user gives a shared status; only per-user connectors look at
        /// the capsule status.
        /// </summary>
        static RuntimeConnectorCredentialStatus GetRuntimeCredentialStatus(
            DataConnectorBase connector,
            ConnectorEditorPolicy? policy,
            bool isAdministrator)
        {
            // string.Equals returns false for a null, so a null policy or scope ends here as
            // shared. The scope compare ignores case, while the capsule-status switch below is
            // case-sensitive.
            if (!string.Equals(policy?.CredentialScope, ConnectorEditorPolicy.CredentialScopes.PerUser, StringComparison.OrdinalIgnoreCase))
            {
                return RuntimeConnectorCredentialStatus.Shared(connector);
            }

            // A capsule status outside the three known values (NotApplicable), including a null policy that
            // reaches here, maps to Unknown. A user who must authorize is told apart from an anonymous
            // session, which has no user to authorize (as a job's scope has none).
            var availability = policy?.CapsuleStatus switch
            {
                ConnectorEditorPolicy.CapsuleStatuses.Resolved => RuntimeConnectorCredentialAvailability.UserCredentialResolved,
                ConnectorEditorPolicy.CapsuleStatuses.Stale => RuntimeConnectorCredentialAvailability.Stale,
                ConnectorEditorPolicy.CapsuleStatuses.AuthorizationRequired when isAdministrator => RuntimeConnectorCredentialAvailability.NotAuthorized,
                ConnectorEditorPolicy.CapsuleStatuses.AuthorizationRequired => RuntimeConnectorCredentialAvailability.NotAvailableForJobScope,
                _ => RuntimeConnectorCredentialAvailability.Unknown
            };

            // Example: a per-user connector whose status is AuthorizationRequired gives
            // NotAuthorized for a signed-in user and NotAvailableForJobScope for an anonymous
            // session.
            return new RuntimeConnectorCredentialStatus
            {
                ConnectorId = connector.Id,
                ConnectorName = connector.Name,
                Availability = availability
            };
        }

        /// <inheritdoc/>
        protected override async Task LoadDataConnetorCollectionAsync(string? readPassword, CancellationToken cancellationToken)
        {
            // The int result is only a placeholder; the load works through the state it swaps in.
            var activationResult = await RequestApiCallAsync(async (client, session, endpoint) =>
            {
                var result = await client.SharedConnectorsGetListV6Async(session, endpoint, cancellationToken);

                async Task<FSharpResult<int, Exception>> activationIfSucceeded(SharedConnectorsGetListV6Response response)
                {
                    // Initialization awaits, and ReaderWriterLockSlim is bound to the thread that
                    // took it, so this work runs before the write lock is entered.
                    var initializedItems = new List<DataConnectorBase>();
                    foreach (var sharedConnector in response.Items)
                    {
                        var initializedItem = RepositoryProviderHelper.ToDataConnector(sharedConnector.SharedConnector, _serializer);
                        // Once the list has arrived, initialization ignores the caller's
                        // cancellation.
                        await initializedItem.InitializeMutableStateAsync(_mutableStateProvider.Value, CancellationToken.None);
                        initializedItems.Add(initializedItem);
                    }
                    // Both loops walk response.Items in the same order, so this index pairs each
                    // item with its initialized connector.
                    var itemIndex = 0;
                    _rwLock.EnterWriteLock();
                    try
                    {
                        _isWritePasswordRequired = response.IsWritePasswordRequired;
                        _userEffectivePermissions = ParseEffectivePermissions(response.UserEffectivePermissions);
                        // New collections are filled and then assigned, so readers never see a
                        // half-built list.
                        var dataConnectors = new List<DataConnectorBase>();
                        var editorPolicies = new Dictionary<Guid, ConnectorEditorPolicy>();
                        foreach (var sharedConnector in response.Items)
                        {
                            var connector = sharedConnector.SharedConnector;
                            // Mutable state was initialized before the lock was taken.
                            var item = initializedItems[itemIndex++];
                            dataConnectors.Add(item);
                            if (sharedConnector.EditorPolicy != null)
                            {
                                // A later item with the same Id overwrites an earlier policy.
                                editorPolicies[connector.Id] = sharedConnector.EditorPolicy;
                            }
                        }
                        _dataConnectors = dataConnectors;
                        _editorPolicies = editorPolicies;
                        _userCanManageConnectors = session != null && !session.IsAnonymous;
                    }
                    finally
                    {
                        _rwLock.ExitWriteLock();
                    }
                    return FSharpResult<int, Exception>.NewOk(0);
                }

                // Success runs the swap above; a failure goes to the error branch, and
                // RequestApiCallAsync then throws it.
                return await result.Either(
                    activationIfSucceeded,
                    ex =>
                    {
                        // Wipe data connectors on password failure
                        if (ex is MorphApiForbiddenException)
                        {
                            // Clearing stops contents loaded under earlier access from being
                            // served after access is denied; the error is still returned.
                            ActivateAllDataConnectors();
                        }

                        return Task.FromResult(FSharpResult<int, Exception>.NewError(ex));
                    });
            }, cancellationToken);
        }

        /// <summary>
        /// Gets shared server policy for one connector from the last connector list response.
        /// </summary>
        public ConnectorEditorPolicy? GetEditorPolicy(Guid connectorId)
        {
            _rwLock.EnterReadLock();
            try
            {
                // Returns null when the last response had no policy for this Id or nothing has
                // been loaded.
                return _editorPolicies.GetValueOrDefault(connectorId);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Puts every cached field back to its empty or false value under the write lock.
        /// </summary>
        void ActivateAllDataConnectors()
        {
            _rwLock.EnterWriteLock();
            try
            {
                _dataConnectors = new List<DataConnectorBase>();
                _editorPolicies = new Dictionary<Guid, ConnectorEditorPolicy>();
                _isWritePasswordRequired = false;
                _userEffectivePermissions = new List<RepositoryAccessPermission>();
                _userCanManageConnectors = false;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls return early, so the lock is disposed once.
            if (_isDisposed)
            {
                return;
            }
            if (disposing)
            {
                // After this, any lock call throws ObjectDisposedException, so no read or load may
                // run after disposal.
                _rwLock.Dispose();
            }
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Takes no lock; its caller must hold at least the read lock.
        /// </summary>
        RuntimeConnectorCredentialStatus GetCredentialStatus(DataConnectorBase dataConnector)
        {
            // A connector with no policy leaves policy null, which gives a shared status.
            _editorPolicies.TryGetValue(dataConnector.Id, out var policy);
            return GetRuntimeCredentialStatus(dataConnector, policy, _userCanManageConnectors);
        }
    }
}
