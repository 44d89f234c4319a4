using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;

namespace Views
{
    internal sealed partial class OneDriveCopyFolderEditor : OneDriveControlBase
    {
        public OneDriveCopyFolderEditor(global::Morph.CSContracts.Commands.OneDriveCommandCopyFolder parameter) : base(parameter)
        {
            InitializeComponent();
            FolderPathBox.HideListOption();
            FolderPathBox.ShowInputPicker(
                global::Morph.Global.GetImageSource("FindFiles"),
                "Select remote folder",
                new Func<string, string>(SelectRemoteFolder));
            DestinationPathBox.HideListOption();
            DestinationPathBox.ShowInputPicker(
                global::Morph.Global.GetImageSource("FindFiles"),
                "Select remote folder",
                new Func<string, string>(SelectRemoteFolder));
            // Same index mapping as the options above: CopyFolderExistsOption must match the order
            // of the options that were added, starting at 0.
            CopyExistsComboBox.SetEnumOptionsExcept<CopyFolderExistsOption>(null);
        }

        public new OneDriveCommandCopyFolder GetCommand()
        {
            return (OneDriveCommandCopyFolder)base.GetCommand();
        }

        /// <summary>
        /// Same pattern as the rename editor: clone the paths, copy the option, then refresh the
        /// input mode.
        /// </summary>
        public override void ShowProperties()
        {
            __FolderPath = GetCommand().FolderPath.Clone();
            __DestinationPath = GetCommand().DestinationPath.Clone();
            __CopyFolderExistsOption = GetCommand().CopyFolderExistsOption;
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!__FolderPath.Equals(GetCommand().FolderPath))
            {
                propertyChanges.AddItem(GetCommand(), nameof(OneDriveCommandCopyFolder.FolderPath), GetCommand().FolderPath, __FolderPath);
            }

            if (!__DestinationPath.Equals(GetCommand().DestinationPath))
            {
                propertyChanges.AddItem(GetCommand(), nameof(OneDriveCommandCopyFolder.DestinationPath), GetCommand().DestinationPath, __DestinationPath);
            }

            if (__CopyFolderExistsOption != GetCommand().CopyFolderExistsOption)
            {
                propertyChanges.AddItem(GetCommand(), nameof(OneDriveCommandCopyFolder.CopyFolderExistsOption), GetCommand().CopyFolderExistsOption, __CopyFolderExistsOption);
            }
        }

        public override void Apply()
        {
            GetCommand().FolderPath = __FolderPath;
            GetCommand().DestinationPath = __DestinationPath;
            GetCommand().CopyFolderExistsOption = __CopyFolderExistsOption;
        }

        /// <summary>
        /// Both path boxes switch their input mode here, as both have the remote picker.
        /// </summary>
        public override void OnFileBrowserSet()
        {
            FolderPathBox.SetInputDateMode(HasFileBrowser());
            DestinationPathBox.SetInputDateMode(HasFileBrowser());
        }

        /// <summary>
        /// Both path pickers share this browser callback, so source and destination open the same
        /// remote folder dialog.
        /// </summary>
        private string SelectRemoteFolder(string string_)
        {
            return BrowseForPath(string_, false, false);
        }

        private TypifiedText __FolderPath
        {
            get { return FolderPathBox.TypifiedText; }
            set { FolderPathBox.SetValueWithColumns(value, GetFirstInput()); }
        }

        private TypifiedText __DestinationPath
        {
            get { return DestinationPathBox.TypifiedText; }
            set { DestinationPathBox.SetValueWithColumns(value, GetFirstInput()); }
        }

        private CopyFolderExistsOption __CopyFolderExistsOption
        {
            get { return (CopyFolderExistsOption)(CopyExistsComboBox.SelectedIndex); }
            set { CopyExistsComboBox.SelectedIndex = (int)value; }
        }
    }
}
