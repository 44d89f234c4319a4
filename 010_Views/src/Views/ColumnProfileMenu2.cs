/*
 * A column-filter toggle button that shows a column profile's text count and offers two
 * context-menu items, each adding a filter-by-type action for the current column. Whenever the
 * profile changes, both item headers are refreshed with the same count.
 */
using System.Windows.Controls;
using Morph.FSContracts;
using Morph.Workflow;
using Morph.Workflow.FilterProfileColumn;

namespace Views;

sealed class ColumnProfileMenu2 : ColumnFilterToggleButton
{
    /// <summary>
    /// Both items are created in OnCreateContextMenu; OnColumnProfileChanged dereferences them, so it must
    /// run after the menu is built.
    /// </summary>
    private MenuItem _trimColumnMenuItem, _unTrimmedColumnMenuItem;

    public ColumnProfileMenu2()
    {
        SetHelper(ResourceStrings.ResolveString(548639935));
        SetToolTipHelper(ResourceStrings.ResolveString(548499202));
        SetIconBrush(ColumnProfileControl.TextCountBrush);
    }

    protected override void OnColumnProfileChanged(ColumnProfile columnProfile)
    {
        // The count is shown on the button itself as well as in both menu headers.
        SetNumMorphed(columnProfile.TextCount);
        _trimColumnMenuItem.Header = FormatCounter(ResourceStrings.ResolveString(548429634), columnProfile.TextCount);
        _unTrimmedColumnMenuItem.Header = FormatCounter(ResourceStrings.ResolveString(548429597), columnProfile.TextCount);
    }

    protected override void OnCreateContextMenu(ContextMenu contextMenu)
    {
        // The two actions pass identical arguments except the final boolean; ColumnName is read
        // when an item is clicked, not when the menu is built.
        _trimColumnMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548429634), (s, e) => ActionAccelerator.AddFilterByTypeAction(ColumnName, true, false, false, false, false, false), null, null, null);
        _unTrimmedColumnMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548429597), (s, e) => ActionAccelerator.AddFilterByTypeAction(ColumnName, true, false, false, false, false, true), null, null, null);

        contextMenu.Items.Add(_trimColumnMenuItem);
        contextMenu.Items.Add(_unTrimmedColumnMenuItem);
    }
}
