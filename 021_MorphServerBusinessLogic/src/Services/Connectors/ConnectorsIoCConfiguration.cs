/*
 * Registers the connector introspection service as one shared instance and returns the collection,
 * so registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
namespace Morph.Server.BusinessLogic.Services.Connectors;

public static class ConnectorsIoCConfiguration
{
    public static IServiceCollection AddConnectorServices(this IServiceCollection services)
    {
        services.AddSingleton<IConnectorIntrospectionService, ConnectorIntrospectionService>();
        return services;
    }
}
