#pragma warning disable IDE1006, WPF0109

using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;

using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Localization;

using Morph.Parameters;
using Morph.DataDrivers.ExtendedMorphSdk;

using Views;

namespace Morph.DataConnectors;

// Morph.ExceptionEventArgs (of 013) would hide the event data that ErrorOccurredHandler carries.
using ExceptionEventArgs = global::ExceptionEventArgs;

/// <summary>
/// Represents the control that is used to show/handle choices for a combination
/// of a named shared <see cref="DataConnectorBase"/> or a parameterized <see cref="DataConnectorBase"/>.
/// </summary>
internal partial class DataConnectorSelector : UserControl
{
    #region Data Members
    private Project _project;
    #endregion

    #region Constructors and Initialization
    public DataConnectorSelector()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Initializes the data connector selector UI for a project, class name, and set
    /// of associated selcetions.
    /// </summary>
    /// <param name="className">String identifer of the class (action class name, etc)</param>
    /// <param name="proj">Project providing the context of the shared data connectors that
    /// are aviailable, the set of connectors already provided as scoped connectors, and the
    /// set of available parameters on the selected module.</param>
    /// <param name="dataConnectorDefinition">Definition of the current selection in
    /// all of its parameterized or non-parameterized variations.</param>
    public void Initialize(string className, Project proj, DataConnectorDefinition dataConnectorDefinition)
    {
        // A null definition is rejected before any field is set, so earlier state stays intact.
        if (dataConnectorDefinition == null)
        {
            throw new Exception("Morph has encountered an unknown data connector selection type.");
        }

        _className = className;
        _project = proj;
        DataConnectorDefinition = dataConnectorDefinition;

        // Handlers are detached while the combos are initialized so setup does not write back into
        // DataConnectorDefinition or raise SelectionChanged, then reattached.
        cboParameter.SelectionChanged -= cboParameter_SelectionChanged;
        if (DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter)
        {
            cboParameter.Initialize(DataConnectorDefinition.Name);
        }
        else
        {
            cboParameter.Initialize();
        }
        cboParameter.SelectionChanged += cboParameter_SelectionChanged;

        // there's the nuanced issue of the _className matching an existing
        // connector name that is shared

        cboDataConnector.SelectionChanged -= cboDataConnector_SelectionChanged;

        if (DataConnectorDefinition.Type == DataConnectorDefinitionType.List)
        {
            cboDataConnector.Initialize(_className, _project, DataConnectorDefinition.Name,
                DataConnectorDefinition.IsShared, filterOutNonEditableCapsuleMappings: false);
        }
        else
        {
            // we are selecting an expression
            cboDataConnector.Initialize(_className, _project, null, false,
                filterOutNonEditableCapsuleMappings: false);
        }

        cboDataConnector.SelectionChanged += cboDataConnector_SelectionChanged;
        
        ctlType.SelectionChanged -= ctlType_SelectionChanged;

        // 0 = list
        // 1, 2 = existing
        if (DataConnectorDefinition.Type == DataConnectorDefinitionType.List)
        {
            ctlType.SelectedOptionIndex = 0;
        }
        else if (DataConnectorDefinition.IsShared)
        {
            ctlType.SelectedOptionIndex = 1;
        }
        else
        {
            ctlType.SelectedOptionIndex = 2;
        }

        ctlType.SelectionChanged += ctlType_SelectionChanged;

        // Visibility and note are set after all handlers are reattached and the definition is
        // stored.
        ShowValueControl();
        ShowNote();

        if (DataConnectorDefinition.Type == DataConnectorDefinitionType.List)
        {
            // Preloads the parameter combo's new value with the chosen connector name, so
            // switching to a parameter offers it.
            cboParameter.NewParameterValue = DataConnectorDefinition.Name;
        }
    }

    /// <summary>
    /// Hides/shows the controls that are used to gather direct (or persisted) selections.
    /// </summary>
    private void ShowValueControl()
    {
        WpfUtil.SetVisibility(DataConnectorDefinition.Type == DataConnectorDefinitionType.List, cboDataConnector);
        WpfUtil.SetVisibility(DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter, cboParameter);
    }

