using Morph.CSContracts.FileBrowser;

namespace Morph.Publish
{
    /// <summary>The texts of the server file selector (ServerFileSelector).</summary>
    internal static class PublishStrings
    {
        /// <summary>Put in front of the exception's message when a quick search of the space fails.</summary>
        public const string FILE_SEARCH_SHOW_FAILED_CAPTION = "Searching for files failed. Error message: ";

        /// <summary>The prompt of the dialog that asks for a new folder's name.</summary>
        public const string NEW_FOLDER_NAME_CAPTION = "New folder name";
    }

    /// <summary>The form of the paths the server gives (quick search results).</summary>
    internal static class ServerData
    {
        public const string DefaultPathSeparator = FileBrowserItemConstants.PathSeparator;
    }
}
