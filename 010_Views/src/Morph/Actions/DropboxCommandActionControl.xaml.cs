using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Morph.DataDrivers.Dropbox;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class DropboxCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Set by Connect; null when no connector is selected or the connection attempt threw.
        /// </summary>
        private Morph.CSContracts.DataConnectors.DropboxDataConnector _dataConnector;
        /// <summary>
        /// Stays null until a connection succeeds, and is reset to null at the start of every
        /// attempt, so a command control never keeps a browser from an earlier connector.
        /// </summary>
        private Morph.DataDrivers.Dropbox.DropboxFileBrowser _fileBrowser;
        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next.
        /// </summary>
        private DropboxCommandControlBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public DropboxCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public DropboxCommandAction CastedAction
        {
            get { return (DropboxCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override async void ShowPropertiesOverride()
        {

            // Runs before ctlDataConnector.Initialize so the selector is given the definition
            // after any automatic choice has been made on it.
            ConnectorSelection.AutoSelectConnector<Morph.CSContracts.DataConnectors.DropboxDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(DropboxDataConnector),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // Show the command control
            if (
                _commandControl == null ||
                CommandType != CastedAction.CommandType)
            {
                // Initializing the combo box here happens while the editor is loading, so
                // cboCommandType_SelectionChanged skips its own reload and LoadCommandControl runs
                // exactly once.
                this.cboCommandType.Initialize(
                    this.CastedAction.CommandType, null);
                this.LoadCommandControl();
            }
            else
            {
                // Same command type as last time: the existing control is refreshed in place
                // rather than rebuilt, which keeps its watcher and grid position.
                _commandControl.ShowProperties();
            }

            // Connect to the storage.
            await Connect();

        }

        /// <summary>
        /// Sets the focus of the control when it is displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        /// <summary>
        /// Get the set of changes to the action's properties.
        /// </summary>
        /// <param name="propertyChanges"></param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {

            // The selector holds a clone of the action's definition, so this comparison reports a
            // change only when the user actually edited it.
            if (!this.DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.DataConnectorDefinition),
                    CastedAction.DataConnectorDefinition,
                    this.DataConnectorDefinition);
            }

            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.CommandType),
                    CastedAction.CommandType,
                    CommandType);
            }

            // Null when the command type matched none of the branches in LoadCommandControl.
            _commandControl?.GetPropertyChanges(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            CastedAction.CommandType = this.CommandType;
            // Unlike GetPropertyChangesOverride, this assumes a command control exists; with an
            // unmatched command type this line throws.
            _commandControl.Apply();
            // Apply must run first so that GetCommand returns the command with the edited values.
            CastedAction.Command = _commandControl.GetCommand();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets availability of controls.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // The message row is collapsed whenever there is no text, so the container is resized
            // afterwards to reclaim or make room for it.
            WpfUtil.SetVisibility(
            !String.IsNullOrEmpty(lblMessage.Text),
            lblMessage);
            Container.Resize();
        }

        /// <summary>
        /// Connects to the storage.
        /// </summary>
        private async Task<bool> Connect()
        {

            try
            {
                // Cleared first so an error from a previous connector does not linger after a new
                // attempt.
                lblMessage.Text = String.Empty;

                _fileBrowser = null;

                _dataConnector = ctlDataConnector
                    .GetDataConnector<DropboxDataConnector>();
                if (_dataConnector == null)
                {
                    // No connector selected is not an error: the message stays empty and the
                    // finally block still hands a null browser to the command control.
                    return false;
                }

                var dataConnector = _dataConnector;
                var fileBrowser = await DropboxFileBrowser.CreateForDropboxActions(
                    dataConnector, Global.FileSessionPool, CancellationToken.None);
                if (!ReferenceEquals(dataConnector, _dataConnector))
                {
                    return false;
                }
                _fileBrowser = fileBrowser;

                return true;
            }
            catch (Exception ex)
            {
                // Both fields are cleared so the command control is never given a browser tied to
                // a connector that failed.
                lblMessage.ShowException(ex, null, String.Empty);
                _fileBrowser = null;
                _dataConnector = null;
                return false;
            }
            finally
            {
                // Runs on every path, success, no connector or exception, so the command control
                // always matches the current connection state. There may be no command control
                // when the command type has no editor.
                _commandControl?.SetFileBrowser(_fileBrowser);
                SetAvailabilityOfControls();
            }

        }

        /// <summary>
        /// Called when the data connector has been changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private async void ctlDataConnector_SelectionChanged(
            object sender,
            EventArgs e)
        {
            // Skipped during loading because ShowPropertiesOverride connects itself once the
            // controls are set up.
            if (!isRefreshing)
            {
                await Connect();
                // Raised after the connection attempt finishes so listeners see the new file
                // browser state.
                this.RaisePropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when the layout of the data connector has been changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void ctlDataConnector_LayoutChanged(
            object sender,
            EventArgs e)
        {
            Container.Resize();
        }

        /// <summary>
        /// Loads the appropriate command control based on the command type.
        /// </summary>
        private void LoadCommandControl()
        {

            // Destroy the existing one, if appropriate
            if (_commandControl != null)
            {
                // Stops the old control raising property changes after it has left the grid.
                _commandControl.StopWatching();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.CommandType == DropboxCommandType.ListFiles)
            {
                _commandControl = new DropboxListFilesControl(
                    this.CastedAction.CommandListFiles);
            }
            else if (this.CommandType == DropboxCommandType.DownloadFile)
            {
                _commandControl = new DropboxDownloadFileEditor(
                    this.CastedAction.CommandDownloadFile);
            }
            else if (this.CommandType == DropboxCommandType.DownloadFiles)
            {
                _commandControl = new DropboxDownloadFilesEditor(
                    this.CastedAction.CommandDownloadFiles);
            }
            else if (this.CommandType == DropboxCommandType.DownloadFolder)
            {
                _commandControl = new DropboxDownloadFolderEditor(
                    this.CastedAction.CommandDownloadFolder);
            }
            else if (this.CommandType == DropboxCommandType.UploadFile)
            {
                _commandControl = new DropboxUploadFilePage(
                    this.CastedAction.CommandUploadFile);
            }
            else if (this.CommandType == DropboxCommandType.UploadFiles)
            {
                _commandControl = new DropboxUploadUserControl(
                    this.CastedAction.CommandUploadFiles);
            }
            else if (this.CommandType == DropboxCommandType.UploadFolder)
            {
                _commandControl = new DropboxCommandUploadFolderControl(
                    this.CastedAction.CommandUploadFolder);
            }
            else if (this.CommandType == DropboxCommandType.DeleteFile)
            {
                _commandControl = new DropboxDeleteFileEditor(
                    this.CastedAction.CommandDeleteFile);
            }
            else if (this.CommandType == DropboxCommandType.DeleteFiles)
            {
                _commandControl = new DeleteFilesEditor2(
                    this.CastedAction.CommandDeleteFiles);
            }
            else if (this.CommandType == DropboxCommandType.ListFolders)
            {
                _commandControl = new DropboxFolderListView(
                    this.CastedAction.CommandListFolders);
            }
            else if (this.CommandType == DropboxCommandType.CreateFolder)
            {
                _commandControl = new DropboxCreateFolderEditor(
                    this.CastedAction.CommandCreateFolder);
            }
            else if (this.CommandType == DropboxCommandType.RenameFolder)
            {
                _commandControl = new DropboxRenameFolderEditor(
                    this.CastedAction.CommandRenameFolder);
            }
            else if (this.CommandType == DropboxCommandType.CopyFolder)
            {
                _commandControl = new DropboxCopyFolderEditor(
                    this.CastedAction.CommandCopyFolder);
            }
            else if (this.CommandType == DropboxCommandType.DeleteFolder)
            {
                _commandControl = new DropboxDeleteFolderEditor(
                    this.CastedAction.CommandDeleteFolder);
            }

            // An unmatched command type leaves _commandControl null, so no control is added.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
            // Properties are shown before the file browser is set and before watching starts, so
            // filling in the initial values does not raise property changes.
            _commandControl.ShowProperties();
            _commandControl.SetFileBrowser(_fileBrowser);
            // Watching starts last, so only edits made after the control is fully set up reach
            // RaisePropertyChanged.
            _commandControl.StartWatching(RaisePropertyChanged);
        }

        /// <summary>
        /// Called when the command type has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboCommandType_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // During loading, ShowPropertiesOverride calls LoadCommandControl directly, so
            // reloading here would build the control twice.
            if (!this.isRefreshing)
            {
                this.LoadCommandControl();
                Container.Resize();
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the data connector definition.
        /// </summary>
        private DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        /// <summary>
        /// The command type.
        /// </summary>
        private DropboxCommandType CommandType
        {
            // Reads the combo box live, so this value can differ from CastedAction.CommandType
            // until Apply runs.
            get { return cboCommandType.SelectedEnumValue<DropboxCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}
