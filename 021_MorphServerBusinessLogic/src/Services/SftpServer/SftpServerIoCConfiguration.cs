/*
 * Registers the SFTP server services with the dependency injection container, each as a singleton
 * so all consumers share one instance. It also adds the configuration event hub as one more
 * IEventBusHandler, then returns the collection so calls can be chained.
 */
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public static class SftpServerIoCConfiguration
    {
        public static IServiceCollection AddSftpServerService(this IServiceCollection services)
        {
            services.AddSingleton<ISftpServerService, SftpServerService>();
            services.AddSingleton<ISftpSettingsService, SftpSettingsService>();
            services.AddSingleton<ISftpServerConfigurationResolver, SftpServerConfigurationResolver>();
            services.AddSingleton<ISftpServerHostKeyStore, SftpServerHostKeyStore>();
            services.AddSingleton<ISftpServerAuthorizationService, SftpServerAuthorizationService>();
            services.AddSingleton<IAgentFileSystemProviderFactory, AgentFileSystemProviderFactory>();
            services.AddSingleton<ISftpServerFeatureResolver, SftpServerFeatureResolver>();
            services.AddSingleton<ISftpServerServicesOrchestrator, SftpServerServicesOrchestrator>();

            // Registered only under the shared handler interface, so it is resolved through that
            // interface alongside any other handler registrations.
            services.AddSingleton<IEventBusHandler, SftpServerConfigurationEventHub>();

            return services;
        }
    }
}
