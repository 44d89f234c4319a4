namespace Morph.Controls.Transformations
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Views;

    /// <summary>
    /// Interaction logic for MorphServerCommandTransformationControl.xaml
    /// </summary>
    internal partial class MorphServerCommandTransformationControl : ActionEditorBase
    {
        private CommandControl3 _commandControl;
        private ConnectionHelper _connectionHelper = new ConnectionHelper();

        public MorphServerCommandTransformationControl()
        {
            this.InitializeComponent();
        }

        public MorphServerCommandTransformation CastedTransformation
        {
            get { return (MorphServerCommandTransformation)this.GetAction(); }
        }

        public override async void ShowPropertiesOverride()
        {
            ArgumentGuard.EnsureType<MorphServerDataConnector>(this.CastedTransformation.DataConnectorDefinition, false);

            // Handlers are detached while the controls are repopulated so that loading saved
            // values does not fire a reconnect or rebuild the command control; they are reattached
            // once loading is done.
            this.ctlDataConnector.SelectionChanged -= this.ctlDataConnector_SelectionChanged;
            this.ctlDataConnector.ShowDataConnectorSelectionControl(
                ResourceStrings.Lookup(1419641861),
                this.GetProject(),
                this.CastedTransformation.DataConnectorDefinition.Clone());
            this.ctlDataConnector.SelectionChanged += this.ctlDataConnector_SelectionChanged;

            this.cboCommandType.SelectionChanged -= this.cboCommandType_SelectionChanged;
            // The command control is rebuilt only on first show or when the saved command type
            // differs from the one on screen; otherwise the existing control just reloads its
            // values.
            if ((this._commandControl == null) || (this.CommandType != this.CastedTransformation.CommandType))
            {
                this.cboCommandType.Initialize(this.CastedTransformation.CommandType);
                this.LoadCommandControl();
            }
            else
            {
                this._commandControl.LoadFromCommand(this._connectionHelper.IsConnected);
            }

            this.cboCommandType.SelectionChanged += this.cboCommandType_SelectionChanged;

            // Connecting happens after the command control exists, because Connect calls into it
            // and would fail if it were still null.
            await this.Connect();

            this.SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            this.ctlDataConnector.SetInitialFocus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // The selector works on a clone of the definition, so comparing by Equals detects
            // edits without the original having been touched.
            if (!this.DataConnectorDefinition.Equals(this.CastedTransformation.DataConnectorDefinition))
                propertyChanges.Change("DataConnector", this.CastedTransformation.DataConnectorDefinition, this.DataConnectorDefinition);

            if (this.CommandType != this.CastedTransformation.CommandType)
                propertyChanges.Change("Command", this.CastedTransformation.CommandType, this.CommandType);

            if (this._commandControl != null)
                this._commandControl.CollectChanges(propertyChanges);
        }

        /// <summary>
        /// Order matters: the child control writes its inputs into its command before that command
        /// is read back and stored on the transformation.
        /// </summary>
        public override void Apply()
        {
            this.CastedTransformation.DataConnectorDefinition = this.DataConnectorDefinition;
            this.CastedTransformation.CommandType = this.CommandType;
            this._commandControl.ApplyToCommand();
            this.CastedTransformation.Command = this._commandControl.GetCommand();
        }

        public override bool Validate()
        {
            if (!this.ctlDataConnector.IsValidSelection(null))
                return false;

            if (!this._commandControl.ValidateInput())
                return false;

            return true;
        }

        /// <summary>
        /// The command control is disposed before the server connection is closed; the disconnect
        /// is awaited without blocking the caller.
        /// </summary>
        public async override void Dispose()
        {
            this._commandControl.Dispose();
            await this.Disconnect();
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return this.ctlDataConnector.GetCurrentDataConnectorDefinition(); }
        }

        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            await this.Connect();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            this.lblConnectorMessage.Text = "Unable to retrieve Morph Server connection details. Error: " + e.Value;
            this.SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            this.GetContext().ResizeParentWindow();
        }

        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.LoadCommandControl();
            this.GetContext().ResizeParentWindow();
        }

        public MorphServerCommandType CommandType
        {
            get { return this.cboCommandType.SelectedEnumValue<MorphServerCommandType>(); }
            set { this.cboCommandType.SelectedValue = value; }
        }

        private void SetVisibilityOfControls()
        {
            // The error panel is shown only while it has text, and the parent window is resized to
            // fit the change.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblConnectorMessage.Text), this.lblConnectorMessage);
            this.GetContext().ResizeParentWindow();
        }

        private async Task Connect()
        {
            // Any previous connection is closed first, so switching connectors never leaves two
            // sessions open on the shared helper.
            await this.Disconnect();

            MorphServerDataConnector dataConnector = null;
            try
            {
                dataConnector = this.ctlDataConnector.GetSelectedDataConnector<MorphServerDataConnector>();
            }
            catch (Exception ex)
            {
                this.lblConnectorMessage.ShowError(ex, null);
                this.SetVisibilityOfControls();
                return;
            }

            try
            {
                await this._connectionHelper.TryConnectAsync(dataConnector);
                // Clearing the message on success lets SetVisibilityOfControls hide the error
                // panel, since visibility depends only on whether the text is empty.
                this.lblConnectorMessage.Text = string.Empty;
            }
            catch (Exception ex)
            {
                this.lblConnectorMessage.ShowError(ex, null);
            }
            finally
            {
                // Runs whether or not the connection succeeded, so the child control is refreshed
                // with whatever state the helper ended in; LoadFromCommand(true) is passed even
                // after a failed connect.
                if (this._commandControl.CanEdit())
                {
                    this._commandControl.ApplyContext(this._connectionHelper);
                    this._commandControl.LoadFromCommand(true);
                }

                this.SetVisibilityOfControls();
            }
        }

        private async Task Disconnect()
        {
            if (this._connectionHelper.IsConnected)
            {
                try
                {
                    await this._connectionHelper.DisconnectAsync();
                }
                catch (Exception ex)
                {
                    this.lblConnectorMessage.ShowError(ex, null);
                }
            }
        }

        private void LoadCommandControl()
        {
            // The old control's change handler is removed before it is dropped, so it can no
            // longer report changes to this editor.
            if (this._commandControl != null)
            {
                this._commandControl.RemoveChangedHandler(this.OnChildChanged);
                this.grid.Children.Remove((UIElement)this._commandControl);
            }

            // If the command type matches none of these branches, the previous control stays
            // assigned and is added back to the grid.
            if (this.CommandType == MorphServerCommandType.RunTask)
                this._commandControl = new RunTaskCommandControl();
            else if (this.CommandType == MorphServerCommandType.UploadFile)
                this._commandControl = new UploadFileCommandControl();
            else if (this.CommandType == MorphServerCommandType.DownloadFile)
                this._commandControl = new DownloadFileDialog();
            else if (this.CommandType == MorphServerCommandType.DeleteFile)
                this._commandControl = new DeleteFileCommandControl();
            else if (this.CommandType == MorphServerCommandType.ListFiles)
                this._commandControl = new ListFilesDialog();

            // Placed in row 3 spanning both columns, below the connector selector, error panel and
            // command type box.
            WpfUtil.AddToGrid((UIElement)this._commandControl, this.grid, 0, 3, 2, 1);

            // Each control type is given the command object of its own kind from the
            // transformation, so switching types keeps each kind's settings separate.
            if (this.CommandType == MorphServerCommandType.RunTask)
                this._commandControl.SetCommand(this.CastedTransformation.CommandRunTask);
            else if (this.CommandType == MorphServerCommandType.UploadFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandUploadFile);
            else if (this.CommandType == MorphServerCommandType.DownloadFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandDownloadFile);
            else if (this.CommandType == MorphServerCommandType.DeleteFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandDeleteFile);
            else if (this.CommandType == MorphServerCommandType.ListFiles)
                this._commandControl.SetCommand(this.CastedTransformation.CommandListFiles);

            this._commandControl.SetContext(this.GetContext());
            // Only editable controls receive the connection helper; LoadFromCommand is still told
            // whether a connection is currently open.
            if (this._commandControl.CanEdit())
                this._commandControl.ApplyContext(this._connectionHelper);
            this._commandControl.LoadFromCommand(this._connectionHelper.IsConnected);
            this._commandControl.AddChangedHandler(this.OnChildChanged);
        }
    }
}
