/*
 * Registers the identity-provider services in the dependency-injection container, each as a
 * singleton, together with the default HttpClient factory. The providers manager is registered
 * once as its concrete type and then exposed under two interfaces, so every consumer of either
 * interface shares one instance and its state. The rescue-login integration is added only when the
 * process runs on Windows.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Clients.Graph;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.FSLogic.Interfaces.IdP;
using System;

namespace Morph.Server.BusinessLogic.Services.IdP;

public static class IdPIoCConfiguration
{
    public static IServiceCollection AddIdPIoCConfiguration(this IServiceCollection services)
    {
        // Supplies IHttpClientFactory, the kind of factory the Keycloak REST graph takes to create
        // its HTTP clients.
        services.AddHttpClient();

        services.AddSingleton<IEntraAuthenticator, EntraAuthenticator>();
        services.AddSingleton<IGraphClientFactory, GraphClientFactory>();

        services.AddSingleton<IOpenIdClientFactory, OpenIdClientFactory>();
        services.AddSingleton<IOpenIdGraphFactory, OpenIdGraphFactory>();
        if (OperatingSystem.IsWindows())
        {
            services.AddSingleton<Morph.Server.FSLogic.Interfaces.IdP.IIdPIntegration, RescueLoginAuthenticationIdP>();
        }
        services.AddSingleton<IIdPProvidersFactory, IdPProvidersFactory>();
        services.AddSingleton<IdPIntegrationProvidersManager>();
        // Forwarding to the concrete registration keeps one manager; registering each interface
        // against the type directly would build a separate manager per interface.
        services.AddSingleton<Morph.Server.FSLogic.Interfaces.IdP.IIdPIntegrationProvidersManager>(s => s.GetRequiredService<IdPIntegrationProvidersManager>());
        services.AddSingleton<Morph.Server.FSLogic.Interfaces.IdP.IIdPDefinitionResolver>(s => s.GetRequiredService<IdPIntegrationProvidersManager>());
        services.AddSingleton<Morph.Server.FSLogic.Interfaces.IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.IdPCredentialsChangedEventHandler>();
        services.AddSingleton<IIdPCredentialsManager, IdPCredentialsManager>();

        services.AddSingleton<IOAuthService, OAuthService>();

        return services;
    }
}
