/*
 * Edits a file copy-or-move command: mode, source path, destination path and the options for a
 * missing source file and an existing destination file. ShowProperties copies the command's values
 * into the controls, GetPropertyChanges records each field whose control value differs as an
 * old/new pair without touching the command, and Apply writes all five back. GetPropertyChanges
 * must run before Apply, since afterwards the values match and nothing is recorded. The three
 * option boxes map to their enums by selected index.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
	internal sealed partial class FileCopyMoveEditor
	{
		public FileCopyMoveEditor(FileCommandCopyMoveFile feature) :
			base(feature)
		{
			InitializeComponent();
			_fileNotFoundOption.SetEnumOptionsExcept<FileNotFoundOption>(null);
			// The page gives the mode and file-exists boxes no options; they take their enums' members in order, as
			// getMode and getFileExists cast the selected index.
			_mode.AddItems(System.Enum.GetNames(typeof(FileCopyMoveMode)));
			fileExistsOptionSelector.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
		}

		public new FileCommandCopyMoveFile GetCommand()
		{
			return (FileCommandCopyMoveFile)base.GetCommand();
		}

		public override void ShowProperties()
		{
			setMode(GetCommand().Mode);
			// Paths are cloned so editing a control does not alter the command's own path before
			// Apply.
			setFilePath(GetCommand().FilePath.Clone());
			setDestinationPath(GetCommand().DestinationPath.Clone());
            setFileNotFound(GetCommand().FileNotFoundOption);
            setFileExists(GetCommand().FileExistsOption);
		}

        public override void GetPropertyChanges(NamedItemCollection changes)
		{
			// Each property is compared on its own, so changes gets one entry per differing field,
			// in this order.
			if (getMode() != GetCommand().Mode)
			{
				changes.AddItem(GetCommand(), "Mode", GetCommand().Mode, getMode());
			}
			if (!getFilePath().Equals(GetCommand().FilePath))
			{
				changes.AddItem(GetCommand(), "FilePath", GetCommand().FilePath, getFilePath());
			}
			if (!getDestinationPath().Equals(GetCommand().DestinationPath))
			{
				changes.AddItem(GetCommand(), "DestinationPath", GetCommand().DestinationPath, getDestinationPath());
			}
            if (getFileNotFound() != GetCommand().FileNotFoundOption)
            {
                changes.AddItem(GetCommand(), "FileNotFoundOption", GetCommand().FileNotFoundOption, getFileNotFound());
            }
            if (getFileExists() != GetCommand().FileExistsOption)
            {
                changes.AddItem(GetCommand(), "FileExistsOption", GetCommand().FileExistsOption, getFileExists());
            }
		}

		/// <summary>
		/// Writes every field unconditionally, whether or not it changed.
		/// </summary>
		public override void Apply()
		{
			GetCommand().Mode = getMode();
			GetCommand().FilePath = getFilePath();
			GetCommand().DestinationPath = getDestinationPath();
            GetCommand().FileNotFoundOption = getFileNotFound();
            GetCommand().FileExistsOption = getFileExists();
		}

		private FileCopyMoveMode getMode()
		{
			// Index-to-enum cast: selecting the third item gives the member with value 2, which
			// holds only while the items follow the enum's values from zero.
			return (FileCopyMoveMode)_mode.SelectedIndex;
		}

		private void setMode(FileCopyMoveMode value)
		{
			_mode.SelectedIndex = (int)value;
		}

		private TypifiedPath getFilePath()
		{
			return filePathControl.TypifiedPath;
		}

		private void setFilePath(TypifiedPath value)
		{
            filePathControl.SetTypifiedPathWithColumnNames(value, GetFirstInput());
		}

		private TypifiedPath getDestinationPath()
		{
		    return destinationPathControl.TypifiedPath;
		}

		private void setDestinationPath(TypifiedPath value)
		{
		    destinationPathControl.SetTypifiedPathWithColumnNames(value, GetFirstInput());
		}

        private FileNotFoundOption getFileNotFound()
        {
            return (FileNotFoundOption)_fileNotFoundOption.SelectedIndex;
        }

        private void setFileNotFound(FileNotFoundOption value)
        {
            _fileNotFoundOption.SelectedIndex = (int)value;
        }

        private FileExistsOptionWithRename getFileExists()
        {
            return (FileExistsOptionWithRename)fileExistsOptionSelector.SelectedIndex;
        }

        private void setFileExists(FileExistsOptionWithRename value)
        {
            fileExistsOptionSelector.SelectedIndex = (int)value;
        }
    }
}
