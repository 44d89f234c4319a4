/*
 * Edits a Dropbox upload command: the source column holding the file list and the remote folder
 * path. The constructor sets up the folder-path box with a picker that opens a file dialog.
 * ShowProperties loads the column choices and the path into the controls, GetPropertyChanges
 * records values that differ from the command, and Apply writes them back. OnFileBrowserSet keeps
 * the path box's input mode in step with HasFileBrowser.
 */
using Morph;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for DropboxUploadUserControl.xaml
    /// </summary>
    internal sealed partial class DropboxUploadUserControl : DropboxCommandControlBase
    {
        public DropboxUploadUserControl(DropboxCommandUploadFiles action)
            : base(action)
        {
            InitializeComponent();

            this.folderPathBox.HideListOption();

            // The picker's callback forwards the current path to ShowFileDialog, together with two
            // false flags.
            this.folderPathBox.ShowInputPicker(
                  Global.GetImageSource("folder-classic-small-1.png")
                , "Specify folder path in connected Dropbox account where files will be uploaded to"
                , path => ShowFileDialog(path, false, false));
        }

        public new DropboxCommandUploadFiles GetCommand() => (DropboxCommandUploadFiles)base.GetCommand();

        public override void ShowProperties()
        {
            // The notice is shown only when the first input has not been calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, noticePanel);
            // The known columns of the first input, together with the command's current column
            // name, fill the picker, and the current name is selected.
            columnPicker.LoadItemsFromStrings(
                MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            // A clone is loaded so the Equals check in GetPropertyChanges compares against a
            // separate stored instance.
            TypifiedText = GetCommand().RemoteFolderPath.Clone();
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection changer)
        {
            if (ColumnName != GetCommand().FileListColumnName)
                changer.AddItem(GetCommand(), nameof(DropboxCommandUploadFiles.FileListColumnName), GetCommand().FileListColumnName, ColumnName);
            if (!TypifiedText.Equals(GetCommand().RemoteFolderPath))
                changer.AddItem(GetCommand(), nameof(DropboxCommandUploadFiles.RemoteFolderPath), GetCommand().RemoteFolderPath, TypifiedText);
        }

        public override void Apply()
        {
            GetCommand().FileListColumnName = ColumnName;
            GetCommand().RemoteFolderPath = TypifiedText;
        }

        public override void OnFileBrowserSet() => this.folderPathBox.SetInputDateMode(HasFileBrowser());

        private string ColumnName => columnPicker.SelectedValue;

        private TypifiedText TypifiedText
        {
            get => folderPathBox.TypifiedText;
            // The setter passes the first input along with the value, while the getter just reads
            // back the box's TypifiedText.
            set => folderPathBox.SetValueWithColumns(value, GetFirstInput());
        }
    };
}
