using System;
using System.Windows;
using System.Windows.Controls;
using App.Controls;

/// <summary>
/// The popup list and selection of the value type button (written from its caller, CommandParameterEditor2, which
/// sets its labels, selects a label or an index, reads the selected label and listens for a change): the popup
/// shows the labels as a radio button group; picking one keeps its index, closes the popup and tells the handlers.
/// </summary>
internal sealed partial class CheckBoxSelection
{
    private int selectedIndex;

    protected override UIElement CreateContent()
    {
        radioButtonGroup = new RadioButtonGroup { Orientation = Orientation.Vertical };
        radioButtonGroup.SelectionChanged += (sender, e) =>
        {
            selectedIndex = radioButtonGroup.SelectedIndex;
            IsChecked = false;
            selectionChanged?.Invoke(this, EventArgs.Empty);
        };
        return radioButtonGroup;
    }

    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    public void SetSelectedIndex(int value)
    {
        selectedIndex = value;
        radioButtonGroup.SelectedIndex = value;
    }

    /// <summary>
    /// The labels as one text, joined as the radio button group takes them.
    /// </summary>
    public void SetLabels(string labels)
    {
        radioButtonGroup.ItemsText = labels;
    }

    public string GetSelectedLabel()
    {
        return selectedIndex >= 0 && selectedIndex < radioButtonGroup.GetItems().Length ? radioButtonGroup.GetItemText(selectedIndex) : string.Empty;
    }

    public void SelectLabel(string label)
    {
        SetSelectedIndex(radioButtonGroup.IndexOfItem(label));
        selectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AddSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged -= handler;
    }
}
