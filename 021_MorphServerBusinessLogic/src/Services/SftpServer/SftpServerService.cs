/*
 * Runs an SFTP endpoint over the server's spaces. Each connecting user is signed in through the
 * sign-in service, then gets a per-session file system that mounts only the spaces that both have
 * an active SFTP feature and are allowed by the user's effective permissions. Start, enable and
 * disable are serialized on a one-slot semaphore and record their outcome in
 * _fileServerStartResult. That field must have a value exactly when the configuration says the
 * server is enabled, and GetFileServerIfEnabledAndStarted checks this pairing before handing out
 * the running server. Permission changes and space removal reach live sessions through remount and
 * unmount calls, and a user session whose root is left empty is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Rebex;
using Rebex.IO.FileSystem;
using Rebex.Net;
using Rebex.Net.Servers;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class SftpServerService : ISftpServerService, ISftpSpaceUnregisterCallback
    {
        /// <summary>
        /// Sets the library-wide license key. The constructor calls it on every construction, so it
        /// is set before StartServer creates any FileServer.
        /// </summary>
        public static void AssignLicenseKey()
        {
            Licensing.Key = "REBEX_LICENSE_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// One minute, in milliseconds. DisableServerAsync always uses this limit for StopServer,
        /// while StopServerIfStarted takes its limit from the caller.
        /// </summary>
        public const int DEFAULT_SERVER_STOP_TIMEOUT = 60000;

        private readonly ISpacesService _spacesService;
        private readonly ISftpServerConfigurationResolver _settingsResolver;
        private readonly ISftpServerHostKeyStore _hostKeysStore;
        private readonly IAgentFileSystemProviderFactory _agentFileSystemProviderFactory;
        private readonly IUserSignInService _userSignInService;
        private readonly ISftpServerFeatureResolver _featureResolver;
        private readonly IUserSessionService _userSessionService;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly IEventBusPipe<SftpServerService> _eventBusPipe;
        /// <summary>
        /// Null while the server is disabled. Otherwise Ok holding the running server, or Error
        /// holding the captured start exception. Only StartServerIfEnabled, EnableServerAsync and
        /// DisableServerAsync write it, each while holding _serverStartingSemaphore.
        /// </summary>
        private FSharpResult<FileServer, ExceptionDispatchInfo>? _fileServerStartResult;
        /// <summary>
        /// Initial and maximum count of 1, so it works as an async mutex over start, enable and
        /// disable. StopServerIfStarted, GetState and the session methods do not take it.
        /// </summary>
        private readonly SemaphoreSlim _serverStartingSemaphore = new SemaphoreSlim(1, 1);

        public SftpServerService(
            ISpacesService spacesService, 
            ISftpServerConfigurationResolver settingsResolver,
            ISftpServerHostKeyStore hostKeysStore,
            IAgentFileSystemProviderFactory agentFileSystemProviderFactory,
            IUserSignInService userSignInService,
            ISftpServerFeatureResolver featureResolver,
            IUserSessionService userSessionService,
            IInitiatorContextFactory initiatorContextFactory,
            IEventBusPipe<SftpServerService> eventBusPipe)
        {
            AssignLicenseKey();
            _spacesService = spacesService;
            _settingsResolver = settingsResolver;
            _hostKeysStore = hostKeysStore;
            _agentFileSystemProviderFactory = agentFileSystemProviderFactory;
            _userSignInService = userSignInService;
            _featureResolver = featureResolver;
            _userSessionService = userSessionService;
            _initiatorContextFactory = initiatorContextFactory;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Returns the running server only when the configuration says enabled and the last start
        /// gave Ok. It returns null when the server is disabled or the start failed.
        /// </summary>
        private FileServer GetFileServerIfEnabledAndStarted()
        {
            // The enabled flag and the presence of a start result must agree. For example, enabled
            // with no recorded result, or disabled with a result still stored, throws.
            if (_settingsResolver.SftpServerConfiguration.ServerEnabled != _fileServerStartResult.HasValue)
            {
                // no need to acquire lock here: the properties are never changed outside the lock, 
                // therefore a situation when they are in inconsistent state will never happen outside the lock either
                throw new SystemFailureException("Unexpected SftpServerService state");
            }

            if (_settingsResolver.SftpServerConfiguration.ServerEnabled &&
                _fileServerStartResult.Value.IsOk)
            {
                return _fileServerStartResult.Value.ResultValue;
            }

            return null;
        }

        public SftpServerState GetState()
        {
            // no need to acquire lock here: the properties are never changed outside the lock, 
            // therefore a situation when they are in inconsistent state will never happen outside the lock either
            var isEnabled = _settingsResolver.SftpServerConfiguration.ServerEnabled;
            // The property pattern is false for null, so a disabled server reports IsError as
            // false.
            var isError = _fileServerStartResult is { IsError: true };
            // Enabled with an error gives the start exception's message. Enabled without an error
            // gives the listening text with the configured port. Disabled gives an empty message.
            var statusMessage = isEnabled ?
                isError ?
                    _fileServerStartResult.Value.ErrorValue.SourceException.Message :
                    $"Server is listening on port {_settingsResolver.SftpServerConfiguration.Port}" :
                string.Empty;

            return new SftpServerState
            {
                IsEnabled = isEnabled,
                IsError = isError,
                StatusMessage = statusMessage
            };
        }

        /// <summary>
        /// Binds SFTP on the configured port with the stored host key and accepts password
        /// authentication only. The baseline algorithm sets are assigned outright, which replaces
        /// whatever the settings held before.
        /// </summary>
        private static void ConfigureFileServer(
            FileServer server,
            SftpServerConfiguration sftpServerSettings,
            SshPrivateKey sshPrivateKey,
            IEventBusPipe eventBusPipe)
        {
            // Library log output is forwarded to the event bus pipe.
            server.LogWriter = new RebexLogger(eventBusPipe);
            server.Bind(sftpServerSettings.Port, FileServerProtocol.Sftp);
            server.Keys.Add(sshPrivateKey);

            server.Settings.AllowedAuthenticationMethods = AuthenticationMethods.Password;
            
            server.Settings.SshParameters.SetHostKeyAlgorithms(new string[] {
                "rsa-sha2-256",
                "ssh-rsa-sha256@ssh.com",
                "rsa-sha2-512"
            });

            server.Settings.SshParameters.KeyExchangeAlgorithms =
                SshKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA256 |
                SshKeyExchangeAlgorithm.EcDhNistP256 |
                SshKeyExchangeAlgorithm.EcDhNistP384 |
                SshKeyExchangeAlgorithm.EcDhNistP521 |
                SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA256 |
                SshKeyExchangeAlgorithm.DiffieHellmanGroup15SHA512
                ;
            
            server.Settings.SshParameters.EncryptionAlgorithms =
                SshEncryptionAlgorithm.AES |
                SshEncryptionAlgorithm.ChaCha20Poly1305
                ;

            server.Settings.SshParameters.EncryptionModes =
                SshEncryptionMode.GCM
                ;

            server.Settings.SshParameters.MacAlgorithms =
                SshMacAlgorithm.SHA256 |
                SshMacAlgorithm.SHA512
                ;

            // Without AllowObsoleteAlgorithms the baseline stands. The code below widens each set
            // by OR-ing extra flags onto the values just assigned, so every baseline entry stays
            // enabled.
            if (!sftpServerSettings.AllowObsoleteAlgorithms)
            {
                return;
            }
                
            // Appended after the baseline names, keeping their order ahead of this one.
            var obsoleteHostKeyAlgirothms = new [] { "ssh-rsa" };
            server.Settings.SshParameters.SetHostKeyAlgorithms(
                server.Settings.SshParameters.GetHostKeyAlgorithms()
                    .Concat(obsoleteHostKeyAlgirothms).ToArray());
            server.Settings.SshParameters.KeyExchangeAlgorithms = server.Settings.SshParameters.KeyExchangeAlgorithms
                | SshKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1
                | SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1
                | SshKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA1
                | SshKeyExchangeAlgorithm.DiffieHellmanGroup16SHA512;
            server.Settings.SshParameters.EncryptionAlgorithms = server.Settings.SshParameters.EncryptionAlgorithms
                | SshEncryptionAlgorithm.RC4
                | SshEncryptionAlgorithm.TripleDES
                | SshEncryptionAlgorithm.Blowfish
                | SshEncryptionAlgorithm.Twofish;
            server.Settings.SshParameters.EncryptionModes = server.Settings.SshParameters.EncryptionModes
                | SshEncryptionMode.CBC
                | SshEncryptionMode.CTR;
            server.Settings.SshParameters.MacAlgorithms = server.Settings.SshParameters.MacAlgorithms
                | SshMacAlgorithm.MD5
                | SshMacAlgorithm.SHA1;
        }

        /// <summary>
        /// Runs for each login attempt: signs the user in with the SFTP scope, then mounts every
        /// space that is both served by an active SFTP feature and allowed to the user. It rejects
        /// the login on a failed sign-in or an empty intersection. For example, features on spaces
        /// a and b with permission on b and c mount only b.
        /// </summary>
        private void OnAuthentication(object sender, AuthenticationEventArgs e)
        {
            var signinRequest = new SftpServerSignInRequest(e.UserName, e.Password);
            var signInContext = new SignInContext(
                InitiatorType.NewUser(
                    new UserInitiatorDetail(InitiatorUserSubtype.SFTP)),
                new ClientDetails(
                    clientSdkVersion: FSharpOption<Version>.None,
                    clientVersion: FSharpOption<Version>.None,
                    clientIp: e.ClientAddress,
                    isLocalRequest: false,
                    features: ClientSupportedFeatures.None().WithForceUnauthorizedForWrongSession()),
                    PredefinedSignInScope.SftpFeature);
            // The event handler is synchronous, so the async sign-in runs on the thread pool and
            // the handler blocks on it. GetResult rethrows any sign-in exception out of the
            // handler.
            var signInResult = Task.Run(async () => await _userSignInService.SignInAsync(signinRequest, signInContext, CancellationToken.None)).GetAwaiter().GetResult();
            if (signInResult is UserSignInResult.Success success)
            {
                var features = _featureResolver.GetAllActiveSftpFeatures();
                // Matching uses normalized names, but mounts below use feature.SpaceName, which
                // becomes the visible folder name.
                var serverSpaceNamesByUser = new HashSet<string>(
                    features.Select(x => x.SpaceNameNormalized));
                serverSpaceNamesByUser.IntersectWith(
                    success.Item.UserSession.EffectivePermissions.GetAllowedSpaceNamesNormalized());

                if (serverSpaceNamesByUser.Count > 0)
                {
                    var provider = new MountCapableFileSystemProvider();
                    foreach (var feature in features)
                    {
                        if (serverSpaceNamesByUser.Contains(feature.SpaceNameNormalized))
                        {
                            provider.Mount(feature.SpaceName, feature.FileSystemProvider);
                        }
                    }

                    // The context carries the server session id, token, provider and permissions.
                    // CloseSessionAsync and the remount methods later find sessions by this id and
                    // mutate this provider.
                    var userContext = new SftpServerUserContext(
                        success.Item.UserSessionId,
                        success.Item.Token,
                        provider,
                        success.Item.UserSession.EffectivePermissions);
                    // The home directory is the provider root, whose top-level entries are the
                    // mounted spaces.
                    var userInfo = new SftpServerUser(e.UserName, null, provider, "/", userContext);
                    e.Accept(userInfo, userContext);
                    return;
                }
            }

            e.Reject();
        }

        /// <summary>
        /// Closes the live SFTP session whose context holds this server session id. It does nothing
        /// when the server is not running or no session matches.
        /// </summary>
        public ValueTask CloseSessionAsync(UserSessionId sessionId, CancellationToken cancellationToken)
        {
            // no need to acquire lock here: the properties are never changed outside the lock, 
            // therefore a situation when they are in inconsistent state will never happen outside the lock either
            var fileServerInstance = GetFileServerIfEnabledAndStarted();
            if (fileServerInstance == null)
            { // SFTP server is not enabled
                return ValueTask.CompletedTask;
            }

            var serverSession = fileServerInstance.Sessions.FirstOrDefault(s => (s.Context as SftpServerUserContext)?.EmServerSessionId == sessionId);
            if (serverSession != null)
            {
                serverSession.Close();
            }

            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Builds, configures, wires and starts a FileServer. It returns Ok with the server, or
        /// Error with the captured exception instead of throwing. Only a cancellation requested
        /// before the try escapes as an exception.
        /// </summary>
        private FSharpResult<FileServer, ExceptionDispatchInfo> StartServer(SftpServerConfiguration configuration, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            FileServer fileServer = null;
            try
            {
                var storedKey = _hostKeysStore.FetchStoredKey();
                if (storedKey == null)
                { // a host key must be generated and set before the server can be started
                    // A missing host key ends up as an Error result, so GetState shows this
                    // message.
                    throw new Exception("Generate a host key before starting SFTP Server");
                }
                
                fileServer = new FileServer();
                ConfigureFileServer(fileServer, configuration, storedKey.ToSshKey(), _eventBusPipe);

                fileServer.Authentication += OnAuthentication;
                fileServer.Disconnected += FileServerOnDisconnected;
                fileServer.Start();
                return FSharpResult<FileServer, ExceptionDispatchInfo>.NewOk(fileServer);
            }
            catch (Exception e)
            {
                // Capture keeps the original stack trace, and GetState later reads
                // SourceException.Message from it.
                var capturedException = ExceptionDispatchInfo.Capture(e);
                // A server that was constructed but failed to start is unwired and disposed.
                // Dispose errors are swallowed so the returned error stays the original one.
                if (fileServer != null)
                {
                    fileServer.Authentication -= OnAuthentication;
                    fileServer.Disconnected -= FileServerOnDisconnected;
                    try
                    {
                        fileServer.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                return FSharpResult<FileServer, ExceptionDispatchInfo>.NewError(capturedException);
            }
        }

        /// <summary>
        /// When an authenticated user's connection drops, closes that server user session with
        /// reason ByUser. Any failure here is swallowed inside the library event.
        /// </summary>
        private void FileServerOnDisconnected(object sender, DisconnectedEventArgs e)
        {
            try
            {
                if (e.User is SftpServerUser user)
                {
                    _userSessionService.CloseBySessionId(
                        _initiatorContextFactory.ForSystemModule<SftpServerService>(),
                        user.EmServerSessionId,
                        UserSessionCloseReason.ByUser);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches both handlers before Stop, so authentications and disconnect callbacks no
        /// longer reach this service during shutdown. It then stops and disposes the server, all
        /// within millisecondsTimeout through TaskUtil.RunWithTimeout.
        /// </summary>
        private async Task StopServer(FileServer fileServer, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            if (fileServer == null)
            {
                throw new ArgumentNullException(nameof(fileServer));
            }

            cancellationToken.ThrowIfCancellationRequested();

            await TaskUtil.RunWithTimeout(
                _ =>
                {
                    fileServer.Authentication -= OnAuthentication;
                    fileServer.Disconnected -= FileServerOnDisconnected;
                    fileServer.Stop();
                    fileServer.Dispose();
                },
                millisecondsTimeout,
                timeoutException: null, waitForWorkerCancellation: false, cancellationToken);
        }

        /// <summary>
        /// Under the semaphore, records null when the server is disabled, or the start outcome
        /// otherwise. A failed start is stored rather than thrown.
        /// </summary>
        public async Task StartServerIfEnabled(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _serverStartingSemaphore.WaitAsync(cancellationToken);
            try
            {
                var settings = _settingsResolver.SftpServerConfiguration;
                if (!settings.ServerEnabled)
                {
                    _fileServerStartResult = null;
                    return;
                }
                
                _fileServerStartResult = StartServer(settings, cancellationToken);
            }
            finally
            {
                _serverStartingSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Stops the server without taking the semaphore and leaves _fileServerStartResult and the
        /// enabled flag as they were.
        /// </summary>
        public async Task StopServerIfStarted(int millisecondsTimeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var fileServerInstance = GetFileServerIfEnabledAndStarted();
            if(fileServerInstance == null)
            { // SFTP server is not enabled
                return;
            }

            await StopServer(fileServerInstance, millisecondsTimeout, cancellationToken);
        }

        /// <summary>
        /// If the server is already enabled, returns the current state when a start result exists,
        /// and otherwise throws the same state error as the consistency check. If it is disabled,
        /// the server starts first and the enabled flag is persisted afterwards.
        /// </summary>
        public async Task<SftpServerState> EnableServerAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _serverStartingSemaphore.WaitAsync(cancellationToken);
            try
            {
                var settings = _settingsResolver.SftpServerConfiguration;
                if (settings.ServerEnabled)
                {
                    if(_fileServerStartResult.HasValue)
                    {
                        return GetState();
                    }

                    throw new SystemFailureException("Unexpected SftpServerService state");
                }
                
                // The flag is set right after starting, so a start failure leaves the server enabled
                // and reported with IsError.
                var startResult = StartServer(settings, cancellationToken);
                try
                {
                    _settingsResolver.EnableServer();
                }
                finally
                {
                    // Kept even when storing the flag fails, as the flag is set in memory first
                    // and the started server must stay tracked.
                    _fileServerStartResult = startResult;
                }
                return GetState();
            }
            finally
            {
                _serverStartingSemaphore.Release();
            }
        }

        /// <summary>
        /// Clears the state, persists the disabled flag, then stops the server with the fixed
        /// one-minute limit rather than a caller timeout. Afterwards GetState reports disabled, no
        /// error and an empty message.
        /// </summary>
        public async Task<SftpServerState> DisableServerAsync(int millisecondsTimeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _serverStartingSemaphore.WaitAsync(cancellationToken);
            try
            {
                // Read before the flag flips: once the server is disabled while a result is still
                // stored, the consistency check would throw.
                var fileServerInstance = GetFileServerIfEnabledAndStarted();
                _settingsResolver.DisableServer();
                // Cleared before stopping, so a stop that times out or throws still leaves the
                // service recorded as disabled.
                _fileServerStartResult = null;

                if (fileServerInstance == null)
                { // SFTP server is not enabled or haven't started
                    return GetState();
                }

                await StopServer(fileServerInstance, DEFAULT_SERVER_STOP_TIMEOUT, cancellationToken);
                
                return GetState();
            }
            finally
            {
                _serverStartingSemaphore.Release();
            }
        }

        /// <summary>
        /// Normalizes the space name and throws if no such space exists. The provider is created
        /// synchronously and wrapped in a completed task.
        /// </summary>
        public Task<AgentFileSystemProvider> CreateProviderAsync(string spaceName, string rootFolder, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            spaceName = SpaceBaseHelper.NormalizeName(spaceName);
            IServerSpace space = _spacesService.TryGetSpace(spaceName).ValueOrThrowException($"Space '{spaceName}' not found");
            return Task.FromResult(_agentFileSystemProviderFactory.CreateProvider(space, rootFolder));
        }

        /// <summary>
        /// Swaps the matching session's permissions in place and re-syncs its mounts. Any failure
        /// during the update is swallowed, and a missing session or disabled server is a no-op.
        /// </summary>
        public async ValueTask RemountUserDrivesAsync(UserSessionId sessionId, IEffectivePermissions effectivePermissions, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var fileServerInstance = GetFileServerIfEnabledAndStarted();
            if (fileServerInstance == null)
            { // SFTP server is not enabled
                return;
            }

            var serverSession = fileServerInstance.Sessions.FirstOrDefault(s => (s.Context as SftpServerUserContext)?.EmServerSessionId == sessionId);
            if (serverSession != null &&
                serverSession.User is SftpServerUser user)
            {
                try
                {
                    user.Context.ChangeEffectivePermissions(effectivePermissions);
                    await RebuildSessionAsync(user);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Recomputes the allowed set as active feature spaces intersected with permitted spaces,
        /// by normalized name. It mounts allowed spaces not yet at the root and unmounts root
        /// entries no longer allowed. For example, a root holding a and b with b and c now allowed
        /// gets c mounted and a unmounted.
        /// </summary>
        private ValueTask RebuildSessionAsync(SftpServerUser user)
        {
            var effectivePermissions = user.Context.EffectivePermissions;
            var provider = user.Context.FileSystemProvider;

            var features = _featureResolver.GetAllActiveSftpFeatures();
            var activeSpaceNamesByUser = new HashSet<string>(
                features.Select(x => x.SpaceNameNormalized));
            activeSpaceNamesByUser.IntersectWith(
                effectivePermissions.GetAllowedSpaceNamesNormalized());

            // Holds the display names of the current root entries, compared with feature.SpaceName
            // rather than normalized names.
            var providerSpaceNames = new HashSet<string>(provider.Root.Select(n => n.Name));
            var spaceNamesMounted = new HashSet<string>();

            foreach (var feature in features)
            {
                if (activeSpaceNamesByUser.Contains(feature.SpaceNameNormalized))
                {
                    spaceNamesMounted.Add(feature.SpaceName);

                    if (!providerSpaceNames.Contains(feature.SpaceName))
                    {
                        provider.Mount(feature.SpaceName, feature.FileSystemProvider);
                    }
                }
            }

            // What remains are root entries that no allowed feature claimed; these are removed
            // below.
            providerSpaceNames.ExceptWith(spaceNamesMounted);

            foreach (var spaceName in providerSpaceNames)
            {
                var nodeBase = provider.Root.FirstOrDefault(n => n.Name == spaceName) as DirectoryNode;
                if (nodeBase != null)
                {
                    try
                    {
                        provider.Unmount(nodeBase);
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    // Checked after each removal. An empty root closes the user session with
                    // NoMoreAccess, and failures in closing are swallowed.
                    if (!provider.Root.Any())
                    {
                        _userSessionService.CloseBySessionId(
                            _initiatorContextFactory.ForSystemModule<SftpServerService>(),
                            user.Context.EmServerSessionId,
                            UserSessionCloseReason.NoMoreAccess);
                    }
                }
                catch (Exception)
                {
                }
            }

            return ValueTask.CompletedTask;
        }


        /// <summary>
        /// Re-syncs the mounts of every live session against the current features and each
        /// session's stored permissions. A session whose rebuild throws is skipped and the loop
        /// continues.
        /// </summary>
        public async ValueTask RemountAllSessionsDrivesAsync()
        {
            var fileServerInstance = GetFileServerIfEnabledAndStarted();
            var sessions = fileServerInstance?.Sessions;

            if (sessions == null)
            {
                return;
            }
                
            foreach (var serverSession in sessions)
            {
                if (serverSession.User is SftpServerUser user)
                {
                    try
                    {
                        await RebuildSessionAsync(user);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes the root entry named spaceName, compared as given rather than normalized, from
        /// every live session. Any session whose root is then empty, whether or not something was
        /// unmounted, is closed with NoMoreAccess.
        /// </summary>
        public Task UnregisterSpaceAsync(string spaceName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var fileServerInstance = GetFileServerIfEnabledAndStarted();
            var sessions = fileServerInstance?.Sessions;

            if (sessions == null)
            {
                return Task.CompletedTask;
            }
                
            foreach (var serverSession in sessions)
            {
                if (serverSession.User is SftpServerUser user)
                {
                    var provider = user.Context.FileSystemProvider;
                    var nodeBase = provider.Root.FirstOrDefault(n => n.Name == spaceName) as DirectoryNode;
                    if (nodeBase != null)
                    {
                        try
                        {
                            provider.Unmount(nodeBase);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    try
                    {
                        if (!provider.Root.Any())
                        {
                            _userSessionService.CloseBySessionId(
                                _initiatorContextFactory.ForSystemModule<SftpServerService>(),
                                user.Context.EmServerSessionId,
                                UserSessionCloseReason.NoMoreAccess);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            
            return Task.CompletedTask;
        }
    }
}
