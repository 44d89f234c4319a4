/*
 * Lets the user edit a Dropbox create-folder command: a parent folder path, a new folder name, and
 * what to do when the folder already exists. ShowProperties copies the command's values into the
 * controls, GetPropertyChanges records each control value that differs from the command with its
 * old and new value, and Apply writes the control values back to the command. Changes must be
 * gathered before Apply, because once Apply has run the controls and the command match and nothing
 * differs. OnFileBrowserSet ties the parent folder picker's input mode to whether a file browser
 * is present.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Morph;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// The DropboxCreateFolderEditor edits the properties of the DropboxCreateFolder command.
    /// </summary>
    sealed internal partial class DropboxCreateFolderEditor : DropboxCommandControlBase, IComponentConnector
    {
        /// <summary>
        /// Constructs a new instance of the class.
        /// </summary>
        public DropboxCreateFolderEditor(DropboxCommandCreateFolder command)
            : base(command)
        {
            this.InitializeComponent();
            this.ParentFolderPicker.HideListOption();
            // Only the parent folder picker gets a browse button, which opens the file dialog at
            // the path typed so far; the folder name picker gets no browse button.
            this.ParentFolderPicker.ShowInputPicker(Global.GetImageSource("Images/Folder_16x.png"), "A remote folder.", (path) => ShowFileDialog(path, false, false));
            this.FolderNamePicker.HideListOption();
            // Passing null excludes no members, so the box lists every FailDoNothingOption in
            // order, which the index casts in GetFolderExistsOption and SetFolderExistsOption rely
            // on.
            this.ExistsOptionSelector.SetEnumOptionsExcept<FailDoNothingOption>(null);
        }

        /// <summary>
        /// Gets the command to edit.
        /// </summary>
        public new DropboxCommandCreateFolder GetCommand()
        {
            return (DropboxCommandCreateFolder)base.GetCommand();
        }

        /// <summary>
        /// Shows the properties of the command.
        /// </summary>
        public override void ShowProperties()
        {
            // The pickers get the result of Clone rather than the command's own text objects.
            this.SetParentFolderPath(this.GetCommand().ParentFolderPath.Clone());
            this.SetFolderName(this.GetCommand().FolderName.Clone());
            this.SetFolderExistsOption(this.GetCommand().FolderExistsOption);
            // Runs after the values are set, so the parent picker's input mode matches the current
            // file browser state.
            this.OnFileBrowserSet();
        }

        /// <summary>
        /// Gets changes made to properties by the user.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Text values are compared with Equals, while the enum value below is compared with
            // !=.
            if (!this.GetParentFolderPath().Equals(this.GetCommand().ParentFolderPath))
                changes.AddItem(this.GetCommand(), "ParentFolderPath", this.GetCommand().ParentFolderPath, this.GetParentFolderPath());
            if (!this.GetFolderName().Equals(this.GetCommand().FolderName))
                changes.AddItem(this.GetCommand(), "FolderName", this.GetCommand().FolderName, this.GetFolderName());
            if (this.GetFolderExistsOption() != this.GetCommand().FolderExistsOption)
                changes.AddItem(this.GetCommand(), "FolderExistsOption", this.GetCommand().FolderExistsOption, this.GetFolderExistsOption());
        }

        /// <summary>
        /// Applies the changes specified by the user.
        /// </summary>
        public override void Apply()
        {
            // Writes all three values without checking for differences, so unchanged values are
            // written back as well.
            this.GetCommand().ParentFolderPath = this.GetParentFolderPath();
            this.GetCommand().FolderName = this.GetFolderName();
            this.GetCommand().FolderExistsOption = this.GetFolderExistsOption();
        }

        /// <summary>
        /// Updates the parent folder picker for the file browser state.
        /// </summary>
        public override void OnFileBrowserSet()
        {
            this.ParentFolderPicker.SetInputDateMode(this.HasFileBrowser());
        }

        /// <summary>
        /// ParentFolderPath
        /// </summary>
        Morph.CSContracts.TypifiedText GetParentFolderPath()
        {
            return this.ParentFolderPicker.TypifiedText;
        }

        /// <summary>
        /// ParentFolderPath
        /// </summary>
        void SetParentFolderPath(Morph.CSContracts.TypifiedText value)
        {
            // Both pickers are given the same first input by SetValueWithColumns.
            this.ParentFolderPicker.SetValueWithColumns(value, this.GetFirstInput());
        }

        /// <summary>
        /// FolderName
        /// </summary>
        Morph.CSContracts.TypifiedText GetFolderName()
        {
            return this.FolderNamePicker.TypifiedText;
        }

        /// <summary>
        /// FolderName
        /// </summary>
        void SetFolderName(Morph.CSContracts.TypifiedText value)
        {
            this.FolderNamePicker.SetValueWithColumns(value, this.GetFirstInput());
        }

        /// <summary>
        /// FolderExistsOption
        /// </summary>
        Morph.CSContracts.FailDoNothingOption GetFolderExistsOption()
        {
            // The selected index maps straight to the enum value; for example, index 1 gives the
            // member whose value is 1.
            return (FailDoNothingOption)this.ExistsOptionSelector.SelectedIndex;
        }

        /// <summary>
        /// FolderExistsOption
        /// </summary>
        void SetFolderExistsOption(Morph.CSContracts.FailDoNothingOption value)
        {
            this.ExistsOptionSelector.SelectedIndex = (int)value;
        }
    }
}
