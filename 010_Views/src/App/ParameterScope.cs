/*
 * Three parameter scopes: normal, parameters only, or parameters except the current one.
 */
namespace App
{
    public enum ParameterScope
    {
        Normal = 0,
        ParametersOnly = 1,
        ParametersExceptCurrent = 2,
    }
}
