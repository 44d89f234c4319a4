/*
 * Edits a copy-or-move-files command through a dialog built on CommandDialogBase. LoadFromCommand
 * copies the command's action, file-list column, destination path and file-exists choice into the
 * controls. RecordChanges compares each control value with the command and logs only the
 * properties that differ. ApplyToCommand then writes all four values back. Because RecordChanges
 * compares against the command's current values, it finds nothing to log if ApplyToCommand has
 * already run.
 */
#pragma warning disable 1591

namespace Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// CopyMoveFilesEditor
    /// </summary>
    internal sealed partial class CopyMoveFilesEditor
    {
        public CopyMoveFilesEditor(FileCommandCopyMoveFiles command) :
            base(command)
        {
            InitializeComponent();
        }

        public FileCommandCopyMoveFiles GetCommand()
        {
            return (FileCommandCopyMoveFiles)GetBaseCommand();
        }

        /// <summary>
        /// This method initializes the appearance of the control using the
        /// command settings.
        /// </summary>
        public override void LoadFromCommand()
        {
            // The notice shows only while the parent action's first input is not calculated; a
            // parent that is not an ActionBase makes this cast throw.
            WpfUtil.SetVisibility(!((ActionBase)GetParentAction()).IsFirstInputCalculated, notCalculatedNotice);
            cm_SetAction(GetCommand().Action);
            // The file list is built from the parent action's first input together with the stored
            // column name, and the same name is passed separately to the combo box.
            fileListComboBox.Initialize(ClipboardHelper.Format(((ActionBase)GetParentAction()).FirstInput, GetCommand().FileListColumnName),
                GetCommand().FileListColumnName);
            // A clone is handed to the control, so edits in the dialog do not reach the command
            // until ApplyToCommand assigns the path back.
            cm_SetFolderPath(GetCommand().DestinationPath.Clone());
            cm_SetExistsAction(GetCommand().FileExistsAction);
        }

        /// <summary>
        /// When this method is called, it should reflect any change on the user 
        /// interface into the underlying command.
        /// </summary>
        public override void RecordChanges(ChangeRecorder logger)
        {
            // Each differing property is logged with the command's old value first and the
            // control's new value second.
            if (cm_GetAction() != GetCommand().Action)
                logger.LogValueChangeOfObject(GetCommand(), "Action",
                    GetCommand().Action, cm_GetAction());

            if (GetFileListColumnName() != GetCommand().FileListColumnName)
                logger.LogValueChangeOfObject(GetCommand(), "FileListColumnName",
                    GetCommand().FileListColumnName, GetFileListColumnName());

            if (!cm_GetPathFromGUI().Equals(GetCommand().DestinationPath))
                logger.LogValueChangeOfObject(GetCommand(), "DestinationPath",
                    GetCommand().DestinationPath, cm_GetPathFromGUI());

            if (cm_GetExistsAction() != GetCommand().FileExistsAction)
                logger.LogValueChangeOfObject(GetCommand(), "FileExistsAction",
                    GetCommand().FileExistsAction, cm_GetExistsAction());
        }

        /// <summary>
        /// When this method is called, it should place the underlying command into
        /// a state that reflects the user interface.
        /// </summary>
        public override void ApplyToCommand()
        {
            GetCommand().Action = cm_GetAction();
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().DestinationPath = cm_GetPathFromGUI();
            GetCommand().FileExistsAction = cm_GetExistsAction();
        }

        public override bool Validate()
        {
            // Validation stops at the first failing control, so at most one message is raised per
            // call.
            if (!fileListComboBox.ValidateSelection(Resource.MustSelectFileName, null))
                return false;
            if (!destinationPathControl.Validate(Resource.MustSelectDestinationFolder, null))
                return false;
            return true;
        }

        private FileCopyMoveAction cm_GetAction()
        {
            // The selected position is cast straight to the enum, so the order of the choices must
            // match the order of the enum values.
            return (FileCopyMoveAction) actionSelector.GetSelectedIndex();
        }

        private void cm_SetAction(FileCopyMoveAction action)
        {
            actionSelector.SetSelectedIndex((int) action);
        }

        public string GetFileListColumnName()
        {
            return fileListComboBox.SelectedValue;
        }

        private TypifiedPath cm_GetPathFromGUI()
        {
            return destinationPathControl.TypifiedPath;
        }

        private void cm_SetFolderPath(TypifiedPath path)
        {
            destinationPathControl.TypifiedPath = path;
        }

        private FileExistsActionWithRename cm_GetExistsAction()
        {
            // As with the action selector, the radio button order must match the order of
            // FileExistsActionWithRename.
            return (FileExistsActionWithRename)existsActionComboBox.SelectedIndex;
        }

        private void cm_SetExistsAction(FileExistsActionWithRename option)
        {
            existsActionComboBox.SelectedIndex = (int) option;
        }
    }
}

#pragma warning restore 1591
