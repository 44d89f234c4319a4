/*
 * Bridges a file rename command model and this editor's controls. LoadFromCommand fills the
 * controls from the model, CollectChanges records each field whose control value differs from the
 * model, and ApplyToCommand writes the control values back, so it must run after LoadFromCommand.
 * ValidateInputs and ValidatePathIsRelative pass checks through to the path and name boxes. The
 * private getter and setter pairs convert between the model's enums and typified values and the
 * selectors and text boxes.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Engine;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileRenameCommand.xaml
    /// </summary>
    internal sealed partial class FileRenameCommand : CommandEditorBase
    {
        public FileRenameCommand()
        {
            InitializeComponent();
            NewNameBox.ShowTextAndParameter();
        }

        /// <summary>
        /// Casts the base model to the rename command, so this editor must only be attached to a
        /// FileCommandRename model.
        /// </summary>
        public Morph.CSContracts.Commands.FileCommandRename GetCommand()
        {
            return (Morph.CSContracts.Commands.FileCommandRename)base.GetModel();
        }

        /// <summary>
        /// Path and name are set from the results of Clone rather than from the model's own
        /// objects, so edits in the boxes do not reach the model before ApplyToCommand.
        /// </summary>
        public override void LoadFromCommand()
        {
            SetAction(GetCommand().Action);
            SetFilePath(GetCommand().FilePath.Clone());
            SetNewName(GetCommand().NewName.Clone());
            SetNotFoundAction(GetCommand().FileNotFoundAction);
            SetExistsAction(GetCommand().FileExistsAction);
        }

        /// <summary>
        /// Checks each of the five fields on its own and adds one entry per differing field, giving
        /// the model's current value first and the edited value second. If nothing was edited, no
        /// entry is added.
        /// </summary>
        public override void CollectChanges(ChangeList e)
        {
            if ((GetAction() != GetCommand().Action))
            {
                e.AddChange(GetCommand(), StringTable.GetString(-891085900), GetCommand().Action, GetAction());
            }
            // Typified values are compared with Equals rather than by reference, because the boxes
            // hold clones made in LoadFromCommand.
            if ((GetFilePath().Equals(GetCommand().FilePath) == false))
            {
                e.AddChange(GetCommand(), StringTable.GetString(-891085943), GetCommand().FilePath, GetFilePath());
            }
            if ((GetNewName().Equals(GetCommand().NewName) == false))
            {
                e.AddChange(GetCommand(), StringTable.GetString(-891086587), GetCommand().NewName, GetNewName());
            }
            if ((GetNotFoundAction() != GetCommand().FileNotFoundAction))
            {
                e.AddChange(GetCommand(), StringTable.GetString(-891086234), GetCommand().FileNotFoundAction, GetNotFoundAction());
            }
            if ((GetExistsAction() != GetCommand().FileExistsAction))
            {
                e.AddChange(GetCommand(), StringTable.GetString(-891086257), GetCommand().FileExistsAction, GetExistsAction());
            }
        }

        public override void ApplyToCommand()
        {
            GetCommand().Action = GetAction();
            GetCommand().FilePath = GetFilePath();
            GetCommand().NewName = GetNewName();
            GetCommand().FileNotFoundAction = GetNotFoundAction();
            GetCommand().FileExistsAction = GetExistsAction();
        }

        /// <summary>
        /// Stops at the first failing box, so the new name is only checked once the path has
        /// passed.
        /// </summary>
        public override bool ValidateInputs()
        {
            if ((this.PathBox.Validate(StringTable.GetString(-891086250)) == false))
            {
                return false;
            }
            if ((NewNameBox.IsInputValid(StringTable.GetString(-891086565)) == false))
            {
                return false;
            }
            return true;
        }

        public override bool ValidatePathIsRelative()
        {
            return this.PathBox.ValidateRelativePath();
        }

        private Morph.CSContracts.FileRenameCloneAction GetAction()
        {
            // Reads the selected value rather than the position, so the action selector's item
            // values must match the enum's numbers.
            return ((Morph.CSContracts.FileRenameCloneAction)(ActionSelector.GetSelectedValue()));
        }

        private void SetAction(Morph.CSContracts.FileRenameCloneAction e)
        {
            ActionSelector.SetSelectedValue((int)e);
        }

        private Morph.CSContracts.TypifiedPath GetFilePath()
        {
            return PathBox.TypifiedPath;
        }

        private void SetFilePath(Morph.CSContracts.TypifiedPath e)
        {
            PathBox.TypifiedPath = e;
        }

        private Morph.CSContracts.TypifiedText GetNewName()
        {
            return NewNameBox.TypifiedText;
        }

        private void SetNewName(Morph.CSContracts.TypifiedText e)
        {
            NewNameBox.TypifiedText = e;
        }

        private Morph.CSContracts.FileNotFoundAction GetNotFoundAction()
        {
            // The selected position is cast straight to the enum, so list order must match enum
            // values: position 2 becomes the member whose value is 2.
            return ((Morph.CSContracts.FileNotFoundAction)(NotFoundSelector.SelectedIndex));
        }

        private void SetNotFoundAction(Morph.CSContracts.FileNotFoundAction e)
        {
            NotFoundSelector.SelectedIndex = ((int)e);
        }

        private Morph.CSContracts.FileExistsAction GetExistsAction()
        {
            return ((Morph.CSContracts.FileExistsAction)(ExistsSelector.SelectedIndex));
        }

        private void SetExistsAction(Morph.CSContracts.FileExistsAction e)
        {
            ExistsSelector.SelectedIndex = ((int)e);
        }
    }
}
