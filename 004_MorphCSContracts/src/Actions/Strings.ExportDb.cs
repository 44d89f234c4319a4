namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the export-to-database action: its property captions, its description and its
    /// documentation, and the shared captions it names (connection, period, the file-address wrap).
    /// </summary>
    public static partial class Strings
    {
        public const string General_ServerConnectionField = "Connection";
        public const string General_Period = ".";

        // The wrap around a literal path or name in a description, and the caption of a server file path.
        public const string ByServerFileAddress_InputOutputDescriptionSourceFilepathText = "\"";
        public const string ByServerFileAddress_ServerFilePathField = "Server file path";

        public const string ExportDbAction_ActionField = "Table name";
        public const string ExportDbAction_SqlText = "Custom SQL";
        public const string ExportDbAction_BatchSizeField = "Batch size";
        public const string ExportDbAction_BatchSizeMustBeOneOfTheFollowingValues = "Batch size must be one of the following values: 1, 10, 100, 1000, 10000";

        // "Export data to the table " + name + " using the connection " + connection.
        public const string ExportDbAction_Description = "Export data to the table ";
        public const string ExportDbAction_Description2 = " using the connection ";
        public const string ExportDbAction_ExportAction = "Database table";

        // Documentation: "Data is exported using the <connection> into the table <name>, in batches of up to <n>."
        public const string ExportDbAction_Message1 = "Data is exported using the";
        public const string ExportDbAction_Description3 = " into the table ";
        public const string ExportDbAction_Description4 = ", in batches of up to";
        public const string ExportDbAction_Paragraph5 = "If the type of a value does not match the type of its table column,";
        public const string ExportDbAction_Paragraph6 = "the batch fails.";
        public const string ExportDbAction_Paragraph7 = "the value is exported as NULL.";
        public const string ExportDbAction_Paragraph4 = "If a batch fails,";
        public const string ExportDbAction_Paragraph2 = "the export halts.";
        public const string ExportDbAction_Paragraph3 = "the failed batch is flagged and the export goes on.";
        public const string ExportDbAction_Message3 = "The data is exported with the following SQL statement:";
        public const string ExportDbAction_Paragraph8 = "Columns are mapped automatically to the table columns of the same name.";
        public const string ExportDbAction_Message4 = "Columns are mapped to the table columns as follows:";
        public const string ExportDbAction_HeaderExportAction = "Column";
        public const string MergeAction_MergeOnColumnLabelText1 = "Table column";
    }
}
