/*
 * A WPF panel that lets the user pick either the local server link or a remote server data
 * connector, and then opens the matching server connection. The constructor builds the grid and
 * subscribes to static ServerLinkManager callbacks. Initialize must run before use, and Detach
 * undoes those subscriptions. Radio button changes, server connection changes and selected-space
 * changes all raise SelectionChanged. Radio button changes and selector layout changes raise
 * LayoutChanged. ConnectAsync reads the current radio choice to decide which connection call to
 * make.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Morph.ServerLink;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class MorphServerDataConnectorPanel : UserControl
{
    private readonly RadioButton localConnectionRadioButton, remoteConnectionRadioButton;
    private readonly ServerLinkIndicator localServerLinkIndicator;
    private readonly DataConnectorSelector remoteConnectorSelector;
    private readonly ColumnDefinition firstColumnDefinition;

    public MorphServerDataConnectorPanel()
    {
        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 34 });
        // Kept as a field so LabelWidth can read and resize the column that holds the radio
        // buttons.
        firstColumnDefinition = new ColumnDefinition { Width = GridLength.Auto };
        grid.ColumnDefinitions.Add(firstColumnDefinition);
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        localServerLinkIndicator = new ServerLinkIndicator();
        localConnectionRadioButton = ControlFactory.CreateRadioButton(localServerLinkIndicator,
            new Thickness(0, 5, 0, 5),
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            OnOptionRadioButtonStateChanged);
        WpfUtil.AddToGrid(localConnectionRadioButton, grid, 0, 0, 2, 1);

        remoteConnectionRadioButton = ControlFactory.CreateRadioButton(ResourceStrings.ResolveString(548551038),
            new Thickness(0, 10, 0, 5),
            HorizontalAlignment.Left,
            VerticalAlignment.Top,
            OnOptionRadioButtonStateChanged);
        WpfUtil.AddToGrid(remoteConnectionRadioButton, grid, 0, 1, 1, 1);

        remoteConnectorSelector = new DataConnectorSelector
        {
            ShowTitle = false,
            Margin = new Thickness(10, 5, 0, 5)
        };
        // The selector's own event args are passed through unchanged to this panel's
        // SelectionChanged subscribers.
        remoteConnectorSelector.SelectionChanged += (_, e) => OnSelectionChanged(e);
        remoteConnectorSelector.LayoutChanged += OnRemoteConnectorLayoutChanged;
        WpfUtil.AddToGrid(remoteConnectorSelector, grid, 1, 1, 1, 1);

        Content = grid;

        // These registrations stay in place until Detach is called.
        ServerLinkManager.AddConnectionStateChanged(OnServerConnectionStateChanged);
        ServerLinkManager.AddSelectedSpaceChanged(OnServerSelectedSpaceChanged);
    }

    public void Initialize(bool isLocalDataConnector, DataConnectorDefinition dataConnectorDefinition, Project project)
    {
        ConnectorSelection.AutoSelectConnector<MorphServerDataConnector>(dataConnectorDefinition, false);
        remoteConnectorSelector.Initialize(ResourceStrings.ResolveString(548646225), project, dataConnectorDefinition);
        localServerLinkIndicator.Initialize();

        // Checking a radio button can run OnOptionRadioButtonStateChanged. The explicit visibility
        // update that follows also sets the selector correctly when no state change was raised.
        SelectLocal(isLocalDataConnector);
        UpdateControlsVisibility();
    }

    public void Detach()
    {
        ServerLinkManager.RemoveConnectionStateChanged(OnServerConnectionStateChanged);
        ServerLinkManager.RemoveSelectedSpaceChanged(OnServerSelectedSpaceChanged);
        localServerLinkIndicator.UnsubscribeFromServerLinkManagerEvents();
    }

    private void UpdateControlsVisibility()
    {
        // The remote selector is shown only while the remote option is chosen.
        WpfUtil.SetVisibility(!IsLocalSelected(), remoteConnectorSelector);
    }

    public bool IsLocalSelected()
    {
        // Expects IsChecked to hold true or false. A null value would throw here.
        return localConnectionRadioButton.IsChecked!.Value;
    }

    public void SelectLocal(bool isLocalDataConnector)
    {
        // Only one button is set. WPF radio buttons sharing a parent uncheck each other by
        // default.
        if (isLocalDataConnector)
            localConnectionRadioButton.IsChecked = true;
        else
            remoteConnectionRadioButton.IsChecked = true;
    }

    public DataConnectorDefinition GetDataConnectorDefinition()
    {
        // The null-forgiving operator only silences the compiler. Callers can still receive null
        // if the selector has no definition.
        return remoteConnectorSelector.DataConnectorDefinition!;
    }

    private void OnServerConnectionStateChanged(object sender, EventArgs e)
    {
        // Any change in server connection state is reported as a selection change, so listeners
        // re-read the choice.
        OnSelectionChanged(EventArgs.Empty);
    }

    private void OnServerSelectedSpaceChanged(object sender, EventArgs e)
    {
        OnSelectionChanged(EventArgs.Empty);
    }

    private void OnRemoteConnectorLayoutChanged(object sender, EventArgs e)
    {
        OnLayoutChanged(e);
    }

    private void OnOptionRadioButtonStateChanged(object sender, RoutedEventArgs e)
    {
        // Visibility is updated before the layout and selection events fire, so listeners see the
        // selector already shown or hidden.
        UpdateControlsVisibility();
        OnLayoutChanged(e);
        OnSelectionChanged(e);
    }

    public void FocusLocal()
    {
        localConnectionRadioButton.Focus();
    }

    public bool ValidateConnector(string logEntryHeader)
    {
        // The local option needs no validation. The remote option defers to the selector, which
        // uses the header for its log entry.
        return IsLocalSelected() || remoteConnectorSelector.ValidateRequired(logEntryHeader);
    }

    public async Task<IServerConnection?> ConnectAsync(CancellationToken cancellationToken)
    {
        // When remote is chosen but no named connector is set, the method returns null and
        // attempts no connection.
        if (!IsLocalSelected() && string.IsNullOrEmpty(remoteConnectorSelector.DataConnectorDefinition?.Name))
            return null;

        MorphServerDataConnector? dataConnector = null;
        if (!IsLocalSelected())
        {
            dataConnector = remoteConnectorSelector.GetDataConnector<MorphServerDataConnector>();
            // The message wraps the connector name between two resource strings.
            if (dataConnector is null)
                throw new InvalidOperationException($"{ResourceStrings.ResolveString(548411698)}{remoteConnectorSelector.DataConnectorDefinition?.Name}{ResourceStrings.ResolveString(548411680)}");
        }

        // No await happens before this point, so the radio choice read here matches the one
        // checked above. In the remote branch, dataConnector was already verified to be non-null.
        return IsLocalSelected()
            ? await ServerConnections.GetConnectionAsync(cancellationToken)
            : await ServerConnections.GetConnectionFromConnectorAsync(dataConnector!, cancellationToken);
    }

    public GridLength LabelWidth
    {
        get { return firstColumnDefinition.Width; }
        set { firstColumnDefinition.Width = value; }
    }

    /// <summary>
    ///     Occurs when the selection in the control changes.
    /// </summary>
    public event EventHandler? SelectionChanged;

    protected void OnSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    /// <summary>
    /// A convenience overload that passes empty event args.
    /// </summary>
    protected void OnSelectionChanged()
    {
        OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    ///     Occurs when the layout of the control changes.
    /// </summary>
    public event EventHandler? LayoutChanged;

    protected void OnLayoutChanged(EventArgs e)
    {
        LayoutChanged?.Invoke(this, e);
    }

    protected void OnLayoutChanged()
    {
        // A convenience overload that passes empty event args.
        OnLayoutChanged(EventArgs.Empty);
    }
}
