/*
 * Registers the agent dispatcher's services into dependency injection. The RPC controllers are
 * scoped, so each scope gets its own instance. The FastLine upload and download handlers are
 * singletons shared for the process lifetime, and DispatcherFastLineService runs as a hosted
 * service. Several handlers share one interface, so resolving IEnumerable of that interface yields
 * all of them in registration order, while resolving a single instance yields the last one
 * registered. The same collection is returned to allow call chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Server.BusinessLogic.AgentSdk.FastLine;
using Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

namespace Morph.Server.BusinessLogic.AgentSdk
{
    public static class GrpcDispatcherIoCConfiguration
    {
        public static IServiceCollection AddGrpcDispatcherServices(this IServiceCollection services)
        {
            //  разные контроллеры по своим функциональным областям
            services.AddScoped<IAgentDispatcherRPCController, AgentDispatcherGrpcService>();
            services.AddScoped<IAgentDispatcherRunSessionReportingRPCController, AgentDispatcherRunSessionReporting>();
            services.AddScoped<IMutableStateRPCController, MutableStateRPCController>();
            services.AddScoped<ISharedMemoryRPCController, SharedMemoryRPCController>();
            services.AddScoped<ITriggersRPCController, TriggersRPCController>();
            services.AddScoped<IAgentLogEventReceiverRPCController, AgentLoggingRPCController>();
            services.AddScoped<IAgentCatalogOperationsRPCController, AgentCatalogOperationsRpcController>();
            services.AddScoped<IAgentDispatcherStreamingRPCController, AgentDispatcherStreamingRpcController>();
            services.AddScoped<IAgentDispatcherFetchStreamRPCController, AgentDispatcherFetchStreamRPCController>();

            //  FastLine обработчики загрузки/скачки данных
            services.AddSingleton<IFastLineUploadHandler, RunSessionResultUploadHandler>();
            // These registrations are added alongside the first one rather than replacing it; for
            // example, three upload handlers end up in the enumerable.
            services.AddSingleton<IFastLineUploadHandler, RunSessionResultWithPreviewUploadHandler>();
            services.AddSingleton<IFastLineUploadHandler, PartialResultUploadHandler>();
            services.AddSingleton<IFastLineDownloadHandler, InputDataDownloadHandler>();
            services.AddSingleton<IFastLineDownloadHandler, BenchmarkDownloadHandler>();
            services.AddSingleton<IFastLineDownloadHandler, CatalogResultDatasetDownloadHandler>();
            services.AddSingleton<IFastLineDownloadHandler, InputDatasetByTicketDownloadHandler>();
            // A hosted service is started and stopped together with the application host.
            services.AddHostedService<DispatcherFastLineService>();

            return services;
        }
    }


}
