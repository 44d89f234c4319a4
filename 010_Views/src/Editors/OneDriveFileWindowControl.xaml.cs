using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;


namespace Editors
{
    /// <summary>
    /// Edits a web location; either a data connector or a base location
    /// </summary>
    internal sealed partial class WebLocationEditor : UserControl
    {
        /// <summary>
        /// The Project  
        /// </summary>
        Project ProjectForProject = null;

        /// <summary>
        /// The dataset Project  
        /// </summary>
        MetaDataset DatasetForProject = null;

        /// <summary>
        /// Private flag to help while programmatically initializing via members;
        /// we don't want to send events etc.
        /// </summary>
        private bool PrivateWebLocationInitializing = false;

        /// <summary>
        /// The web location being edited
        /// </summary>
        private WebLocationDefinition WebLocationDefinition = null;

        /// <summary>
        /// Handlers told when the data connector has changed
        /// </summary>
        private EventHandler ConnectorChangedHandlers;

        /// <summary>
        /// Handlers told when any setting has changed
        /// </summary>
        private EventHandler SettingsChangedHandlers;

        /// <summary>
        /// Raised when the visible layout may have changed
        /// </summary>
        public event EventHandler LayoutChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public WebLocationEditor()
        {
            this.InitializeComponent();

            this.LocationBox.InitializeEditor();
        }

        /// <summary>
        /// Project property
        /// </summary>
        /// <returns></returns>
        public Project GetProject()
        {
            return this.ProjectForProject;
        }

        /// <summary>
        /// Project property
        /// </summary>
        /// <param name="project"></param>
        public void SetProject(Project project)
        {
            this.ProjectForProject = project;
        }

        /// <summary>
        /// Dataset property
        /// </summary>
        /// <returns></returns>
        public MetaDataset GetMetaDataset()
        {
            return this.DatasetForProject;
        }

        /// <summary>
        /// Dataset property
        /// </summary>
        /// <param name="dataset"></param>
        public void SetMetaDataset(MetaDataset dataset)
        {
            this.DatasetForProject = dataset;
        }

        /// <summary>
        /// Is the control being initialized from a WebLocationDefinition
        /// </summary>
        private bool Get_IsInitializing()
        {
            return this.PrivateWebLocationInitializing;
        }

        /// <summary>
        /// Set or reset the
        ///  Is the control being initialized from a WebLocationDefinition
        /// </summary>
        private void Set_IsInitializing(bool v)
        {
            this.PrivateWebLocationInitializing = v;
        }

        /// <summary>
        /// Given a WebLocation definition, initializes the control to reflect that location's settings
        /// </summary>
        private void Do_InitializeFromWebLocationDefinition()
        {
            // Nothing is loaded until a definition is set; the controls keep their previous state.
            if (this.WebLocationDefinition == null) return;

            // Suppresses the change handlers while controls are filled, so loading is not written
            // back or raised as a user edit.
            this.Set_IsInitializing(true);

            // The resolved connector is discarded; the call is made only for its effect on the
            // cache.
            ConnectorCache.Resolve<WebLocationDataConnector>(this.WebLocationDefinition.DataConnectorDefinition, false);

            // Clones go to the controls so the definition changes only through the change
            // handlers.
            this.ConnectorSelector.Initialize("DataSource", this.GetProject(), this.WebLocationDefinition.DataConnectorDefinition.Clone());
            this.Do_SetTypifiedText(this.WebLocationDefinition.BaseUrl.Clone());
            // The type is set after the connector and URL, and visibility and description follow
            // it because both read the current type.
            this.SetLocationType(this.WebLocationDefinition.Type);
            this.Do_SetContainerVisibilityFromWebLocationType();
            this.Do_SetLocationTypeSelectionText();

            // Not reset in a finally block, so an exception above leaves change events suppressed.
            this.Set_IsInitializing(false);
        }

