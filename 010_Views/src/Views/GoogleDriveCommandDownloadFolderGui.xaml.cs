/*
 * Edits a Google Drive folder download command through three controls: a remote folder box, a
 * local folder box and a selector for what to do when the download folder already exists.
 * ShowProperties loads all three from the command and then calls the base OnFileBrowserSet.
 * GetPropertyChanges records old and new values for each differing property without touching the
 * command, and Apply writes all three back, so changes have to be collected before Apply. Both
 * folder boxes are set up with the column names of the action's first input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;


namespace Views
{
    /// <summary>
    /// Interaction logic for GoogleDriveDownloadEditor.xaml
    /// </summary>
    internal sealed partial class GoogleDriveDownloadEditor : GoogleDriveCommandEditor
    {
        #region FIELDS
        // none
        #endregion

        #region CONSTRUCTORS

        public GoogleDriveDownloadEditor(GoogleDriveCommandDownloadFolder command)
            : base(command)
        {
            InitializeComponent();
            this.RemoteFolderBox.HideListOption();
            // Hides the list option and wires the browse button to BrowseToOpenRemoteFolder, which
            // returns the chosen path as a string.
            this.RemoteFolderBox.ShowInputPicker(Global.GetImageSource("Open_16x.png"), ConfigurationConst.BROWSE_GOOGLEDRIVE_DOWNLOADFOLDER, this.BrowseToOpenRemoteFolder);
            this.RemoteFolderBox.SetInputPlaceholder(ConfigurationConst.PLACEHOLDER_GOOGLEDRIVE_FOLDER);
            // Fills the selector from the DownloadFolderExistsOption enum with no exclusion list
            // passed; the get and set methods below rely on its item order matching the enum's
            // values.
            this.ExistsOptionSelector.SetEnumOptionsExcept<DownloadFolderExistsOption>(null);
        }

        #endregion

        #region FUNCTIONS

        public new GoogleDriveCommandDownloadFolder GetCommand()
        {
            return (GoogleDriveCommandDownloadFolder)base.GetCommand();
        }

        #endregion

        #region ICommandGui

        // Change propertes of the command as in the dialog.
        public override void ShowProperties() // Initialize the GUI from the CommandBase we are working with
        {
            // The paths are passed as clones rather than the command's own instances.
            this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.SetDownloadFolderExistsOption(this.GetCommand().DownloadFolderExistsOption);
            this.OnFileBrowserSet();
        }

        // Collect changes.
        public override void GetPropertyChanges(NamedItemCollection changes) // Commit CommandBase property changes
        {
            if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath)) {
                // Using nameof ties each recorded property name to the command's actual property,
                // so a rename carries over.
                changes.AddItem(GetCommand(), nameof(GoogleDriveCommandDownloadFolder.RemoteFolderPath), GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
            if (!this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath)) {
                changes.AddItem(GetCommand(), nameof(GoogleDriveCommandDownloadFolder.LocalFolderPath), GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }
            if (this.GetDownloadFolderExistsOption() != this.GetCommand().DownloadFolderExistsOption) {
                changes.AddItem(GetCommand(), nameof(GoogleDriveCommandDownloadFolder.DownloadFolderExistsOption), GetCommand().DownloadFolderExistsOption, this.GetDownloadFolderExistsOption());
            }
        }

        // Apply changes as in dialog
        public override void Apply() // Apply ctrl values to the command
        {
            GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            GetCommand().LocalFolderPath = this.GetLocalFolderPath();
            GetCommand().DownloadFolderExistsOption = this.GetDownloadFolderExistsOption();
        }
        #endregion

        #region HELPER METHODS

        private string BrowseToOpenRemoteFolder(string startFolderPath)
        {
            return this.ShowFileDialog(startFolderPath, false, false);
        }

        #endregion

        #region PRIVATE

        private TypifiedText GetRemoteFolderPath()
        {
            return RemoteFolderBox.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText path)
        {
            this.RemoteFolderBox.SetValueWithColumns(path, GetFirstInput());
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return LocalFolderBox.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath path)
        {
            // Unlike the remote box, the local path is a TypifiedPath, set with the first input's
            // column names.
            LocalFolderBox.SetTypifiedPathWithColumnNames(path, GetFirstInput());
        }

        private DownloadFolderExistsOption GetDownloadFolderExistsOption()
        {
            // SelectedIndex is cast straight to the enum, so index 2 yields the member whose
            // underlying value is 2; this needs the selector items in enum value order.
            return (DownloadFolderExistsOption)this.ExistsOptionSelector.SelectedIndex;
        }

        private void SetDownloadFolderExistsOption(DownloadFolderExistsOption value)
        {
            ExistsOptionSelector.SelectedIndex = (int)value;
        }
        
        #endregion
    }
}
