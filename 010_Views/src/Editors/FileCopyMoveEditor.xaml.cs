/*
 * Edits a file copy-or-move command through a form. LoadFromCommand fills the controls from the
 * command. ReportChanges compares each control with the command and records only the properties
 * that differ. SaveToCommand writes all five values back. Validate checks the source path box,
 * then the destination box. Warn passes the source box's relative-path check straight through.
 * Each enum travels through its control as a selected index.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

#endregion

namespace Editors
{
    /// <summary>
    ///   Interaction logic for FileCopyMoveEditor.xaml
    /// </summary>
    internal sealed partial class FileCopyMoveEditor : CommandEditorBase
    {
        #region Constructors

        public FileCopyMoveEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public FileCommandCopyMove GetCommand()
        {
            // The cast throws InvalidCastException when the edited command is not a
            // FileCommandCopyMove, so this editor must only be given that command type.
            return (FileCommandCopyMove) GetEditedCommand();
        }

        public override void LoadFromCommand()
        {
            // The command is fetched again for each property. All five values must be loaded
            // before ReportChanges or SaveToCommand reads the controls back.
            SetAction(GetCommand().Action);
            SetFilePath(GetCommand().FilePath.Clone());
            SetDestinationPath(GetCommand().DestinationPath.Clone());
            SetFileNotFoundAction(GetCommand().FileNotFoundAction);
            SetFileExistsAction(GetCommand().FileExistsAction);
        }

        /// <summary>
        /// Each differing property adds one modification, old value first and new value second. If
        /// only FilePath was edited, exactly one entry is added. If nothing changed, the sink
        /// receives nothing.
        /// </summary>
        public override void ReportChanges(DifferenceSink e)
        {
            if (GetAction() != GetCommand().Action)
            {
                e.AddPropertyModification(GetCommand(), "Action", GetCommand().Action,
                                          GetAction());
            }
            // Paths are compared with Equals, while the enum properties use !=, so path equality
            // depends on TypifiedPath's own Equals.
            if (!GetFilePath().Equals(GetCommand().FilePath))
            {
                e.AddPropertyModification(GetCommand(), "FilePath",
                                          GetCommand().FilePath, GetFilePath());
            }
            if (!GetDestinationPath().Equals(GetCommand().DestinationPath))
            {
                e.AddPropertyModification(GetCommand(), "DestinationPath",
                                          GetCommand().DestinationPath, GetDestinationPath());
            }
            if (GetFileNotFoundAction() != GetCommand().FileNotFoundAction)
            {
                e.AddPropertyModification(GetCommand(), "FileNotFoundAction",
                                          GetCommand().FileNotFoundAction, GetFileNotFoundAction());
            }
            if (GetFileExistsAction() != GetCommand().FileExistsAction)
            {
                e.AddPropertyModification(GetCommand(), "FileExistsAction",
                                          GetCommand().FileExistsAction, GetFileExistsAction());
            }
        }

        /// <summary>
        /// All five properties are overwritten whether or not they changed. Nothing here calls
        /// Validate first.
        /// </summary>
        public override void SaveToCommand()
        {
            GetCommand().Action = GetAction();
            GetCommand().FilePath = GetFilePath();
            GetCommand().DestinationPath = GetDestinationPath();
            GetCommand().FileNotFoundAction = GetFileNotFoundAction();
            GetCommand().FileExistsAction = GetFileExistsAction();
        }

        #endregion

        #region Implementation of IValidation

        /// <summary>
        ///   Validates the opened item.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if valid, otherwise <c>false</c>.
        /// </returns>
        public override bool Validate()
        {
            // The source path is checked first. If both boxes are invalid, only the source path's
            // failure is reported, because the method returns at once.
            if (!FilePathBox.Validate("File Path"))
            {
                return false;
            }

            if (!FolderPathBox.Validate("Destination Path"))
            {
                return false;
            }

            return true;
        }

        public override bool Warn()
        {
            return FilePathBox.ValidateRelativePath();
        }

        #endregion

        #region Helpers

        private FileCopyMoveAction GetAction()
        {
            // The picker index is cast straight to the enum. Picker items must therefore follow
            // the enum's numeric order. An index with no matching member still casts without
            // error.
            return (FileCopyMoveAction) ActionPicker.GetSelectedIndex();
        }

        private void SetAction(FileCopyMoveAction value)
        {
            ActionPicker.SetSelectedIndex((int) value);
        }

        private TypifiedPath GetFilePath()
        {
            return FilePathBox.TypifiedPath;
        }

        private void SetFilePath(TypifiedPath value)
        {
            FilePathBox.TypifiedPath = value;
        }

        private TypifiedPath GetDestinationPath()
        {
            return FolderPathBox.TypifiedPath;
        }

        private void SetDestinationPath(TypifiedPath value)
        {
            FolderPathBox.TypifiedPath = value;
        }

        private FileNotFoundAction GetFileNotFoundAction()
        {
            // Same index-to-enum rule as the action picker: item order in NotFoundChoice must
            // match FileNotFoundAction's values.
            return (FileNotFoundAction) NotFoundChoice.SelectedIndex;
        }

        private void SetFileNotFoundAction(FileNotFoundAction value)
        {
            NotFoundChoice.SelectedIndex = (int) value;
        }

        private FileExistsAction GetFileExistsAction()
        {
            return (FileExistsAction) ExistsChoice.SelectedIndex;
        }

        private void SetFileExistsAction(FileExistsAction value)
        {
            // Setting the index from the enum value means ExistsChoice items must be ordered like
            // FileExistsAction.
            ExistsChoice.SelectedIndex = (int) value;
        }

        #endregion
    }
}
