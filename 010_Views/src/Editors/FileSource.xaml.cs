using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    /// <summary>
    /// Provides a UI for users who are pulling files down from the server.
    /// </summary>
    internal sealed partial class FileDownloadWindow : CommandEditorBase
    {
        #region Constructor, Casts and Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDownloadWindow"/> class.
        /// </summary>
        public FileDownloadWindow()
        {
            InitializeComponent();

            // List mode is chosen once, at construction, before any command is loaded into the
            // box.
            this.ServerFileBox.SelectListMode();
        }

        /// <summary>
        /// Gets the user's <see cref="MorphServerCommandDownloadFile"/>.
        /// </summary>
        /// <returns>The command being edited, cast to its download type.</returns>
        public MorphServerCommandDownloadFile GetDownloadCommand()
        {
            // Throws InvalidCastException if the edited command is not a download command.
            return (MorphServerCommandDownloadFile)this.OnCommand();
        }

        #endregion

        #region CommandEditorBase Overrides

        /// <summary>
        /// See base class comments.
        /// </summary>
        /// <param name="initialize">See base class comments.</param>
        public override void LoadFromCommand(bool initialize)
        {
            // The paths are cloned, so editing the boxes does not change the command until
            // ApplyToCommand runs. RecordChanges depends on this to compare the edited values
            // against the originals.
            this.ServerFilePath = this.GetDownloadCommand().ServerFilePath.Clone();
            this.LocalFolderPath = this.GetDownloadCommand().LocalFolderPath.Clone();
            this.FileExistsAction = this.GetDownloadCommand().FileExistsAction;
        }

        /// <summary>
        /// See base class comments.
        /// </summary>
        /// <param name="changes">See base class comments.</param>
        public override void RecordChanges(DifferenceSink changes)
        {
            // A change is recorded only for members that differ, so an unchanged editor records
            // nothing. Call this before ApplyToCommand, because afterwards the two sides are
            // equal.
            if (!this.ServerFilePath.Equals(this.GetDownloadCommand().ServerFilePath))
            {
                changes.AddRemarksModifiedMember(this.GetDownloadCommand(), "ServerFilePath", this.GetDownloadCommand().ServerFilePath,
                    this.ServerFilePath);
            }

            if (!this.LocalFolderPath.Equals(this.GetDownloadCommand().LocalFolderPath))
            {
                changes.AddRemarksModifiedMember(this.GetDownloadCommand(), "LocalFolderPath", this.GetDownloadCommand().LocalFolderPath,
                    this.LocalFolderPath);
            }

            if (this.FileExistsAction != this.GetDownloadCommand().FileExistsAction)
            {
                changes.AddRemarksModifiedMember(this.GetDownloadCommand(), "FileExistsAction", this.GetDownloadCommand().FileExistsAction,
                    this.FileExistsAction);
            }
        }

        /// <summary>
        /// See base class comments.
        /// </summary>
        public override void ApplyToCommand()
        {
            this.GetDownloadCommand().ServerFilePath = this.ServerFilePath;
            this.GetDownloadCommand().LocalFolderPath = this.LocalFolderPath;
            this.GetDownloadCommand().FileExistsAction = this.FileExistsAction;
        }

        /// <summary>
        /// See base class comments.
        /// </summary>
        /// <returns>See base class comments.</returns>
        public override bool IsValid()
        {
            // The server path is checked first; the first failure stops validation, so only one
            // message shows at a time.
            if (!this.ServerFileBox.ValidateInput(ResourceStrings.Get(-272429687)))
            {
                return false;
            }

            if (!this.LocalFolderBox.Validate(ResourceStrings.Get(-272430027)))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Command Properties

        /// <summary>
        /// Gets or sets the metadata about a server file.
        /// </summary>
        /// <value>A typified and template enabled path to the file to download from the server.</value>
        private TypifiedText ServerFilePath
        {
            get
            {
                return this.ServerFileBox.TypifiedText;
            }

            set
            {
                this.ServerFileBox.TypifiedText = value;
            }
        }

        /// <summary>
        /// Gets or sets the metadata about a local folder.
        /// </summary>
        /// <value>A typified and template enabled path to the folder on the system where the server file will be downloaded to.</value>
        private TypifiedPath LocalFolderPath
        {
            get
            {
                return this.LocalFolderBox.TypifiedPath;
            }

            set
            {
                this.LocalFolderBox.TypifiedPath = value;
            }
        }

        /// <summary>
        /// Gets or sets a how-to-proceed value in the event the downloaded file will have the same name as another file
        /// already found in the local folder.
        /// </summary>
        /// <value>A how-to-proceed value when a download file has the same name as a file already existing in a local folder.</value>
        private ServerFileExistsAction FileExistsAction
        {
            get
            {
                // The selected index is read straight as the enum value, so the order of the list
                // items must match the order of the enum values.
                return (ServerFileExistsAction)this.ExistsActionBox.SelectedIndex;
            }

            set
            {
                this.ExistsActionBox.SelectedIndex = (int)value;
            }
        }

        #endregion
    }
}
