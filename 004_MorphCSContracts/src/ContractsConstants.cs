namespace Morph.CSContracts
{
    /// <summary>
    /// Names a data connector is saved under in a project file, and where its class is found again on reading
    /// (the element of a connector is named after its class, in DataConnectorNamespace of this assembly).
    /// </summary>
    public static class ContractsConstants
    {
        public const string NameAttributeName = "name";
        public const string NoteAttributeName = "note";
        public const string DataConnectorIdAttributeName = "id";
        public const string UseMutableStateAttributeName = "useMutableState";
        public const string ConnectorCredentialScopeAttributeName = "ConnectorCredentialScope";
        public const string DocumentationLinkTag = "DocumentationLink";
        public const string DataConnectorNamespace = "Morph.CSContracts.DataConnectors.";

        public static readonly string MorphContractsAssemblyName = typeof(ContractsConstants).Assembly.GetName().Name;
    }

    /// <summary>
    /// Texts shared by several kinds of objects.
    /// </summary>
    public static class GeneralConstants
    {
        /// <summary>
        /// Shown where a value can't be given (no column chosen, for example).
        /// </summary>
        public const string NotAvailablePlaceholder = "N/A";
    }

    /// <summary>
    /// Error texts shared by several kinds of objects.
    /// </summary>
    public static class ErrorMessageConstants
    {
        /// <summary>
        /// The error a value gets where no more specific reason is known.
        /// </summary>
        public const string DefaultFlexibleErrorMessage = "Value is not available";
    }

    /// <summary>
    /// Element names shared by the project file's objects.
    /// </summary>
    public static class XmlNodeNames
    {
        /// <summary>
        /// The element an action's column meta data (ActionBase.MetaColumns) is saved under.
        /// </summary>
        public const string META_COLUMNS = "MetaColumns";
    }
}
