using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

#pragma warning disable CS0067
#pragma warning disable IDISP001
#pragma warning disable IDISP004
#pragma warning disable IDISP005

namespace Views
{
    internal sealed partial class GoogleDriveRenameFolderEditor : GoogleDriveCommandEditor
    {
        public GoogleDriveRenameFolderEditor(global::Morph.CSContracts.Commands.GoogleDriveCommandRenameFolder parameter) : base(parameter)
        {
            InitializeComponent();
            FolderPathBox.HideListOption();
            FolderPathBox.ShowInputPicker(
                global::Morph.Global.GetImageSource("FindFiles"),
                "Select remote folder",
                new Func<string, string>(ShowFolderDialog));
            NewNameBox.HideListOption();
            FolderNotFoundOptionBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
            FolderExistsOptionBox.SetEnumOptionsExcept<FolderConflictOption>(null);
        }

        public new GoogleDriveCommandRenameFolder GetCommand()
        {
            return (GoogleDriveCommandRenameFolder)base.GetCommand();
        }

        /// <summary>
        /// Copies the command's values into the controls. The paths are cloned, so edits stay apart
        /// from the command until Apply. The input mode is refreshed last, after the path box holds
        /// its value.
        /// </summary>
        public override void ShowProperties()
        {
            // FolderPath and NewName are read through Clone, while the two enum options are plain
            // values copied by assignment.
            __FolderPath = GetCommand().FolderPath.Clone();
            __NewName = GetCommand().NewName.Clone();
            __FolderNotFoundOption = GetCommand().FolderNotFoundOption;
            __FolderExistsOption = GetCommand().FolderExistsOption;
            OnFileBrowserSet();
        }

        /// <summary>
        /// Records only the properties whose edited value differs from the command. Each entry
        /// holds the command, the property name, the old value and the new value, in that order.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!__FolderPath.Equals(GetCommand().FolderPath))
            {
                propertyChanges.AddItem(GetCommand(), nameof(GoogleDriveCommandRenameFolder.FolderPath), GetCommand().FolderPath, __FolderPath);
            }

            if (!__NewName.Equals(GetCommand().NewName))
            {
                propertyChanges.AddItem(GetCommand(), nameof(GoogleDriveCommandRenameFolder.NewName), GetCommand().NewName, __NewName);
            }

            if (__FolderNotFoundOption != GetCommand().FolderNotFoundOption)
            {
                propertyChanges.AddItem(GetCommand(), nameof(GoogleDriveCommandRenameFolder.FolderNotFoundOption), GetCommand().FolderNotFoundOption, __FolderNotFoundOption);
            }

            if (__FolderExistsOption != GetCommand().FolderExistsOption)
            {
                propertyChanges.AddItem(GetCommand(), nameof(GoogleDriveCommandRenameFolder.FolderExistsOption), GetCommand().FolderExistsOption, __FolderExistsOption);
            }
        }

        /// <summary>
        /// Writes every edited value to the command, whether or not it changed. GetPropertyChanges
        /// is what separates the changed ones.
        /// </summary>
        public override void Apply()
        {
            GetCommand().FolderPath = __FolderPath;
            GetCommand().NewName = __NewName;
            GetCommand().FolderNotFoundOption = __FolderNotFoundOption;
            GetCommand().FolderExistsOption = __FolderExistsOption;
        }

        public override void OnFileBrowserSet()
        {
            FolderPathBox.SetInputDateMode(HasFileBrowser());
        }

        /// <summary>
        /// The setter passes GetFirstInput(), so the box can offer the first input's columns next
        /// to the typed text.
        /// </summary>
        private TypifiedText __FolderPath
        {
            get { return FolderPathBox.TypifiedText; }
            set { FolderPathBox.SetValueWithColumns(value, GetFirstInput()); }
        }

        private TypifiedText __NewName
        {
            get { return NewNameBox.TypifiedText; }
            set { NewNameBox.SetValueWithColumns(value, GetFirstInput()); }
        }

        /// <summary>
        /// The enum is cast straight to and from SelectedIndex. This works only while the options
        /// added by SetEnumOptionsExcept&lt;FolderNotFoundOption&gt;(null) keep the enum's
        /// declaration order, with values starting at 0 and running without gaps. For example, the
        /// value 2 selects the third option.
        /// </summary>
        private FolderNotFoundOption __FolderNotFoundOption
        {
            get { return (FolderNotFoundOption)(FolderNotFoundOptionBox.SelectedIndex); }
            set { FolderNotFoundOptionBox.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Same index mapping as the option above, here for FolderConflictOption.
        /// </summary>
        private FolderConflictOption __FolderExistsOption
        {
            get { return (FolderConflictOption)(FolderExistsOptionBox.SelectedIndex); }
            set { FolderExistsOptionBox.SelectedIndex = (int)value; }
        }
    }

}
