/*
 * Declares four enumerations with explicit integer values starting at zero, for screen side,
 * message level, control location and panel kind.
 */
namespace CatalogBrowser
{
    internal enum ScreenSide
    {
        Left = 0,
        Right = 1
    }

    public enum MsgLevel
    {
        Normal = 0,

        ParametersOnly = 1,

        ParametersExceptCurrent = 2
    }

    internal enum ControlLocation
    {
        Up = 0,
        Down = 1
    }

    public enum PanelKind
    {
        ErrorsDialog = 0,

        Sidebar = 1,

        Launcher = 2
    }
}
