/*
 * Hands out authenticated connections to server spaces, reusing cached ones and opening new ones
 * on demand. Each request first runs a per-space initialization, which waits for the server to be
 * ready and runs the auto sign-in migration. It then looks in one of three places: the override
 * pool, keyed by space plus override discriminator; the single personal connection built from the
 * persisted session; or the legacy pool, keyed by the space's canonical string. On a miss it takes
 * the pool lock, checks again, opens a session by override, legacy or normal authentication, and
 * stores the result. Replaced or dead connections are timestamped and disposed only later, during
 * a pool miss once their lifetime has passed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Network;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Client;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>
    /// Connections live in three places: the personal connection field, _pooledConnections for
    /// non-override connections, and _overriddenConnections; a fourth map tracks invalidated
    /// connections until they are disposed.
    /// </summary>
    public class ServerConnectionProvider : IServerConnectionProvider, IDisposable
    {
        private readonly IPersistentSessionRepository _sessionRepository;
        private readonly IPersistentAuthenticator _authenticator;
        private readonly IAutoSignInMigrator _autoSignInMigrator;
        
        /// <summary>
        /// The one connection built from the repository's persisted session; it is read and
        /// replaced only while _personalConnectionLock is held.
        /// </summary>
        private ServerConnection? _personalConnection;
        /// <summary>
        /// Serializes the slow path of GetOrOpenConnectionInternalAsync, so two callers that miss
        /// the cache at the same time cannot both open and store a connection.
        /// </summary>
        private readonly SemaphoreSlim _poolLock = new(1, 1);
        
        /// <summary>
        /// Keyed by ToCanonicalString(); filled by AddConnectionToPool with non-override
        /// connections whose IsPersistent() is false, which is how legacy connections are found
        /// again.
        /// </summary>
        private readonly ConcurrentDictionary<string, ServerConnection> _pooledConnections = new();
        
        /// <summary>
        /// Keyed by canonical space string plus "|" plus the override's discriminator, so one space
        /// used with two different override identities gets two separate entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, ServerConnection> _overriddenConnections = new();
        
        /// <summary>
        /// Maps each invalidated connection to the time it was invalidated; being in the map is
        /// enough for ValidatePooledConnectionAsync to reject it, and
        /// RemoveExpiredInvalidConnections disposes entries older than _invalidConnectionLifetime.
        /// </summary>
        private readonly ConcurrentDictionary<ServerConnection, DateTime> _invalidatedConnections = new();
        /// <summary>
        /// A pooled connection idle longer than this is pinged with GetSpacesListAsync before it is
        /// handed out again.
        /// </summary>
        private readonly TimeSpan _connectionCheckInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Invalidated connections stay undisposed for at least this long; one invalidated at time
        /// t is disposed by the first pool miss that occurs after t plus 60 seconds.
        /// </summary>
        private readonly TimeSpan _invalidConnectionLifetime = TimeSpan.FromMinutes(1);
        
        private readonly SemaphoreSlim _personalConnectionLock = new(1, 1);
        
        /// <summary>
        /// Only the most recently initialized space is remembered, so alternating requests between
        /// two spaces repeat the initialization on every switch.
        /// </summary>
        private ServerSpaceIdentifier _initializedSpace = ServerSpaceIdentifier.None;
        private readonly SemaphoreSlim _initializationLock = new(1, 1);

        public ServerConnectionProvider(IPersistentSessionRepository sessionRepository, IPersistentAuthenticator authenticator, IAutoSignInMigrationRepository migrationRepository)
        {
            _sessionRepository = sessionRepository ?? throw new ArgumentNullException("sessionRepository");
            _authenticator = authenticator ?? throw new ArgumentNullException("authenticator");
            // The migrator gets a reference back to this provider, and its Migrate step runs
            // inside InitConnectionAsync.
            _autoSignInMigrator = new AutoSignInMigrator(this, sessionRepository, migrationRepository);
        }

        /// <summary>
        /// The None check happens once, here; the returned factory defers each connection request
        /// to GetOrOpenConnectionAsync, so initialization and pooling apply on every call through
        /// it.
        /// </summary>
        public ServerSpaceConnectionFactory GetFactory(ServerSpaceIdentifier spaceIdentifier)
        {
            if (spaceIdentifier.IsNone)
            {
                throw new Exception("Can't initialize ServerConnectionFactory with no space");
            }
            return new ServerSpaceConnectionFactory(async token => await GetOrOpenConnectionAsync(spaceIdentifier, token));
        }

        /// <summary>
        /// Uses a throwaway client that is disposed on return; a missing provider list or item list
        /// yields an empty provider list instead of null.
        /// </summary>
        public async Task<ServerInfo> GetServerInfoAsync(ServerIdentifier serverId, CancellationToken token)
        {
            using var apiClient = CreateStandaloneClient(serverId);
            
            var serverStatus = await apiClient.GetServerStatusAsync(token);
            var authProvidersList = await apiClient.GetAuthProvidersList(token);

            return new ServerInfo
            {
                ServerId = serverId,
                ServerStatus = serverStatus,
                AuthProviders = authProvidersList?.Items?.ToList() ?? new List<IdentityProviderBase>()
            };
        }

        /// <summary>
        /// Reports who the given session belongs to; when no session is passed, an anonymous
        /// session is opened only if the server lists an anonymous provider.
        /// </summary>
        public async Task<ServerSessionInfo> GetSessionInfoAsync(ApiSession? session, ServerIdentifier serverIdentifier, CancellationToken token)
        {
            using var apiClient = CreateStandaloneClient(serverIdentifier);
            var authProviders = await apiClient.GetAuthProvidersList(token);
            // If session is null and no AnonymousIdP is listed, session stays null, and the result
            // carries no user name and IsRealUser false.
            if (session == null && authProviders.Items.Any(a => a is AnonymousIdP))
            {
                // No session provided, but the server supports anonymous access: open an anonymous session.
                Loggers.Network.Verbose("Server has no anonymous provider. Trying to open an anonymous session..", serverIdentifier);
                var anonymousSession = await apiClient.OpenAnonymousSessionAsync(token);
                session = anonymousSession;
            }

            AuthenticatedUser? authenticatedUser = null;
            if (session != null)
            {
                authenticatedUser = await apiClient.GetCurrentAuthenticatedUserAsync(session, token);
            }
            else
            {
                Loggers.Network.Verbose("Session was not initialized. No authenticated user", serverIdentifier);
            }

            // Compute user name
            string? userName = authenticatedUser switch
            {
                null => null,
                AnonumousAuthenticatedUser => null,
                LegacyAuthenticatedUser legacyUser => $"Space: {legacyUser.SpaceName}",
                RealAuthenticatedUser realUser => realUser.UserName,
                _ => throw new ArgumentOutOfRangeException(nameof(authenticatedUser))
            };
            // The invalid-session flag can only be true when the server actually returned a user.
            var isInvalidSession = authenticatedUser != null && authenticatedUser.HasInvalidSession();
            if (isInvalidSession)
            {
                Loggers.Network.Verbose("Session is invalid on server side", serverIdentifier);
            }

            return new ServerSessionInfo
            {
                Providers = authProviders?.Items?.ToList(),
                UserName = userName,
                IsRealUser = authenticatedUser is RealAuthenticatedUser,
                IsWrongSession = isInvalidSession
            };
        }

        public Task<IServerConnection?> GetOrOpenConnectionAsync(ServerSpaceIdentifier spaceIdentifier, CancellationToken token)
        {
            return GetOrOpenConnectionInternalAsync(spaceIdentifier, null, token);
        }
        
        public Task<IServerConnection?> GetOrOpenConnectionAsync(ConnectorConnectionSpec spec, CancellationToken token)
        {
            // Null is rejected before the spec's space and override are read.
            ArgumentNullException.ThrowIfNull(spec);
            return GetOrOpenConnectionInternalAsync(spec.SpaceIdentifier, spec.AuthOverride, token);
        }
        
        /// <summary>
        /// Double-checked lookup: a lock-free search first, then the same search again under
        /// _poolLock before anything is opened.
        /// </summary>
        private async Task<IServerConnection?> GetOrOpenConnectionInternalAsync(ServerSpaceIdentifier spaceIdentifier, ConnectorAuthOverride? authOverride, CancellationToken token)
        {
            if (spaceIdentifier.IsNone)
            {
                throw new Exception("Can't get or create with no space");
            }

            // Runs before any lookup, so the readiness wait and the migration for this space
            // finish before a persisted session is read from the repository.
            await InitConnectionAsync(spaceIdentifier, token);

            // Find an existing one
            var connection = await FindPooledConnection(spaceIdentifier, authOverride, token);
            // If we have it, return it
            if (connection != null)
            {
                return WrapPerSpaceConnectionIfNecessary(connection, spaceIdentifier);
            }

            // The wait observes the token, so a cancelled caller throws here without holding the
            // lock.
            await _poolLock.WaitAsync(token);
            try
            {
                // Expired invalidated connections are cleaned up only here, on a cache miss while
                // the lock is held.
                RemoveExpiredInvalidConnections();
                
                // The client is created before the second lookup; it is disposed if that lookup
                // succeeds or opening fails, and otherwise it belongs to the new ServerConnection.
                var apiClient = CreateStandaloneClient(spaceIdentifier.GetServerIdentity());
                
                // Another caller may have opened a connection in the meantime
                connection = await FindPooledConnection(spaceIdentifier, authOverride, token);
                if (connection != null)
                {
                    apiClient.Dispose();
                    return WrapPerSpaceConnectionIfNecessary(connection, spaceIdentifier);
                }
                
                // No connection found at all. Create a new one and add it to the pool
                ServerConnection newConnection;
                try
                {
                    // Failure here disposes the unused client and rethrows, and the outer catch
                    // logs it before the finally releases the lock.
                    newConnection = await OpenNewConnection(apiClient, spaceIdentifier, authOverride, token);
                }
                catch
                {
                    apiClient.Dispose();
                    throw;
                }
                // The connection returned may be the one just opened without being stored in a
                // dictionary (see AddConnectionToPool's persistent branch).
                var pooledConnection = await AddConnectionToPool(spaceIdentifier, newConnection, authOverride, token);
                return WrapPerSpaceConnectionIfNecessary(pooledConnection, spaceIdentifier);
            }
            catch (Exception ex)
            {
                // Logs and rethrows; the finally below releases the lock on every path, including
                // the early returns inside the try.
                Loggers.Network.Error(ex, "Could not get or open connection to {ServerUrl} ({Space})", spaceIdentifier.ServerUrl, spaceIdentifier.Space);
                throw;
            }
            finally
            {
                _poolLock.Release();
            }
        }

        /// <summary>
        /// Three outcomes: override connections replace any entry under their override key;
        /// persistent connections have their session written to the repository and are returned
        /// without being stored in a dictionary; all others replace the entry under the canonical
        /// space key.
        /// </summary>
        private async Task<ServerConnection> AddConnectionToPool(ServerSpaceIdentifier spaceIdentifier, ServerConnection connection, ConnectorAuthOverride? authOverride, CancellationToken token)
        {
            if (authOverride != null)
            {
                Loggers.Network.Verbose("Adding overridden connection to pool: {Connection}", connection);
                var authOverridePoolKey = GetConnectionKeyWithAuthOverride(spaceIdentifier, authOverride);
                // A replaced entry is invalidated rather than disposed, so code still holding it
                // keeps a usable object until the invalid lifetime passes.
                return _overriddenConnections.AddOrUpdate(authOverridePoolKey, connection, (_, existing) =>
                {
                    InvalidateConnection(existing);
                    return connection;
                });
            }

            // If it's a persistent connection, we should persist its session
            if (connection.IsPersistent())
            {
                Loggers.Network.Verbose("Persisting new session: {Connection}", connection);
                // FindPooledConnection reads this persisted session for non-legacy lookups without
                // override and builds the personal connection from it.
                await _sessionRepository.PersistSessionAsync(connection.ApiSession, spaceIdentifier.GetServerIdentity(), token);
                return connection;
            }
            
            Loggers.Network.Verbose("Anonymous session persistence ignored: Connection {Connection}", connection);
            return _pooledConnections.AddOrUpdate(spaceIdentifier.ToCanonicalString(), connection, (_, existing) =>
            {
                InvalidateConnection(existing);
                return connection;
            });
        }

        /// <summary>
        /// For a canonical string "S" and discriminator "d" the key is "S|d".
        /// </summary>
        private static string GetConnectionKeyWithAuthOverride(ServerSpaceIdentifier spaceIdentifier, ConnectorAuthOverride authOverride)
        {
            return spaceIdentifier.ToCanonicalString() + "|" + authOverride.PoolKeyDiscriminator;
        }

        /// <summary>
        /// Each call builds a new client that the caller must dispose; certificate validation is
        /// set up from the identifier's allowed fingerprint.
        /// </summary>
        public IExtendedMorphServerApiClient CreateStandaloneClient(ServerIdentifier spaceIdentifier)
            => new ExtendedMorphServerApiClient(new ClientConfiguration
            {
                ApiUri = NetworkUtil.CreateUriFromHost(spaceIdentifier.ServerUrl)!,
                ServerCertificateCustomValidationCallback = SslManager.CreateCertificateValidationCallbackForSdk(spaceIdentifier.AllowedIncorrectCertificateFingerprint)
            });

        /// <summary>
        /// Space names are compared ignoring case: a connection opened for "Main" requested as
        /// "main" is returned as is, while a request for "Other" gets an adapter over the same
        /// connection.
        /// </summary>
        private static IServerConnection WrapPerSpaceConnectionIfNecessary(ServerConnection connection, ServerSpaceIdentifier spaceIdentifier)
        {
            // Wrap connection to change space for the current thread
            return !string.Equals(connection.SpaceName, spaceIdentifier.Space, StringComparison.OrdinalIgnoreCase) 
                ? new ServerConnectionAdapter(connection, spaceIdentifier.Space) 
                : connection;
        }

        /// <summary>
        /// Waits for readiness and then authenticates with the explicit credentials; the client is
        /// disposed on return while the session is handed to the caller.
        /// </summary>
        public async Task<ApiSession> OpenSession(ServerIdentifier serverId, ServerCredentialsContainer credentials, CancellationToken token)
        {
            Loggers.Network.Verbose("Opening session for {ServerId}", serverId);
            using var apiClient = CreateStandaloneClient(serverId);
            await WaitUntilServerReadyAsync(apiClient, token);
            return await _authenticator.OpenSession(apiClient, credentials, serverId, token);
        }

        /// <summary>
        /// Order of choice: an auth override wins, then a legacy mode other than None, and
        /// otherwise normal authentication against the server's identity.
        /// </summary>
        private async Task<ServerConnection> OpenNewConnection(IExtendedMorphServerApiClient apiClient, ServerSpaceIdentifier spaceIdentifier, ConnectorAuthOverride? authOverride, CancellationToken token)
        {
            if (authOverride != null)
            {
                Loggers.Network.Verbose("Trying to override session for space {SpaceName}, user {User}", spaceIdentifier.Space, authOverride.Username);
                return await TryOpenNewSessionConnectionWithAuthOverride(apiClient, spaceIdentifier, authOverride, token);
            }

            if (spaceIdentifier.LegacyAuthMode != LegacyAuthMode.None)
            {
                Loggers.Network.Verbose("Trying to open a new legacy connection for space {SpaceName}", spaceIdentifier.Space);
                return await TryOpenNewLegacyConnectionAsync(apiClient, spaceIdentifier, token);
            }
                
            Loggers.Network.Verbose("Trying to open a new connection for space {SpaceName}", spaceIdentifier.Space);

            var session = await _authenticator.OpenSession(apiClient, spaceIdentifier.GetServerIdentity(), token);

            // Both space lookups fall back instead of failing: the first to the requested space,
            // the second to an empty permission list.
            var spaceNames = await GetSpacesByApiKnowAsync(apiClient, token, spaceIdentifier, session);
            var spacesPermissions = await GetSpacesNamesByEnumerationAsync(apiClient, spaceIdentifier, session, token);
            // Connections opened by normal authentication are built with the final flag set to
            // true, unlike the legacy path.
            var connection = new ServerConnection(apiClient, session, spaceNames, spacesPermissions, spaceIdentifier.Space, true);

            return connection;
        }

        /// <summary>
        /// Only HubUser overrides are supported; it needs an InternalIdP in the server's provider
        /// list and signs in with the override's username and password.
        /// </summary>
        private async Task<ServerConnection> TryOpenNewSessionConnectionWithAuthOverride(IExtendedMorphServerApiClient apiClient, ServerSpaceIdentifier spaceIdentifier, ConnectorAuthOverride authOverride, CancellationToken token)
        {
            var authProvidersList = await apiClient.GetAuthProvidersList(token);
            ApiSession? session;
            switch (authOverride.Type)
            {
                case ConnectorAuthOverrideType.HubUser:
                    var internalIdp = authProvidersList.Items.OfType<InternalIdP>().FirstOrDefault() ?? 
                                      throw new InvalidOperationException("Can't find Internal Identity Provider. Overridden authentication is impossible");
                    session = await apiClient.OpenSessionAsync(internalIdp, authOverride.Username, authOverride.Password, token);
                    break;
                default:
                    throw new InvalidOperationException($"Unknown authentication override type: {authOverride.Type}");
                        
            }
            
            var spaceNames = await GetSpacesByApiKnowAsync(apiClient, token, spaceIdentifier, session);
            var spacesPermissions = await GetSpacesNamesByEnumerationAsync(apiClient, spaceIdentifier, session, token);
            return new ServerConnection(apiClient, session, spaceNames, spacesPermissions, spaceIdentifier.Space, true);
        }

        /// <summary>
        /// A forbidden response falls back to a one-item list holding the requested space; a null
        /// list or item list becomes an empty list; any other exception propagates.
        /// </summary>
        private async static Task<List<string>> GetSpacesByApiKnowAsync(IExtendedMorphServerApiClient apiClient, CancellationToken token, ServerSpaceIdentifier spaceIdentifier, ApiSession? session)
        {
            try
            {
                var spacesEnumerationList = await apiClient.GetSpacesAccessibleListAsync(session, token);
                return spacesEnumerationList?.Items?.Select(a => a.SpaceName).ToList() ?? new List<string>();
            }
            catch (MorphApiForbiddenException fex) 
            {
                Loggers.Network.Debug(fex, "Server doesn't support GetSpacesAccessibleListAsync api call. Default localhost space will be used");
                return new List<string>{spaceIdentifier.Space}; // legacy api do not support getting the list of visible spaces
            }
        }

        /// <summary>
        /// Every exception is swallowed and an empty permission list is returned, so a missing
        /// permission call never stops a connection from opening.
        /// </summary>
        private static async Task<IReadOnlyList<UserSpacePermission>> GetSpacesNamesByEnumerationAsync(IExtendedMorphServerApiClient apiClient, ServerSpaceIdentifier spaceIdentifier, ApiSession? session, CancellationToken token)
        {
            try
            {
                var spaceStatus = await apiClient.GetSpaceStatusAsync(session, spaceIdentifier.Space, token);
                var permissions = spaceStatus.UserPermissions ?? new List<UserSpacePermission>();
                
                return permissions;
            }
            catch
            {
                return new List<UserSpacePermission>(); // Some servers do not support this call
            }
        }

        /// <summary>
        /// AnonymousOrSeamless sends only the space name; any other legacy mode also sends
        /// LegacyPassword.
        /// </summary>
        private async Task<ServerConnection> TryOpenNewLegacyConnectionAsync(IExtendedMorphServerApiClient apiClient, ServerSpaceIdentifier spaceIdentifier, CancellationToken token)
        {
            var request = spaceIdentifier.LegacyAuthMode == LegacyAuthMode.AnonymousOrSeamless
                ? new OpenLegacySessionRequest
                {
                    SpaceName = spaceIdentifier.Space
                }
                : new OpenLegacySessionRequest
                {
                    SpaceName = spaceIdentifier.Space,
                    Password = spaceIdentifier.LegacyPassword
                };
            
            var session = await apiClient.OpenLegacySessionAsync(request, token);
            
            // Unlike GetSpacesNamesByEnumerationAsync, this status call is not guarded, so its
            // failure makes opening the legacy connection fail.
            var spaceEnumeration = await apiClient.GetSpaceStatusAsync(session, spaceIdentifier.Space, token);
            var spaceNames = await GetSpacesByApiKnowAsync(apiClient, token, spaceIdentifier, session);
            
            // The final flag is false here, so AddConnectionToPool stores the connection in
            // _pooledConnections under the canonical space key.
            return new ServerConnection(apiClient, session, spaceNames, spaceEnumeration.UserPermissions ?? new(), spaceIdentifier.Space, false);
        }

        /// <summary>
        /// Lookup order: the override pool if an override is given, the personal connection for
        /// non-legacy spaces, and otherwise the legacy pool; null means the caller must open a new
        /// connection.
        /// </summary>
        private async Task<ServerConnection?> FindPooledConnection(ServerSpaceIdentifier spaceIdentifier, ConnectorAuthOverride? authOverride, CancellationToken token)
        {
            if (spaceIdentifier.IsNone)
            {
                return null;
            }

            if (authOverride != null)
            {
                var key = GetConnectionKeyWithAuthOverride(spaceIdentifier, authOverride);
                if (!_overriddenConnections.TryGetValue(key, out var overriden))
                {
                    return null;
                }

                return await ValidatePooledConnectionAsync(overriden, token);
            }

            // No auth override. Go through personal connection.
            if (spaceIdentifier.LegacyAuthMode == LegacyAuthMode.None)
            {
                // The persisted session is read on every non-legacy lookup; with no persisted
                // session GetPersonalConnectionAsync returns null and the slow path opens one.
                var session = await _sessionRepository.GetCurrentPersistedSession(spaceIdentifier.GetServerIdentity(), token);
                return await GetPersonalConnectionAsync(spaceIdentifier, session, token);
            }
            
            // Trying pooled legacy connection
            if (!_pooledConnections.TryGetValue(spaceIdentifier.ToCanonicalString(), out var pooled))
            {
                return null;
            }
                
            return await ValidatePooledConnectionAsync(pooled, token);
        }

        /// <summary>
        /// Rejects connections that are already invalidated, invalidates dead ones, and pings idle
        /// ones; a connection used at 12:00:00 and requested at 12:00:30 is returned without a
        /// ping, while at 12:01:05 it is pinged first.
        /// </summary>
        private async Task<ServerConnection?> ValidatePooledConnectionAsync(ServerConnection connection, CancellationToken token)
        {
            if (IsInvalidated(connection))
            {
                return null;
            }

            if (!connection.IsAlive)
            {
                await InvalidateConnection(connection);
                return null;
            }

            // Check the connection against the server if it wasn't used for a while
            if (connection.GetLastActivity() + _connectionCheckInterval < DateTime.UtcNow)
            {
                try
                {
                    await connection.ApiClient.GetSpacesListAsync(token);
                }
                catch (Exception ex)
                {
                    await InvalidateConnection(connection);
                    Loggers.Network.Error(ex, "Connection check failed: {Connection}", connection);
                    return null;
                }
            }

            // Refreshing the activity time restarts the idle interval, so busy connections are not
            // pinged.
            connection.Touch();
            return connection;
        }

        /// <summary>
        /// Reuses the current personal connection when it is alive and has the same session
        /// identifier; otherwise it builds a new one on a fresh client, opening a new session if
        /// the server reports the given one as invalid.
        /// </summary>
        private async Task<ServerConnection?> GetPersonalConnectionAsync(ServerSpaceIdentifier spaceIdentifier, ApiSession? session, CancellationToken token)
        {
            if (session == null)
            {
                return null;
            }

            await _personalConnectionLock.WaitAsync(token);
            try
            {
                // If we have a personal connection already with the same session, we should reuse it
                if (_personalConnection is { IsAlive: true } && _personalConnection.ApiSession?.LocalIdentifier == session.LocalIdentifier)
                {
                    return _personalConnection;
                }

                var isNewSession = false;
                Loggers.Network.Verbose("Opening personal connection for session {Session}", session);
                var apiClient = CreateStandaloneClient(spaceIdentifier.GetServerIdentity());
                await WaitUntilServerReadyAsync(apiClient, token);

                // A null user leaves the given session in place, and the connection is built on
                // it.
                var authenticatedUser = await apiClient.GetCurrentAuthenticatedUserAsync(session, token);
                if (authenticatedUser != null && authenticatedUser.HasInvalidSession())
                {
                    Loggers.Network.Debug("Session {Session} is invalid for {Space}. Opening a new session", session, spaceIdentifier);
                    try
                    {
                        // If re-authentication fails, the error is logged and thrown, so no
                        // connection is built on the old, invalid session.
                        session = await _authenticator.OpenSession(apiClient, spaceIdentifier.GetServerIdentity(), token);
                        isNewSession = true;
                        Loggers.Network.Debug("Opened new session {Session} for {Space}", session, spaceIdentifier);
                    }
                    catch (Exception ex)
                    {
                        Loggers.Network.Warning(ex, "Could not open a new session instead of {Session} for {Space}", session, spaceIdentifier);
                        apiClient.Dispose();
                        throw;
                    }
                }

                var spaceNames = await GetSpacesByApiKnowAsync(apiClient, token, spaceIdentifier, session);
                var spacesPermissions = await GetSpacesNamesByEnumerationAsync(apiClient, spaceIdentifier, session, token);
                var connection = new ServerConnection(apiClient, session, spaceNames, spacesPermissions, spaceIdentifier.Space, true);

                // Only a re-opened session is persisted, so the next lookup reads the new session
                // from the repository and its identifier matches this connection.
                if (isNewSession)
                {
                    Loggers.Network.Verbose("Persisting new personal connection {Connection}", connection);
                    await AddConnectionToPool(spaceIdentifier, connection, null, token);
                }

                // If we have an old personal connection, we should invalidate it
                if (_personalConnection != null)
                {
                    Loggers.Network.Verbose("Replacing personal connection with session {Session}", session);
                    await InvalidateConnection(_personalConnection);
                }

                _personalConnection = connection;
                return connection;
            }
            finally
            {
                _personalConnectionLock.Release();
            }
        }

        /// <summary>
        /// Polls the server status for up to 30 seconds: Working waits 500 ms and polls again, and
        /// Ready returns; e.g. Working at 0 s, Working at 0.5 s and Ready at about 1 s returns
        /// after three calls. When the time runs out, the exception reports the last status seen.
        /// </summary>
        private async Task WaitUntilServerReadyAsync(IExtendedMorphServerApiClient apiClient, CancellationToken token)
        {
            // Ping simply to init ProductVersion and ProtocolVersion
            var elapsedTimer = Stopwatch.StartNew();
            var serverStatus = new ServerStatus();
            while (elapsedTimer.Elapsed < TimeSpan.FromSeconds(30))
            {
                serverStatus = await apiClient.GetServerStatusAsync(token);
                if (serverStatus.StatusCode == ServerStatusCode.Working)
                {
                    await Task.Delay(500, token);
                    continue;
                }

                if (serverStatus.StatusCode == ServerStatusCode.Ready)
                {
                    return;
                }
            }

            throw new Exception($"Bad server response: {serverStatus.StatusCode}");
        }

        /// <summary>
        /// Double-checked: the first comparison skips the lock for an already initialized space,
        /// and the second stops a caller that waited on the lock from initializing twice.
        /// </summary>
        private async Task InitConnectionAsync(ServerSpaceIdentifier spaceIdentifier, CancellationToken token)
        {
            if (spaceIdentifier == _initializedSpace)
            {
                return;
            }

            await _initializationLock.WaitAsync(token);
            try
            {
                if (spaceIdentifier == _initializedSpace)
                {
                    return;
                }

                var serverIdentifier = spaceIdentifier.GetServerIdentity();
                using var apiClient = CreateStandaloneClient(serverIdentifier);
                // Init server-wide product and protocol version parameters
                await WaitUntilServerReadyAsync(apiClient, token);
                
                // Run auto sign in migration
                await _autoSignInMigrator.Migrate(serverIdentifier, token);
                
                // Set initialized
                _initializedSpace = spaceIdentifier;
            }
            finally
            {
                _initializationLock.Release();
            }
        }

        /// <summary>
        /// Non-ServerConnection values, null included, are ignored, and connections for which
        /// IsPersistent() is true are left alone; for the rest, invalidating again resets the
        /// timestamp and so pushes back disposal.
        /// </summary>
        public Task InvalidateConnection(IServerConnection? connection)
        {
            if (connection is not ServerConnection serverConnection)
            {
                return Task.CompletedTask;
            }
            
            if (serverConnection.IsPersistent())
            {
                Loggers.Network.Verbose("Anonymous connections are not to be invalidated: {Connection}", connection);
                return Task.CompletedTask;
            }
            
            // We don't actually remove the connection, but we invalidate it by setting its last usage time to now.
            _invalidatedConnections.AddOrUpdate(serverConnection, DateTime.UtcNow, static (_, _) => DateTime.UtcNow);
            
            Loggers.Network.Verbose("Invalidated connection {connection}", connection);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses only membership, so a connection is rejected from the moment it is invalidated,
        /// even before its lifetime has passed.
        /// </summary>
        private bool IsInvalidated(ServerConnection connection)
        {
            return _invalidatedConnections.ContainsKey(connection);
        }

        /// <summary>
        /// The expired entries are copied into a list before removal, so the dictionary is not
        /// changed while it is being enumerated; each removed connection is disposed right away.
        /// </summary>
        private void RemoveExpiredInvalidConnections()
        {
            // Remove all invalid connections that are not used for a while
            var now = DateTime.UtcNow;

            foreach (var invalidConnection in _invalidatedConnections.Where(a => a.Value + _invalidConnectionLifetime < now).Select(a => a.Key).ToList())
            {
                _invalidatedConnections.TryRemove(invalidConnection, out _);
                invalidConnection.Dispose();
            }            
        }

        /// <summary>
        /// Disposes the pool lock and every connection held in the legacy and override pools.
        /// </summary>
        public void Dispose()
        {
            _poolLock.Dispose();
            foreach (var validConnection in _pooledConnections.Values)
            {
                validConnection.Dispose();
            }

            foreach (var overriden in _overriddenConnections.Values)
            {
                overriden.Dispose();
            }
        }
    }
}
