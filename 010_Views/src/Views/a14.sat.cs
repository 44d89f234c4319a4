/*
 * Edits a create-folder command: its parent folder path, its folder name and what happens when the
 * folder already exists. Connection settings belong to the embedded commandControl. Initialize,
 * ShowProperties, GetPropertyChanges, Apply and Dispose each forward to it before handling this
 * control's own fields. ShowProperties loads clones of the command's text values, so edits stay
 * off the command until Apply writes them back, and GetPropertyChanges reports each field that
 * differs.
 */
using System;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class AmazonCreateFolderControl : AmazonCommandControlBase
    {
        public AmazonCreateFolderControl()
        {
            InitializeComponent();

            this.parentFolderEditor.HideListOption();
            // The parent folder editor gets a browse picker that opens commandControl's file
            // browser with the current path and false.
            this.parentFolderEditor.ShowInputPicker(
                Morph.Global.GetImageSource("folder_to_be_created-30.png"), IOMessages.Folder_small,
                (path => this.commandControl.ShowFileBrowserDialog(path, false)));

            this.folderNameEditor.HideListOption();

            // Fills the exists-option box from FailDoNothingOption. GetFolderExistsOption and
            // SetFolderExistsOption rely on the item order matching the enum's numeric values.
            this.existsOptionBox.SetEnumOptionsExcept<FailDoNothingOption>(null);
        }

        public AmazonCommandCreateFolder GetCreateFolderCommand()
        {
            // Casts on each call, so a command of another type throws InvalidCastException.
            return (AmazonCommandCreateFolder)this.GetCommand();
        }

        public override void Initialize(AmazonCommandBase command, Project project, ActionContainer actions)
        {
            // The base call runs first so that GetCommand returns this command before
            // commandControl receives it, cast to the narrower command base.
            base.Initialize(command, project, actions);

            this.commandControl.Initialize((AmazonS3CommandBase)command, project, actions);
        }

        public override void ShowProperties()
        {
            this.commandControl.ShowProperties();

            this.SetParentFolderPath(this.GetCreateFolderCommand().ParentFolderPath.Clone());
            this.SetFolderName(this.GetCreateFolderCommand().FolderName.Clone());
            this.SetFolderExistsOption(this.GetCreateFolderCommand().FolderExistsOption);

            this.UpdateEnabledState();
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            this.commandControl.GetPropertyChanges(changes);

            // Each field is compared with Equals against the command. A differing field is
            // recorded under its property name with the old and new values.
            if (!this.GetParentFolderPath().Equals(this.GetCreateFolderCommand().ParentFolderPath))
            {
                changes.AddItem(
                    this.GetCreateFolderCommand(), "ParentFolderPath",
                    this.GetCreateFolderCommand().ParentFolderPath, this.GetParentFolderPath());
            }
            if (!this.GetFolderName().Equals(this.GetCreateFolderCommand().FolderName))
            {
                changes.AddItem(
                    this.GetCreateFolderCommand(), "FolderName",
                    this.GetCreateFolderCommand().FolderName, this.GetFolderName());
            }
            if (this.GetFolderExistsOption() != this.GetCreateFolderCommand().FolderExistsOption)
            {
                changes.AddItem(
                    this.GetCreateFolderCommand(), "FolderExistsOption",
                    this.GetCreateFolderCommand().FolderExistsOption, this.GetFolderExistsOption());
            }
        }

        public override void Apply()
        {
            this.commandControl.Apply();

            this.GetCreateFolderCommand().ParentFolderPath = this.GetParentFolderPath();
            this.GetCreateFolderCommand().FolderName = this.GetFolderName();
            this.GetCreateFolderCommand().FolderExistsOption = this.GetFolderExistsOption();
        }

        public override void Dispose()
        {
            this.commandControl.Dispose();
        }

        private void OnConnectionChanged(object sender, EventArgs e)
        {
            this.UpdateEnabledState();
        }

        /// <summary>
        /// Called from ShowProperties and on connection changes, so the parent folder editor's mode
        /// follows commandControl.CanConnect.
        /// </summary>
        private void UpdateEnabledState()
        {
            this.parentFolderEditor.SetInputDateMode(this.commandControl.CanConnect);
        }

        private TypifiedText GetParentFolderPath()
        {
            return this.parentFolderEditor.TypifiedText;
        }

        private void SetParentFolderPath(TypifiedText text)
        {
            // Sets the value together with the dataset input from GetDatasetInput, which is the
            // column source for that editor; SetFolderName does the same.
            this.parentFolderEditor.SetValueWithColumns(text, this.GetDatasetInput());
        }

        private TypifiedText GetFolderName()
        {
            return this.folderNameEditor.TypifiedText;
        }

        private void SetFolderName(TypifiedText text)
        {
            this.folderNameEditor.SetValueWithColumns(text, this.GetDatasetInput());
        }

        private FailDoNothingOption GetFolderExistsOption()
        {
            return (FailDoNothingOption)this.existsOptionBox.SelectedIndex;
        }

        private void SetFolderExistsOption(FailDoNothingOption option)
        {
            this.existsOptionBox.SelectedIndex = (int)option;
        }
    }
}
