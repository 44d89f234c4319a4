/*
 * Edits a Google Drive command action: the user picks a data connector and a command type, and the
 * control hosts a separate editor for the chosen type's command. ShowPropertiesOverride fills the
 * connector selector and the type combo, builds or refreshes the editor, then connects
 * asynchronously to build a file browser that is handed to the editor. GetPropertyChangesOverride
 * records each on-screen value that differs from the action and lets the editor add its own; Apply
 * writes the values back. The three fields are shared by these paths, and each connect attempt
 * first resets the browser, which stays null on failure.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Controls;
using Morph.Commands;
using Morph.DataConnectors;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for GoogleDriveCommandTransformationControl.xaml
    /// </summary>
    internal partial class GoogleDriveCommandActionControl
    {
        #region Fields

        /// <summary>
        /// Connector read from the selector by the latest Connect; null when the browser for it
        /// failed to open. Connect compares it after awaiting to tell whether its result is still
        /// current.
        /// </summary>
        private GoogleDriveDataConnector _dataConnector;
        /// <summary>
        /// Browser built for _dataConnector; reset to null at the start of each connect attempt and
        /// set only when that attempt succeeds and is still current.
        /// </summary>
        private GoogleDriveFileBrowser _fileBrowser;
        /// <summary>
        /// Editor for the selected command type, hosted in the grid; null when LoadCommandControl
        /// has no branch for the type.
        /// </summary>
        private GoogleDriveCommandEditor _commandControl;

        #endregion 

        #region Construction

        public GoogleDriveCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion 

        #region Properties

        /// <summary>
        /// The base Action cast to the Drive command action; the cast throws if the control holds
        /// any other action type.
        /// </summary>
        public GoogleDriveCommandAction CastedAction
        {
            get
            {
                return (GoogleDriveCommandAction)Action;
            }
        }
        #endregion

        #region Methods

        public override async void ShowPropertiesOverride()
        {
            ConnectorSelection.AutoSelectConnector<GoogleDriveDataConnector>(CastedAction.DataConnectorDefinition, false);

            // we need to de-register and re-register the selection changed because we can set the 
            // shared data connector and trigger an event within this control
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            // Apply later writes a clone of the selector's definition back, and
            // GetPropertyChangesOverride compares the two, so the action's own definition stays
            // unchanged until then.
            ctlDataConnector.Initialize(ResourceStrings.Lookup(1419704370), GetProject(), CastedAction.DataConnectorDefinition.Clone());
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;

            cboCommandType.SelectionChanged -= cboCommandType_SelectionChanged;
            // CommandType still reads the combo's previous selection here: on the first show the
            // editor is null and gets built; on a later show with the same type the existing
            // editor only re-reads its command.
            if (_commandControl == null || CommandType != CastedAction.CommandType)
            {
                // The handler is detached, so setting the combo here does not run
                // LoadCommandControl a second time through the event.
                cboCommandType.Initialize<GoogleDriveCommandType>(CastedAction.CommandType);
                LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }
            cboCommandType.SelectionChanged += cboCommandType_SelectionChanged;

            // Connect runs after the editor exists, so its finally block can hand the new browser
            // to that editor.
            await Connect();
            Container?.Resize();
        }

        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        /// <summary>
        /// Each difference is recorded with the action's value as old and the on-screen value as
        /// new; the editor's changes come last.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(ResourceStrings.Lookup(1419661836), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(nameof(CastedAction.CommandType), CastedAction.CommandType, CommandType);
            }
            
            // Null when the command type has no editor.
            _commandControl?.GetPropertyChanges(propertyChanges);

        }

        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.CommandType = CommandType;
            // The editor writes its fields into the command before the full command is read back;
            // a command type without an editor keeps the command the type selects.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }
        
        /// <summary>
        /// Only the connector selection is checked here; the command editor's fields are not
        /// validated by this method.
        /// </summary>
        public override bool Validate()
        {
            if (!ctlDataConnector.ValidateRequired(null))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns true only when a browser was created and the connector it was built for is still
        /// the current one after the await.
        /// </summary>
        private async Task<bool> Connect()
        {
            // The message and the browser are cleared first, so an error or a stale browser from
            // the previous attempt does not survive this one.
            lblConnectorMessage.Text = string.Empty;
            _fileBrowser = null;

            _dataConnector = ctlDataConnector.GetDataConnector<GoogleDriveDataConnector>();
            if(_dataConnector == null)
            {
                return false;
            }
            try
            {
                // No drive name: the browser opens the connector's default partition.
                var dataConnector = _dataConnector;
                var fileBrowser = await GoogleDriveFileBrowser.CreateForGoogleDriveActions(dataConnector, null, true, CancellationToken.None);
                // If the selection changed during the await, a newer Connect has replaced
                // _dataConnector; for example, picking A then B, with A finishing last, discards
                // A's browser instead of overwriting B's.
                if (!ReferenceEquals(dataConnector, _dataConnector))
                {
                    return false;
                }
                _fileBrowser = fileBrowser;
                return true;
            }
            catch(Exception exc)
            {
                // The error goes to the label, and clearing both fields leaves no connector paired
                // with a browser that failed to open.
                lblConnectorMessage.ShowError(exc, null, string.Empty);
                _fileBrowser = null;
                _dataConnector = null;
                return false;
            }
            finally
            {
                // Runs on every path except the early return for no connector, so the editor shows
                // pickers for a live browser or drops them for null; a command type without an
                // editor has none to tell.
                _commandControl?.SetFileBrowser(_fileBrowser);
                SetAvailabilityOfControls();
            }

        }
        #endregion

        #region Events
        /// <summary>
        /// RaisePropertyChanged is raised after the connect attempt, whether it succeeds or fails.
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // The change is raised only after the attempt ends, so listeners see the browser state
            // that belongs to the new connector.
            await Connect();
            RaisePropertyChanged(EventArgs.Empty);
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // The null-conditional keeps a missing exception from throwing; the label then shows
            // only the prefix.
            lblConnectorMessage.Text = "Error loading shared data connectors:" + e.GetException()?.Message;
            SetAvailabilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            Container?.Resize();
        }

        private void SetAvailabilityOfControls()
        {
            // The label is visible only while it has text, so the clearing in Connect hides it
            // again.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Text), lblConnectorMessage);
            Container?.Resize();
        }

        /// <summary>
        /// Replaces the hosted editor with one for the combo's current type, each bound to the
        /// action's command object for that type.
        /// </summary>
        private void LoadCommandControl()
        {
            //unshow existing command control before showing new
            if(_commandControl != null)
            {
                // Watching stops before removal, so the discarded editor no longer raises property
                // changes for this control.
                _commandControl.StopWatchingContent();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }
            // A command type with no branch here leaves _commandControl null.
            if (CommandType == GoogleDriveCommandType.ListFiles)
            {
                _commandControl = new GoogleDriveListFilesEditor(CastedAction.CommandListFiles);
            }
            else if (CommandType == GoogleDriveCommandType.ListFolders)
            {
                _commandControl = new GoogleDriveFolderPage(CastedAction.CommandListFolders);
            }
            else if (CommandType == GoogleDriveCommandType.DownloadFile)
            {
                _commandControl = new GoogleDriveDownloadFilePage(CastedAction.CommandDownloadFile);
            }
            else if (CommandType == GoogleDriveCommandType.DownloadFiles)
            {
                _commandControl = new GoogleDriveDownloadFilesEditor(CastedAction.CommandDownloadFiles);
            }
            else if (CommandType == GoogleDriveCommandType.DownloadFolder)
            {
                _commandControl = new GoogleDriveDownloadEditor(CastedAction.CommandDownloadFolder);
            }
            else if (CommandType == GoogleDriveCommandType.UploadFile)
            {
                _commandControl = new GoogleDriveUploadPropertyPage(CastedAction.CommandUploadFile);
            }
            else if (CommandType == GoogleDriveCommandType.UploadFiles)
            {
                _commandControl = new GoogleDriveUploadFilesEditor(CastedAction.CommandUploadFiles);
            }
            else if (CommandType == GoogleDriveCommandType.UploadFolder)
            {
                _commandControl = new GoogleDriveCommandUploadFolderControl(CastedAction.CommandUploadFolder);
            }
            else if (CommandType == GoogleDriveCommandType.DeleteFile)
            {
                _commandControl = new GoogleDriveDeleteFileEditor(CastedAction.CommandDeleteFile);
            }
            else if (CommandType == GoogleDriveCommandType.DeleteFiles)
            {
                _commandControl = new GoogleDriveDeleteFilesEditor(CastedAction.CommandDeleteFiles);
            }
            else if (CommandType == GoogleDriveCommandType.CreateFolder)
            {
                _commandControl = new GoogleDriveCommandCreateFolderControl(CastedAction.CommandCreateFolder);
            }
            else if (CommandType == GoogleDriveCommandType.RenameFolder)
            {
                _commandControl = new GoogleDriveRenameFolderEditor(CastedAction.CommandRenameFolder);
            }
            else if (CommandType == GoogleDriveCommandType.CopyFolder)
            {
                _commandControl = new GoogleDriveCopyFolderEditor(CastedAction.CommandCopyFolder);
            }
            else if (CommandType == GoogleDriveCommandType.DeleteFolder)
            {
                _commandControl = new GoogleDriveDeleteFolderEditor(CastedAction.CommandDeleteFolder);
            }
            if (_commandControl == null)
            {
                return;
            }
            // The editor occupies row 0, spanning columns 3 and 4 of this control's grid.
            WpfUtil.AddToGrid(_commandControl, this.grid, row: 0, column: 3, columnSpan: 2);
            // The container is set before the editor is filled, so its path boxes have their
            // project context.
            _commandControl.SetActionContainer(Container);
            _commandControl.ShowProperties();
            // _fileBrowser is null while no connect has succeeded; a later Connect passes the new
            // browser in its finally block.
            _commandControl.SetFileBrowser(_fileBrowser);
            // The watcher is attached after loading, so filling the editor from the command does
            // not count as a user change.
            _commandControl.StartWatchingContent(RaisePropertyChanged);

        }

        /// <summary>
        /// Switching type discards the current editor and its unapplied edits; the resize fits the
        /// new editor's size.
        /// </summary>
        private void cboCommandType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadCommandControl();
            Container?.Resize();
        }


        /// <summary>
        /// The selector's current definition, compared against the action's and cloned on Apply.
        /// </summary>
        private DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return ctlDataConnector.DataConnectorDefinition;
            }
        }

        /// <summary>
        /// Setting SelectedValue while the selection handler is attached reloads the editor through
        /// cboCommandType_SelectionChanged.
        /// </summary>
        public GoogleDriveCommandType CommandType
        {
            get
            {
                return cboCommandType.SelectedEnumValue<GoogleDriveCommandType>();
            }
            set
            {
                cboCommandType.SelectedValue = value;
            }
        }
        #endregion
    }
}
