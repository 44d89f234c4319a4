/*
 * Shows a chart's categories and series in two tree lists and keeps their selection in step with
 * the presenter window's selected object. Bind must be called first: it stores the ChartWindow,
 * subscribes to its SelectionChanged event, hands the window to both trees and fills them, and
 * every later method reaches the chart through that stored presenter. Selecting in one tree sends
 * the item's Tag to the presenter and clears the other tree, while selection changes made by the
 * presenter come back through DisplaySelection. Context menu handlers act on the item that the
 * tree reports through MenuItem, and cancel events from the trees are raised again as this
 * control's CancelObject event.
 */
using Morph.CSContracts;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Views
{
    internal sealed partial class ChartLegendControl : UserControl
    {
        /// <summary>
        /// Set only by Bind, so any method that calls Presenter() before Bind gets null and fails
        /// when it uses the result.
        /// </summary>
        private ChartWindow _presenter;

        public ChartLegendControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the trees' cancel arguments passed through unchanged, with this control as
        /// sender.
        /// </summary>
        public event CancelObjectEventHandler CancelObject;

        public ChartWindow Presenter()
        {
            return _presenter;
        }

        private void SetPresenter(ChartWindow Me)
        {
            _presenter = Me;
        }

        /// <summary>
        /// The presenter must be stored before subscribing and before RefreshItems, because
        /// RefreshItems reads the chart through Presenter(). Calling Bind a second time adds a
        /// second SelectionChanged subscription.
        /// </summary>
        public void Bind(ChartWindow Me)
        {
            SetPresenter(Me);
            Presenter().SelectionChanged += new System.EventHandler(DisplaySelection);
            CategoryTree.SetForm(Me);
            SeriesTree.SetForm(Me);
            RefreshItems();
        }

        public void RefreshItems()
        {
            // Each list is reset before it is refilled, so repeated calls rebuild the lists
            // instead of appending to them. Categories whose ColumnName is null or empty are left
            // out, and the chart object itself is stored as the item's tag so that a selection can
            // map back to it.
            CategoryTree.InitializeList();
            foreach (Morph.CSContracts.Charting.Category c in GetChart().Categories)
            {
                if (!string.IsNullOrEmpty(c.ColumnName))
                {
                    // Categories get no colour (a null Nullable<Color>) and pass DisplayName for
                    // both text arguments, while series below pass their own colour and
                    // ToString().
                    CategoryTree.AddItem(c.DisplayName, c.DisplayName, default(System.Nullable<System.Windows.Media.Color>), c, c.IsMissing, (ContextMenu)this.FindResource("categoryMenuTemplate"));
                }
            }
            SeriesTree.InitializeList();
            foreach (Morph.CSContracts.Charting.Series s in GetChart().Series)
            {
                SeriesTree.AddItem(s.DisplayName, s.ToString(), new Nullable<System.Windows.Media.Color>(s.Color), s, s.IsMissing, (ContextMenu)this.FindResource("seriesMenuTemplate"));
            }
        }

        public Morph.CSContracts.Chart GetChart()
        {
            return Presenter().GetChart();
        }

        /// <summary>
        /// Category selection wins when both trees have one, and the result is null when neither
        /// does.
        /// </summary>
        private ChartTreeItem SelectedItem()
        {
            if ((CategoryTree.SelectedItem() != null))
            {
                return CategoryTree.SelectedItem();
            }
            else if ((SeriesTree.SelectedItem() != null))
            {
                return SeriesTree.SelectedItem();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clears both trees and then selects only the given item, so at most that one item stays
        /// selected, and a null item leaves nothing selected.
        /// </summary>
        private void ClearSelection(ChartTreeItem Item)
        {
            CategoryTree.UnSelectAll();
            SeriesTree.UnSelectAll();
            if ((Item != null))
            {
                Item.IsSelected = true;
            }
        }

        private void ShowColumnInDataPreview(string ColumnName)
        {
            FindActionsWindow.ShowFindActions(ColumnName);
        }

        /// <summary>
        /// Handles the presenter's SelectionChanged event: the runtime type of the selected object
        /// decides which tree selects it, and any other object, including null, clears both trees.
        /// </summary>
        private void DisplaySelection(object sender, EventArgs e)
        {
            if ((Presenter().GetSelectedObject() is Morph.CSContracts.Charting.Category))
            {
                CategoryTree.SelectItem(Presenter().GetSelectedObject());
            }
            else if ((Presenter().GetSelectedObject() is Morph.CSContracts.Charting.Series))
            {
                SeriesTree.SelectItem(Presenter().GetSelectedObject());
            }
            else
            {
                CategoryTree.UnSelectAll();
                SeriesTree.UnSelectAll();
            }
        }

        private void HandleCanceledItem(object sender, Morph.CSContracts.CancelObjectEventArgs CanceledItemArgs)
        {
            RaiseCancelObject(CanceledItemArgs);
        }

        /// <summary>
        /// Sends the selected category's Tag (the Category stored by RefreshItems) or null, then
        /// clears the series tree so that only one list shows a selection.
        /// </summary>
        private void CategoriesList_SelectedItem(object sender, System.EventArgs e)
        {
            Presenter().SetSelectedObject(CategoryTree.SelectedItem() != null ? CategoryTree.SelectedItem().Tag : null);
            SeriesTree.UnSelectAll();
        }

        private void SeriesList_CanceledItem(object sender, Morph.CSContracts.CancelObjectEventArgs CanceledItemArgs)
        {
            RaiseCancelObject(CanceledItemArgs);
        }

        private void SeriesList_SelectedItem(object sender, System.EventArgs e)
        {
            Presenter().SetSelectedObject(SeriesTree.SelectedItem() != null ? SeriesTree.SelectedItem().Tag : null);
            CategoryTree.UnSelectAll();
        }

        /// <summary>
        /// Each of the four style handlers applies one SeriesStyle to the series whose context menu
        /// was opened, as reported by SeriesTree.MenuItem().
        /// </summary>
        private void MenuItem_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetSeriesStyle((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem(), Morph.CSContracts.SeriesStyle.Area);
        }

        private void MenuItem_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetSeriesStyle((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem(), Morph.CSContracts.SeriesStyle.Bar);
        }

        private void MenuItem_Click_3(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetSeriesStyle((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem(), Morph.CSContracts.SeriesStyle.Line);
        }

        private void MenuItem_Click_4(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetSeriesStyle((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem(), Morph.CSContracts.SeriesStyle.Pie);
        }

        /// <summary>
        /// Sets the check marks so that only the item matching the series' current style is
        /// checked. Each item is found by the logical name that ResourceStrings.Lookup returns, and
        /// the cast assumes such a MenuItem exists. Nothing changes when no series is under the
        /// menu.
        /// </summary>
        private void SeriesListMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;
            Morph.CSContracts.Charting.Series series = (Morph.CSContracts.Charting.Series)SeriesTree.MenuItem();
            if ((series != null))
            {
                ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419669795))).IsChecked = series.Style == Morph.CSContracts.SeriesStyle.Area;
                ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419669819))).IsChecked = series.Style == Morph.CSContracts.SeriesStyle.Bar;
                ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419669964))).IsChecked = series.Style == Morph.CSContracts.SeriesStyle.Line;
                ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419669989))).IsChecked = series.Style == Morph.CSContracts.SeriesStyle.Pie;
            }
        }

        /// <summary>
        /// Series sort order is set for one series at a time, while the category handlers below set
        /// one order for all categories without picking an item.
        /// </summary>
        private void menuItemMenuItem_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetSeriesSortOrder((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem(), Morph.CSContracts.SortOrder.Ascending);
        }

        private void menuItemMenuItem_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetSeriesSortOrder((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem(), Morph.CSContracts.SortOrder.Descending);
        }

        /// <summary>
        /// Casts the menu target directly, so the menu must have been opened on a series item.
        /// </summary>
        private void mnuShowInDataPreview_Series_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowColumnInDataPreview(((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem()).ColumnName);
        }

        private void mnuShowInWorkArea_Series_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().WorkArea.LoadStripChartSeriesTab((Morph.CSContracts.Charting.Series)SeriesTree.MenuItem());
        }

        private void menuItemMenuItem_Click_3(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetCategorySortOrder(Morph.CSContracts.SortOrder.Ascending);
        }

        private void menuItemMenuItem_Click_4(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().SetCategorySortOrder(Morph.CSContracts.SortOrder.Descending);
        }

        private void mnuShowInDataPreview_Category_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowColumnInDataPreview(((Morph.CSContracts.Charting.Category)CategoryTree.MenuItem()).ColumnName);
        }

        private void mnuShowInWorkArea_Category_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Presenter().ApplyDefaultSettings();
        }

        /// <summary>
        /// Copies the delegate to a local before the null test, so a handler removed between the
        /// test and the call cannot cause a null invocation.
        /// </summary>
        protected void RaiseCancelObject(CancelObjectEventArgs e)
        {
            CancelObjectEventHandler handler = this.CancelObject;
            if ((handler) != null)
            {
                handler(this, e);
            }
        }
    }
}
