/*
 * Marker for action methods: AuthorizeAccessRolesAttribute skips its policy check when it is
 * present.
 */
using System;

namespace Morph.Server.WebConsole.Filters
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AllowNonAdminAccessAttribute : Attribute
    {
    }
}
