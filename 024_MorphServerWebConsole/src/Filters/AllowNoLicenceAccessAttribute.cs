using System;

namespace Morph.Server.WebConsole.Filters
{
    /// <summary>
    /// Use this attribute to allow access to the resource without the licence only
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AllowNoLicenceAccessAttribute : Attribute
    {
    }
}
