/*
 * Edits a command that runs a Tableau flow. The control loads the server's flows into a combo box,
 * fetches the selected flow's parameters into ctlParameters, and writes the chosen flow name and
 * parameters back to the command on Apply. All server calls share one CancellationTokenSource, so
 * starting a load cancels the previous one, and Dispose cancels whatever is still running.
 * ShowFlows fills the list and then calls ShowFlowParameters itself. The selection handler is
 * detached while the list is rebuilt, so reloading does not trigger a second parameter fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.Tableau;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands;

/// <summary>
/// Interaction logic for TableauCommandRunFlowControl.xaml
/// </summary>
internal partial class TableauCommandRunFlowControl
{
    public TableauCommandRunFlowControl(TableauCommandRunFlow command) : base(command)
    {
        InitializeComponent();
    }

    public TableauCommandRunFlow CastedCommand => (TableauCommandRunFlow)GetCommand();
    public override void ShowProperties()
    {
        ctlParameters.MetaDataset = GetCommand()?.Action?.FirstInput;
        // The parameters are cloned so that edits in the grid stay off the command until Apply
        // copies them back.
        Parameters = CastedCommand.Parameters.Clone();
        ShowFlows();
    }
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (FlowName != CastedCommand.FlowName)
        {
            propertyChanges.AddItem(CastedCommand, nameof(TableauCommandRunFlow.FlowName), CastedCommand.FlowName, FlowName);
        }
        // Compares item by item with CallParameterComparer. A null edited collection records no
        // change.
        if (Parameters != null && !Parameters.SequenceEqual(CastedCommand.Parameters, new CallParameterComparer()))
        {
            propertyChanges.AddItem(CastedCommand, nameof(TableauCommandRunFlow.Parameters), CastedCommand.Parameters, Parameters);
        }
    }
    public override void Apply()
    {
        CastedCommand.FlowName = FlowName;
        CastedCommand.Parameters = Parameters;
    }
    public override void Dispose()
    {
        CancelAsyncOperation();
    }

    public override ActionContainer Container
    {
        get { return base.Container; }
        set
        {
            base.Container = value;
            ctlParameters.Container = value;
        }
    }


    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblServerMessage.Text), lblServerMessage);
        WpfUtil.EnableControls(!string.IsNullOrEmpty(FlowName), btnOpenFlow);
        // Resizing lets the container fit the message label after it has been shown or hidden.
        Container?.Resize();
    }
    private void StartAsyncOperation()
    {
        // Each operation gets its own token. Callers cancel the previous source first, so only the
        // latest load can complete normally.
        _cts = new CancellationTokenSource();
        btnRefresh.ActivateIcon();
        lblServerMessage.Text = string.Empty;
        SetAvailabilityOfControls();
    }
    private void StopAsyncOperation()
    {
        btnRefresh.DeactivateIcon();
        SetAvailabilityOfControls();
    }
    private void CancelAsyncOperation() => _cts?.Cancel();

    private CancellationTokenSource? _cts;
    public string FlowName => cboFlow.SelectedValue;

    private async void cboFlow_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        await ShowFlowParameters();
        ctlParameters.InitializeFlowParameters();
        SetAvailabilityOfControls();
    }
    private async Task ShowFlowParameters()
    {
        CancelAsyncOperation();
        // Flow stays null until _flows is loaded and a name is selected, so nothing is fetched
        // before ShowFlows has succeeded.
        if (DataConnector != null && Flow != null)
        {
            try
            {
                StartAsyncOperation();
                // _cts is non-null here because StartAsyncOperation has just assigned it.
                using var driver = await TableauServerCommandDriver.CreateAsync(DataConnector, _cts!.Token);
                var parameters = await driver.GetFlowParametersAsync(Flow.Value.Id, _cts.Token);
                ctlParameters.SetParameters(parameters);
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                // On failure the grid is cleared. The message label then becomes visible through
                // SetAvailabilityOfControls in the finally block.
                ctlParameters.SetParameters(null);
                lblServerMessage.SetException(ex);
            }
            finally
            {
                StopAsyncOperation();
            }
        }
    }
    private List<Flow>? _flows;
    private void btnRefresh_Click(object sender, RoutedEventArgs e) => ShowFlows();
    private void btnOpenFlow_Click(object sender, RoutedEventArgs e)
    {
        if (CollectionUtil.IsListNullOrEmpty(_flows) == false)
        {
            // Opens a page only when the flows are loaded and the selected flow has a non-empty
            // web page URL.
            if (Flow?.WebpageUrl is { Length: > 0 } url)
            {
                ProcessLauncher.OpenTarget(url, this);
            }
        }
    }

    private async void ShowFlows()
    {
        CancelAsyncOperation();
        // Clearing the list makes Flow return null, so btnOpenFlow does nothing until a reload
        // succeeds.
        _flows = null;

        if (DataConnector is { } dataConnector)
        {
            cboFlow.SelectionChanged -= cboFlow_SelectionChanged;
            // Keeps the current selection and falls back to the command's stored name on first
            // display. For example, an empty combo and a stored name of "Sales" reselect "Sales"
            // once the list arrives.
            string flowName = FlowName;
            if (string.IsNullOrEmpty(flowName))
            {
                flowName = CastedCommand.FlowName;
            }

            if (!string.IsNullOrEmpty(CastedCommand.FlowName))
            {
                // A single placeholder item shows the saved name while the server list loads.
                cboFlow.LoadItemsFromStrings(new SingleItemList<string>(flowName), flowName, false);
            }
            try
            {
                StartAsyncOperation();
                using var driver = await TableauServerMetadataDriver.CreateAsync(dataConnector, _cts!.Token);
                _flows = await driver.GetFlowsAsync(_cts.Token);
                var flowNames = _flows.Select(b => b.Name);
                cboFlow.LoadItemsFromStrings(flowNames, flowName, false);
                // Called directly because the selection handler is detached during the reload.
                await ShowFlowParameters();
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                lblServerMessage.SetException(ex);
            }
            finally
            {
                StopAsyncOperation();
                cboFlow.SelectionChanged -= cboFlow_SelectionChanged;
                // Removing the handler before adding it keeps it attached exactly once, however
                // often ShowFlows runs.
                cboFlow.SelectionChanged += cboFlow_SelectionChanged;
            }
        }
    }

    private Flow? Flow
    {
        get
        {
            if (CollectionUtil.IsListNullOrEmpty(_flows) ||
                string.IsNullOrEmpty(FlowName))
            {
                return null;
            }
            // Matches by name, so when several flows share a name the first one is used.
            return _flows.FirstOrDefault(obj => obj.Name == FlowName);
        }
    }
    private TableauFlowParameterCollection? Parameters
    {
        // The collection lives only in ctlParameters. Setting this property replaces the grid's
        // items.
        set => ctlParameters.Items = value;
        get => ctlParameters.Items;
    }
}
