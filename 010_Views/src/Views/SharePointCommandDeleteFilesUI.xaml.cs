/*
 * Edits a command that deletes files from SharePoint. It holds the column that lists the file
 * paths and the action to take when a file is not found. LoadFromCommand fills the selectors from
 * the command and its first input. Validate requires a column selection, RecordChanges logs
 * differences under the command's property names, and ApplyToCommand writes both values back.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataTable;
using Morph.CSContracts.FSharpUtil;
using Morph.CSContracts.Internal;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.CSContracts.Validation;
using Morph.CSContracts.VTable;
using Morph.CSContracts.Versioning;
using Morph.FSContracts;
using Morph.Controls;
using Cell = Morph.FSContracts.Cell;

namespace Views
{
    /// <summary>
    /// Interaction logic for SharePointCommandDeleteFilesUI.xaml
    /// </summary>
    internal sealed partial class SharePointCommandDeleteFilesUI : CommandEditorBase
    {
        public SharePointCommandDeleteFilesUI(SharePointCommandDeleteFiles command) : base(command)
        {
            InitializeComponent();

            // Fills the selector from the FileNotFoundAction enum, so the selected index and the
            // enum value correspond one to one.
            notFoundActionSelector.LoadEnumItems<FileNotFoundAction>();
        }

        public SharePointCommandDeleteFiles GetCommand()
        {
            return (SharePointCommandDeleteFiles)GetEditedCommand();
        }

        public override void LoadFromCommand()
        {
            // The no-input panel is visible only when the action's first input is not calculated.
            WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, new UIElement[] { noInputPanel });

            fileListSelector.Initialize(ClipboardHelper.Format(GetAction().FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName);

            setIndexFileNotFoundAction(GetCommand().FileNotFoundAction);

            LoadCommonSettings();
        }

        public override void RecordChanges(ChangeRecorder changes)
        {
            if (GetFileListColumn() != GetCommand().FileListColumnName)
            {
                // The change is recorded only when the column differs, with the old and new values
                // under the property name.
                changes.AddObjectChange(GetCommand(), "FileListColumnName", GetCommand().FileListColumnName, GetFileListColumn());
            }

            if (GetFileNotFoundAction() != GetCommand().FileNotFoundAction)
            {
                changes.AddObjectChange(GetCommand(), "FileNotFoundAction", GetCommand().FileNotFoundAction, GetFileNotFoundAction());
            }
        }

        public override bool Validate()
        {
            if (!fileListSelector.ValidateSelection("Column to Extract a List Of one SharePoint Path", null))
                return false;

            return true;
        }

        public override void ApplyToCommand()
        {
            GetCommand().FileListColumnName = GetFileListColumn();
            GetCommand().FileNotFoundAction = this.GetFileNotFoundAction();
        }

        public string GetFileListColumn() { return fileListSelector.SelectedValue; }

        /// <summary>
        /// These two helpers convert between the selector index and FileNotFoundAction by plain
        /// casts, relying on the enum order used to fill the selector.
        /// </summary>
        private FileNotFoundAction GetFileNotFoundAction() { return (FileNotFoundAction)notFoundActionSelector.SelectedIndex; }
        private void setIndexFileNotFoundAction(FileNotFoundAction index) { notFoundActionSelector.SelectedIndex = (int)index; }
    }
}
