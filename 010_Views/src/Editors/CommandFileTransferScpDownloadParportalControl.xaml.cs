/*
 * Edits an SCP download command's remote file path, local folder path and file-exists option
 * through three controls. Private properties wrap the controls, and their setters also pass the
 * column names from GetAcfColumnNames. LoadFromCommand fills the controls from clones of the
 * command's paths. CollectChanges reports each field whose control value differs from the
 * command's, giving old and new values, and SaveToCommand writes the control values back. Validate
 * checks the remote path before the local folder and stops at the first failure.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;


namespace Editors
{
    /// <summary>
    ///   Interaction logic for CommandFileTransferScpDownloadParportalControl.xaml
    /// </summary>
    internal sealed partial class CommandFileTransferScpDownloadParportalControl
    {
        public CommandFileTransferScpDownloadParportalControl()
        {
            InitializeComponent();

            RemoteFileBox.FixValueTypeEqualToValueTypeOfThisParameter();

            // Filling the option selector here means its items exist before the FileExistsOption
            // setter selects one by index.
            ExistsOptionSelector.AddEnumNamesAsComboBoxValues<FileExistsOption>();
        }


        public FileTransferCommandScpDownload GetCommand()
        {
            // A hard cast, so a command of any other type throws InvalidCastException rather than
            // yielding null.
            return (FileTransferCommandScpDownload)GetMphCommand();
        }


        public override void LoadFromCommand()
        {
            RemoteFilePath = GetCommand().RemoteFilePath.Clone();
            LocalFolderPath = GetCommand().LocalFolderPath.Clone();
            FileExistsOption = GetCommand().FileExistsOption;
        }


        public override void CollectChanges(ButtonState notification)
        {
            // Each field is compared and reported separately, so one call can raise up to three
            // notifications.
            if (!RemoteFilePath.Equals(GetCommand().RemoteFilePath))
            {
                notification.CommandPopulationChanged(GetCommand(), "RemoteFilePath",
                    GetCommand().RemoteFilePath, RemoteFilePath);
            }

            if (!LocalFolderPath.Equals(GetCommand().LocalFolderPath))
            {
                notification.CommandPopulationChanged(GetCommand(), "LocalFolderPath",
                    GetCommand().LocalFolderPath, LocalFolderPath);
            }

            if (FileExistsOption != GetCommand().FileExistsOption)
            {
                notification.CommandPopulationChanged(GetCommand(), "FileExistsOption",
                    GetCommand().FileExistsOption, FileExistsOption);
            }
        }


        public override void SaveToCommand()
        {
            GetCommand().RemoteFilePath = RemoteFilePath;
            GetCommand().LocalFolderPath = LocalFolderPath;
            GetCommand().FileExistsOption = FileExistsOption;
        }


        public override bool Validate()
        {
            if (
                false ==
                RemoteFileBox.ParameterValueIsLocalizationAppropriate(
                    "Remote file path", localizationSecondRequirement: null))
            {
                return false;
            }

            if (
                false ==
                LocalFolderBox.Validate(
                    "Local folder path", null))
            {
                return false;
            }

            return true;
        }


        private TypifiedText RemoteFilePath
        {
            get
            {
                return RemoteFileBox.TypifiedText;
            }

            set
            {
                RemoteFileBox.SetTypeifiedTextWithColumnNames(value, GetAcfColumnNames());
            }
        }


        private TypifiedPath LocalFolderPath
        {
            get
            {
                return LocalFolderBox.TypifiedPath;
            }

            set
            {
                LocalFolderBox.SetTypfiedPathWithColumnNames(value, GetAcfColumnNames());
            }
        }


        private FileExistsOption FileExistsOption
        {
            get
            {
                // The selected index is used as the enum value, which relies on the constructor
                // having added the names in the enum's order.
                return (FileExistsOption)ExistsOptionSelector.SelectedIndex;
            }

            set
            {
                ExistsOptionSelector.SelectedIndex = (int)value;
            }
        }
    }
}
