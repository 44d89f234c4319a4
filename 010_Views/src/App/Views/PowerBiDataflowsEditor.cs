/*
 * Edits the workspace name of a PowerBI dataflow-listing command through the DataflowSelector
 * control. It loads the value from the command, reports differences to a ChangeLog, and writes the
 * value back on apply. The connector and dataset are passed on to the selector. When the selector
 * asks for a cancellation source for a list request, the previous source is cancelled first, so
 * only the newest request can run and CancelLoading stops it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace App.Views
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Not needed for Morph.")]
  internal sealed partial class PowerBiDataflowsEditor : PowerBiEditorBase
  {

    /// <summary>
    /// Source for the newest list request; null until the selector first asks for one.
    /// </summary>
    private CancellationTokenSource _waitForListTokenSource;

    public PowerBiDataflowsEditor(PowerBiCommandListDataflows PowerBiCommandListDataflows)
      : base(PowerBiCommandListDataflows)
    {
      InitializeComponent();
      // The selector calls this factory to get the token source for each list request.
      DataflowSelector.SetCancellationFactory(OnListCancellationTokenRequested);
    }

    public PowerBiCommandListDataflows GetCommand()
    {
      return (PowerBiCommandListDataflows)Command();
    }

    public override void LoadFromCommand()
    {
      // The selector receives a clone rather than the command's own WorkspaceName object;
      // CollectChanges later compares against the command's value.
      SetWorkspaceAddress(GetCommand().WorkspaceName.Clone());
    }

    public override void CollectChanges(ChangeLog ticket)
    {
      if (!GetWorkspaceAddress().Equals(GetCommand().WorkspaceName))
      {
        ticket.Note(GetCommand(), "PowerBI Workspace name", GetCommand().WorkspaceName, GetWorkspaceAddress());
      }
    }

    public override void ApplyToCommand()
    {
      GetCommand().WorkspaceName = GetWorkspaceAddress();
    }

    public override bool IsValid()
    {
      if (!DataflowSelector.ValidateText())
        return false;

      return true;
    }

    public override void SetConnector(PowerBiDataConnector PowerBiDataConnector)
    {
      DataflowSelector.SetPowerBiConnector(PowerBiDataConnector);
    }

    public override void SetDataset(MetaDataset metaDataset)
    {
      DataflowSelector.SetMetaDataset(metaDataset);
    }

    public override void CancelLoading()
    {
      // Does nothing before the first list request, because the field is still null.
      _waitForListTokenSource?.Cancel();
    }

    private CancellationTokenSource OnListCancellationTokenRequested()
    {
      // The earlier request is cancelled before its source is replaced, so only the newest list
      // request is still running.
      CancelLoading();
      _waitForListTokenSource = new CancellationTokenSource();
      return _waitForListTokenSource;
    }

    private TypifiedText GetWorkspaceAddress()
    {
      return DataflowSelector.GetTypifiedText();
    }

    private void SetWorkspaceAddress(TypifiedText s)
    {
      DataflowSelector.SetTypifiedText(s);

    }


  }
}
