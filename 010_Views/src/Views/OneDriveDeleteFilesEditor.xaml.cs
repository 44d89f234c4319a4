/*
 * Edits the two settings of a delete-files command: which input column holds the file list, and
 * what to do when a file is not found. ShowProperties loads the command's current values into the
 * controls. GetPropertyChanges adds an old/new entry to the given collection for each control
 * value that differs from the command. Apply writes both control values onto the command. Each
 * access re-fetches the command from the base class and casts it to the delete type.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for OneDriveDeleteFilesEditor.xaml
    /// </summary>
    internal sealed partial class OneDriveDeleteFilesEditor : OneDriveControlBase
    {
        public OneDriveDeleteFilesEditor(OneDriveCommandDeleteFiles action) : base(action)
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            FileNotFoundOptionSelector.SetEnumOptionsExcept<FileNotFoundOption>(null);
        }

        public OneDriveCommandDeleteFiles GetDeleteCommand()
        {
            return (OneDriveCommandDeleteFiles)GetCommand();
        }

        public override void ShowProperties()
        {
            // The hint panel is shown only when the first input is not calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, FirstInputHintPanel);
            // The column box lists the first input's known column names, and the command's stored
            // column name is passed both to that lookup and as the value to select.
            ColumnNameSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetDeleteCommand().FileListColumnName), GetDeleteCommand().FileListColumnName, false);
            SetFileNotFoundOption(GetDeleteCommand().FileNotFoundOption);
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection pvmap)
        {
            // Only changed values get an entry, so an untouched editor adds nothing to the
            // collection.
            if (GetFileListColumnName() != GetDeleteCommand().FileListColumnName)
            {
                pvmap.AddItem(GetDeleteCommand(), nameof(OneDriveCommandDeleteFiles.FileListColumnName), GetDeleteCommand().FileListColumnName, GetFileListColumnName());
            }

            if (GetFileNotFoundOption() != GetDeleteCommand().FileNotFoundOption)
            {
                pvmap.AddItem(GetDeleteCommand(), nameof(OneDriveCommandDeleteFiles.FileNotFoundOption), GetDeleteCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        public override void Apply()
        {
            GetDeleteCommand().FileListColumnName = GetFileListColumnName();
            GetDeleteCommand().FileNotFoundOption = GetFileNotFoundOption();
        }

        private string GetFileListColumnName()
        {
            return ColumnNameSelector.SelectedValue;
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // The index is cast straight to the enum, so the mapping holds only while the members'
            // values run 0, 1, 2 in the order the box lists them.
            return (FileNotFoundOption)FileNotFoundOptionSelector.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption opt)
        {
            // Enum value 1 selects the box's second entry, which relies on the order the
            // constructor set up.
            FileNotFoundOptionSelector.SelectedIndex = (int)opt;
        }
    }
}
