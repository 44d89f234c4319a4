/*
 * Toggle button whose popup shows a vertical radio-button group of options. CreateContent builds
 * the group, and most members use _optionGroup, so it must run before them. Choosing an option
 * closes the popup and then raises SelectionChanged. Checking the toggle sets the group's
 * SelectedIndex from SelectedOptionIndex.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;

namespace Views;

internal sealed class SelectionOptionControl : PopupToggleButton
{
    /// <summary>
    /// Assigned in CreateContent; null! suppresses the nullability warning until then.
    /// </summary>
    private RadioButtonGroup _optionGroup = null!;

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        _optionGroup.SelectedIndex = SelectedOptionIndex;
    }

    protected override UIElement CreateContent()
    {
        _optionGroup = new RadioButtonGroup
        {
            Focusable = false,
            ButtonOrientation = Orientation.Vertical
        };
        _optionGroup.SelectionChanged += OptionGroup_SelectionChanged;
        return _optionGroup;
    }

    private void OptionGroup_SelectionChanged(object sender, StringEventArgs e)
    {
        // The popup closes before the event is raised, so listeners see it already closed.
        Close();
        RaiseSelectionChanged(EventArgs.Empty);
    }

    public bool GetIsEnabled()
    {
        return _optionGroup.IsEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        _optionGroup.IsEnabled = value;
    }

    public void SetOptionsText(string text)
    {
        _optionGroup.AddOption(text);
    }

    public void ClearOptions()
    {
        // Options are cleared by emptying ItemsText.
        _optionGroup.ItemsText = string.Empty;
    }

    public string ItemsText
    {
        get { return _optionGroup.ItemsText; }
        set { _optionGroup.ItemsText = value; }
    }

    public int SelectedOptionIndex
    {
        get { return _optionGroup.SelectedIndex; }
        set { _optionGroup.SelectedIndex = value; }
    }

    public bool ContainsOption(string option, string text)
    {
        return _optionGroup.TrySetOptionText(option, text);
    }

    public string SelectedOptionText
    {
        get { return _optionGroup.GetOptionText(_optionGroup.SelectedIndex); }
        set { _optionGroup.SelectedIndex = _optionGroup.IndexOfOption(value); }
    }

    public event EventHandler? SelectionChanged;

    private void RaiseSelectionChanged(EventArgs e)
    {
        // The sender is this control, not the inner radio group.
        SelectionChanged?.Invoke(this, e);
    }
}
