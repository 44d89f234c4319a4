/// <summary>
/// The help links of the launcher's job dialogs (the Python job dialog's status, parameters and note links, the
/// project job dialog's result table link): they open the user guide, as the desktop's help links do (Morph.Global
/// OpenHelp); which topic each link would show cannot be told from its call, so each opens the guide.
/// </summary>
internal static partial class AppState
{
  public static void ShowHelp()
  {
    Morph.Global.OpenHelp();
  }

  public static void ShowNoteHelp()
  {
    Morph.Global.OpenHelp();
  }
}
