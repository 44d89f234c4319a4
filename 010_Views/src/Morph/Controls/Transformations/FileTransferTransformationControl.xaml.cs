/*
 * Edits a file-transfer step that moves files to or from a server over SFTP or SCP through an SSH
 * data connector. ShowPropertiesOverride fills the connector picker, protocol combo and direction
 * selector from the stored transformation, then LoadCommandControl places the editor that matches
 * the protocol and direction into the grid. Changing either selector swaps that editor, and
 * changing the connector passes the resolved connector to it. GetPropertyChangesOverride, Validate
 * and Apply read the selectors and then hand off to the current editor, so ShowPropertiesOverride
 * must run before them.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for FileTransferTransformationControl.xaml
    /// </summary>
    internal partial class FileTransferTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// Resolved connector passed to the command editor; null while the picker's selection
        /// cannot be turned into an SshDataConnector.
        /// </summary>
        private SshDataConnector _dataConnector;
        /// <summary>
        /// Editor for the current protocol and direction; it is replaced whenever either changes.
        /// </summary>
        private CommandControl2 _commandControl;

        public FileTransferTransformationControl()
        {
            InitializeComponent();
        }

        public FileTransferTransformation CastedTransformation => (FileTransferTransformation)GetAction();

        public override void ShowPropertiesOverride()
        {
            // The stored connector must be an SshDataConnector, because the editors are
            // initialized with that type.
            ArgumentGuard.AssertIs<SshDataConnector>(CastedTransformation.DataConnectorDefinition, false);

            // The handler is detached while the picker is initialized so that filling it does not
            // run GetDataConnector and re-initialize an editor that may not exist yet.
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            ctlDataConnector.Initialize(ResourceStrings.Lookup(1419702627),
                GetProject(),
                CastedTransformation.DataConnectorDefinition.Clone());
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;

            bool editorMatchesStored = _commandControl != null &&
                Protocol == CastedTransformation.Protocol &&
                Direction == CastedTransformation.Direction;

            // The handlers are detached so that setting the selectors does not run
            // LoadCommandControl; the if block below decides once whether to rebuild or reload.
            cboProtocol.SelectionChanged -= cboProtocol_SelectionChanged;
            Protocol = CastedTransformation.Protocol;
            cboProtocol.SelectionChanged += cboProtocol_SelectionChanged;

            rsDirection.SelectionChanged -= rsDirection_SelectionChanged;
            Direction = CastedTransformation.Direction;
            rsDirection.SelectionChanged += rsDirection_SelectionChanged;

            // Protocol and Direction were read from the controls before the reset; if either
            // differed from the stored value, the current editor belongs to another protocol or
            // direction and has to be replaced.
            if (!editorMatchesStored)
            {
                LoadCommandControl();
            }
            else
            {
                _commandControl.LoadFromCommand();
            }
        }

        public override void SetInitialFocus()
        {
            cboProtocol.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each property is compared with the stored value, and only differing ones are
            // recorded; the editor then adds its own changes.
            if (Protocol != CastedTransformation.Protocol)
            {
                propertyChanges.Add("Protocol", (object)CastedTransformation.Protocol, (object)Protocol);
            }

            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
            {
                propertyChanges.Add("DataConnectorDefinition", CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
            }

            if (Direction != CastedTransformation.Direction)
            {
                propertyChanges.Add("Direction", (object)CastedTransformation.Direction, (object)Direction);
            }

            _commandControl?.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            CastedTransformation.Protocol = Protocol;
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition;
            CastedTransformation.Direction = Direction;

            // The editor first writes its fields into its command object, and that object becomes
            // the transformation's Command, so the order of these two calls matters.
            _commandControl.SaveToCommand();
            CastedTransformation.Command = _commandControl.Command;
        }

        public override bool Validate()
        {
            // The connector is checked first, and the editor is only checked if the connector
            // passes.
            if (!ctlDataConnector.Validate(null))
            {
                return false;
            }

            if (!_commandControl.ValidateProperties())
            {
                return false;
            }

            return true;
        }

        private void SetVisibilityOfControls()
        {
            // The message label is shown only when its content is a non-empty string, and the host
            // is then told that the layout changed.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Content as string),
                lblConnectorMessage);

            GetContext().OnLayoutChanged();
        }

        private void LoadCommandControl()
        {
            // The old editor is unhooked and taken out of the grid before the new one is created,
            // so events from a discarded editor are not handled.
            if (_commandControl != null)
            {
                _commandControl.ControlLoaded -= OnChildChanged;
                grid.Children.Remove(_commandControl);
            }

            // Each of the four protocol and direction pairs has its own editor type; for example,
            // Scp with ToServer gives ScpUploadCommandControl.
            if (Protocol == FileTransferProtocol.Sftp)
            {
                if (Direction == FileTransferDirection.FromServer)
                {
                    _commandControl = new SftpDownloadEditor();
                }
                else if (Direction == FileTransferDirection.ToServer)
                {
                    _commandControl = new SftpUploadEditor();
                }
            }
            else if (Protocol == FileTransferProtocol.Scp)
            {
                if (Direction == FileTransferDirection.FromServer)
                {
                    _commandControl = new ScpDownloadDialog();
                }
                else if (Direction == FileTransferDirection.ToServer)
                {
                    _commandControl = new ScpUploadCommandControl();
                }
            }

            WpfUtil.AddToGrid(_commandControl, grid, 0, 5, 2, 1);

            // Each pair also loads its own command property from the transformation, so switching
            // back and forth keeps a separate stored command for each pair.
            if (Protocol == FileTransferProtocol.Sftp)
            {
                if (Direction == FileTransferDirection.FromServer)
                {
                    _commandControl.LoadCommand(CastedTransformation.CommandSftpDownload);
                }
                else if (Direction == FileTransferDirection.ToServer)
                {
                    _commandControl.LoadCommand(CastedTransformation.CommandSftpUpload);
                }
            }
            else if (Protocol == FileTransferProtocol.Scp)
            {
                if (Direction == FileTransferDirection.FromServer)
                {
                    _commandControl.LoadCommand(CastedTransformation.CommandScpDownload);
                }
                else if (Direction == FileTransferDirection.ToServer)
                {
                    _commandControl.LoadCommand(CastedTransformation.CommandScpUpload);
                }
            }

            // The editor gets the context and the connector before LoadFromCommand fills its
            // fields.
            _commandControl.AssignContext(GetContext());

            GetDataConnector();
            _commandControl.Initialize(_dataConnector);

            _commandControl.LoadFromCommand();
            // Subscribed only after loading is finished.
            _commandControl.ControlLoaded += OnChildChanged;

            GetContext().OnLayoutChanged();
        }

        private void GetDataConnector()
        {
            try
            {
                // Failure is not fatal: the exception text is shown in the label and the connector
                // becomes null.
                _dataConnector = ctlDataConnector.GetDataConnector<SshDataConnector>();
                lblConnectorMessage.Content = string.Empty;
            }
            catch (Exception ex)
            {
                _dataConnector = null;
                lblConnectorMessage.Content = ex.Message;
            }
            finally
            {
                // Runs on both paths, so the label's visibility always matches its current
                // content.
                SetVisibilityOfControls();
            }
        }

        private FileTransferProtocol Protocol
        {
            get { return cboProtocol.SelectedEnumValue<FileTransferProtocol>(); }
            // Setting the value re-initializes the combo with that value selected.
            set { cboProtocol.Initialize(value); }
        }

        private DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.GetShared(); }
        }

        public FileTransferDirection Direction
        {
            // The selected index is cast straight to the enum, so the order of items in
            // rsDirection must match the enum's numeric values.
            get { return (FileTransferDirection)rsDirection.SelectedIndex; }
            set { rsDirection.SelectedIndex = (int)value; }
        }

        #region Events
        
        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // Reports a failure to list the shared connectors, using the error value sent with the
            // event.
            lblConnectorMessage.Content = "Unexpected error has occurred." + Environment.NewLine + e.Value;
            SetVisibilityOfControls();
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            GetDataConnector();
            // The editor is re-initialized even when the connector could not be resolved, in which
            // case it receives null.
            _commandControl.Initialize(_dataConnector);
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().OnLayoutChanged();
        }
        
        private void cboProtocol_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadCommandControl();
        }

        private void rsDirection_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            LoadCommandControl();
        }
        #endregion
    }
}
