/*
 * Hosts two alternate search views chosen by the ModeSettings selector: index 0 shows
 * CapabilitiesView and index 1 shows SystemsView. On load and on each mode change, the dialog
 * switches visibility, clears the search of the view now shown and focuses it. Ctrl+Enter calls
 * Continue on the visible view, and Escape closes the dialog. An Accepted event from either view
 * closes the dialog with a true result. Window location, size and the selected mode are restored
 * in OnInitialized and saved in OnClosing, through the shared configuration object.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Morph;
using Morph.DataDrivers.Capabilities.Discovery;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class CapabilitiesDialog : DialogWindowBase
{
    /// <summary>
    /// Used only by the DEBUG-only clipboard helpers below.
    /// </summary>
    private readonly CapabilityQueryService _queryService = new();

    public CapabilitiesDialog()
    {
        InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Manual sizing is set before RestoreSettings, so the saved width and height are not
        // replaced by sizing to content.
        SizeToContent = SizeToContent.Manual;
        ResizeMode = ResizeMode.CanResizeWithGrip;

        RestoreSettings();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control)
        {
            // Any index other than 0 goes to the systems view, matching the else branches of
            // FocusSearch and RedisplayPanel.
            if (ModeSettings.SelectedIndex == 0)
            {
                CapabilitiesView.Continue();
            }
            else
            {
                SystemsView.Continue();
            }

            // Handling the preview event stops the Enter from also reaching the focused control
            // inside the views.
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            Close();
            e.Handled = true;
        }

        // The base handler still runs, even when the key was handled above.
        base.OnPreviewKeyDown(e);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        RedisplayPanel();
        FocusSearch();
    }

    private void FocusSearch()
    {
        if (ModeSettings.SelectedIndex == 0)
        {
            CapabilitiesView.FocusSearch();
        }
        else
        {
            SystemsView.FocusSearch();
        }
    }

    private void RedisplayPanel()
    {
        // For indexes 0 and 1, exactly one of the two views is visible.
        WpfUtil.SetVisibility(ModeSettings.SelectedIndex == 0, CapabilitiesView);
        WpfUtil.SetVisibility(ModeSettings.SelectedIndex == 1, SystemsView);

        if (ModeSettings.SelectedIndex == 0)
        {
            CapabilitiesView.ClearSearch();
        }
        else
        {
            SystemsView.ClearSearch();
        }
    }

    private void ModeSettings_SelectionChanged(object sender, EventArgs e)
    {
        RedisplayPanel();
        FocusSearch();
    }

    private void CapabilitiesView_Accepted(object sender, EventArgs e)
    {
        // Setting DialogResult on a modal window closes it and makes ShowDialog return true;
        // OnClosing still runs, so the settings are saved.
        DialogResult = true;
    }

    private void SystemsView_Accepted(object sender, EventArgs e)
    {
        DialogResult = true;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Settings are saved before the base handler raises Closing, so they are written even if a
        // listener cancels the close.
        SaveSettings();
        base.OnClosing(e);
    }

    private CapabilitiesSystemsMode SelectedIndex
    {
        // A plain cast maps the selector's index to the mode enum, so the enum order must match
        // the order of the selector's items.
        get { return (CapabilitiesSystemsMode)ModeSettings.SelectedIndex; }
        set { ModeSettings.SelectedIndex = (int)value; }
    }

    private void RestoreSettings()
    {
        MainWindowSettings dialogConfiguration = Global.Configuration.CapabilitiesDialogConfiguration;
        ConfigurationUtil.ReadWindowLocationAndSize(this, dialogConfiguration.GetLocation());
        SelectedIndex = dialogConfiguration.GetMode();
    }

    private void SaveSettings()
    {
        MainWindowSettings dialogConfiguration = Global.Configuration.CapabilitiesDialogConfiguration;
        ConfigurationUtil.SaveWindowLocationAndSize(this, dialogConfiguration.GetLocation());
        dialogConfiguration.SetMode(SelectedIndex);
    }

    /// <summary>
    /// Shows the dialog modally over the owner; the dialog result is not returned to the caller.
    /// </summary>
    public static void ShowCapabilitiesDialog(Window owner)
    {
        CapabilitiesDialog dialog = new()
        {
            Owner = owner
        };

        dialog.ShowDialog();
    }

    /// <summary>
    /// Calls to these three methods are compiled only in DEBUG builds.
    /// </summary>
    [Conditional("DEBUG")]
    private void DebugSnapshot()
    {
        // Puts a CSV snapshot from the query service on the clipboard.
        CopyCleanData(_queryService.CopySnapshotCsv(), 10, 10);
    }

    [Conditional("DEBUG")]
    private void DebugSystem()
    {
        CopyCleanData(_queryService.CopySystemKeywordMapCsv(), 10, 10);
    }

    [Conditional("DEBUG")]
    private void DebugKeyword()
    {
        CopyCleanData(_queryService.CopyCapabilityKeywordMapCsv(), 10, 10);
    }

    private void CapabilitySearchOnly_OnClick(object sender, RoutedEventArgs e)
    {
        // These handlers only mark the click as handled, so it does not bubble further up.
        e.Handled = true;
    }

    private void CombinedSearch_OnClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
    }

    private void SystemSearchOnly_OnClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
    }

    private static void CopyCleanData(object data, int retryTimes, int retryDelay)
    {
        // Puts data on the clipboard and keeps it there after the application exits (true). If the
        // clipboard is busy, it tries up to retryTimes times, waiting retryDelay milliseconds
        // between tries.
        System.Windows.Forms.Clipboard.SetDataObject(data, true, retryTimes, retryDelay);
    }
}
