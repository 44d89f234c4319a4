/*
 * Edits an unzip file command by copying four settings between the command and the controls: the
 * file path, the folder path, the create-folder flag and the file-exists action. ReadFromTarget
 * fills the controls, CollectChanges records each setting whose control value differs from the
 * command, and WriteToTarget assigns the control values back. Validate checks both path inputs.
 */
namespace Views
{
    using Morph.CSContracts.Commands;
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;

    /// <summary>
    /// Interaction logic for UnzipCommandEditor.xaml
    /// </summary>
    internal sealed partial class UnzipCommandEditor : CommandEditorBase
    {
        public UnzipCommandEditor(Morph.CSContracts.Commands.FileCommandUnzip command) :
                base(command)
        {
            InitializeComponent();
        }

        public Morph.CSContracts.Commands.FileCommandUnzip GetCommand()
        {
            // The base class holds the command passed to the constructor; this casts it back to
            // the unzip command type.
            return (Morph.CSContracts.Commands.FileCommandUnzip) this.bkn();
        }

        public override void ReadFromTarget()
        {
            // The inputs receive clones of the path objects, so editing them does not alter the
            // command's own paths before WriteToTarget.
            this.SetFilePath(GetCommand().FilePath.Clone());
            this.SetFolderPath(GetCommand().FolderPath.Clone());
            this.SetCreateFolder(GetCommand().CreateFolderIfDoesntExist);            
            this.SetFileExistsAction(GetCommand().FileExistsAction);
        }

        public override void CollectChanges(PropertyChangeList changes)
        {
            // Each differing setting is recorded with its old and new value; unchanged settings
            // add nothing to the list.
            if (!this.GetFilePath().Equals(GetCommand().FilePath))
                changes.agk(GetCommand(), ResourceStrings.Lookup(1419660879), GetCommand().FilePath, this.GetFilePath());
            if (!this.GetFolderPath().Equals(GetCommand().FolderPath))
                changes.agk(GetCommand(), ResourceStrings.Lookup(1419660594), GetCommand().FolderPath, this.GetFolderPath());
            // The flag and the action are boxed to object for the change list.
            if (this.GetCreateFolder() != GetCommand().CreateFolderIfDoesntExist)
                changes.agk(GetCommand(), ResourceStrings.Lookup(1419657652), (object)GetCommand().CreateFolderIfDoesntExist, (object)this.GetCreateFolder());
            if (this.GetFileExistsAction() != GetCommand().FileExistsAction)
                changes.agk(GetCommand(), ResourceStrings.Lookup(1419665189), (object)GetCommand().FileExistsAction, (object)this.GetFileExistsAction());
        }

        public override void WriteToTarget()
        {
            GetCommand().FilePath = GetFilePath();
            GetCommand().FolderPath = GetFolderPath();
            GetCommand().CreateFolderIfDoesntExist = GetCreateFolder();
            GetCommand().FileExistsAction = GetFileExistsAction();
        }

        public override bool Validate()
        {
            // The file path is checked first and the folder path is checked only if it passes; the
            // first failure returns false.
            if (!this.filePathInput.Validate(ResourceStrings.Lookup(1419657812), null))
                return false;
            if (!this.folderPathInput.Validate(ResourceStrings.Lookup(1419657834), (Morph.CSContracts.CheckAccessOptions?) null))
                return false;
            return true;
        }

        public override bool ValidateRelativePath()
        {
            // Only the file path input takes part in the relative-path check.
            return filePathInput.ValidateRelativePath();            
        }

        private Morph.CSContracts.TypifiedPath GetFilePath()
        {
            return this.filePathInput.TypifiedPath;
        }

        private void SetFilePath(Morph.CSContracts.TypifiedPath path)
        {
            this.filePathInput.TypifiedPath = path;
        }

        private Morph.CSContracts.TypifiedPath GetFolderPath()
        {
            return this.folderPathInput.TypifiedPath;
        }

        private void SetFolderPath(Morph.CSContracts.TypifiedPath path)
        {
            this.folderPathInput.TypifiedPath = path;
        }

        private bool GetCreateFolder()
        {
            // IsChecked.Value throws if the check box is ever in its indeterminate (null) state.
            return this.createFolderCheckBox.IsChecked.Value;
        }

        private void SetCreateFolder(bool value)
        {
            this.createFolderCheckBox.IsChecked = new System.Nullable<bool>(value);
        }

        private Morph.CSContracts.FileExistsActionWithRename GetFileExistsAction()
        {
            // The combo box index is cast straight to the enum, so the items must appear in the
            // order of the enum's underlying values; index 2 gives the value whose number is 2.
            return (Morph.CSContracts.FileExistsActionWithRename) this.fileExistsComboBox.SelectedIndex;
        }

        private void SetFileExistsAction(Morph.CSContracts.FileExistsActionWithRename action)
        {
            this.fileExistsComboBox.SelectedIndex = (int) action;
        }
    }
}
