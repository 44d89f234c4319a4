using System;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Morph.CSContracts.Network;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Spaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Authorization;
using Morph.Server.WebConsole.Binders;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Hubs;
using Morph.Server.WebConsole.JsonConverters;
using Morph.Server.WebConsole.RouteConstraints;
using Morph.Server.WebConsole.Services;
using Morph.Server.FSLogic.Authorization;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.UserPermissions;
using Morph.Server.FSLogic.UserSignIn;
using Morph.Server.WebConsole.Helper;
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

namespace Morph.Server.WebConsole;

/// <summary>
/// The start of the server web console: the system folder (<c>--sysfolder=...</c>), its settings.xml,
/// and the web host on the loopback address at the port of the settings (<c>--port=...</c> overrides it).
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        CreateApp(args).Run();
    }

    public static WebApplication CreateApp(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The code page encodings, as the agent's and morph-cmd's starts register them: the in-process agent runs the engine here.
        Morph.DataDrivers.DataDriversBootstrap.Initialize();

        var fileSystem = new FileSystem();
        var systemFolderProvider = new SystemFolderProvider(fileSystem, builder.Configuration["sysfolder"]);
        var systemPathResolver = new SystemPathResolver(fileSystem, AppContext.BaseDirectory, systemFolderProvider.Root);
        new DevModeBootstrapper(fileSystem, systemFolderProvider.Root, systemPathResolver.AppRootDirectory).EnsureSystemFolderReady();
        var settings = ServerSettings.ReadFromXml(XDocument.Load(systemPathResolver.GetSettingsXmlPath()), systemFolderProvider.Root);

        var port = builder.Configuration.GetValue("port", settings.Port);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));

        // The server log and the debug log, in the groups and files the server's logger builder names.
        var logManager = new LogManager();
        logManager.CreateOrChangeGroup("serverLOG", settings.ServerLogsFolder);
        logManager.CreateOrChangeGroup("debugLOG", settings.ServerDebugLogsFolder);
        var serverLog = logManager.CreateLogger("serverLOG", "TordaNixServer.log");
        var serverDebugLog = logManager.CreateLogger("debugLOG", "TordaNixServerDebug.log");
        var serverLogger = new ServerLoggerMultiplexed(logManager, serverLog, serverDebugLog, serverLog);
        // The server's Serilog loggers (Loggers.WebConsole and the others) write to the debug log, as LoggerBuilder sets them.
        Morph.Server.BusinessLogic.Logging.ServerLogSink.Create(serverDebugLog, settings.LoggingSettings);

        builder.Services.AddSingleton<ILogManager>(logManager);
        builder.Services.AddSingleton<IServerLogger>(serverLogger);
        builder.Services.AddSingleton<IEventIdSequenceGenerator, EventIdSequenceGenerator>();
        // The handlers are handed on unread (the bus reads them at its first event), as the queued hubs take the bus.
        builder.Services.AddSingleton<IEventBusService>(sp => new EventBusService(
            Enumerable.Repeat(sp, 1).SelectMany(p => p.GetServices<IEventBusHandler>()),
            sp.GetRequiredService<IServerLogger>(), sp.GetRequiredService<IEventIdSequenceGenerator>()));
        builder.Services.AddSingleton(typeof(IEventBusPipe<>), typeof(EventBusPipe<>));
        // Transient: each queued hub gets a mailbox of its own, since a mailbox takes only its first consumer.
        builder.Services.AddTransient(typeof(IMailboxQueue<>), typeof(MailboxServiceGeneric<>));
        // The queued hubs whose services the start holds: the multiplexer that marks the server
        // started once every core service has reported its start, the result removals, and the log
        // lines the services send through their pipes, written to the server log.
        builder.Services.AddSingleton<IEventBusHandler, ServerServicesCoreEventMultiplexerHub>();
        builder.Services.AddSingleton<IEventBusHandler, ResultManagerEventHub>();
        builder.Services.AddSingleton<IEventBusHandler, ServerLogEventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.FSLogic.EventBusHandlers.UnsupportedMessageEventHandler>();
        // server status: the data catalog core hub, which starts that feature once the core services have started
        // and then reports its core start (its orchestrator and platform service: see space files below; the space
        // tasks core: see space tasks below; the API server core: see web automation below; the web automation core:
        // next block).
        builder.Services.AddSingleton<IEventBusHandler, CatalogConfigurationsEventHub>();
        // web automation core: the gateway sync clients of web spaces and web task executions (refused by the stand-in
        // gateway, so a space linked to a web space fails to bring the feature up, as a failed sync does), the web tasks
        // and executions service factories, the orchestrator and its hub, which starts the feature on the core start
        // and reports its core start; the feature of a space as the orchestrator holds it (by space, space name or web
        // space name).
        builder.Services.AddSingleton<Morph.Server.FSLogic.WebHooks.Interfaces.IWebSpaceSyncClient, Morph.Server.FSLogic.WebHooks.Executors.WebSpaceSyncClient>();
        builder.Services.AddSingleton<Morph.Server.FSLogic.WebHooks.Interfaces.IWebTaskExecutionSyncClient, Morph.Server.FSLogic.WebHooks.Executors.WebTaskExecutionSyncClient>();
        builder.Services.AddSingleton<IWebTasksServiceFactory, Morph.Server.FSLogic.WebHooks.WebTasksServiceFactory>();
        builder.Services.AddSingleton<IWebTaskExecutionsServiceFactory, Morph.Server.FSLogic.WebHooks.WebTaskExecutionsServiceFactory>();
        builder.Services.AddSingleton<ISpaceWebAutomationServicesOrchestrator, SpaceWebAutomationServicesOrchestrator>();
        builder.Services.AddSingleton<IEventBusHandler, WebAutomationFeatureConfigurationsEventHub>();
        builder.Services.AddSingleton<Morph.Server.FSLogic.WebHooks.Interfaces.ISpaceGatewayCloudService, Morph.Server.FSLogic.WebHooks.SpaceGatewayCloudService>();
        builder.Services.AddSingleton<Morph.Server.FSLogic.WebHooks.Interfaces.IWebAutomationFeatureResolver, Morph.Server.FSLogic.WebHooks.WebAutomationFeatureServicesResolver>();
        // configurations database and web automation: the configurations store (config/configurations.db, the file the
        // post-install names; the start below creates its tables; its web spaces are signed with a key of the vault).
        builder.Services.AddSingleton<IConfigurationsDbContext>(sp => new Morph.Server.FSLogic.DbAccess.ConfigurationsDb.SqliteConfigurationsDbContext(systemPathResolver.MapGlobalConfigPath("configurations.db"),
            sp.GetRequiredService<IDbSignatureKeyConfiguration>()));
        // web automation: the webhook gateway: its settings (and their changes), its key pairs (kept in the vault, read at start), the client
        // factory (the gateway clients stand in stubs/WebHookClient: there is no gateway here, so every call is refused),
        // the messages service the trigger webhook processor and the computing agents take, the web automation environment
        // of a space (its gateway settings and stored web space), the task bindings of the gateway endpoints, and the API server core hub,
        // which starts the custom API server on the core start (its credentials kept in the server vault) and reports its start.
        builder.Services.AddSingleton<IWebHookGatewaySettingResolver, WebHookGatewaySettingResolver>();
        builder.Services.AddSingleton<Morph.Server.FSLogic.WebHooks.WebhookGatewayKeystore>();
        builder.Services.AddSingleton<IWebhookGatewayKeystore>(sp => sp.GetRequiredService<Morph.Server.FSLogic.WebHooks.WebhookGatewayKeystore>());
        builder.Services.AddSingleton<IWebHookApiClientFactory, Morph.Server.FSLogic.WebHooks.WebHookApiClientFactory>();
        builder.Services.AddSingleton<IWebHookGatewayConnectionConfigurationService, Morph.Server.FSLogic.WebHooks.GatewayConnectionSettingsService>();
        builder.Services.AddSingleton<IWebHookGatewayMessagesStatsService>(sp => new Morph.Server.FSLogic.WebHooks.WebHookGatewayMessagesStatsService(
            sp.GetRequiredService<ITTLConcurrentDictionary<Guid, Morph.FSContracts.GatewayMessagesUsage>>(), TimeSpan.FromDays(1)));
        builder.Services.AddSingleton<Morph.CSContracts.Util.IAsyncNamedLock<string>, Morph.CSContracts.Util.AsyncNamedLock<string>>();
        builder.Services.AddSingleton<IWebHookGatewayMessagesService, Morph.Server.FSLogic.WebHooks.WebHookGatewayMessagesService>();
        builder.Services.AddSingleton<Morph.Server.FSLogic.WebHooks.Interfaces.IWebAutomationConfigurationRetriever, Morph.Server.FSLogic.WebHooks.WebAutomationConfigurationRetriever>();
        builder.Services.AddSingleton<IWebHookTaskBoundService, Morph.Server.FSLogic.WebHooks.WebHookTaskBoundService>();
        builder.Services.AddSingleton<Morph.CSContracts.Encryption.IApiServerCredentialsVault>(sp => (Morph.CSContracts.Encryption.IApiServerCredentialsVault)sp.GetRequiredService<IProviderCredentialsVault>());
        builder.Services.AddSingleton<IEventBusHandler, ApiServerConfigurationsEventHub>();
        builder.Services.AddSingleton<IGlobalWebhookRegistry, GlobalWebhookRegistry>();
        builder.Services.AddSingleton<IWebConsoleDatasetExchangeStore>(_ => new WebConsoleDatasetExchangeStore(serverLogger));
        builder.Services.AddScoped<ApiFileOpsErrorFilterAttribute>();
        builder.Services.AddSingleton<IDefaultApiErrorExceptionHandler, DefaultApiErrorExceptionHandler>();
        builder.Services.AddSingleton<ExtendedApiErrorExceptionHandler>();
        builder.Services.AddSingleton<FileManagerApiErrorExceptionHandler>();
        builder.Services.AddSingleton<IdPApiErrorExceptionHandler>();
        builder.Services.AddSingleton<GatewayPushApiErrorExceptionHandler>();
        builder.Services.AddScoped<ApiErrorFilterAttribute>();
        builder.Services.AddScoped<WebErrorFilterAttribute>();
        builder.Services.AddScoped<ForbidLegacyClientsAccessAttribute>();
        builder.Services.AddScoped<ForbidSp2IncompatibleWriteClientsAttribute>();

        builder.Services.AddSingleton(sp => new SettingsManager(fileSystem, systemPathResolver.GetSettingsXmlPath(), sp.GetRequiredService<IEventBusService>(), systemFolderProvider));
        builder.Services.AddSingleton<ISettingsManager>(sp => sp.GetRequiredService<SettingsManager>());
        builder.Services.AddSingleton<IEmailSendingSettingsResolver>(sp => sp.GetRequiredService<SettingsManager>());
        builder.Services.AddSingleton<IRunAsAccountsSettingsResolver>(sp => sp.GetRequiredService<SettingsManager>());
        builder.Services.AddSingleton<IServerInstanceId, ServerInstanceId>();
        builder.Services.AddSingleton<IServerTimeProvider, ServerTimeProvider>();
        builder.Services.AddSingleton<IRequestInitiatorTypeEvaluator, RequestInitiatorTypeEvaluator>();
        builder.Services.AddSingleton<IClientDetailsEvaluator, ClientDetailsEvaluator>();
        builder.Services.AddSingleton<IInitiatorContextFactory, InitiatorContextFactory>();
        // The sign-in chain (the registrations of the 021 IdP and users-authentication modules,
        // which stay out): the IdP manager, read from the provider credentials of the server vault
        // (opened as MigrateToV5Strategy says the server opens it), the sessions and IAuthService.
        // The vault's master keys are kept with Windows data protection (DPAPI); where that does not exist (Linux), with
        // ASP.NET Core data protection over a key folder of the server's user alone (--vaultkeys, by default
        // servervault-keys in the system folder).
        builder.Services.AddSingleton<IProviderCredentialsVault>(_ => new ServerCredentialVault(systemPathResolver.PasswordVaultPath, "<server-credentials-vault-password>")
        {
            KeyProtection = OperatingSystem.IsWindows() ? null : Microsoft.AspNetCore.DataProtection.DataProtectionProvider.Create(
                System.IO.Directory.CreateDirectory(builder.Configuration["vaultkeys"] ?? System.IO.Path.Combine(systemFolderProvider.Root, "servervault-keys"),
                    System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.UserWrite | System.IO.UnixFileMode.UserExecute),
                protection => Microsoft.AspNetCore.DataProtection.DataProtectionBuilderExtensions.SetApplicationName(protection, "Morph.Server")),
        });
        builder.Services.AddSingleton<IIdPProvidersFactory, IdPProvidersFactory>();
        builder.Services.AddSingleton<IIdPCredentialsManager, IdPCredentialsManager>();
        builder.Services.AddSingleton<IdPIntegrationProvidersManager>();
        builder.Services.AddSingleton<IIdPIntegrationProvidersManager>(sp => sp.GetRequiredService<IdPIntegrationProvidersManager>());
        builder.Services.AddSingleton<IIdPDefinitionResolver>(sp => sp.GetRequiredService<IdPIntegrationProvidersManager>());
        builder.Services.AddSingleton<IUserSessionService, UserSessionService>();
        builder.Services.AddSingleton<IAuthService, AuthService>();
        builder.Services.AddSingleton<IGlobalServerStatusService, GlobalServerStatusService>();
        // the test of the Active Directory settings (api/v1/admin/activedirectory/validatesettings, api/v1/admin/idp/activedirectory/{idp}/settings/test):
        // a bind to the domain (Windows only: elsewhere the test reports that the platform does not support it).
        builder.Services.AddSingleton<IActiveDirectoryIntegrationService, ActiveDirectoryIntegrationService>();
        // the look-up of a user or group of an Active Directory identity provider (its IdP is made by the IdP providers factory).
        builder.Services.AddSingleton<IActiveDirectorySearchService, ActiveDirectorySearchService>();
        // sign-in: the identities database (config/identities.db) with the keys of the server vault, the service
        // users and their evaluated identities, the effective permissions, the internal password sign-in (its
        // one-time request tokens, its settings from the IdP manager, the wrong password registration), the
        // sign-in service and the authorization service with the built handlers (as the 021 users
        // authentication and authorization modules register them; those modules stay out).
        builder.Services.AddSingleton<IDbSignaturesVault>(sp => (IDbSignaturesVault)sp.GetRequiredService<IProviderCredentialsVault>());
        builder.Services.AddSingleton<IDbSignatureKeyConfiguration, DbSignatureKeyConfiguration>();
        builder.Services.AddSingleton<ICryptoUtil, FSCryptoUtil>();
        builder.Services.AddSingleton<ISpaceRolePermissionsConfigurationReader, SpaceRolePermissionsConfigurationReader>();
        builder.Services.AddSingleton(sp => new IdentityManagementDbContext(systemPathResolver.MapGlobalConfigPath("identities.db"),
            sp.GetRequiredService<IDbSignatureKeyConfiguration>(), sp.GetRequiredService<ICryptoUtil>(), sp.GetRequiredService<ISpaceRolePermissionsConfigurationReader>()));
        builder.Services.AddSingleton<IIdentityManagementDbContext>(sp => sp.GetRequiredService<IdentityManagementDbContext>());
        builder.Services.AddSingleton<IServiceUsersCollection, ServiceUsersCollection>();
        builder.Services.AddSingleton<IUsersQueryService, Morph.Server.BusinessLogic.Services.IdentityManagement.UsersQueryService>();
        builder.Services.AddSingleton<IUserIdentityFactory, UserIdentityFactory>();
        builder.Services.AddSingleton<IEffectivePermissionsEvaluatorFactory, DefaultEffectivePermissionsEvaluatorFactory>();
        builder.Services.AddSingleton<IEvaluatedUserIdentitiesService, EvaluatedUserIdentitiesService>();
        builder.Services.AddSingleton<RequestOneTimeTokenService>();
        builder.Services.AddSingleton<IRequestOneTimeTokenService>(sp => sp.GetRequiredService<RequestOneTimeTokenService>());
        builder.Services.AddSingleton<IRequestTokenService>(sp => sp.GetRequiredService<RequestOneTimeTokenService>());
        builder.Services.AddSingleton<IntIdPSettingsProvider>();
        builder.Services.AddSingleton<IIntIdPEnabledStateProvider>(sp => sp.GetRequiredService<IntIdPSettingsProvider>());
        builder.Services.AddSingleton<ILockThresholdsProvider>(sp => sp.GetRequiredService<IntIdPSettingsProvider>());
        builder.Services.AddSingleton<IPasswordHistoryCheckParamsProvider>(sp => sp.GetRequiredService<IntIdPSettingsProvider>());
        builder.Services.AddSingleton<IIdPSignInRegistrationService, IdPSignInRegistrationService>();
        builder.Services.AddTransient<ISignInContextBuilder, SignInContextBuilder>();
        builder.Services.AddSingleton<IUserSignInService, UserSignInService>();
        // the sign-in providers the server offers to its clients before sign-in (api/v1/auth/idp-list: the desktop's server
        // link asks for them first), as the 021 users authentication module registers it.
        builder.Services.AddSingleton<Morph.Server.FSLogic.Interfaces.ISigninProvidersDiscoveryService, Morph.Server.FSLogic.UserSignIn.SigninProvidersDiscoveryService>();
        builder.Services.AddSingleton<IUserSignInHandler, IntIdPPwdAuthenticationProvider>();
        builder.Services.AddSingleton<IUserSignInHandler, LegacySpacePwdAuthenticationProvider>();
        builder.Services.AddSingleton<ITordaNixAuthCookieBuilder, TordaNixAuthCookieBuilder>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.FSLogic.EventBusHandlers.IdPSucceededSigninEventHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.IdPCredentialsChangedEventHandler>();
        foreach (var handler in new[]
                 {
                     typeof(SpecificTaskExecutionAuthorizationHandler), typeof(SpaceTasksAuthorizationHandler), typeof(WebPagesAuthorizationFeatureHandler),
                     typeof(WebPagesAuthorizationHandler), typeof(SpaceFilesAuthorizationHandler), typeof(RemoteFilesAuthorizationHandler),
                     typeof(FilePickerInSpaceAuthorizationHandler), typeof(FilePickerNoSpaceAuthorizationHandler), typeof(CustomApiServerAuthorizationHandler),
                     typeof(CustomApiServerAuthorizationFeatureHandler), typeof(SpaceAuthorizationHandler), typeof(AdminPolicyServerAuthorizationHandler),
                     typeof(ElevateUserToWebAdminHandler), typeof(CatalogItemAuthorizationFeatureHandler), typeof(CatalogAuthorizationHandler),
                     typeof(CatalogAuthorizationFeatureHandler), typeof(IssuesAuthorizationHandler), typeof(IssuesFeatureAuthorizationHandler),
                     typeof(BoardsAuthorizationHandler), typeof(BoardsFeatureAuthorizationHandler), typeof(QuerybookAuthorizationHandler),
                     typeof(QuerybooksFeatureAuthorizationHandler), typeof(SftpServerAuthorizationHandler), typeof(SpaceSharedConnectorsAuthorizationHandler),
                     typeof(SpaceWebConnectorsFeatureAuthorizationHandler), typeof(SpaceWebConnectorsPermissionsAuthorizationHandler),
                     typeof(WebAutomationViewEnvironmentAuthorizationHandler), typeof(WebSpacePreviewPublicUrlAuthorizationHandler), typeof(CreateWebSpaceAuthorizationHandler),
                     typeof(WebSpaceAclAuthorizationHandler), typeof(WebSpaceManagementAuthorizationHandler), typeof(WebSpaceAclItemAuthorizationHandler),
                     typeof(WebSpacePermittedDomainAuthorizationHandler),
                     typeof(UsersDirectoryAuthorizationHandler), typeof(UserGroupsDirectoryAuthorizationHandler),
                     typeof(ListAllWebTasksAuthorizationHandler), typeof(ListAllOrphanWebTasksAuthorizationHandler), typeof(CreateWebTaskAuthorizationHandler), typeof(WebTaskManagementAuthorizationHandler), typeof(OrphanWebTaskManagementAuthorizationHandler), typeof(CatalogItemAuthorizationHandler),
                     typeof(DatasetsAuthorizationHandler), typeof(DatasetsFeatureAuthorizationHandler), typeof(AdminIssuesAuthorizationHandler), typeof(ComputationItemAuthorizationHandler),
                 })
        {
            builder.Services.AddSingleton(typeof(IAuthorizationHandler), handler);
        }
        builder.Services.AddSingleton<IAuthorizationHandlerContextFactory, DefaultAuthorizationHandlerContextFactory>();
        builder.Services.AddSingleton<IAuthorizationHandlerProvider, DefaultAuthorizationHandlerProvider>();
        // The policy validator and the evaluator the service keeps are read nowhere (and implemented nowhere).
        builder.Services.AddSingleton<IAuthorizationService>(sp => new DefaultAuthorizationService(null,
            sp.GetRequiredService<IAuthorizationHandlerContextFactory>(), sp.GetServices<IAuthorizationHandler>().ToArray(), null));

        // identity management: the users directory, the user groups, the external logins with their groups, and the
        // role assignments a user or a group holds (its access audit), over the identities database (as the 021 users
        // module registers them; that module stays out).
        builder.Services.AddSingleton<IUsersDirectoryService, Morph.Server.BusinessLogic.Services.IdentityManagement.UsersDirectoryService>();
        builder.Services.AddSingleton<IUserGroupsQueryService, Morph.Server.BusinessLogic.Services.IdentityManagement.UserGroupsQueryService>();
        builder.Services.AddSingleton<IExtLoginAndGroupsQueryService, Morph.Server.FSLogic.IdentityManagement.AggregatedQuery.ExtLoginAndGroupsQueryService>();
        builder.Services.AddSingleton<IAggregatedAssignedRolesQueryService, Morph.Server.FSLogic.IdentityManagement.AggregatedQuery.RoleAssignmentsQueryService>();

        // first administrator: the administrator rescue login, as the server monitor does it: the route it calls
        // (api/v1/auth/external/windows/admin-rescue-login: a local caller that the "Windows" scheme signed in gets a
        // one-time rescue token) and the sign-in with that token (externalAuth/adminRescueLogin), which makes the
        // caller a server administrator where no account has its login yet. The "Windows" scheme is Windows
        // authentication (Negotiate) on Windows; elsewhere the administration socket admin/admin.sock of the system
        // folder (a folder of the server's user alone), whose callers sign in as the server's user.
        builder.Services.AddSingleton<IAdminRescueAuthService, Morph.Server.BusinessLogic.Services.Auth.AdminRescueAuth.AdminRescueAuthService>();
        builder.Services.AddSingleton<IUserSignInHandler, RescueAdminSignInAuthenticationProvider>();

        // the sign-in handlers of the Entra and OpenID identity providers (an authorization code their redirect brings
        // back), as the 021 users authentication module registers them, and the OAuth sign-in service that sends the
        // user to the provider and takes its callback, as the 021 IdP module does; those modules stay out.
        builder.Services.AddSingleton<IUserSignInHandler, Morph.Server.BusinessLogic.Authentication.Entra.EntraAuthenticationProvider>();
        builder.Services.AddSingleton<IUserSignInHandler, Morph.Server.BusinessLogic.Authentication.OpenIdAuthenticationProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Interfaces.IOAuthService, Morph.Server.BusinessLogic.Services.Auth.OAuthService>();
        // the OpenID and Entra providers an administrator adds are made over the OpenID Connect client and the user graph
        // of their kind (Keycloak, basic, default), and over the Entra authenticator and the Microsoft Graph clients, as
        // the 021 IdP module (AddIdPIoCConfiguration) registers them.
        builder.Services.AddHttpClient();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.IdP.OpenId.IOpenIdClientFactory, Morph.Server.BusinessLogic.Services.IdP.OpenId.OpenIdClientFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.IdP.OpenId.IOpenIdGraphFactory, Morph.Server.BusinessLogic.Services.IdP.OpenId.OpenIdGraphFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Authentication.Entra.IEntraAuthenticator, Morph.Server.BusinessLogic.Authentication.Entra.EntraAuthenticator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Clients.Graph.IGraphClientFactory, Morph.Server.BusinessLogic.Clients.Graph.GraphClientFactory>();

        var authentication = builder.Services.AddAuthentication();
        if (OperatingSystem.IsWindows())
        {
            Authentication.CustomAuthExtensions.AddWindowsAuthPolicy(Authentication.CustomAuthExtensions.AddWindowsNegotiateAuth(authentication));
            // The identity provider of the rescue login (the local Windows accounts), on Windows only, as the 021 IdP module registers it.
            builder.Services.AddSingleton<IIdPIntegration, RescueLoginAuthenticationIdP>();
        }
        else
        {
            var adminSocket = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(systemFolderProvider.Root, "admin"),
                System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.UserWrite | System.IO.UnixFileMode.UserExecute).FullName, "admin.sock");
            System.IO.File.Delete(adminSocket);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenUnixSocket(adminSocket));
            authentication.AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, Authentication.LocalSocketAuthenticationHandler>("Windows", "Windows Authentication", null);
        }

        // users of the administration (api/v1/identity-management/user-accounts and .../internal-identity: an account and its
        // password; .../user-permissions): the handler of their awaitable requests with the account, internal password,
        // batch state and server-wide permissions commands (as the 021 users module registers them; that module stays out).
        builder.Services.AddSingleton<IUserAccountCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserAccountCommandsHandler>();
        builder.Services.AddSingleton<IUserIntIdentityCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserIntIdentityCommandsHandler>();
        builder.Services.AddSingleton<IUserAccountBatchOperationsCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserAccountBatchOperationsCommandsHandler>();
        builder.Services.AddSingleton<IUserLoginsCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserLoginsCommandsHandler>();
        builder.Services.AddSingleton<IUserPermissionsCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserPermissionsCommandsHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers.UserManagementAwaitableHandler>();
        // the user groups' requests, and the removal of the logins and groups of a deleted identity provider.
        builder.Services.AddSingleton<IUserGroupCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserGroupCommandsHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers.UserGroupManagementAwaitableHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.IdPDeletedEventHandler>();

        // space roles: the roles and role assignments commands with the handlers of their awaitable commands (a new
        // user's enrolment into spaces among them), and the hub that gives each space that appears, is created or has
        // its access settings changed its built-in roles (as the 021 users module registers them; it stays out).
        // The roles query serves the space ACL roles API.
        builder.Services.AddSingleton<IRolesCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.RolesCommandsHandler>();
        builder.Services.AddSingleton<IRolesQueryService, Morph.Server.BusinessLogic.Services.IdentityManagement.RolesQueryService>();
        builder.Services.AddSingleton<IRoleAssignmentCommandsHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.RoleAssignmentCommandsHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers.RoleManagementAwaitableHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers.RoleAssignmentAwaitableHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.Services.IdentityManagement.UserAclAutoAssigner>();

        // the schemes the web pages and the API controllers name (the requests themselves are signed in by the
        // AuthenticateBy* filters): "cookie" sends a page's challenge to the sign-in page and answers its forbid with 403
        // (the web error filter forbids through it), "apiSite" answers them with the API's JSON errors.
        Authentication.CustomAuthExtensions.AddCustomCookieAuth(authentication, null);
        Authentication.CustomAuthExtensions.AddApiKeyAuth(authentication, null);
        // The policy the web pages' [Authorize] names (the BaseWebController pages, signed in by the "cookie" scheme),
        // told as AuthorizeAccessRolesAttribute tells it: the 023 admin requirements on the request's initiator context.
        builder.Services.AddAuthorization(options => options.AddPolicy(AccessPolicies.AdminAccess, policy => policy.RequireAssertion(async context =>
            context.Resource is Microsoft.AspNetCore.Http.HttpContext http && http.Items["InitiatorContext"] is InitiatorContext initiatorContext &&
            (await http.RequestServices.GetRequiredService<IAuthorizationService>().AuthorizeAsync(initiatorContext,
                Morph.Server.FSLogic.Authorization.Operations.Policy.AdminAccess, http.RequestAborted)).Succeeded)));

        // spaces: the spaces manager (the start loads it, see below), with the space collection it keeps,
        // the shared connectors repository each space gets, the features service (the licence is read
        // nowhere: see NoLicenseServerFeaturesService) and the filter that gives a request its space.
        builder.Services.AddSingleton<ICryptor>(sp => new Cryptor(sp.GetRequiredService<ISettingsManager>().CurrentSettings));
        builder.Services.AddSingleton<IServerSpaceAccessConfigReader, ServerSpaceAccessConfigReader>();
        builder.Services.AddSingleton<IServerSpacesCollectionFactory, ServerSpacesCollectionFactory>();
        builder.Services.AddSingleton<ISpaceStorageConfigurationFactory, SpaceStorageConfigurationFactory>();
        builder.Services.AddSingleton<ISpaceSharedConnectorsService, SpaceSharedConnectorsService>();
        builder.Services.AddSingleton<IServerFeaturesService, NoLicenseServerFeaturesService>();
        builder.Services.AddSingleton<SpacesManager>();
        builder.Services.AddSingleton<ISpacesManager>(sp => sp.GetRequiredService<SpacesManager>());
        builder.Services.AddSingleton<ISpacesService>(sp => sp.GetRequiredService<SpacesManager>());
        builder.Services.AddScoped<RequireSpaceContextAttribute>();
        // spaces (one space opened, api/v1/spaces/{space}: administrators only): the locations of a space (through its
        // computing agent), the spaces dashboard, and the feature states of a space gathered from the feature
        // orchestrators (made when first asked for; the SFTP server one: next block).
        builder.Services.AddSingleton<ILocationsResolvingService, LocationsResolvingService>();
        builder.Services.AddSingleton<ISpacesDashboardService, SpacesDashboardService>();
        builder.Services.AddSingleton<IAggregatedSpaceFeatureStateService>(sp => ActivatorUtilities.CreateInstance<AggregatedSpaceFeatureStateService>(sp));
        // spaces created and opened over the API: the SFTP server module (its service, settings, host keys, authorization,
        // the orchestrator of the spaces' SFTP features, and its hub, which starts the server on the core start if the
        // settings enable it: it runs on the Rebex stand-in, whose start fails), as the 021 module registers it.
        Morph.Server.BusinessLogic.Services.SftpServer.SftpServerIoCConfiguration.AddSftpServerService(builder.Services);
        // the hub that validates the locations of a space that appears or changes (once its agent has started) and
        // disposes a finalized space.
        builder.Services.AddSingleton<ISpaceValidationService, SpaceValidationService>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SpacesListenerEventHub>();
        // shared connectors: the capsule services the shared connectors controller takes (the per-user credentials
        // of a space connector, read and written through the capsule store that the in-process agent block
        // registers); the connectors themselves go through the space shared connectors service.
        builder.Services.AddSingleton<ICredentialCapsuleProjectionService, CredentialCapsuleProjectionService>();
        builder.Services.AddSingleton<ICredentialCapsuleWriteService, CredentialCapsuleWriteService>();
        // the tables and columns of a space's database connector (api/v1/space/{space}/connectors/{name}/tables, columns).
        Morph.Server.BusinessLogic.Services.Connectors.ConnectorsIoCConfiguration.AddConnectorServices(builder.Services);
        // where a shared connector is used (api/v1/space/{space}/web-connectors/{name}/usages): tasks, web tasks, catalog,
        // API endpoints, pollers and boards.
        Morph.Server.BusinessLogic.Services.ConnectorUsages.ConnectorUsagesIocConfiguration.AddConnectorUsages(builder.Services);
        // The spaces list (like the task runs) names the CORS policy "RunTasks", which no file defines: the
        // CORS middleware runs, and with no such policy it adds no CORS headers (same-origin callers only).
        builder.Services.AddCors();

        // space tasks: the tasks module (AddSpaceTask: its orchestrator keeps one composed task feature per space,
        // built for each space when the core services have started), the trigger data store each space gets, the
        // token of the task start links, the task trigger mappers with the services beside them (AddTriggerMappers). AddSpaceTask
        // also registers the task trigger coordinator, triggers runtime and schedule, listener and poller controllers each space's feature
        // takes, and the hub that starts a task when its trigger is raised.
        builder.Services.AddSpaceTask();
        // The hub of the file monitor service: drops the file watches of a deleted space and notifies the subscribers of
        // a watch that fired.
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.FileMonitorServiceEventHub>();
        // The trigger coordinator of a space's file watches (one per space, which the file monitor asks for when it first
        // watches a file there), with the listener controller AddSpaceTask registers.
        builder.Services.AddTransient<Morph.Server.FSLogic.Interfaces.Triggers.ISpaceServiceNotificationCoordinator, Morph.Server.FSLogic.Triggers.SpaceServiceNotificationCoordinator>();
        // The hub of the server start, which starts the scheduler of the tasks' own schedules and the agents' metrics.
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.ServerStartedEventHandler>();
        builder.Services.AddTransient<ITriggersDataStore, TriggersDataStore>();
        builder.Services.AddSingleton<ITaskTriggerTokenSignatureBuilder, Morph.Server.BusinessLogic.TaskTriggerTokenSignatureBuilder>();
        builder.Services.AddTriggerMappers();

        // space tasks: the specific task handler (creating, changing, deleting a task, reading its journal) and the task
        // groups handler, with the others.
        builder.Services.AddSingleton(typeof(IAuthorizationHandler), typeof(SpaceSpecificTaskAuthorizationHandler));
        builder.Services.AddSingleton(typeof(IAuthorizationHandler), typeof(SpaceTaskGroupsAuthorizationHandler));
        // space tasks (a start through the computations): the catalog service of the spaces, which the catalog start
        // profile builders of the computations take (with the factory of the validators of a run's result), with its
        // evaluator of catalog assets and the evaluators of each kind.
        // That of Power BI assets waits on the 005 Power BI asset driver (out): the evaluator is handed none, and the
        // evaluation of a Power BI asset fails.
        builder.Services.AddSingleton<ISpaceCatalogService, SpaceCatalogService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators.IResultValidatorFactory, Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators.ResultValidatorFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.IPartitionEvaluator, Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.PartitionEvaluator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEntityEvaluator<Morph.Server.BusinessLogic.Catalog.CatalogTableauAssetResult>, Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.TableauEntityEvaluator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEntityEvaluator<Morph.Server.BusinessLogic.Catalog.CatalogStaticServerFileResult>, Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.StaticFileEntityEvaluator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEntityEvaluator<Morph.Server.BusinessLogic.Catalog.CatalogFolderResult>, Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.StaticFolderEntityEvaluator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEvaluatorService>(sp => new Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.CatalogEvaluatorService(
            sp.GetRequiredService<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEntityEvaluator<Morph.Server.BusinessLogic.Catalog.CatalogTableauAssetResult>>(), null,
            sp.GetRequiredService<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEntityEvaluator<Morph.Server.BusinessLogic.Catalog.CatalogStaticServerFileResult>>(),
            sp.GetRequiredService<Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators.ICatalogEntityEvaluator<Morph.Server.BusinessLogic.Catalog.CatalogFolderResult>>(), sp.GetRequiredService<ISpaceCatalogServicesOrchestrator>()));
        // space tasks (the run of a task on the in-process agent): the catalog shim the engine of the run reaches the
        // space's catalog through, with the metrics and states of the catalog it reads.
        builder.Services.AddSingleton<Morph.FSContracts.Catalog.ICatalogServiceShim, InprocCatalogServiceShim>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.ISpaceCatalogMetricService, Morph.Server.BusinessLogic.Services.DataCatalog.SpaceCatalogMetricService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DataCatalog.ISpaceCatalogStateService, Morph.Server.BusinessLogic.Services.DataCatalog.SpaceCatalogStateService>();
        // ... and the issues shim it raises, lists and archives the space's issues through, over the boards and issues services.
        builder.Services.AddSingleton<Morph.CSContracts.Boards.Issues.IIssuesServiceShim, InprocIssuesServiceShim>();
        builder.Services.AddSingleton<ISpaceBoardsService, SpaceBoardsService>();
        builder.Services.AddSingleton<ISpaceIssuesService, SpaceIssuesService>();
        // a space's querybooks, kept in its data catalog (the querybooks API).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.Querybooks.ISpaceQuerybooksService, Morph.Server.BusinessLogic.Services.Querybooks.SpaceQuerybooksService>();

        // space files: the data catalog repositories the file retriever reads catalog item files from, registered
        // without their hub (AddDataCatalog also adds CatalogConfigurationsEventHub, which the server status block registers). The
        // retriever, the agent resolving service, the file names and the path mapper wait on the run-as accounts
        // manager, which the in-process agent start registers with them.
        builder.Services.AddSingleton<ICatalogPlatformService, CatalogPlatformService>();
        builder.Services.AddSingleton<ISpaceCatalogServicesOrchestrator, SpaceCatalogServicesOrchestrator>();
        // The analysis views saved on the catalog assets and querybook queries of a space (the analysis view API).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.AnalysisViews.IAnalysisViewService, Morph.Server.BusinessLogic.Services.AnalysisViews.AnalysisViewService>();
        // space files (the session of the server SDK client): the space status answers the permissions the caller is
        // shown on the space, which the client reads once it opened its session.
        builder.Services.AddSingleton<ISpaceCapabilitiesDiscoveryEvaluator, Morph.Server.FSLogic.Authorization.DiscoveryEvaluator.SpaceCapabilitiesDiscoveryEvaluator>();
        // space files: the file retriever (the files of a space and of its catalog items, through the space's agent), the
        // resolver through which a run of the agent reaches the files of a server space (the initiator's rights checked), and
        // the server's file manager of the remote locations (its engine, the sessions of each space, and the service the
        // remote files controllers call).
        builder.Services.AddSingleton<IServerFileRetrieverService, ServerFileRetrieverService>();
        builder.Services.AddSingleton<Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver, ServerSpaceFileResolver>();
        builder.Services.AddSingleton<Morph.DataDrivers.FileManager.IFileManagerEngineFactory, Morph.DataDrivers.FileManager.FileManagerEngineFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileManager.IFileManagerServiceFactory, Morph.Server.BusinessLogic.Services.FileManager.FileManagerServiceFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileManager.IFileManagerSessionRepository, Morph.Server.BusinessLogic.Services.FileManager.FileManagerSessionRepository>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileManager.IFileManagerSessionResolver, Morph.Server.BusinessLogic.Services.FileManager.FileManagerSessionResolver>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileManager.IFileManagerService, Morph.Server.BusinessLogic.Services.FileManager.FileManagerService>();
        // space files (the files pages): their downloads need a valid server licence (the filter answers 403 without one).
        builder.Services.AddScoped<ForbidNoLicenseAttribute>();
        // space files (recent sections): the usage tracker through which the TrackRecentSection filter of the files,
        // browse and other controllers records a visit, a queued hub that also drops the visits of deleted users and
        // spaces, over the user data repository (config/userdata.db: no file names its file).
        builder.Services.AddSingleton(_ => new Morph.Server.BusinessLogic.UserData.UserDataRepository(systemPathResolver.MapGlobalConfigPath("userdata.db")));
        builder.Services.AddSingleton(sp => new Morph.Server.BusinessLogic.Services.UsageTracker.RecentSectionsService(
            new TTLConcurrentDictionary<UserId, object>(), new TTLConcurrentDictionary<string, object>(),
            sp.GetRequiredService<Morph.Server.BusinessLogic.UserData.UserDataRepository>(), sp.GetRequiredService<IServerLogger>()));
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.UsageTracker.IRecentSectionsService>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.UsageTracker.RecentSectionsService>());
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.UsageTracker.SectionUsageTrackerCoordinator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.UsageTracker.ISectionUsageTracker>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.UsageTracker.SectionUsageTrackerCoordinator>());
        builder.Services.AddSingleton<IEventBusHandler>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.UsageTracker.SectionUsageTrackerCoordinator>());

        builder.Services.AddSingleton<IFileSystem>(fileSystem);
        builder.Services.AddSingleton<ISystemFolderProvider>(systemFolderProvider);
        builder.Services.AddSingleton<ISystemPathResolver>(systemPathResolver);
        builder.Services.AddSingleton<IApplicationPathMappingService>(systemPathResolver);
        builder.Services.AddScoped<ICurrentInitiatorContext, CurrentInitiatorContext>();
        builder.Services.AddScoped<ICurrentContext, CurrentContext>();
        builder.Services.AddScoped<RequireInitiatorContextAttribute>();
        builder.Services.AddSingleton<IHandleEncoder, HandleEncoder>();
        builder.Services.AddSingleton<ITasksLock, TasksLock>();
        builder.Services.AddSingleton<IIsServerCatalogAccessiblePiece, IsServerCatalogAccessiblePiece>();
        builder.Services.AddScoped<IRazorTemplateRender, RazorTemplateRenderer>();
        builder.Services.AddSingleton<IComputationsCollection, ComputationsCollection>();
        builder.Services.AddSingleton<ISslManager>(_ => SslManager.Instance);
        builder.Services.AddSingleton<ISslCertificateValidator>(sp => sp.GetRequiredService<ISslManager>());
        builder.Services.AddTriggerDrivers();
        // The database rows poller's connectors, tables and columns (its trigger mapper and trigger type routes).
        builder.Services.AddTriggerConfigurationProviders();
        // journal: the actions journal (its internal database is journal.db in the system folder; the start below
        // opens it), its settings and databases, the hubs that tell it of licence changes and of finished
        // computations, the journal read side the journal controllers receive (a query builder per request, the
        // records fetcher), the journal view rules, and the active user sessions of the administration.
        builder.Services.AddSingleton<IActionJournalSettingsResolver, ActionJournalSettingsResolver>();
        builder.Services.AddSingleton<IJournalConfigurationService, JournalConfigurationService>();
        builder.Services.AddSingleton<IActionsJournalService, ActionsJournalService>();
        builder.Services.AddSingleton<IEventBusHandler, JournalSignallingControlEventHub>();
        builder.Services.AddSingleton<IEventBusHandler, JournalComputationsEventHandlerHub>();
        builder.Services.AddTransient<IWorkflowsJournalQueryBuilder, WorkflowsJournalQueryBuilder>();
        builder.Services.AddSingleton<IWorkflowsJournalRecordsFetcher, WorkflowsJournalRecordsFetcher>();
        builder.Services.AddSingleton(typeof(IAuthorizationHandler), typeof(JournalAdminEntityViewAuthorizationHandler));
        builder.Services.AddSingleton(typeof(IAuthorizationHandler), typeof(JournalUserEntityViewAuthorizationHandler));
        builder.Services.AddSingleton<IJournalUserActionsDashboardService, JournalUserActionsDashboardService>();

        // in-process computing agent: the agents orchestrator with the bridge builder of the agent that runs in the
        // server's own process, the run-as accounts (started once the host serves, below), the agent's services (the
        // server-side ones of 021: the in-process repository, run session progress, result publishing, input data and
        // shared memory of the spaces; the space file resolver stands with the space files), the spaces' mutable states,
        // the computations mailbox, and the licence manager
        // of a server without a key (NoLicenseCachedLicenseManager: the engine refuses the runs); the capsule projection
        // the in-process repository takes is registered with the shared connectors.
        // The computations mailbox: its processing service (made at the start, below) hands the agents' run session
        // reports to the handlers of the computation they belong to (started, action completed, status text, finished,
        // start failed, the agent stopped) and the results the result manager took for finished computations
        // (ProtoResultManagerEventHub).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMailboxProcessingService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.IRunSessionFinishedGenericHandler, Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.RunSessionFinishedGenericHandler>();
        foreach (var handler in new[]
                 {
                     typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.RunSession1Started), typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.RunSession2ActionCompleted),
                     typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.RunSession3StatusTextOccured),
                     typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.RunSession4Finished), typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers.RunSession5StartFailed),
                     typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.ResultUploadedInResultManagerEventHandler),
                 })
        {
            builder.Services.AddSingleton(typeof(Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.IComputationMessageHandler), handler);
        }
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.IComputationMailboxMessageHandler, Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.AgentStoppedMessageHandler>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.IProtoResultManager, Morph.Server.BusinessLogic.ProtoResultManager>();
        builder.Services.AddSingleton<IEventBusHandler, ProtoResultManagerEventHub>();
        builder.Services.AddSingleton<ICachedLicenseKeyBuilder, CachedLicenseKeyBuilder>();
        builder.Services.AddSingleton<ICachedLicenseManager, NoLicenseCachedLicenseManager>();
        builder.Services.AddSingleton<ICachedDatatypesMap, CachedDatatypesMap>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Helper.ITimerFactory, Morph.Server.BusinessLogic.Helper.TimerFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.LeaseManager.IDateTimeProvider, Morph.Server.BusinessLogic.ComputingAgents.LeaseManager.DateTimeProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.LeaseManager.ILeaseManager<IComputingAgent>, Morph.Server.BusinessLogic.ComputingAgents.LeaseManager.LeaseManager<IComputingAgent>>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.IAgentsOrchestratorMailBox, AgentsOrchestratorMailBox>();
        builder.Services.AddSingleton<IComputationsMailboxService, Morph.Server.BusinessLogic.Services.ComputationServices.ComputationsMailboxService>();
        builder.Services.AddSingleton<IComputingAgentBridgeBuilder, Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy.InProcComputingAgentBridgeBuilder>();
        builder.Services.AddSingleton<IComputingAgentBridgeFactory, ComputingAgentBridgeFactory>();
        builder.Services.AddSingleton<IAgentsOrchestrator, AgentsOrchestrator>();
        builder.Services.AddSingleton<IComputingAgentContextBuilderFactory, ComputingAgentContextBuilderFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions.IRemoteRemoteAgentsSessionManager, Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions.RemoteRemoteAgentsSessionManager>();

        // the dispatcher's FastLine server: the pipe of the dispatcher's id through which an agent with a session the
        // server gave it uploads its results and downloads its input, with the upload and download handlers, as the 021
        // gRPC dispatcher module registers them (that module stays out, on AgentDispatcherStreamingRpcController).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.AgentSdk.Model.AgentDispatcherConfiguration>();
        builder.Services.AddSingleton(sp => (Morph.AgentContracts.Authentication.IRemoteAgentsSessions)sp.GetRequiredService<Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions.IRemoteRemoteAgentsSessionManager>());
        foreach (var handler in new[] { typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.RunSessionResultUploadHandler), typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.RunSessionResultWithPreviewUploadHandler), typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.PartialResultUploadHandler) })
        {
            builder.Services.AddSingleton(typeof(Morph.AgentContracts.FastLine.IFastLineUploadHandler), handler);
        }
        foreach (var handler in new[] { typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.InputDataDownloadHandler), typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.BenchmarkDownloadHandler), typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.CatalogResultDatasetDownloadHandler), typeof(Morph.Server.BusinessLogic.AgentSdk.FastLine.InputDatasetByTicketDownloadHandler) })
        {
            builder.Services.AddSingleton(typeof(Morph.AgentContracts.FastLine.IFastLineDownloadHandler), handler);
        }
        builder.Services.AddHostedService<Morph.Server.BusinessLogic.AgentSdk.FastLine.DispatcherFastLineService>();

        builder.Services.AddSingleton<IRunAsAccountsManager, RunAsAccountsManager>();
        // the watchdog: a worker that fails while running gets its restart scheduled (and the admin a mail).
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AgentsWatchdogEventHub>();
        builder.Services.AddSingleton<IComputingAgentResolvingService, ComputingAgentResolvingService>();
        builder.Services.AddSingleton<IRunAsAccountsDashboardService, RunAsAccountsDashboardService>();
        // the computer's memory (the memory usage service over the platform's memory figures, refreshed by its hub from the
        // agents' metrics) and the admin dashboard.
        builder.Services.AddSingleton<Morph.CSContracts.Util.IMemoryInfoRetriever, Morph.CSContracts.Util.PlatformMemoryInfoRetriever>();
        builder.Services.AddSingleton<IAgentsMemoryUsageService, Morph.Server.BusinessLogic.ComputingAgents.AgentsMemoryUsageService>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AgentsMemoryUsageEventHub>();
        // the agents' workload: a memory rule triggered or released on an agent is handed to the rule handlers (fail the
        // running computations, reject new ones).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.IAgentMemoryRuleHandler, Morph.Server.BusinessLogic.ComputingAgents.FailRunningComputationsAgentRuleHandler>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.IAgentMemoryRuleHandler, Morph.Server.BusinessLogic.ComputingAgents.RejectNewComputationsAgentRuleHandler>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.IAgentsWorkloadManagementService, Morph.Server.BusinessLogic.ComputingAgents.AgentsWorkloadManagementService>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.AgentWorkloadManagementEventHub>();
        // the agents' log events, written to the server log (the in-process agent's through its Serilog sink, set at the start below).
        builder.Services.AddSingleton<IAgentSerilogLogEventRoutingService, AgentSerilogLogEventRoutingService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.AdminDashboard.IAdminDashboardService, Morph.Server.BusinessLogic.Services.AdminDashboard.AdminDashboardService>();
        builder.Services.AddSingleton<IServiceAccountResolver, ServiceAccountResolver>();
        builder.Services.AddSingleton<IFileUtils, FileUtils>();
        builder.Services.AddSingleton<IAccessAuditService, AccessAuditService>();
        builder.Services.AddSingleton<IFilePathMapper, FilePathMapper>();
        builder.Services.AddSingleton<IFolderCompareUtility, FolderCompareUtility>();
        builder.Services.AddSingleton<IJobRegistrationService, JobRegistrationService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FilesLookup.IFilesLookupUtility, Morph.Server.BusinessLogic.Services.FilesLookup.FilesLookupUtility>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DatasetOperations.IDatasetOperationsUtility, Morph.Server.BusinessLogic.Services.DatasetOperations.DatasetOperationsUtility>();
        builder.Services.AddSingleton<IAgentLocalDatasetExchangeStore, AgentLocalDatasetExchangeStore>();
        builder.Services.AddSingleton<IDatasetExchangeTicketResolver, LocalDatasetExchangeTicketResolver>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.DatasetExchange.IInputDatasetTicketService, Morph.Server.BusinessLogic.Services.DatasetExchange.InputDatasetTicketService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.OutgoingSsl.ISslManagerConfigurationAdapter, Morph.Server.BusinessLogic.Services.OutgoingSsl.SslManagerConfigurationAdapter>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.OutgoingSsl.IOutgoingSslConfigurationApplier, Morph.Server.BusinessLogic.Services.OutgoingSsl.OutgoingSslConfigurationApplier>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionManagerAdapter>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.ILicenseAgentProvider, Morph.Server.BusinessLogic.ComputingAgentsProviders.LicenseAgentProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IMorphProjectAgentProvider, Morph.Server.BusinessLogic.ComputingAgentsProviders.MorphProjectAgentProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IMorphDocumentationAgentProvider, Morph.Server.BusinessLogic.ComputingAgentsProviders.MorphDocumentationAgentProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IFileSystemAgentProvider, Morph.Server.BusinessLogic.ComputingAgentsProviders.FileSystemAgentProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IDatatypesMapAgentProvider, Morph.Server.BusinessLogic.ComputingAgentsProviders.DatatypesMapAgentProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.ICurrentAgentConfigurationService, Morph.Server.BusinessLogic.ComputingAgentsProviders.AgentConfigurationService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IVirtualProjectRepository, Morph.Server.BusinessLogic.ComputingAgentsProviders.VirtualProjectRepository>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IAgentRunSessionFactory, Morph.Server.BusinessLogic.ComputingAgentsProviders.AgentRunSessionFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionModelBuilder, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionModelBuilder>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IAgentRunSessionResultProcessor, Morph.Server.BusinessLogic.ComputingAgentsProviders.AgentRunSessionResultProcessor>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionResultPublisherFactory, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionResultPublisherFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionResultPublishingService, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionResultPublishingService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionInputDataRetrieveService, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionInputDataRetrieveService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionInputDataReaderFactory, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionInputDataReaderFactory>();
        builder.Services.AddSingleton<IProgress<Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionEvent>, Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy.InProcAgentRunSessionProgress>();
        builder.Services.AddSingleton<IProgress<Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionProviderEvent>, Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy.InProcAgentRunSessionProviderProgress>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy.CachedInProcRepositoryService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.ICachedRepositoryService>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy.CachedInProcRepositoryService>());
        builder.Services.AddSingleton<ICachedConnectorRetriever>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy.CachedInProcRepositoryService>());
        builder.Services.AddSingleton<IServerCatalogShimFactory, ServerCatalogShimFactory>();
        builder.Services.AddSingleton<IServerIssuesShimFactory, ServerIssuesShimFactory>();
        builder.Services.AddSingleton<ISharedMemoryShimFactory, SharedMemoryShimFactory>();
        builder.Services.AddSingleton<IServerCredentialVault>(sp => (IServerCredentialVault)sp.GetRequiredService<IProviderCredentialsVault>());
        builder.Services.AddSingleton<Morph.CSContracts.Util.IFreezerService, Morph.CSContracts.Util.FreezerService>();
        builder.Services.AddSingleton<ISpaceMutableStateService, SpaceMutableStateService>();
        builder.Services.AddSingleton<Morph.CSContracts.MutableStates.ISharedMemoryShim, SpaceSharedMemoryService>();
        // The capsule store of the spaces (the per-user credentials of a connector, in a capsules database in the space
        // folder, encrypted with a per-space key the server vault keeps), which the capsule projection reads.
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.ICapsuleRouterRegistry, Morph.Server.BusinessLogic.Capsules.CapsuleRouterRegistry>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.ICapsuleRepositoryProvider, Morph.Server.BusinessLogic.Capsules.CapsuleRepositoryProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.ICapsuleEncryptionKeyProvider, Morph.Server.BusinessLogic.Capsules.CapsuleEncryptionKeyProvider>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.ICapsulePayloadCodec, Morph.Server.BusinessLogic.Capsules.CapsulePayloadCodec>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.ICredentialCapsuleStore, Morph.Server.BusinessLogic.Capsules.CredentialCapsuleStore>();
        // Which store holds a connector's mutable state (the space's, or the capsule of a per-user connector).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.IEffectiveMutableStateProviderResolver, Morph.Server.BusinessLogic.Capsules.EffectiveMutableStateProviderResolver>();
        builder.Services.AddSingleton<ISystemScopedConnectorsService, Morph.Server.BusinessLogic.Capsules.SystemScopedConnectorsService>();
        // The capsules' housekeeping: once the server has started, and when a connector or a user account goes, the
        // capsules left without their connector or user are deleted.
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Capsules.ICapsuleHousekeepingService, Morph.Server.BusinessLogic.Capsules.CapsuleHousekeepingService>();
        builder.Services.AddSingleton<IEventBusHandler, CapsuleCleanupEventHub>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionInputDataStorage, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionInputDataStorage>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.ComputingAgentsProviders.IRunSessionOutputStreamsStorage, Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionOutputStreamsStorage>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.IInitiatorContextResolver, Morph.Server.BusinessLogic.InitiatorContextResolvingService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.Boards.ISpaceBoardsChartsService, Morph.Server.BusinessLogic.Services.Boards.SpaceBoardsChartsService>();
        builder.Services.AddSingleton<ResultManagerService>();
        builder.Services.AddSingleton<IResultManagerService>(sp => sp.GetRequiredService<ResultManagerService>());
        builder.Services.AddSingleton<Morph.Server.FSLogic.Interfaces.IDateTimeProvider>(sp => (Morph.Server.BusinessLogic.ComputingAgents.LeaseManager.DateTimeProvider)sp.GetRequiredService<Morph.Server.BusinessLogic.ComputingAgents.LeaseManager.IDateTimeProvider>());
        builder.Services.AddTransient(typeof(ITTLConcurrentDictionary<,>), typeof(TTLConcurrentDictionary<,>));
        // The trigger host of the in-process agent, with its in-process response sender and data store client, which
        // hand the executors' messages and data to the server's trigger coordinator side: the persistence coordinator and
        // the router, also a queued hub of the bus (it starts the spaces' trigger processing once the server has started, and
        // when a space's task feature starts later, and hands the run-as account, agent and gateway events to the coordinators).
        Morph.Server.FSLogic.EventBusHandlers.TriggersIoCConfiguration.AddTriggersAgentIoCConfiguration(builder.Services, services =>
        {
            services.AddSingleton<Morph.Server.FSLogic.Triggers.IHostedExecutorResponseSender, InProcHostedExecutorResponseSender>();
            services.AddSingleton<Morph.Server.FSLogic.Triggers.ITriggersDataStoreClient, Morph.Server.FSLogic.Triggers.Executors.TriggersDataStoreClientInProc>();
            Morph.Server.FSLogic.EventBusHandlers.TriggersIoCConfiguration.AddTriggerExecutors(services);
        });
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileMonitorService.IFileMonitorServiceManager, Morph.Server.BusinessLogic.Services.FileMonitorService.FileMonitorService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileMonitorService.IFileMonitorService>(sp => (Morph.Server.BusinessLogic.Services.FileMonitorService.IFileMonitorService)sp.GetRequiredService<Morph.Server.BusinessLogic.Services.FileMonitorService.IFileMonitorServiceManager>());
        builder.Services.AddSingleton(sp => ActivatorUtilities.CreateInstance<TriggerHostToCoordinatorRouter>(sp));
        builder.Services.AddSingleton<ITriggerHostToCoordinatorRouter>(sp => sp.GetRequiredService<TriggerHostToCoordinatorRouter>());
        builder.Services.AddSingleton<IEventBusHandler>(sp => sp.GetRequiredService<TriggerHostToCoordinatorRouter>());
        // The router's webhook processor, and the handler it makes per webhook (each with a mailbox of its own): they
        // take the webhook gateway's messages service (IWebHookGatewayMessagesService), which the web automation gives.
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.ITriggerWebhookProcessor>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.TriggerWebhookProcessor>(sp));
        builder.Services.AddTransient<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.ITriggerWebhookHandler>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.TriggerWebhookHandler>(sp));
        builder.Services.AddTransient<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.ITriggerWebhookMailbox, Morph.Server.BusinessLogic.Services.RealtimeWebhooks.TriggerWebhookMailbox>();
        // The handler of a gateway endpoint bound to a task (one per endpoint, each with a mailbox of its own).
        builder.Services.AddTransient<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.IWebHookTaskTriggerHandler, Morph.Server.BusinessLogic.Services.RealtimeWebhooks.WebHookTaskTriggerHandler>();
        builder.Services.AddTransient<Morph.Server.BusinessLogic.Services.RealtimeWebhooks.IWebHookTaskTriggerMailbox, Morph.Server.BusinessLogic.Services.RealtimeWebhooks.WebHookTaskTriggerMailbox>();
        builder.Services.AddSingleton<Morph.Server.FSLogic.Triggers.ITriggerDataPersistenceCoordinator, Morph.Server.FSLogic.Triggers.TriggerDataPersistenceCoordinator>();

        // custom API server: the module (AddCustomApiServer: route parser, middleware pipeline, endpoint and environment
        // stores, modules orchestrator, credentials, transaction samples and metrics), the request engine the traffic
        // entry point hands each request to, and the request builder and stream copier of the web host.
        // Its route (web-api/{environment-url-prefix}/{path}, the public URL of an endpoint) is mapped below. The entry
        // point is made at the first request there, with the computations service its endpoint handler hands runs to: that
        // takes the agents' space file resolver (in-process agent) and the trigger webhook processor (web automation).
        Morph.Server.BusinessLogic.Services.CustomApiServer.CustomApiServerIocConfiguration.AddCustomApiServer(builder.Services);
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.CustomApiServer.IApiRequestEngine, Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRequestEngine>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.CustomApiServer.IHttpStreamCopierAdapter, Middleware.CustomApiServer.HttpStreamCopierAdapter>();
        builder.Services.AddSingleton<Middleware.CustomApiServer.IAdaptedHttpRequestBuilder, Middleware.CustomApiServer.AdaptedHttpRequestBuilder>();
        builder.Services.AddSingleton<Middleware.CustomApiServer.ApiTrafficEntryPoint>();
        // The OData endpoints of an API server (odata/{environment-url-prefix}/{path}, the public URL their DTO builder gives,
        // mapped below): the OData routing and execution middleware (AddODataApiServer) with the handler of their requests, in
        // a pipeline of their own (BuildPipelineExecutor) run by a request engine and an entry point of their own, which also
        // serves the empty path (the service document).
        Morph.Server.BusinessLogic.Services.CustomApiServer.ODataServerIocConfiguration.AddODataApiServer(builder.Services);
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers.IODataEndpointHandler>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers.ODataHandler>());
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers.IODataModuleHandler>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers.ODataHandler>());
        builder.Services.AddKeyedSingleton("odata", (sp, _) =>
        {
            var odataEngine = ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRequestEngine>(sp, Morph.Server.BusinessLogic.Services.CustomApiServer.ODataServerIocConfiguration.BuildPipelineExecutor(sp));
            var odataEntryPoint = ActivatorUtilities.CreateInstance<Middleware.CustomApiServer.ApiTrafficEntryPoint>(sp, odataEngine);
            odataEntryPoint.AllowEmptyUrlSegment = true;
            return odataEntryPoint;
        });
        // The hub that starts the modules on the core start (ApiServerConfigurationsEventHub) is registered with web
        // automation (above); the one that keeps the transaction registry (the request samples of the endpoints, dropped
        // with their endpoint, environment or space) here.
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.ApiServerTransactionTrackerEventHub>();
        // The locks of the API server databases, and the computations service the routed endpoint handler hands a
        // task run to (made when first asked for: the finished policies, catalog start profiles and signal strategies it
        // takes are registered with the tasks and catalog modules).
        builder.Services.AddSingleton<Morph.Server.FSLogic.Interfaces.ISyncReadWriteLockFactory, Morph.Server.FSLogic.SyncReadWriteLockFactory>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.IComputationsManagementService>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationsManagementService>(sp));
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy.IComputationFinishedPolicyFactory>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy.ComputationFinishedPolicyFactory>(sp));
        // What the finished policies and the result validators fetch from the container, one per computation (each is
        // initialized for it): the dismissal of the run a new one replaces, and the message usage check of a gateway endpoint.
        builder.Services.AddTransient<Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy.DismissLinkedComputationFinishedStrategy>();
        builder.Services.AddTransient<Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators.GatewayEndpointUsageValidator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.ISignalNotificationStrategyResolver>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.SignalNotificationStrategyResolver>(sp));
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ICatalogItemStartProfileBuilder<Morph.Server.BusinessLogic.Services.ComputationServices.CatalogStartOptions.StartItem>>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.ComputationServices.CatalogItemStartProfileBuilder>(sp));
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ICatalogItemStartProfileBuilder<Morph.Server.BusinessLogic.Services.ComputationServices.CatalogStartOptions.RunCommand>>(sp => ActivatorUtilities.CreateInstance<Morph.Server.BusinessLogic.Services.ComputationServices.CatalogCommandStartProfileBuilder>(sp));

        // file uploads by upload ticket: the uploads service (the upload contexts of a task, catalog item or web task, and
        // their files, kept in the uploads folder of the settings), the quarantine with its scanner (Windows Defender: where
        // it is not, a file goes unscanned), the transfer into the space and the pull of a web task's uploads, and the
        // orchestrator (a queued hub of finished computations) that runs a computation's upload flow; with them the start
        // handlers of the computations mailbox (a queued computation's upload flow or its run session on the space's agent),
        // which take them, and the memory barrier of the run-as accounts. The start below initializes them.
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.IFileUploadsService, Morph.Server.BusinessLogic.Services.FileUploads.FileUploadsService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.IQuarantineFileScanner, Morph.Server.BusinessLogic.Services.FileUploads.WindowsDefenderScanner>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.IUploadsQuarantineService, Morph.Server.BusinessLogic.Services.FileUploads.UploadsQuarantineService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.IUploadTransferService, Morph.Server.BusinessLogic.Services.FileUploads.UploadTransferService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.IWebTaskUploadPuller, Morph.Server.BusinessLogic.Services.FileUploads.WebTaskUploadPuller>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.UploadOrchestrator>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.FileUploads.IUploadOrchestrator>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.FileUploads.UploadOrchestrator>());
        builder.Services.AddSingleton<IEventBusHandler>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.FileUploads.UploadOrchestrator>());
        builder.Services.AddSingleton<IComputationsMemoryBarrier, ComputationsMemoryBarrier>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.IComputationMailboxMessageHandler, Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.StartComputationMessageRequestHandler>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.IComputationMailboxMessageHandler, Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.StartRunSessionMessageRequestHandler>();
        // A user's cancel or dismiss of a computation (the upload flow's cancellation first, where it applies).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.Uploads.IUploadCancellationStrategy, Morph.Server.BusinessLogic.Services.ComputationServices.Uploads.UploadCancellationStrategy>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.IComputationMessageHandler, Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.UserRequestedComputationCancellationOrDismissEventHandler>();

        builder.Services.Configure<RouteOptions>(options =>
        {
            options.ConstraintMap[IdNotationConstants.identity_provider_id.Item] = typeof(IdPIdRouteRouteConstraint);
            options.ConstraintMap[IdNotationConstants.role_id.Item] = typeof(RoleIdRouteRouteConstraint);
            options.ConstraintMap[IdNotationConstants.user_id.Item] = typeof(UserIdRouteRouteConstraint);
            options.ConstraintMap[IdNotationConstants.user_group_id.Item] = typeof(UserGroupIdRouteRouteConstraint);
            options.ConstraintMap[IdNotationConstants.user_login_id.Item] = typeof(UserLoginIdRouteRouteConstraint);
            options.ConstraintMap[IdNotationConstants.api_environment_id.Item] = typeof(ApiServerEnvironmentRouteRouteConstraint);
        });
        builder.Services
            .AddControllersWithViews(options =>
            {
                options.Filters.Add<ModelStateValidationFilter>();
                options.ModelBinderProviders.Insert(0, new MessageModelBinderProvider());
            })
            .AddNewtonsoftJson(options =>
            {
                options.SerializerSettings.ContractResolver = new Serialization.SelectiveCamelCaseResolver();
                options.SerializerSettings.Converters.Add(new UserIdJsonConverter());
                options.SerializerSettings.Converters.Add(new UserLoginIdJsonConverter());
            });
        // notifications and the user actions journal: the hub that journals the users' actions (sign-in and sign-out,
        // tasks, files and folders, connectors ...) raised on the bus, through the journal's serializer.
        builder.Services.AddSingleton<Morph.Server.FSLogic.ActionsJournal.EventBaseWithContextSerializer>();
        builder.Services.AddSingleton<IEventBusHandler, JournalUserActionsEventHandlerHub>();
        builder.Services.AddSingleton<ISignalRConnections, SignalRConnections>();
        builder.Services.AddSingleton<ISignalRUpgradedConnections, SignalRUpgradedConnections>();
        // The hub's payloads are the API's DTOs, named for Newtonsoft (EventSourceDto's "st", "sd", "t"), and the desktop's
        // ComputationMonitor reads them with the Newtonsoft protocol: the hub writes them with it too.
        builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();
        // mail settings: the spaceless repository (spacelessrepo in the system folder) that keeps the connector an
        // administrator imports from a space to send the server's e-mail, and its manager.
        builder.Services.AddSingleton<ISpacelessRepository, SpacelessRepository>();
        builder.Services.AddSingleton<ISpacelessConnectorManager, SpacelessConnectorManager>();
        // The server's e-mail sender (the notifications and the test message of the mail settings).
        builder.Services.AddSingleton<IEmailSender, Morph.Server.BusinessLogic.Services.EmailSender>();

        // notifications: the web console's notifications service (one instance for both of its interfaces), which
        // queues each notification and sends it through the hub context from its consumer; the signal notification
        // strategies the computations take (Generic, Task and Muted, by their type); and the hubs that turn the
        // bus's events into notifications (the dashboards, user sessions, web tasks, issues, failed computations,
        // the closing of a signed-out session's connections, the admin dashboard and the spaces dashboard). Not registered:
        // UserSessionEventHandler, a second copy of the user sessions hub (the bus makes all its hubs at once, so one that
        // cannot be made stops every hub).
        builder.Services.AddSingleton<Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.ICustomApiEndpointDtoBuilder, Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.CustomApiEndpointDtoBuilder>();
        builder.Services.AddSingleton<SignalRNotificationConsumer>();
        builder.Services.AddSingleton<NotificationsService>();
        builder.Services.AddSingleton<INotificationsService>(sp => sp.GetRequiredService<NotificationsService>());
        builder.Services.AddSingleton<ISignalNotifications>(sp => sp.GetRequiredService<NotificationsService>());
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.IComputationSignalNotificationStrategy, Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.GenericSignalNotificationStrategy>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.IComputationSignalNotificationStrategy, Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.TaskSignalNotificationStrategy>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.IComputationSignalNotificationStrategy, Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy.MutedSignalNotificationStrategy>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.IFailedComputationsManager, Morph.Server.BusinessLogic.FailedComputationsManager>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.ServerGlobalDashboardSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.RunAsAccountsDashboardSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.TasksCollectionDashboardSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.CustomApiServerEndpointsDashboardSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.UsersSessionSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.WebTasksDashboardSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SpaceIssuesServiceEventHub>();
        // the issues' lifecycle (its periodic checks of the spaces' issues, run by its hub); the hubs that drop a space's
        // mutable state provider when its repository changes, hand the outgoing SSL settings to the agents, and take the
        // agents' messages the server ignores.
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.Boards.IIssuesLifecycleService, Morph.Server.BusinessLogic.Services.Boards.IssuesLifecycleService>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.IssuesLifecycleEventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.RepositoryChangedEventHandler>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.OutgoingSslSettingEventsHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.IgnoredCsMessagesEventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.FailedComputationSessionsServiceEventHub>();
        builder.Services.AddSingleton<IEventBusHandler, SignalRConnectionShutdownHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.AdminDashboardSignalREventHub>();
        builder.Services.AddSingleton<IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification.SpacesCollectionDashboardSignalREventHub>();

        // what the in-build controllers take that nothing registered: the recent sections a user's home page lists (the
        // tracker's service above), the server's debug info file, the repository hot swap of a space, the agents' stream
        // transfer check, the user groups directory (refused, as the users directory is, until its authorization handler
        // stands), the catalog environment of a space, the HTTP context of the Windows sign-in, and the OData endpoints of
        // the custom API server (their handler, DTO builder and request samples).
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.UsageTracker.IRecentSectionsRetriever>(sp => sp.GetRequiredService<Morph.Server.BusinessLogic.Services.UsageTracker.RecentSectionsService>());
        builder.Services.AddSingleton<IServerDebugInfoService, ServerDebugInfoService>();
        builder.Services.AddSingleton<IRepositoryHotSwapService, RepositoryHotSwapService>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.AgentSdk.Benchmarks.IStreamTransferBenchmarkService, Morph.Server.BusinessLogic.AgentSdk.Benchmarks.StreamTransferBenchmarkService>();
        builder.Services.AddSingleton<IUserGroupsDirectoryService, Morph.Server.BusinessLogic.Services.IdentityManagement.UserGroupsDirectoryService>();
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddSingleton<Morph.Server.WebConsole.DtoBuilders.V1.ICatalogEnvironmentDtoBuilder, Morph.Server.WebConsole.DtoBuilders.V1.CatalogEnvironmentDtoBuilder>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers.ODataHandler>();
        builder.Services.AddSingleton<Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.IODataEndpointDtoBuilder, Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.ODataEndpointDtoBuilder>();
        builder.Services.AddSingleton<Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions.IODataRequestSamplesRegistryService, Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions.ODataRequestSamplesRegistryService>();

        var app = builder.Build();

        // sign-in: what the server start does before it serves (the start that runs it stands nowhere): the
        // identities tables, the keys of the vault, the identity providers, then the identities of the service users.
        // A vault whose master keys cannot be protected here (Windows data protection and no key folder) throws
        // PlatformNotSupportedException: the server runs on without identities, and every request that needs one
        // (the sign-in, the anonymous initiator of the pages) fails.
        app.Services.GetRequiredService<IdentityManagementDbContext>().Init();
        app.Services.GetRequiredService<IConfigurationsDbContext>().Init(); // configurations database
        try
        {
            app.Services.GetRequiredService<IDbSignatureKeyConfiguration>().InitAsync().GetAwaiter().GetResult();
            app.Services.GetRequiredService<IdPIntegrationProvidersManager>().Initialize();
            app.Services.GetRequiredService<IEvaluatedUserIdentitiesService>().InitAsync().GetAwaiter().GetResult();
        }
        catch (PlatformNotSupportedException exception)
        {
            serverLogger.LogCritical(exception, "The server vault does not open on this platform: no user identities, no sign-in");
        }

        // web automation: the gateway key pairs are read out of the vault (a vault that does not open is logged).
        app.Services.GetRequiredService<Morph.Server.FSLogic.WebHooks.WebhookGatewayKeystore>().Init();

        // journal: the start opens the journal databases and starts the writing of queued events (nothing else starts it).
        app.Services.GetRequiredService<IActionsJournalService>().InitializeAsync(CancellationToken.None).GetAwaiter().GetResult();

        // file uploads by upload ticket: the uploads and quarantine folders, and the orchestrator's pump.
        app.Services.GetRequiredService<Morph.Server.BusinessLogic.Services.FileUploads.IFileUploadsService>().Initialize();
        app.Services.GetRequiredService<Morph.Server.BusinessLogic.Services.FileUploads.IUploadsQuarantineService>().Initialize();
        app.Services.GetRequiredService<Morph.Server.BusinessLogic.Services.FileUploads.IUploadOrchestrator>().Initialize();

        // The start of the server core (the start that would run it stands nowhere): once the host
        // serves, the core services count as started, and the hubs of the features start theirs on the
        // ServerCoreServicesStartedEvent this raises; the multiplexer hub marks the server started
        // when all of them have. The event names the system user as its initiator: where the service
        // users have no identities it cannot be raised, the host logs the failure, and the server stays
        // starting (its pages then answer the status page).
        // spaces: before it, the core start loads the spaces from the spaces root of the settings (nothing else
        // loads them), which creates the Default space in the name of the system user, as the core event does (so
        // without identities both fail; the step is taken all the same, as the tasks hub reports its start).
        // Loaded here rather than when the manager is built, the load's events reach the hubs that take the
        // manager (the space tasks one) once the manager stands.
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            try
            {
                app.Services.GetRequiredService<ISpacesManager>().LoadSpacesAsync(app.Services.GetRequiredService<ISettingsManager>().CurrentSettings).GetAwaiter().GetResult();
            }
            finally
            {
                app.Services.GetRequiredService<IGlobalServerStatusService>().SetStep(GlobalServerStatus.CoreServicesStarted);
            }
        });

        // in-process computing agent: the start of the run-as accounts, once the host serves (as the server's own start
        // would): the data types map of the system folder is read, and the in-process agent (with the workers of the
        // settings) is started and handed the server's configuration, licence key (none) and data types map.
        app.Lifetime.ApplicationStarted.Register(() => _ = Task.Run(async () =>
        {
            try
            {
                // The in-process agent's Serilog events (its scope) are also written to the server log, marked with the agent.
                Morph.Server.BusinessLogic.Logging.ServerLogSink.ConfigureInProcAgentLogging(app.Services.GetRequiredService<IAgentSerilogLogEventRoutingService>(), app.Services.GetRequiredService<IAgentsOrchestrator>());
                app.Services.GetRequiredService<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMailboxProcessingService>();
                app.Services.GetRequiredService<ResultManagerService>().Initialize();
                app.Services.GetRequiredService<ICachedDatatypesMap>().Initialize();
                // The trigger host of the in-process agent takes commands once started (as the agent's own start does it).
                await app.Services.GetRequiredService<Morph.Server.FSLogic.Triggers.HostedExecutors.ITriggerExecutorsHostingService>().StartAsync(app.Lifetime.ApplicationStopping);
                await app.Services.GetRequiredService<IRunAsAccountsManager>().StartAllAndWaitInitializationCompletedAsync(app.Lifetime.ApplicationStopping);
            }
            catch (Exception exception)
            {
                serverLogger.LogException(exception, "The computing agents did not start");
            }
        }));

        app.UseExceptionHandler("/Home/Error");
        app.UseStatusCodePagesWithReExecute("/StatusCode/Error/{0}");
        app.UseStopPageMiddleware(); // while the server is not started (starting, stopping), pages answer the status page
        // and API calls (but the status call) answer 503, hubs are closed
        app.UseWhen(context => !context.RequestServices.GetRequiredService<IGlobalServerStatusService>().IsReady(), branch => branch.UseStopPageApiMiddleware());
        app.UseRequestRewriteMiddleware();
        app.UseSignlRCors();
        app.UseRouting();
        app.UseCors(); // spaces: see AddCors above
        app.UseAuthentication(); // first administrator: the "Windows" scheme of the rescue route, see above
        app.UseAuthorization();
        app.MapControllerRoute("statusPage", "status/page", new { controller = "StatusPage", action = "Index" });
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        app.MapHub<NotificationsHub>("/computations-hub");
        // custom API server: every request under web-api/ goes to the traffic entry point (all methods).
        app.Map("web-api/{" + Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerConstants.CustomUrlPrefixKey + "}/{**path}",
            context => context.RequestServices.GetRequiredService<Middleware.CustomApiServer.ApiTrafficEntryPoint>().RequestDelegate(context));
        // the OData endpoints: every request under odata/ goes to the OData entry point.
        app.Map("odata/{" + Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerConstants.CustomUrlPrefixKey + "}/{**path}",
            context => context.RequestServices.GetRequiredKeyedService<Middleware.CustomApiServer.ApiTrafficEntryPoint>("odata").RequestDelegate(context));
        return app;
    }
}
