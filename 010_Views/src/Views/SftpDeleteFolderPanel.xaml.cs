using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.MorphServer;
using Morph.FileManager;

namespace Views
{
    sealed partial class SftpDeleteFolderPanel : FileTransferPanelBase
    {
        public SftpDeleteFolderPanel()
        {
            InitializeComponent();
            folderPathBox.HideListOption();
            folderPathBox.ShowAsyncInputPicker(Global.GetImageSource(Global.ImageFolder4), "Folder path", BrowseTargetAsync);
            folderNotFoundBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
        }
        public FileTransferCommandSftpDeleteFolder GetDeleteFolderCommand()
        {
            return (FileTransferCommandSftpDeleteFolder)GetTransferCommand();
        }
        public override void ShowProperties()
        {
            // The path is cloned so edits in the box do not reach the command before Apply.
            SetFolderPath(GetDeleteFolderCommand().RemoteFolderPath.Clone());
            SetFolderNotFoundOption(GetDeleteFolderCommand().FolderNotExistsOption);
        }
        /// <summary>
        /// Only fields that differ from the command are recorded, each with its old and new value.
        /// Apply below writes both fields whatever changed.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection b)
        {
            if (!GetFolderPath().Equals(GetDeleteFolderCommand().RemoteFolderPath))
                b.AddItem(GetDeleteFolderCommand(), "RemoteFolderPath", GetDeleteFolderCommand().RemoteFolderPath, GetFolderPath());
            if (GetFolderNotFoundOption() != GetDeleteFolderCommand().FolderNotExistsOption)
                b.AddItem(GetDeleteFolderCommand(), "FolderNotExistsOption", GetDeleteFolderCommand().FolderNotExistsOption, GetFolderNotFoundOption());
        }
        public override void Apply()
        {
            GetDeleteFolderCommand().RemoteFolderPath = GetFolderPath();
            GetDeleteFolderCommand().FolderNotExistsOption = GetFolderNotFoundOption();
        }
        /// <summary>
        /// The folder input mode is switched on only while an SSH connector is attached.
        /// </summary>
        public override void SetDataConnector(SshDataConnector b)
        {
            base.SetDataConnector(b);
            folderPathBox.SetInputDateMode(b != null);
        }
        TypifiedText GetFolderPath()
        {
            return folderPathBox.TypifiedText;
        }
        void SetFolderPath(TypifiedText b)
        {
            folderPathBox.SetValueWithColumns(b, GetSourceDataset());
        }
        /// <summary>
        /// The selected radio index is used as the enum value. This relies on the group listing
        /// every FolderNotFoundOption in declaration order, which SetEnumOptionsExcept with no
        /// exclusions provides.
        /// </summary>
        FolderNotFoundOption GetFolderNotFoundOption()
        {
            return (FolderNotFoundOption)folderNotFoundBox.SelectedIndex;
        }
        void SetFolderNotFoundOption(FolderNotFoundOption b)
        {
            folderNotFoundBox.SelectedIndex = (int)b;
        }
    }
}
