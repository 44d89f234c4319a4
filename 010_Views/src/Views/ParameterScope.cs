/*
 * Lists three parameter scopes; Normal is zero and the default for unset values.
 */
namespace Views;

public enum ParameterScope
{
    Normal,
    ParametersOnly,
    ParametersExceptCurrent
}
