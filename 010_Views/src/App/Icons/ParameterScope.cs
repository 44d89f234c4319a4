/*
 * Public enum ParameterScope with three values: Normal, ParametersOnly and
 * ParametersExceptCurrent.
 */
namespace App.Icons
{
#pragma warning disable IDE1006 // Naming Styles
    public enum ParameterScope
#pragma warning restore IDE1006 // Naming Styles
    {
        Normal,
        ParametersOnly,
        ParametersExceptCurrent
    }
}
