/*
 * Edits the HAVING-side conditions of a query builder, where only query items that carry an
 * aggregation take part. Filter-area items are turned into condition columns with
 * ToConditionColumn(true) and passed to the work area. Value lookups go to the data reader
 * dispatcher with the query model, current parameters and MetaDataset, and a cancelled lookup
 * returns null. TryGenerateHaving produces the clause text by switching the query's having
 * condition type for the duration of the call. An aggregation menu appears twice, on a toolbar
 * button and as a token submenu; both show only what the SQL dialect supports and write the choice
 * to the selected query item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Queries;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class AggregationConditionEditor : ConditionBuilderBase
    {
        /// <summary>
        /// Toolbar button that hosts aggregationMenu; it is enabled or disabled with
        /// aggregationMenuItem in UpdateCommands.
        /// </summary>
        private FacetMenuHost aggregationButton;
        private ContextMenu aggregationMenu;
        /// <summary>
        /// Token context submenu that mirrors aggregationMenu item for item.
        /// </summary>
        private MenuItem aggregationMenuItem;

        public AggregationConditionEditor()
        {
            // The base class calls these delegates: value loading goes to LoadDatasetAsync, and
            // cancelling goes to RefreshValues, which cancels the dispatcher's pending request.
            GetValuesCallback = LoadDatasetAsync;
            CancelGetValuesCallback = RefreshValues;
            InitializeAggregationMenu();
        }

        public override bool CanAddCondition
        {
            // A condition can be added only if at least one filter-area item is aggregated, while
            // a custom condition needs just a non-empty filter area.
            get { return !CollectionUtil.IsListNullOrEmpty(GetFilterArea()) && GetFilterArea().HasAggregations; }
        }

        public override bool CanAddCustomCondition
        {
            get { return !CollectionUtil.IsListNullOrEmpty(GetFilterArea()); }
        }

        public override bool IsItemSupported(QueryBuilderItem item)
        {
            return item != null && item.HasAggregation;
        }

        public override void Undo()
        {
            if (CanUndo)
            {
                base.Undo();
                // The restored tree may refer to columns whose aggregation has since changed, so
                // the column map is rebuilt after each undo and redo.
                RefreshColumnMap();
            }
        }

        public override void Redo()
        {
            if (CanRedo)
            {
                base.Redo();
                RefreshColumnMap();
            }
        }

        public override void AddConditionFor(QueryBuilderItem item)
        {
            // In an empty tree the item alone becomes the first condition and no column list is
            // built. A null item falls through to the general path.
            if (ConditionTree.Root == null && item != null)
            {
                workArea.AddConditionToEmpty(item.ToConditionColumn(true));
                return;
            }

            List<ConditionColumn> columns = GetFilterArea()
                .Where(i => i.HasAggregation)
                .Select(i => i.ToConditionColumn(true))
                .ToList();

            if (item != null)
            {
                // Matching uses name plus expression flag, so an expression "Total" does not
                // select a plain column "Total". SingleOrDefault throws if two columns share both.
                ConditionColumn selected = columns.SingleOrDefault(c => c.Name == item.Name && c.IsExpression == (item.Type == SqlSelectItemType.Expression));
                if (selected != null)
                {
                    selected.IsSelected = true;
                }
            }
            else if (columns.Any())
            {
                // Without an item, the first aggregated column is preselected. If none is
                // aggregated, an empty list is passed on.
                columns[0].IsSelected = true;
            }

            workArea.AddCondition(columns);
        }

        public override ConditionColumn CreateConditionColumn(QueryBuilderItem item)
        {
            return item.ToConditionColumn(true);
        }

        public override void ApplyItemFilter(QueryBuilderItem item, string value, bool isInclude)
        {
            workArea.AddSimpleCondition(item.ToConditionColumn(true), value, isInclude);
        }

        public override async Task<Dataset> LoadDatasetAsync(ConditionToken token, bool forceReload)
        {
            // Missing dispatcher or query model yields null, the same result as a cancelled load.
            if (GetDataReaderDispatcher() == null || GetQueryModel() == null)
            {
                return null;
            }

            try
            {
                return await GetDataReaderDispatcher().GetConditionValuesAsync(GetQueryModel(), token, forceReload, true, ParametersProvider.GetParameters(), MetaDataset);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        public override void RefreshValues()
        {
            // Cancels any outstanding condition-value request on the dispatcher, which then
            // surfaces in LoadDatasetAsync as a null result.
            GetDataReaderDispatcher().CancelGetConditionValues();
        }

        public bool TryGenerateHaving(out string having)
        {
            // having stays empty on every false path, including when GenerateHaving throws,
            // because it is assigned only on success.
            having = string.Empty;
            if (GetDataReaderDispatcher() == null || GetQueryModel() == null)
            {
                return false;
            }

            // The query's condition type is switched to ConditionBuilder only for generation and restored in
            // finally, even when generation throws. HavingConditionTree stays set to this editor's
            // tree afterwards.
            QueryConditionType savedType = GetQueryModel().HavingConditionType;
            try
            {
                GetQueryModel().HavingConditionType = QueryConditionType.ConditionBuilder;
                GetQueryModel().HavingConditionTree = ConditionTree;
                having = GetDataReaderDispatcher().GenerateHaving(GetQueryModel(), ParametersProvider.GetParameters(), MetaDataset, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                GetQueryModel().HavingConditionType = savedType;
            }
        }

        /// <summary>
        /// The query builder calls this when items were included or their aggregations changed:
        /// the tokens of the tree take the columns as they now stand (an aggregated item's
        /// condition type is its aggregated type), and columns no longer among the items are
        /// marked missing.
        /// </summary>
        public void SetHavingAvailabilityOfColumns()
        {
            RefreshColumnMap();
        }

        protected override Dictionary<Tuple<string, bool>, ConditionColumn> BuildColumnMap()
        {
            // An empty map is returned when the filter area is null or empty.
            Dictionary<Tuple<string, bool>, ConditionColumn> lookup = new Dictionary<Tuple<string, bool>, ConditionColumn>();
            if (!CollectionUtil.IsListNullOrEmpty(GetFilterArea()))
            {
                foreach (QueryBuilderItem item in GetFilterArea())
                {
                    ConditionColumn column = item.ToConditionColumn(true);
                    // The key is (name, isExpression), the same pair used when matching in
                    // AddConditionFor. Dictionary.Add throws if two query items share both.
                    lookup.Add(new Tuple<string, bool>(item.Name, item.Type == SqlSelectItemType.Expression), column);
                }
            }
            return lookup;
        }

        public override ConditionColumn ColumnFromDragObject(DragColumn column)
        {
            // The cast throws InvalidCastException for drag objects that are not QueryBuilderItem.
            return ((QueryBuilderItem)column).ToConditionColumn(true);
        }

        private void InitializeAggregationMenu()
        {
            aggregationMenu = new ContextMenu();
            // Both menus share one Opened handler, so either refreshes visibility and check marks
            // just before it is shown.
            aggregationMenu.Opened += AggregationMenu_Opened;
            aggregationMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548417470), null, null, null, null);
            aggregationMenuItem.SubmenuOpened += AggregationMenu_Opened;

            // None comes first and is followed by a separator in each menu. Separators are not
            // MenuItem, so UpdateAggregationItems skips them.
            AddAggregationItem(ResourceStrings.ResolveString(548417454), SqlAggregationType.None);
            aggregationMenu.Items.Add(new Separator());
            aggregationMenuItem.Items.Add(new Separator());
            AddAggregationItem(ResourceStrings.ResolveString(548537093), SqlAggregationType.Sum);
            AddAggregationItem(ResourceStrings.ResolveString(548628981), SqlAggregationType.Count);
            AddAggregationItem(ResourceStrings.ResolveString(548537147), SqlAggregationType.Avg);
            AddAggregationItem(ResourceStrings.ResolveString(548417356), SqlAggregationType.Min);
            AddAggregationItem(ResourceStrings.ResolveString(548417346), SqlAggregationType.Max);
            AddAggregationItem(ResourceStrings.ResolveString(548417400), SqlAggregationType.CountDistinct);

            aggregationButton = new FacetMenuHost
            {
                Text = ResourceStrings.ResolveString(548417470),
                Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548417386)),
                Menu = aggregationMenu,
                Height = 25d,
                ImageWidth = 16d,
                ImageHeight = 16d,
                ImageMargin = 2,
                TextMargin = 2
            };
            AddToolbarItem(aggregationButton, 1);
            AddTokenMenuItem(aggregationMenuItem, true);
        }

        private void AddAggregationItem(string text, SqlAggregationType aggregation)
        {
            // Two separate MenuItem instances are needed because a WPF element can have only one
            // parent menu. The handlers later read the aggregation back from each item's Tag.
            MenuItem toolbarItem = ControlFactory.CreateMenuItem(text, AggregationItem_Click, aggregation, null, null);
            aggregationMenu.Items.Add(toolbarItem);
            MenuItem tokenItem = ControlFactory.CreateMenuItem(text, AggregationItem_Click, aggregation, null, null);
            aggregationMenuItem.Items.Add(tokenItem);
        }

        private void AggregationMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (GetDataReaderDispatcher() != null && GetDataReaderDispatcher().SqlDialect != null)
            {
                QueryBuilderItem item = GetSelectedItem();
                // The supported set depends on the selected item's column type, so it is queried
                // on each opening.
                SqlAggregationType[] supported = GetDataReaderDispatcher().SqlDialect.GetSupportedAggregations(item.ColumnType);
                UpdateAggregationItems(aggregationMenu.Items, supported, item.Aggregation);
                UpdateAggregationItems(aggregationMenuItem.Items, supported, item.Aggregation);
            }
        }

        private void UpdateAggregationItems(ItemCollection items, SqlAggregationType[] supported, SqlAggregationType current)
        {
            foreach (MenuItem menuItem in items.OfType<MenuItem>())
            {
                SqlAggregationType aggregation = (SqlAggregationType)menuItem.Tag;
                // None stays visible for every column type; other entries are hidden when the
                // dialect does not support them. For example, if supported holds only Count, Min
                // and Max, the Sum, Avg and CountDistinct entries are hidden.
                if (aggregation != SqlAggregationType.None)
                {
                    WpfUtil.SetVisibility(supported.Contains(aggregation), menuItem);
                }
                // Exactly the entry equal to the item's current aggregation is checked, in both
                // menus.
                menuItem.IsChecked = current == aggregation;
            }
        }

        private bool IsSelectedItemIncluded()
        {
            return GetSelectedItem() != null && GetSelectedItem().IsIncluded;
        }

        private QueryBuilderItem GetSelectedItem()
        {
            // Returns null when there is no filter area, no selected token, or a token without a
            // column.
            if (GetFilterArea() == null || workArea.GetSelectedToken() == null || workArea.GetSelectedToken().Column == null)
            {
                return null;
            }
            // Plain columns and expressions are looked up separately, mirroring the expression
            // flag used in the column map key.
            if (!workArea.GetSelectedToken().Column.IsExpression)
            {
                return GetFilterArea().FindColumn(workArea.GetSelectedToken().Column.Name);
            }
            return GetFilterArea().FindExpression(workArea.GetSelectedToken().Column.Name);
        }

        private void AggregationItem_Click(object sender, RoutedEventArgs e)
        {
            // Aggregation can be changed only for an item that is included in the query.
            if (!IsSelectedItemIncluded())
            {
                return;
            }
            QueryBuilderItem item = GetSelectedItem();
            if (item != null)
            {
                item.Aggregation = (SqlAggregationType)((MenuItem)sender).Tag;
            }
        }

        public override void UpdateCommands()
        {
            base.UpdateCommands();
            // The button and the token submenu are both enabled only while the selected token's
            // item is included.
            WpfUtil.EnableControls(IsSelectedItemIncluded(), aggregationButton, aggregationMenuItem);
        }
    }
}
