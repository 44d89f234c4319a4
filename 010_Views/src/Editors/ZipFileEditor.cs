/*
 * Editor for a zip-file command with two path boxes, one for the file and one for the archive.
 * Values are loaded from the command and compared with it in RecordChanges, which logs each
 * changed path with its old and new value. ApplyToCommand then writes them back, so the comparison
 * has to happen before that write.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    internal sealed partial class ZipFileEditor : CommandEditorBase
    {
        public ZipFileEditor(FileCommandZipFile command) : base(command)
        {
            InitializeComponent();
        }

        public FileCommandZipFile GetCommand()
        {
            return (FileCommandZipFile)GetBaseCommand();
        }

        public override void LoadFromCommand()
        {
            SetFilePath(GetCommand().FilePath.Clone());
            SetArchivePath(GetCommand().ArchivePath.Clone());
        }

        public override void RecordChanges(ButtonState changes)
        {
            if (!GetFilePath().Equals(GetCommand().FilePath))
            {
                changes.AddModification(GetCommand(), StringTable.Get(1647308503), GetCommand().FilePath, GetFilePath());
            }

            if (!GetArchivePath().Equals(GetCommand().ArchivePath))
            {
                changes.AddModification(GetCommand(), StringTable.Get(1647257126), GetCommand().ArchivePath, GetArchivePath());
            }
        }

        public override void ApplyToCommand()
        {
            GetCommand().FilePath = GetFilePath();
            GetCommand().ArchivePath = GetArchivePath();
        }

        public override bool ValidateInput()
        {
            // The checks run in order and stop at the first failure, so the archive box is not
            // validated while the file path is invalid.
            if (!filePathBox.Validate(StringTable.Get(1647294463), null))
            {
                return false;
            }

            if (!archivePathBox.Validate(StringTable.Get(1647257140), null))
            {
                return false;
            }

            return true;
        }

        public override bool ValidateRelativePaths()
        {
            // && short-circuits in the same way: the archive path's relative check runs only when
            // the file path passes.
            return filePathBox.ValidateRelativePath() && archivePathBox.ValidateRelativePath();
        }

        private TypifiedPath GetFilePath()
        {
            return filePathBox.TypifiedPath;
        }

        private void SetFilePath(TypifiedPath path)
        {
            // Each path box receives the column names together with the path.
            filePathBox.SetTypfiedPathWithColumnNames(path, GetColumnNames());
        }

        private TypifiedPath GetArchivePath()
        {
            return archivePathBox.TypifiedPath;
        }

        private void SetArchivePath(TypifiedPath path)
        {
            archivePathBox.SetTypfiedPathWithColumnNames(path, GetColumnNames());
        }
    }
}
