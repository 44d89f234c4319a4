/*
 * Holds the action, command and connector types found, each array defaulting to empty rather than
 * null.
 */
using System;

namespace Morph.DataDrivers.Capabilities.Discovery
{
    public class CapabilityResult
    {
        public Type[] Actions { get; set; } = Array.Empty<Type>();
        public Type[] Commands { get; set; } = Array.Empty<Type>();
        public Type[] Connectors { get; set; } = Array.Empty<Type>();
    }
}
