using System.Reflection;
using System.Threading.Tasks;

/// <summary>
/// The members of AppState that the launcher window and its server link dialog call beside the start-up: the
/// desktop's connector repository link (LauncherRepositoryLink), the error shutdown that leaves the configuration
/// unwritten, and the program path of the launcher's autostart entry.
/// </summary>
internal static partial class AppState
{
  private static readonly LauncherRepositoryLink serverLink = new LauncherRepositoryLink();
  private static bool isErrorShutdown;

  public static LauncherRepositoryLink GetServerLink()
  {
    return serverLink;
  }

  /// <summary>
  /// True when the desktop keeps its connectors on the server and that server answered when its status was asked last
  /// (the launcher window starts its scheduler and runs its Python jobs only then).
  /// </summary>
  public static bool IsServerAvailable()
  {
    return serverLink.IsServerMode() && serverLink.IsServerReachable();
  }

  /// <summary>
  /// What the mode the link was switched to needs, off the UI thread: the server status asked again and the shared
  /// connectors loaded from the server repository or the local one (ApplicationState.RefreshState); the link is not
  /// read again from the file, which would undo the switch.
  /// </summary>
  public static async Task ApplyServerModeAsync()
  {
    await Task.Run(() =>
    {
      serverLink.RefreshStatus();
      ApplicationState.RefreshState();
    });
  }

  /// <summary>
  /// True once an exception nothing caught ends the program: the window then saves no layout, as the older launcher
  /// skipped its settings after an error shutdown (Global.IsErrorShutdown).
  /// </summary>
  public static bool IsConfigurationReadOnly()
  {
    return isErrorShutdown;
  }

  /// <summary>
  /// The launcher's own program file, with which its autostart registry value starts (the older launcher's
  /// Global.ExePath).
  /// </summary>
  public static string GetServerProgramPath()
  {
    return Assembly.GetEntryAssembly().Location;
  }
}