        /// <summary>
        /// Validate the required fields
        /// </summary>
        public bool ValidateLocation()
        {
            // Only the field of the current type is validated; any other type passes.
            if (this.GetLocationType() == WebLocationType.WeblocationTypeDatabaseConnector)
            {
                if (!this.ConnectorSelector.ValidateRequired(null))
                    return false;
            }
            else if (this.GetLocationType() == WebLocationType.WeblocationTypeUrl)
            {
                if (!this.LocationBox.ValidateRequired(this.Do_Localize("InputBaseLocation"), null))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Focus the control that matches the location type
        /// </summary>
        public void FocusFirstField()
        {
            // Reads the stored definition, not the selector, so focus goes to the URL box when
            // there is no definition.
            if (this.WebLocationDefinition != null && this.WebLocationDefinition.Type == WebLocationType.WeblocationTypeDatabaseConnector)
            {
                this.ConnectorSelector.Focus();
            }
            else
            {
                this.LocationBox.FocusEditor();
            }
        }

        /// <summary>
        /// According to the location type, set the appropriate panels visible or collapsed
        /// </summary>
        private void Do_SetContainerVisibilityFromWebLocationType()
        {
            // The error block is shown only while it holds text, so clearing Text hides it on the
            // next call.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.ErrorBlock.Text), this.ErrorBlock);
            WpfUtil.SetVisibility(this.GetLocationType() == WebLocationType.WeblocationTypeDatabaseConnector, this.ConnectorSelector);
            WpfUtil.SetVisibility(this.GetLocationType() == WebLocationType.WeblocationTypeUrl, this.LocationBox);
            // Raised on every call, since the visible rows and so the control's height may have
            // changed.
            this.RaiseLayoutChanged();
        }

        /// <summary>
        /// Update the text which describes the location type
        /// </summary>
        private void Do_SetLocationTypeSelectionText()
        {
            this.TypeDescriptionBlock.Text = EnumUtil.GetEnumDescription(this.GetLocationType());
        }

        /// <summary>
        /// Get the web-location type from the selection control
        /// </summary>
        public WebLocationType GetLocationType()
        {
            // The enum values must match the radio item order, because the selected index is cast
            // straight to the type.
            return (WebLocationType)this.LocationTypeHolder.SelectedItemIndex;
        }

        /// <summary>
        /// Set the web-location type on the selection control
        /// </summary>
        public void SetLocationType(WebLocationType locationType)
        {
            this.LocationTypeHolder.SelectedItemIndex = (int)locationType;
        }

        /// <summary>
        /// Get data connection object; this is 'live' field, and so right-up-to-the-minute result 
        /// </summary>
        public DataConnectorDefinition GetDataConnectorDefinition()
        {
            return this.ConnectorSelector.DataConnectorDefinition;
        }

        /// <summary>
        /// Get the base url
        /// </summary>
        private TypifiedText Do_GetTypifiedText()
        {
            return this.LocationBox.TypifiedText;
        }

        /// <summary>
        /// Set the base url
        /// </summary>
        private void Do_SetTypifiedText(TypifiedText typifiedText)
        {
            this.LocationBox.SetTypifiedText(typifiedText, this.GetMetaDataset());
        }

        /// <summary>
        /// Only returns a DataConnector member if this web location definition actually connects to a SQL database
        /// </summary>
        public WebLocationDataConnector ReadDataConnector()
        {
            try
            {
                DataConnectorBase dataConnector = this.ConnectorSelector.GetDataConnector();
                // A successful read clears any earlier error.
                this.ErrorBlock.Text = string.Empty;
                // A connector of another type yields null with no error shown.
                return dataConnector as WebLocationDataConnector;
            }
            catch (Exception e)
            {
                // A read failure is shown in the error block and returns null instead of throwing
                // to the caller.
                this.ErrorBlock.ShowException(e, null);
                return null;
            }
            finally
            {
                // Runs on success and failure so the error block's visibility always follows its
                // text.
                this.Do_SetContainerVisibilityFromWebLocationType();
            }
        }

        /// <summary>
        /// User has changed information on the data connector object part of the screen
        /// </summary>
        private void DataSource_Changed(object sender, EventArgs e)
        {
            if (!this.Get_IsInitializing())
            {
                // Assumes a definition has been set; a change before SetLocation would throw here.
                this.WebLocationDefinition.DataConnectorDefinition = this.GetDataConnectorDefinition();
                // Read for its side effect of showing or clearing the connector error.
                this.ReadDataConnector();
                this.RaiseConnectorChanged(e);
                this.RaiseSettingsChanged(e);
            }
        }

        /// <summary>
        /// The location type selection has changed its layout
        /// </summary>
        private void LocationType_SelectionChanged(object sender, EventArgs e)
        {
            // Wired to SizeChanged, not SelectionChanged; a size change of the type selector may
            // move the rows below it.
            this.RaiseLayoutChanged();
        }

        /// <summary>
        /// User has changed the selected location type
        /// </summary>
        private void LocationType_NotSelectionChanged(object sender, EventArgs e)
        {
            if (!this.Get_IsInitializing())
            {
                this.WebLocationDefinition.Type = this.GetLocationType();

                if (this.GetLocationType() == WebLocationType.WeblocationTypeUrl)
                {
                    // Connector errors do not apply to a URL location, so they are cleared when
                    // switching to it.
                    this.ErrorBlock.Text = string.Empty;
                }
                this.Do_SetContainerVisibilityFromWebLocationType();
                this.Do_SetLocationTypeSelectionText();
                this.RaiseSettingsChanged(e);
            }
        }

        /// <summary>
        /// User has changed data in the typified control
        /// </summary>
        private void BaseUrl_Changed(object sender, EventArgs e)
        {
            if (!this.Get_IsInitializing())
            {
                this.WebLocationDefinition.BaseUrl = this.Do_GetTypifiedText();
                this.RaiseSettingsChanged(e);
            }
        }


        #region Properties


        /// <summary>
        /// Width of the first column
        /// </summary>
        public GridLength FirstColumnWidth
        {
            get
            {
                return this.FirstColumn.Width;
            }
            set
            {
                this.FirstColumn.Width = value;
            }
        }


        /// <summary>
        /// The web location being edited
        /// </summary>
        public WebLocationDefinition GetLocation()
        {
            return this.WebLocationDefinition;
        }

        /// <summary>
        /// Set the web location to edit
        /// </summary>
        public void SetLocation(WebLocationDefinition webLocationDefinition)
        {
            // Setting the same instance again does not reload, so edits in the controls are not
            // overwritten.
            if (this.WebLocationDefinition == webLocationDefinition)
                return;

            this.WebLocationDefinition = webLocationDefinition;

            // Update the UI to be properly initialized
            this.Do_InitializeFromWebLocationDefinition();
        }
        #endregion


        #region Events

        /// <summary>
        /// Add a handler told when the data connector has changed
        /// </summary>
        public void AddConnectorChangedHandler(EventHandler handler)
        {
            // Delegate.Combine allows the same handler to be added more than once; each added copy
            // is invoked.
            this.ConnectorChangedHandlers = (EventHandler)Delegate.Combine(this.ConnectorChangedHandlers, handler);
        }

        /// <summary>
        /// Remove a handler told when the data connector has changed
        /// </summary>
        public void RemoveConnectorChangedHandler(EventHandler handler)
        {
            // Delegate.Remove takes out the last matching copy, and removing an unknown handler
            // does nothing.
            this.ConnectorChangedHandlers = (EventHandler)Delegate.Remove(this.ConnectorChangedHandlers, handler);
        }

        /// <summary>
        /// Add a handler told when any setting has changed
        /// </summary>
        public void AddSettingsChangedHandler(EventHandler handler)
        {
            this.SettingsChangedHandlers = (EventHandler)Delegate.Combine(this.SettingsChangedHandlers, handler);
        }

        /// <summary>
        /// Remove a handler told when any setting has changed
        /// </summary>
        public void RemoveSettingsChangedHandler(EventHandler handler)
        {
            this.SettingsChangedHandlers = (EventHandler)Delegate.Remove(this.SettingsChangedHandlers, handler);
        }

        protected void RaiseConnectorChanged(EventArgs args)
        {
            this.ConnectorChangedHandlers?.Invoke(this, args);
        }

        protected void RaiseConnectorChanged()
        {
            this.RaiseConnectorChanged(EventArgs.Empty);
        }

        protected void RaiseSettingsChanged(EventArgs args)
        {
            this.SettingsChangedHandlers?.Invoke(this, args);
        }

        protected void RaiseLayoutChanged(EventArgs args)
        {
            this.LayoutChanged?.Invoke(this, args);
        }

        protected void RaiseLayoutChanged()
        {
            this.RaiseLayoutChanged(EventArgs.Empty);
        }
        #endregion


        /// <summary>
        /// Lookup localized direct
        /// </summary>
        private string Do_Localize(string methodToTranslate)
        {
            return Localizer.Localize(this, methodToTranslate);
        }

    }
}
