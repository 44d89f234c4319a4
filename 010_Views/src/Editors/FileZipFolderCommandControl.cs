/*
 * Edits a zip-folder command's folder path, include-folder flag and archive path through two path
 * controls and a check box. ReadFromCommand fills the controls from the command. RecordChanges
 * logs each value that differs, with its old and new state. WriteToCommand copies the control
 * values back onto the command.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    internal sealed partial class FileZipFolderCommandControl : CommandEditorBase
    {
        public FileZipFolderCommandControl(Morph.CSContracts.Commands.FileCommandZipFolder command)
          : base(command)
        {
            InitializeComponent();
        }

        /// <summary>
        /// cja returns the command given to the base constructor; it is cast back to its concrete
        /// type here.
        /// </summary>
        public Morph.CSContracts.Commands.FileCommandZipFolder GetCommand()
        {
            return (Morph.CSContracts.Commands.FileCommandZipFolder)(object)this.cja();
        }

        public override void ReadFromCommand()
        {
            this.SetFolderPath(this.GetCommand().FolderPath.Clone());
            this.SetIncludeFolder(this.GetCommand().IncludeFolderItself);
            this.SetArchivePath(this.GetCommand().ArchivePath.Clone());
        }

        /// <summary>
        /// Must run before WriteToCommand: afterwards the command already holds the control values
        /// and nothing would differ. Paths are compared with Equals and the flag with !=; only
        /// values that differ are recorded.
        /// </summary>
        public override void RecordChanges(ChangeRecorder changes)
        {
            if (!this.GetFolderPath().Equals((object)this.GetCommand().FolderPath))
                changes.cxn((object)this.GetCommand(), "mbaZn66/ow==", (object)this.GetCommand().FolderPath, (object)this.GetFolderPath());
            if (this.GetIncludeFolder() != this.GetCommand().IncludeFolderItself)
                changes.cxn((object)this.GetCommand(), "mJqFnoeesg==", (object)this.GetCommand().IncludeFolderItself, (object)this.GetIncludeFolder());
            if (this.GetArchivePath().Equals((object)this.GetCommand().ArchivePath))
                return;
            changes.cxn((object)this.GetCommand(), "mJqFnpGXqQ==", (object)this.GetCommand().ArchivePath, (object)this.GetArchivePath());
        }

        public override void WriteToCommand()
        {
            this.GetCommand().FolderPath = this.GetFolderPath();
            this.GetCommand().IncludeFolderItself = this.GetIncludeFolder();
            this.GetCommand().ArchivePath = this.GetArchivePath();
        }

        /// <summary>
        /// Stops at the first failure, so the archive path is not checked while the folder path is
        /// invalid.
        /// </summary>
        public override bool ValidatePaths()
        {
            if (!this.folderPathControl.Validate("mbaZn66/0prD2JsLptGStsqAk74=", (string)null))
                return false;
            if (!this.archivePathControl.Validate("mJqFnpHdu9LQoqTUuaGh", (string)null))
                return false;
            return true;
        }

        /// <summary>
        /// Only the archive path gets the relative-path check.
        /// </summary>
        public override bool __n1daac9a30c372b4d6e34a34a()
        {
            return this.archivePathControl.ValidateRelativePath();
        }

        private TypifiedPath GetFolderPath()
        {
            return this.folderPathControl.TypifiedPath;
        }

        private void SetFolderPath(TypifiedPath path)
        {
            this.folderPathControl.SetTypfiedPathWithColumnNames(path, this.cjc());
        }

        private bool GetIncludeFolder()
        {
            // Reading IsChecked.Value requires the box to hold true or false; a null state would
            // throw InvalidOperationException.
            return this.includeFolderCheckBox.IsChecked.Value;
        }

        private void SetIncludeFolder(bool include)
        {
            this.includeFolderCheckBox.IsChecked = new bool?(include);
        }

        private TypifiedPath GetArchivePath()
        {
            return this.archivePathControl.TypifiedPath;
        }

        private void SetArchivePath(TypifiedPath path)
        {
            this.archivePathControl.SetTypfiedPathWithColumnNames(path, this.cjc());
        }
    }
}
