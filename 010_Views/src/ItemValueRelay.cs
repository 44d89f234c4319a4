/*
 * Relays a selected index between the ToggleGroup controls held by this ControlGroup and its
 * change notifications. BindControlEvents and UnbindControlEvents attach and detach one
 * SelectionChanged handler on each ToggleGroup in GetControls(), and other controls are skipped.
 * SetControlValue pushes an index into every ToggleGroup, and user selections come back out
 * through OnChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Views;

internal sealed class ItemValueRelay : ControlGroup
{
    public ItemValueRelay() : base()
    {
    }

    /// <summary>A named relay of one toggle group (the explorer home screen registers its view mode so).</summary>
    public ItemValueRelay(string name, UIElement control) : base(name, new System.Collections.Generic.List<UIElement> { control })
    {
    }

    protected override void BindControlEvents()
    {
        base.BindControlEvents();
        // A null or empty control list means nothing is subscribed, and the base class binding
        // still runs.
        if (!CollectionUtil.IsListNullOrEmpty(GetControls()))
        {
            foreach (UIElement uiElement in GetControls())
            {
                ToggleGroup toggleGroup = uiElement as ToggleGroup;
                if (toggleGroup != null)
                {
                    toggleGroup.SelectionChanged += OnToggleSelectionChanged;
                }
            }
        }
    }

    public override void UnbindControlEvents()
    {
        base.UnbindControlEvents();
        if (!CollectionUtil.IsListNullOrEmpty(GetControls()))
        {
            foreach (UIElement uiElement in GetControls())
            {
                ToggleGroup toggleGroup = uiElement as ToggleGroup;
                if (toggleGroup != null)
                {
                    toggleGroup.SelectionChanged -= OnToggleSelectionChanged;
                }
            }
        }
    }

    /// <summary>
    /// The value must be a boxed int because the cast on each ToggleGroup throws for any other type
    /// or for null.
    /// </summary>
    public override void SetControlValue(object value)
    {
        base.SetControlValue(value);
        if (!CollectionUtil.IsListNullOrEmpty(GetControls()))
        {
            foreach (UIElement uiElement in GetControls())
            {
                ToggleGroup toggleGroup = uiElement as ToggleGroup;
                if (toggleGroup != null)
                {
                    // The handler is detached while the index is assigned, so a programmatic
                    // change is not echoed back through OnChanged as if the user had made it.
                    toggleGroup.SelectionChanged -= OnToggleSelectionChanged;
                    toggleGroup.SelectedIndex = (int)value;
                    toggleGroup.SelectionChanged += OnToggleSelectionChanged;
                }
            }
        }
    }

    private void OnToggleSelectionChanged(object sender, EventArgs e)
    {
        // The direct cast holds because this handler is only attached to ToggleGroup instances.
        ToggleGroup toggleGroup = (ToggleGroup)sender;
        // Listeners receive the new SelectedIndex, the same int form that SetControlValue accepts.
        OnChanged(new ObjectEventArgs(toggleGroup.SelectedIndex));
    }
}
