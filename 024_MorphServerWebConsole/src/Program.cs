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
        // Not added yet: the space tasks and data catalog modules (AddSpaceTask, AddDataCatalog), whose hubs
        // start those features and report their core start. The hubs take the spaces manager, which the bus
        // then builds at its first event; building it creates the default space in the name of the system
        // user, which fails where the service users have no identities (Linux: see sign-in below), and the
        // bus with it.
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
        builder.Services.AddSingleton<IProviderCredentialsVault>(_ => new ServerCredentialVault(systemPathResolver.PasswordVaultPath, "<server-credentials-vault-password>"));
        builder.Services.AddSingleton<IIdPProvidersFactory, IdPProvidersFactory>();
        builder.Services.AddSingleton<IIdPCredentialsManager, IdPCredentialsManager>();
        builder.Services.AddSingleton<IdPIntegrationProvidersManager>();
        builder.Services.AddSingleton<IIdPIntegrationProvidersManager>(sp => sp.GetRequiredService<IdPIntegrationProvidersManager>());
        builder.Services.AddSingleton<IIdPDefinitionResolver>(sp => sp.GetRequiredService<IdPIntegrationProvidersManager>());
        builder.Services.AddSingleton<IUserSessionService, UserSessionService>();
        builder.Services.AddSingleton<IAuthService, AuthService>();
        builder.Services.AddSingleton<IGlobalServerStatusService, GlobalServerStatusService>();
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
        builder.Services.AddSingleton<IUserSignInHandler, IntIdPPwdAuthenticationProvider>();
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
                 })
        {
            builder.Services.AddSingleton(typeof(IAuthorizationHandler), handler);
        }
        builder.Services.AddSingleton<IAuthorizationHandlerContextFactory, DefaultAuthorizationHandlerContextFactory>();
        builder.Services.AddSingleton<IAuthorizationHandlerProvider, DefaultAuthorizationHandlerProvider>();
        // The policy validator and the evaluator the service keeps are read nowhere (and implemented nowhere).
        builder.Services.AddSingleton<IAuthorizationService>(sp => new DefaultAuthorizationService(null,
            sp.GetRequiredService<IAuthorizationHandlerContextFactory>(), sp.GetServices<IAuthorizationHandler>().ToArray(), null));

        // spaces: the spaces manager, loaded from the spaces root of the settings when it is first
        // asked for (nothing else loads it), with the space collection it keeps, the shared connectors
        // repository each space gets, the features service (the licence is read nowhere: see
        // NoLicenseServerFeaturesService) and the filter that gives a request its space.
        // The bus builds its handlers at its first event, which may be a log line of this load: a handler
        // that receives the spaces manager would then ask for it again from inside its own factory.
        builder.Services.AddSingleton<ICryptor>(sp => new Cryptor(sp.GetRequiredService<ISettingsManager>().CurrentSettings));
        builder.Services.AddSingleton<IServerSpaceAccessConfigReader, ServerSpaceAccessConfigReader>();
        builder.Services.AddSingleton<IServerSpacesCollectionFactory, ServerSpacesCollectionFactory>();
        builder.Services.AddSingleton<ISpaceStorageConfigurationFactory, SpaceStorageConfigurationFactory>();
        builder.Services.AddSingleton<ISpaceSharedConnectorsService, SpaceSharedConnectorsService>();
        builder.Services.AddSingleton<IServerFeaturesService, NoLicenseServerFeaturesService>();
        builder.Services.AddSingleton(sp =>
        {
            var spacesManager = ActivatorUtilities.CreateInstance<SpacesManager>(sp);
            spacesManager.LoadSpacesAsync(sp.GetRequiredService<ISettingsManager>().CurrentSettings).GetAwaiter().GetResult();
            return spacesManager;
        });
        builder.Services.AddSingleton<ISpacesManager>(sp => sp.GetRequiredService<SpacesManager>());
        builder.Services.AddSingleton<ISpacesService>(sp => sp.GetRequiredService<SpacesManager>());
        builder.Services.AddScoped<RequireSpaceContextAttribute>();
        // The spaces list (like the task runs) names the CORS policy "RunTasks", which no file defines: the
        // CORS middleware runs, and with no such policy it adds no CORS headers (same-origin callers only).
        builder.Services.AddCors();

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
        // journal: the actions journal (its internal database is journal.db in the system folder; the start below
        // opens it), its settings and databases, the hubs that tell it of licence changes and of finished computations, the journal read side the
        // journal controllers receive (a query builder per request, the records fetcher), the journal view rules, and the
        // active user sessions of the administration.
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
        builder.Services.AddSingleton<ISignalRConnections, SignalRConnections>();
        builder.Services.AddSingleton<ISignalRUpgradedConnections, SignalRUpgradedConnections>();
        builder.Services.AddSignalR();

        var app = builder.Build();

        // sign-in: what the server start does before it serves (the start that runs it stands nowhere): the
        // identities tables, the keys of the vault, the identity providers, then the identities of the service users.
        // The vault keeps its keys with Windows data protection: where that is missing (Linux) it throws
        // PlatformNotSupportedException, the server runs on without identities, and every request that needs one
        // (the sign-in, the anonymous initiator of the pages) fails.
        app.Services.GetRequiredService<IdentityManagementDbContext>().Init();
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

        // journal: the start opens the journal databases and starts the writing of queued events (nothing else starts it).
        app.Services.GetRequiredService<IActionsJournalService>().InitializeAsync(CancellationToken.None).GetAwaiter().GetResult();

        // The start of the server core (the start that would run it stands nowhere): once the host
        // serves, the core services count as started, and the hubs of the features start theirs on the
        // ServerCoreServicesStartedEvent this raises; the multiplexer hub marks the server started
        // when all of them have. The event names the system user as its initiator: where the service
        // users have no identities (the vault does not open on Linux, see sign-in above) it cannot be
        // raised, the host logs the failure, and the server stays starting.
        app.Lifetime.ApplicationStarted.Register(() => app.Services.GetRequiredService<IGlobalServerStatusService>().SetStep(GlobalServerStatus.CoreServicesStarted));

        app.UseExceptionHandler("/Home/Error");
        app.UseStatusCodePagesWithReExecute("/StatusCode/Error/{0}");
        app.UseRequestRewriteMiddleware();
        app.UseSignlRCors();
        app.UseRouting();
        app.UseCors(); // spaces: see AddCors above
        app.MapControllerRoute("statusPage", "status/page", new { controller = "StatusPage", action = "Index" });
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        app.MapHub<NotificationsHub>("/computations-hub");
        return app;
    }
}
