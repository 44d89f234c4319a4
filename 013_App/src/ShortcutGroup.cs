/*
 * A named group of UI elements and key gestures. The full constructor adds the elements and any
 * gestures, then calls UpdateShortcuts; flags record whether the group is enabled, active and
 * registered. ToString returns the name.
 */
using Morph.CSContracts;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

public partial class ShortcutGroup
{
    private bool _isEnabled;
    private bool _isActive;
    private bool _isRegistered;
    private ObjectEventHandler _handler;
    private string _name = string.Empty;
    private List<UIElement> _elements = new List<UIElement>();
    private List<KeyGesture> _gestures = new List<KeyGesture>();

    public ShortcutGroup() { }

    public ShortcutGroup(string Name, List<UIElement> Elements, List<KeyGesture>? Gestures = null)
    {
        this.Name = Name;
        AddRange(Elements);
        // With no gestures given, the group starts with its elements only.
        if (Gestures != null)
        {
            AddRange(Gestures);
        }
        UpdateShortcuts();
    }

    public string Name
    {
        get => _name;
        // The name can be set only from inside the class, so it is fixed after construction.
        private set => _name = value;
    }

    public override string ToString() => Name;
}
