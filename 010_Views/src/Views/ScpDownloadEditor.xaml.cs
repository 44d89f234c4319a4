/*
 * Edits an SCP download command through three controls: remote file path, local folder, and what
 * to do when the file already exists. ShowProperties fills the controls from the command.
 * GetPropertyChanges records an entry in the handler for each control whose value differs from the
 * command. Apply writes all three values into the command, so changes must be logged before Apply,
 * while the command still holds the old values.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for ScpDownloadEditor.xaml
    /// </summary>
    internal sealed partial class ScpDownloadEditor : FileTransferPanelBase
    {
        public ScpDownloadEditor() : base()
        {
            this.InitializeComponent();
            RemotePathBox.HideListOption();
            this.ExistsOptionBox.SetEnumOptionsExcept<FileExistsOption>(null);
        }

        /// <summary>
        /// Narrows the base command to the SCP download type; the cast throws if the panel was
        /// given another command type.
        /// </summary>
        public new FileTransferCommandScpDownload GetTransferCommand()
        {
            return (FileTransferCommandScpDownload)base.GetTransferCommand();
        }

        //Populate the dialog controls with data from the command
        public override void ShowProperties()
        {
            SetRemoteFileText(GetTransferCommand().RemoteFilePath.Clone());
            SetLocalFolderText(GetTransferCommand().LocalFolderPath.Clone());
            SetFileExistsOption(GetTransferCommand().FileExistsOption);
        }

        //Record dialog content to individual command properties for later processing
        public override void GetPropertyChanges(NamedItemCollection handler)
        {
            // Each entry carries the command, the property name, the old value and the new value,
            // in that order.
            if (!GetRemoteFileText().Equals(GetTransferCommand().RemoteFilePath))
            {
                handler.AddItem(GetTransferCommand(),
                    "RemoteFilePath", GetTransferCommand().RemoteFilePath, GetRemoteFileText());
            }

            if (!GetLocalFolderText().Equals(GetTransferCommand().LocalFolderPath))
            {
                handler.AddItem(GetTransferCommand(),
                    "LocalFolderPath", GetTransferCommand().LocalFolderPath, GetLocalFolderText());
            }

            if (GetFileExistsOption() != GetTransferCommand().FileExistsOption)
            {
                handler.AddItem(GetTransferCommand(),
                    "FileExistsOption", GetTransferCommand().FileExistsOption, GetFileExistsOption());
            }
        }

        //Apply dialog content to individual command properties
        public override void Apply()
        {
            GetTransferCommand().RemoteFilePath = GetRemoteFileText();
            GetTransferCommand().LocalFolderPath = GetLocalFolderText();
            GetTransferCommand().FileExistsOption = GetFileExistsOption();
        }

        #region getters and setters
        TypifiedText GetRemoteFileText()
        {
            return RemotePathBox.TypifiedText;
        }
        void SetRemoteFileText(TypifiedText value)
        {
            // The source dataset is passed along with the value when filling the remote path box.
            RemotePathBox.SetValueWithColumns(value, GetSourceDataset());
        }

        TypifiedPath GetLocalFolderText()
        {
            return LocalFolderPicker.TypifiedPath;
        }
        void SetLocalFolderText(TypifiedPath value)
        {
            LocalFolderPicker.SetTypifiedPathWithColumnNames(value, GetSourceDataset());
        }

        FileExistsOption GetFileExistsOption()
        {
            // Index and enum value are treated as the same number, so the option box must list
            // FileExistsOption values in their numeric order.
            return (FileExistsOption)ExistsOptionBox.SelectedIndex;
        }
        void SetFileExistsOption(FileExistsOption value)
        {
            ExistsOptionBox.SelectedIndex = (int)value;
        }
        #endregion
    }
}
