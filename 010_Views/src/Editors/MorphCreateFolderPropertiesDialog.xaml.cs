/*
 * A property page that edits three settings of a server create-folder command: parent folder path,
 * folder name and what to do if the folder already exists. ShowProperties copies the command's
 * values into the input boxes. GetPropertyChanges compares the boxes with the command and records
 * each difference. Apply writes all three values back. The parent-folder browse dialog works only
 * after SetServerSession has received a connected session.
 */
using System;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;

namespace Editors
{
    internal sealed partial class MorphCreateFolderPropertiesDialog : CommandPropertyPageBase
    {
        /// <summary>
        /// Null until SetServerSession receives a connected session; GetFileDialogPath checks it
        /// before opening the browser.
        /// </summary>
        private BrowseContext ServerSession;

        public MorphCreateFolderPropertiesDialog()
        {
            InitializeComponent();

            parentFolderBox.EnableVariableButton();
            // GetFileDialogPath is the callback the box uses to get a path when its browse button
            // is pressed.
            parentFolderBox.SetFileDialog(Global.GetImageSource(""), "", GetFileDialogPath);

            folderNameBox.EnableVariableButton();
            // The getter and setter for this option cast SelectedIndex straight to and from the
            // enum. The item order must therefore match the enum's integer values: index 1 means
            // the member whose value is 1.
            conflictOptionBox.SetEnumItems<FolderConflictOption>();
        }

        public MorphServerCommandCreateFolder GetCommand()
        {
            return (MorphServerCommandCreateFolder) GetCommandBase();
        }

        public override void ShowProperties()
        {
            // The text values are shown as clones, and GetPropertyChanges compares the boxes
            // against the command's own objects.
            SetFolderPath(GetCommand().ParentFolderPath.Clone());
            SetFolderName(GetCommand().FolderName.Clone());
            SetFolderAlreadyExistsOption(GetCommand().FolderAlreadyExistsOption);
        }

        /// <summary>
        /// A change is recorded only for a field whose box value differs from the command, passing
        /// the old value first and then the new one.
        /// </summary>
        public override void GetPropertyChanges(ChangeTracker propertyChanges)
        {
            if (!GetFolderPath().Equals(GetCommand().ParentFolderPath))
                propertyChanges.RecordChange(GetCommand(), "Parent Folder Path", GetCommand().ParentFolderPath, GetFolderPath());

            if (!GetFolderName().Equals(GetCommand().FolderName))
                propertyChanges.RecordChange(GetCommand(), "Folder Name", GetCommand().FolderName, GetFolderName());

            if (GetFolderAlreadyExistsOption() != GetCommand().FolderAlreadyExistsOption)
                propertyChanges.RecordChange(GetCommand(), "Folder Already Exists Option",
                    GetCommand().FolderAlreadyExistsOption, GetFolderAlreadyExistsOption());
        }

        /// <summary>
        /// All three fields are written back whether or not they changed.
        /// </summary>
        public override void Apply()
        {
            GetCommand().ParentFolderPath = GetFolderPath();
            GetCommand().FolderName = GetFolderName();
            GetCommand().FolderAlreadyExistsOption = GetFolderAlreadyExistsOption();
        }

        public override bool Validate()
        {
            // Only the folder name is validated here; the parent path and the option are accepted
            // as they are.
            if (!folderNameBox.Validate("", null)) return false;

            return true;
        }

        public override bool RequiresConnection => true;

        public override void SetServerSession(IPooledSession session)
        {
            if (session.IsConnected)
            {
                ServerSession = new BrowseContext(session.Connector, session.ApiClient, session.Session, true, null);
                parentFolderBox.EnableFileDialog(true);
            }
            else
            {
                // A disconnected session clears any earlier context, so the browse button cannot
                // use a stale connection.
                ServerSession = null;
                parentFolderBox.EnableFileDialog(false);
            }
        }

        private string GetFileDialogPath(string title)
        {
            // Without a session no dialog opens, and an empty path is returned.
            return ServerSession != null
                ? FileBrowserDialog.ShowDialog(ServerSession, title, null, null, null, false, false, true, string.Empty, null)
                : string.Empty;
        }

        private TypifiedText GetFolderPath()
        {
            return parentFolderBox.TypifiedText;
        }

        private void SetFolderPath(TypifiedText folderPath)
        {
            parentFolderBox.SetText(folderPath, GetVariableStrings());
        }

        private TypifiedText GetFolderName()
        {
            return folderNameBox.TypifiedText;
        }

        private void SetFolderName(TypifiedText folderName)
        {
            folderNameBox.SetText(folderName, GetVariableStrings());
        }

        private FolderConflictOption GetFolderAlreadyExistsOption()
        {
            return (FolderConflictOption) conflictOptionBox.SelectedIndex;
        }

        private void SetFolderAlreadyExistsOption(FolderConflictOption option)
        {
            conflictOptionBox.SelectedIndex = (int) option;
        }
    }
}
