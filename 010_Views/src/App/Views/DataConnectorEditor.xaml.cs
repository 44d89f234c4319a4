using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Wrappers;
using Morph.DataConnectors;
using Morph.Parameters;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class DataConnectorEditor : UserControl
    {

        #region Member Variables
        // member variables

        /// <summary>
        /// The DataConnectorDefinition instance being configured.
        /// </summary>
        private DataConnectorDefinition _dataConnector;

        /// <summary>
        /// The Project instance being configured.
        /// </summary>
        private Project _project;

        /// <summary>
        /// The Project Source Identifier
        /// </summary>
        private string _projectSourceID;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataConnectorEditor"/> UserControl.
        /// </summary>
        public DataConnectorEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the instance of the DataConnectorDefinition being configured.
        /// </summary>
        public DataConnectorDefinition GetDataConnectorDefinition()
        {
            return _dataConnector;
        }

        /// <summary>
        /// Sets the instance of the DataConnectorDefinition being configured.
        /// </summary>
        private void SetDataConnectorDefinition(DataConnectorDefinition value)
        {
            this._dataConnector = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the information about the data connector being configured is shown.
        /// </summary>
        public bool Hide_Unsupported_Controls { get; set; } = true;

        /// <summary>
        /// Initializes overall control, with the values to populate it.
        /// </summary>
        /// <param name="projectSourceID">The Project Source Identifier</param>
        /// <param name="project">The Project being configured.</param>
        /// <param name="dataConnectorDefinition">The DataConnectorDefinition instance to configure.</param>
        public void Initialize(string projectSourceID, Project project, DataConnectorDefinition dataConnectorDefinition)
        {
            // Only the project and the definition are required; projectSourceID may be null and is
            // passed on as given. Later members read _project whenever the definition is non-null,
            // and both are set together here.
            if (project == null || dataConnectorDefinition == null)
            {
                throw new Exception(MorphResources.DataConnectorCallbackNullError);
            }

            this._projectSourceID = projectSourceID;
            this._project = project;
            SetDataConnectorDefinition(dataConnectorDefinition);

            // The handler is detached while the combobox is seeded, so the programmatic selection
            // does not write into the definition's Name or raise DataConnectorChanged. Detaching
            // first also keeps exactly one subscription when Initialize runs again, because
            // removing a handler that was never added does nothing.
            this.dataConnectorParameterComboboxControl.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.ParameterComboBox_SelectionChanged);
            if (GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Parameter)
            {
                // Only a Parameter definition's Name is a parameter name; other types start the
                // parameter box with no selection.
                dataConnectorParameterComboboxControl.Initialize(GetDataConnectorDefinition().Name);
            }
            else
            {
                dataConnectorParameterComboboxControl.Initialize(null);
            }
            this.dataConnectorParameterComboboxControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ParameterComboBox_SelectionChanged);

            // The same guard applies to the connector combobox: seeding it must not run
            // UpdateDefinition, which would overwrite Name and IsShared.
            this.DataConnector_Combobox.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(DataConnectorComboBox_SelectionChanged);

            if (GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Inline)
            {
                DataConnector_Combobox.Initialize(_projectSourceID, _project, GetDataConnectorDefinition().Name, GetDataConnectorDefinition().IsShared, false);
            }
            else
            {
                DataConnector_Combobox.Initialize(_projectSourceID, _project, null, false, false);
            }

            this.DataConnector_Combobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(DataConnectorComboBox_SelectionChanged);

            // Setting SelectedIndex below must not reach the type handler, which would rewrite
            // Type, Name and IsShared from the controls.
            dataConnectorTypeControl.SelectionChanged -= new System.EventHandler(DataConnectorType_RadioButtonGroup_SelectionChanged);

            // Index mapping, matched by the type handler: 0 is Inline, 1 is a shared parameter and
            // 2 is a non-shared parameter. Any non-Inline type lands on 1 or 2 by IsShared alone.
            if (GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Inline)
            {
                dataConnectorTypeControl.SelectedIndex = 0;
            }
            else
            {
                if (GetDataConnectorDefinition().IsShared)
                {
                    dataConnectorTypeControl.SelectedIndex = 1;
                }
                else
                {
                    dataConnectorTypeControl.SelectedIndex = 2;
                }
            }

            dataConnectorTypeControl.SelectionChanged += new System.EventHandler(DataConnectorType_RadioButtonGroup_SelectionChanged);

            this.ShowOrHideControls();
            PopulateDataConnectorInfo();

            // Seeds the new-parameter value with the inline connector's name, as UpdateDefinition
            // does on every inline change.
            if (GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Inline)
            {
                dataConnectorParameterComboboxControl.NewParameterValue = GetDataConnectorDefinition().Name;
            }
        }

        /// <summary>
        /// Shows or hides various controls based on the current DataConnectorBase instance being configured.
        /// </summary>
        private void ShowOrHideControls()
        {
            // At most one selector is visible; a type that is neither Inline nor Parameter hides
            // both.
            WpfUtil.SetVisibility(GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Inline, DataConnector_Combobox);
            WpfUtil.SetVisibility(GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Parameter, dataConnectorParameterComboboxControl);
        }

        /// <summary>
        /// Populates the information about the current DataConnectorBase instance being configured.
        /// </summary>
        private void PopulateDataConnectorInfo()
        {
            // When Hide_Unsupported_Controls is false, the info panel is never refreshed and
            // SelectionChanged is not raised from here.
            if (!Hide_Unsupported_Controls)
            {
                return;
            }

            // WPF IsVisible is true only when the control and all its ancestors are shown. While
            // the editor itself is hidden or not yet loaded, the comparison below therefore sees
            // no change.
            bool isVisible = dataConnectotInfoControl.IsVisible;

            if (GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Parameter)
            {
                WpfUtil.SetVisibility(false, dataConnectotInfoControl);
            }
            else
            {
                // Cleared first so that a failed or null lookup does not leave the previous
                // connector's note or documentation link in place.
                dataConnectotInfoControl.Note = string.Empty;
                dataConnectotInfoControl.SetDocumentationLink(null);
                // Lookup failures are swallowed, and the panel shows whatever note and link
                // remain.
                try
                {
                    var dataConnectorInfo = ConnectorCatalog.GetPluginsForApp();
                    var dataConnector = GetDataConnectorDefinition().GetDataConnector(dataConnectorInfo, _project.DataConnectors, _project.SelectedModule.Parameters);
                    if (dataConnector != null)
                    {
                        dataConnectotInfoControl.Note = dataConnector.Note;
                        dataConnectotInfoControl.SetDocumentationLink(dataConnector.DocumentationLink);
                    }
                }
                catch { }

                // Shown if either a note or a documentation link is present.
                WpfUtil.SetVisibility((!string.IsNullOrEmpty(dataConnectotInfoControl.Note) || !string.IsNullOrEmpty(dataConnectotInfoControl.GetDocumentationLink())), dataConnectotInfoControl);
            }

            // SelectionChanged fires only when the panel's visibility actually flipped, so hosts
            // can redo their layout.
            if (isVisible != dataConnectotInfoControl.IsVisible)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Shows various errors for the connector.
        /// </summary>
        /// <param name="ex">The exception containing details of the connector.</param>
        private void ShowErrors(Exception ex)
        {
            // Passing null clears the banner; visibility follows whatever text SetError leaves.
            Error_Textbox.SetError(ex, null);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(Error_Textbox.Text), Error_Textbox);
        }

        /// <summary>
        /// Tests the text of the parameter.
        /// </summary>
        /// <param name="text">Text to test.</param>
        /// <returns>True if valid, otherwise False.</returns>
        public bool TestParameterText(string text)
        {
            // Null or empty input is tested as the DataConnectorNameInvalid resource text instead
            // of being rejected here.
            if (string.IsNullOrEmpty(text))
            {
                text = MorphResources.DataConnectorNameInvalid;
            }

            // Every non-Inline type is tested by the parameter combobox; the parameterless
            // overload below sends only Parameter there.
            if (GetDataConnectorDefinition().Type != DataConnectorDefinitionType.Inline)
            {
                return dataConnectorParameterComboboxControl.TestParameterText(text, null);
            }
            else
            {
                return DataConnector_Combobox.TestParameterText(text, null);
            }
        }

        /// <summary>
        /// Tests the text of the parameter.
        /// </summary>
        public void TestParameterText()
        {
            // A null definition, or any type other than Parameter, falls through to the connector
            // combobox.
            if (GetDataConnectorDefinition() != null && GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Parameter)
            {
                dataConnectorParameterComboboxControl.TestParameterTextSilent();
            }
            else
            {
                DataConnector_Combobox.TestParameterTextSilent();
            }
        }

        /// <summary>
        /// Configures the DataConnector associated with the DataConnectorEditor.
        /// </summary>
        /// <param name="showDialog">True to show dialog panel for connector configuration, otherwise false.</param>
        /// <param name="autoSave">True to automatically save the Data Connector after configuration, otherwise false.</param>
        public void ConfigureDataConnector(bool showDialog, bool autoSave)
        {
            // Only Inline definitions are configured; a null definition or a parameter reference
            // does nothing.
            if (GetDataConnectorDefinition() != null && GetDataConnectorDefinition().Type == DataConnectorDefinitionType.Inline)
            {
                if (showDialog)
                {
                    SharedConnectorRegistry.UpdateSQLConnection(GetDataConnectorDefinition().Name, GetDataConnectorDefinition().IsShared);
                }

                // SaveProjectFile is called only for shared connectors and only when autoSave is
                // set.
                if (autoSave && GetDataConnectorDefinition().IsShared)
                {
                    AppShell.GetInstance().SaveProjectFile(GetDataConnectorDefinition().Name);
                }
            }
        }

        /// <summary>
        /// Updates the definition's Name depending its type.
        /// </summary>
        private void UpdateDefinition()
        {
            // With no selection, the definition is reset to an unnamed, non-shared connector.
            if (DataConnector_Combobox.GetSelectedDataConnectorComboBoxItem() != null)
            {
                GetDataConnectorDefinition().Name = DataConnector_Combobox.GetSelectedDataConnectorComboBoxItem().Name;
                GetDataConnectorDefinition().IsShared = DataConnector_Combobox.GetSelectedDataConnectorComboBoxItem().IsShared;
            }
            else
            {
                GetDataConnectorDefinition().Name = string.Empty;
                GetDataConnectorDefinition().IsShared = false;
            }

            // Keeps the parameter combobox's new-parameter value in step with the inline choice.
            dataConnectorParameterComboboxControl.NewParameterValue = GetDataConnectorDefinition().Name;
        }

        #region Event Handlers

        /// <summary>
        /// Event called when the data connector type selection has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">System.EventArgs instance containing the event data.</param>
        private void DataConnectorType_RadioButtonGroup_SelectionChanged(object sender, EventArgs e)
        {
            // Ignores selection changes that arrive before Initialize has set a definition.
            if (GetDataConnectorDefinition() != null)
            {
                if (dataConnectorTypeControl.SelectedIndex == 0)
                {
                    GetDataConnectorDefinition().Type = DataConnectorDefinitionType.Inline;
                    UpdateDefinition();
                }
                else
                {
                    // Indexes 1 and 2 both mean Parameter and differ only in IsShared. Name comes
                    // from the parameter combobox's current selection.
                    GetDataConnectorDefinition().Type = DataConnectorDefinitionType.Parameter;
                    GetDataConnectorDefinition().Name = dataConnectorParameterComboboxControl.SelectedValue;
                    GetDataConnectorDefinition().IsShared = dataConnectorTypeControl.SelectedIndex == 1;
                }

                ShowOrHideControls();
                PopulateDataConnectorInfo();
                OnDataConnectorChanged();
            }
        }

        /// <summary>
        /// Event called when the ParameterComboBox control has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">System.Windows.Controls.SelectionChangedEventArgs instance containing the event data.</param>
        private void ParameterComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // No null check is needed: this handler is attached only in Initialize, after the
            // definition has been set.
            GetDataConnectorDefinition().Name = dataConnectorParameterComboboxControl.SelectedValue;
            OnDataConnectorChanged();
        }

        /// <summary>
        /// Event called when the DataConnectorComboBox control has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">System.Windows.Controls.SelectionChangedEventArgs instance containing the event data.</param>
        private void DataConnectorComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // UpdateDefinition must run first so the info panel is built from the new Name and
            // IsShared.
            UpdateDefinition();
            PopulateDataConnectorInfo();
            OnDataConnectorChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Event called when the data connector failed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">ExceptionEventArgs instance containing the event data.</param>
        private void DataConnectorChangedFailed(object sender, ExceptionEventArgs e)
        {
            // When CanConnect is false, the error banner is left untouched but both events are
            // still raised.
            if (CanConnect)
            {
                ShowErrors(e.GetError());
            }

            OnSelectionChanged();
            // The failure is forwarded to hosts through DataConnectorChanging.
            OnDataConnectorChanging(e);
        }

        /// <summary>
        /// Event called when the data connector completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">System.EventArgs instance containing the event data.</param>
        private void DataConnectorChangedCompleted(object sender, EventArgs e)
        {
            // A successful change clears any earlier error before listeners are notified.
            ShowErrors(null);
            OnSelectionChanged();
            OnLoadedSetToDesign(e);
        }

        /// <summary>
        /// Gets the item selected in the data connector selector.
        /// </summary>
        public DataConnectorComboBoxItem GetSelectedDataConnectorComboBoxItem()
        {
            return DataConnector_Combobox.GetSelectedDataConnectorComboBoxItem();
        }

        /// <summary>
        /// Selects the item in the data connector selector.
        /// </summary>
        public void SetSelectedDataConnectorComboBoxItem(DataConnectorComboBoxItem value)
        {
            DataConnector_Combobox.SetSelectedDataConnectorComboBoxItem(value);
        }

        /// <summary>
        /// Gets the connector selected in the UI control.
        /// </summary>
        public T GetSelectedConnector<T>() where T : DataConnectorBase
        {
            // A non-null definition means Initialize has run, so _project is set here.
            if (GetDataConnectorDefinition() != null)
            {
                var availableDataConnectors = ConnectorCatalog.GetPluginsForApp();
                return GetDataConnectorDefinition().GetDataConnector<T>(availableDataConnectors, _project.DataConnectors, _project.SelectedModule.Parameters);
            }

            // T is constrained to a class, so this is null.
            return default(T);
        }

        /// <summary>
        /// Gets the connector selected in the UI control.
        /// </summary>
        public DataConnectorBase GetSelectedConnector()
        {
            // Unlike the generic overload, this one passes _projectSourceID to the lookup.
            if (GetDataConnectorDefinition() != null)
            {
                var availableDataConnectors = ConnectorCatalog.GetPluginsForApp();
                return GetDataConnectorDefinition().GetDataConnector(_projectSourceID, availableDataConnectors, _project.DataConnectors, _project.SelectedModule.Parameters);
            }

            return null;
        }

        /// <summary>
        /// Returns true if the DataConnector has a name.
        /// </summary>
        public bool HasName()
        {
            return GetDataConnectorDefinition() != null && !string.IsNullOrEmpty(GetDataConnectorDefinition().Name);
        }

        /// <summary>
        /// True if the field name is visible, otherwise False.
        /// </summary>
        public bool FieldNameIsVisible
        {
            // Hidden and Collapsed both read as false.
            get { return fieldName_Textblock.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, fieldName_Textblock); }
        }

        /// <summary>
        /// Returns width of data connector column
        /// </summary>
        public GridLength DataConnectorColumnWidth
        {
            get { return DataConnector_Column.Width; }
            set { DataConnector_Column.Width = value; }
        }

        /// <summary>
        /// True to show the errors reported for the data connector, otherwise False.
        /// </summary>
        public bool CanConnect { get; set; } = true;

        /// <summary>
        /// Gets the callback for comboBox_InitializeInLoadedEvent_ExternalIsMatchCallback, for the DataConnectorComboBox control.
        /// </summary>
        /// <returns>System.Func(Of Morph.CSContracts.DataConnectors.DataConnectorBase, bool>.</returns>
        public Func<DataConnectorBase, bool> GetComboBoxInitializeInLoadedEventExternalIsMatchCallback()
        {
            return DataConnector_Combobox.ExternalIsMatchCallback;
        }

        /// <summary>
        /// Sets the callback for comboBox_InitializeInLoadedEvent_ExternalIsMatchCallback, for the DataConnectorComboBox control.
        /// </summary>
        /// <param name="value">System.Func(Of Morph.CSContracts.DataConnectors.DataConnectorBase, bool>.</param>
        public void SetComboBoxInitializeInLoadedEventExternalIsMatchCallback(Func<DataConnectorBase, bool> value)
        {
            this.DataConnector_Combobox.ExternalIsMatchCallback = value;
        }

        /// <summary>
        /// Gets an instance of the ParameterProvider object for the given DataConnector.
        /// </summary>
        public ParameterProvider GetParameterProvider()
        {
            return dataConnectorParameterComboboxControl.ParametersProvider;
        }

        /// <summary>
        /// Sets the ParameterProvider for the DataConnector's properties.
        /// </summary>
        /// <param name="parameters">ParameterProvider instance.</param>
        public void SetParameterProvider(ParameterProvider parameters)
        {
            dataConnectorParameterComboboxControl.ParametersProvider = parameters;
            // The module-level label is used only for a ConnectorParameterProvider; any other
            // provider, including null, gets the project label.
            dataConnectorTypeControl.ParameterHeader = parameters is ConnectorParameterProvider ? MorphResources.ModuleParameter : MorphResources.ProjectParameter;
        }

        /// <summary>
        /// Event called when the Data Connector control has changed.
        /// </summary>
        public event EventHandler DataConnectorChanged;

        /// <summary>
        /// Event called when the displayed information has changed.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Event called when the data connector has failed.
        /// </summary>
        public event ErrorEventHandler DataConnectorChanging;

        /// <summary>
        /// Event called when the data connector has completed.
        /// </summary>
        public event EventHandler LoadedSetToDesign;

        /// <summary>
        /// Called when the data connector property changes.
        /// </summary>
        /// <param name="e">System.EventArgs instance containing the event data.</param>
        protected void OnDataConnectorChanged(EventArgs e)
        {
            DataConnectorChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Called when the data connector property changes.
        /// </summary>
        protected void OnDataConnectorChanged()
        {
            OnDataConnectorChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Called when the data connector has failed.
        /// </summary>
        /// <param name="e">ExceptionEventArgs instance containing the event data.</param>
        protected void OnDataConnectorChanging(ExceptionEventArgs e)
        {
            DataConnectorChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Called when the displayed information has changed.
        /// </summary>
        /// <param name="e">System.EventArgs instance containing the event data.</param>
        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Called when the displayed information has changed.
        /// </summary>
        protected void OnSelectionChanged()
        {
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Called when the data connector has completed.
        /// </summary>
        /// <param name="e">System.EventArgs instance containing the event data.</param>
        protected void OnLoadedSetToDesign(EventArgs e)
        {
            LoadedSetToDesign?.Invoke(this, e);
        }

        #endregion
    }
}
