/*
 * Marker attribute, applied at most once per method, carrying no data.
 */
using System;

namespace Morph.Server.WebConsole.Filters
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AllowLegacyClientAccessAttribute : Attribute
    {
    }
}
