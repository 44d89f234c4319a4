/*
 * Registers every custom API server service as a singleton, so each interface resolves to one
 * shared instance for the life of the container. Related groups are registered together: request
 * decomposition and route parsing, action-result executors, route-match error handlers, the
 * middleware chain, authentication executors, CORS, endpoint and OData configuration handling,
 * credentials, metrics, and the database context provider. Several entries forward an extra
 * interface to an instance that is already registered, so one object serves more than one role.
 * Nothing is resolved here; the registrations take effect only when the container is built.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using static Morph.Server.BusinessLogic.Services.CustomApiServer.Models.CustomRouteMatchError;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
	public static class CustomApiServerIocConfiguration
	{
		/// <summary>
		/// Extension method on the service collection that adds all registrations and returns the
		/// same collection, so calls can be chained at startup.
		/// </summary>
		public static IServiceCollection AddCustomApiServer(this IServiceCollection services)
		{
			services.AddSingleton<ICustomApiRouteParser, CustomApiRouteParser>();
			services.AddSingleton<IIncomingHttpRequestDecomposer, IncomingHttpRequestDecomposer>();

			// Each executor is registered against the interface closed over its own result type. A
			// consumer resolves the executor for a concrete result type, and adding a new result
			// type needs a matching line here.
			services.AddSingleton<IApiServerActionResultExecutor<ErrorActionResult>, ErrorActionResultExecutor>();
			services.AddSingleton<IApiServerActionResultExecutor<BadRequestActionResult>, BadRequestActionResultExecutor>();
			services.AddSingleton<IApiServerActionResultExecutor<WorkflowFailedActionResult>, WorkflowFailedActionResultExecutor>();
			services.AddSingleton<IApiServerActionResultExecutor<WorkflowSucceededActionResult>, WorkflowSucceededActionResultExecutor>();
			services.AddSingleton<IApiServerActionResultExecutor<ChallengeActionResult>, ChallengeActionResultExecutor>();
			services.AddSingleton<IApiServerActionResultExecutor<NoContentActionResult>, NoContentActionResultExecutor>();

			services.AddSingleton<IApiServerRoutedEndpointHandler, ApiServerRoutedEndpointHandler>();

			// The type arguments are the nested match-error types of CustomRouteMatchError,
			// brought in by the using static directive, so each route-match failure kind resolves
			// its own handler.
			services.AddSingleton<ICustomRouteMatchHandler<EndpointNotFound>, EndpointNotFoundMatchHandler>();
			services.AddSingleton<ICustomRouteMatchHandler<FoundMultipleEndpoints>, FoundMultipleEndpointsMatchHandler>();
			services.AddSingleton<ICustomRouteMatchHandler<MethodNotAllowed>, MethodNotAllowedMatchHandler>();
			services.AddSingleton<ICustomRouteMatchHandler<MethodNotConfigured>, MethodNotConfiguredMatchHandler>();
			services.AddSingleton<ICustomRouteMatchHandler<MethodNotFound>, MethodNotFoundMatchHandler>();
			services.AddSingleton<ICustomRouteMatchHandler<NotSupportedMode>, MethodNotSupportedModeMatchHandler>();

			// All five middlewares share one interface. When resolved as an enumerable, the
			// container returns them in registration order (licensing, routing, authentication,
			// CORS, endpoint execution), so moving these lines changes that sequence.
			services.AddSingleton<ICustomApiServerMiddleware, CustomApiLicensingMiddleware>();
			services.AddSingleton<ICustomApiServerMiddleware, CustomApiRoutingMiddleware>();
			services.AddSingleton<ICustomApiServerMiddleware, CustomApiAuthenticationMiddleware>();
			services.AddSingleton<ICustomApiServerMiddleware, CustomApiCorsMiddleware>();
			services.AddSingleton<ICustomApiServerMiddleware, CustomApiEndpointExecutionMiddleware>();
			services.AddSingleton<IApiMiddlewarePipelineExecutor, ApiMiddlewarePipelineExecutor>();

			services.AddSingleton<IApiServerAuthenticationExecutor<AnonymousAuthentication>, AnonymousAuthenticationExecutor>();
			services.AddSingleton<IApiServerAuthenticationExecutor<ApiKeysAuthentication>, ApiKeysAuthenticationExecutor>();
			services.AddSingleton<IApiServerAuthenticationExecutor<HttpBasicAuthentication>, HttpBasicAuthenticationExecutor>();
			// The Windows identity executor is registered only when running on Windows. On other
			// platforms the container has no service for that closed interface, so GetService
			// returns null for it and GetRequiredService throws.
			if (OperatingSystem.IsWindows())
				services.AddSingleton<IApiServerAuthenticationExecutor<WindowsIdentityAuthentication>, WindowsIdentityAuthenticationExecutor>();
			services.AddSingleton<IAuthenticationFactory, AuthenticationFactory>();

			services.AddSingleton<IApiServerCorsPolicyProvider, DefaultCorsPolicyProvider>();
			services.AddSingleton<ICorsService, CorsService>();

			services.AddSingleton<IApiServerModulesLoader, ApiServerModulesLoader>();
			services.AddSingleton<IApiEndpointModelCompiler, ApiEndpointModelCompiler>();
			services.AddSingleton<IApiEndpointsConfigurationsReader, ApiEndpointsConfigurationsReader>();
			services.AddSingleton<IApiEndpointsConfigurationsWriter, ApiEndpointsConfigurationsWriter>();
			services.AddSingleton<IApiEnvironmentsConfigurationsAccessLayer, ApiEnvironmentsConfigurationsAccessLayer>();
			services.AddSingleton<IApiServerEnvironmentBuilder, ApiServerEnvironmentBuilder>();
			services.AddSingleton<IApiServerModuleBuilder, ApiServerModuleBuilder>();
			services.AddSingleton<IApiServerHttpMethodHandlerCompiler, ApiServerHttpMethodHandlerCompiler>();
			services.AddSingleton<ICustomApiServerEndpointMatchFinder, CustomApiServerEndpointMatchFinder>();
			services.AddSingleton<IApiServerModulesOrchestrator, ApiServerModulesOrchestrator>();
			// Forwards the routed-modules interface to the orchestrator singleton instead of
			// creating a second object, so both interfaces share the same module state.
			services.AddSingleton<IApiServerRoutedModules>(x => x.GetService<IApiServerModulesOrchestrator>());
			services.AddSingleton<IApiServerEndpointPublicUrlBuilder, ApiServerEndpointPublicUrlBuilder>();
			services.AddSingleton<IApiEndpointCrossLinkFinder, ApiEndpointCrossLinkFinder>();
			services.AddSingleton<IApiEndpointsMassCompiler, ApiEndpointsMassCompiler>();
			services.AddSingleton<IApiServerEndpointManagementService, ApiServerEndpointManagementService>();

			services.AddSingleton<IODataEndpointsConfigurationsReader, ODataEndpointsConfigurationsReader>();
			services.AddSingleton<IODataEndpointsConfigurationsWriter, ODataEndpointsConfigurationsWriter>();
			services.AddSingleton<IODataEndpointManagementService, ODataEndpointManagementService>();

			services.AddSingleton<IApiModulesCrossLinkFinder, ApiModulesCrossLinkFinder>();

			services.AddSingleton<IApiServerCredentialsService, ApiServerCredentialsService>();
			services.AddSingleton<IApiServerCredentialDataGenerator, ApiServerCredentialDataGenerator>();
			services.AddSingleton<IApiServerCredentialVerifier, ApiServerCredentialVerifier>();

			services.AddSingleton<IApiServerRequestSamplesRegistryService, ApiServerRequestSamplesRegistryService>();
			services.AddSingleton<IApiTransactionRegistryService, ApiServerTransactionRegistryService>();
			services.AddSingleton<IApiServerRequestsMetricsService, ApiServerServerRequestsMetricsService>();
			services.AddSingleton<IODataEndpointMetricsService, ODataEndpointMetricsService>();
			services.AddSingleton<IApiServerModuleRequestMetricsManager, ApiServerModuleRequestMetricsManager>();

			services.AddSingleton<IApiServerPlatformService, ApiServerPlatformService>();

			// The concrete provider is registered once, and the two lines below resolve their
			// interfaces to that instance. This lets the database-context role and the
			// event-bus-handler role share state; registering each interface with its own
			// implementation type would create separate instances.
			services.AddSingleton<ApiServerDbContextProvider>();
            services.AddSingleton<IApiServerDbContextProvider>(p => p.GetRequiredService<ApiServerDbContextProvider>());
            // Adds the provider as one more IEventBusHandler registration. Consumers that resolve
            // all handlers as an enumerable will include it.
            services.AddSingleton<IEventBusHandler>(p => p.GetRequiredService<ApiServerDbContextProvider>());

            services.AddSingleton<IErrorResponseRenderer, ErrorResponseRenderer>();

            return services;
		}
	}
}
