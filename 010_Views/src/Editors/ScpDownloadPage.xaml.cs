/*
 * Edits an SCP download command with three values: the remote file path, the local folder, and
 * what to do when the file already exists. DoCopy loads the command's values into the editors.
 * RecordChanges logs each value that differs from the command. SaveToCommand writes the values
 * back, and DoValidate checks the remote path before the local folder. RecordChanges only finds
 * differences while the command still holds its old values, so it must run before SaveToCommand.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.CSContracts.Validators;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{

    internal sealed partial class ScpDownloadPage : CommandEditorBase
    {
        public ScpDownloadPage()
        {
            InitializeComponent();

            RemotePathEditor.Initialize();

            // The combo is filled from FileExistsOption, so an item's index matches the enum value
            // that the FileExistsOption property casts to and from.
            cboFileExistsOption.InitItems<FileExistsOption>();
        }

        public FileTransferCommandScpDownload CurrentCommand()
        {
            return (FileTransferCommandScpDownload)GetCommand();
        }

        public override void DoCopy()
        {
            // The editors get clones of the command's paths, and RecordChanges then compares the
            // editor values against the command's own values.
            RemoteFilePath = CurrentCommand().RemoteFilePath.Clone();
            LocalFolderPath = CurrentCommand().LocalFolderPath.Clone();
            FileExistsOption = CurrentCommand().FileExistsOption;
        }

        public override void RecordChanges(ChangeLog l)
        {
            if (!RemoteFilePath.Equals(CurrentCommand().RemoteFilePath))
            {
                l.LogUpdatedProperty(CurrentCommand(), LogKeys.KEY_OBJECT_REMOTE_FILE_LOCATION, CurrentCommand().RemoteFilePath, RemoteFilePath);
            }
            if (!LocalFolderPath.Equals(CurrentCommand().LocalFolderPath))
            {
                l.LogUpdatedProperty(CurrentCommand(), LogKeys.KEY_OBJECT_LOCAL_FOLDER_LOCATION, CurrentCommand().LocalFolderPath, LocalFolderPath);
            }
            if (FileExistsOption != CurrentCommand().FileExistsOption)
            {
                l.LogUpdatedProperty(CurrentCommand(), LogKeys.KEY_OBJECT_FILE_EXISTS_OPTION, CurrentCommand().FileExistsOption, FileExistsOption);
            }
        }

        public override void SaveToCommand()
        {
            CurrentCommand().RemoteFilePath = RemoteFilePath;
            CurrentCommand().LocalFolderPath = LocalFolderPath;
            CurrentCommand().FileExistsOption = FileExistsOption;
        }

        public override bool DoValidate()
        {
            // Stops at the first failure, so the local folder is checked only when the remote path
            // is valid.
            if (!RemotePathEditor.Validate(LanguageManager.Fc(this, LanguageKeys.TITLE_VALIDATE_REMOTE_FILE_PATH)))
            {
                return false;
            }

            if (!ucLocalFolder.Validate(LanguageManager.Fc(this, LanguageKeys.TITLE_VALIDATE_FOLDER_PATH_BOX_LOCAL_FOLDER)))
            {
                return false;
            }

            return true;
        }

        private TypifiedText RemoteFilePath
        {
            get { return RemotePathEditor.TypifiedText; }
            set { RemotePathEditor.TypifiedText = value; }
        }

        private TypifiedPath LocalFolderPath
        {
            get { return ucLocalFolder.TypifiedPath; }
            set { ucLocalFolder.TypifiedPath = value; }
        }

        private FileExistsOption FileExistsOption
        {
            // An empty selection (-1) would cast to an enum value outside the defined ones.
            get { return (FileExistsOption)cboFileExistsOption.SelectedIndex; }
            set { cboFileExistsOption.SelectedIndex = (int)value; }
        }
    }

}
