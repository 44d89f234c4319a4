/*
 * Links the ImageToggleButton2 controls of a control group to one boolean value. A user toggle
 * raises OnChanged with the button's state, and SetControlValue pushes a value into the buttons
 * without echoing it back. Group elements of any other type are skipped.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Views;

/// <summary>
/// Binds the toggle buttons of a control group to a single boolean value.
/// </summary>
internal sealed class CheckBoxGroupBinder : ControlGroup {
    /// <summary>
    /// The binding of a command name to one control (the command managers register it so).
    /// </summary>
    public CheckBoxGroupBinder(string name, UIElement control)
        : base(name, new System.Collections.Generic.List<UIElement> { control })
    {
    }

    /// <summary>
    /// The handlers are added after the base binding. UnbindControlEvents removes the same pair,
    /// because subscribing twice without unbinding would raise each change twice.
    /// </summary>
    protected override void BindControlEvents() {
        base.BindControlEvents();
        if (!CollectionUtil.IsListNullOrEmpty(GetControls())) {
            foreach (UIElement element in GetControls()) {
                if (element is ImageToggleButton2 button) {
                    button.Checked += OnChecked;
                    button.Unchecked += OnUnchecked;
                }
            }
        }
    }

    public override void UnbindControlEvents() {
        base.UnbindControlEvents();
        if (!CollectionUtil.IsListNullOrEmpty(GetControls())) {
            foreach (UIElement element in GetControls()) {
                if (element is ImageToggleButton2 button) {
                    button.Checked -= OnChecked;
                    button.Unchecked -= OnUnchecked;
                }
            }
        }
    }

    /// <summary>
    /// The value must be a boxed bool, since the cast throws on null or on any other type.
    /// </summary>
    public override void SetControlValue(object value) {
        base.SetControlValue(value);
        if (!CollectionUtil.IsListNullOrEmpty(GetControls())) {
            foreach (UIElement element in GetControls()) {
                if (element is ImageToggleButton2 button) {
                    // The handlers are detached while IsChecked is set, so a programmatic value
                    // does not come back as a change event. They are reattached right after.
                    button.Checked -= OnChecked;
                    button.Unchecked -= OnUnchecked;
                    button.IsChecked = (bool)value;
                    button.Checked += OnChecked;
                    button.Unchecked += OnUnchecked;
                }
            }
        }
    }

    private void OnChecked(object sender, RoutedEventArgs e) {
        ImageToggleButton2 button = (ImageToggleButton2)sender;
        // Both handlers forward the button's current IsChecked rather than a fixed true or false.
        OnChanged(new ObjectEventArgs(button.IsChecked.Value));
    }

    private void OnUnchecked(object sender, RoutedEventArgs e) {
        ImageToggleButton2 button = (ImageToggleButton2)sender;
        OnChanged(new ObjectEventArgs(button.IsChecked.Value));
    }
}
