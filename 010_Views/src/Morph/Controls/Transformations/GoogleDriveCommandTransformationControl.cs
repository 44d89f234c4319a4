using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for GoogleDriveCommandTransformationControl.xaml
    /// </summary>
    internal partial class GoogleDriveCommandTransformationControl
    {
        #region Fields

        /// <summary>
        /// The connector selected at the last Connect call; reset to null when no connector is
        /// chosen or connecting fails.
        /// </summary>
        private GoogleDriveDataConnector _dataConnector;
        /// <summary>
        /// Null until a connect succeeds; passed to the command editor so it can show pickers, or
        /// hide them when null.
        /// </summary>
        private GoogleDriveFileBrowser _fileBrowser;
        /// <summary>
        /// The editor for the current command type; rebuilt only when the type changes, otherwise
        /// reloaded from the command.
        /// </summary>
        private ActionEditorBase _commandControl;

        #endregion 

        #region Construction

        public GoogleDriveCommandTransformationControl()
        {
            InitializeComponent();
        }

        #endregion 

        #region Properties

        public GoogleDriveCommandTransformation CastedAction
        {
            get
            {
                return (GoogleDriveCommandTransformation)GetAction();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handlers are detached while loading so that setting the selector and combo box does not
        /// reconnect or rebuild the editor. Connect runs last because it needs the command editor
        /// to exist.
        /// </summary>
        public override async void ShowPropertiesOverride()
        {
            ArgumentGuard.CheckDataConnectorType<GoogleDriveDataConnector>(CastedAction.DataConnectorDefinition, false);

            // we need to de-register and re-register the selection changed because we can set the 
            // shared data connector and trigger an event within this control
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            ctlDataConnector.ShowProperties(ResourceStrings.Lookup(1419704370), GetProject(), CastedAction.DataConnectorDefinition.Clone());
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;

            cboCommandType.SelectionChanged -= cboCommandType_SelectionChanged;
            // An existing editor is reused when the stored command type matches; otherwise the
            // combo box is reset and a new editor is built for that type.
            if (_commandControl == null || CommandType != CastedAction.CommandType)
            {
                cboCommandType.Initialize<GoogleDriveCommandType>(CastedAction.CommandType);
                LoadCommandControl();
            }
            else
            {
                _commandControl.LoadFromCommand();
            }
            cboCommandType.SelectionChanged += cboCommandType_SelectionChanged;

            // Async void: layout is set only after the connect attempt finishes, and exceptions
            // from Connect are caught inside it.
            await Connect();
            GetContext().SetLayout();
        }

        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // The selector was loaded with a clone, so an unchanged definition still needs an
            // Equals check rather than a reference check.
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddPropertyChange(ResourceStrings.Lookup(1419661836), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddPropertyChange(Resources.PropertyActionCommandType, CastedAction.CommandType, CommandType);
            }
            
            // Null-conditional here, but Apply and Validate assume the editor exists, so
            // ShowPropertiesOverride must run first.
            _commandControl?.CollectChanges(propertyChanges);

        }

        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = DataConnectorDefinition;
            CastedAction.CommandType = CommandType;
            // The editor writes its fields into the command before the full command is read back.
            _commandControl.ApplyToCommand();
            CastedAction.Command = _commandControl.GetFullCommand();
        }
        
        public override bool Validate()
        {
            if (!ctlDataConnector.Validate(null))
            {
                return false;
            }
            
            if(!_commandControl.ValidateInput())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only if a file browser was created. A failure is shown in the message panel
        /// and never thrown.
        /// </summary>
        private async Task<bool> Connect()
        {
            lblConnectorMessage.Text = string.Empty;
            _fileBrowser = null;

            _dataConnector = ctlDataConnector.SelectedDataConnector<GoogleDriveDataConnector>();
            if(_dataConnector == null)
            {
                return false;
            }
            try
            {
                _fileBrowser = await GoogleDriveFileBrowser.CreateForGoogleDriveActions(_dataConnector, CancellationToken.None);
                return true;
            }
            catch(Exception exc)
            {
                lblConnectorMessage.ShowError(exc, null);
                _fileBrowser = null;
                _dataConnector = null;
                return false;
            }
            finally
            {
                // Runs on every path except the early return for no connector, so the editor shows
                // pickers for a live browser or drops them for null.
                _commandControl.ShowPickers(_fileBrowser);
                SetAvailabilityOfControls();
            }

        }
        #endregion

        #region Events
        /// <summary>
        /// OnChildChanged is raised after the connect attempt, whether it succeeds or fails.
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            await Connect();
            OnChildChanged(EventArgs.Empty);
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // This text makes the message panel visible through SetAvailabilityOfControls; the
            // next Connect clears it.
            lblConnectorMessage.Text = "Error loading shared data connectors:" + e.Value;
            SetAvailabilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().SetLayout();
        }

        /// <summary>
        /// The message panel is shown only while it has text.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Text), lblConnectorMessage);
            GetContext().SetLayout();
        }

        /// <summary>
        /// The old editor's change event is detached and the editor taken out of the grid, so a
        /// replaced editor no longer raises changes or stays on screen.
        /// </summary>
        private void LoadCommandControl()
        {
            //unshow existing command control before showing new
            if(_commandControl != null)
            {
                _commandControl.SetupCommandChangedEvent -= OnChildChanged;
                grid.Children.Remove((UIElement)_commandControl);
            }
            // A command type with no branch here keeps the previous editor, which has already been
            // removed from the grid.
            if (CommandType == GoogleDriveCommandType.ListFiles)
            {
                _commandControl = new GoogleDriveListFilesEditor(CastedAction.CommandListFiles);
            }
            else if (CommandType == GoogleDriveCommandType.DownloadFile)
            {
                _commandControl = new GoogleDriveDownloadFileEditor(CastedAction.CommandDownloadFile);
            }
            else if (CommandType == GoogleDriveCommandType.DownloadFiles)
            {
                _commandControl = new GoogleDriveDownloadFilesPage(CastedAction.CommandDownloadFiles);
            }
            else if (CommandType == GoogleDriveCommandType.UploadFile)
            {
                _commandControl = new GoogleDriveUploadPage(CastedAction.CommandUploadFile);
            }
            else if (CommandType == GoogleDriveCommandType.UploadFiles)
            {
                _commandControl = new GoogleDriveUploadFilesDialog(CastedAction.CommandUploadFiles);
            }
            else if (CommandType == GoogleDriveCommandType.DeleteFile)
            {
                _commandControl = new GoogleDriveDeleteFileEditor(CastedAction.CommandDeleteFile);
            }
            else if (CommandType == GoogleDriveCommandType.DeleteFiles)
            {
                _commandControl = new DeleteFilesEditor2(CastedAction.CommandDeleteFiles);
            }
            WpfUtil.AddToGrid((UIElement)_commandControl, this.grid, row: 0, column: 3, columnSpan: 2);
            _commandControl.LoadFromCommand();
            _commandControl.ShowPickers(_fileBrowser);
            // The handler is attached after loading, so filling the editor from the command does
            // not count as a user change.
            _commandControl.SetupCommandChangedEvent += OnChildChanged;

        }

        private void cboCommandType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadCommandControl();
            GetContext().SetLayout();
        }


        private DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return ctlDataConnector.GetSelectedDataConnectorDefinition();
            }
        }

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
