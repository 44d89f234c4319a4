/*
 * Whether a parameter is a normal parameter, an output parameter or a return parameter.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum ParameterKind
    {
        [Description("Normal parameter")]
        Normal = 0,
        [Description("Output parameter")]
        Output = 1,
        [Description("Return parameter")]
        Return = 2
    }
}
