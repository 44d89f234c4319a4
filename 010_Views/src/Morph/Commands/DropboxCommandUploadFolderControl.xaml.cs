/*
 * Edits a Dropbox upload-folder command through a form holding a local folder path, a remote
 * folder path and an exists option. ShowProperties loads the command's values into the controls.
 * GetPropertyChanges records only the fields whose control values differ from the command, and
 * Apply writes all three back. The private properties map each field to its control, so the three
 * fields are assigned on the command only in Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for DropboxCommandUploadFolderControl.xaml
    /// </summary>
    internal partial class DropboxCommandUploadFolderControl : DropboxCommandControlBase
    {
        public Morph.CSContracts.Commands.DropboxCommandUploadFolder CastedCommand
        {
            // Casts the command held by the base on every access; an explicit cast of any other
            // command type throws InvalidCastException.
            get { return (Morph.CSContracts.Commands.DropboxCommandUploadFolder)GetCommand(); }
        }

        public override void ShowProperties()
        {
            LocalFolderPath = CastedCommand.LocalFolderPath.Clone();
            RemoteFolderPath = CastedCommand.RemoteFolderPath.Clone();
            UploadFolderExistsOption = CastedCommand.UploadFolderExistsOption;
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each entry carries the property name, the old value from the command and the new
            // value from the form; an unchanged field adds nothing.
            if (!LocalFolderPath.Equals(CastedCommand.LocalFolderPath)) propertyChanges.AddItem(CastedCommand, "LocalFolderPath", CastedCommand.LocalFolderPath, LocalFolderPath);
            if (!RemoteFolderPath.Equals(CastedCommand.RemoteFolderPath)) propertyChanges.AddItem(CastedCommand, "RemoteFolderPath", CastedCommand.RemoteFolderPath, RemoteFolderPath);
            if (UploadFolderExistsOption != CastedCommand.UploadFolderExistsOption) propertyChanges.AddItem(CastedCommand, "UploadFolderExistsOption", CastedCommand.UploadFolderExistsOption, UploadFolderExistsOption);
        }

        public override void Apply()
        {
            // Assigns the control values directly, without the comparison made in
            // GetPropertyChanges.
            CastedCommand.LocalFolderPath = LocalFolderPath;
            CastedCommand.RemoteFolderPath = RemoteFolderPath;
            CastedCommand.UploadFolderExistsOption = UploadFolderExistsOption;
        }

        public DropboxCommandUploadFolderControl(Morph.CSContracts.Commands.DropboxCommandUploadFolder command) : base(command)
        {
            InitializeComponent();

            // The remote path gets a browse button whose callback opens the dialog through
            // ShowFileBrowserDialog.
            ctlRemoteFolderPath.HideListOption();
            ctlRemoteFolderPath.ShowInputPicker(Global.GetImageSource("Resources/BrowseFolder.ico"), "", ShowFileBrowserDialog);
            ctlRemoteFolderPath.SetInputPlaceholder("Resources/folder_find.ico");

            // Passing null excludes no option, so every enum value is listed, and the
            // UploadFolderExistsOption property relies on this list order.
            rsUploadFolderExistsOption.SetEnumOptionsExcept<Morph.CSContracts.UploadFolderExistsOption>(null);
        }

        // Dialog events

        private string ShowFileBrowserDialog(string path)
        {
            return ShowFileDialog(path, false, false);
        }

        private Morph.CSContracts.TypifiedPath LocalFolderPath
        {
            get { return ctlLocalFolderPath.TypifiedPath; }
            set { ctlLocalFolderPath.SetTypifiedPathWithColumnNames(value, GetFirstInput()); }
        }

        private Morph.CSContracts.TypifiedText RemoteFolderPath
        {
            get { return ctlRemoteFolderPath.TypifiedText; }
            set { ctlRemoteFolderPath.SetValueWithColumns(value, GetFirstInput()); }
        }

        private Morph.CSContracts.UploadFolderExistsOption UploadFolderExistsOption
        {
            // The selected index is cast straight to the enum, so index 2 becomes the member with
            // value 2; this holds only while the list order matches the enum's numeric values.
            get { return (Morph.CSContracts.UploadFolderExistsOption)rsUploadFolderExistsOption.SelectedIndex; }
            set { rsUploadFolderExistsOption.SelectedIndex = (int)value; }
        }
    }
}
