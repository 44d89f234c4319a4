/*
 * Lists three error presentation choices, numbered 0 to 2.
 */
namespace Editors
{
    public enum ErrorPresentation
    {
        ErrorsDialog = 0,
        Sidebar = 1,
        Launcher = 2
    }
}
