/*
 * Edits a copy/move-files command through four controls: mode, file-list column, destination path
 * and file-exists option. ShowProperties loads the command's values into the controls.
 * GetPropertyChanges compares each control value with the command and records only those that
 * differ, with old and new values. Apply writes all four back. ShowProperties must run first,
 * since the other two read the controls.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class FileCommandCopyMoveFilesControl : PropertiesPanelBase
    {
        public FileCommandCopyMoveFilesControl(FileCommandCopyMoveFiles command) : base(command)
        {
            InitializeComponent();
            // The page gives the mode and file-exists boxes no options; they take their enums' members in order, as
            // GetMode and GetFileExistsOption cast the selected index.
            ModeSelector.AddItems(System.Enum.GetNames(typeof(FileCopyMoveMode)));
            FileExistsOption.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
        }

        public FileCommandCopyMoveFiles FileCommandCopyMoveFiles()
        {
            return (FileCommandCopyMoveFiles)GetCommand();
        }

        public override void ShowProperties()
        {
            // The transfer mode block is shown only when the action's first input is not
            // calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, TransferModeBlock);
            SetMode(FileCommandCopyMoveFiles().Mode);
            // Offers the known column names of the first input, given the current column name, and
            // selects the command's stored name.
            ColumnSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(GetFirstInput(), FileCommandCopyMoveFiles().FileListColumnName),
                FileCommandCopyMoveFiles().FileListColumnName, false);
            // The control is given a clone of the path, not the command's own object.
            SetDestinationPath(FileCommandCopyMoveFiles().DestinationPath.Clone());
            SetFileExistsOption(FileCommandCopyMoveFiles().FileExistsOption);
        }

        public override void GetPropertyChanges(NamedItemCollection recorder)
        {
            if (GetMode() != FileCommandCopyMoveFiles().Mode)
            {
                // nameof yields the property name "Mode" as the recorded key.
                recorder.AddItem(FileCommandCopyMoveFiles(), nameof(Morph.CSContracts.Commands.FileCommandCopyMoveFiles.Mode), FileCommandCopyMoveFiles().Mode, GetMode());
            }
            if (GetColumnName() != FileCommandCopyMoveFiles().FileListColumnName)
            {
                recorder.AddItem(FileCommandCopyMoveFiles(), nameof(Morph.CSContracts.Commands.FileCommandCopyMoveFiles.FileListColumnName), FileCommandCopyMoveFiles().FileListColumnName,
                    GetColumnName());
            }
            // Paths are compared with Equals, not the != used for the enum and string values.
            if (!GetDestinationPath().Equals(FileCommandCopyMoveFiles().DestinationPath))
            {
                recorder.AddItem(FileCommandCopyMoveFiles(), nameof(Morph.CSContracts.Commands.FileCommandCopyMoveFiles.DestinationPath), FileCommandCopyMoveFiles().DestinationPath,
                    GetDestinationPath());
            }
            if (GetFileExistsOption() != FileCommandCopyMoveFiles().FileExistsOption)
            {
                recorder.AddItem(FileCommandCopyMoveFiles(), nameof(Morph.CSContracts.Commands.FileCommandCopyMoveFiles.FileExistsOption), FileCommandCopyMoveFiles().FileExistsOption,
                    GetFileExistsOption());
            }
        }

        public override void Apply()
        {
            FileCommandCopyMoveFiles().Mode = GetMode();
            FileCommandCopyMoveFiles().FileListColumnName = GetColumnName();
            FileCommandCopyMoveFiles().DestinationPath = GetDestinationPath();
            FileCommandCopyMoveFiles().FileExistsOption = GetFileExistsOption();
        }

        private FileCopyMoveMode GetMode()
        {
            // The selected index becomes the enum value, e.g. index 1 gives the member whose value
            // is 1.
            return (FileCopyMoveMode)ModeSelector.SelectedIndex;
        }

        private void SetMode(FileCopyMoveMode mode)
        {
            ModeSelector.SelectedIndex = (int)mode;
        }

        public string GetColumnName()
        {
            return ColumnSelector.SelectedValue;
        }

        private TypifiedPath GetDestinationPath()
        {
            return PathChooser.TypifiedPath;
        }

        private void SetDestinationPath(TypifiedPath path)
        {
            // Column names from the first input are passed along with the path.
            PathChooser.SetTypifiedPathWithColumnNames(path, GetFirstInput());
        }

        private FileExistsOptionWithRename GetFileExistsOption()
        {
            return (FileExistsOptionWithRename)FileExistsOption.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOptionWithRename option)
        {
            FileExistsOption.SelectedIndex = (int)option;
        }
    }
}
