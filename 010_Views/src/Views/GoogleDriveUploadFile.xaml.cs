/*
 * A property page for an upload command. ShowProperties copies the command's local path, remote
 * folder and file-exists option into the controls, GetPropertyChanges records each field whose
 * control value differs from the command, and Apply writes all three back. The private value
 * properties at the end map these fields onto the controls.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class GoogleDriveUploadPropertyPage : GoogleDriveCommandEditor
    {
        /// <summary>
        /// Construct the dialog.
        /// </summary>
        public GoogleDriveUploadPropertyPage(Morph.CSContracts.Commands.GoogleDriveCommandUploadFile command)
            : base(command)
        {
            InitializeComponent();


            //  Inject custom controls
            RemoteFolderControl.HideListOption();
            // Replaces the list option with a browse picker that calls ShowFolderDialog.
            RemoteFolderControl.ShowInputPicker(Morph.Global.GetImageSource("browse.png"), "Browse for remote folder", ShowFolderDialog);


            //  Inject standard FileExistsOption enum items
            FileExistsControl.SetEnumOptionsExcept<Morph.CSContracts.FileExistsOption>(null);
        }


        public Morph.CSContracts.Commands.GoogleDriveCommandUploadFile GetUploadCommand()
        {
            return (Morph.CSContracts.Commands.GoogleDriveCommandUploadFile)GetCommand();
        }


        /// <summary>
        /// Puts the command's properties into the window's controls.
        /// </summary>
        public override void ShowProperties()
        {
            // The controls receive Clone() results, not the command's own path objects.
            LocalFilePathValue = GetUploadCommand().LocalFilePath.Clone();
            RemoteFolderPathValue = GetUploadCommand().RemoteFolderPath.Clone();
            FileExistsOptionValue = GetUploadCommand().FileExistsOption;


            // Sets the remote folder control's mode from HasFileBrowser once the values are
            // loaded.
            OnFileBrowserSet();
        }


        /// <summary>
        /// Gets the edited properties from the window's controls.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each change is logged with the command, property name, old value and new value, and
            // only when the values differ.
            if (!LocalFilePathValue.Equals(GetUploadCommand().LocalFilePath))
            {
                propertyChanges.AddItem(GetUploadCommand(), "LocalFilePath", GetUploadCommand().LocalFilePath, LocalFilePathValue);
            }
            if (!RemoteFolderPathValue.Equals(GetUploadCommand().RemoteFolderPath))
            {
                propertyChanges.AddItem(GetUploadCommand(), "RemoteFolderPath", GetUploadCommand().RemoteFolderPath, RemoteFolderPathValue);
            }
            if (FileExistsOptionValue != GetUploadCommand().FileExistsOption)
            {
                propertyChanges.AddItem(GetUploadCommand(), "FileExistsOption", GetUploadCommand().FileExistsOption, FileExistsOptionValue);
            }
        }


        public override void Apply()
        {
            // All three values are written, whether or not they changed.
            GetUploadCommand().LocalFilePath = LocalFilePathValue;
            GetUploadCommand().RemoteFolderPath = RemoteFolderPathValue;
            GetUploadCommand().FileExistsOption = FileExistsOptionValue;
        }


        public override void OnFileBrowserSet()
        {
            RemoteFolderControl.SetInputDateMode(HasFileBrowser());
        }


        private Morph.CSContracts.TypifiedPath LocalFilePathValue
        {
            get
            {
                return FilePathControl.TypifiedPath;
            }
            set
            {
                // Column names come from GetFirstInput and are passed along with the path.
                FilePathControl.SetTypifiedPathWithColumnNames(value, GetFirstInput());
            }
        }


        /// <summary>
        /// The remote folder path.
        /// </summary>
        private Morph.CSContracts.TypifiedText RemoteFolderPathValue
        {
            get
            {
                return RemoteFolderControl.TypifiedText;
            }
            set
            {
                RemoteFolderControl.SetValueWithColumns(value, GetFirstInput());
            }
        }


        private Morph.CSContracts.FileExistsOption FileExistsOptionValue
        {
            get
            {
                // Index and enum value are converted directly, so the option at index n must stand
                // for the enum value n.
                return (Morph.CSContracts.FileExistsOption)FileExistsControl.SelectedIndex;
            }
            set
            {
                FileExistsControl.SelectedIndex = (int)value;
            }
        }
    }
}
