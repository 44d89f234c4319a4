/*
 * A property page for an SFTP rename-folder command. ShowProperties loads the command's remote
 * folder path, new name and two option values into the editors. GetPropertyChanges records each
 * value that differs from the command as an old/new change, Apply writes all four back, and
 * Validate requires both text fields.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for RenameFolderManipulator.xaml
    /// </summary>

    internal sealed partial class RenameFolderPage : PropertyPageBase
    {
        public RenameFolderPage()
        {
            InitializeComponent();

            RemoteFolderPathEditor.InitializeEditor();
            // The folder editor gets an icon, a string-table title and ShowFolderPathDialog as its
            // browse action.
            RemoteFolderPathEditor.SetDialog(Global.GetImageSource("ServerModule__FileTransfer.png"), StringTable.Get(1113255222), ShowFolderPathDialog);
            NewNameEditor.InitializeEditor();

            // The enum properties below treat a combo box's SelectedIndex as the enum's numeric
            // value, so these item lists must follow enum order.
            cbFolderNotFoundOption.Initialize<FolderNotFoundOption>();
            ConflictOptionBox.Initialize<FolderConflictOption>();
        }


        public FileTransferCommandSftpRenameFolder GetCommand()
        {
            return (FileTransferCommandSftpRenameFolder)this.GetCurrentChange();
        }


        public override void ShowProperties()
        {
            // Clones go to the editors, so GetPropertyChanges compares the edited values against
            // the command's own values.
            RemoteFolderPath = GetCommand().RemoteFolderPath.Clone();
            NewName = GetCommand().NewName.Clone();
            FolderNotFoundOption = GetCommand().FolderNotFoundOption;
            FolderExistsOption = GetCommand().FolderExistsOption;
        }


        /// <summary>
        /// Each change carries the command's current value as the old value and the editor's value
        /// as the new one. Unchanged fields add nothing.
        /// </summary>
        public override void GetPropertyChanges(PropertyChangeList propChanges)
        {
            if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
                propChanges.AddChange(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, RemoteFolderPath);

            if (!NewName.Equals(GetCommand().NewName))
                propChanges.AddChange(GetCommand(), "NewName", GetCommand().NewName, NewName);

            if (FolderNotFoundOption != GetCommand().FolderNotFoundOption)
                propChanges.AddChange(GetCommand(), "FolderNotFoundOption", GetCommand().FolderNotFoundOption, FolderNotFoundOption);

            if (FolderExistsOption != GetCommand().FolderExistsOption)
                propChanges.AddChange(GetCommand(), "FolderExistsOption", GetCommand().FolderExistsOption, FolderExistsOption);
        }


        public override void Apply()
        {
            GetCommand().RemoteFolderPath = RemoteFolderPath;
            GetCommand().NewName = NewName;
            GetCommand().FolderNotFoundOption = FolderNotFoundOption;
            GetCommand().FolderExistsOption = FolderExistsOption;
        }


        /// <summary>
        /// The remote path is checked first, so its message is shown even when the name is also
        /// empty.
        /// </summary>
        public override bool Validate()
        {
            if (!RemoteFolderPathEditor.Validate("You must specify a Remote Folder Path.", null))
                return false;

            if (!NewNameEditor.Validate("You must specify a Folder Name.", null))
                return false;

            return true;
        }


        /// <summary>
        /// The folder editor's connected state follows whether a connector was given.
        /// </summary>
        public override void SetDataConnector(SshDataConnector ec)
        {
            base.SetDataConnector(ec);
            RemoteFolderPathEditor.SetIsConnected(ec != null);
        }


        /// <summary>
        /// The getter returns the editor's value; the setter also passes the data connector config
        /// names to the editor.
        /// </summary>
        private TypifiedText RemoteFolderPath
        {
            get { return RemoteFolderPathEditor.TypifiedText; }
            set { RemoteFolderPathEditor.SetTypifiedText(value, GetDataConnectorConfigNames()); }
        }

        private TypifiedText NewName
        {
            get { return NewNameEditor.TypifiedText; }
            set { NewNameEditor.SetTypifiedText(value, GetDataConnectorConfigNames()); }
        }

        /// <summary>
        /// The cast accepts any index, including -1 when nothing is selected.
        /// </summary>
        private FolderNotFoundOption FolderNotFoundOption
        {
            get { return (FolderNotFoundOption)cbFolderNotFoundOption.SelectedIndex; }
            set { cbFolderNotFoundOption.SelectedIndex = (int)value; }
        }

        private FolderConflictOption FolderExistsOption
        {
            get { return (FolderConflictOption)ConflictOptionBox.SelectedIndex; }
            set { ConflictOptionBox.SelectedIndex = (int)value; }
        }
    }
}
