/*
 * Shows a resizable modal dialog hosting the embedded connector list (ctlEmbedded) and lets the
 * user open a query window for the selected connector. The constructor restores window and list
 * settings, wires the list's selection callback and subscribes to the clipboard monitor. OnClosed
 * undoes this by unsubscribing, closing the list and saving settings. The Query button is enabled
 * only when the active connector derives from DbDataConnectorBase, rechecked on load, tab change
 * and selection change.
 */
using Morph.CSContracts.DataConnectors;
using Morph.Queries;
using System;
using System.Windows;
using System.Windows.Controls;
using static Morph.DataConnectors.DataConnectorRepositoryManager;

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for EmbeddedDataConnectorsDialog.xaml
/// </summary>
internal partial class EmbeddedDataConnectorsDialog
{
    #region Constructor

    public EmbeddedDataConnectorsDialog()
    {
        InitializeComponent();

        ReadSettings();

        // Selection changes in the list rerun the Query button check, so the button follows the
        // active connector.
        ctlEmbedded.SelectionChangedCallback = SetAvailabilityOfControls;

        // The static clipboard monitor keeps this handler until OnClosed removes it; each
        // clipboard change refreshes the list's commands.
        Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
    }

    #endregion

    #region Protected Methods

    protected override bool HasMaximizeButton => true;

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Manual sizing lets the user resize the window freely instead of it fitting its content.
        ResizeMode = ResizeMode.CanResize;
        SizeToContent = SizeToContent.Manual;
    }

    protected override void OnClosed(EventArgs e)
    {
        Cancel();

        Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;

        ctlEmbedded.Close();

        SaveSettings();

        base.OnClosed(e);
    }

    #endregion

    #region Private methods

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        ctlEmbedded.ShowDataConnectors();

        SetAvailabilityOfControls();
    }

    private void clipboardMonitor_ClipboardChanged(object? sender, System.EventArgs e)
    {
        ctlEmbedded.UpdateCommands();
    }

    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void btnHelp_Click(object sender, RoutedEventArgs e)
    {
        Global.OpenDataConnectorsHelp();
    }

    private void btnQuery_Click(object sender, RoutedEventArgs e)
    {
        if (ActiveConnector != null)
        {
            // The dialog is closed first, which runs OnClosed, before the query window opens for
            // the connector's name.
            Close();

            QueryWindow.ShowQueryWindow(ActiveConnector!.Name, false, false);
        }
    }

    private void SetAvailabilityOfControls()
    {
        btnQuery.IsEnabled = (ActiveConnector is DbDataConnectorBase);
    }

    private DataConnectorBase? ActiveConnector => ctlEmbedded.ActiveConnector;

    #region Settings

    private void ReadSettings()
    {
        Morph.Wpf.Common.Utils.ConfigurationUtil
                            .ReadWindowLocationAndSize(this, Global.Configuration.EmbeddedDataConnectorsDialogConfiguration);

        ctlEmbedded.ReadSettings();
    }

    private void SaveSettings()
    {
        Morph.Wpf.Common.Utils.ConfigurationUtil
                            .SaveWindowLocationAndSize(this, Global.Configuration.EmbeddedDataConnectorsDialogConfiguration);

        ctlEmbedded.SaveSettings();
    }

    #endregion

    #endregion

    #region Public Methods

    public static void ShowEmbeddedConnectorsDialog(Window? owner = null)
    {
        // A null owner falls back to Global.MainWindow; ShowDialog blocks until the dialog closes.
        EmbeddedDataConnectorsDialog dlg = new EmbeddedDataConnectorsDialog() { Owner = owner ?? Global.MainWindow };

        dlg.ShowDialog();
    }

    #endregion
}
