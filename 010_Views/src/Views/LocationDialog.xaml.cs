/*
 * Modal dialog that lets the user open a file-manager location from one of three sources, chosen
 * by radio buttons: a data connector, the server link, or a path on the server. Radio changes
 * drive UpdateUIState, which shows the matching input and the note and error panels. Open
 * validates the chosen source, then awaits the file-manager engine's GetOrOpenLocation with a
 * cancellation token that OnClosed cancels. On success the result goes into Location and the
 * dialog closes with true. The window position is read at construction and saved on close.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
using static Morph.CSContracts.Util.WpfUtil;

namespace Views
{
  /// <summary>
  /// Interaction logic for LocationDialog.xaml
  /// </summary>
  internal sealed partial class LocationDialog
  {
    /// <summary>
    /// Set only by a successful open; ShowLocationDialog returns it when the dialog result is true.
    /// </summary>
    public ILocation Location { get; set; }

    /// <summary>
    /// Non-null only while an open request is running; OnClosed cancels through it.
    /// </summary>
    private CancellationTokenSource mCancellationTokenSource;

    public LocationDialog()
    {
      InitializeComponent();
      connectorCombo.ExternalIsMatchCallback = ActionIcons.IsSupportedByFileManager;
      connectorCombo.ExternalMappingIsMatchCallback = ActionIcons.IsCloudConnector;
      connectorCombo.Initialize(string.Empty, null, null, false, false);
      serverIndicator.Initialize();

      // Checks the data connector radio so the dialog starts on that source.
      SetSelectedDataSourceType(SourceKind.DataConnector);

      ReadConfiguration();

      UpdateUIState();
    }

    protected override void OnInitialized(EventArgs pE)
    {
      base.OnInitialized(pE);

      // Height follows the content, which changes as panels are shown or hidden.
      SizeToContent = SizeToContent.Height;
    }

    protected override void OnClosed(EventArgs pE)
    {
      // The window position is saved before the token is cancelled and the base close runs.
      SaveConfiguration();

      // In case we close and there is an ongoing Open request, Cancel it to avoid potential connection left open
      mCancellationTokenSource?.Cancel();

      base.OnClosed(pE);
    }

    private void UpdateUIState()
    {
      SetVisibility((GetSelectedDataSourceType() == SourceKind.DataConnector), connectorCombo);
      SetVisibility((GetSelectedDataSourceType() == SourceKind.ServerPath), pathSelector);

      // The note and error panels apply only to the data connector source, so both are hidden for
      // the other two sources.
      if (GetSelectedDataSourceType() != SourceKind.DataConnector)
      {
        SetVisibility(false, notePanel, errorPanel);
        return;
      }

      UpdateNote();
      // The error panel is shown only while it holds text, which ShowConnectorError sets or
      // clears.
      SetVisibility(!string.IsNullOrEmpty(errorPanel.Text), errorPanel);
    }

    private bool Validate()
    {
      if (GetSelectedDataSourceType() == SourceKind.DataConnector && !connectorCombo.ValidateSelection(StringTable.ResolveString(548551038), null))
        return false;

      // The server source needs a live link; Validate shows an error and refuses if the link is in
      // any other connection state.
      if (GetSelectedDataSourceType() == SourceKind.Server && ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
      {
        MessageDialogs.ShowError(StringTable.ResolveString(548519488), this);
        return false;
      }

      if (GetSelectedDataSourceType() == SourceKind.ServerPath && !pathSelector.ValidatePath(true, null))
        return false;

      return true;
    }

    private void ChangedSelectedDataSourceType(object pSender, RoutedEventArgs pE)
    {
      UpdateUIState();
    }

    /// <summary>
    /// async void event handler; the dialog closes only when the open reports success.
    /// </summary>
    private async void btnOpen_ClickAsync(object pSender, RoutedEventArgs pE)
    {
      if (await OpenLocationAsync())
        DialogResult = true;
    }

    private void ConnectorCombo_ErrorOccurred(object pSender, ExceptionEventArgs pE)
    {
      ShowConnectorError(pE.GetException());
    }

    private void ConnectorCombo_ErrorCleared(object pSender, EventArgs pE)
    {
      ShowConnectorError(null);
    }

    private void ConnectorCombo_SelectionChanged(object pSender, SelectionChangedEventArgs pE)
    {
      UpdateNote();
    }

    private void UpdateNote()
    {
      var lDataConnector = connectorCombo.GetDataConnector();
      // With no connector selected, the note is cleared and the panel stays hidden unless a link
      // URL remains.
      notePanel.Note = lDataConnector != null ? lDataConnector.Note : string.Empty;
      notePanel.SetLink(lDataConnector?.DocumentationLink);
      SetVisibility(!string.IsNullOrEmpty(notePanel.Note) || !string.IsNullOrEmpty(notePanel.GetUrl()), notePanel);
    }

    private void ShowConnectorError(Exception pException)
    {
      // Passing null clears the error; either way UpdateUIState then re-evaluates panel
      // visibility.
      errorPanel.SetError(pException, null, string.Empty);
      UpdateUIState();
    }

    private SourceKind GetSelectedDataSourceType()
    {
      if (localRadio.IsChecked.Value)
        return SourceKind.DataConnector;

      if (serverRadio.IsChecked.Value)
        return SourceKind.Server;

      if (pathRadio.IsChecked.Value)
        return SourceKind.ServerPath;

      // Reached only if no radio is checked; falls back to the data connector source.
      return SourceKind.DataConnector;
    }

    private void SetSelectedDataSourceType(SourceKind pDataSource)
    {
      switch (pDataSource)
      {
        case SourceKind.Server:
          serverRadio.IsChecked = true;
          return;
        case SourceKind.ServerPath:
          pathRadio.IsChecked = true;
          return;
        default:
          localRadio.IsChecked = true;
          return;
      }
    }

    /// <summary>
    /// Runs Validate first, then disables the whole root grid and opens the location for the
    /// selected source. Returns false on a failed check, a cancel or an error; otherwise it returns
    /// true.
    /// </summary>
    private async Task<bool> OpenLocationAsync()
    {
      if (!Validate())
        return false;

      try
      {
        mCancellationTokenSource = new CancellationTokenSource();
        EnableControls(false, rootGrid);

        switch (GetSelectedDataSourceType())
        {
          case SourceKind.DataConnector:
          {
              var lDataConnector = connectorCombo.GetDataConnector();                       // Read the DC entry field for the current DC... (important not to alter original DC definition)
              var lType = LocationTypeResolver.GetMatchingLocationTypeFor(lDataConnector);    // Only support types suitable for a Location

              // The connector has no location type, so no open is attempted and Location stays
              // unchanged.
              if (lType == null)
                break;
              
              var lOptions = OpenLocationOptions.ForAnyPath();

              // A connector that declares a non-empty default partition is opened on that
              // partition; any other connector is opened on any partition.
              if (lDataConnector is IHasDefaultPartition lHasDefaultPartition && !string.IsNullOrEmpty(lHasDefaultPartition.DefaultPartition))
                lOptions = lOptions.WithPartition(lHasDefaultPartition.DefaultPartition);
              else
                lOptions = lOptions.WithAnyPartition();

              var lResult = await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(lType.Value, lDataConnector, lOptions, mCancellationTokenSource.Token);

              Location = lResult;
            }
            break;
          case SourceKind.Server:
            {
              var lResult = await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(LocationType.ServerLink, OpenLocationOptions.ForAnyPath().WithAnyPartition(), mCancellationTokenSource.Token);
              Location = lResult;
            }
            break;
          case SourceKind.ServerPath:
            {
              var lDrivePath = FileSystemUtil.GetDrivePath(pathSelector.GetPathText());
              // The partition is derived from the drive part of the typed path, and the open is
              // limited to that partition and path.
              var lPartition = LocalFileSystemLocation.PartitionForDrive(lDrivePath);
              var lOptions = OpenLocationOptions.ForPath(pathSelector.GetPathText()).WithPartition(lPartition.Name);

              var lResult = await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(LocationType.LocalFileSystem, lOptions, mCancellationTokenSource.Token);
              Location = lResult;
            }
            break;
        }
      }
      catch (OperationCanceledException)
      {
        // The only Cancel call is in OnClosed, so the dialog is already closing and no message is
        // shown.
        return false;
      }
      catch (Exception lException)
      {
        // Other failures show the message and re-enable the controls so the user can change the
        // input and retry.
        MessageDialogs.ShowError(lException.Message, this);
        EnableControls(true, rootGrid);
        return false;
      }
      finally
      {
        // Cleared on every exit path, so a later OnClosed has no request left to cancel.
        mCancellationTokenSource = null;
      }

      return true;
    }

    private void ReadConfiguration()
    {
      ConfigurationUtil.ReadWindowLocation(this, Morph.Global.Configuration.FileManagerConfiguration.GetDialogWindowLocation());
    }

    private void SaveConfiguration()
    {
      ConfigurationUtil.SaveWindowLocation(this, Morph.Global.Configuration.FileManagerConfiguration.GetDialogWindowLocation());
    }

    public static ILocation ShowLocationDialog(Window pOwner)
    {
      var lDialog = new LocationDialog
                      { Owner = pOwner };
      // A null or false dialog result counts as cancel and yields null.
      if (lDialog.ShowDialog().GetValueOrDefault())
        return lDialog.Location;

      return null;
    }
  }
}
