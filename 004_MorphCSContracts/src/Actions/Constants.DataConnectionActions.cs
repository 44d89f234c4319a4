namespace Morph.CSContracts
{
    // The names under which the data connection action editors record a change: the property names of the
    // action (the undo sets a recorded change back by that name), as ImportODataAction holds them.
    public static partial class Constants
    {
        public const string DATA_ACTIONS_COMMAND_TYPE = "CommandType";

        public static class DataConnectionActions
        {
            public const string DATA_CONNECTOR = "DataConnectorDefinition";
        }
    }
}
