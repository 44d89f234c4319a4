/*
 * Edits a server command that deletes a folder: the folder path and the option for what happens
 * when the folder is not found. ShowProperties copies the command's values into the two controls.
 * GetPropertyChanges records only the values that differ, Apply writes both back, and Validate
 * requires a folder path. Browsing for a folder needs SetServerSession to have been given a live
 * connection. That call builds a ServerFileBrowser and enables the browse button; a dead
 * connection disables the button, and the browse callback then returns an empty string.
 */
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for DeleteFolderEditor.xaml
    /// </summary>
    internal sealed partial class DeleteFolderEditor : PropertyEditorBase
    {
        #region Local fields
        /// <summary>
        /// Folder browser for the current connection. It is null until SetServerSession gets a live
        /// connection, and set back to null when it gets one that is not alive.
        /// </summary>
        private ServerFileBrowser sfm;
        #endregion Local fields

        public MorphServerCommandDeleteFolder GetDeleteFolderCommand()
        {
            // The attached command must be a MorphServerCommandDeleteFolder, otherwise this cast
            // throws InvalidCastException.
            return (MorphServerCommandDeleteFolder)GetCommand();
        }

        #region Public methods

        public DeleteFolderEditor()
        {
            InitializeComponent();
            this.folderPathBox.HideLabel();
            this.folderPathBox.ApplyButton(Global.GetImageSource("MagnifyingGlass_16x16"),
                "Browse for Folder",
                this.BrowseForSourceFolderCallback);
            // Fills the combo with the FolderConflictOption values. ODataFolderConflict relies on
            // each item's index equalling its enum's integer value.
            conflictOptionBox.PopulateEnumValues<FolderConflictOption>(null);
        }

        public override void ShowProperties()
        {
            // The box is initialized with a Clone of the command's path, not the command's own
            // instance.
            ODataServerSourceFolder = GetDeleteFolderCommand().ServerFolderPath.Clone();
            ODataFolderConflict = GetDeleteFolderCommand().FolderNotFoundOption;
        }

        private string BrowseForSourceFolderCallback(string connectionType)
        {
            if (sfm != null)
            {
                // Opens the server folder browser with the connection type the button passes in,
                // owned by the hosting window, and returns the path the dialog gives back.
                return FileBrowserDialog.ShowDialog(sfm, connectionType, null, null, null, false, false, false, string.Empty, Window.GetWindow(this));
            }

            // With no live connection, browsing yields an empty string.
            return string.Empty;
        }

        private TypifiedText ODataServerSourceFolder
        {
            get { return folderPathBox.TypifiedText; }
            // Setting goes through Initialize together with the input dataset instead of assigning
            // text directly.
            set { folderPathBox.Initialize(value, GetInputDataset()); }
        }

        private FolderConflictOption ODataFolderConflict
        {
            // The combo index maps straight onto the enum. For example, index 1 reads as the
            // FolderConflictOption whose value is 1.
            get { return (FolderConflictOption)conflictOptionBox.SelectedIndex; }
            set { conflictOptionBox.SelectedIndex = (int)value; }
        }

        public override void GetPropertyChanges(PropertyChangeList changeTracker)
        {
            // Each value is tracked, with old and new value, only when it differs from the
            // command. An untouched editor therefore adds nothing.
            if (!ODataServerSourceFolder.Equals(GetDeleteFolderCommand().ServerFolderPath))
            {
                changeTracker.TrackAdd(GetDeleteFolderCommand(), nameof(MorphServerCommandDeleteFolder.ServerFolderPath), GetDeleteFolderCommand().ServerFolderPath,
                    ODataServerSourceFolder);
            }

            if (ODataFolderConflict != GetDeleteFolderCommand().FolderNotFoundOption)
            {
                changeTracker.TrackAdd(GetDeleteFolderCommand(), nameof(MorphServerCommandDeleteFolder.FolderNotFoundOption), GetDeleteFolderCommand().FolderNotFoundOption,
                    ODataFolderConflict);
            }
        }

        public override void Apply()
        {
            // Apply writes both values without checking them; the required-path check lives in
            // Validate.
            GetDeleteFolderCommand().ServerFolderPath = ODataServerSourceFolder;
            GetDeleteFolderCommand().FolderNotFoundOption = ODataFolderConflict;
        }

        public override bool Validate()
        {
            // Fails when the folder path box is empty.
            if (!folderPathBox.ValidateRequired(StringTable.Get(1113312793), null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tells the host this editor needs a server connection, which it then receives through
        /// SetServerSession.
        /// </summary>
        public override bool RequiresConnection => true;

        /// <summary>
        /// Caches and sets a new server connection to browse folders on.
        /// If the connection is not alive then disables the ability to browse.
        /// </summary>
        /// <param name="serverConnection"></param>
        public override void SetServerSession(IServerConnection serverConnection)
        {
            // On a dead connection the cached browser is dropped and the button disabled, so the
            // callback cannot use a browser for an old connection.
            if (serverConnection.IsAlive)
            {
                sfm = new ServerFileBrowser(serverConnection, true, null);
                this.folderPathBox.EnableButton(true);
            }
            else
            {
                sfm = null;
                this.folderPathBox.EnableButton(false);
            }
        }

        #endregion Public methods
    }
}
