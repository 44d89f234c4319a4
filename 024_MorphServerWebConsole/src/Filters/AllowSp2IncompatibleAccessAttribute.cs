/*
 * Data-free marker, usable once on a class or method and inherited by subclasses and overrides.
 */
using System;

namespace Morph.Server.WebConsole.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AllowSp2IncompatibleAccessAttribute : Attribute
    {
    }
}
