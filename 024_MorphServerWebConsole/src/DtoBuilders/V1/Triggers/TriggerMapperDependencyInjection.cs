/*
 * Registers the trigger mapping services as singletons. Each trigger-type mapper is added under
 * ITriggerTypeMapper, so TriggerMapperFactory receives all of them as one IEnumerable. The helpers
 * that depend on the factory are registered after it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class TriggerMapperDependencyInjection
{
    public static IServiceCollection AddTriggerMappers(this IServiceCollection services)
    {
        // The factory searches mappers in registration order, so if two mappers claim the same
        // request, configuration or trigger type, the one registered first wins.
        services.AddSingleton<ITriggerTypeMapper, EmailReceivedPollerTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, FileEventsListenerTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, FakePollerTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, FakeListenerTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, SchedulerTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, DbRowsAddedPollerTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, DropboxPushTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, SharePointPushTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, SharePointListPushTriggerMapper>();
        services.AddSingleton<ITriggerTypeMapper, WebResponseChangedPollerTriggerMapper>();
        services.AddSingleton<TriggerMapperFactory>();
        services.AddSingleton<ITriggerDtoMapper, TriggerDtoMapper>();
        services.AddSingleton<TriggerUpdateRequestDtoMapper>();
        services.AddSingleton<TriggerRequestDeserializer>();
        services.AddSingleton<TriggerTypeMapper>();
        services.AddSingleton<FSLogic.Interfaces.ITriggerWebhookMappingService, FSLogic.Services.TriggerWebhookMappingService>();

        return services;
    }
}
