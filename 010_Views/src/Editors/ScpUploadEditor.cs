/*
 * Edits an SCP upload command's local file path and remote folder. ShowProperties loads both into
 * their path controls together with the columns source. Validate checks each control,
 * GetPropertyChanges records every differing value in the undo tracker, and Apply writes both back
 * to the command. The backing object must be a FileTransferCommandScpUpload, because GetCommand
 * casts it directly.
 */
namespace Editors
{
    using Morph.CSContracts.Commands;

    /// <summary>
    /// ScpUploadEditor.xaml の相互作用ロジック
    /// </summary>
    internal sealed partial class ScpUploadEditor : DataConnectorEditorBase
    {
        public ScpUploadEditor()
        {
            InitializeComponent();
            // Events are wired here, after InitializeComponent has created the control.
            this.RemoteFolderControl.WireUpEvents();
        }

        public FileTransferCommandScpUpload GetCommand()
        {
            return (FileTransferCommandScpUpload)this.GetBack();
        }

        public override void ShowProperties()
        {
            this.SetFilePath(GetCommand().LocalFilePath.Clone());
            this.SetUploadFolder(
                GetCommand().RemoteFolderPath.Clone());
        }

        public override void GetPropertyChanges(ChangeTracker undoRedo)
        {
            // Each property is compared and recorded on its own, so changing only the folder adds
            // a single change. Each change carries the command, a property key, the old value and
            // the new value.
            if (!this.GetFilePath().Equals(GetCommand().LocalFilePath))
            {
                undoRedo.AddChange(
                    GetCommand(),
                    "Command.LocalFilePath",
                    GetCommand().LocalFilePath,
                    this.GetFilePath());
            }

            if (!this.GetUploadFolder().Equals(GetCommand().RemoteFolderPath))
            {
                undoRedo.AddChange(
                    GetCommand(),
                    "Command.RemoteFolderPath",
                    GetCommand().RemoteFolderPath,
                    this.GetUploadFolder());
            }
        }

        public override void Apply()
        {
            GetCommand().LocalFilePath = this.GetFilePath();
            GetCommand().RemoteFolderPath = this.GetUploadFolder();
        }

        public override bool Validate()
        {
            // The local path is checked first, and a failure returns at once without validating
            // the folder.
            if (!this.LocalPathControl.Validate("Command.LocalFilePath"))
            {
                return false;
            }

            if (!this.RemoteFolderControl.Validate("Command.RemoteFolderPath"))
            {
                return false;
            }

            return true;
        }

        private Morph.CSContracts.TypifiedPath GetFilePath()
        {
            return this.LocalPathControl.TypifiedPath;
        }

        private void SetFilePath(Morph.CSContracts.TypifiedPath filePath)
        {
            this.LocalPathControl.SetTypfiedPathWithColumnNames(
                filePath,
                this.GetColumnsSource());
        }

        private Morph.CSContracts.TypifiedText GetUploadFolder()
        {
            return this.RemoteFolderControl.TypifiedText;
        }

        private void SetUploadFolder(Morph.CSContracts.TypifiedText folder)
        {
            this.RemoteFolderControl.SetTypifiedTextWithColumnNames(
                folder,
                this.GetColumnsSource());
        }
    }
}
