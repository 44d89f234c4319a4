/*
 * A property editor for a command that downloads a server file to a local folder. ShowProperties
 * loads the command's server path, local folder and file-exists option into the form.
 * GetPropertyChanges records each value that differs as an old/new pair, and Apply writes all
 * three back. ShowProperties must run first so the form holds the command's values before it is
 * compared or applied. Browsing for the server path works only after SetServerSession has received
 * a live connection. Without one, the selector is disabled and the browse callback returns an
 * empty string.
 */
using System;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;

namespace Views
{
    /// <summary>
    /// Interaction logic for DownloadFileCommandPropertiesControl.xaml
    /// </summary>
    internal sealed partial class DownloadFileCommandPropertiesControl : PropertyEditorBase
    {
        #region Public properties

        /// <summary>
        /// Null whenever there is no live connection; SelectServerPath checks it before opening the
        /// browser.
        /// </summary>
        private ServerBrowserSession serverSession = null;

        /// <summary>
        /// The current command
        /// </summary>
        public MorphServerCommandDownloadFile GetDownloadCommand()
        {
            // Throws InvalidCastException if the editor was given a command of another type.
            return (MorphServerCommandDownloadFile)GetCommand();
        }

        /// <summary>
        /// Tells the base editor that this editor needs a server connection.
        /// </summary>
        public override bool RequiresConnection => true;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadFileCommandPropertiesControl() : base()
        {
            InitializeComponent();
            this.serverPath.Initialize();
            // Registers SelectServerPath as the callback the path box calls when the user chooses
            // to browse for a file.
            this.serverPath.SetServerPathSelector(Global.GetImageSource(ResourceStrings.GetString(-1197610849)), "File on server", SelectServerPath);
            // Fills the option list from the enum; the FileExistsOption property below maps list
            // positions directly to enum values.
            this.fileExistsOption.AddItems<FileExistsOption>();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Show properties of current command
        /// </summary>
        public override void ShowProperties()
        {
            // The paths are cloned before being handed to the setters, which also supply the
            // current data connection's column names.
            this.ServerFilePath = GetDownloadCommand().ServerFilePath.Clone();
            this.LocalFolderPath = GetDownloadCommand().LocalFolderPath.Clone();
            this.FileExistsOption = GetDownloadCommand().FileExistsOption;
        }

        /// <summary>
        /// Get changes between current command and form
        /// </summary>
        /// <param name="changes"></param>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Paths are compared with Equals and the enum with !=. Each difference is recorded
            // with the command, the property name, the old value and the new value.
            if (!this.ServerFilePath.Equals(GetDownloadCommand().ServerFilePath))
                changes.AddItem(GetDownloadCommand(), nameof(MorphServerCommandDownloadFile.ServerFilePath), GetDownloadCommand().ServerFilePath, this.ServerFilePath);
            if (!this.LocalFolderPath.Equals(GetDownloadCommand().LocalFolderPath))
                changes.AddItem(GetDownloadCommand(), nameof(MorphServerCommandDownloadFile.LocalFolderPath), GetDownloadCommand().LocalFolderPath, this.LocalFolderPath);
            if (this.FileExistsOption != GetDownloadCommand().FileExistsOption)
                changes.AddItem(GetDownloadCommand(), nameof(MorphServerCommandDownloadFile.FileExistsOption), GetDownloadCommand().FileExistsOption, this.FileExistsOption);
        }

        /// <summary>
        /// Apply changes to command
        /// </summary>
        public override void Apply()
        {
            // No comparison is made here: all three values are written on every Apply, changed or
            // not.
            GetDownloadCommand().ServerFilePath = this.ServerFilePath;
            GetDownloadCommand().LocalFolderPath = this.LocalFolderPath;
            GetDownloadCommand().FileExistsOption = this.FileExistsOption;
        }

        public override void SetServerSession(IServerConnection connection)
        {
            // A connection that exists but is not alive is handled the same as null.
            if (connection != null && connection.IsAlive)
            {
                this.serverSession = new ServerBrowserSession(connection, true, null);
                serverPath.SetSelectorEnabled(true);
            }
            else
            {
                this.serverSession = null;
                serverPath.SetSelectorEnabled(false);
            }
        }

        #endregion

        #region Methods

        private string SelectServerPath(string currentPath)
        {
            if (serverSession != null)
            {
                // The dialog's result becomes the new path text for the server path box.
                var typifiedText = FileBrowserDialog.ShowDialog(serverSession, currentPath, showAddToSettingsOption: false, showButtonInputPath: true, window: Window.GetWindow(this));
                return typifiedText;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Get the server file path
        /// </summary>
        private TypifiedText ServerFilePath
        {
            get { return serverPath.TypifiedText; }
            // The setter passes the data connection's column names along with the value.
            set { serverPath.SetTypifiedTextWithColumnNames(value, GetDataConnectionColumnNames()); }
        }

        private TypifiedPath LocalFolderPath
        {
            get { return this.localFolderPath.TypifiedPath; }
            set { localFolderPath.SetTypfiedPathWithColumnNames(value, GetDataConnectionColumnNames()); }
        }

        private FileExistsOption FileExistsOption
        {
            // The selected index is cast straight to the enum, so list position 1 becomes the enum
            // value whose integer is 1. The list order must therefore match the enum's values.
            get { return (FileExistsOption)fileExistsOption.SelectedIndex; ; }
            set { fileExistsOption.SelectedIndex = (int)value; }
        }

        #endregion
    }
}
