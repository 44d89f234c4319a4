/*
 * A WPF panel that shows a chart's categories and series in two lists and keeps their selection in
 * step with the bound chart control. Bind must run first: it stores the control, subscribes to its
 * selection changes, prepares both lists and fills them through RefreshLists. Picking an item in
 * one list pushes its tag to the control as the selected object and clears the other list, while
 * the control's own selection changes are mirrored back into the lists. Context-menu handlers act
 * on the selected series or category through the control, and delete requests from either list are
 * passed on as SelectedObjectDeleting.
 */
namespace Editors {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts; using Morph.CSContracts.Actions; using Morph.CSContracts.Charting; using Morph.CSContracts.Util;
    using Tokens = Morph.CSContracts.ResourceTokens;

    /// <summary>Interaction logic for ChartPanel.xaml</summary>
    internal sealed partial class ChartPanel : UserControl {
        /// <summary>
        /// Set only through Bind; until then it is null, so any handler or RefreshLists call before
        /// Bind throws on the GetViewModel() result.
        /// </summary>
        ChartControl chartControl;

        #region Events
        /// <summary>Raised when one of the lists asks to delete the selected object.</summary>
        public event CancelObjectEventHandler SelectedObjectDeleting;
        #endregion
        public ChartPanel() { InitializeComponent(); }

        /// <summary>Gets the chart control this panel is bound to.</summary>
        public ChartControl GetViewModel() { return chartControl; }

        void SetViewModel(ChartControl control) { chartControl = control; }

        #region Public Methods
        /// <summary>
        /// Binds the panel to the given chart control.
        /// </summary>
        public void Bind(ChartControl control) {
            SetViewModel(control);
            // Subscribing here lets selections made elsewhere in the chart control highlight the
            // matching list item.
            GetViewModel().SelectionChanged += PropertyGridSelectionChanged;
            categoryList.InitializeChartHierarchicalBox(control);
            seriesList.InitializeChartHierarchicalBox(control);
            // The lists are filled only after both have been initialized with the control.
            RefreshLists();
        }

        /// <summary>Change the properties we are showing.</summary>
        public void RefreshLists() {
            // BeginUpdate/EndUpdate bracket the additions to each list.
            categoryList.BeginUpdate();
            foreach (Category category in GetChart().Categories) {
                // Categories with a null or empty column name are not listed at all.
                if (!string.IsNullOrEmpty(category.ColumnName)) {
                    IEnumerable<string> availableFields = null;
                    // Field names are offered only when the action's first input is calculated;
                    // otherwise null goes to AddItem.
                    if (((ActionBase)GetViewModel().GetChartModel().Action).IsFirstInputCalculated)
                        availableFields = ((ActionBase)GetViewModel().GetChartModel().Action).FirstInput.Dataset.FieldNames;
                    // The returned item gets a text-changed handler, so editing a category label
                    // triggers a rename in the control.
                    categoryList.AddItem(
                        category.DisplayName,
                        category.DisplayName,
                        null,
                        category,
                        category.IsMissing,
                        (ContextMenu)FindResource("CategoryContextMenu"),
                        category.ColumnNames,
                        availableFields)
                        .AddTextChangedHandler(LabelTextChanged);
                }
            }
            categoryList.EndUpdate();
            seriesList.BeginUpdate();
            // Unlike categories, every series is listed whatever its column name, with its colour
            // and null for both name lists.
            foreach (Series series in GetChart().Series) {
                ((ItemPanelBase)seriesList).AddItem(
                    series.DisplayName,
                    series.ToString(),
                    series.Color,
                    series,
                    series.IsMissing,
                    (ContextMenu)FindResource("SeriesContextMenu"),
                    null,
                    null);
            }
            seriesList.EndUpdate();
        }

        /// <summary>
        /// The sender is the item AddItem returned, and its tag is the Category it was created for.
        /// </summary>
        void LabelTextChanged(object sender, EventArgs e) {
            var item = (SelectableItem)sender;
            GetViewModel().RenameObject(item.GetTag());
        }
        /// <summary>Gets the Chart being edited.</summary>
        public Chart GetChart() { return GetViewModel().GetChartModel(); }
        #endregion
        #region Event Handlers
        /// <summary>
        /// A selected Category or Series is highlighted in its own list; any other object,
        /// including null, clears both lists.
        /// </summary>
        void PropertyGridSelectionChanged(object sender, EventArgs e) {
            if (GetViewModel().GetSelectedObject() is Category)
                categoryList.SetSelectedTag(GetViewModel().GetSelectedObject());
            else if (GetViewModel().GetSelectedObject() is Series) {
                seriesList.SetSelectedTag(GetViewModel().GetSelectedObject());
            } else {
                categoryList.ClearSelection();
                seriesList.ClearSelection();
            }
        }

        void CategoryList_SelectedObjectDeleting(object sender, CancelObjectEventArgs e) {
            RaiseCancelObject(e);
        }

        /// <summary>
        /// An empty category list selection sends null to the control; clearing the series list
        /// keeps at most one list selected.
        /// </summary>
        void List1SelectedIndexChanged(object sender, EventArgs e) {
            GetViewModel().SetSelectedObject(categoryList.GetSelectedItem() != null ? categoryList.GetSelectedItem().Tag : null);
            seriesList.ClearSelection();
        }

        void SeriesList_SelectedObjectDeleting(object sender, CancelObjectEventArgs e) {
            RaiseCancelObject(e);
        }

