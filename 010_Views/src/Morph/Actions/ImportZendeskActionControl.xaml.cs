/*
 * Edits an import action that pulls data through a Zendesk connector in one of two modes, and
 * hosts a mode-specific sub-editor in the grid. ShowPropertiesOverride auto-selects a connector,
 * shows a clone of its definition, and rebuilds the sub-editor only when needed.
 * GetPropertyChangesOverride compares the on-screen connector and mode with the saved action, and
 * lets the sub-editor add its own changes. Apply writes them back and takes the command from the
 * sub-editor. Changing the connector selection calls Connect, which stores the connector or shows
 * the error in lblMessage, then refreshes visibility.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows.Controls;
using Views;

namespace Morph.Actions;

/// <summary>
/// Represents a data import action control for working with Zendesk data connectors and data import modes
/// </summary>
internal partial class ImportZendeskActionControl: ActionEditorBase
{
    #region Fields

    /// <summary>
    /// Set by Connect: the connector from the current selection, or null after an exception.
    /// </summary>
    private ZendeskDataConnector _dataConnector;
    /// <summary>
    /// The sub-editor currently in the grid; null until LoadCommandControl creates one for
    /// ListTickets or ListUsers.
    /// </summary>
    private ZendeskImportViewBase? _commandControl;

    #endregion

    #region Constructors

    public ImportZendeskActionControl()
    {
        InitializeComponent();
    }

    #endregion

    #region Properties

    public ImportZendeskAction CastedAction => (ImportZendeskAction)Action;

    #endregion

    #region Instance methods

    public override void ShowPropertiesOverride()
    {
        // Runs before the definition is cloned on the next call, so the control receives the
        // definition as it stands after auto-selection.
        ConnectorSelection.AutoSelectConnector<ZendeskDataConnector>(CastedAction.DataConnectorDefinition, false);

        // Show definition of data connector
        ctlDataConnector.Initialize(ResourceStrings.GetString(548619146), GetProject(),
                                    CastedAction.DataConnectorDefinition.Clone());

        // Rebuilds when there is no sub-editor or the combo's mode differs from the saved one;
        // otherwise it reuses the existing sub-editor and only rebuilds its layout.
        if (_commandControl is null || ImportMode != CastedAction.ImportMode)
        {
            // Fill combo box with data import modes
            cboImportMode.Initialize(CastedAction.ImportMode);

            // Relies on the combo having just been set, because LoadCommandControl reads
            // ImportMode from cboImportMode.
            LoadCommandControl();
        }
        else
        {
            _commandControl.BuildLayout();
        }

        SetAvailabilityOfControls();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        // A difference is reported with the saved value first and the on-screen value second.
        if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
        {
            propertyChanges.AddItem(ResourceStrings.GetString(548611010),
                                    CastedAction.DataConnectorDefinition, DataConnectorDefinition);
        }

        if (ImportMode != CastedAction.ImportMode)
        {
            propertyChanges.AddItem(ResourceStrings.GetString(548633528), CastedAction.ImportMode, ImportMode);
        }

        // The sub-editor appends its own changes to the same collection.
        _commandControl?.OnContextChanged(propertyChanges);
    }

    public override void Apply()
    {
        // Stores a clone rather than the connector control's own definition instance.
        CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();

        CastedAction.ImportMode = ImportMode;

        // Without a sub-editor, the action's Command keeps its previous value.
        if (_commandControl is not null)
        {
            _commandControl.RefreshLayout();

            CastedAction.Command = _commandControl.GetCommand();
        }
    }

    private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
    {
        Container.Resize();
    }

    private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
    {
        // Selection changes made while isRefreshing is set neither connect nor report a change.
        if (!isRefreshing)
        {
            // The result of Connect is ignored here; a failure only shows up as text in
            // lblMessage.
            Connect();
            RaisePropertyChanged(EventArgs.Empty);
        }
    }

    private void LoadCommandControl()
    {
        // Stops the old sub-editor from forwarding changes and takes it out of the grid before
        // replacing it.
        if (_commandControl is not null)
        {
            // Cleanup existing control
            _commandControl.StopObserving();
            grid.Children.Remove(_commandControl);
        }

        // For example, ListTickets wraps CastedAction.CommandListTickets and ListUsers wraps
        // CastedAction.CommandListUsers.
        if (ImportMode == ZendeskImportMode.ListTickets)
        {
            _commandControl = new ZendeskCommandListTicketsControl(CastedAction.CommandListTickets);
        }
        else if (ImportMode == ZendeskImportMode.ListUsers)
        {
            _commandControl = new ZendeskListUsersEditor(CastedAction.CommandListUsers);
        }

        if (_commandControl is null) return;

        // Add the new control to the grid
        WpfUtil.AddToGrid(_commandControl, grid, 0, 2, 2, 1);

        // Attach sub-control to the data connector
        _commandControl.SetConnectorFactory(() => ctlDataConnector.GetDataConnector<ZendeskDataConnector>());

        // Build layout of sub-control
        _commandControl.BuildLayout();

        // Forward content changes of sub-control
        _commandControl.ObserveContent(RaisePropertyChanged);
    }

    /// <summary>
    /// Like the connector handler, this is skipped while isRefreshing is set.
    /// </summary>
    private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!isRefreshing)
        {
            LoadCommandControl();
            Container.Resize();
        }
    }

    private void SetAvailabilityOfControls()
    {
        _commandControl?.OnViewReset();

        // lblMessage is shown only when it has text, such as an error caught by Connect.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
        Container.Resize();
    }

    private bool Connect()
    {
        try
        {
            // Clears any earlier error so that a successful connect hides lblMessage.
            lblMessage.Text = string.Empty;

            _dataConnector = ctlDataConnector.GetDataConnector<ZendeskDataConnector>();
            // Returns false when the control yields null without throwing.
            return _dataConnector is not null;
        }
        catch (Exception ex)
        {
            lblMessage.ShowError(ex, null, string.Empty);
            _dataConnector = null;
            return false;
        }
        finally
        {
            // Runs after both success and failure, so lblMessage visibility matches the message
            // just set.
            SetAvailabilityOfControls();
        }
    }

    #endregion

    #region Private properties

    private DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

    /// <summary>
    /// Backed by cboImportMode, so this is the unsaved on-screen choice and not
    /// CastedAction.ImportMode.
    /// </summary>
    private ZendeskImportMode ImportMode
    {
        get => cboImportMode.SelectedEnumValue<ZendeskImportMode>();
        set => cboImportMode.SelectedValue = value;
    }

    #endregion
}
