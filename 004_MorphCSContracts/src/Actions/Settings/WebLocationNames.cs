namespace Morph.CSContracts.Settings
{
    /// <summary>
    /// Property names WebLocationDefinition reports in validation and shows in its description.
    /// </summary>
    public static class Res
    {
        public const string SettingsBaseUrlAction = "Base URL";
        public const string SettingsDataConnectorAction = "Data connector";
    }

    /// <summary>
    /// XML names of the settings classes.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// The element AskAiAction saves its data connector under.
        /// </summary>
        public const string DataConnectorDefinitionElem = "DataConnectorDefinition";

        /// <summary>
        /// Names WebLocationDefinition saves under.
        /// </summary>
        public static class WebLocation
        {
            public const string Type = "Type";
            public const string DataConnector = "DataConnector";
            public const string BaseUrl = "BaseUrl";
        }
    }
}
