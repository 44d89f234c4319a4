namespace Editors
{
    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.Resources;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GoogleDriveRenameFolderView.xaml
    /// </summary>
    internal sealed partial class GoogleDriveRenameFolderView : CommandEditorBase
    {
        public GoogleDriveRenameFolderView(GoogleDriveCommandRenameFolder command)
            : base(command)
        {
            InitializeComponent();

            // The user must enter the folder to rename.
            FolderPathBox.Configure();
            // The pick button lists names through FetchNames, which comes from the base editor.
            FolderPathBox.InitializeFileFolderPickButton(Global.GetImageSource(MC_ContextMenu.Images16.Cloud_Storage_16x16), LibraryResources.Common_Choose, FetchNames);

            // The user must enter the new folder name for a folder to rename.
            NewNameBox.Configure();

            // If the folder specified in the FolderPath property does not exist, then the following enum property specifies what to do.
            FolderNotFoundComboBox.SetItemsSource<FolderNotFoundOption>();

            // If a folder with the new name already exists, then the following enum property specifies what to do.
            FolderConflictComboBox.SetItemsSource<FolderConflictOption>();
        }

        public GoogleDriveCommandRenameFolder GetCommand()
        {
            return (GoogleDriveCommandRenameFolder)GetCommandObject();
        }

        public override void LoadFromCommand()
        {
            // Display the properties from the Command property onto the controls.
            FolderPath = GetCommand().FolderPath.Clone();
            // The command values are cloned so edits in the boxes do not change the command until
            // SaveToCommand runs.
            NewName = GetCommand().NewName.Clone();
            FolderNotFoundOption = GetCommand().FolderNotFoundOption;
            FolderExistsOption = GetCommand().FolderExistsOption;

            // Other initialization.
            RefreshDisplay();
        }

        public override void CollectChanges(ChangeTracker collector)
        {
            // A change is recorded only when a value differs from the command, so an unchanged
            // page adds nothing to undo.
            if (!FolderPath.Equals(GetCommand().FolderPath))
            {
                // The old and new values are recorded together so the change can be reverted; the
                // property name string must match the command property.
                collector.AddPropertyChange(GetCommand(), "FolderPath", GetCommand().FolderPath, FolderPath);
            }

            if (!NewName.Equals(GetCommand().NewName))
            {
                collector.AddPropertyChange(GetCommand(), "NewName", GetCommand().NewName, NewName);
            }

            if (FolderNotFoundOption != GetCommand().FolderNotFoundOption)
            {
                collector.AddPropertyChange(GetCommand(), "FolderNotFoundOption", GetCommand().FolderNotFoundOption, FolderNotFoundOption);
            }

            if (FolderExistsOption != GetCommand().FolderExistsOption)
            {
                collector.AddPropertyChange(GetCommand(), "FolderExistsOption", GetCommand().FolderExistsOption, FolderExistsOption);
            }
        }

        public override void SaveToCommand()
        {
            // Upon user clicking OK set the command properties.
            GetCommand().FolderPath = FolderPath;
            GetCommand().NewName = NewName;
            GetCommand().FolderNotFoundOption = FolderNotFoundOption;
            GetCommand().FolderExistsOption = FolderExistsOption;
        }

        public override bool IsValid()
        {
            // Ensure the controls are all validating.
            if (!FolderPathBox.Validate(LibraryResources.GoogleDrive_X_FolderPath, null))
            {
                return false;
            }

            if (!NewNameBox.Validate(LibraryResources.GoogleDrive_X_NewName, null))
            {
                return false;
            }

            // Otherwise the control is valid.
            return true;
        }

        public override void RefreshDisplay()
        {
            // Whenever the column names for this Command are updated the folder path box needs to learn about
            // the new column names.
            FolderPathBox.UpdateTypifiedColumnNames(dataColumnNames: GetResponseColumnNames());
        }

        private TypifiedText FolderPath
        {
            get
            {
                return FolderPathBox.TypifiedText;
            }
            set
            {
                FolderPathBox.SetTypifiedTextWithColumnNames(value, GetColumnNames());
            }
        }

        private TypifiedText NewName
        {
            get
            {
                return NewNameBox.TypifiedText;
            }
            set
            {
                NewNameBox.SetTypifiedTextWithColumnNames(value, GetColumnNames());
            }
        }

        private FolderNotFoundOption FolderNotFoundOption
        {
            get
            {
                // The enum value is taken as the combo index, so the items must stay in enum
                // declaration order with values 0, 1, 2 and so on.
                return (FolderNotFoundOption)FolderNotFoundComboBox.SelectedIndex;
            }
            set
            {
                // Setting works the same way in reverse; an enum value with no matching index
                // leaves nothing selected.
                FolderNotFoundComboBox.SelectedIndex = (int)value;
            }
        }

        private FolderConflictOption FolderExistsOption
        {
            get
            {
                // Same index-to-enum rule as the folder-not-found option, here for
                // FolderConflictOption.
                return (FolderConflictOption)FolderConflictComboBox.SelectedIndex;
            }
            set
            {
                FolderConflictComboBox.SelectedIndex = (int)value;
            }
        }
    }
}
