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
}
