/*
 * Editor for an SFTP delete-folder command, holding the remote folder path and the option for a
 * missing folder. ShowProperties loads both from the command. GetPropertyChanges records each one
 * that differs, with its old and new value, and Apply writes them back, so ShowProperties must run
 * first. The path box offers a context-menu entry that inserts a default path, shown only while an
 * SSH connector is set.
 */
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Actions;

namespace Editors
{
    /// <summary>
    /// Interaction logic for SftpDeleteFolderEditor.xaml
    /// </summary>
    internal sealed partial class SftpDeleteFolderEditor : DataConnectorEditorBase
    {
        public SftpDeleteFolderEditor()
        {
            InitializeComponent();

            RemoteFolderBox.InitSetSupportPathSnippets();
            // The menu item's text comes from a resource, and its value comes from the
            // AbsolutePath callback, which receives a string and returns the path asynchronously.
            RemoteFolderBox.InitSetTemplateContextMenu(Morph.Global.GetImageSource(PackageResources.ContextMenuImage), PackageResources.ContextMenuInsertDefaultPathString, new System.Func<string, System.Threading.Tasks.Task<string>>(AbsolutePath));
           
            // Fills the combo from FolderNotFoundOption, which the FolderNotExistsOption property
            // reads back by index.
            FolderNotFoundCombo.FillBoundEnumCode<FolderNotFoundOption>();
        }

        public FileTransferCommandSftpDeleteFolder GetCommand()
        {
            return (FileTransferCommandSftpDeleteFolder)GetEditedCommand();
        }

        #region UserControl methods

        public override void ShowProperties()
        {
            this.RemoteFolderPath = this.GetCommand().RemoteFolderPath.Clone();
            this.FolderNotExistsOption = this.GetCommand().FolderNotExistsOption;
        }
        public override void GetPropertyChanges(ChangeTracker d)
        {
            if (!this.RemoteFolderPath.Equals(this.GetCommand().RemoteFolderPath))
                d.AddCommandMemberEdit(this.GetCommand(), PackageResources.FileTransferCommandRemoteFolderPathProperty, this.GetCommand().RemoteFolderPath, this.RemoteFolderPath);
            if (this.FolderNotExistsOption != this.GetCommand().FolderNotExistsOption)
                d.AddCommandMemberEdit(this.GetCommand(), PackageResources.FileTransferCommandFolderNotExistsOptionProperty, this.GetCommand().FolderNotExistsOption, this.FolderNotExistsOption);
        }
        public override void Apply()
        {
            this.GetCommand().RemoteFolderPath = this.RemoteFolderPath;
            this.GetCommand().FolderNotExistsOption = this.FolderNotExistsOption;
        }

        #endregion

        #region Operation methods

        public override bool Validate()
        {
            // Only the remote path is checked, using its mandatory-path message.
            if (!this.RemoteFolderBox.Validate(PackageResources.FileTransferCommandRemoteFolderPathMandatory, null))
                return false;

            return true;
        }

        #endregion

        #region Properties
        public override void SetDataConnector(SshDataConnector d)
        {
            base.SetDataConnector(d);

            // A null connector hides the default-path menu; any connector shows it.
            this.RemoteFolderBox.SetContextMenuVisible(d != null);
        }

        private TypifiedText RemoteFolderPath
        {
            get { return this.RemoteFolderBox.TypifiedText; }
            set { this.RemoteFolderBox.SetTypifiedText(value, GetMetaDataset()); }
        }

        private FolderNotFoundOption FolderNotExistsOption
        {
            // The selected index is cast straight to the enum, so the combo's items must sit in
            // the enum's numeric order; for example index 1 maps to the member whose value is 1.
            get { return (FolderNotFoundOption)this.FolderNotFoundCombo.SelectedIndex; }
            set { this.FolderNotFoundCombo.SelectedIndex = (int)value; }
        }

        #endregion
    }
}
