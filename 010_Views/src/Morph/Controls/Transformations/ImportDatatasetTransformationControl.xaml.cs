using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ImportDatasetTransformationControl.xaml
    /// </summary>
    internal partial class ImportDatasetTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// Stays null until a connection succeeds; the adornment callback checks for null and
        /// returns an empty path when no browser is available.
        /// </summary>
        private FileBrowser3 _fileBrowser = null;
        private readonly ConnectionHelper _connectionHelper = new ConnectionHelper();

        public ImportDatasetTransformationControl()
        {
            this.InitializeComponent();

            this.ctlServerFilePath.SelectParameterLabel();
            this.ctlServerFilePath.SetAdornment(AppServices.GetImageSource("ellipse"), "Click for ellipse", this.ShowFileBrowserDialog);
        }

        public Morph.CSContracts.Transformations.ImportDatasetTransformation CastedTransformation
        {
            get { return (Morph.CSContracts.Transformations.ImportDatasetTransformation)this.GetAction(); }
        }
        
        public override void ShowPropertiesOverride()
        {
            this.InputFileDefinition = this.CastedTransformation.InputFileDefinition.Clone();
            // The editor works on clones, so the transformation stays unchanged until Apply runs
            // and GetPropertyChangesOverride can compare the edited values with the stored ones.
            var anonDataDrivenDataConnector = this.CastedTransformation.DataConnectorDefinition.Clone() as Morph.CSContracts.DataConnectors.DataConnectorDefinition;
            // Passing false here sets the reset behaviour; the connector that comes out is the one
            // handed to the selector.
            ArgumentGuard.ResetDataConnectorToFirstConnectorInList<Morph.CSContracts.DataConnectors.MorphServerDataConnector>(anonDataDrivenDataConnector, false);
            this.ctlDataConnector.LoadFromConfigFile("Administration", this.GetProject(), anonDataDrivenDataConnector);
            this.ServerFilePath = this.CastedTransformation.ServerFilePath.Clone();
            // Mode is set last so the tab switch shows the stored mode after the other values are
            // loaded; the visibility update follows it.
            this.Mode = this.CastedTransformation.Mode;

            this.SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.File:
                    this.ctlInputFile.Focus();
                    break;
                default:
                    this.ctlDataConnector.SetFocus();
                    break;
            }
        }

        /// <summary>
        /// Only the fields of the current mode are compared, so edits made in the hidden mode are
        /// never listed.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if ((this.Mode != this.CastedTransformation.Mode))
            {
                propertyChanges.AddWhenChanging("Mode", this.CastedTransformation.Mode, this.Mode);
            }
            
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.File:
                    if ((this.InputFileDefinition.Equals(this.CastedTransformation.InputFileDefinition) == false))
                    {
                        propertyChanges.AddWhenChanging("Input File", this.CastedTransformation.InputFileDefinition, this.InputFileDefinition);
                    }
                    
                    break;
                default:
                    if ((this.DataConnectorDefinition.Equals(this.CastedTransformation.DataConnectorDefinition) == false))
                    {
                        propertyChanges.AddWhenChanging("Dataconnector", this.CastedTransformation.DataConnectorDefinition, this.DataConnectorDefinition);
                    }
                    
                    if ((this.ServerFilePath.Equals(this.CastedTransformation.ServerFilePath) == false))
                    {
                        propertyChanges.AddWhenChanging("Server File Path", this.CastedTransformation.ServerFilePath, this.ServerFilePath);
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Writes only the current mode's fields; the other mode keeps its stored values.
        /// </summary>
        public override void Apply()
        {
            this.CastedTransformation.Mode = this.Mode;
            
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.File:
                    this.CastedTransformation.InputFileDefinition = this.InputFileDefinition;
                    break;
                default:
                    this.CastedTransformation.DataConnectorDefinition = this.DataConnectorDefinition;
                    this.CastedTransformation.ServerFilePath = this.ServerFilePath;
                    break;
            }
        }

        /// <summary>
        /// Stops at the first failing check; connector mode checks the connector before the server
        /// path.
        /// </summary>
        public override bool Validate()
        {
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.File:
                    if ((this.ctlInputFile.ValidateSource() == false))
                    {
                        return false;
                    }
                    
                    break;
                default:
                    if ((this.ctlDataConnector.Validate(null) == false))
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

        /// <summary>
        /// Only file mode has a relative path to check; connector mode always passes.
        /// </summary>
        public override bool ValidateRelativePath()
        {
            var switchExpr0 = this.Mode;
            switch (switchExpr0)
            {
                case global::Morph.CSContracts.DatasetImportExportMode.File:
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
        
        /// <summary>
        /// Being async void, Dispose returns before the disconnect finishes, and failures are
        /// reported in the message panel instead of reaching the caller.
        /// </summary>
        public override async void Dispose()
        {
            await this.Disconnect();
        }

        private void SetVisibilityOfControls()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Mode == Morph.CSContracts.DatasetImportExportMode.File), new System.Windows.UIElement[] {
                    this.ctlInputFile});
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Mode == Morph.CSContracts.DatasetImportExportMode.DataConnector), new System.Windows.UIElement[] {
                    this.ctlDataConnector,
                    this.tbServerFilePath,
                    this.ctlServerFilePath});
            // The message panel is visible only while it has text, so clearing the text also hides
            // it.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((string.IsNullOrEmpty(this.lblConnectorMessage.Text) == false), new System.Windows.UIElement[] {
                    this.lblConnectorMessage});
            // Visibility changes alter the panel's height, so the containing form is redrawn.
            this.GetContext().RedrawContainingForm();
        }

        private string ShowFileBrowserDialog(string path)
        {
            if ((this._fileBrowser != null))
            {
                // The dialog runs only against the browser built in Connect for the current
                // session.
                return FileBrowserDialog.ShowFileBrowser(this._fileBrowser, path, null, null, null, false, true, false, System.String.Empty, null);
            }
            
            return System.String.Empty;
        }
        
        private async void ctlMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.SetVisibilityOfControls();
            // Connects only on entering connector mode while disconnected and with no message
            // shown, so an earlier load or connect error is not retried on every tab switch.
            if ((this.Mode == Morph.CSContracts.DatasetImportExportMode.DataConnector && this._connectionHelper.IsConnected() == false && string.IsNullOrEmpty(this.lblConnectorMessage.Text)))
            {
                await this.Connect();
            }
        }

        private void ctlInputFile_LayoutChanged(object sender, System.EventArgs e)
        {
            this.GetContext().RedrawContainingForm();
        }

        /// <summary>
        /// Each new connector selection reconnects and rebuilds the file browser for that
        /// connector.
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, System.EventArgs e)
        {
            await this.Connect();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // The load error stays in the message panel, which also stops the automatic connect on
            // a mode switch.
            this.lblConnectorMessage.Text = ("Error loading data: " + e.Value);
            this.SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, System.EventArgs e)
        {
            this.GetContext().RedrawContainingForm();
        }

        /// <summary>
        /// The tab index is cast directly to the enum, so the tab order must match the enum's
        /// numeric values.
        /// </summary>
        private Morph.CSContracts.DatasetImportExportMode Mode
        {
            get { return (Morph.CSContracts.DatasetImportExportMode)this.tsMode.GetSelectedIndex(); }
            set { this.tsMode.SetSelectedIndex((int)value); }
        }

        private Morph.CSContracts.Transformations.InputFileDefinition InputFileDefinition
        {
            get { return this.ctlInputFile.GetDefinition(); }
            set { this.ctlInputFile.SetDefinition(value); }
        }

        public Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition
        {
            get { return this.ctlDataConnector.GetSelectedDataConnectorDefinition(); }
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
                // GetConnector can throw when no usable connector is selected; the error is shown
                // in the message panel and no connection is attempted.
                dataConnector = this.ctlDataConnector.GetConnector<Morph.CSContracts.DataConnectors.MorphServerDataConnector>();
            }
            catch (System.Exception exception)
            {
                this.lblConnectorMessage.ShowError(exception, null);
                this.SetVisibilityOfControls();
                return;
            }

            try
            {
                await this._connectionHelper.Connect(dataConnector);
                // A successful connect clears any earlier error, which hides the message panel on
                // the next visibility update.
                this.lblConnectorMessage.Text = System.String.Empty;
            }
            catch (System.Exception ex)
            {
                this.lblConnectorMessage.ShowError(ex, null);
            }
            finally
            {
                // Runs whether the connect succeeded or threw, so the file browser and the
                // editable state of the path box always match the helper's connected state, even
                // when an earlier connection is still open.
                if ((this._connectionHelper.IsConnected() == true))
                {
                    this._fileBrowser = new FileBrowser3(this._connectionHelper.GetSession(), this._connectionHelper.GetOutputWindowActivitiesCollector(), this._connectionHelper.GetIterator(), true, new string[] {
                                "Morph Files (*.morphJson, *.morph)"});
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
        
        private async System.Threading.Tasks.Task Disconnect()
        {
            try
            {
                await this._connectionHelper.Disconnect();
            }
            catch (System.Exception ex)
            {
                this.lblConnectorMessage.ShowError(ex, null);
            }
        }
    }
}
