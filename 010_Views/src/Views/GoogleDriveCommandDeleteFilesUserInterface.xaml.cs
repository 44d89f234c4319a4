/*
 * Edits a delete-files action. RefreshControlsFromAction fills the controls from the action, and
 * Validate checks the column choice. TransferToActionBeforeValidation writes the values straight
 * onto the action. TransferToAction instead records each changed value as an undoable property
 * change. The file-not-found choice is stored as the combo box index, which is cast to and from
 * the enum.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for GoogleDriveCommandDeleteFilesUserInterface.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    internal sealed partial class DeleteFilesEditor2 : ActionEditorBase
    {
        public DeleteFilesEditor2(GoogleDriveCommandDeleteFiles action) : base(action)
        {
            InitializeComponent();
        }

        public new GoogleDriveCommandDeleteFiles Action => (GoogleDriveCommandDeleteFiles)base.Action;

        public override void RefreshControlsFromAction()
        {
            // show path input descriptions
            WpfUtil.SetVisibility(!Inputs.IsFirstInputCalculated, ellipseFirstInput);
            
            // The column list is built from the formatted first input, and the action's current
            // column name is preselected.
            cboColumnName.Initialize(ClipboardHelper.Format(Inputs.FirstInput, Action.FileListColumnName), Action.FileListColumnName);
            SetFileNotFoundActionSelection(Action.FileNotFoundAction);

            SetOtherPropertiesFromForm();
        }

        public override void TransferToAction(PropertyChangeList ui)
        {
            // Each property is compared first, so values the user did not change add no undo
            // entry.
            if (ColumnName != Action.FileListColumnName)
                ui.SetUndoActionProperty(Action, nameof(Action.FileListColumnName), Action.FileListColumnName, ColumnName);
            if (FileNotFoundAction != Action.FileNotFoundAction)
                ui.SetUndoActionProperty(Action, nameof(Action.FileNotFoundAction), Action.FileNotFoundAction, FileNotFoundAction);
        }

        public override void TransferToActionBeforeValidation()
        {
            Action.FileListColumnName = ColumnName;
            Action.FileNotFoundAction = FileNotFoundAction;
        }

        public override bool Validate()
        {
            // An empty or null column is accepted; only an invalid selection fails validation.
            if (!cboColumnName.ValidateSelection(Options.CanBeEmptyOrNull, null))            
                return false;
                        
            // ReSharper disable once RedundantIfElseBlock
            else
                return true;
        }

        public string ColumnName => cboColumnName.SelectedValue;
        /// <summary>
        /// Relies on the combo box items being in enum value order: index 1 maps to the member
        /// whose value is 1.
        /// </summary>
        private FileNotFoundAction FileNotFoundAction => (FileNotFoundAction)cboFileNotFoundAction.SelectedIndex;

        private void SetFileNotFoundActionSelection(FileNotFoundAction value)
        {
            cboFileNotFoundAction.SelectedIndex = (int)value;
        }
    }
}
