/*
 * Public enum LaunchTarget with three values: ErrorsDialog, Sidebar and Launcher.
 */
namespace App.Icons
{
#pragma warning disable IDE1006 // Naming Styles
    public enum LaunchTarget
#pragma warning restore IDE1006 // Naming Styles
    {
        ErrorsDialog,
        Sidebar,
        Launcher
    }
}
