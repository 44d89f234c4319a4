/*
 * Edits the settings of a Dropbox delete-files command: ShowProperties copies the command's column
 * name and not-found option into the controls, GetPropertyChanges records each value that differs
 * as an old/new pair, and Apply writes both control values back onto the command. The same command
 * object passed to the constructor is read and written throughout.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class DropboxDeleteFilesEditor : ActionPropertiesEditor
    {
        public DropboxDeleteFilesEditor(DropboxCommandDeleteFiles command) : base(command)
        {
            InitializeComponent();
        }

        public DropboxCommandDeleteFiles GetCommand()
        {
            return (DropboxCommandDeleteFiles)GetBaseCommand();
        }

        public override void ShowProperties()
        {
            // The first-input hint is visible only while the action's first input is not
            // calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, firstInputHint);

            // Known column names come from the first input, with the command's current column
            // passed so it is included and preselected.
            columnSelector.PopulateKnownColumnNames(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            SetFileNotFoundOption(GetCommand().FileNotFoundOption);

            ShowCommonProperties();
        }

        public override void GetPropertyChanges(PropertyChangeCollector changes)
        {
            // Only values that differ from the command are recorded, so an untouched editor adds
            // no changes.
            if (GetFileListColumnName() != GetCommand().FileListColumnName)
            {
                changes.AddPropertyChange(GetCommand(), nameof(DropboxCommandDeleteFiles.FileListColumnName), GetCommand().FileListColumnName, GetFileListColumnName());
            }

            if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
            {
                changes.AddPropertyChange(GetCommand(), nameof(DropboxCommandDeleteFiles.FileNotFoundOption), GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        public override void Apply()
        {
            // Unlike GetPropertyChanges, this writes both values even when they are unchanged.
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().FileNotFoundOption = GetFileNotFoundOption();
        }

        private string GetFileListColumnName()
        {
            return columnSelector.SelectedValue;
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // The combo box order must match the enum values; with nothing selected, SelectedIndex
            // is -1 and casts to an undefined option.
            return (FileNotFoundOption)notFoundSelector.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption value)
        {
            notFoundSelector.SelectedIndex = (int) value;
        }
    }
}
