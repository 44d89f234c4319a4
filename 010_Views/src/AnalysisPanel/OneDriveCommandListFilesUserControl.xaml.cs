/*
 * Editor for the OneDrive list-files command. It loads the command's remote folder path into a
 * typified text box. It compares the box and the columns against the command to record property
 * changes, and writes both back to the command on Apply. Validation checks only the columns
 * editor.
 */
using System.Linq;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace AnalysisPanel
{
    /// <summary>
    /// Interaction logic for OneDriveCommandListFilesUserControl.xaml
    /// </summary>
    internal sealed partial class OneDriveCommandListFilesUserControl : CommandEditorBase
    {
        public OneDriveCommandListFilesUserControl(OneDriveCommandListFiles command)
            : base(command)
        {
            this.InitializeComponent();
            this.RemoteFolderBox.SetPrompt();
            // Attaches a type control labelled "Directory path" with a folder icon. GetLiteralType
            // supplies the type text shown for literal values.
            this.RemoteFolderBox.SetTypeControl(Global.GetImageSource("onedrive/dir.png"), "Directory path", this.GetLiteralType);
        }

        public OneDriveCommandListFiles GetCommand() => (OneDriveCommandListFiles)this.Command;

        /// <summary>
        /// Records a change only for properties that differ, storing the old and new values.
        /// Columns are compared with SequenceEqual, so the same elements in the same order count as
        /// unchanged.
        /// </summary>
        public override void GetPropertyChanges(PropertyChangeList storage)
        {
            if (!this.RemoteFolder.Equals(this.GetCommand().RemoteFolderPath))
            {
                storage.AddPropertyChange(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.RemoteFolder);
            }

            if (!this.GetCommand().Columns.SequenceEqual(this.Columns))
            {
                storage.AddPropertyChange(this.GetCommand(), "Columns", this.GetCommand().Columns, this.Columns);
            }
        }

        public override void Apply()
        {
            this.GetCommand().RemoteFolderPath = this.RemoteFolder;
            this.GetCommand().Columns = this.Columns;
        }

        /// <summary>
        /// Only the columns editor is checked; the remote folder box is not validated here.
        /// </summary>
        public override bool Validate()
        {
            if (!this.ColumnsEditor.Validate("Drive columns"))
            {
                return false;
            }

            return true;
        }

        public override void RefreshFromCommand()
        {
            // Loads a Clone() of the command's path rather than the command's own object. It then
            // sets the browse content using the next workspace item ID.
            this.SetRemoteFolder(this.GetCommand().RemoteFolderPath.Clone());

            this.RemoteFolderBox.SetBrowseContentInTypifiedTextBasedOnColumns(this.DetermineNextWorkspaceItemID());
        }

        private string GetLiteralType(string literal)
        {
            return this.GetTypeToShow(literal, false, false);
        }

        private TypifiedText RemoteFolder => this.RemoteFolderBox.TypifiedText;

        private void SetRemoteFolder(TypifiedText value)
        {
            this.RemoteFolderBox.SetLiteralWithControls(value, this.DetermineNextWorkspaceItemID());
        }
    }
}