    /// <summary>
    /// Evaluates current state and then hides/shows the controls use to gather notes from
    /// the selected connector.
    /// </summary>
    private void ShowNote()
    {
        // With notes disabled, the note keeps its initial collapsed state and LayoutChanged is
        // never raised from here.
        if (!ShouldShowNote)
            return;

        // Captured so LayoutChanged fires only when visibility actually flips.
        bool isVisiblePrevious = ctlNote.IsVisible;

        if (DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter)
        {
            WpfUtil.SetVisibility(false, ctlNote);

            // unable to get a DataConnector representative of the parameter; so no notes.
            // This evaluation is in place because of a situation where a tristate control
            // hosts a DataConnectorSelector, with driven by a parameter
        }
        else
        {
            // Cleared first so a failed lookup leaves no stale note or link from the previous
            // connector.
            ctlNote.Note = string.Empty;
            ctlNote.SetLink(null);

            try
            {
                // Uses the non-throwing collection so a loading or faulted repository just shows
                // no note.
                DataConnectorCollection sharedConnectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();

                DataConnectorBase dataConnector = DataConnectorDefinition.GetDataConnector(sharedConnectors,
                    _project.DataConnectors, _project.SelectedModule.Parameters);

                if (dataConnector != null)
                {
                    ctlNote.Note = dataConnector.Note;
                    ctlNote.SetLink(dataConnector.DocumentationLink);
                }
            }
            catch { }

            // Shown when either the note text or a link URL exists.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(ctlNote.Note) ||
                !string.IsNullOrEmpty(ctlNote.GetUrl()), ctlNote);
        }

