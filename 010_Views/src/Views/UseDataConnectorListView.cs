/*
 * A grid of data-connector list items with sorting, filtering and grouping, and two columns sorted
 * ascending on the first. The second column is stretched to fill the width the first leaves,
 * recomputed on every resize and every new item list.
 */
namespace Views;

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;


internal sealed class UseDataConnectorListView : GridHost {
    
    public UseDataConnectorListView() {
        this.SetItemType(typeof(Morph.Capabilities.UseDataConnector.UseDataConnectorListItem));
        this.AllowSorting = true;
        this.AllowFiltering = true;
        this.ShowRowNumbers = false;
        this.SetHorizontalScrollVisible(false);
        this.SetSortOrder(ListSelectionMode.Row);
        this.SetGroupingEnabled(true);
        this.SetFilterBarVisible(false);
        this.grid.SetHoverColor(((System.Windows.Media.Color)(this.FindResource(StringTable.ResolveString(548654231)))));
        this.AddColumn(StringTable.ResolveString(548654264), StringTable.ResolveString(548613903), 250);
        this.AddColumn(StringTable.ResolveString(548611484), StringTable.ResolveString(548654243), 200);
        this.Columns[0].SetSortDirection(System.ComponentModel.ListSortDirection.Ascending);
        this.SetItems(new System.Collections.Generic.List<Morph.Capabilities.UseDataConnector.UseDataConnectorListItem>());
        this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.UseDataConnectorListView_SizeChanged);
    }
    
    private void UseDataConnectorListView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
        this.SetColumnWidths();
    }
    
    public System.Collections.Generic.List<Morph.Capabilities.UseDataConnector.UseDataConnectorListItem> GetItems() {
        return (this.GetItemsSource() as System.Collections.Generic.List<Morph.Capabilities.UseDataConnector.UseDataConnectorListItem>);
    }
    
    /// <summary>
    /// A null list is replaced by an empty one, so GetItems returns a list rather than null after
    /// this call.
    /// </summary>
    public void SetItems(System.Collections.Generic.List<Morph.Capabilities.UseDataConnector.UseDataConnectorListItem> value) {
        if ((value != null))
            this.SetItemsSource(value);
        else
            this.SetItemsSource(new System.Collections.Generic.List<Morph.Capabilities.UseDataConnector.UseDataConnectorListItem>());
        this.SetColumnWidths();
    }
    
    private void SetColumnWidths() {
        // Room for a scroll bar is kept only above nine items. Example: a width of 600, a first
        // column of 250, twelve items and a 17-pixel scroll bar give 600 - 250 - 17 - 1 = 332 for
        // the second column; with nine items it gets 349.
        double scrollBarWidth = ((this.GetItemsSource() != null) && (this.GetItemsSource().Count > 9) ? GridHost.GetScrollBarWidth() : 0d);
        this.Columns[1].Width = this.ActualWidth - this.Columns[0].Width 
                    - scrollBarWidth - 1d;
    }
}
