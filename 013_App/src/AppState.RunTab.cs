/// <summary>
/// The AppState member the run tab asks: whether the commands of a job (its dataset menu items, which start the
/// linked jobs through the launcher window) may run.
/// </summary>
internal static partial class AppState
{
  /// <summary>
  /// Commands run once the launcher has started and until it closes (the two state fields AppState keeps for that,
  /// isStarted and isClosing).
  /// </summary>
  public static bool CanExecuteCommands()
  {
    return isStarted && !isClosing;
  }
}
