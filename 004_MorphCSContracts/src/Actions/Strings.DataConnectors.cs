namespace Morph.CSContracts
{
    public static partial class Strings
    {
        /// <summary>
        /// Database connectors: the labels of the credential fields their capsule routers declare.
        /// </summary>
        public const string DataConnector_UserName = "User name";
        public const string DataConnector_Password = "Password";

        /// <summary>
        /// The notice of the editor shown for a capsule connector that the desktop cannot edit.
        /// </summary>
        public const string Info_CannotEditProperties = "The properties of this connector cannot be edited here.";

        /// <summary>
        /// Texts of the connector dialog (the host of the connector editors).
        /// </summary>
        public const string DataConnectors_TextBlock_Loading_Title = "Loading...";
        public const string DataConnectors_Dialog_Close = "Close";
        public const string DataConnectors_DCDialogBase_Error_Message = "An error occurred in the data connector dialog.";
        public const string DataConnectors_Dialog_ErrorCreatingDataConnector = "Error creating the data connector";
        public const string DataConnectors_Dialog_ErrorUpdatingDataConnector = "Error updating the data connector";

        /// <summary>
        /// Texts of the DuckDB connector editor: the title of the dialog in which a new database file is named, and the
        /// message when that file cannot be created ({0}: the error's message).
        /// </summary>
        public const string SaveDatabaseFileDialogTitle = "Save Database File";
        public const string CreatingDuckDbErrorMessage = "Error creating the DuckDB database file: {0}";
    }
}
