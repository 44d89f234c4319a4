/*
 * Edits a OneDrive list-files command: the remote folder path and the column list. The constructor
 * prepares an empty folder picker with an icon, a label and a column-name callback. The command's
 * folder path is loaded into the picker in ScopedColumnNamesNowAvailable. GetPropertyChanges
 * records only the values that differ between the UI and the command, and Apply writes both values
 * into the command.
 */
namespace AnalysisPanels
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Database;

    /// <summary>
    /// Interaction logic for OneDriveListFilesPage.xaml
    /// </summary>
    internal sealed partial class OneDriveListFilesPage : RemoteCommandPageBase
    {
        #region Constructor
        public OneDriveListFilesPage(OneDriveCommandListFiles activeCommand)
            : base(activeCommand)
        {
            InitializeComponent();
            // The picker starts empty here; in this class the command's path is set only in
            // ScopedColumnNamesNowAvailable.
            RemoteFolderTextPicker.ClearValue();
            RemoteFolderTextPicker.InitializePicker(Morph.Global.GetImageSource("Enlarge16"), "Choose folder", ColumnNamePicker);
        }
        #endregion Constructor

        #region Properties
        public OneDriveCommandListFiles GetCommand()
        {
            return (OneDriveCommandListFiles)GetActiveCommand();
        }
        #endregion Properties

        #region Functions
        public override void GetPropertyChanges(PropertyChangeSet changes)
        {
            // A difference is recorded with the command as target, the property name, the current
            // value and the UI value; equal values add nothing.
            if (!GetRemoteFilePath().Equals(GetCommand().RemoteFolderPath))
                changes.Add(GetCommand(), nameof(GetCommand().RemoteFolderPath),
                    GetCommand().RemoteFolderPath, GetRemoteFilePath());

            // SequenceEqual compares element by element in order, so the same columns in a
            // different order count as a change.
            if (!Enumerable.SequenceEqual(GetCommand().Columns, GetRemoteFileColumns()))
                changes.Add(GetCommand(), nameof(GetCommand().Columns),
                    GetCommand().Columns, GetRemoteFileColumns());
        }
        /// <summary>
        /// Both values are written unconditionally, without the comparison that GetPropertyChanges
        /// makes.
        /// </summary>
        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetRemoteFilePath();
            GetCommand().Columns = GetRemoteFileColumns();
        }
        public override bool Validate()
        {
            if (!FolderValidator.Validate("Remote folder"))
                return false;

            return true;
        }
        public override void ScopedColumnNamesNowAvailable()
        {
            RemoteFolderTextPicker.SetColumnNameList(GetScopedColumnNamesWithTable());
            // The picker gets the table-qualified column list first, and the path is then set with
            // the plain scoped column names.
            SetRemoteFilePath(GetCommand().RemoteFolderPath.Clone());
        }
        private string ColumnNamePicker(string tableName)
        {
            // Callback given to the picker in the constructor; it forwards the table name to the
            // base helper with both flags set to false.
            return GetColumnNamePicker(tableName, false, false);
        }
        private TypifiedText GetRemoteFilePath()
        {
            return RemoteFolderTextPicker.TypifiedText;
        }
        private void SetRemoteFilePath(TypifiedText source)
        {
            RemoteFolderTextPicker.SetTypfiedPathWithColumnNames(source, GetScopedColumnNames());
        }
        #endregion Functions
    }
}
