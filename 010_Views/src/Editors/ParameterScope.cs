/*
 * Declares three scope values, Normal, ParametersOnly and ParametersExceptCurrent.
 */
namespace Editors
{
    public enum ParameterScope
    {
        Normal = 0,
        ParametersOnly = 1,
        ParametersExceptCurrent = 2
    }
}
