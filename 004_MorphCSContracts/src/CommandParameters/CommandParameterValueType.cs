using System.ComponentModel;

namespace Morph.CSContracts.CommandParameters
{
    /// <summary>
    /// Values are ordinal from zero, so reordering members changes stored values.
    /// </summary>
    public enum CommandParameterValueType
    {
        [Description("Column")]
        Column = 0,
        [Description("Text")]
        Text,
        [Description("Parameter")]
        Parameter,
    }
}
