using Microsoft.Extensions.DependencyInjection;

using Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages;

/// <summary>
/// IoC configuration for connector usage services.
/// </summary>
public static class ConnectorUsagesIocConfiguration
{
  /// <summary>
  /// Registers connector usage scanners and the main service.
  /// </summary>
  public static IServiceCollection AddConnectorUsages(this IServiceCollection services)
  {
    // The scanners and the service are singletons, so the scanners must not keep per-request
    // state; the service gets them as concrete types, so each one is registered by its own class.
    services.AddSingleton<TaskUsageScanner>();
    services.AddSingleton<WebTaskUsageScanner>();
    services.AddSingleton<CatalogUsageScanner>();
    services.AddSingleton<ApiEndpointUsageScanner>();
    services.AddSingleton<PollerTriggerUsageScanner>();
    services.AddSingleton<BoardUsageScanner>();
    services.AddSingleton<IConnectorUsageService, ConnectorUsageService>();

    return services;
  }
}
