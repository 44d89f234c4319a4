/*
 * Lets the user configure a transformation that exports selected columns to Tableau, either as a
 * file or to a server through a data connector. ShowPropertiesOverride loads the transformation's
 * values into the child controls and detaches their change handlers while doing so.
 * GetPropertyChangesOverride lists differences, Apply writes the values back, and Validate checks
 * them, each looking only at the fields of the active mode. In server mode, a change of mode,
 * connector or project runs ShowProjectsAndDataSources: it resolves the connector, then loads
 * project and data source choices through TableauServerMetadataDriver under the shared _cts token.
 * Nearly every state change ends in SetVisibilityOfControls, which shows or hides rows and
 * recalculates the layout.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Export to Tableau Server or file control
    /// </summary>
    internal partial class ExportTableauTransformationControl
    {
        /// <summary>
        /// Token source for the latest metadata request. StartAsyncOperation replaces it and
        /// CancelAsyncOperation cancels it; it stays null until the first request starts.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Connector resolved by GetDataConnector, or null when resolving it failed. When it is
        /// null, ShowProjects returns false for constant projects and ShowDataSources does not
        /// query the server.
        /// </summary>
        TableauDataConnectorBase _dataConnector;

        public ExportTableauTransformationControl()
        {
            InitializeComponent();
            Loaded += new System.Windows.RoutedEventHandler(control_Loaded);
            // The FileExistsAction property casts the selected index to this enum and back, so the
            // loaded items must keep the enum's order and numeric values.
            rsFileExistsAction.LoadEnumItems<FileExistsActionWithRename>();
        }

        #region Standard methods

        private void control_Loaded(object sender, EventArgs e)
        {
            ctlFileName.ShowOpenButton(Properties.SystemMessages.SELECT_FILE_SAVE, this.GetProject(), null);
        }

        #region Casted transformation

        /// <summary>
        /// Recasts GetAction on every access, so the result always reflects the action currently
        /// bound to the control.
        /// </summary>
        public Morph.CSContracts.Transformations.ExportTableauTransformation CastedTransformation
        {
            get { return ((Morph.CSContracts.Transformations.ExportTableauTransformation)(this.GetAction())); }
        }

        #endregion

        /// <summary>
        /// displays properties of the transformation
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is shown only when the transformation's first input has not
            // been calculated.
            WpfUtil.SetVisibility(!CastedTransformation.IsFirstInputCalculated, lblPrevalidation);

            // if we set the IsChecked property to the radio button and  CheckChanged event is assigned,  CheckChanged event is executed
            // and this set the Mode property, but the value of the Mode is not correct initilized. We are removing it for
            // initialize the values and after that we will subcribe the event
            this.rbModeFile.Checked -= this.rbModeFile_Checked;
            this.rbModeServer.Checked -= this.rbModeServer_Checked;

            // Checking a radio button here does not start a server load or a relayout, because
            // both handlers are detached. The connector, project and data source fields have not
            // been loaded yet at this point.
            this.Mode = this.CastedTransformation.Mode;

            this.rbModeFile.Checked += this.rbModeFile_Checked;
            this.rbModeServer.Checked += this.rbModeServer_Checked;

            // file
            this.FileName = this.CastedTransformation.FileName.Clone();
            this.FileExistsAction = this.CastedTransformation.FileExistsAction;

            // Columns are loaded against the first input, so the list can offer that input's
            // columns.
            this.ctlColumns.LoadColumns(this.CastedTransformation.Columns, this.CastedTransformation.FirstInput);

            // Server
            this.ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            var df = this.CastedTransformation.DataConnectorDefinition.Clone();
            ArgumentGuard.AssertTypeIsCompatible<TableauDataConnectorBase>(df, false); // throw ex if not valid
            // The connectors are shown while SelectionChanged is detached. This keeps the initial
            // selection from starting a project load before the project and data source values are
            // set.
            this.ctlDataConnector.ShowConnectors(Morph.Server.Sdk.Helpers.SharedConnectorDataSetType.Tableau, this.GetProject(), df);
            this.ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;

            this.ctlProject.ValueChanged -= this.ctlProject_ValueOrTypeChanged;
            this.ctlProject.Modified -= this.ctlProject_ValueOrTypeChanged;
            // The project and data source values are set while their handlers are detached, so
            // loading them does not start server requests. The only load happens once, after all
            // fields are in place.
            this.ProjectName = this.CastedTransformation.ProjectName.Clone();
            this.ctlProject.ValueChanged += this.ctlProject_ValueOrTypeChanged;
            this.ctlProject.Modified += this.ctlProject_ValueOrTypeChanged;

            this.ctlDataSource.Modified -= this.ctlDataSource_TypeChanged;
            this.DataSource = this.CastedTransformation.DataSource.Clone();
            this.ctlDataSource.Modified += this.ctlDataSource_TypeChanged;

            this.OverwriteExistingDataSource = this.CastedTransformation.OverwriteExistingDataSource;

            // Only server mode needs choices from the server. It loads them once, now that the
            // connector, project and data source values are all set.
            if (this.Mode == TableauExportMode.Server)
            {
                this.ShowProjectsAndDataSources();
            }
            // Runs in both modes so the layout matches the loaded mode. ShowProjectsAndDataSources
            // also calls it, but only after awaiting.
            SetVisibilityOfControls();
        }

        /// <summary>
        /// sets an initial focus
        /// </summary>
        public override void SetInitialFocus()
        {
            this.ctlFileName.Focus();
        }

        /// <summary>
        /// Gets values of the controls before executing Apply method.
        /// 
        /// REMARK: Must return the same result, whether control data is changed or not
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // A null column selection means no changes are recorded at all, including mode, file
            // and server fields.
            if (this.ctlColumns.GetSelectedExportColumns() == null)
            {
                return;
            }

            // Only the fields of the active mode are compared, matching what Apply writes. Fields
            // of the other mode keep their stored values and never appear as changes.
            if (this.Mode != this.CastedTransformation.Mode) { propertyChanges.AddPropertyChange("Mode", this.CastedTransformation.Mode, this.Mode); }
            if (this.Mode == TableauExportMode.File)
            {
                if (!this.FileName.Equals(this.CastedTransformation.FileName)) { propertyChanges.AddPropertyChange("FileName", this.CastedTransformation.FileName, this.FileName); }
                if (this.FileExistsAction != this.CastedTransformation.FileExistsAction) { propertyChanges.AddPropertyChange("FileExistsAction", this.CastedTransformation.FileExistsAction, this.FileExistsAction); }
            }
            else
            {
                if (!this.DataConnectorDefinition.Equals(this.CastedTransformation.DataConnectorDefinition)) { propertyChanges.AddPropertyChange("DataConnectorDefinition", this.CastedTransformation.DataConnectorDefinition, this.DataConnectorDefinition); }
                if (!this.ProjectName.Equals(this.CastedTransformation.ProjectName)) { propertyChanges.AddPropertyChange("ProjectName", this.CastedTransformation.ProjectName, this.ProjectName); }
                if (!this.DataSource.Equals(this.CastedTransformation.DataSource)) { propertyChanges.AddPropertyChange("DataSource", this.CastedTransformation.DataSource, this.DataSource); }
                if (this.OverwriteExistingDataSource != this.CastedTransformation.OverwriteExistingDataSource) { propertyChanges.AddPropertyChange("OverwriteExistingDataSource", this.CastedTransformation.OverwriteExistingDataSource, this.OverwriteExistingDataSource); }
            }

            // SequenceEqual is order-sensitive, so reordering the same columns is reported as a
            // change. Columns are compared in both modes.
            if (!this.ctlColumns.GetSelectedExportColumns().SequenceEqual(this.CastedTransformation.Columns, new ExportColumnComparer()))
            {
                propertyChanges.AddPropertyChange("Columns", this.CastedTransformation.Columns, this.ctlColumns.GetSelectedExportColumns());
            }
        }

        /// <summary>
        /// saves all values to the transformation
        /// </summary>
        public override void Apply()
        {
            // After the mode is written, only the active mode's fields are copied. For example,
            // switching to File leaves the stored connector, project, data source and overwrite
            // flag unchanged.
            this.CastedTransformation.Mode = this.Mode;
            if (this.Mode == TableauExportMode.File)
            {
                this.CastedTransformation.FileName = this.FileName;
                this.CastedTransformation.FileExistsAction = this.FileExistsAction;
            }
            else
            {
                this.CastedTransformation.DataConnectorDefinition = this.DataConnectorDefinition;
                this.CastedTransformation.ProjectName = this.ProjectName;
                this.CastedTransformation.DataSource = this.DataSource;
                this.CastedTransformation.OverwriteExistingDataSource = this.OverwriteExistingDataSource;
            }

            // Columns are written in both modes.
            this.CastedTransformation.Columns = this.ctlColumns.GetSelectedExportColumns();
        }

        /// <summary>
        /// validates all values of the controls
        /// </summary>
        public override bool Validate()
        {
            // Checks run in order and stop at the first failure. The column selection is checked
            // last, after the mode-specific inputs.
            if (this.Mode == TableauExportMode.File)
            {
                if (!this.ctlFileName.Validate(null, null)) { return false; };
            }
            else
            {
                if (!this.ctlDataConnector.Validate(null)) { return false; };
                if (!this.ctlProject.Validate(Properties.SystemMessages.PROJECT, null)) { return false; }
                if (!this.ctlDataSource.Validate(Properties.SystemMessages.DATA_SOURCE, null)) { return false; }
            }

            if (!this.ctlColumns.ValidateHasSelection()) { return false; }
            return true;
        }

        /// <summary>
        /// Validates relative paths.
        /// </summary>
        public override bool ValidateRelativePath()
        {
            // Only file mode has a path to check, so server mode always passes.
            if (this.Mode == TableauExportMode.File)
            {
                return this.ctlFileName.ValidateRelativePath();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Disposes all objects in the control.
        /// </summary>
        public override void Dispose()
        {
            // Cancels a pending metadata request first, so its awaited call ends through the
            // OperationCanceledException handlers.
            CancelAsyncOperation();
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Sets visibility of all controls
        /// </summary>
        void SetVisibilityOfControls()
        {
            // file
            WpfUtil.SetVisibility(Mode == TableauExportMode.File, this.ctlFileName, this.tbFileExistsAction, this.rsFileExistsAction);

            // server
            WpfUtil.SetVisibility(Mode == TableauExportMode.Server, this.ctlDataConnector);
            // Server inputs depend on two messages. A connector message takes priority over
            // everything else, and the server message is considered only when there is none.
            if (Mode == TableauExportMode.Server)
            {
                // Any connector text, from GetDataConnector or a connector-list error, hides the
                // project and data source rows. For example, if resolving the connector throws,
                // its message is shown and the rows are hidden even when the connector
                // configuration is visible.
                bool isDataConnectorMessageShowed = !string.IsNullOrEmpty(this.lblConnectorMessage.Text);
                WpfUtil.SetVisibility(
                    this.ctlDataConnector.IsConfigurationVisible() && !isDataConnectorMessageShowed,
                    this.tbProject, ctlProject, btnRefreshProjects,
                    this.tbDataSource, ctlDataSource, btnRefreshDataSources, 
                    this.chkOverwriteExistingDataSource);

                WpfUtil.SetVisibility(isDataConnectorMessageShowed, this.lblConnectorMessage);
                if (!isDataConnectorMessageShowed) 
                {
                    // lblServerMessage's visibility is updated only here, so it changes only while
                    // no connector message is shown.
                    var serverMessageShowed = !string.IsNullOrEmpty(this.lblServerMessage.Text);
                    WpfUtil.SetVisibility(serverMessageShowed, this.lblServerMessage);
                }
            }
            else // file
            {
                // File mode hides every server-only element, including both message labels,
                // whatever their text.
                WpfUtil.SetVisibility(false, this.tbProject, ctlProject, btnRefreshProjects, this.tbDataSource, ctlDataSource, btnRefreshDataSources,  this.chkOverwriteExistingDataSource, this.lblConnectorMessage, this.lblServerMessage);
            }

            // redraw
            this.GetContext().Recalculate();
        }

        /// <summary>
        /// Sets the availability of refresh buttons
        /// </summary>
        void SetAvailabilityOfRefreshButtons()
        {
            // A button is enabled only for a Constant value, because only constant values are
            // listed from the server. Non-constant projects skip loading in ShowProjects.
            this.btnRefreshDataSources.IsEnabled = this.DataSource.Type == TypifiedTextType.Constant;
            this.btnRefreshProjects.IsEnabled = this.ProjectName.Type == TypifiedTextType.Constant;
        }

        #region Properties

        private TableauExportMode Mode
        {
            // Anything other than rbModeFile being checked counts as Server.
            get { return this.rbModeFile.IsChecked.Value ? TableauExportMode.File : TableauExportMode.Server; }
            set
            {
                if (value == TableauExportMode.File)
                {
                    this.rbModeFile.IsChecked = true;
                }
                else
                {
                    this.rbModeServer.IsChecked = true;
                }
            }
        }

        private TypifiedPath FileName
        {
            get { return this.ctlFileName.TypifiedPath; }
            set { this.ctlFileName.TypifiedPath = value; }
        }

        private FileExistsActionWithRename FileExistsAction
        {
            // Relies on the item order set up in the constructor; index 0 maps to the enum member
            // whose value is 0.
            get { return (FileExistsActionWithRename)rsFileExistsAction.SelectedIndex; }
            set { rsFileExistsAction.SelectedIndex = (int)value; }
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            // Computed on every read from the connector control. It has no setter, so
            // ShowPropertiesOverride sets the selection through ShowConnectors instead.
            get { return this.ctlDataConnector.ExportSelectedConnector(); }
        }

        private TypifiedText ProjectName
        {
            get { return this.ctlProject.TypifiedText; }
            set { this.ctlProject.TypifiedText = value; }
        }

        private TypifiedText DataSource
        {
            get { return this.ctlDataSource.TypifiedText; }
            set { this.ctlDataSource.TypifiedText = value; }
        }

        private bool OverwriteExistingDataSource
        {
            get { return this.chkOverwriteExistingDataSource.IsChecked.Value; }
            set { this. chkOverwriteExistingDataSource.IsChecked = value; }
        }
        #endregion

        #region Events

        /// <summary>
        /// Switching to file only relays out the controls. Switching to server starts the full
        /// connector, project and data source load.
        /// </summary>
        private void rbModeFile_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        private void rbModeServer_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ShowProjectsAndDataSources();
        }

        private void ctlDataConnector_SelectionChanged(object sender, System.EventArgs e)
        {
            this.ShowProjectsAndDataSources();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // The error text is appended to a fixed prefix. Because the label text is now
            // non-empty, SetVisibilityOfControls hides the project and data source inputs until
            // GetDataConnector clears it.
            this.lblConnectorMessage.Text = Properties.SystemMessages.ERR_LOADING_CONNECTORS + e.Value;
            SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            // Recalculates the layout only; no server request is made.
            this.GetContext().Recalculate();
        }

        /// <summary>
        /// A Constant project reloads everything, which cancels the previous request first. Any
        /// other type reloads only the data sources, resolving the project name when they are
        /// queried.
        /// </summary>
        private async void ctlProject_ValueOrTypeChanged(object sender, System.EventArgs e)
        {
            this.SetAvailabilityOfRefreshButtons();
            if (this.ProjectName.Type == TypifiedTextType.Constant)
            {
                this.ShowProjectsAndDataSources();
            }
            else
            {
                await ShowDataSources();
            }
        }

        /// <summary>
        /// Only switching the data source to Constant reloads the choices; other types only update
        /// the refresh buttons.
        /// </summary>
        private async void ctlDataSource_TypeChanged(object sender, System.EventArgs e)
        {
            this.SetAvailabilityOfRefreshButtons();
            if (this.DataSource.Type == TypifiedTextType.Constant)
            {
                await ShowDataSources();
            }
        }

        #endregion

        #region GetTableauDataConnector

        /// <summary>
        /// Gets instance of the Tableau data connector 
        /// </summary>
        void GetDataConnector()
        {
            try
            {
                // Success clears any earlier connector message. A failure stores its message
                // instead, which SetVisibilityOfControls uses to hide the server inputs; the
                // finally block relays out in both cases.
                _dataConnector = this.ctlDataConnector.ExportSelectedConnector<TableauDataConnectorBase>();
                this.lblConnectorMessage.Text = string.Empty;
            }
            catch (Exception ex)
            {
                _dataConnector = null;
                this.lblConnectorMessage.Text = ex.Message;
            }
            finally
            {
                SetVisibilityOfControls();
            }
        }

        #endregion

        #region Projects

        /// <summary>
        /// Initialize the project control before an async operation occurs
        /// </summary>
        void InitializeProjectControlBeforeAsyncOperation()
        {
            // Before a request, the list is seeded with the current constant value so it stays
            // shown while loading. For a missing or non-constant value, the list is emptied.
            if (this.ProjectName.HasValue && this.ProjectName.Type == TypifiedTextType.Constant)
            {
                this.ctlProject.SetChoices(new List<string>() { this.ProjectName.Value }); // init data with the selected value
            }
            else
            {
                this.ctlProject.SetChoices(new List<string>()); // empty input
            }
        }

        /// <summary>
        /// Initialize the data source control before an async operation occurs
        /// </summary>
        void InitializeDataSourceControlBeforeAsyncOperation()
        {
            if (this.DataSource.HasValue && this.DataSource.Type == TypifiedTextType.Constant)
            {
                this.ctlDataSource.SetChoices(new List<string>() { this.DataSource.Value }); // init data with the selected value
            }
            else
            {
                this.ctlDataSource.SetChoices(new List<string>()); // empty input
            }
        }

        /// <summary>
        /// Shows the projects and data sources
        /// </summary>
        async void ShowProjectsAndDataSources()
        {
            // Order matters: cancel the previous request, resolve the connector, update the
            // buttons, seed both lists, then load. Data sources load only if ShowProjects returns
            // true and a project is set. For example, a constant project with a null connector
            // stops after ShowProjects.
            CancelAsyncOperation();
            GetDataConnector();
            SetAvailabilityOfRefreshButtons();

            InitializeProjectControlBeforeAsyncOperation();
            InitializeDataSourceControlBeforeAsyncOperation();

            // A non-constant project makes ShowProjects return true without a request, so data
            // sources still load when the project has a value.
            if (await this.ShowProjects() && this.ProjectName.HasValue)
            {
                await ShowDataSources();
            }
        }

        /// <summary>
        /// Shows the projects.
        /// </summary>
        async Task<bool> ShowProjects()
        {
            // Reseeds the list because this method also runs on its own, after the project value
            // changes.
            InitializeProjectControlBeforeAsyncOperation();
            if (this.ProjectName.Type != TypifiedTextType.Constant)
            {
                return true;
            }

            if (this._dataConnector == null)
            {
                return false;
            }

            try
            {
                StartAsyncOperation();
                // A driver with the default version is created for each request, using the
                // connector resolved earlier and the token created by StartAsyncOperation.
                var driver = TableauServerMetadataDriver.CreateWithDefaultVersion(this._dataConnector);
                this.ctlProject.SetChoices(await driver.GetProjectsAsync(this._cts.Token));
                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns false without a message, so the caller skips loading data
                // sources.
                return false;
            }
            catch (Exception ex)
            {
                // Other errors appear in the server message label and also stop the data source
                // load.
                this.lblServerMessage.ShowError(ex, null);
                return false;
            }
            finally
            {
                // Restores the button and relays out on success, error and cancellation alike.
                StopAsyncOperation();
            }
        }

        #endregion

        #region Data sources

        /// <summary>
        /// Shows the data sources.
        /// </summary>
        async Task ShowDataSources()
        {
            InitializeDataSourceControlBeforeAsyncOperation();
            // Loads only for a constant data source, a resolved connector and a set project. The
            // project itself may be non-constant, because it is resolved against the project
            // parameters below.
            if (this.DataSource.Type == TypifiedTextType.Constant && this._dataConnector != null && this.ProjectName.HasValue)
            {
                try
                {
                    var projectName = this.ProjectName.GetTextValue(this.GetProject().Parameters);
                    this.StartAsyncOperation();
                    var driver = TableauServerMetadataDriver.CreateWithDefaultVersion(this._dataConnector);
                    this.ctlDataSource.SetChoices(await driver.GetDatasourcesAsync(projectName, this._cts.Token));
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Errors are shown in the same server message label used for project loading.
                    this.lblServerMessage.ShowError(ex, null);
                }
                finally
                {
                    this.StopAsyncOperation();
                }
            }
        }

        #endregion

        #region Async operation

        /// <summary>
        /// Starts async operation
        /// </summary>
        void StartAsyncOperation()
        {
            // Each request gets a fresh token source. Only ShowProjectsAndDataSources and Dispose
            // cancel the previous one.
            this._cts = new CancellationTokenSource();
            // Only the data source refresh button is disabled, for project requests as well as
            // data source requests.
            this.btnRefreshDataSources.DisableExecutingButton();
            // Clearing the text makes the following relayout hide the server message from the
            // previous request.
            this.lblServerMessage.Text = string.Empty;
            SetVisibilityOfControls();
        }

        /// <summary>
        /// Stops async operation
        /// </summary>
        void StopAsyncOperation()
        {
            this.btnRefreshDataSources.RestoreExecutingButton();
            SetVisibilityOfControls();
        }

        /// <summary>
        /// Cancels async operation
        /// </summary>
        void CancelAsyncOperation()
        {
            // Before any request has started, _cts is null and nothing happens.
            this._cts?.Cancel();
        }
        #endregion

        #region Buttons

        private void btnRefreshProjects_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reloads projects and then data sources, cancelling any pending request first.
            ShowProjectsAndDataSources();
        }

        private async void btnRefreshDataSources_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reloads only the data sources. It does not cancel an earlier request, but it does
            // replace the shared token source.
            await ShowDataSources();
        }

        #endregion
    }
}
