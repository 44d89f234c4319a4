using System;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>A read of the configurations store in a scope of its own (nothing to commit).</summary>
public static class ConfigurationsDbContextReads
{
    public static T ExecuteRead<T>(this IConfigurationsDbContext context, Func<IConfigurationsDbScope, T> read)
    {
        using var scope = context.CreateScope();
        return read(scope);
    }
}
