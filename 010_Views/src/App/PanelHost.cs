/*
 * Lists three hosts a panel can be shown in, numbered zero to two.
 */
namespace App
{
    public enum PanelHost
    {
        ErrorsDialog = 0,
        Sidebar = 1,
        Launcher = 2,
    }
}
