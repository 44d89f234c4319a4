/*
 * Wraps a pick-style editor for choosing a dataflow through a PowerBiDataConnector. The host
 * supplies an authorization check, a connection-string provider, a metadataset and the connector.
 * The editor's loader calls LoadDataAsync, which fetches dataflows only once the connector has
 * been authorized and the provider returns a name; its pick action cancels loading. Enabled state
 * is recomputed when the connector or text is set and on every editor change. Changed listeners
 * hear only user edits, not SetTypifiedText.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using static Morph.Global;

namespace Views;

sealed partial class ConnectionWidget : UserControl
{
    private Func<bool> _authorizationCheck;
    private Func<string> _connectionStringProvider;
    private MetaDataset _metaDataset;
    private bool _isSettingText;
    private PowerBiDataConnector _dataConnector;
    private EventHandler _changed;
    private readonly PowerBiLoader _loader = new();

    public ConnectionWidget()
    {
        InitializeComponent();

        editor.HideListOption();
        editor.SetParameterKind(HelperKind.Pick);
        editor.SetTitle(ResourceStrings.ResolveString(548649488));
        editor.SetPattern(ResourceStrings.ResolveString(548649532));
        editor.SetDataLoader(LoadDataAsync);
        editor.SetPickAction(ResetData);
    }

    public Func<bool> GetAuthorizationCheck() => _authorizationCheck;
    public void SetAuthorizationCheck(Func<bool> authorizationCheck) => _authorizationCheck = authorizationCheck;
    public Func<string> GetConnectionStringProvider() => _connectionStringProvider;
    public void SetConnectionStringProvider(Func<string> connectionStringProvider) => _connectionStringProvider = connectionStringProvider;
    public MetaDataset GetMetaDataset() => _metaDataset;
    public void SetMetaDataset(MetaDataset metadataset) => _metaDataset = metadataset;

    /// <summary>
    /// Updates whether the pick button is enabled.
    /// </summary>
    public void UpdateEnabledState()
    {
        // With no check supplied this evaluates to false, so picking stays disabled until the host
        // provides one.
        bool dataSourceIsSet = GetAuthorizationCheck()?.Invoke() ?? false;
        editor.SetPickEnabled(CredentialsReadyToSet() && dataSourceIsSet && GetTypifiedText() != null);
    }

    public string GetTypifiedValue()
    {
        try
        {
            // The text is resolved against the module's parameters and the metadataset. An empty
            // result or any exception shows an error dialog and returns null, so callers must
            // treat null as failure.
            string targetPath = editor.TypifiedText.GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset(), false);

            if (string.IsNullOrEmpty(targetPath))
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548649438), this);
                return null;
            }

            return targetPath;
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548649464) + ex.Message, this);
        }

        return null;
    }

    private void editor_ValueChanged(object sender, EventArgs e)
    {
        // Changes caused by SetTypifiedText are ignored so listeners only see user edits.
        if (!_isSettingText)
        {
            UpdateEnabledState();
            OnChanged(EventArgs.Empty);
        }
    }

    public TypifiedText GetTypifiedText()
    {
        return editor.TypifiedText;
    }

    public void SetTypifiedText(TypifiedText typifiedText)
    {
        // The flag is set around the editor update so the ValueChanged it raises is swallowed; the
        // enabled state is then refreshed once afterwards.
        _isSettingText = true;
        editor.SetValueWithColumns(typifiedText, GetMetaDataset());
        _isSettingText = false;
        UpdateEnabledState();
    }

    public GridLength ContentWidth
    {
        get => ContentColumn.Width;
        set => ContentColumn.Width = value;
    }

    public async Task<Tuple<IEnumerable, Exception>> LoadDataAsync()
    {
        if (CredentialsReadyToSet())
        {
            string datasetName = GetConnectionStringProvider()?.Invoke();

            if (datasetName != null)
            {
                return await _loader.LoadDataflowsAsync(_dataConnector, datasetName);
            }
        }

        // Null rather than a tuple is returned when credentials are not ready or no dataset name
        // is available.
        return null;
    }

    public void ResetData()
    {
        _loader?.CancelDataflows();
    }

    public PowerBiDataConnector DataConnector
    {
        get => _dataConnector;
        set
        {
            _dataConnector = value;
            // Setting the connector can change whether credentials are ready, so the pick button
            // is re-evaluated.
            UpdateEnabledState();
        }
    }

    private bool CredentialsReadyToSet() => _dataConnector != null && _dataConnector.WasAuthorized;

    public void AddChangedListener(EventHandler handler)
    {
        _changed += handler;
    }

    public void RemoveChangedListener(EventHandler handler)
    {
        _changed -= handler;
    }

    protected void OnChanged(EventArgs e)
    {
        _changed?.Invoke(this, e);
    }
}
