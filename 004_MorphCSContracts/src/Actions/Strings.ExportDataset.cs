namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the export-to-dataset action (each read off its name): its property captions, its validation
    /// message, its description and its documentation, and the shared captions it names.
    /// </summary>
    public static partial class Strings
    {
        public const string ExportDatasetAction_ExportFileField = "Export file";
        public const string ExportDatasetAction_ExportDatasetActionUserMustSpecifyNamesOfColumnsThatNeedEncryption = "Specify the names of the columns that need encryption.";
        public const string EncryptDatasetAction_PasswordField = "Password";
        public const string NameModuleParameterAction_NameField = "Name";
        public const string AssignModuleParameterFromDatabase_ParameterText = "Value";
        public const string FilePathField = "file path";

        // "Export dataset to " + path (+ " using " + the connection).
        public const string ExportDatasetAction_Description1 = "Export dataset to ";
        public const string ExportDatasetAction_Description3 = " using ";
        public const string ExportDatasetAction_DescriptionSharedServerConnection = "the shared server connection";
        public const string ExportDatasetAction_SharedServerConnectionText = "shared server connection";
        public const string ExportDatasetAction_ExportAction = "Dataset";

        // Documentation: "Export the table as a dataset to the file " + path + "." and the file-exists paragraph; on a
        // server, the connection, then "Export the table as a dataset to the server file " + path + ".".
        public const string ExportDatasetAction_Description4 = "Export the table as a dataset to the file ";
        public const string ExportDatasetAction_Description111 = "The shared server connection is used.";
        public const string ExportDatasetAction_Message2 = "The server is reached using the";
        public const string ExportDatasetAction_Description112 = " Export the table as a dataset to the server file ";
        public const string ExportDatasetAction_Description113 = "All columns are encrypted.";
        public const string ExportDatasetAction_Description114 = "These columns are encrypted:";
        public const string ExportDatasetAction_Message1 = "The dataset gets these custom properties:";
    }
}
