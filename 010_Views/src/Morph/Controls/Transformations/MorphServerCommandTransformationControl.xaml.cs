/*
 * Edits a server command action: the user picks a data connector and a command type, and a child
 * editor for that type shows the command's settings taken from the action. ShowPropertiesOverride
 * fills the controls from the action, builds or refreshes the child editor, then connects; picking
 * another connector reconnects and picking another type rebuilds the child editor. The connection
 * sits in a field shared by Connect, Disconnect and LoadCommandControl, so an editor built after
 * connecting receives it as well. GetPropertyChangesOverride reports, and Apply writes back, the
 * connector, the command type and the child editor's command.
 */
namespace Morph.Controls.Transformations
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;
    using Morph.DataConnectors;
    using Morph.Commands;
    using Morph.DataDrivers.MorphServer;
    using Views;

    /// <summary>
    /// Interaction logic for MorphServerCommandTransformationControl.xaml
    /// </summary>
    internal partial class MorphServerCommandActionControl : ActionEditorBase
    {
        /// <summary>
        /// The child editor for the selected command type, placed in the grid; null when the type
        /// has none, so every use checks for null first.
        /// </summary>
        private PropertyEditorBase _commandControl;
        /// <summary>
        /// The server connection of the selected connector, from the shared provider
        /// (ServerConnections); null while none is open.
        /// </summary>
        private IServerConnection _connection;

        public MorphServerCommandActionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A cast, not a conversion: if Action is not a MorphServerCommandAction, each access
        /// throws InvalidCastException.
        /// </summary>
        public MorphServerCommandAction CastedTransformation
        {
            get { return (MorphServerCommandAction)this.Action; }
        }

        /// <summary>
        /// Declared async void, so the caller does not wait for the connection; the visibility
        /// update after the await runs once Connect has finished.
        /// </summary>
        public override async void ShowPropertiesOverride()
        {
            ConnectorSelection.AutoSelectConnector<MorphServerDataConnector>(this.CastedTransformation.DataConnectorDefinition, false);

            // The handler is detached while the picker is filled from the action so that loading
            // does not start a reconnect; Connect is called once, further down.
            this.ctlDataConnector.SelectionChanged -= this.ctlDataConnector_SelectionChanged;
            this.ctlDataConnector.Initialize(
                ResourceStrings.Lookup(1419641861),
                this.GetProject(),
                this.CastedTransformation.DataConnectorDefinition.Clone());
            this.ctlDataConnector.SelectionChanged += this.ctlDataConnector_SelectionChanged;

            this.cboCommandType.SelectionChanged -= this.cboCommandType_SelectionChanged;
            // The editor is rebuilt when there is none yet or the combo's type differs from the
            // action's, e.g. combo on ListFiles and action on DeleteFile gives a DeleteFile
            // editor; otherwise the existing editor only reloads its properties.
            if ((this._commandControl == null) || (this.CommandType != this.CastedTransformation.CommandType))
            {
                // The combo is set first because LoadCommandControl reads the type from it.
                this.cboCommandType.Initialize(this.CastedTransformation.CommandType);
                this.LoadCommandControl();
            }
            else
            {
                this._commandControl.ShowProperties();
            }

            this.cboCommandType.SelectionChanged += this.cboCommandType_SelectionChanged;

            // Connect comes after the editor exists, so the editor can be handed the connection.
            await this.Connect();

            this.SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            this.ctlDataConnector.Focus();
        }

        /// <summary>
        /// Each entry holds the property name, the action's value and the value in the controls;
        /// the child editor adds its own entries.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (!this.DataConnectorDefinition.Equals(this.CastedTransformation.DataConnectorDefinition))
                propertyChanges.AddItem(nameof(this.CastedTransformation.DataConnectorDefinition), this.CastedTransformation.DataConnectorDefinition, this.DataConnectorDefinition);

            if (this.CommandType != this.CastedTransformation.CommandType)
                propertyChanges.AddItem(nameof(this.CastedTransformation.CommandType), this.CastedTransformation.CommandType, this.CommandType);

            if (this._commandControl != null)
                this._commandControl.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            // The picker was handed a Clone in ShowPropertiesOverride, and a Clone of its
            // definition is what goes back into the action.
            this.CastedTransformation.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            this.CastedTransformation.CommandType = this.CommandType;
            // A command type without an editor keeps the command the type selects.
            if (this._commandControl != null)
            {
                // The child editor applies its values before its command is read.
                this._commandControl.Apply();
                this.CastedTransformation.Command = this._commandControl.GetCommand();
            }
        }

        /// <summary>
        /// Only the connector picker is checked; the child editor's settings are not validated
        /// here.
        /// </summary>
        public override bool Validate()
        {
            if (!this.ctlDataConnector.ValidateRequired(null))
                return false;

            return true;
        }

        /// <summary>
        /// The command control is disposed before the server connection is let go; the disconnect
        /// is awaited without blocking the caller.
        /// </summary>
        public async override void Dispose()
        {
            // Null when the selected type has no editor.
            this._commandControl?.Dispose();
            await this.Disconnect();
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return this.ctlDataConnector.DataConnectorDefinition; }
        }

        /// <summary>
        /// Declared async void as an event handler; any connector selection, including clearing it,
        /// reconnects.
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            await this.Connect();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // With a null exception the message ends right after "Error: "; the non-empty text
            // makes SetVisibilityOfControls show the label.
            this.lblConnectorMessage.Text = "Unable to retrieve Morph Server connection details. Error: " + e.GetException()?.Message;
            this.SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            // Container may be null, in which case no resize happens.
            this.Container?.Resize();
        }

        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The new editor is filled with the action's stored command for the new type, and the
            // container resizes because the editor's size can differ.
            this.LoadCommandControl();
            this.Container?.Resize();
        }

        public MorphServerCommandType CommandType
        {
            // Read from the combo, so this is the type on screen, which can differ from the
            // action's until Apply.
            get { return this.cboCommandType.SelectedEnumValue<MorphServerCommandType>(); }
            set { this.cboCommandType.SelectedValue = value; }
        }

        private void SetVisibilityOfControls()
        {
            // The label is shown only while it has text; Connect sets it to empty on success,
            // which hides it.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblConnectorMessage.Text), this.lblConnectorMessage);
            this.Container?.Resize();
        }

        private async Task Connect()
        {
            // Any previous connection is let go first, so switching connectors never hands the
            // command control a session of the former one.
            await this.Disconnect();

            // Stays null when no connector is selected; then no connection is opened and the
            // message is cleared.
            MorphServerDataConnector dataConnector = null;
            try
            {
                dataConnector = this.ctlDataConnector.GetDataConnector<MorphServerDataConnector>();
            }
            catch (Exception ex)
            {
                // Returning here skips the finally block below, so the child editor is not
                // refreshed and _connection stays null from Disconnect.
                this.lblConnectorMessage.ShowError(ex, null, string.Empty);
                this.SetVisibilityOfControls();
                return;
            }

            try
            {
                // The shared provider opens a connection or reuses an open one; with no connector
                // selected there is none to open.
                if (dataConnector != null)
                    this._connection = await ServerConnections.GetConnectionFromConnectorAsync(dataConnector, CancellationToken.None);
                // Also runs with no connector selected, clearing any earlier error.
                this.lblConnectorMessage.Text = string.Empty;
            }
            catch (Exception ex)
            {
                // After a failure _connection is still null from Disconnect, so the finally block
                // hands the editor nothing.
                this.lblConnectorMessage.ShowError(ex, null, string.Empty);
            }
            finally
            {
                // Runs whether or not the connection succeeded, so the child control is refreshed
                // with whatever connection there is (the built editors read IsAlive from it, so
                // they are handed none while none is open); a command type without an editor has
                // none to refresh.
                if (this._commandControl != null && this._commandControl.RequiresConnection && this._connection != null)
                {
                    this._commandControl.SetServerSession(this._connection);
                    this._commandControl.ShowProperties();
                }

                this.SetVisibilityOfControls();
            }
        }

        /// <summary>
        /// The connection belongs to the shared provider (ServerConnections), which hands it to
        /// every server call of the program and keeps it open; the editor only lets go of it.
        /// </summary>
        private Task Disconnect()
        {
            // Clearing the field is all that happens; it completes at once, and callers still
            // await it.
            this._connection = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tears down the current editor and builds one for the combo's type, filled with the
        /// action's matching command.
        /// </summary>
        private void LoadCommandControl()
        {
            if (this._commandControl != null)
            {
                // The old editor stops watching before it is removed, so its changes no longer
                // reach RaisePropertyChanged.
                this._commandControl.StopWatching();
                this.grid.Children.Remove(this._commandControl);
                this._commandControl = null;
            }

            // If the command type matches none of these branches (RunTask, EnableDisableTask:
            // no built editor edits them; ListTasks, ListConnectors: commands without settings),
            // no control is shown.
            if (this.CommandType == MorphServerCommandType.ListFiles)
                this._commandControl = new ListFilesPage();
            else if (this.CommandType == MorphServerCommandType.ListFolders)
                this._commandControl = new MorphServerListFoldersEditor();
            else if (this.CommandType == MorphServerCommandType.FindFilesRecursively)
                this._commandControl = new FileSearchControl();
            else if (this.CommandType == MorphServerCommandType.DeleteFile)
                this._commandControl = new DeleteServerFileEditor();
            else if (this.CommandType == MorphServerCommandType.RenameFile)
                this._commandControl = new RenameFileEditor();
            else if (this.CommandType == MorphServerCommandType.CreateFolder)
                this._commandControl = new ServerCreateFolderEditor();
            else if (this.CommandType == MorphServerCommandType.RenameFolder)
                this._commandControl = new RenameFolderEditor();
            else if (this.CommandType == MorphServerCommandType.DeleteFolder)
                this._commandControl = new DeleteFolderEditor();
            else if (this.CommandType == MorphServerCommandType.DownloadFile)
                this._commandControl = new DownloadFileEditor2();
            else if (this.CommandType == MorphServerCommandType.UploadFile)
                this._commandControl = new MorphServerCommandUploadFileControl();

            if (this._commandControl == null)
                return;

            WpfUtil.AddToGrid(this._commandControl, this.grid, 0, 3, 2, 1);

            // Picks the action's stored command for the same type; this chain must list the same
            // types as the one above, since a type built there but missing here would show an
            // editor without its command.
            if (this.CommandType == MorphServerCommandType.ListFiles)
                this._commandControl.SetCommand(this.CastedTransformation.CommandListFiles);
            else if (this.CommandType == MorphServerCommandType.ListFolders)
                this._commandControl.SetCommand(this.CastedTransformation.CommandListFolders);
            else if (this.CommandType == MorphServerCommandType.FindFilesRecursively)
                this._commandControl.SetCommand(this.CastedTransformation.CommandFindFilesRecursively);
            else if (this.CommandType == MorphServerCommandType.DeleteFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandDeleteFile);
            else if (this.CommandType == MorphServerCommandType.RenameFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandRenameFile);
            else if (this.CommandType == MorphServerCommandType.CreateFolder)
                this._commandControl.SetCommand(this.CastedTransformation.CommandCreateFolder);
            else if (this.CommandType == MorphServerCommandType.RenameFolder)
                this._commandControl.SetCommand(this.CastedTransformation.CommandRenameFolder);
            else if (this.CommandType == MorphServerCommandType.DeleteFolder)
                this._commandControl.SetCommand(this.CastedTransformation.CommandDeleteFolder);
            else if (this.CommandType == MorphServerCommandType.DownloadFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandDownloadFile);
            else if (this.CommandType == MorphServerCommandType.UploadFile)
                this._commandControl.SetCommand(this.CastedTransformation.CommandUploadFile);

            // The child editor shares this control's container.
            this._commandControl.Container = this.Container;
            // Only controls that browse the server receive the connection, and only while one is
            // open (they read IsAlive from it).
            if (this._commandControl.RequiresConnection && this._connection != null)
                this._commandControl.SetServerSession(this._connection);
            this._commandControl.ShowProperties();
            // Watching starts only after the editor has been filled and shown.
            this._commandControl.StartWatching(this.RaisePropertyChanged);
        }
    }
}
