/*
 * Edits the properties of a SharePoint create-folder command in a WPF page. The constructor sets
 * up the parent path, folder name and folder-exists editors. ShowProperties loads the command's
 * values into those editors. GetPropertyChanges reports to a NamedItemCollection each editor value
 * that differs from the command. Apply writes all three editor values back to the command, and
 * nothing else on this page sets them. ShowProperties ends by calling OnContentReady, which sets
 * the parent path editor's input-date mode from HasBrowser.
 */
using System;
using System.Windows;
using Morph.CSContracts;

namespace Views {
    /// <summary>
    /// Interaction logic for CreateFolderPage.xaml
    /// </summary>
    internal sealed partial class CreateFolderPage : PropertyEditorBase2 {

        public CreateFolderPage(Morph.CSContracts.Commands.SharePointCommandCreateFolder command) : base(command) {

            InitializeComponent();

            ParentFolderPathEditor.HideListOption();
            // The picker's callback passes its string to ShowFileBrowser with both flags false.
            ParentFolderPathEditor.ShowInputPicker(Morph.Global.GetImageSource("microsoft-sharepoint.png"), "create folder", s => ShowFileBrowser(s, false, false));

            FolderNameEditor.HideListOption();

            FolderExistsOptionBox.SetEnumOptionsExcept<Morph.CSContracts.FailDoNothingOption>(null);
        }

        /// <summary>
        /// the edited command
        /// </summary>
        public new Morph.CSContracts.Commands.SharePointCommandCreateFolder GetCommand() {
            // The base command is cast to the create-folder type, which holds because the
            // constructor only takes that command type.
            return (Morph.CSContracts.Commands.SharePointCommandCreateFolder)base.GetCommand();
        }


        public override void ShowProperties() {

            Set_ParentFolderPath_Control(GetCommand().ParentFolderPath.Clone());
            Set_FolderName_Control(GetCommand().FolderName.Clone());
            Set_FolderExistsOption_Control(GetCommand().FolderExistsOption);

            // Called last, so the input-date mode is set after the editors hold their values.
            OnContentReady();
        }


        public override void GetPropertyChanges(NamedItemCollection visitor) {

            // Only properties whose editor value differs from the command are added, each with the
            // command's value first and the editor's value second; if nothing changed, the visitor
            // gets no items.
            if (Get_ParentFolderPath_Control().Equals(GetCommand().ParentFolderPath) == false) {
                visitor.AddItem(GetCommand(), "Parent Folder Path", GetCommand().ParentFolderPath, Get_ParentFolderPath_Control());
            }

            if (Get_FolderName_Control().Equals(GetCommand().FolderName) == false) {
                visitor.AddItem(GetCommand(), "Folder Name", GetCommand().FolderName, Get_FolderName_Control());
            }

            // The option is an enum, so it is compared with != and not Equals.
            if (Get_FolderExistsOption_Control() != GetCommand().FolderExistsOption) {
                visitor.AddItem(GetCommand(), "Folder Exists Option", GetCommand().FolderExistsOption, Get_FolderExistsOption_Control());
            }
        }


        public override void Apply() {
            // All three values are written whether or not they changed.
            GetCommand().ParentFolderPath = Get_ParentFolderPath_Control();
            GetCommand().FolderName = Get_FolderName_Control();
            GetCommand().FolderExistsOption = Get_FolderExistsOption_Control();
        }

        public override void OnContentReady() {
            ParentFolderPathEditor.SetInputDateMode(HasBrowser());
        }



        #region Accessors for ParentFolderPathEditor

        private Morph.CSContracts.TypifiedText Get_ParentFolderPath_Control() {
            return ParentFolderPathEditor.TypifiedText;
        }

        private void Set_ParentFolderPath_Control(Morph.CSContracts.TypifiedText typifiedText) {
            ParentFolderPathEditor.SetValueWithColumns(typifiedText, GetFirstInput());
        }
        #endregion Accessors for ParentFolderPathEditor

        #region Accessors for FolderNameEditor

        private Morph.CSContracts.TypifiedText Get_FolderName_Control() {
            return FolderNameEditor.TypifiedText;
        }

        private void Set_FolderName_Control(Morph.CSContracts.TypifiedText typifiedText) {
            FolderNameEditor.SetValueWithColumns(typifiedText, GetFirstInput());
        }
        #endregion Accessors for FolderNameEditor

        #region Accessors for FolderExistsOptionBox

        private Morph.CSContracts.FailDoNothingOption Get_FolderExistsOption_Control() {
            // The box's selected index is cast straight to the enum, so the box's option order
            // must match the enum's value order; the setter below relies on the same mapping.
            return (Morph.CSContracts.FailDoNothingOption)FolderExistsOptionBox.SelectedIndex;
        }

        private void Set_FolderExistsOption_Control(Morph.CSContracts.FailDoNothingOption folderExistsOption) {
            FolderExistsOptionBox.SelectedIndex = (int)folderExistsOption;
        }
        #endregion Accessors for FolderExistsOptionBox
    }
}
