/*
 * Edits the settings of a OneDrive folder-upload command: the local path, the remote path and the
 * folder-exists option. ShowProperties copies these values from the command into the child
 * controls. GetPropertyChanges records each value that now differs from the command as an old/new
 * pair, and Apply writes all three back. The three private properties at the end are the only link
 * between these methods and the controls.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for OneDriveCommandUploadFolderControl.xaml
    /// </summary>
    internal partial class OneDriveCommandUploadFolderControl
    {
        public OneDriveCommandUploadFolderControl(OneDriveCommandUploadFolder command)
            : base(command)
        {
            InitializeComponent();

            // The remote path input hides its list, opens ShowFileBrowserDialog from a picker
            // button, and shows a placeholder explaining the 'x.y' domain/team shorthand.
            ctlRemoteFolderPath.HideListOption();
            ctlRemoteFolderPath.ShowInputPicker(Global.GetImageSource("FolderPath.ico"), "Browse to get remote folder path", ShowFileBrowserDialog);
            ctlRemoteFolderPath.SetInputPlaceholder("Use 'x.y' to refer to Domain x Team y");

            // The UploadFolderExistsOption property casts SelectedIndex straight to this enum, so
            // the options must be listed in the order of the enum's numeric values.
            rsUploadFolderExistsOption.SetEnumOptionsExcept<UploadFolderExistsOption>(null);
        }

        /// <summary>
        /// Fetches and casts the base command on every access; a command of another type would
        /// throw InvalidCastException here.
        /// </summary>
        public OneDriveCommandUploadFolder CastedCommand => (OneDriveCommandUploadFolder)GetCommand();

        public override void ShowProperties()
        {
            // The controls receive clones, and GetPropertyChanges later compares what the controls
            // hold against the command's own values with Equals.
            LocalFolderPath = CastedCommand.LocalFolderPath.Clone();
            RemoteFolderPath = CastedCommand.RemoteFolderPath.Clone();
            UploadFolderExistsOption = CastedCommand.UploadFolderExistsOption;
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Only values that differ are added, each with its property name, old value and new
            // value, so an untouched dialog adds nothing.
            if (!LocalFolderPath.Equals(CastedCommand.LocalFolderPath))
            {
                propertyChanges.AddItem(CastedCommand, "LocalFolderPath", CastedCommand.LocalFolderPath, LocalFolderPath);
            }

            if (!RemoteFolderPath.Equals(CastedCommand.RemoteFolderPath))
            {
                propertyChanges.AddItem(CastedCommand, "RemoteFolderPath", CastedCommand.RemoteFolderPath, RemoteFolderPath);
            }

            if (UploadFolderExistsOption != CastedCommand.UploadFolderExistsOption)
            {
                propertyChanges.AddItem(CastedCommand, "UploadFolderExistsOption", CastedCommand.UploadFolderExistsOption, UploadFolderExistsOption);
            }
        }

        public override void Apply()
        {
            // Assigns all three values whether or not GetPropertyChanges found a difference.
            CastedCommand.LocalFolderPath = LocalFolderPath;
            CastedCommand.RemoteFolderPath = RemoteFolderPath;
            CastedCommand.UploadFolderExistsOption = UploadFolderExistsOption;
        }

        /// <summary>
        /// Callback for the picker set up in the constructor: it receives the current path text and
        /// returns BrowseForPath's result, called with both flags false.
        /// </summary>
        private string ShowFileBrowserDialog(string path)
        {
            return BrowseForPath(path, false, false);
        }

        private TypifiedPath LocalFolderPath
        {
            // The getters read the control directly, so they reflect edits that have not yet been
            // applied.
            get { return ctlLocalFolderPath.TypifiedPath; }
            set { ctlLocalFolderPath.SetTypifiedPathWithColumnNames(value, GetFirstInput()); }
        }

        private TypifiedText RemoteFolderPath
        {
            get { return ctlRemoteFolderPath.TypifiedText; }
            set { ctlRemoteFolderPath.SetValueWithColumns(value, GetFirstInput()); }
        }

        private UploadFolderExistsOption UploadFolderExistsOption
        {
            get { return (UploadFolderExistsOption)rsUploadFolderExistsOption.SelectedIndex; }
            set { rsUploadFolderExistsOption.SelectedIndex = (int)value; }
        }
    }
}
