using System.Reflection;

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
