/*
 * Edits a Dropbox list-files command. The remote folder text box holds the edited value, and
 * GetPropertyChanges compares it and the columns with the command's stored RemoteFolderPath and
 * Columns. Apply writes both back. The command itself, the columns and the display names come from
 * the CommandEditorBase base.
 */
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Interop
{
    internal sealed partial class DropboxCommandListFilesControl : CommandEditorBase
    {
        public DropboxCommandListFilesControl(DropboxCommandListFiles dropboxCommand)
            : base(dropboxCommand)
        {
            this.InitializeComponent();

            // Typified text boxes
            this.remoteFolderTextBox.Reset();
            // The callback turns an output tag name into a display name with no step number and no
            // command name.
            this.remoteFolderTextBox.InitializeWithFolderPickerDialog(Global.GetImageSource("folder16x16"), "Specify the Dropbox folder to list files from", this.GetCommandDisplayNameForTag);
        }

        public DropboxCommandListFiles GetCommand()
        {
            return (DropboxCommandListFiles)this.GetWorkflowCommand();
        }

        public override void GetPropertyChanges(PropertyChangeSink changeList)
        {
            // Each difference is recorded with the command's current value first and the edited
            // value second.
            if (!this.GetRemoteFolder().Equals(this.GetCommand().RemoteFolderPath))
            {
                changeList.AddPropertyChange(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.GetRemoteFolder());
            }

            // SequenceEqual compares the columns in order, so a reordering alone counts as a
            // change.
            if (!this.GetColumns().SequenceEqual(this.GetCommand().Columns))
            {
                changeList.AddPropertyChange(this.GetCommand(), "Columns", this.GetCommand().Columns, this.GetColumns());
            }
        }

        public override void Apply()
        {
            // Apply writes both values without comparing them first.
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolder();
            this.GetCommand().Columns = this.GetColumns();
        }

        public override void LoadProperties()
        {
            // Refreshes the folder box according to whether a workflow is open.
            this.remoteFolderTextBox.UpdateWorkflowStatus(this.HasOpenedWorkflow());
        }

        private string GetCommandDisplayNameForTag(string outputTagName)
        {
            return this.GetCommandDisplayName(outputTagName, includeStepNumber: false, includeCommandName: false);
        }

        #region Properties

        private TypifiedText GetRemoteFolder()
        {
            return this.remoteFolderTextBox.TypifiedText;
        }

        private void SetRemoteFolder(TypifiedText remoteFolder)
        {
            // The text is set together with the base's display-name list.
            this.remoteFolderTextBox.SetTypifiedText(remoteFolder, this.GetDisplayNamesSemicolon());
        }
        #endregion Properties
    }
}
