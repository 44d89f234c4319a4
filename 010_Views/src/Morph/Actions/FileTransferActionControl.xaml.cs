using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class FileTransferActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Set by Connect; null when no connector is selected or resolving it threw.
        /// </summary>
        private SshDataConnector _dataConnector;
        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next.
        /// </summary>
        private FileTransferPanelBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public FileTransferActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public FileTransferAction CastedAction
        {
            get { return (FileTransferAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            ConnectorSelection.AutoSelectConnector<SshDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(SshDataConnector),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // Show the command control: the protocol and the command type together pick it.
            if (
                _commandControl == null ||
                Protocol != CastedAction.Protocol ||
                CommandType != CastedAction.CommandType)
            {
                this.cboProtocol.Initialize(
                    this.CastedAction.Protocol, null);
                this.cboCommandType.Initialize(
                    this.CastedAction.CommandType, null);
                this.LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }

            // Hand the selected connector to the command control.
            Connect();

        }

        /// <summary>
        /// Sets the focus of the control when it is displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            cboProtocol.Focus();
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

            if (Protocol != CastedAction.Protocol)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.Protocol),
                    CastedAction.Protocol,
                    Protocol);
            }

            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.CommandType),
                    CastedAction.CommandType,
                    CommandType);
            }

            // Null when the protocol and command type matched none of the branches in LoadCommandControl.
            _commandControl?.GetPropertyChanges(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            CastedAction.Protocol = this.Protocol;
            CastedAction.CommandType = this.CommandType;
            // A pair without a command control keeps the command the pair selects.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetTransferCommand();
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
        /// Resolves the selected connector and hands it to the command control.
        /// </summary>
        private void Connect()
        {

            try
            {
                lblMessage.Text = String.Empty;

                _dataConnector = ctlDataConnector
                    .GetDataConnector<SshDataConnector>();
            }
            catch (Exception ex)
            {
                lblMessage.ShowException(ex, null, String.Empty);
                _dataConnector = null;
            }
            finally
            {
                // Null when the protocol and command type matched none of the branches.
                _commandControl?.SetDataConnector(_dataConnector);
                SetAvailabilityOfControls();
            }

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
        /// Loads the appropriate command control based on the protocol and the command type.
        /// </summary>
        private void LoadCommandControl()
        {

            // Destroy the existing one, if appropriate
            if (_commandControl != null)
            {
                _commandControl.StopWatchingContent();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.Protocol == FileTransferProtocol.Sftp)
            {
                if (this.CommandType == FileTransferCommandType.Download)
                {
                    _commandControl = new FileTransferCommandSftpDownloadControl();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpDownload);
                }
                else if (this.CommandType == FileTransferCommandType.Upload)
                {
                    _commandControl = new FileTransferCommandSftpUploadControl();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpUpload);
                }
                else if (this.CommandType == FileTransferCommandType.ListFiles)
                {
                    _commandControl = new SftpListFilesEditor();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpListFiles);
                }
                else if (this.CommandType == FileTransferCommandType.ListFolders)
                {
                    _commandControl = new SftpFolderPropertiesDialog();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpListFolders);
                }
                else if (this.CommandType == FileTransferCommandType.DeleteFile)
                {
                    _commandControl = new DeleteSftpFileEditor();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpDeleteFile);
                }
                else if (this.CommandType == FileTransferCommandType.CreateFolder)
                {
                    _commandControl = new SftpCreateFolderPage();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpCreateFolder);
                }
                else if (this.CommandType == FileTransferCommandType.RenameFolder)
                {
                    _commandControl = new SftpRenameFolderDialog();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpRenameFolder);
                }
                else if (this.CommandType == FileTransferCommandType.DeleteFolder)
                {
                    _commandControl = new SftpDeleteFolderPanel();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandSftpDeleteFolder);
                }
            }
            else if (this.Protocol == FileTransferProtocol.Scp)
            {
                if (this.CommandType == FileTransferCommandType.Download)
                {
                    _commandControl = new ScpDownloadEditor();
                    _commandControl.SetTransferCommand(this.CastedAction.CommandScpDownload);
                }
            }

            // Null when the protocol and command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 4, 2, 1);
            _commandControl.SetActionContainer(Container);
            _commandControl.ShowProperties();
            _commandControl.SetDataConnector(_dataConnector);
            _commandControl.WatchContent(RaisePropertyChanged);
        }

        /// <summary>
        /// Called when the protocol has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboProtocol_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            if (!this.isRefreshing)
            {
                this.LoadCommandControl();
                Container.Resize();
            }
        }

        /// <summary>
        /// Called when the command type has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboCommandType_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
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
        /// The protocol.
        /// </summary>
        private FileTransferProtocol Protocol
        {
            get { return cboProtocol.SelectedEnumValue<FileTransferProtocol>(); }
            set { cboProtocol.SelectedValue = value; }
        }

        /// <summary>
        /// The command type.
        /// </summary>
        private FileTransferCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<FileTransferCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}
