/*
 * Edits an import-dataset action, which reads either a local input file or a file path on a server
 * reached through a selected server data connector. ShowPropertiesOverride copies the action's
 * values into the child controls, GetPropertyChangesOverride and Apply write back only the fields
 * of the chosen mode, and Validate checks them. The mode selector toggles which group of controls
 * is visible. In server mode, Connect asks the shared connection provider for a connection. While
 * that connection is live, the path field's ellipsis opens a file browser limited to .morphJson
 * and .morph files.
 */
using System.Threading;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ImportDatasetTransformationControl.xaml: the editor of the built ImportDatasetAction
    /// </summary>
    internal partial class ImportDatasetActionControl : ActionEditorBase
    {
        /// <summary>
        /// Created by Connect only while the connection is alive, and null otherwise, so
        /// ShowFileBrowserDialog can use null to mean that no browsing is possible.
        /// </summary>
        private ServerFileBrowser _fileBrowser = null;
        /// <summary>
        /// The server connection of the selected connector, from the shared provider
        /// (ServerConnections); null while none is open.
        /// </summary>
        private IServerConnection _connection;

        public ImportDatasetActionControl()
        {
            this.InitializeComponent();

            this.ctlServerFilePath.SelectParameterLabel();
            // The ellipsis adornment calls ShowFileBrowserDialog with the current path text and
            // receives the chosen path.
            this.ctlServerFilePath.SetAdornment(Global.GetImageSource("ellipse"), "Click for ellipse", this.ShowFileBrowserDialog);
        }

        public ImportDatasetAction CastedTransformation
        {
            get { return (ImportDatasetAction)this.Action; }
        }
        
        public override void ShowPropertiesOverride()
        {
            // Clones are loaded into the controls so that edits stay off the action until Apply
            // writes them back.
            this.InputFileDefinition = this.CastedTransformation.InputFileDefinition.Clone();
            var anonDataDrivenDataConnector = this.CastedTransformation.DataConnectorDefinition.Clone();
            // The connector is cloned before auto-selection runs, so the action's stored
            // definition is not changed here.
            ConnectorSelection.AutoSelectConnector<Morph.CSContracts.DataConnectors.MorphServerDataConnector>(anonDataDrivenDataConnector, false);
            this.ctlDataConnector.Initialize(Morph.CSContracts.DataConnectors.MorphServerDataConnector.ClassName, this.GetProject(), anonDataDrivenDataConnector);
            this.ServerFilePath = this.CastedTransformation.ServerFilePath.Clone();
            this.Mode = this.CastedTransformation.Mode;

            this.SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            // The local file control gets focus in Local mode, and any other mode focuses the
            // connector selector.
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.Local:
                    this.ctlInputFile.Focus();
                    break;
                default:
                    this.ctlDataConnector.Focus();
                    break;
            }
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Mode is recorded on its own, and then only the fields of the selected mode are
            // compared. For example, switching a Server action to Local records Mode and
            // InputFileDefinition, while connector and path edits left in the hidden controls are
            // ignored.
            if ((this.Mode != this.CastedTransformation.Mode))
            {
                propertyChanges.Add(nameof(this.CastedTransformation.Mode), this.CastedTransformation.Mode, this.Mode);
            }
            
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.Local:
                    if ((this.InputFileDefinition.Equals(this.CastedTransformation.InputFileDefinition) == false))
                    {
                        propertyChanges.Add(nameof(this.CastedTransformation.InputFileDefinition), this.CastedTransformation.InputFileDefinition, this.InputFileDefinition);
                    }
                    
                    break;
                default:
                    if ((this.DataConnectorDefinition.Equals(this.CastedTransformation.DataConnectorDefinition) == false))
                    {
                        propertyChanges.Add(nameof(this.CastedTransformation.DataConnectorDefinition), this.CastedTransformation.DataConnectorDefinition, this.DataConnectorDefinition);
                    }
                    
                    if ((this.ServerFilePath.Equals(this.CastedTransformation.ServerFilePath) == false))
                    {
                        propertyChanges.Add(nameof(this.CastedTransformation.ServerFilePath), this.CastedTransformation.ServerFilePath, this.ServerFilePath);
                    }
                    
                    break;
            }
        }

        public override void Apply()
        {
            // Fields of the mode not selected are left as they are on the action, so switching
            // modes back later still finds the old values.
            this.CastedTransformation.Mode = this.Mode;
            
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.Local:
                    this.CastedTransformation.InputFileDefinition = this.InputFileDefinition;
                    break;
                default:
                    // The connector definition is cloned so that the action and the control do not
                    // share one instance.
                    this.CastedTransformation.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
                    this.CastedTransformation.ServerFilePath = this.ServerFilePath;
                    break;
            }
        }

        public override bool Validate()
        {
            // Checks run in order and stop at the first failure. In server mode the connector is
            // checked before the path, so a missing connector is reported first.
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.Local:
                    if ((this.ctlInputFile.ValidateSource() == false))
                    {
                        return false;
                    }
                    
                    break;
                default:
                    if ((this.ctlDataConnector.ValidateRequired(null) == false))
                    {
                        return false;
                    }
                    
                    if ((this.ctlServerFilePath.Validate("Server File Path", null) == false))
                    {
                        return false;
                    }
                    
                    break;
            }
            
            return true;
        }

        public override bool ValidateRelativePath()
        {
            // Only local input has a relative path to check. Any other mode passes.
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.Local:
                    if ((this.ctlInputFile.IsRelativePathValid() == false))
                    {
                        return false;
                    }
                    
                    break;
                default:
                    break;
            }
            
            return true;
        }
        
        public override async void Dispose()
        {
            // Disconnect completes at once; it only drops this editor's references.
            await this.Disconnect();
        }

        private void SetVisibilityOfControls()
        {
            // Each group is shown only when the mode matches it, and the message label is shown
            // only while it has text. The container is then resized to fit whichever rows are
            // visible.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Mode == Morph.CSContracts.DatasetImportExportMode.Local), new System.Windows.UIElement[] {
                    this.ctlInputFile});
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Mode == Morph.CSContracts.DatasetImportExportMode.Server), new System.Windows.UIElement[] {
                    this.ctlDataConnector,
                    this.tbServerFilePath,
                    this.ctlServerFilePath});
            Morph.CSContracts.Util.WpfUtil.SetVisibility((string.IsNullOrEmpty(this.lblConnectorMessage.Text) == false), new System.Windows.UIElement[] {
                    this.lblConnectorMessage});
            this.Container?.Resize();
        }

        private string ShowFileBrowserDialog(string path)
        {
            // Without a file browser (no live connection) the dialog is not shown and an empty
            // string is returned.
            if ((this._fileBrowser != null))
            {
                return FileBrowserDialog.ShowDialog(this._fileBrowser, path, null, null, null, false, true, false, System.String.Empty, null);
            }
            
            return System.String.Empty;
        }
        
        private async void ctlMode_SelectedIndexChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.SetVisibilityOfControls();
            // Connecting is attempted only on entering Server mode with no connection held and no
            // message showing. A message left by an earlier load error therefore blocks automatic
            // reconnection.
            if ((this.Mode == Morph.CSContracts.DatasetImportExportMode.Server && this._connection == null && string.IsNullOrEmpty(this.lblConnectorMessage.Text)))
            {
                await this.Connect();
            }
        }

        private void ctlInputFile_LayoutChanged(object sender, System.EventArgs e)
        {
            this.Container?.Resize();
        }

        private async void ctlDataConnector_SelectionChanged(object sender, System.EventArgs e)
        {
            // Each change of the selected connector reconnects, which rebuilds or clears the file
            // browser.
            await this.Connect();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // The message text makes the label visible, and because it is not empty, it also stops
            // a later mode change from connecting automatically.
            this.lblConnectorMessage.Text = ("Error loading data: " + e.GetException()?.Message);
            this.SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, System.EventArgs e)
        {
            this.Container?.Resize();
        }

        private Morph.CSContracts.DatasetImportExportMode Mode
        {
            get { return (Morph.CSContracts.DatasetImportExportMode)this.tsMode.SelectedIndex; }
            set { this.tsMode.SelectedIndex = (int)value; }
        }

        private InputFileDefinition InputFileDefinition
        {
            get { return this.ctlInputFile.GetDefinition(); }
            set { this.ctlInputFile.SetDefinition(value); }
        }

        public Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition
        {
            get { return this.ctlDataConnector.DataConnectorDefinition; }
        }

        private Morph.CSContracts.TypifiedText ServerFilePath
        {
            get { return this.ctlServerFilePath.TypifiedText; }
            set { this.ctlServerFilePath.TypifiedText = value; }
        }

        private async System.Threading.Tasks.Task Connect()
        {
            Morph.CSContracts.DataConnectors.MorphServerDataConnector dataConnector = null;
            try
            {
                // If the connector cannot be read, the error is shown and the method returns
                // early. The existing connection and file browser are then left as they were.
                dataConnector = this.ctlDataConnector.GetDataConnector<Morph.CSContracts.DataConnectors.MorphServerDataConnector>();
            }
            catch (System.Exception exception)
            {
                this.lblConnectorMessage.ShowError(exception, null, null);
                this.SetVisibilityOfControls();
                return;
            }

            try
            {
                // The shared provider opens a connection or reuses an open one; with no connector
                // selected there is none to open.
                this._connection = null;
                if (dataConnector != null)
                    this._connection = await ServerConnections.GetConnectionFromConnectorAsync(dataConnector, CancellationToken.None);
                // The message is cleared only after a successful attempt, which hides the label on
                // the following visibility update.
                this.lblConnectorMessage.Text = System.String.Empty;
            }
            catch (System.Exception ex)
            {
                this.lblConnectorMessage.ShowError(ex, null, null);
            }
            finally
            {
                // This runs after both success and failure. A live connection gets a new browser
                // and an editable path box; any other outcome clears the browser and disables the
                // box.
                if ((this._connection != null && this._connection.IsAlive))
                {
                    this._fileBrowser = new ServerFileBrowser(this._connection, true, new string[] {
                                ".morphJson", ".morph"});
                    this.ctlServerFilePath.SetTextBoxState(true);
                }
                else
                {
                    this._fileBrowser = null;
                    this.ctlServerFilePath.SetTextBoxState(false);
                }
                
                this.SetVisibilityOfControls();
            }
        }
        
        /// <summary>
        /// The connection belongs to the shared provider (ServerConnections), which hands it to
        /// every server call of the program and keeps it open; the editor only lets go of it.
        /// </summary>
        private System.Threading.Tasks.Task Disconnect()
        {
            // Only the references are cleared, so the connection itself stays open for other users
            // of the provider.
            this._connection = null;
            this._fileBrowser = null;
            // The task is already complete, so awaiting it adds no delay.
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
