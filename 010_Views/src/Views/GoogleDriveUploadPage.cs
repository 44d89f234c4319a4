/*
 * Edits a Google Drive upload command through a path control, a destination text control and a
 * file-exists choice box. ReadFromCommand copies the command's values into the controls.
 * CollectChanges compares the controls with the command and records each differing field as an
 * old/new pair. WriteToCommand then copies all three values back. ValidateInput gates saving, and
 * only the local path is checked.
 */
namespace Views
{
    using System;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    internal sealed partial class GoogleDriveUploadPage : ActionDialogBase
    {
        public GoogleDriveUploadPage(GoogleDriveCommandUploadFile command)
            : base(command)
        {
            // The named controls exist only after InitializeComponent, so it must run before they
            // are configured.
            InitializeComponent();

            this.DestinationControl.SelectParameterLabel();
            // The adornment's callback passes the current text to BrowseRemoteFolder, with both
            // flags false, and returns its result.
            this.DestinationControl.SetAdornment(
                AppServices.GetImage(StringTable.Lookup(1419665111)),
                StringTable.Lookup(1419665319),
                new Func<string, string>(value => this.BrowseRemoteFolder(value, false, false)));
            // GetFileExistsAction and SetFileExistsAction map SelectedIndex straight to the enum
            // by casting. The loaded item order must therefore match the enum's numeric values.
            this.ExistsActionBox.LoadEnumItems<FileExistsAction>();
        }

        public GoogleDriveCommandUploadFile GetUploadCommand()
        {
            return (GoogleDriveCommandUploadFile)this.GetCommand();
        }

        public override void ReadFromCommand()
        {
            // Clones are handed to the controls, so CollectChanges later compares the control
            // values against the command's own objects.
            this.SetLocalFilePath(this.GetUploadCommand().LocalFilePath.Clone());
            this.SetRemoteFolderPath(this.GetUploadCommand().RemoteFolderPath.Clone());
            this.SetFileExistsAction(this.GetUploadCommand().FileExistsAction);
            // After loading, the destination box is made editable or read-only according to
            // CanEdit.
            this.RefreshFolderView();
        }

        public override void CollectChanges(ChangeRecorder delta)
        {
            GoogleDriveCommandUploadFile cmd = this.GetUploadCommand();

            // Each AddCAB call records the command, a label, the command's current value and the
            // control's value, in that order.
            if (!this.GetLocalFilePath().Equals(cmd.LocalFilePath))
                delta.AddCAB(cmd, StringTable.Lookup(1419661638), cmd.LocalFilePath, this.GetLocalFilePath());

            if (!this.GetRemoteFolderPath().Equals(cmd.RemoteFolderPath))
                delta.AddCAB(cmd, StringTable.Lookup(1419665340), cmd.RemoteFolderPath, this.GetRemoteFolderPath());

            if (this.GetFileExistsAction() != cmd.FileExistsAction)
                delta.AddCAB(cmd, StringTable.Lookup(1419665189), (object)cmd.FileExistsAction, (object)this.GetFileExistsAction());
        }

        public override void WriteToCommand()
        {
            GoogleDriveCommandUploadFile cmd = this.GetUploadCommand();

            cmd.LocalFilePath = this.GetLocalFilePath();
            cmd.RemoteFolderPath = this.GetRemoteFolderPath();
            cmd.FileExistsAction = this.GetFileExistsAction();
        }

        public override bool ValidateInput()
        {
            // Only the local file path is validated. The remote folder and the exists action are
            // accepted as they are.
            if (!this.PathControl.Validate(StringTable.Lookup(1419661658), null))
                return false;

            return true;
        }

        public override void RefreshFolderView()
        {
            this.DestinationControl.SetTextBoxState(this.CanEdit());
        }

        private TypifiedPath GetLocalFilePath()
        {
            return this.PathControl.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath value)
        {
            this.PathControl.TypifiedPath = value;
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return this.DestinationControl.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText value)
        {
            this.DestinationControl.TypifiedText = value;
        }

        private FileExistsAction GetFileExistsAction()
        {
            // With nothing selected, SelectedIndex is -1 and the cast yields the enum value -1.
            return (FileExistsAction)this.ExistsActionBox.SelectedIndex;
        }

        private void SetFileExistsAction(FileExistsAction value)
        {
            this.ExistsActionBox.SelectedIndex = (int)value;
        }
    }
}
