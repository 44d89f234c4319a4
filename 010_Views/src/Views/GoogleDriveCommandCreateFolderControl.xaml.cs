/*
 * Edits a Google Drive create-folder command through three inputs: the parent folder path, the new
 * folder name, and the choice made when the folder already exists. ShowProperties copies the
 * command's values into the controls and then runs OnFileBrowserSet. GetPropertyChanges reports
 * each value that differs from the command, giving the property name, the old value and the new
 * value. Apply writes all three values back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;
using System.Windows.Controls;


namespace Views
{
    /// <summary>
    /// Interaction logic for GoogleDriveCommandCreateFolderControl.xaml
    /// </summary>
    internal sealed partial class GoogleDriveCommandCreateFolderControl : GoogleDriveCommandEditor
    {
        public GoogleDriveCommandCreateFolderControl(GoogleDriveCommandCreateFolder element) : base(element)
        {
            InitializeComponent();
            ParentFolderBox.HideListOption();
            // The picker button beside the parent-folder box runs ShowFolderDialog.
            ParentFolderBox.ShowInputPicker(global::Morph.Global.GetImageSource("folder_independent_20"), ResourceStrings.ResolveString(548542927), ShowFolderDialog);
            FolderNameBox.HideListOption();
            // Fills the option box from FailDoNothingOption, with null as the exclusion argument.
            // Its item order must follow the enum's numbering, because FolderExistsOption casts
            // SelectedIndex directly to and from the enum.
            FolderExistsBox.SetEnumOptionsExcept<FailDoNothingOption>(null);
        }

        public GoogleDriveCommandCreateFolder Command() => (GoogleDriveCommandCreateFolder)GetCommand();

        public override void ShowProperties()
        {
            // The boxes receive clones rather than the command's own TypifiedText instances.
            ParentFolderPath = Command().ParentFolderPath.Clone();
            FolderName = Command().FolderName.Clone();
            FolderExistsOption = Command().FolderExistsOption;
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!ParentFolderPath.Equals(Command().ParentFolderPath))
                propertyChanges.AddItem(Command(), nameof(GoogleDriveCommandCreateFolder.ParentFolderPath), Command().ParentFolderPath, ParentFolderPath);
            if (!FolderName.Equals(Command().FolderName))
                propertyChanges.AddItem(Command(), nameof(GoogleDriveCommandCreateFolder.FolderName), Command().FolderName, FolderName);
            if (FolderExistsOption != Command().FolderExistsOption)
                propertyChanges.AddItem(Command(), nameof(GoogleDriveCommandCreateFolder.FolderExistsOption), Command().FolderExistsOption, FolderExistsOption);
        }

        public override void Apply()
        {
            // Apply assigns all three values without comparing them, so unchanged values are
            // written as well.
            Command().ParentFolderPath = ParentFolderPath;
            Command().FolderName = FolderName;
            Command().FolderExistsOption = FolderExistsOption;
        }

        public override void OnFileBrowserSet()
        {
            // Switches the parent-folder box's input mode according to whether a file browser is
            // available.
            ParentFolderBox.SetInputDateMode(HasFileBrowser());
        }

        private TypifiedText ParentFolderPath
        {
            get => ParentFolderBox.TypifiedText;
            set => ParentFolderBox.SetValueWithColumns(value, GetFirstInput());
        }

        private TypifiedText FolderName
        {
            get => FolderNameBox.TypifiedText;
            set => FolderNameBox.SetValueWithColumns(value, GetFirstInput());
        }

        private FailDoNothingOption FolderExistsOption
        {
            get => (FailDoNothingOption)FolderExistsBox.SelectedIndex;
            set => FolderExistsBox.SelectedIndex = (int)value;
        }
    }
}
