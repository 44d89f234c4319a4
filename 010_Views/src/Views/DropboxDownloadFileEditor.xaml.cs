/*
 * Edits a DropboxCommandDownloadFile through three controls: a remote file path, a local folder
 * path and a file-exists option. ShowProperties loads the command's values into the controls.
 * GetPropertyChanges records each control value that differs from the command, and Apply writes
 * all three back, so the command changes only in Apply. The remote path picker goes through
 * ShowFileDialog, and its input date mode follows HasFileBrowser.
 */
using System;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.FSContracts;

namespace Views
{
    internal sealed partial class DropboxDownloadFileEditor : DropboxCommandControlBase
    {
        public DropboxDownloadFileEditor(DropboxCommandDownloadFile b)
            : base(b)
        {
            InitializeComponent();
            remoteFileEditor.HideListOption();
            // The picker lambda passes the current text to ShowFileDialog and returns whatever
            // path it gives back.
            remoteFileEditor.ShowInputPicker(Morph.Global.GetImageSource("0"), "Select Azure File", (String d) => { return ShowFileDialog(d, true, true); });
            fileExistsOptions.SetEnumOptionsExcept<FileExistsOption>(null);
        }
        public DropboxCommandDownloadFile GetDownloadCommand()
        {
            return (DropboxCommandDownloadFile)GetCommand();
        }
        public override void ShowProperties()
        {
            // The controls are given Clone() of the command's values rather than the values
            // themselves; the command itself is assigned only in Apply.
            SetRemoteFilePath(GetDownloadCommand().RemoteFilePath.Clone());
            SetLocalFolderPath(GetDownloadCommand().LocalFolderPath.Clone());
            SetFileExistsOption(GetDownloadCommand().FileExistsOption);
            OnFileBrowserSet();
        }
        public override void GetPropertyChanges(NamedItemCollection b)
        {
            // Each differing property is recorded with the command, the property name, the old
            // command value and the new control value; properties that are equal add nothing.
            if (!GetRemoteFilePath().Equals(GetDownloadCommand().RemoteFilePath)) b.AddItem(GetDownloadCommand(), "RemoteFilePath", GetDownloadCommand().RemoteFilePath, GetRemoteFilePath());
            if (!GetLocalFolderPath().Equals(GetDownloadCommand().LocalFolderPath)) b.AddItem(GetDownloadCommand(), "LocalFolderPath", GetDownloadCommand().LocalFolderPath, GetLocalFolderPath());
            if (GetFileExistsOption() != GetDownloadCommand().FileExistsOption) b.AddItem(GetDownloadCommand(), "FileExistsOption", GetDownloadCommand().FileExistsOption, GetFileExistsOption());
        }
        public override void Apply()
        {
            GetDownloadCommand().RemoteFilePath = GetRemoteFilePath();
            GetDownloadCommand().LocalFolderPath = GetLocalFolderPath();
            GetDownloadCommand().FileExistsOption = GetFileExistsOption();
        }
        public override void OnFileBrowserSet()
        {
            remoteFileEditor.SetInputDateMode(HasFileBrowser());
        }
        private TypifiedText GetRemoteFilePath()
        {
            return remoteFileEditor.TypifiedText;
        }
        private void SetRemoteFilePath(TypifiedText b)
        {
            remoteFileEditor.SetValueWithColumns(b, GetFirstInput());
        }
        private TypifiedPath GetLocalFolderPath()
        {
            return localFolderControl.TypifiedPath;
        }
        private void SetLocalFolderPath(TypifiedPath b)
        {
            localFolderControl.SetTypifiedPathWithColumnNames(b, GetFirstInput());
        }
        private FileExistsOption GetFileExistsOption()
        {
            // The selected index maps straight to the enum value, which holds only while the list
            // built by SetEnumOptionsExcept keeps the enum's order.
            return (FileExistsOption)fileExistsOptions.SelectedIndex;
        }
        private void SetFileExistsOption(FileExistsOption b)
        {
            fileExistsOptions.SelectedIndex = (Int32)b;
        }
    }
}
