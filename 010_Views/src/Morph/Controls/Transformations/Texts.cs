using Morph.CSContracts.Actions;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Names of the edited properties, as the older action editors of this folder record them in their change lists (the
    /// container's undo sets each recorded property back by that name) and name them in their validation messages.
    /// </summary>
    internal static partial class Texts
    {
        public const string PROPERTY_FOLDER_PATH = nameof(FileListAction.FolderPath);
        public const string PROPERTY_SELECTED_COLUMNS = nameof(FileListAction.Columns);
        public const string PROPERTY_SCAN_SUBFOLDERS = nameof(FileListAction.ScanSubfolders);
        public const string PROPERTY_SCAN_DEPTH = nameof(FileListAction.ScanDepth);
        public const string PROPERTY_IGNORE_SCAN_ERRORS = nameof(FileListAction.IgnoreScanErrors);
    }
}
