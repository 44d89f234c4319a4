/*
 * Edits a server list-files command through a folder-path control and a file-column selector.
 * LoadFromCommand copies the command's values into the controls, RecordChanges logs each property
 * whose control value differs from the command, and ApplyToCommand writes the control values back.
 * InitializeServices stores the connection that the folder browse callback uses, so it has to run
 * before that button is used.
 */
using System.Linq;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Views
{
    /// <summary>
    /// Interaction logic for MorphCommandControlListFiles.xaml
    /// </summary>
    internal sealed partial class MorphCommandControlListFiles : PageBase
    {
        private ConnectionInfo connection;

        public MorphCommandControlListFiles()
        {
            InitializeComponent();
            // The lambda reads connection when it is invoked, not when it is assigned, so it sees
            // the value InitializeServices stores later.
            FolderPath.ShowFolderBrowserDialogCallback = () => FilePickerDialog.PickFile(connection, FolderPath.TypifiedPath.Value, null, FolderPath.DialogPrompt, null);
        }

        public MorphServerCommandListFiles GetListFilesCommand()
        {
            return (MorphServerCommandListFiles)GetCommand();
        }

        public override void LoadFromCommand(bool initial)
        {
            // The control gets a clone, so editing it does not touch the command until
            // ApplyToCommand.
            MorphControlFolderPath = GetListFilesCommand().FolderPath.Clone();
            ColumnSelector.SetSelectedValues<FileColumn, FileColumnCollection>(GetListFilesCommand().Columns,
                new FileColumn[] { FileColumn.FilePath, FileColumn.LastWriteTime });
        }

        public override void RecordChanges(ChangeList changes)
        {
            if (!MorphControlFolderPath.Equals(GetListFilesCommand().FolderPath))
            {
                changes.AddChange(GetListFilesCommand(), "FolderPath", GetListFilesCommand().FolderPath, MorphControlFolderPath);
            }

            // SequenceEqual compares in order, so a reordered column selection counts as a change.
            if (!Enumerable.SequenceEqual<FileColumn>(GetListFilesCommand().Columns, MorphControlColumns))
            {
                changes.AddChange(GetListFilesCommand(), "Columns", GetListFilesCommand().Columns, MorphControlColumns);
            }
        }

        public override void ApplyToCommand()
        {
            GetListFilesCommand().FolderPath = MorphControlFolderPath;
            GetListFilesCommand().Columns = MorphControlColumns;
        }

        public override bool ValidateInput()
        {
            // Checks stop at the first failure, and the folder path is checked before the columns.
            if (!FolderPath.Validate("folder path"))
            {
                return false;
            }
            if (!ColumnSelector.ValidateSelectedValues("file columns"))
            {
                return false;
            }
            return true;
        }

        public override bool CanApply()
        {
            return true;
        }

        public override void InitializeServices(MorphServerDataConnector dataConnector, MorphServerApiClient apiClient, ApiSession session)
        {
            connection = new ConnectionInfo(dataConnector, apiClient, session, false, null);
        }

        private TypifiedPath MorphControlFolderPath
        {
            get { return FolderPath.TypifiedPath; }
            set { FolderPath.TypifiedPath = value; }
        }

        private FileColumnCollection MorphControlColumns
        {
            // Reads the selector on every get, with nothing cached, so RecordChanges and
            // ApplyToCommand see the current selection.
            get { return ColumnSelector.GetSelectedValues<FileColumn, FileColumnCollection>(); }
        }
    }
}
