namespace Morph.Errors
{
    /// <summary>
    /// Where an error control shows its error: in the side bar, in the errors dialog or in the launcher.
    /// </summary>
    public enum ErrorControlMode
    {
        Sidebar,
        ErrorsDialog,
        Launcher
    }
}
