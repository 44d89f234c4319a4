/*
 * Hosts a check list inside a popup toggle button. Semicolon-separated text fills the list, and
 * the checked entries are read and written as positions. A toggle or an activation in the list is
 * raised again as SelectionChanged. The list is only created in CreateContent, so IdListText,
 * GetIds and SetIds need that content to exist first.
 */
#nullable disable
using Morph.CSContracts;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Views;

internal sealed class IdListEditor : PopupToggleButton
{
    private CheckListControl _checkList;

    public IdListEditor()
    {
    }

    protected override UIElement CreateContent()
    {
        IdListEditor editor = this;
        CheckListControl checkList = new CheckListControl();
        checkList.Focusable = false;
        checkList.ApplySelectionStyle(false);
        checkList.Margin = new Thickness(5.0);
        editor._checkList = checkList;
        // Activation and toggling share one handler, so either kind of change raises
        // SelectionChanged.
        _checkList.ItemActivated += new StringEventHandler(OnItemChanged);
        _checkList.ItemToggled += new StringEventHandler(OnItemChanged);
        return _checkList;
    }

    private void OnItemChanged(object sender, StringEventArgs e)
    {
        OnSelectionChanged(EventArgs.Empty);
    }

    public string IdListText
    {
        set
        {
            // Null or empty text clears the list. Otherwise "a;b" is split into the two items "a"
            // and "b".
            if (!string.IsNullOrEmpty(value))
            {
                this._checkList.AddItems(value.Split(';'));
            }
            else
                this._checkList.Clear();
        }
    }

    /// <summary>
    /// The values are item positions in the list, not numbers parsed from the item text.
    /// </summary>
    public List<int> GetIds() => this._checkList.GetCheckedIndices();

    public void SetIds(List<int> ids)
    {
        this._checkList.SetCheckedIndices(ids);
    }

    public event EventHandler SelectionChanged;

    protected void OnSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }
}
