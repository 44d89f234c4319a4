/*
 * Edits a Google Drive folder-upload command in WPF controls: local folder path, remote folder
 * path and what to do if the folder already exists. The constructor passes the command to the
 * editor base, and CastedCommand fetches it again through GetCommand. ShowProperties loads cloned
 * values into the controls and then calls OnFileBrowserSet. GetPropertyChanges reports the
 * differences without touching the command, and Apply writes every value back. Column names for
 * both paths come from GetFirstInput.
 */
using System.Windows;
using System.Windows.Controls;
using Serilog;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;

namespace Morph.Commands
{
    /// <summary>
    /// A control for the Google Drive Command UploadFolder
    /// </summary>
    internal partial class GoogleDriveCommandUploadFolderControl : GoogleDriveCommandEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandUploadFolderControl"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public GoogleDriveCommandUploadFolderControl(GoogleDriveCommandUploadFolder command)
            : base(command)
        {
            InitializeComponent();
            ctlRemoteFolderPath.HideListOption();
            // Unlike an async picker, this one calls ShowFileBrowserDialog synchronously with the
            // current text and takes its returned string.
            ctlRemoteFolderPath.ShowInputPicker(Global.GetImageSource("Media/p.png"), "Click to open Windows File Browser", ShowFileBrowserDialog);
            // "/upload" is only placeholder text shown while the field is empty.
            ctlRemoteFolderPath.SetInputPlaceholder("/upload");
            rsUploadFolderExistsOption.SetEnumOptionsExcept<UploadFolderExistsOption>(null);
        }

        #region ICommandControl Members

        /// <summary>
        /// Gets the casted command.
        /// </summary>
        /// <value>The casted command.</value>
        public GoogleDriveCommandUploadFolder CastedCommand => (GoogleDriveCommandUploadFolder)GetCommand();

        /// <summary>
        /// Sets the properties on the control.
        /// </summary>
        public override void ShowProperties()
        {
            LocalFolderPath = CastedCommand.LocalFolderPath.Clone();
            RemoteFolderPath = CastedCommand.RemoteFolderPath.Clone();
            UploadFolderExistsOption = CastedCommand.UploadFolderExistsOption;
            // This runs after all three values are loaded, so it sees the new state rather than
            // the old one.
            OnFileBrowserSet();
        }

        /// <summary>
        /// Get the property changes in this control. The command is NOT updated.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!LocalFolderPath.Equals(CastedCommand.LocalFolderPath))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.LocalFolderPath), CastedCommand.LocalFolderPath, LocalFolderPath);
            }

            if (!RemoteFolderPath.Equals(CastedCommand.RemoteFolderPath))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.RemoteFolderPath), CastedCommand.RemoteFolderPath, RemoteFolderPath);
            }

            // The enum values are compared directly, since the UploadFolderExistsOption property
            // already maps the selected index to the enum.
            if(UploadFolderExistsOption!= CastedCommand.UploadFolderExistsOption)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.UploadFolderExistsOption), CastedCommand.UploadFolderExistsOption, UploadFolderExistsOption);
            }
        }

        /// <summary>
        /// Applies the property changes to the command.
        /// </summary>
        public override void Apply()
        {
            // Unlike GetPropertyChanges, this assigns every property unconditionally.
            CastedCommand.LocalFolderPath = LocalFolderPath;
            CastedCommand.RemoteFolderPath = RemoteFolderPath;
            CastedCommand.UploadFolderExistsOption = UploadFolderExistsOption;
        }

        /// <summary>
        /// Adapts ShowFileDialog to the picker's one-string callback by fixing both flags to false.
        /// </summary>
        private string ShowFileBrowserDialog(string path) => ShowFileDialog(path, false, false);

        #endregion

        #region properties

        private TypifiedPath LocalFolderPath
        {
            get => ctlLocalFolderPath.TypifiedPath;
            set => ctlLocalFolderPath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
        }

        private TypifiedText RemoteFolderPath
        {
            get => ctlRemoteFolderPath.TypifiedText;
            set => ctlRemoteFolderPath.SetValueWithColumns(value, GetFirstInput());
        }

        private UploadFolderExistsOption UploadFolderExistsOption
        {
            // The index-to-enum cast relies on the radio set listing UploadFolderExistsOption
            // values in their numeric order, with index 0 mapping to the value 0.
            get => (UploadFolderExistsOption)rsUploadFolderExistsOption.SelectedIndex;
            set => rsUploadFolderExistsOption.SelectedIndex = (int)value;
        }

        #endregion
    }
}
