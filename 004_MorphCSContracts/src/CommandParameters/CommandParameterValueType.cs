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

        // The names the command parameter editors and the command runs of the desktop copies read (each picks
        // its label by number in the order Column, Text, Parameter, and offers the text always).
        Literal = Column,
        Variable = Text,
        Input = Parameter,
        EnvironmentVariable = Column,
        Static = Text,
        ParameterName = Parameter,
        Textbox = Column,
        Path = Text,
        Selection = Parameter,
        Constant = Column,
        Field = Text,
        Output = Parameter,
        ListOption = Parameter,
        U_ShouldAdd = Column,
        U_AlwaysAdd = Text,
        Value = Column,
        Format = Text,
        Subcommand = Column,
        CurrentItem = Column,
        DatasetFieldRelative = Column,
        Reference = Column,
        FromText = Text,
        ConstantValue = Text,
        Runtime = Parameter,
        CommandParameterReference = Parameter,
        DataDictionary = CatalogParameter,
    }
}
