/*
 * Edits a OneDrive download-file command held by the base class. ShowProperties copies the
 * command's remote file path, local folder path and file-exists option into three boxes.
 * GetPropertyChanges reports each box that differs from the command, and Apply writes all three
 * back. The remote path box's input mode follows HasFileBrowser, refreshed at the end of
 * ShowProperties and on each later OnFileBrowserSet call.
 */
namespace Views
{
    using System;
    using System.Windows;

    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    internal sealed partial class OneDriveDownloadFileEditor : OneDriveControlBase
    {
        public OneDriveDownloadFileEditor(OneDriveCommandDownloadFile command) : base(command)
        {
            this.InitializeComponent();

            this.RemotePathBox.HideListOption();

            // The browse callback passes the current text to BrowseForPath with both flags set and
            // returns that result to the box.
            this.RemotePathBox.ShowInputPicker(Global.GetImageSource("Images/Source.jpg"),
                                               "Browse For Source Directory",
                                               (string path) =>
                                               {
                                                   return this.BrowseForPath(path, true, true);
                                               });

            // The casts in GetFileExistsOption and SetFileExistsOption treat the list position as
            // the enum's numeric value, so the options must appear in value order starting from
            // zero.
            this.ExistsOptionBox.SetEnumOptionsExcept<FileExistsOption>(null);
        }

        public OneDriveCommandDownloadFile GetRequest()
        {
            return (OneDriveCommandDownloadFile)this.GetCommand();
        }

        public override void ShowProperties()
        {
            this.SetRemoteFilePath(this.GetRequest().RemoteFilePath.Clone());

            this.SetLocalFolderPath(this.GetRequest().LocalFolderPath.Clone());

            this.SetFileExistsOption(this.GetRequest().FileExistsOption);

            this.OnFileBrowserSet();
        }

        /// <summary>
        /// Adds an entry only for a field that differs, labelled by a resolved resource string and
        /// carrying the old and new value. Paths compare with Equals and the option with !=, and
        /// the command itself is left unchanged.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if (!this.GetRemoteFilePath().Equals(this.GetRequest().RemoteFilePath))
            {
                changes.AddItem(this.GetRequest(), ResourceStrings.ResolveString(548542706), this.GetRequest().RemoteFilePath, this.GetRemoteFilePath());
            }

            if (!this.GetLocalFolderPath().Equals(this.GetRequest().LocalFolderPath))
            {
                changes.AddItem(this.GetRequest(), ResourceStrings.ResolveString(548544456), this.GetRequest().LocalFolderPath, this.GetLocalFolderPath());
            }

            if (this.GetFileExistsOption() != this.GetRequest().FileExistsOption)
            {
                changes.AddItem(this.GetRequest(), ResourceStrings.ResolveString(548602873), this.GetRequest().FileExistsOption, this.GetFileExistsOption());
            }
        }

        /// <summary>
        /// Assigns all three values whether or not they changed, so it does not depend on
        /// GetPropertyChanges having run first.
        /// </summary>
        public override void Apply()
        {
            this.GetRequest().RemoteFilePath = this.GetRemoteFilePath();

            this.GetRequest().LocalFolderPath = this.GetLocalFolderPath();

            this.GetRequest().FileExistsOption = this.GetFileExistsOption();
        }

        public override void OnFileBrowserSet()
        {
            this.RemotePathBox.SetInputDateMode(this.HasFileBrowser());
        }

        private TypifiedText GetRemoteFilePath()
        {
            return this.RemotePathBox.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText remoteFilePath)
        {
            this.RemotePathBox.SetValueWithColumns(remoteFilePath, this.GetFirstInput());
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return this.LocalFolderBox.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath localFolderPath)
        {
            this.LocalFolderBox.SetTypifiedPathWithColumnNames(localFolderPath, this.GetFirstInput());
        }

        private FileExistsOption GetFileExistsOption()
        {
            return (FileExistsOption)this.ExistsOptionBox.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption option)
        {
            this.ExistsOptionBox.SelectedIndex = (int)option;
        }
    }
}
