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
  /// True while the main window shows one of its job dialogs (the modal dialog flag the window sets through
  /// LauncherService.SetModalDialogOpen, under which the launcher refuses jobs handed to it): the commands dialog
  /// then hides its header panel.
  /// </summary>
  public static bool IsEditing()
  {
    return LauncherService.IsModalDialogOpen();
  }
}
