/*
 * Edits a folder-rename command: the folder path and new name as typified text, plus what to do
 * when the folder is missing or the name conflicts. ShowProperties copies the command's values
 * into the controls, passing the first input so columns are available, selects both options, then
 * runs OnContentReady. GetPropertyChanges compares each control with the command and records old
 * and new values for any difference; Apply writes all four back. Both option pickers are read and
 * set by index, so their item order must match the enums' numeric values starting at 0.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for SharePointRenameFolderEditor.xaml
    /// </summary>
    internal sealed partial class SharePointRenameFolderEditor : PropertyEditorBase2
    {
        public SharePointRenameFolderEditor(SharePointCommandRenameFolder command)
            : base(command)
        {
            this.InitializeComponent();

            this.textBoxTypifiedFolderPath.HideListOption();
            // The picker's callback receives the box's current input and returns what
            // ShowFileBrowser returns, with both flags false.
            this.textBoxTypifiedFolderPath.ShowInputPicker(Morph.Global.GetImageSource("Library_16x.png"), "Library", delegate(string input) { return this.ShowFileBrowser(input, false, false); });

            this.textBoxNewFolderName.HideListOption();

            // Each picker is filled from its enum; selection is then by index in the accessors
            // below.
            this.FolderNotFoundPicker.SetEnumOptionsExcept<FolderNotFoundOption>(null);
            this.FolderConflictPicker.SetEnumOptionsExcept<FolderConflictOption>(null);
        }

        public new SharePointCommandRenameFolder GetCommand()
        { return (SharePointCommandRenameFolder)base.GetCommand(); } 
       
        public override void ShowProperties()
        {
            // Clone results are shown so the controls get their own objects to edit; the command
            // fields are replaced only in Apply.
            SetTypifiedFolderPath(GetCommand().FolderPath.Clone());

            SetTypifiedNewFolderName(GetCommand().NewName.Clone());

            SetComboBoxNotFoundItem(GetCommand().FolderNotFoundOption);

            SetComboBoxExistsItem(GetCommand().FolderExistsOption);

            // Runs after values are set, so the path box's mode reflects HasBrowser once the
            // content is loaded.
            this.OnContentReady();
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Uses TypifiedText.Equals between the control value and the command value; only a
            // difference adds an entry.
            if (!GetTypifiedFolderPath().Equals(GetCommand().FolderPath))
            {
                changes.AddItem(GetCommand(), StringTable.ResolveString(548607414), GetCommand().FolderPath, GetTypifiedFolderPath());
            }

            if (!GetTypifiedNewFolderName().Equals(GetCommand().NewName))
            {
                changes.AddItem(GetCommand(), StringTable.ResolveString(548563561), GetCommand().NewName, GetTypifiedNewFolderName());
            }

            // Options compare by enum value, so any index change counts.
            if (GetComboBoxNotFoundItem() != GetCommand().FolderNotFoundOption)
            {
                changes.AddItem(GetCommand(), StringTable.ResolveString(548542569), GetCommand().FolderNotFoundOption, GetComboBoxNotFoundItem());
            }

            if (GetComboBoxExistsItem() != GetCommand().FolderExistsOption)
            {
                // FolderExistsOption is of type FolderConflictOption, matching the conflict
                // picker.
                changes.AddItem(GetCommand(), StringTable.ResolveString(548542829), GetCommand().FolderExistsOption, GetComboBoxExistsItem());
            }
            
        }
        
        public override void Apply()
        {
            // Assigns the controls' TypifiedText objects themselves to the command.
            GetCommand().FolderPath = GetTypifiedFolderPath();

            GetCommand().NewName = GetTypifiedNewFolderName();

            GetCommand().FolderNotFoundOption = GetComboBoxNotFoundItem();

            GetCommand().FolderExistsOption = GetComboBoxExistsItem();
        }

        public override void OnContentReady()
        {
            // HasBrowser decides the mode of the folder path box each time content is ready.
            textBoxTypifiedFolderPath.SetInputDateMode(this.HasBrowser());
        }

        #region Private methods

        private TypifiedText GetTypifiedFolderPath()
        {
            return textBoxTypifiedFolderPath.TypifiedText;
        }

        private void SetTypifiedFolderPath(TypifiedText ft)
        {
            textBoxTypifiedFolderPath.SetValueWithColumns(ft, this.GetFirstInput());
        }

        private TypifiedText GetTypifiedNewFolderName()
        {
            return textBoxNewFolderName.TypifiedText;
        }

        private void SetTypifiedNewFolderName(TypifiedText folderName)
        {
            textBoxNewFolderName.SetValueWithColumns(folderName, this.GetFirstInput());
        }

        private FolderNotFoundOption GetComboBoxNotFoundItem()
        {
            // With no selection SelectedIndex is -1, which casts to an enum value outside the
            // listed options.
            return (FolderNotFoundOption)FolderNotFoundPicker.SelectedIndex;
        }

        private void SetComboBoxNotFoundItem(FolderNotFoundOption option)
        {
            FolderNotFoundPicker.SelectedIndex = (int)option;
        }

        private FolderConflictOption GetComboBoxExistsItem()
        {
            return (FolderConflictOption)FolderConflictPicker.SelectedIndex;
        }

        private void SetComboBoxExistsItem(FolderConflictOption option)
        {
            FolderConflictPicker.SelectedIndex = (int)option;
        }

        #endregion

    }
}
