namespace Morph.CSContracts.CommandParameters
{
    /// <summary>
    /// XML names a command parameter, its value and their collection are saved under.
    /// </summary>
    internal static class CommandParameterXml
    {
        public const string XML_ATTR_COMMANDPARAMETER_PARAMETERNAME = "ParameterName";
        public const string XML_ELEK_COMMANDPARAMETER_VALUE = "Value";
        public const string XML_ELEK_COMMANDPARAMETER_COMMANDPARAMETERS = "CommandParameters";
        public const string XML_ATTR_COMMANDPARAMETERVALUE_TYPE = "Type";
        public const string XML_ATTR_COMMANDPARAMETERVALUE_VALUE = "Value";
    }
}
