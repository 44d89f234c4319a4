/*
 * Maps names to control groups, each bundling UI controls and key gestures, and turns control
 * changes and matching key presses into a named triggered event. Only the first group registered
 * under a name is kept, and it gets a changed handler that raises triggered with the control's
 * value while the manager is enabled. A host element set through SetHostElement feeds key events
 * in. On preview, every group's enabled, visible and checked state is first refreshed by asking
 * the subscribers of the requested events, and then the gestures are matched. Clear3 detaches
 * handlers and empties the group map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using Morph.CSContracts;
using Morph.CSContracts.Util;

public sealed class ShortcutManager
{
    // Constructors

    public ShortcutManager() {
    }

    /// <summary>
    /// Only sets the flag; the parameterless constructor leaves it at its default of true.
    /// </summary>
    public ShortcutManager(bool isEnabled) {
        SetEnabled(isEnabled);
    }

    // Methods

    public bool IsEnabled() {
        return _isEnabled;
    }

    /// <summary>SetEnabled under the name the file manager host calls when it is shown and hidden.</summary>
    public void SetActive(bool value) => SetEnabled(value);

    public void SetEnabled(bool value) {
        _isEnabled = value;
    }

    public Dictionary<string, ControlGroup> GetShortcuts() {
        return _shortcuts;
    }

    public void Register(string name, UIElement[] controls) {
        // Passes a null gesture list, so TryHandleKey skips this group and it can fire only
        // through control changes.
        Register(new ControlGroup(name, controls.ToList(), null));
    }

    public void Register(string name, UIElement control) {
        Register(name, control, null);
    }

    public void Register(string name, KeyGesture keyGesture) {
        // The cast selects the single-control overload, because a bare null would be ambiguous
        // between UIElement and UIElement[].
        Register(name, (UIElement?) null, keyGesture);
    }

    public void Register(string name, UIElement? control, KeyGesture? keyGesture) {
        // A null control still becomes a one-element array, so the group's control list then holds
        // a null entry.
        Register(name, new UIElement[] {control!}, keyGesture);
    }

    public void Register(string name, UIElement[] controls, KeyGesture? keyGesture) {
        // With a gesture, the group gets a one-element gesture list; without one, this falls back
        // to the name-and-array overload and its null gesture list.
        if (keyGesture != null) {
            Register(name, controls, new KeyGesture[] {keyGesture});
        }
        else {
            Register(name, controls);
        }
    }

    public void Register(string name, UIElement[] controls, KeyGesture[] keyGestures) {
        // ToList copies both arrays into new lists, so later changes to the caller's arrays do not
        // reach the group.
        ControlGroup group = new ControlGroup(name, controls.ToList(), keyGestures.ToList());
        Register(group);
    }

    public void Register(ControlGroup group) {
        // TryAdd keeps the first group under a name; a later duplicate is ignored and gets no
        // changed handler.
        if (GetShortcuts().TryAdd(group.Name, group)) {
            group.AddChangedHandler(new ObjectEventHandler(ControlGroup_ChangedEventHandler));
        }
    }

    public void RequestAll() {
        // Called by the preview key handler before any gesture matching, so the enabled flag that
        // TryHandleKey checks is current for that key press.
        foreach (ControlGroup group in GetShortcuts().Values) {
            UpdateGroupState(group);
        }
    }

    public void Reset() {
        Clear3();
    }

    public void Clear3() {
        foreach (ControlGroup group in GetShortcuts().Values) {
            group.UnbindControlEvents();
            // A new delegate for the same method and target compares equal to the one added in
            // Register, so this removes it.
            group.RemoveChangedHandler(new ObjectEventHandler(ControlGroup_ChangedEventHandler));
        }

        // Host key handlers are detached, but _hostElement is kept, so GetHostElement still
        // returns it, and a later SetHostElement detaches again with no effect.
        if (_hostElement != null) {
            _hostElement.KeyDown -= HostElement_KeyDownEventHandler;
            _hostElement.PreviewKeyDown -= HostElement_PreviewKeyDownEventHandler;
        }

        GetShortcuts().Clear();
        // This drops the subscribers of the triggered, diagram and dependency events; the layout
        // event's subscribers stay.
        _triggered = null;
        _diagramRequested = null;
        _dependencyRequested = null;
    }

    public void NotifyShortcut(string name, object? value) {
        // Unknown names are ignored; a known name hands the value to that group's SetControlValue.
        if (GetShortcuts().TryGetValue(name, out ControlGroup? group)) {
            group.SetControlValue(value);
        }
    }

    private void UpdateGroupState(ControlGroup group) {
        // Each query runs only when its event has subscribers, so for an event nobody listens to,
        // the group's matching state is left as it was. For example, with only a diagram handler,
        // only SetEnabled is called.
        if (_diagramRequested != null) {
            StatusEventArgs args = new StatusEventArgs(group.Name);
            OnDiagramRequested(args);
            group.SetEnabled(args.GetIsHandled());
        }

        if (_dependencyRequested != null) {
            MessageEventArgs2 args = new MessageEventArgs2(group.Name);
            OnDependencyRequested(args);
            group.SetVisible(args.GetProceed());
        }

        if (_layoutRequested != null) {
            MessageEventArgs args = new MessageEventArgs(group.Name);
            OnLayoutRequested(args);
            group.SetChecked(args.IsHandled());
        }
    }

    public bool TryHandleKey(KeyEventArgs e) {
        // Groups are scanned in the dictionary's enumeration order, and the first enabled group
        // with a matching gesture wins: it raises triggered with a null value, marks the key
        // handled and stops. A disabled group is skipped even when its gesture matches.
        if (IsEnabled()) {
            foreach (ControlGroup group in GetShortcuts().Values) {
                if (!CollectionUtil.IsListNullOrEmpty(group.GetGestures())) {
                    foreach (KeyGesture keyGesture in group.GetGestures()) {
                        // A null target means each gesture is compared against the key event
                        // alone.
                        if (keyGesture.Matches(null, e) && group.GetEnabled()) {
                            OnTriggered(new NamedValueEventArgs(group.Name, null));
                            e.Handled = true;
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool IsEmpty() {
        return GetShortcuts().Count == 0;
    }

    private void ControlGroup_ChangedEventHandler(object sender, ObjectEventArgs e) {
        if (IsEnabled()) {
            // The cast assumes the sender is a ControlGroup, which holds because only Register
            // attaches this handler.
            ControlGroup group = (ControlGroup) sender;
            OnTriggered(new NamedValueEventArgs(group.Name, e.Object));
        }
    }

    public ControlGroup? FindBinding(UIElement control) {
        foreach (ControlGroup group in GetShortcuts().Values) {
            // Returns the first group whose controls include this one, so a control bound in
            // several groups reports only one of them.
            if (group.GetControls().Contains(control)) {
                return group;
            }
        }

        return null;
    }

    public UIElement? GetHostElement() {
        return _hostElement;
    }

    public void SetHostElement(UIElement? hostElement) {
        // Remove event handler
        if (_hostElement != null) {
            _hostElement.KeyDown -= HostElement_KeyDownEventHandler;
            _hostElement.PreviewKeyDown -= HostElement_PreviewKeyDownEventHandler;
        }

        _hostElement = hostElement;

        // Add event handler
        if (_hostElement != null) {
            _hostElement.KeyDown += HostElement_KeyDownEventHandler;
            _hostElement.PreviewKeyDown += HostElement_PreviewKeyDownEventHandler;
        }
    }

    /// <summary>
    /// Unmodified Delete and Backspace are left for the bubbling KeyDown handler, so they reach
    /// shortcuts only if the focused element leaves them unhandled. Every other key is matched
    /// here, before the focused element sees it.
    /// </summary>
    private void HostElement_PreviewKeyDownEventHandler(object? sender, KeyEventArgs e) {
        if (IsEnabled()) {
            RequestAll();

            if (!IsKeyGestureValid(e)) {
                TryHandleKey(e);
            }
        }
    }

    private void HostElement_KeyDownEventHandler(object? sender, KeyEventArgs e) {
        // Group state for this key press was already refreshed by the preview handler, so this
        // handler does not call RequestAll.
        if (IsEnabled() && IsKeyGestureValid(e)) {
            TryHandleKey(e);
        }
    }

    private bool IsKeyGestureValid(KeyEventArgs keyEventArgs) {
        // True only for Delete or Backspace with no modifier held; Shift+Delete, for example,
        // gives false and is matched at preview time.
        return HelperUtil.IsOneOf(keyEventArgs.Key, new object[] {Key.Delete, Key.Back}) &&
               keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.None;
    }

    public void AddTriggeredHandler(CommandExecutedHandler handler) {
        // Compare-and-swap loop: build a combined delegate from the value read, and store it only
        // if the field still holds that value; otherwise retry with the newer value, so concurrent
        // adds are not lost.
        CommandExecutedHandler? d = _triggered;
        CommandExecutedHandler? d2;
        do {
            d2 = d;
            CommandExecutedHandler? d3 = (CommandExecutedHandler?) Delegate.Combine(d2, handler);
            d = Interlocked.CompareExchange(ref _triggered, d3, d2);
        } while (d != d2);
    }

    public void RemoveTriggeredHandler(CommandExecutedHandler handler) {
        // Same loop using Delegate.Remove; removing a handler that was never added leaves the list
        // unchanged.
        CommandExecutedHandler? d = _triggered;
        CommandExecutedHandler? d2;
        do {
            d2 = d;
            CommandExecutedHandler? d3 = (CommandExecutedHandler?) Delegate.Remove(d2, handler);
            d = Interlocked.CompareExchange(ref _triggered, d3, d2);
        } while (d != d2);
    }

    public void AddDiagramRequestedHandler(CanExecuteHandler handler) {
        // The same add loop as AddTriggeredHandler, applied to the diagram event field; the
        // remaining add and remove pairs below repeat it for their own fields.
        CanExecuteHandler? d = _diagramRequested;
        CanExecuteHandler? d2;
        do {
            d2 = d;
            CanExecuteHandler? d3 = (CanExecuteHandler?) Delegate.Combine(d2, handler);
            d = Interlocked.CompareExchange(ref _diagramRequested, d3, d2);
        } while (d != d2);
    }

    public void RemoveDiagramRequestedHandler(CanExecuteHandler handler) {
        CanExecuteHandler? d = _diagramRequested;
        CanExecuteHandler? d2;
        do {
            d2 = d;
            CanExecuteHandler? d3 = (CanExecuteHandler?) Delegate.Remove(d2, handler);
            d = Interlocked.CompareExchange(ref _diagramRequested, d3, d2);
        } while (d != d2);
    }

    public void AddDependencyRequestedHandler(CommandIsVisibleHandler handler) {
        CommandIsVisibleHandler? d = _dependencyRequested;
        CommandIsVisibleHandler? d2;
        do {
            d2 = d;
            CommandIsVisibleHandler? d3 = (CommandIsVisibleHandler?) Delegate.Combine(d2, handler);
            d = Interlocked.CompareExchange(ref _dependencyRequested, d3, d2);
        } while (d != d2);
    }

    public void RemoveDependencyRequestedHandler(CommandIsVisibleHandler handler) {
        CommandIsVisibleHandler? d = _dependencyRequested;
        CommandIsVisibleHandler? d2;
        do {
            d2 = d;
            CommandIsVisibleHandler? d3 = (CommandIsVisibleHandler?) Delegate.Remove(d2, handler);
            d = Interlocked.CompareExchange(ref _dependencyRequested, d3, d2);
        } while (d != d2);
    }

    public void AddLayoutRequestedHandler(CommandIsToggledHandler handler) {
        CommandIsToggledHandler? d = _layoutRequested;
        CommandIsToggledHandler? d2;
        do {
            d2 = d;
            CommandIsToggledHandler? d3 = (CommandIsToggledHandler?) Delegate.Combine(d2, handler);
            d = Interlocked.CompareExchange(ref _layoutRequested, d3, d2);
        } while (d != d2);
    }

    public void RemoveLayoutRequestedHandler(CommandIsToggledHandler handler) {
        CommandIsToggledHandler? d = _layoutRequested;
        CommandIsToggledHandler? d2;
        do {
            d2 = d;
            CommandIsToggledHandler? d3 = (CommandIsToggledHandler?) Delegate.Remove(d2, handler);
            d = Interlocked.CompareExchange(ref _layoutRequested, d3, d2);
        } while (d != d2);
    }

    // Raise events

    private void OnTriggered(NamedValueEventArgs e) {
        // The null-conditional reads the field once, so a concurrent removal cannot cause a call
        // through null.
        _triggered?.Invoke(this, e);
    }

    private void OnDiagramRequested(StatusEventArgs e) {
        _diagramRequested?.Invoke(this, e);
    }

    private void OnDependencyRequested(MessageEventArgs2 e) {
        _dependencyRequested?.Invoke(this, e);
    }

    private void OnLayoutRequested(MessageEventArgs e) {
        _layoutRequested?.Invoke(this, e);
    }

    // Fields

    private UIElement? _hostElement;
    private CommandExecutedHandler? _triggered;
    private CanExecuteHandler? _diagramRequested;
    private CommandIsVisibleHandler? _dependencyRequested;
    private CommandIsToggledHandler? _layoutRequested;
    /// <summary>
    /// When false, both key handlers, TryHandleKey and the group changed handler do nothing, but
    /// RequestAll and NotifyShortcut still run.
    /// </summary>
    private bool _isEnabled = true;
    /// <summary>
    /// Keyed by group name using the default string comparer, so lookups are ordinal and
    /// case-sensitive.
    /// </summary>
    private Dictionary<string, ControlGroup> _shortcuts = new Dictionary<string, ControlGroup>();
}
