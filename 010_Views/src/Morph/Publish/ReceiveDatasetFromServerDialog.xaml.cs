/*
 * Runs a resizable modal dialog around a receive control, ctlReceive, which holds all import
 * state; every public property just forwards to it. The static ShowReceiveDatasetFromServerDialog
 * seeds the module, shows the dialog, and copies into out parameters only the values that suit the
 * chosen ImportMode. The window's location and size are restored in the constructor and saved on
 * closing, after the control is unloaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Server.Sdk;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Publish
{
  /// <summary>
  /// Interaction logic for ReceiveDatasetFromServerDialog.xaml
  /// </summary>
  internal partial class ReceiveDatasetFromServerDialog : DialogWindowBase
  {
    public ReceiveDatasetFromServerDialog()
    {
      InitializeComponent();
      // Settings are read after InitializeComponent, so the stored location and size apply to the
      // built window before it is shown.
      ReadSettings();
    }

    protected override bool HasMaximizeButton => true;

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
      ctlReceive.LoadView();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      ResizeMode = ResizeMode.CanResizeWithGrip;
      // Manual sizing keeps the window from resizing to its content, so a restored or user-dragged
      // size stays.
      SizeToContent = SizeToContent.Manual;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // The control is unloaded before the window settings are saved; closing is never cancelled
      // here.
      ctlReceive.Unload();
      SaveSettings();
      base.OnClosing(e);
    }

    /// <summary>
    /// The Receive button is enabled only while the control reports that it can receive.
    /// </summary>
    private void ctlReceive_CanReceiveChanged(object sender, BooleanEventArgs e) => 
      WpfUtil.EnableControls(e.Value, btnReceive);

    private async void btnReceive_Click(object sender, RoutedEventArgs e)
    {
      // DialogResult is set only when ImportAsync returns true, which closes the modal dialog; on
      // false the dialog stays open.
      bool documentToBeOpened = await ctlReceive.ImportAsync();
      if (documentToBeOpened)
        DialogResult = true;
    }

    public ImportMode Mode
    {
      get { return ctlReceive.GetImportMode(); }
      set { ctlReceive.SetImportMode(value); }
    }

    public Module Module
    {
      get { return ctlReceive.GetModule(); }
      set { ctlReceive.SetModule(value); }
    }

    public string FilePath
    {
      get { return ctlReceive.GetSourcePath(); }
      set { ctlReceive.SetSourcePath(value); }
    }

    public Dataset Dataset
    {
      get { return ctlReceive.GetDataset(); }
      set { ctlReceive.SetDataset(value); }
    }

    public AnalysisView AnalysisView
    {
      get { return ctlReceive.GetAnalysisView(); }
      set { ctlReceive.SetAnalysisView(value); }
    }

    public string SandboxName
    {
      // SandboxName reads and writes the control's selected table.
      get { return ctlReceive.GetSelectedTable(); }
      set { ctlReceive.SetSelectedTable(value); }
    }

    public DataConnectorDefinition DataConnectorDefinition
    {
      get { return ctlReceive.GetDataConnectorDefinition(); }
      set { ctlReceive.SetDataConnectorDefinition(value); }
    }

    public bool UseServerLink
    {
      // UseServerLink reflects whether the control created a data connector.
      get { return ctlReceive.GetDataConnectorCreated(); }
      set { ctlReceive.SetDataConnectorCreated(value); }
    }

    #region Settings

    private void ReadSettings()
    {
      ConfigurationUtil.ReadWindowLocationAndSize(
        this, Global.Configuration.ReceiveDatasetFromServerDialogLocationAndSize);
    }

    private void SaveSettings()
    {
      ConfigurationUtil.SaveWindowLocationAndSize(
        this, Global.Configuration.ReceiveDatasetFromServerDialogLocationAndSize);
    }

    #endregion

    #region Public methods

    public static bool ShowReceiveDatasetFromServerDialog(
      Module module,
      out ImportMode mode,
      out string filePath,
      out Dataset ds,
      out AnalysisView analysisView,
      out string sandboxName,
      out DataConnectorDefinition dataConnectorDefinition,
      out bool useServerLink)
    {
      var dialog = new ReceiveDatasetFromServerDialog { Module = module };
      // Defaults are set before showing, so on cancel every out parameter still has a value:
      // ServerSandbox, empty strings, nulls and false.
      mode = ImportMode.ServerSandbox;
      filePath = string.Empty;
      ds = null;
      analysisView = null;
      sandboxName = string.Empty;
      dataConnectorDefinition = null;
      useServerLink = false;
      // A null result from ShowDialog counts as a cancel.
      if (dialog.ShowDialog() ?? false)
      {
        mode = dialog.Mode;
        if (mode == ImportMode.ServerSandbox)
        {
          ds = dialog.Dataset;
          analysisView = dialog.AnalysisView;
          sandboxName = dialog.SandboxName;
        }
        else if (mode == ImportMode.ZippedCsvFile)
        {
          filePath = dialog.FilePath;
          analysisView = dialog.AnalysisView;
        }
        else
        {
          filePath = dialog.FilePath;
          analysisView = dialog.AnalysisView;
          dataConnectorDefinition = dialog.DataConnectorDefinition;
          useServerLink = dialog.UseServerLink;
        }
        return true;
      }
      return false;
    }

    #endregion
  }
}
