/*
 * Wraps a single control in a control group and relays edits from any font size selector among its
 * controls as the group's own change event, carrying the selected level. Binding, unbinding and
 * setting a value each call the base first and then act only on the font size selectors, so other
 * controls are left to the base class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// A group of font size controls whose changes are passed on as changes of the group.
/// </summary>
internal sealed class ReportContainerEditor : ControlGroup
{
    public ReportContainerEditor()
    { }

    public ReportContainerEditor(string name, UIElement control)
        : base(name, new List<UIElement> { control })
    { }

    protected override void BindControlEvents()
    {
        base.BindControlEvents();
        if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetControls()))
        {
            foreach (UIElement element in GetControls())
            {
                if (element is Views.FontSizeSelector selector)
                {
                    selector.AddChangedHandler(OnControlChanged);
                }
            }
        }
    }

    public override void UnbindControlEvents()
    {
        base.UnbindControlEvents();
        if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetControls()))
        {
            foreach (UIElement element in GetControls())
            {
                if (element is Views.FontSizeSelector selector)
                {
                    selector.RemoveChangedHandler(OnControlChanged);
                }
            }
        }
    }

    public override void SetControlValue(object value)
    {
        base.SetControlValue(value);
        if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetControls()))
        {
            foreach (UIElement element in GetControls())
            {
                if (element is Views.FontSizeSelector selector)
                {
                    // A value that is not a FontSizeSetting, including null, resets the selector
                    // to the default level rather than leaving it unchanged.
                    selector.SetLevel(value is FontSizeSetting level ? level : default(FontSizeSetting));
                }
            }
        }
    }

    private void OnControlChanged(object sender, EventArgs e)
    {
        // The sender is always a FontSizeSelector, since this handler is attached only to those
        // controls in BindControlEvents.
        var selector = (Views.FontSizeSelector)sender;
        OnChanged(new ObjectEventArgs(selector.GetLevel()));
    }
}
