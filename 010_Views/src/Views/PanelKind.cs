/*
 * Lists three panel kinds; ErrorsDialog is zero, so unset values default to it.
 */
namespace Views;

public enum PanelKind
{
    ErrorsDialog,

    Sidebar,

    Launcher
}
