/*
 * Edits a GoogleDriveCommandDeleteFiles command through two combo boxes. RefreshFromCommand copies
 * the command's column name and file-not-found option into the controls, and CollectChanges
 * records each control value that differs from the command. ApplyChanges writes both values back,
 * and ValidateInput rejects an empty column choice. A notice is shown while the action's first
 * input is not calculated.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace App {
    internal sealed partial class GoogleDriveDeleteFilesPage : CommandPageBase
    {
        public GoogleDriveDeleteFilesPage(Morph.CSContracts.Commands.GoogleDriveCommandDeleteFiles command)
          : base(command)
        {
            InitializeComponent();
        }

        public GoogleDriveCommandDeleteFiles GetCommand()
        {
            return GetBaseCommand() as GoogleDriveCommandDeleteFiles;
        }

        public override void RefreshFromCommand()
        {
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, new UIElement[1] { firstInputNotice });
            // The command's current column name goes both to the known-column lookup on the first
            // input and in as the selection.
            columnComboBox.SetColumns(Morph.CSContracts.MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            SetFileNotFoundOption(GetCommand().FileNotFoundOption);
            UpdateControls();
        }

        public override void CollectChanges(ChangeRecorder p)
        {
            // Only changed values are recorded, each with the command, a label, the old value and
            // the new value.
            if (GetFileListColumnName() != GetCommand().FileListColumnName)
            {
                p.RecordChange(GetCommand(), StringTable.Get(1471753301), GetCommand().FileListColumnName, GetFileListColumnName());
            }
            if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
            {
                p.RecordChange(GetCommand(), StringTable.Get(1471732200), GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        public override void ApplyChanges()
        {
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().FileNotFoundOption = GetFileNotFoundOption();
        }

        public override bool ValidateInput()
        {
            if (!columnComboBox.ValidateRequired(StringTable.Get(1471751064)))
            {
                return false;
            }
            return true;
        }

        private string GetFileListColumnName()
        {
            return columnComboBox.SelectedValue;
        }

        private Morph.CSContracts.FileNotFoundOption GetFileNotFoundOption()
        {
            // The option is the combo box's position cast to the enum, so item order in
            // notFoundComboBox must follow the enum's numeric values; SetFileNotFoundOption relies
            // on the same mapping.
            return (Morph.CSContracts.FileNotFoundOption)notFoundComboBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(Morph.CSContracts.FileNotFoundOption option)
        {
            notFoundComboBox.SelectedIndex = (int)option;
        }
    }
}
