namespace Morph.Client.Resources
{
    /// <summary>
    /// Labels of the connector editors' fields (a resource class the tree does not hold; each label is read off its
    /// name).
    /// </summary>
    internal static class ControlLabels
    {
        public const string DATA_CONNECTOR_SELECT_TIMEOUT = "Select timeout";
        public const string DATA_CONNECTOR_COMMAND_TIMEOUT = "Command timeout";
        public const string DATA_CONNECTOR_EXPORT_TIMEOUT = "Export timeout";
    }
}