        if (isVisiblePrevious != ctlNote.IsVisible)
        {
            // the value of WpfUtil.SetVisibility isn't the same as before we changed visibility..
            // this means that the layout needs to be updated/redrawn
            OnLayoutChanged();
        }
    }

    /// <summary>
    /// Displays the specified exception.
    /// </summary>
    /// <param name="ex"><see cref="Exception"/></param>
    private void ShowException(Exception ex)
    {
        lblMessage.ShowException(ex, null, string.Empty);

        // Passing null presumably clears the label, and the label then collapses when its text is
        // empty.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
    }

    /// <summary>
    /// Evaluates the minimum expectation: that a data connector selection has been made.
    /// Provides this as a method that can be called by consumers.
    /// </summary>
    /// <param name="fieldName">The name of the field to include if a warning/error must
    /// be shown.</param>
    /// <returns>bool indicating whether a selection has been made.</returns>
    public bool ValidateRequired(string fieldName = null)
    {
        if (string.IsNullOrEmpty(fieldName))
        {
            // Default field name in messages when none is given.
            fieldName = Localizer.Localize("Connection");
        }

        if (DataConnectorDefinition.Type == DataConnectorDefinitionType.List)
        {
            return cboDataConnector.ValidateRequired(fieldName, null);
        }

        return cboParameter.ValidateRequired(fieldName, null);
    }

    /// <summary>
    /// Hides UIElement.Focus; before Initialize it focuses the data combo.
    /// </summary>
    public void Focus()
    {
        if (DataConnectorDefinition != null && DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter)
        {
            cboParameter.Focus();
        }
        else
        {
            cboDataConnector.Focus();
        }
    }
    #endregion

    #region General Helper Methods
    /// <summary>
    /// Remembers the last selected connector through <see cref="ConnectorSelection"/>.
    /// This is used in certain data connector selector scenarios, to provide continuity or predictability
    /// to the user after the control has been fully initialized and a default has already been
    /// set.
    /// </summary>
    public void SetLastAndRecent(bool setLast = true, bool addToRecent = true)
    {
        // Only direct list selections are remembered; parameter selections are never recorded.
        if (DataConnectorDefinition != null && DataConnectorDefinition.Type == DataConnectorDefinitionType.List)
        {
            if (setLast)
                ConnectorSelection.RememberConnector(DataConnectorDefinition.Name, DataConnectorDefinition.IsShared);

            // Only shared connectors enter the recent list.
            if (addToRecent && DataConnectorDefinition.IsShared)
                 Global.RecentDataConnectorsManager.Add(DataConnectorDefinition.Name);
        }
    }

    /// <summary>
    /// Mulitipurpose method used to set the properties of the <see cref="DataConnector"/> instance that
    /// is held by <see cref="DataConnectorItem"/> (and <see cref="DataConnectorDefinition"/>),
    /// as well as <see cref="ParameterComboBox"/>.NewParameterValue
    /// </summary>
    private void SetPropertiesForListType()
    {
        // No item clears the name and marks it not shared, so HasSelection becomes false.
        if (cboDataConnector.DataConnectorItem != null)
        {
            // source and connection types..
            DataConnectorDefinition.Name = cboDataConnector.DataConnectorItem.Name;
            DataConnectorDefinition.IsShared = cboDataConnector.DataConnectorItem.IsShared;
        }
        else
        {
            // source and connection types..
            DataConnectorDefinition.Name = string.Empty;
            DataConnectorDefinition.IsShared = false;
        }

        cboParameter.NewParameterValue = DataConnectorDefinition.Name;
    }
    #endregion

    #region ComboBox Events
    private void ctlType_SelectionChanged(object sender, EventArgs e)
    {
        // Guards events raised before Initialize has stored a definition.
        if (DataConnectorDefinition == null)
            return;

        if (ctlType.SelectedOptionIndex == 0)
        {
            DataConnectorDefinition.Type = DataConnectorDefinitionType.List;

            SetPropertiesForListType();
        }
        else
        {
            DataConnectorDefinition.Type = DataConnectorDefinitionType.Parameter;
            DataConnectorDefinition.Name = cboParameter.SelectedValue;
            // Option 1 means shared; option 2 stores IsShared false.
            DataConnectorDefinition.IsShared = ctlType.SelectedOptionIndex == 1;
        }

        ShowValueControl();
        ShowNote();
        OnSelectionChanged();
    }

    /// <summary>
    /// Handles the SelectionChanged event of the cboDataConnector control.
    /// </summary>
    private void cboDataConnector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Runs before ShowNote so the note reflects the new item.
        SetPropertiesForListType();
        ShowNote();
        OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Handles the GetSharedDataConnectorsError event of the cboDataConnector control.
    /// </summary>
    private void cboDataConnector_GetSharedDataConnectorsError(object sender, ExceptionEventArgs e)
    {
        if (ShowErrors)
            ShowException(e.GetException());

        OnLayoutChanged();
        OnGetSharedDataConnectorsError(e);
    }

    /// <summary>
    /// Handles the GetSharedDataConnectorsSuccess event of the cboDataConnector control.
    /// </summary>
    private void cboDataConnector_GetSharedDataConnectorsSuccess(object sender, EventArgs e)
    {
        // Success clears any previously shown load error.
        ShowException(null);

        OnLayoutChanged();
        OnGetSharedDataConnectorsSuccess(e);
    }

    /// <summary>
    /// Handles the SelectionChanged event of the cboParameter control.
    ///
    /// Changing a selection in this control should not invoke repainting the layout (or change the visualization
    /// of the note).
    /// </summary>
    private void cboParameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the name changes; note and layout are intentionally left alone.
        DataConnectorDefinition.Name = cboParameter.SelectedValue;
        OnSelectionChanged();
    }
    #endregion

    #region Managed Values and Properties
    /// <summary>
    /// Gets the definition of the current selection.
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition { get; private set; }

    /// <summary>
    /// Gets or sets set the selection to a scoped or shared DataConnector.
    /// 
    /// **NOTE**
    /// This should be used to pre-populate alternate options (not just a shared
    /// option) before a selection has been made. This will support the continuity
    /// required by this tool.
    /// </summary>
    /// <value>The <see cref="DataConnectorComboBoxItem"/> instance.</value>
    public DataConnectorComboBoxItem DataConnectorItem
    {
        get => cboDataConnector.DataConnectorItem;
        set => cboDataConnector.DataConnectorItem = value;
    }

    /// <summary>
    /// Gets a flag describing that some selection has been made in the control.
    /// </summary>
    public bool HasSelection => DataConnectorDefinition != null && !string.IsNullOrEmpty(DataConnectorDefinition.Name);
    
    /// <summary>
    /// Gets or sets a flag dictating whether the type variation of the control (e.g. shared, existing, param)
    /// should be visible.
    /// </summary>
    public bool ShowTitle
    {
        get => tbTitle.Visibility == Visibility.Visible;
        set => WpfUtil.SetVisibility(value, tbTitle);
    }

    /// <summary>
    /// Gets or sets the width of the title column.
    ///
    /// This is the width of the column where a type variation
    /// (e.g. shared, existing, param) would appear.
    /// 
    /// Further reading: <see cref="ColumnDefinition.Width"/>
    /// </summary>
    public GridLength TitleWidth
    {
        get => colTitle.Width;
        set => colTitle.Width = value;
    }

    /// <summary>
    /// When false, ShowNote does nothing, so the note stays collapsed.
    /// </summary>
    public bool ShouldShowNote { get; set; } = true;

    /// <summary>
    /// Gets or sets the function that determines at runtime whether a data connector should
    /// be included in result set that is feeding the combo.
    /// </summary>
    /// <value>
    /// The function that determines at runtime whether the data connector
    /// should be include.
    /// </value>
    public Func<DataConnectorBase, bool> ExternalIsMatchCallback
    {
        get => cboDataConnector.ExternalIsMatchCallback;
        set => cboDataConnector.ExternalIsMatchCallback = value;
    }

    public Func<ConnectorDefinition, bool> ExternalMappingIsMatchCallback
    {
        get => cboDataConnector.ExternalMappingIsMatchCallback;
        set => cboDataConnector.ExternalMappingIsMatchCallback = value;
    }

    /// <summary>
    /// When false, shared-collection errors are not shown but LayoutChanged and
    /// GetSharedDataConnectorsError are still raised.
    /// </summary>
    public bool ShowErrors { get; set; } = true;

    public ParameterEditorBase ParametersProvider
    {
        get => cboParameter.ParametersProvider;
        set
        {
            cboParameter.ParametersProvider = value;

            // The type options are labelled "Parameter" only for a ModelParameterUpdater; any
            // other provider, including null, gets "Managed Value".
            ctlType.ItemsText = value is ModelParameterUpdater ?
                Localizer.Localize("Parameter") :
                Localizer.Localize("Managed Value");
        }
    }

    private string _className = string.Empty;
    #endregion

    #region Event Wiring
    public event EventHandler SelectionChanged;
    public event EventHandler LayoutChanged;
    public event ErrorOccurredHandler GetSharedDataConnectorsError;
    public event EventHandler GetSharedDataConnectorsSuccess;

    /// <summary>
    /// Raises the <see cref="SelectionChanged"/> event.
    /// </summary>
    protected virtual void OnSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the <see cref="SelectionChanged"/> event.
    /// </summary>
    protected virtual void OnSelectionChanged()
    {
        OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="LayoutChanged"/> event.
    /// </summary>
    protected virtual void OnLayoutChanged(EventArgs e)
    {
        LayoutChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the <see cref="LayoutChanged"/> event.
    /// </summary>
    protected virtual void OnLayoutChanged()
    {
        OnLayoutChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="GetSharedDataConnectorsError"/> event.
    /// </summary>
    /// <param name="e">The <see cref="ExceptionEventArgs"/> instance containing the event data.</param>
    protected virtual void OnGetSharedDataConnectorsError(ExceptionEventArgs e)
    {
        GetSharedDataConnectorsError?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the <see cref="GetSharedDataConnectorsSuccess"/> event.
    /// </summary>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected virtual void OnGetSharedDataConnectorsSuccess(EventArgs e)
    {
        GetSharedDataConnectorsSuccess?.Invoke(this, e);
    }
    #endregion

    /// <summary>
    /// Gets the <see cref="DataConnector"/> instance from the selections made
    /// by the user among:
    /// * selected shared data connector
    /// * existing local data connector
    /// * parameter (named and evaluated)
    /// </summary>
    /// <returns>A <see cref="DataConnector"/> or <see cref="DataConnection"/> instance.</returns>
    public T GetDataConnector<T>() where T : DataConnectorBase
    {
        // The shared collection may be empty while the repository is loading, so shared names can
        // resolve to nothing.
        if (DataConnectorDefinition != null)
        {
            DataConnectorCollection sharedConnectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();

            return DataConnectorDefinition.GetDataConnector<T>(sharedConnectors,
                _project.DataConnectors, _project.SelectedModule.Parameters);
        }

        return null;
    }

    public FSharpChoice<TConnectionType1, TConnectionType2> GetDataConnectorForActionType<TConnectionType1, TConnectionType2>
        (IActionWithDataConnector<TConnectionType1, TConnectionType2> action) 
        where TConnectionType1 : DataConnectorBase
        where TConnectionType2 : DataConnectorBase
    {
        // Null definition gives a default choice value, not an exception.
        return DataConnectorDefinition?.GetDataConnectorForActionType(action,
            DataConnectorRepositoryManager.SafeGetDataConnectorCollection(),
            _project.DataConnectors,
            _project.SelectedModule.Parameters);
    }

    /// <summary>
    /// Gets the <see cref="DataConnector"/> instance from the selections made
    /// by the user among:
    /// * selected shared data connector
    /// * existing local data connector
    /// * parameter (named and evaluated)
    ///
    /// If a type match is not found, null is returned.
    /// </summary>
    /// <returns>A <see cref="DataConnector"/> or <see cref="DataConnection"/> instance.</returns>
    public T GetDataConnectorOrNull<T>() where T : DataConnectorBase
    {
        return DataConnectorDefinition?.GetDataConnectorOrNull<T>(
            DataConnectorRepositoryManager.SafeGetDataConnectorCollection(),

            _project.DataConnectors, _project.SelectedModule.Parameters);
    }

    /// <summary>
    /// Gets the <see cref="DataConnector"/> instance from the selections made
    /// by the user among:
    /// * selected shared data connector
    /// * existing local data connector
    /// * parameter (named and evaluated)
    ///
    /// If the connector is not found, provides a new instance.
    /// </summary>
    /// <returns>A <see cref="DataConnector"/> instance.</returns>
    public DataConnectorBase GetDataConnector()
    {
        if (DataConnectorDefinition != null)
        {
            DataConnectorCollection dcc = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();

            // This overload also passes the class name, so the definition can supply a new
            // instance when no connector is found.
            return DataConnectorDefinition.GetDataConnector(_className,
                dcc, _project.DataConnectors, _project.SelectedModule.Parameters);
        }

        return null;
    }
}

#pragma warning restore IDE1006, WPF0109
