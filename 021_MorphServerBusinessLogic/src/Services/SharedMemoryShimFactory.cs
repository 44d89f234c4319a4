/*
 * Hands out ISharedMemoryShim instances by resolving them from the service provider on every call,
 * so their lifetime follows the container registration. GetRequiredService throws if none is
 * registered.
 */
using System;
using Morph.CSContracts.MutableStates;
using Microsoft.Extensions.DependencyInjection;

namespace Morph.Server.BusinessLogic.Services;

public class SharedMemoryShimFactory : ISharedMemoryShimFactory
{
    private IServiceProvider _serviceProvider;

    public SharedMemoryShimFactory(IServiceProvider provider)
    {
        _serviceProvider = provider;
    }

    public ISharedMemoryShim GetSharedMemoryServiceShim()
    {
        return (ISharedMemoryShim)_serviceProvider.GetRequiredService(typeof(ISharedMemoryShim));
    }
}
