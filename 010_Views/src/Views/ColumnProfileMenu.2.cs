/*
 * Builds the context menu for a column's text profile, whose two items show the column's text
 * count and add a filter-by-type action for that column when clicked. The constructor sets the bar
 * labels and the chart brush. BuildContextMenu creates the two menu items, and PopulateHeaders
 * then writes their headers. So BuildContextMenu must run before PopulateHeaders.
 */
using Morph.FSContracts;
using Morph.Workflow;
using Morph.Workflow.FilterProfileColumn;
using System.Windows;
using System.Windows.Controls;

namespace Views;
internal sealed class ColumnProfileMenu : ColumnProfileMenuBase
{
    /// <summary>
    /// Null until BuildContextMenu assigns it, as is menuItemRemove.
    /// </summary>
    private MenuItem menuItemFilter;
    private MenuItem menuItemRemove;

    public ColumnProfileMenu()
    {
        SetBarRow1Text(Morph.WindowsDesktop.Actions.Resources.ProfileTextHeaderText);
        SetBarRow2Text(Morph.WindowsDesktop.Actions.Resources.ProfileByTypeHeaderText);
        SetChartBrush(ColumnProfileControl.TextCountBrush);
    }

    protected override void PopulateHeaders(ColumnProfile columnProfile)
    {
        // The profile's text count is both the chart maximum and the number shown in each header.
        SetMaxCount(columnProfile.TextCount);

        this.menuItemFilter.Header =
            GetHeader(
                Morph.WindowsDesktop.Actions.Resources.MenuItemFilterByThisText,
                columnProfile.TextCount);

        this.menuItemRemove.Header =
            GetHeader(
                Morph.WindowsDesktop.Actions.Resources.MenuItemRemoveTheseRowsText,
                columnProfile.TextCount);
    }

    protected override void BuildContextMenu(ContextMenu menu)
    {
        this.menuItemFilter =
            ControlFactory.CreateMenuItem(
                Morph.WindowsDesktop.Actions.Resources.MenuItemFilterByThisText,
                MenuItemFilter_Click,
                null,
                null,
                null);
        this.menuItemRemove =
            ControlFactory.CreateMenuItem(
                Morph.WindowsDesktop.Actions.Resources.MenuItemRemoveTheseRowsText,
                MenuItemRemove_Click,
                null,
                null,
                null);

        menu.Items.Add(this.menuItemFilter);
        menu.Items.Add(this.menuItemRemove);
    }

    private void MenuItemFilter_Click(
        object? sender,
        RoutedEventArgs e)
    {
        // This call and the one in MenuItemRemove_Click differ only in the last flag: false here,
        // true there.
        ActionAccelerator.AddFilterByTypeAction(
            ColumnName,
            true,
            false,
            false,
            false,
            false,
            false);
    }

    private void MenuItemRemove_Click(
        object? sender,
        RoutedEventArgs e)
    {
        ActionAccelerator.AddFilterByTypeAction(
            ColumnName,
            true,
            false,
            false,
            false,
            false,
            true);
    }
}