        /// <summary>
        /// The series list's counterpart of List1SelectedIndexChanged, clearing the category list
        /// instead.
        /// </summary>
        void List2SelectedIndexChanged(object sender, EventArgs e) {
            GetViewModel().SetSelectedObject(seriesList.GetSelectedItem() != null ? seriesList.GetSelectedItem().Tag : null);
            categoryList.ClearSelection();
        }
        /// <summary>
        /// Each style item is checked only if it matches the selected series' style; with no series
        /// selected the check marks are left as they were.
        /// </summary>
        void SeriesContextMenuOpened(object sender, RoutedEventArgs e) {
            var contextMenu = (ContextMenu) sender;
            var series = (Series) seriesList.GetSelectedTag();
            // The cast to object compares the reference itself to null.
            if ((object) series != null) {
                ((MenuItem) LogicalTreeHelper.FindLogicalNode(contextMenu, "SeriesStyleLine")).IsChecked = series.Style == SeriesStyle.Line;
                ((MenuItem) LogicalTreeHelper.FindLogicalNode(contextMenu, "SeriesStyleBar")).IsChecked = series.Style == SeriesStyle.Bar;
                ((MenuItem) LogicalTreeHelper.FindLogicalNode(contextMenu, "SeriesStyleArrow")).IsChecked = series.Style == SeriesStyle.Arrow;
                ((MenuItem) LogicalTreeHelper.FindLogicalNode(contextMenu, "SeriesStyleArea")).IsChecked = series.Style == SeriesStyle.Area;
            }
        }
        /// <summary>
        /// These handlers cast the selected tag to Series, so they expect the series list to hold
        /// the selection.
        /// </summary>
        void Series_Sort_Ascending(object sender, RoutedEventArgs e) {
            GetViewModel().SortSeriesByValue((Series) seriesList.GetSelectedTag(), SortOrder.Ascending);
        }
        void Series_Sort_Descending(object sender, RoutedEventArgs e) {
            GetViewModel().SortSeriesByValue((Series) seriesList.GetSelectedTag(), SortOrder.Descending);
        }
        void Series_Style_Line(object sender, RoutedEventArgs e) {
            GetViewModel().SetSeriesStyle((Series) seriesList.GetSelectedTag(), SeriesStyle.Line);
        }
        void Series_Style_Bar(object sender, RoutedEventArgs e) {
            GetViewModel().SetSeriesStyle((Series) seriesList.GetSelectedTag(), SeriesStyle.Bar);
        }
        void Series_Style_Arrow(object sender, RoutedEventArgs e) {
            GetViewModel().SetSeriesStyle((Series) seriesList.GetSelectedTag(), SeriesStyle.Arrow);
        }
        void Series_Style_Area(object sender, RoutedEventArgs e) {
            GetViewModel().SetSeriesStyle((Series) seriesList.GetSelectedTag(), SeriesStyle.Area);
        }
        void Series_Column_Name(object sender, RoutedEventArgs e) {
            // Needs a selected series, since its ColumnName is read straight from the cast tag.
            ColumnDialogs.ExecuteEditStepCommand(((Series)seriesList.GetSelectedTag()).ColumnName);
        }
        void SeriesSort(object sender, RoutedEventArgs e) {
            // Unlike the other series handlers, this one takes the series from the control's
            // selected object, not from the list.
            GetViewModel().WorkArea.AddSortSeriesByKey((Series)GetViewModel().GetSelectedObject());
        }
        void CategoryContextMenuOpened(object sender, RoutedEventArgs e) {
            var contextMenu = (ContextMenu) sender;
            // The menu item is looked up by the token string as its logical name.
            var usePreviousDefinition = (MenuItem) LogicalTreeHelper.FindLogicalNode(contextMenu, Tokens.UsePreviousDefinition);
            WpfUtil.SetVisibility(GetViewModel().IsCategoryUnknown(), usePreviousDefinition);
            // The header becomes the token, a space and the first category's column name, so
            // Categories must hold at least one entry here.
            if (GetViewModel().IsCategoryUnknown()) usePreviousDefinition.Header = Tokens.UsePreviousDefinition + @" " +
                ContractsUtil.ColumnName(GetViewModel().GetChartModel().Categories[0].ColumnName);
        }
        void CategorySortAscending(object sender, RoutedEventArgs e) {
            GetViewModel().SortCategoriesByKey(SortOrder.Ascending);
        }
        void CategorySortDescending(object sender, RoutedEventArgs e) {
            GetViewModel().SortCategoriesByKey(SortOrder.Descending);
        }
        void CategoryColumnName(object sender, RoutedEventArgs e) {
            // Needs a selected category, since its ColumnName is read straight from the cast tag.
            ColumnDialogs.ExecuteEditStepCommand(((Category)categoryList.GetSelectedTag()).ColumnName);
        }
        void CategoryUsePreviousDefinitionClick(object sender, RoutedEventArgs e) {
            GetViewModel().SetCategoryFromPreviousDefinition();
        }
        void CategoryUseNextDefinitionClick(object sender, RoutedEventArgs e) {
            GetViewModel().SetCategoryFromNextDefinition();
        }
        #endregion
        #region Event Raisers
        /// <summary>
        /// The same args object reaches the subscribers, so whatever they set on it is seen by the
        /// list that raised the original event.
        /// </summary>
        protected void RaiseCancelObject(CancelObjectEventArgs e) {
            if (SelectedObjectDeleting != null) SelectedObjectDeleting(this, e);
        }
        #endregion

    }
}
