/*
 * Builds a dependency-injection container from the MorphCmd service registrations.
 */
using MorphCmd.Common.Configuration;
using MorphCmd.Common.IOC;

using Microsoft.Extensions.DependencyInjection;

namespace morph_cmd;

public class ServiceCollectionBuilder
{
    private readonly ProgramConfiguration _configuration;

    public ServiceCollectionBuilder(ProgramConfiguration configuration)
    {
        _configuration = configuration;
    }

    public ServiceProvider BuildServices()
    {
        var services = new ServiceCollection();
        services.AddMorphCmdServices();

        // Registers the given configuration as a singleton, so every resolution receives this one
        // instance.
        services.AddSingleton(_configuration);
        return services.BuildServiceProvider();
    }
}
