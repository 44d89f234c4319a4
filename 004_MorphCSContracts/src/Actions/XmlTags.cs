namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML element (XMLTAG_) and attribute (XMLATTR_) names of AzureBlobStorageCommandAction, BreakpointAction: Save writes and ReadOverride reads each under the same constant.
    /// </summary>
    public static class XmlTags
    {
        public const string XMLATTR_BreakOnProjectOpening = "BreakOnProjectOpening";
        public const string XMLATTR_ChangeMode = "ChangeMode";
        public const string XMLATTR_LoginMode = "LoginMode";
        public const string XMLTAG_CommandDetails = "CommandDetails";
        public const string XMLTAG_Condition = "Condition";
        public const string XMLTAG_StorageDataConnectorDefinition = "StorageDataConnectorDefinition";
    }
}
