using Microsoft.Extensions.DependencyInjection;
using MorphCmd.Common.Services;

namespace MorphCmd.Common.IOC;

public static partial class MorphCmdServiceCollectionExtensions
{
    /// <summary>
    /// Registers the services Program resolves: the configuration validator and the project
    /// runner. The configuration itself is added by the caller.
    /// </summary>
    public static IServiceCollection AddMorphCmdServices(this IServiceCollection services)
    {
        services.AddSingleton<IConfigurationValidator, ConfigurationValidator>();
        AddProjectRunner(services);
        return services;
    }

    /// <summary>
    /// Written beside the runner (Services/MorphProjectRunnerService.cs), so that the registration
    /// is built exactly when the runner is.
    /// </summary>
    static partial void AddProjectRunner(IServiceCollection services);
}
