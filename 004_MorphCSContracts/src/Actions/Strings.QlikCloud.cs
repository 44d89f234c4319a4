namespace Morph.CSContracts
{
    /// <summary>
    /// Texts and XML names of QlikCloudCommandAction.
    /// </summary>
    public static partial class Strings
    {
        // XML names as the sibling QlikSenseCommandAction saves them.
        public const string DataConnectorDefinition = "DataConnectorDefinition";
        public const string CommandType = "CommandType";
        public const string Command = "Command";
        // Made up: the label the other command actions validate their connector under, and texts read from the member names.
        public const string DataConnector = "Data connector";
        public const string Does_the_following_with_Qlik_Cloud_remotely = "Does the following with Qlik Cloud remotely";
        public const string For_Qlik_Cloud = "For Qlik Cloud";
        public const string UnsupportedCommandType = "Unsupported command type";
    }
}
