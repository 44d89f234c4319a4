/*
 * Edits a zip-file command with two paths: the file to compress and the archive to write.
 * ShowProperties loads clones of both command paths into their path controls, together with the
 * scoped column names. GetPropertyChanges reports only the paths that differ from the command, and
 * Apply writes both back. Validate and ValidateRelativePath both require each control to pass.
 */
namespace AnalysisPanels
{
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    /// <summary>
    /// Interaction logic for ZipFilePage.xaml
    /// </summary>
    internal sealed partial class ZipFilePage : CommandPageBase
    {
        #region Constructor
        public ZipFilePage(FileCommandZipFile activeCommand)
            : base(activeCommand)
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Properties
        public FileCommandZipFile GetCommand()
        {
            return (FileCommandZipFile)GetActiveCommand();
        }
        #endregion Properties

        #region Functions
        public override void ShowProperties()
        {
            // The controls receive clones instead of the command's own path objects.
            SetFilePath(GetCommand().FilePath.Clone());
            SetArchivePath(GetCommand().ArchivePath.Clone());
        }
        public override void GetPropertyChanges(PropertyChangeSet changes)
        {
            // A change is added only when the control's path is not equal to the stored one, with
            // the old value and the new value.
            if (!GetFilePath().Equals(GetCommand().FilePath))
                changes.Add(GetCommand(), nameof(GetCommand().FilePath),
                    GetCommand().FilePath, GetFilePath());

            if (!GetArchivePath().Equals(GetCommand().ArchivePath))
                changes.Add(GetCommand(), nameof(GetCommand().ArchivePath),
                    GetCommand().ArchivePath, GetArchivePath());
        }
        public override void Apply()
        {
            // Both paths are written unconditionally, unlike GetPropertyChanges, which reports
            // only differences.
            GetCommand().FilePath = GetFilePath();
            GetCommand().ArchivePath = GetArchivePath();
        }
        public override bool Validate()
        {
            // Checks stop at the first failure, so when the source path fails the archive control
            // is not validated.
            if (!SourceFilePathControl.Validate("File to zip", null))
                return false;

            if (!ArchiveFilePathControl.Validate("Archive file", null))
                return false;

            return true;
        }
        public override bool ValidateRelativePath()
        {
            // With && the archive path's relative check runs only if the source path passes.
            return (SourceFilePathControl.ValidateRelativePath() && 
                ArchiveFilePathControl.ValidateRelativePath());
        }
        private TypifiedPath GetFilePath()
        {
            return SourceFilePathControl.TypifiedPath;
        }
        private void SetFilePath(TypifiedPath source)
        {
            SourceFilePathControl.SetTypfiedPathWithColumnNames(source, GetScopedColumnNames());
        }
        private TypifiedPath GetArchivePath()
        {
            return ArchiveFilePathControl.TypifiedPath;
        }
        private void SetArchivePath(TypifiedPath source)
        {
            ArchiveFilePathControl.SetTypfiedPathWithColumnNames(source, GetScopedColumnNames());
        }
        #endregion Functions
    }
}
