using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Morph.DataDrivers.AzureBlobStorage;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class AzureBlobStorageCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Set by Connect; null when no connector is selected or getting it threw.
        /// </summary>
        private AzureBlobStorageDataConnector _dataConnector;
        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next. Null for a command type without a control.
        /// </summary>
        private BlobCommandEditorBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public AzureBlobStorageCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public AzureBlobStorageCommandAction CastedAction
        {
            get { return (AzureBlobStorageCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            ConnectorSelection.AutoSelectConnector<AzureBlobStorageDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(AzureBlobStorageDataConnector),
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
                    .GetDataConnector<AzureBlobStorageDataConnector>();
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
        /// Gives the command control the file browser of the current connector, or none.
        /// </summary>
        private void SetFileBrowser()
        {
            if (_commandControl == null)
            {
                return;
            }

            AzureBlobStorageDataConnector dataConnector = _dataConnector;
            BlobCommandEditorBase commandControl = _commandControl;
            _commandControl.SetFileBrowser(dataConnector == null
                ? null
                : () => CreateFileBrowser(dataConnector, commandControl.GetCommand()));
        }

        /// <summary>
        /// Creates a file browser over the container the command names: the connector's default
        /// one when the command uses the default container.
        /// </summary>
        private Task<AzureBlobStorageFileBrowser> CreateFileBrowser(
            AzureBlobStorageDataConnector dataConnector,
            AzureBlobStorageCommandBase command)
        {
            string partition = command.UseDefaultContainer
                ? dataConnector.DefaultPartition
                : command.Container.SafeGetTextValue(GetModule().Parameters, GetFirstInput());

            return AzureBlobStorageFileBrowser.CreateForAzureBlobStorageActions(
                dataConnector, Global.FileSessionPool, partition, CancellationToken.None);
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
                _commandControl.StopWatching();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.CommandType == AzureBlobStorageCommandType.ListFiles)
            {
                _commandControl = new AzureBlobListFilesEditor(
                    this.CastedAction.CommandListFiles);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.DownloadFile)
            {
                _commandControl = new DownloadFileView(
                    this.CastedAction.CommandDownloadFile);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.DownloadFiles)
            {
                _commandControl = new AzureBlobDownloadFilesEditor(
                    this.CastedAction.CommandDownloadFiles);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.DownloadFolder)
            {
                _commandControl = new DownloadFolderCommandEditor(
                    this.CastedAction.CommandDownloadFolder);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.UploadFile)
            {
                _commandControl = new AzureBlobUploadEditor(
                    this.CastedAction.CommandUploadFile);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.UploadFiles)
            {
                _commandControl = new AzureBlobUploadEditor2(
                    this.CastedAction.CommandUploadFiles);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.UploadFolder)
            {
                _commandControl = new AzureBlobStorageCommandUploadFolderControl(
                    this.CastedAction.CommandUploadFolder);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.DeleteFile)
            {
                _commandControl = new AzureBlobDeleteFileEditor(
                    this.CastedAction.CommandDeleteFile);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.DeleteFiles)
            {
                _commandControl = new DeleteFilesEditor(
                    this.CastedAction.CommandDeleteFiles);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.CreateFolder)
            {
                _commandControl = new AzureCreateFolderEditor(
                    this.CastedAction.CommandCreateFolder);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.CopyFolder)
            {
                _commandControl = new AzureBlobCopyFolderEditor(
                    this.CastedAction.CommandCopyFolder);
            }
            else if (this.CommandType == AzureBlobStorageCommandType.DeleteFolder)
            {
                _commandControl = new DeleteFolderCommandEditor(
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
        private AzureBlobStorageCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<AzureBlobStorageCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}
