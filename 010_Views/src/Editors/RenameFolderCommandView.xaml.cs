/*
 * Edits a rename-folder command through two typed text boxes, one for the folder path and one for
 * the new name. LoadFromCommand copies clones of both values into the boxes. RecordChanges logs to
 * a change tracker each value that differs from the command. ApplyToCommand writes both values
 * back. RecordChanges must run before ApplyToCommand, because after the values are applied nothing
 * differs.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Utilities;
using Morph.CSContracts.Catalog;

namespace Editors
{
    internal sealed partial class RenameFolderCommandView : CommandViewBase
    {
        public RenameFolderCommandView(DropboxCommandRenameFolder command) : base(command)
        {
            InitializeComponent();
            
            FolderPathBox.ShowButtons();
            // The folder picked in the remote-folder dialog is passed through GetFolderName before
            // it reaches the box.
            FolderPathBox.SetOpenDropboxDirectoryDialogButton(Global.GetImageSource("Radio_36x36"), TextLanguageUtil.SelectRemoteFolder, GetFolderName);
            
            NewNameBox.ShowButtons();
        }

        public DropboxCommandRenameFolder GetCommand() => (DropboxCommandRenameFolder) base.Command;

        public override void LoadFromCommand()
        {
            // Clones are loaded so that the boxes do not hold the command's own objects.
            FolderPath = GetCommand().FolderPath.Clone();
            NewName = GetCommand().NewName.Clone();
            
            RefreshView();
        }

        public override void RecordChanges(ChangeTracker command)
        {
            if (!FolderPath.Equals(GetCommand().FolderPath))
            {                
                // Each field is stored separately, so changing only the new name records one
                // entry.
                command.Store(GetCommand(), nameof(DropboxCommandRenameFolder.FolderPath), GetCommand().FolderPath, FolderPath);
            }
            
            if (!NewName.Equals(GetCommand().NewName))
            {
                command.Store(GetCommand(), nameof(DropboxCommandRenameFolder.NewName), GetCommand().NewName, NewName);
            }
        }

        public override void ApplyToCommand()
        {
            GetCommand().FolderPath = FolderPath;
            GetCommand().NewName = NewName;
        }

        public override bool ValidateInput()
        {
            if (!FolderPathBox.IsValid(TextLanguageUtil.Folder, null))
            {
                return false;
            }

            // The folder box is checked first. If it fails, the new-name box is not validated.
            if (!NewNameBox.IsValid(TextLanguageUtil.NewName, null))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Both the folder box and the new-name box get the current parameters.
        /// </summary>
        public override void RefreshView()
        {
            FolderPathBox.UpdateParameters(GetParameters());
            NewNameBox.UpdateParameters(GetParameters());
        }

        /// <summary>
        /// Returns the folder text expanded by ExpandText with both flags false. It does not
        /// extract a name from the path.
        /// </summary>
        string GetFolderName(string folder)
        {
            return ExpandText(folder, false, false);
        }

        TypifiedText FolderPath
        {
            get => FolderPathBox.TypifiedText;
            set => FolderPathBox.SetTypifiedText(value, CurrentTypifiedText);
        }
        
        TypifiedText NewName
        {
            get => NewNameBox.TypifiedText;
            // As with FolderPath, the value is set together with CurrentTypifiedText.
            set => NewNameBox.SetTypifiedText(value, CurrentTypifiedText);
        }        
    }
}
