/*
 * Builds a T through ActivatorUtilities, matching the given parameters to constructor arguments
 * and taking the rest from the service provider.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Morph.Server.WebConsole.Extensions;

public static class ServicesExtensions
{
    public static T CreateInstance<T>( this IServiceProvider provider, params object[] parameters )
    {
        return ActivatorUtilities.CreateInstance<T>( provider, parameters );
    }
}
