using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class OneDriveCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Set by Connect; null when no connector is selected or getting it threw.
        /// </summary>
        private OneDriveDataConnector _dataConnector;
        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next. Null for a command type without a control.
        /// </summary>
        private OneDriveControlBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public OneDriveCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public OneDriveCommandAction CastedAction
        {
            get { return (OneDriveCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            ConnectorSelection.AutoSelectConnector<OneDriveDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(OneDriveDataConnector),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // Show the command control
            if (
                _commandControl == null ||
                CommandType != CastedAction.CommandType)
            {
                this.cboCommandType.Initialize(
                    this.CastedAction.CommandType, null);
                this.LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }

            // Get the connector the file browser of the command control opens.
            Connect();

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
            // A command type without a command control keeps the command the type selects.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets availability of controls.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(
            !String.IsNullOrEmpty(lblMessage.Text),
            lblMessage);
            Container.Resize();
        }

        /// <summary>
        /// Gets the connector of the selected data connector and hands the command control a
        /// file browser over it.
        /// </summary>
        private bool Connect()
        {

            try
            {
                lblMessage.Text = String.Empty;

                _dataConnector = ctlDataConnector
                    .GetDataConnector<OneDriveDataConnector>();
                return _dataConnector != null;
            }
            catch (Exception ex)
            {
                lblMessage.ShowException(ex, null, String.Empty);
                _dataConnector = null;
                return false;
            }
            finally
            {
                SetFileBrowser();
                SetAvailabilityOfControls();
            }

        }

        /// <summary>
        /// Gives the command control a file browser over the current connector, or none.
        /// </summary>
        private void SetFileBrowser()
        {
            _commandControl?.SetFileBrowser(_dataConnector == null
                ? null
                : new OneDriveFileBrowser(_dataConnector, Global.FileSessionPool));
        }

        /// <summary>
        /// Called when the data connector has been changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void ctlDataConnector_SelectionChanged(
            object sender,
            EventArgs e)
        {
            if (!isRefreshing)
            {
                Connect();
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
                _commandControl.EndProgress();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.CommandType == OneDriveCommandType.ListFiles)
            {
                _commandControl = new OneDriveListFilesControl(
                    this.CastedAction.CommandListFiles);
            }
            else if (this.CommandType == OneDriveCommandType.ListFolders)
            {
                _commandControl = new OneDriveFolderEditor(
                    this.CastedAction.CommandListFolders);
            }
            else if (this.CommandType == OneDriveCommandType.DownloadFile)
            {
                _commandControl = new OneDriveDownloadFileEditor(
                    this.CastedAction.CommandDownloadFile);
            }
            else if (this.CommandType == OneDriveCommandType.DownloadFiles)
            {
                _commandControl = new OneDriveDownloadFilesEditor(
                    this.CastedAction.CommandDownloadFiles);
            }
            else if (this.CommandType == OneDriveCommandType.DownloadFolder)
            {
                _commandControl = new OneDriveDownloadFolderDialog(
                    this.CastedAction.CommandDownloadFolder);
            }
            else if (this.CommandType == OneDriveCommandType.UploadFile)
            {
                _commandControl = new OneDriveUploadPropertiesPage(
                    this.CastedAction.CommandUploadFile);
            }
            else if (this.CommandType == OneDriveCommandType.UploadFiles)
            {
                _commandControl = new OneDriveUploadFilesEditor(
                    this.CastedAction.CommandUploadFiles);
            }
            else if (this.CommandType == OneDriveCommandType.UploadFolder)
            {
                _commandControl = new OneDriveCommandUploadFolderControl(
                    this.CastedAction.CommandUploadFolder);
            }
            else if (this.CommandType == OneDriveCommandType.DeleteFile)
            {
                _commandControl = new OneDriveDeleteFilePage(
                    this.CastedAction.CommandDeleteFile);
            }
            else if (this.CommandType == OneDriveCommandType.DeleteFiles)
            {
                _commandControl = new OneDriveDeleteFilesEditor(
                    this.CastedAction.CommandDeleteFiles);
            }
            else if (this.CommandType == OneDriveCommandType.CreateFolder)
            {
                _commandControl = new OneDriveCreateFolderDialog(
                    this.CastedAction.CommandCreateFolder);
            }
            else if (this.CommandType == OneDriveCommandType.RenameFolder)
            {
                _commandControl = new OneDriveRenameFolderPage(
                    this.CastedAction.CommandRenameFolder);
            }
            else if (this.CommandType == OneDriveCommandType.CopyFolder)
            {
                _commandControl = new OneDriveCopyFolderEditor(
                    this.CastedAction.CommandCopyFolder);
            }
            else if (this.CommandType == OneDriveCommandType.DeleteFolder)
            {
                _commandControl = new OneDriveDeleteFolderEditor(
                    this.CastedAction.CommandDeleteFolder);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
            _commandControl.SetActionContainer(Container);
            _commandControl.ShowProperties();
            SetFileBrowser();
            _commandControl.BeginProgress(RaisePropertyChanged);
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
        private OneDriveCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<OneDriveCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}
