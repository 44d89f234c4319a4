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
        // The value sources another version of the catalog client reads and writes (new values after the last).
        [Description("Project parameter")]
        ProjectParameter,
        [Description("Catalog parameter")]
        CatalogParameter,
    }
}
