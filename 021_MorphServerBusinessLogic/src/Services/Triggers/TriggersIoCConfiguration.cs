/*
 * Adds the trigger-related services to the dependency injection container as two chainable
 * extension methods, one for trigger drivers and one for trigger configuration providers.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.Engine.Email;
using Morph.Engine.Email.Interfaces;
using Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;
using Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller;

namespace Morph.Server.BusinessLogic.Services.Triggers;

public static class TriggersIoCConfiguration
{
    /// <summary>
    /// Registers additional trigger driver services
    /// </summary>
    public static IServiceCollection AddTriggerDrivers(this IServiceCollection services) =>
        services.AddTransient<IEmailCursorService, EmailCursorService>()
            .AddSingleton<IEmailFolderNamesService, EmailFolderNamesService>()
            .AddSingleton<IDbTriggerStateProviderFactory, TriggerSpecific.DbRowsAddedTrigger.DbTriggerStateProviderFactory>();

    /// <summary>
    /// Registers the additional trigger configuration providing services
    /// </summary>
    public static IServiceCollection AddTriggerConfigurationProviders(
        this IServiceCollection services) =>
            services.AddSingleton<IDbTriggerUtilitiesServiceFactory,
                DbTriggerUtilitiesServiceFactory>();
}
