namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Names of the edited properties, as the older action editors of this folder show them in their change lists and
    /// validation messages (each text is read off its name; the file list editor's page labels the same settings so).
    /// </summary>
    internal static partial class Texts
    {
        public const string PROPERTY_FOLDER_PATH = "Folder path";
        public const string PROPERTY_SELECTED_COLUMNS = "Selected columns";
        public const string PROPERTY_SCAN_SUBFOLDERS = "Scan subfolders";
        public const string PROPERTY_SCAN_DEPTH = "Scan depth";
        public const string PROPERTY_IGNORE_SCAN_ERRORS = "Ignore scan errors";
    }
}
