namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Documentation texts of the Google Sheets definitions and the natural merge's second-table label; each
    /// member is named after its text.
    /// </summary>
    public static class ProjectNodeResources
    {
        public const string Create_New_Google_Sheet_with_name__ = "Create new Google Sheet with name ";
        public const string Create_new_Google_Sheet_file_called__ = "Create new Google Sheet file called ";
        public const string _with_new_sheet_called__ = " with new sheet called ";
        public const string _in_folder__ = " in folder ";
        public const string If_sheet_already_exists_then__ = "If sheet already exists then ";
        public const string If_spreadsheet_already_exists_then__ = "If spreadsheet already exists then ";
        public const string Use_sheet_name_ = "Use sheet name ";
        public const string Other_Table = "Other table";
    }

    /// <summary>
    /// XML names of ParseFormSubmissionAction and OneDriveCommandAction: Save writes and ReadOverride reads
    /// each under the same constant.
    /// </summary>
    public static class XNamesAction
    {
        public const string Name = "Name";
        public const string KeepOtherColumns = "KeepOtherColumns";
        public const string DataConnector = "DataConnector";
        public const string Command = "Command";
        public const string Options = "Options";
    }

    /// <summary>
    /// What a name-text pair shows in place of an empty name or an empty text.
    /// </summary>
    public static class NameTextPairResources
    {
        public const string Table_Element_Begins_Here = "(no name)";
        public const string Table_Element_Ends_Here = "(no text)";
    }
}
