/*
 * Three parameter scopes: normal, parameters only, and all parameters except the current one.
 */
namespace Shared
{
    public enum ParameterScope
    {
        Normal = 0,
        ParametersOnly = 1,
        ParametersExceptCurrent = 2
    }
}
