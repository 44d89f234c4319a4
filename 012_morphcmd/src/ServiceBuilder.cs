/*
 * Keeps the loaded program configuration, given at construction, for building services.
 */
using MorphCmd.Common.Configuration;

public sealed class ServiceBuilder
{
    private readonly ProgramConfiguration _configuration;

    public ServiceBuilder(ProgramConfiguration configuration)
    {
        _configuration = configuration;
    }
}
