/*
 * Adds ascending and descending sort entries to a column's context menu. BuildMenu creates both
 * items, and each click sorts the current column through ColumnFilterService.
 * OnColumnProfileChanged later rewrites both headers with the column's text count.
 */
namespace App.Views {
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Context menu items for sorting by a column.
/// </summary>
internal sealed class ColumnSortMenu : ColumnContextMenuBase
{
    private System.Windows.Controls.MenuItem sortAscendingItem;

    private System.Windows.Controls.MenuItem sortDescendingItem;

    public ColumnSortMenu()
    {
        // In design mode the sort keys and comparer are left unset, so the constructor does no
        // runtime setup there.
        if (Morph.CSContracts.Util.WpfUtil.IsDesignMode()) 
        {
            //needed to avoid crash in Visual Studio at design time
            return;
        }
        this.SetAscendingSortKey("SortByColumnNameAscending");
        this.SetDescendingSortKey("SortByColumnNameDescending");
        this.SetComparer(ColumnMenuDefaults.GetComparer());
    }

    protected override void OnColumnProfileChanged(Morph.FSContracts.ColumnProfile profile) 
    {
        this.SetTextCount(profile.TextCount);
        // Relies on BuildMenu having run already, since both menu items are created only there and
        // are null before it.
        this.sortAscendingItem.Header = this.FormatHeader("IDS_CONTEXTMENU_SORTBYCOLUMNASCENDINGXMORE", profile.TextCount);
        this.sortDescendingItem.Header = this.FormatHeader("IDS_CONTEXTMENU_SORTBYCOLUMNDESCENDINGXMORE", profile.TextCount);
    }

    protected override void BuildMenu(System.Windows.Controls.ContextMenu menu) 
    {
        this.sortAscendingItem = ControlFactory.CreateMenuItem("IDS_CONTEXTMENU_SORTBYCOLUMNASCENDINGXMORE", (object sender, System.Windows.RoutedEventArgs args)=>
        {
            // The ascending and descending calls differ only in their last flag: false here, true
            // in OnSortDescendingClick.
            ColumnFilterService.SortByColumn(this.ColumnName, true, false, false, false, false, false);
            return;
        }
        , null, null);
        this.sortDescendingItem = ControlFactory.CreateMenuItem("IDS_CONTEXTMENU_SORTBYCOLUMNDESCENDINGXMORE", this.OnSortDescendingClick, null, null);
        menu.Items.Add(this.sortAscendingItem);
        menu.Items.Add(this.sortDescendingItem);
    }

            private void OnSortDescendingClick(object sender, System.Windows.RoutedEventArgs e)
            {
                ColumnFilterService.SortByColumn(this.ColumnName, true, false, false, false, false, true);
            }
}
}
