/*
 * Shows a chart's categories and series as two panels of chips, keeps the chip selection in step
 * with the chart's own selection, and turns context-menu commands into edits made through a
 * ChartEditorPanel. Initialize has to run first. It stores the editor panel that ChartControl and
 * ChartCore are read through, subscribes to the chart's change notification, finds the menu items
 * inside the two context-menu resources, and fills both panels. On Loaded, those menu items are
 * registered with the ShortcutManager under their command names, along with four handlers. Three
 * of the handlers answer per command from the current chart state, and one performs the edit.
 * Opening either menu re-queries every command, so its items reflect the current selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Mappers;
using Views;

namespace Morph.Charting
{
	/// <summary>
	/// Interaction logic for ChartLegendControl.xaml
	/// </summary>
	internal partial class ChartLegendControl
	{
		#region Constants

		/// <summary>
		/// Each command name does three jobs: it is the name looked up with
		/// LogicalTreeHelper.FindLogicalNode inside a context-menu resource, it is the key
		/// registered with CommandManager, and it is the case label in the handler switches. All
		/// three uses must stay the same string.
		/// </summary>
		public const string CategoriesSortAscCommandName = "CategoriesSortAsc";
		public const string CategoriesSortDescCommandName = "CategoriesSortDesc";
		public const string CategoriesRemoveCommandName = "CategoriesRemove";
		public const string CategoriesRemoveColumnCommandName = "CategoriesRemoveColumn";

		public const string SeriesTypeLineCommandName = "SeriesTypeLine";
		public const string SeriesTypeBarCommandName = "SeriesTypeBar";
		public const string SeriesTypeDotCommandName = "SeriesTypeDot";
		public const string SeriesTypeDashCommandName = "SeriesTypeDash";
		public const string SeriesAggregationSumCommandName = "SeriesAggregationSum";
		public const string SeriesAggregationCountCommandName = "SeriesAggregationCount";
		public const string SeriesAggregationCountDistinctCommandName = "SeriesAggregationCountDistinct";
		public const string SeriesAggregationAvgCommandName = "SeriesAggregationAvg";
		public const string SeriesSortAscCommandName = "SeriesSortAsc";
		public const string SeriesSortDescCommandName = "SeriesSortDesc";
		public const string SeriesRemoveCommandName = "SeriesRemove";

		/// <summary>
		/// Both keys are passed to FindResource, and the results are always cast to ContextMenu, so
		/// the resources behind them must be ContextMenu instances.
		/// </summary>
		internal static readonly string CategoriesContextMenuResourceKey = ResourceStrings.GetString(548540359);
		internal static readonly string SeriesContextMenuResourceKey = ResourceStrings.GetString(548540403);

		#endregion

		#region Fields

		/// <summary>
		/// This and the menu item fields below are filled by InitializeSeriesContextMenu and
		/// InitializeCategoriesContextMenu. A name not found in the menu leaves its field null.
		/// </summary>
		private ContextMenu _mnuSeries;

		private MenuItem _mnuSeriesTypeLine;
		private MenuItem _mnuSeriesTypeBar;
		private MenuItem _mnuSeriesTypeDot;
		private MenuItem _mnuSeriesTypeDash;
		private MenuItem _mnuSeriesAggregationSum;
		private MenuItem _mnuSeriesAggregationCount;
		private MenuItem _mnuSeriesAggregationCountDistinct;
		private MenuItem _mnuSeriesAggregationAvg;
		private MenuItem _mnuSeriesSortAsc;
		private MenuItem _mnuSeriesSortDesc;
		private MenuItem _mnuSeriesRemove;

		private ContextMenu _mnuCategories;
		private MenuItem _mnuCategoriesSortAsc;
		private MenuItem _mnuCategoriesSortDesc;
		private MenuItem _mnuCategoriesRemove;
		private MenuItem _mnuCategoriesRemoveColumn;

		/// <summary>The associated <see cref="ShortcutManager"/>.</summary>
		public ShortcutManager CommandManager = new ShortcutManager();

		#endregion

		#region Constructors

		public ChartLegendControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Events

		/// <summary>Occurs when the selection is changing.</summary>
		public event CancelObjectEventHandler SelectionChanging;

		/// <summary>Occurs when a series is double clicked.</summary>
		public event ObjectEventHandler<int> SeriesDoubleClick;

		#endregion

		#region Properties

		/// <summary>Gets the <see cref="ChartLegendControl"/>'s <see cref="ChartEditorPanel"/>.</summary>
		public ChartEditorPanel ChartCoreControl { get; private set; }

		/// <summary>
		/// Both shortcuts yield null until Initialize has stored ChartCoreControl.
		/// </summary>
		private ScrollHostControl ChartControl => ChartCoreControl?.GetScrollHost();

		private Morph.CSContracts.Charting.ChartCore ChartCore => ChartCoreControl?.GetChart();

		/// <summary>Gets the selected category column name.</summary>
		public string SelectedCategoryColumnName
		{
			get
			{
				// Returns an empty string, never null, when no chip is selected or the selected
				// tag is not a Category.
				var category = pnlCategories.GetSelectedTag() as Morph.CSContracts.Charting.Category;
				if (category is not null)
				{
					return category.ColumnName;
				}
				return string.Empty;
			}
		}

		/// <summary>Gets the selected series column name.</summary>
		public string SelectedSeriesColumnName
		{
			get
			{
				// Returns an empty string, never null, when no chip is selected or the selected
				// tag is not a Series.
				var series = pnlSeries.GetSelectedTag() as Morph.CSContracts.Charting.Series;
				if (series is not null)
				{
					return series.ColumnName;
				}
				return string.Empty;
			}
		}

		/// <summary>Gets or sets a callback function for determining if data grid columns can be 
		/// dropped on the series panel.
		/// </summary>
		public Func<List<Morph.Controls.DataGrid.DataGridColumn>, bool> CanDropDataGridColumnsToSeriesPanelCallback
		{
			get { return pnlSeries.GetColumnFilter(); }
			set { pnlSeries.SetColumnFilter(value); }
		}

		/// <summary>Gets or sets a callback function for determining if data grid columns can be 
		/// dropped on the categories panel.</summary>
		public Func<List<Morph.Controls.DataGrid.DataGridColumn>, bool> CanDropDataGridColumnsToCategoriesPanelCallback
		{
			get { return pnlCategories.GetColumnFilter(); }
			set { pnlCategories.SetColumnFilter(value); }
		}

		/// <summary>Gets or sets a callback action for data grid columns that are dropped on the categories or series panel.
		/// </summary>
		public Action<List<Morph.Controls.DataGrid.DataGridColumn>> DropDataGridColumnsCallback
		{
			// The getter reads only the categories panel. The setter hands the same action to both
			// panels, so a drop on either one reaches a single callback.
			get { return pnlCategories.GetColumnAction(); }
			set
			{
				pnlCategories.SetColumnAction(value);
				pnlSeries.SetColumnAction(value);
			}
		}

		/// <summary>
		/// Yields null when the editor panel has no dataset. Refresh passes this value on to every
		/// category chip.
		/// </summary>
		private IEnumerable<string> AvailableColumnNames
		{
			get
			{
				IEnumerable<string> availableColumnNames = null;
				if (ChartCoreControl.GetDataset() != null)
				{
					availableColumnNames = ChartCoreControl.GetDataset().FieldNames;
				}
				return availableColumnNames;
			}
		}

		/// <summary>
		/// Null when no series chip is selected. Every series command helper and the series toggle
		/// checks depend on this.
		/// </summary>
		private Series SelectedSeries
		{
			get { return pnlSeries.GetSelectedTag() as Series; }
		}

		#endregion

		#region Event handling

		/// <summary>
		/// Commands are registered on every load, and Unloaded clears them again. This relies on
		/// Initialize having already filled the menu item fields.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			InitializeCommands();
		}

		private void control_Unloaded(object sender, RoutedEventArgs e)
		{
			// The null-conditional call tolerates a cleared field, although the field is
			// initialized inline.
			CommandManager?.Clear3();
		}

		/// <summary>Initializes this <see cref="ChartLegendControl"/>.</summary>
		/// <param name="ctlCore">The <see cref="ChartEditorPanel"/>.</param>
		public void Initialize(ChartEditorPanel ctlCore)
		{
			ChartCoreControl = ctlCore;

			// ChartControl is derived from the ctlCore just stored, so this assignment has to come
			// first. From here on, the chart's change notification drives
			// ctlChart_SelectionChanged.
			ChartControl.AddContentChanged(ctlChart_SelectionChanged);

			// Initialize panels.
			pnlCategories.SetDropTarget(ctlCore);
			pnlSeries.SetDropTarget(ctlCore);

			// Initialize context menu.
			InitializeCategoriesContextMenu();
			// These two lookups fill the menu item fields that InitializeCommands later registers,
			// and Refresh then fills the panels.
			InitializeSeriesContextMenu();

			// Refresh control.
			Refresh();
		}

		/// <summary>Immediately refreshes this <see cref="ChartLegendControl"/>.</summary>
		public void Refresh()
		{
			// The panels are rebuilt from scratch, so calling Refresh repeatedly does not
			// duplicate chips.
			pnlCategories.ResetItems();

			foreach (Morph.CSContracts.Charting.Category category in ChartCore.Categories)
			{
				// Categories without a column name get no chip. They therefore cannot be selected
				// from the legend.
				if (!string.IsNullOrEmpty(category.ColumnName))
				{
					// A category chip carries the category itself as its tag, its column list and
					// the dataset's field names, and a change handler that reports a newly chosen
					// column back to the editor panel.
					pnlCategories.AddItem(category.DisplayName,
						category.DisplayName,
						null,
						category,
						category.IsMissing,
						(ContextMenu)FindResource(CategoriesContextMenuResourceKey),
						category.ColumnNames,
						AvailableColumnNames)
						.AddChangedHandler(categoryItem_SelectionChanged);
				}
			}

			pnlSeries.ResetItems();

			foreach (var series in ChartCore.Series)
			{
				// A series chip gets the series color mapped to a WPF color and the series as its
				// tag. It has no column lists and no change handler.
				pnlSeries.AddItem(series.DisplayName,
					series.ToString(),
					WpfColorMapper.ToWindowsColor(series.Color),
					series,
					series.IsMissing,
					(ContextMenu)FindResource(SeriesContextMenuResourceKey),
					null,
					null);
			}
		}

		/// <summary>Inserts a <see cref="MenuItem"/> into the categories <see cref="ContextMenu"/>.</summary>
		public void InsertCategoriesMenuItem(MenuItem menuItem, int index, bool withSeparator)
		{
			var contextMenu = (ContextMenu)FindResource(CategoriesContextMenuResourceKey);

			// The separator takes the requested slot and the item goes after it. For example,
			// index 2 puts the separator at 2 and the menu item at 3.
			if (withSeparator)
			{
				contextMenu.Items.Insert(index, new Separator());
				index++;
			}

			contextMenu.Items.Insert(index, menuItem);
		}

		/// <summary>Inserts a <see cref="MenuItem"/> into the series <see cref="ContextMenu"/>.</summary>
		public void InsertSeriesMenuItem(MenuItem menuItem, int index, bool withSeparator)
		{
			var contextMenu = (ContextMenu)FindResource(SeriesContextMenuResourceKey);

			if (withSeparator)
			{
				contextMenu.Items.Insert(index, new Separator());
				index++;
			}

			contextMenu.Items.Insert(index, menuItem);
		}

		private void categoryItem_SelectionChanged(object sender, EventArgs e)
		{
			ItemChipControl item = (ItemChipControl)sender;
			// The chip's selected index is handed over unchanged as the category column index.
			ChartCoreControl.SetCategoryColumnIndex(item.GetSelectedIndex());
		}

		private void ctlChart_SelectionChanged(object sender, EventArgs e)
		{
			// The chart's selected item is matched to a chip by tag. Anything other than a
			// Category or a Series clears both panels.
			if (ChartControl.GetSelectedItem() is Category)
			{
				pnlCategories.SelectByTag(ChartControl.GetSelectedItem());
			}
			else if (ChartControl.GetSelectedItem() is Series)
			{
				pnlSeries.SelectByTag(ChartControl.GetSelectedItem());
			}
			else
			{
				pnlCategories.DeselectAll();
				pnlSeries.DeselectAll();
			}
		}

		private void pnlCategories_SelectionChanging(object sender, CancelObjectEventArgs e)
		{
			// Both panels forward the same event arguments, so a subscriber can cancel the pending
			// selection change in either panel.
			OnSelectionChanging(e);
		}

		private void pnlCategories_SelectionChanged(object sender, EventArgs e)
		{
			// The selected chip's tag, or null when nothing is selected, becomes the chart's
			// selection. The other panel is then cleared, so at most one panel shows a selection.
			ChartControl.SetSelectedItem(((FrameworkElement)pnlCategories.GetSelectedItem())?.Tag);
			pnlSeries.DeselectAll();
		}

		private void pnlSeries_SelectionChanging(object sender, CancelObjectEventArgs e)
		{
			OnSelectionChanging(e);
		}

		private void pnlSeries_ItemDoubleClick(object sender, ObjectEventArgs<ItemChipControl> e)
		{
			// The chip tag is cast straight to Series, and its position in ChartCore.Series is
			// what SeriesDoubleClick reports.
			Series series = (Series)e.Object.Tag;
			int index = ChartCore.Series.IndexOf(series);

			OnSeriesDoubleClick(new ObjectEventArgs<int>(index));
		}

		private void pnlSeries_SelectionChanged(object sender, EventArgs e)
		{
			ChartControl.SetSelectedItem(((FrameworkElement)pnlSeries.GetSelectedItem())?.Tag);
			pnlCategories.DeselectAll();
		}

		#endregion

		#region Event handling support

		/// <summary>Raises the <see cref="SelectionChanging"/> event.</summary>
		protected virtual void OnSelectionChanging(CancelObjectEventArgs e)
		{
			SelectionChanging?.Invoke(this, e);
		}

		/// <summary>Raises the <see cref="SeriesDoubleClick"/> event.</summary>
		protected virtual void OnSeriesDoubleClick(ObjectEventArgs<int> e)
		{
			SeriesDoubleClick?.Invoke(this, e);
		}

		#endregion

		#region Private methods

		private void InitializeCommands()
		{
			// Reset runs before registering, so repeated Loaded events start from an empty
			// registry.
			CommandManager.Reset();

			CommandManager.Register(CategoriesSortAscCommandName, _mnuCategoriesSortAsc, null);
			CommandManager.Register(CategoriesSortDescCommandName, _mnuCategoriesSortDesc, null);
			CommandManager.Register(CategoriesRemoveCommandName, _mnuCategoriesRemove, null);
			CommandManager.Register(CategoriesRemoveColumnCommandName, _mnuCategoriesRemoveColumn, null);

			CommandManager.Register(SeriesTypeLineCommandName, _mnuSeriesTypeLine, null);
			CommandManager.Register(SeriesTypeBarCommandName, _mnuSeriesTypeBar, null);
			CommandManager.Register(SeriesTypeDotCommandName, _mnuSeriesTypeDot, null);
			CommandManager.Register(SeriesTypeDashCommandName, _mnuSeriesTypeDash, null);
			CommandManager.Register(SeriesAggregationSumCommandName, _mnuSeriesAggregationSum, null);
			CommandManager.Register(SeriesAggregationCountCommandName, _mnuSeriesAggregationCount, null);
			CommandManager.Register(SeriesAggregationCountDistinctCommandName, _mnuSeriesAggregationCountDistinct, null);
			CommandManager.Register(SeriesAggregationAvgCommandName, _mnuSeriesAggregationAvg, null);
			CommandManager.Register(SeriesSortAscCommandName, _mnuSeriesSortAsc, null);
			CommandManager.Register(SeriesSortDescCommandName, _mnuSeriesSortDesc, null);
			CommandManager.Register(SeriesRemoveCommandName, _mnuSeriesRemove, null);

			// Commands are bound to this control as host, and then the four handlers are attached
			// in turn.
			CommandManager.SetHostElement(this);

			CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
			CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
			CommandManager.AddLayoutRequestedHandler(commandManager_CommandIsToggled);
			CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

			// The first query of all commands happens right after registration, so menu states are
			// current before either menu opens.
			UpdateCommands();
		}

		/// <summary>Immediately refreshes the command states.</summary>
		public virtual void UpdateCommands()
		{
			CommandManager.RequestAll();
		}

		private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
		{
			// The remove-column command is enabled only when the editor panel reports multiple
			// categories, and it is disabled when no panel is set. Every other command is always
			// enabled.
			if (e.GetMessage() == CategoriesRemoveColumnCommandName)
			{
				e.SetIsHandled(ChartCoreControl?.HasMultipleCategories() ?? false);
			}
			else
			{
				e.SetIsHandled(true);
			}
		}

		private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
		{
			// The remove-column command is shown under the same multiple-categories rule. Every
			// other command is always visible.
			if (e.GetMessage() == CategoriesRemoveColumnCommandName)
			{
				e.SetProceed(ChartCoreControl?.HasMultipleCategories() ?? false);
			}
			else
			{
				e.SetProceed(true);
			}
		}

		private void commandManager_CommandIsToggled(object sender, MessageEventArgs e)
		{
			// Lifted comparisons make every case false when ChartCore or SelectedSeries is null.
			// Names without a case are reported as false.
			switch (e.GetMessage())
			{
				case CategoriesSortAscCommandName:
					// The category sort items are checked only for value sorting. For example,
					// sorting by Values in Descending order checks SortDesc and leaves SortAsc
					// unchecked.
					e.SetHandled(ChartCore?.Category.SortType == CategorySortType.Values && ChartCore?.Category.SortOrder == SortOrder.Ascending);
					break;

				case CategoriesSortDescCommandName:
					e.SetHandled(ChartCore?.Category.SortType == CategorySortType.Values && ChartCore?.Category.SortOrder == SortOrder.Descending);
					break;

				case SeriesTypeLineCommandName:
					e.SetHandled(SelectedSeries?.Style == SeriesStyle.Line);
					break;

				case SeriesTypeBarCommandName:
					e.SetHandled(SelectedSeries?.Style == SeriesStyle.Bar);
					break;

				case SeriesTypeDotCommandName:
					e.SetHandled(SelectedSeries?.Style == SeriesStyle.Dot);
					break;

				case SeriesTypeDashCommandName:
					e.SetHandled(SelectedSeries?.Style == SeriesStyle.Dash);
					break;

				case SeriesAggregationSumCommandName:
					e.SetHandled(SelectedSeries?.Aggregation == SeriesAggregation.Sum);
					break;

				case SeriesAggregationCountCommandName:
					e.SetHandled(SelectedSeries?.Aggregation == SeriesAggregation.Count);
					break;

				case SeriesAggregationCountDistinctCommandName:
					e.SetHandled(SelectedSeries?.Aggregation == SeriesAggregation.CountDistinct);
					break;

				case SeriesAggregationAvgCommandName:
					e.SetHandled(SelectedSeries?.Aggregation == SeriesAggregation.Avg);
					break;

				case SeriesSortAscCommandName:
					// A series sort item is checked only when the category is sorted by this very
					// series in the matching order.
					e.SetHandled(ChartCore?.Category.SortSeries == SelectedSeries && ChartCore?.Category.SortOrder == SortOrder.Ascending);
					break;

				case SeriesSortDescCommandName:
					e.SetHandled(ChartCore?.Category.SortSeries == SelectedSeries && ChartCore?.Category.SortOrder == SortOrder.Descending);
					break;

				default:
					e.SetHandled(false);
					break;
			}
		}

		private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
		{
			// Command names without a case fall through and change nothing.
			switch (e.GetName())
			{
				case CategoriesSortAscCommandName:
					ChartCoreControl.SetCategorySortOrder(SortOrder.Ascending);
					break;

				case CategoriesSortDescCommandName:
					ChartCoreControl.SetCategorySortOrder(SortOrder.Descending);
					break;

				case CategoriesRemoveCommandName:
					ChartCoreControl.ResetCategory();
					break;

				case CategoriesRemoveColumnCommandName:
					ChartCoreControl.RemoveActiveCategory();
					break;

				case SeriesTypeLineCommandName:
					SetSeriesStyle(SeriesStyle.Line);
					break;

				case SeriesTypeBarCommandName:
					SetSeriesStyle(SeriesStyle.Bar);
					break;

				case SeriesTypeDotCommandName:
					SetSeriesStyle(SeriesStyle.Dot);
					break;

				case SeriesTypeDashCommandName:
					SetSeriesStyle(SeriesStyle.Dash);
					break;

				case SeriesAggregationSumCommandName:
					SetSeriesAggregation(SeriesAggregation.Sum);
					break;

				case SeriesAggregationCountCommandName:
					SetSeriesAggregation(SeriesAggregation.Count);
					break;

				case SeriesAggregationCountDistinctCommandName:
					SetSeriesAggregation(SeriesAggregation.CountDistinct);
					break;

				case SeriesAggregationAvgCommandName:
					SetSeriesAggregation(SeriesAggregation.Avg);
					break;

				case SeriesSortAscCommandName:
					SortSeries(SortOrder.Ascending);
					break;

				case SeriesSortDescCommandName:
					SortSeries(SortOrder.Descending);
					break;

				case SeriesRemoveCommandName:
					RemoveSeries();
					break;
			}
		}

		#endregion

		#region SeriesContextMenu

		private void InitializeSeriesContextMenu()
		{
			_mnuSeries = (ContextMenu)FindResource(SeriesContextMenuResourceKey);

			// Each lookup searches the menu's logical tree by the command name and casts the
			// result, so a same-named node that is not a MenuItem throws.
			_mnuSeriesTypeLine = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesTypeLineCommandName);
			_mnuSeriesTypeBar = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesTypeBarCommandName);
			_mnuSeriesTypeDot = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesTypeDotCommandName);
			_mnuSeriesTypeDash = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesTypeDashCommandName);
			_mnuSeriesAggregationSum = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesAggregationSumCommandName);
			_mnuSeriesAggregationCount = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesAggregationCountCommandName);
			_mnuSeriesAggregationCountDistinct = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesAggregationCountDistinctCommandName);
			_mnuSeriesAggregationAvg = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesAggregationAvgCommandName);
			_mnuSeriesSortAsc = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesSortAscCommandName);
			_mnuSeriesSortDesc = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesSortDescCommandName);
			_mnuSeriesRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuSeries, SeriesRemoveCommandName);
		}

		private void mnuSeries_Opened(object sender, RoutedEventArgs e)
		{
			// The series menu items are re-queried on each open so their checks follow the
			// currently selected series.
			UpdateCommands();
		}

		/// <summary>
		/// This and the three helpers below do nothing when no series chip is selected.
		/// </summary>
		private void SortSeries(SortOrder sortOrder)
		{
			if (SelectedSeries != null)
			{
				ChartCoreControl.SortCategoryBySeries(SelectedSeries, sortOrder);
			}
		}

		private void SetSeriesStyle(SeriesStyle style)
		{
			if (SelectedSeries != null)
			{
				ChartCoreControl.SetSeriesStyle(SelectedSeries, style);
			}
		}

		private void SetSeriesAggregation(SeriesAggregation aggregation)
		{
			if (SelectedSeries != null)
			{
				ChartCoreControl.SetSeriesAggregation(SelectedSeries, aggregation);
			}
		}

		private void RemoveSeries()
		{
			if (SelectedSeries != null)
			{
				ChartCoreControl.RemoveSeries(SelectedSeries);
			}
		}

		#endregion

		#region CategoriesContextMenu

		private void InitializeCategoriesContextMenu()
		{
			_mnuCategories = (ContextMenu)FindResource(CategoriesContextMenuResourceKey);
			_mnuCategoriesSortAsc = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuCategories, CategoriesSortAscCommandName);
			_mnuCategoriesSortDesc = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuCategories, CategoriesSortDescCommandName);
			_mnuCategoriesRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuCategories, CategoriesRemoveCommandName);
			_mnuCategoriesRemoveColumn = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuCategories, CategoriesRemoveColumnCommandName);
		}

		private void mnuCategories_Opened(object sender, RoutedEventArgs e)
		{
			UpdateCommands();
			// The header is rewritten only when several categories exist. It combines a resource
			// string with the active category's column name. Otherwise the header keeps its last
			// text, and the item is hidden and disabled by the handlers above.
			if (ChartCoreControl.HasMultipleCategories())
			{
				_mnuCategoriesRemoveColumn.Header =
					ResourceStrings.GetString(548539616) + ContractsUtil.ColumnName(ChartCore.Category.ColumnName);
			}
		}

		#endregion
	}
}
