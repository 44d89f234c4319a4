namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Texts of the Google Sheets import editor (ImportGoogleSheetsActionControl), read off their
    /// names and the places that show them: the prefixes are followed by the error message, and the
    /// no-columns text also follows an error message that ends with a period.
    /// </summary>
    internal static class LocalizationStrings
    {
        /// <summary>
        /// The class name argument of DataConnectorSelector.Initialize: the box lists and resolves only connectors
        /// of that class, so it is the Google Drive connector's class (the editor selects GoogleDriveDataConnector).
        /// </summary>
        public const string WindowPropertiesGoogleSheet = Morph.CSContracts.DataConnectors.GoogleDriveDataConnector.ClassName;

        public const string CouldNotBrowseToGoogleSheet = "Could not browse to the Google Sheet: ";

        public const string EnterConnectionParameters = "Enter the connection parameters.";

        public const string ErrorDuringLoadingWorksheets = "Error during loading worksheets: ";

        public const string ErrorSharedConnectorsNotAvailable = "Shared connectors are not available: ";

        public const string ErrorSkipValueIsEmpty = "The skip value is empty.";

        public const string TextColumnsExceptionOccurred = "An exception occurred while loading the columns: ";

        public const string TextColumnsNoneInTable = " No columns in the table.";
    }

    /// <summary>
    /// Tool tips of the Google Sheets import editor, read off their names.
    /// </summary>
    internal static class Tooltips
    {
        /// <summary>
        /// The tool tip of the spreadsheet box's browse adornment.
        /// </summary>
        public const string BrowseToGoogleSheet = "Browse to Google Sheet";
    }
}
