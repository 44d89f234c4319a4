/*
 * Edits an upload-file server command through three controls: a local file path, a server folder
 * path and the action to take when the file already exists on the server. LoadControls fills the
 * controls from the command, Validate checks the two paths, CollectChanges reports the values that
 * differ, and ApplyToCommand writes them back. Changes must be collected before they are applied,
 * because afterwards the command already holds the control values and nothing differs.
 */
namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    /// <summary>Editor page for an upload file command.</summary>
    internal sealed partial class UploadFileCommandPage : CommandEditorBase
    {
        /// <summary>Initializes a new instance of the <see cref="UploadFileCommandPage"/> class.</summary>
        public UploadFileCommandPage()
        {
            this.InitializeComponent();
            this.ServerFolderField.SelectListMode();
        }

        /// <summary>Gets the command.</summary>
        /// <returns>The command.</returns>
        public MorphServerCommandUploadFile GetCommand()
        {
            return (MorphServerCommandUploadFile)this.GetEditedCommand();
        }

        /// <summary>Loads the controls from the command.</summary>
        /// <param name="reload">The reload flag.</param>
        public override void LoadControls(bool reload)
        {
            // The controls get what Clone returns, and CollectChanges later compares their values
            // with the command's own path objects through Equals.
            this.SetLocalFilePath(this.GetCommand().LocalFilePath.Clone());
            this.SetServerFolderPath(this.GetCommand().ServerFolderPath.Clone());
            this.SetServerFileExistsAction(this.GetCommand().FileExistsAction);
        }

        /// <summary>Records the changes made in the controls.</summary>
        /// <param name="report">The report.</param>
        public override void CollectChanges(DifferenceSink report)
        {
            // Each differing property is reported with the command's current value as the old
            // value and the control's value as the new one.
            if (!this.GetLocalFilePath().Equals(this.GetCommand().LocalFilePath))
            {
                report.PropertyChanged(this.GetCommand(), "Local File Path", this.GetCommand().LocalFilePath, this.GetLocalFilePath());
            }

            if (!this.GetServerFolderPath().Equals(this.GetCommand().ServerFolderPath))
            {
                report.PropertyChanged(this.GetCommand(), "Server Folder Path", this.GetCommand().ServerFolderPath, this.GetServerFolderPath());
            }

            if (this.GetServerFileExistsAction() != this.GetCommand().FileExistsAction)
            {
                report.PropertyChanged(this.GetCommand(), "Server File Exists Action", this.GetCommand().FileExistsAction, this.GetServerFileExistsAction());
            }
        }

        /// <summary>Applies the control values to the command.</summary>
        public override void ApplyToCommand()
        {
            this.GetCommand().LocalFilePath = this.GetLocalFilePath();
            this.GetCommand().ServerFolderPath = this.GetServerFolderPath();
            this.GetCommand().FileExistsAction = this.GetServerFileExistsAction();
        }

        /// <summary>Validates the control values.</summary>
        /// <returns>True or false.</returns>
        public override bool Validate()
        {
            // The local file is checked first. When that check fails, false is returned at once
            // and the server folder is not validated.
            if (!this.LocalFilePathControl.Validate("file"))
            {
                return false;
            }

            if (!this.ServerFolderField.ValidateInput("folder"))
            {
                return false;
            }

            return true;
        }

        private TypifiedPath GetLocalFilePath()
        {
            return this.LocalFilePathControl.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath path)
        {
            this.LocalFilePathControl.TypifiedPath = path;
        }

        private TypifiedText GetServerFolderPath()
        {
            return this.ServerFolderField.TypifiedText;
        }

        private void SetServerFolderPath(TypifiedText path)
        {
            this.ServerFolderField.TypifiedText = path;
        }

        private ServerFileExistsAction GetServerFileExistsAction()
        {
            // The combo box index is cast straight to the enum, so the list's item order must
            // match the enum's numeric values. For example, index 2 maps to the member whose value
            // is 2, and SetServerFileExistsAction does the reverse.
            return (ServerFileExistsAction)this.FileExistsActionBox.SelectedIndex;
        }

        private void SetServerFileExistsAction(ServerFileExistsAction action)
        {
            this.FileExistsActionBox.SelectedIndex = (int)action;
        }
    }
}
