namespace Morph.Contracts.Resources
{
    /// <summary>
    /// Message texts; each name spells its text.
    /// </summary>
    public static class Messages
    {
        public static string DownloadFilePath_Is_Required => "Download file path is required";

        /// <summary>The messages of the desktop's connector dialogs (AddDataConnectorDialog): the log's, the error log's and the dialogs'.</summary>
        public static class Information
        {
            public static string PROCESS_FAILED => "Process failed";

            public static class DataConnectors
            {
                public static string ADD_DATA_CONNECTOR_FAILED => "Add data connector failed";
            }
        }

        public static class Error
        {
            public static string FAILED_TO_ADD_DATA_CONNECTOR => "Failed to add data connector";
        }

        public static class Dialog
        {
            public static string NAME_CANNOT_BE_EMPTY => "Name cannot be empty";

            public static class DataConnectors
            {
                public static string FAILED_TO_ADD_DATA_CONNECTOR => "Failed to add data connector";
            }
        }
    }
}
