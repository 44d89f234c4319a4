/*
 * A grid that shows one StatusIndicator per StatusItem, each in its own equal-width star column.
 * SetItemsAndRender rebuilds the layout from a new list, and RefreshCells asks the existing
 * indicators to update without rebuilding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class ItemColumnGrid : Grid
{
    private List<StatusItem> items;

    public ItemColumnGrid()
    {
        this.Background = (Brush) this.FindResource(ResourceStrings.ResolveString(548636952));
    }
    
    public List<StatusItem> GetItems()
    {
        return this.items;
    }
    
    private void SetItems(List<StatusItem> b)
    {
        this.items = b;
    }

    public void SetItemsAndRender(List<StatusItem> b)
    {
        // The list must not be null, since BuildColumns reads its Count.
        this.SetItems(b);
        this.BuildColumns();
    }
    public void RefreshCells()
    {
        foreach (StatusIndicator indicator in base.Children.OfType<StatusIndicator>())
        {
            indicator.UpdateView();
        }
    }
    private void BuildColumns()
    {
	    // Clearing both collections first means each rebuild starts from nothing; an empty list
	    // leaves the grid with no columns.
	    base.Children.Clear();
	    base.ColumnDefinitions.Clear();
	    for (int i = 0; i <= this.GetItems().Count - 1; i++)
	    {
		    StatusIndicator indicator = new StatusIndicator(this.GetItems()[i]);
		    WpfUtil.AddGridColumn(this, new GridLength?(new GridLength(1.0, GridUnitType.Star)), null);
		    // The column just added is the last one, so item i lands in column i, row 0, spanning
		    // one cell.
		    WpfUtil.AddToGrid(indicator, this, base.ColumnDefinitions.Count - 1, 0, 1, 1);
	    }
    }
}
