/*
 * Holds a shell's root element, its change and action handlers, an enabled flag and shortcut
 * groups keyed by name. Only the constructor with the flag calls Initialize.
 */
using System.Collections.Generic;
using System.Windows;

public sealed partial class ShellController
{
    private UIElement rootElement;
    private ConnectionEventHandler connectionChanged;
    private RecordEventHandler recordChanged;
    private SessionEventHandler sessionChanged;
    private ActionEventHandler actionRequested;
    /// <summary>
    /// The parameterless constructor skips Initialize and leaves the controller enabled.
    /// </summary>
    private bool isEnabled = true;
    private Dictionary<string, ShortcutGroup> shortcutGroups = new Dictionary<string, ShortcutGroup>();

    public ShellController()
    {
    }

    public ShellController(bool enabled)
    {
        Initialize(enabled);
    }
}
