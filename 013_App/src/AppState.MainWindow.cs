/// <summary>
/// The main window accessors of AppState: GetInstance gives the main window, whose members (GetTasksRepository,
/// EditTags, the reloads LauncherService calls) its callers call.
/// </summary>
internal static partial class AppState
{
  public static App.Controls.MainWindow GetMainWindow()
  {
    return mainWindow;
  }

  public static void SetMainWindow(App.Controls.MainWindow value)
  {
    mainWindow = value;
  }

  public static App.Controls.MainWindow GetInstance()
  {
    return GetMainWindow();
  }

  /// <summary>
  /// The connection half of the window's refreshes: the server status asked again off the UI thread, then the
  /// window's status message (the text of an unavailable server, hidden otherwise).
  /// </summary>
  public static async System.Threading.Tasks.Task ConnectAsync()
  {
    await System.Threading.Tasks.Task.Run(() => serverLink.RefreshStatus());
    GetMainWindow().ShowStatusMessage(string.Empty);
  }

  /// <summary>
  /// When the licensing service reports a new licence (LicenseUpdated, hooked at the start-up), the window starts its
  /// scheduler if it may run now and shows its status again: the steps the older launcher took after its licence reload
  /// (ReloadLicenseInformation, then StartScheduler). The licence configuration is not applied again here: that would
  /// raise the same event again. Before the window exists there is nothing to refresh.
  /// </summary>
  private static async System.Threading.Tasks.Task OnLicenseUpdatedAsync()
  {
    App.Controls.MainWindow window = GetMainWindow();
    if (window == null)
    {
      return;
    }
    await window.Dispatcher.InvokeAsync(() =>
    {
      window.StartSchedulerService();
      window.ShowStatusMessage(string.Empty);
    });
  }

  /// <summary>
  /// True while the main window shows one of its job dialogs (the modal dialog flag the window sets through
  /// LauncherService.SetModalDialogOpen, under which the launcher refuses jobs handed to it): the commands dialog
  /// then hides its header panel.
  /// </summary>
  public static bool IsEditing()
  {
    return LauncherService.IsModalDialogOpen();
  }
}
