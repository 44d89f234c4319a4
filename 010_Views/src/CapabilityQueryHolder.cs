/*
 * Hands out one CapabilityQueryService shared by every caller; the static field reads the lazy
 * value during type initialization, so GetService never builds another instance.
 */
using Morph.DataDrivers.Capabilities.Discovery;
using System;

public sealed class CapabilityQueryHolder
{
    private static readonly Lazy<CapabilityQueryService> LazyService = new Lazy<CapabilityQueryService>(() => new CapabilityQueryService());

    private static CapabilityQueryService _service = LazyService.Value;

    public CapabilityQueryHolder()
    {
    }

    public static CapabilityQueryService GetService()
    {
        return _service;
    }
}
