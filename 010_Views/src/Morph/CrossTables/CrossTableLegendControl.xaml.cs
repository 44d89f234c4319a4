/*
 * Shows a cross table's row fields, its selected column and its selected metric as three chip
 * panels, and edits the table through their context menus. Initialize stores the view and calls
 * Refresh, which rebuilds the panels from the table that the view returns. Each load registers the
 * menu items with the shortcut manager and attaches handlers that report, per command name,
 * whether an item is enabled, visible or checked, and that run the command. Edits here change the
 * table's lists and raise LegendChanged with a null payload. Choosing a chip in one panel clears
 * the other two and raises SelectionChanged with that chip's ColumnBinding.
 */
#region --- Using Directives ---

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Util;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

#endregion

namespace Morph.CrossTables
{
	/// <summary>
	/// Interaction logic for CrossTableLegendControl.xaml
	/// </summary>
	internal partial class CrossTableLegendControl
	{
		#region Instance Methodss

		public CrossTableLegendControl()
		{
			// InitializeComponent must run first: the menus are fetched with FindResource, which
			// needs the resources that the XAML defines.
			InitializeComponent();
			InitializeContextMenu();
		}

		#region Public Properties

		/// <summary>
		/// Set only by Initialize. Until then it is null, CrossTableCore returns null and Refresh
		/// does nothing.
		/// </summary>
		public CrossTableView CrossTableCoreControl { get; private set; }
		/// <summary>
		/// Set by the three panel selection handlers and cleared by UnselectAll. It is null when
		/// nothing is selected or the chip's Tag is not a ColumnBinding.
		/// </summary>
		public ColumnBinding SelectedTag { get; private set; }

		/// <summary>
		/// Fetched from the view on every access rather than cached, so it follows whatever table
		/// the view currently holds.
		/// </summary>
		public CrossTableCore CrossTableCore
		{
			get
			{
				return CrossTableCoreControl?.GetCrossTable();
			}
		}

		#region Command Constants

		/// <summary>
		/// Each constant is both the key passed to Register and a case label in the four command
		/// handlers. The values must stay distinct, because the switches match on them.
		/// </summary>
		public const string ColumnsRemoveCommandName = "ColumnsRemove";
		public const string ColumnsRemoveColumnCommandName = "ColumnsRemoveColumn";
		public const string RowsRemoveCommandName = "RowsRemove";

		public const string MetricsAggregationSumCommandName = "MetricsAggregationSum";
		public const string MetricsAggregationCountCommandName = "MetricsAggregationCount";
		public const string MetricsAggregationCountDistinctCommandName = "MetricsAggregationCountDistinct";
		public const string MetricsAggregationMinCommandName = "MetricsAggregationMin";
		public const string MetricsAggregationMaxCommandName = "MetricsAggregationMax";
		public const string MetricsAggregationAnyCommandName = "MetricsAggregationAny";
		public const string MetricsAggregationAvgCommandName = "MetricsAggregationAvg";
		public const string MetricsSortAscCommandName = "MetricsSortAsc";
		public const string MetricsSortDescCommandName = "MetricsSortDesc";
		public const string MetricsGradientCommandName = "MetricsGradient";
		public const string MetricsRemoveCommandName = "MetricsRemove";
		public const string MetricsRemoveColumnCommandName = "MetricsRemoveColumn";

		#endregion

		#region Keyboard Command Handling

		// ******************** Context Menus ********************

		ContextMenu _mnuRows;
		/// <summary>
		/// Filled once by InitializeContextMenu from the control's resources. Refresh passes them
		/// to the chips, and the Insert*Menu methods add items to them.
		/// </summary>
		ContextMenu _mnuColumns;
		ContextMenu _mnuMetrics;

		/// <summary>
		/// Found by name inside the menus. FindLogicalNode returns null for a missing name, which
		/// leaves the field null.
		/// </summary>
		MenuItem _mnuColumnsRemove;
		MenuItem _mnuColumnsRemoveColumn;
		MenuItem _mnuRowsRemove;

		MenuItem _mnuMetricsAggregationSum;
		MenuItem _mnuMetricsAggregationCount;
		MenuItem _mnuMetricsAggregationCountDistinct;
		MenuItem _mnuMetricsAggregationMin;
		MenuItem _mnuMetricsAggregationMax;
		MenuItem _mnuMetricsAggregationAny;
		MenuItem _mnuMetricsAggregationAvg;
		MenuItem _mnuMetricsSortAsc;
		MenuItem _mnuMetricsSortDesc;
		MenuItem _mnuMetricsGradient;
		MenuItem _mnuMetricsRemove;
		MenuItem _mnuMetricsRemoveColumn;

		/// <summary>
		/// Created once. InitializeCommands resets it and re-registers everything on each load.
		/// </summary>
		public ShortcutManager CommandManager = new ShortcutManager();

		bool CanRemoveColumn
		{
			get
			{
				// Needs at least two columns and a non-empty selected name, so the last column
				// can't be removed this way. For example, Columns ["A"] gives false, and ["A","B"]
				// with Column "B" gives true. ClearColumns can still empty the list.
				return CrossTableCore != null &&
					!CollectionUtil.IsListNullOrEmpty(CrossTableCore.Columns) &&
					CrossTableCore.Columns.Count > 1 &&
					!string.IsNullOrEmpty(CrossTableCore.Column);
			}
		}

		bool CanRemoveMetricColumn
		{
			get
			{
				// The same rule for metrics: more than one metric and a non-null selected Metric.
				return CrossTableCore != null &&
				       !CollectionUtil.IsListNullOrEmpty(CrossTableCore.Metrics) &&
				       CrossTableCore.Metrics.Count > 1 &&
				       CrossTableCore.Metric != null;
			}
		}

		void control_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs on every Loaded, paired with control_Unloaded, which calls Clear3 on the
			// manager.
			InitializeCommands();
		}

		void control_Unloaded(object sender, RoutedEventArgs e)
		{
			CommandManager?.Clear3();
		}

		void InitializeCommands()
		{
			// Order matters: register the fifteen items, set the host, attach the four handlers,
			// then call UpdateCommands. The first state query then already has every handler in
			// place.
			CommandManager.Reset();

			// Register commands

			CommandManager.Register(ColumnsRemoveCommandName, _mnuColumnsRemove, null);
			CommandManager.Register(ColumnsRemoveColumnCommandName, _mnuColumnsRemoveColumn, null);
			CommandManager.Register(RowsRemoveCommandName, _mnuRowsRemove, null);
			CommandManager.Register(MetricsAggregationSumCommandName, _mnuMetricsAggregationSum, null);
			CommandManager.Register(MetricsAggregationCountCommandName, _mnuMetricsAggregationCount, null);
			CommandManager.Register(MetricsAggregationCountDistinctCommandName, _mnuMetricsAggregationCountDistinct, null);
			CommandManager.Register(MetricsAggregationMinCommandName, _mnuMetricsAggregationMin, null);
			CommandManager.Register(MetricsAggregationMaxCommandName, _mnuMetricsAggregationMax, null);
			CommandManager.Register(MetricsAggregationAnyCommandName, _mnuMetricsAggregationAny, null);
			CommandManager.Register(MetricsAggregationAvgCommandName, _mnuMetricsAggregationAvg, null);
			CommandManager.Register(MetricsSortAscCommandName, _mnuMetricsSortAsc, null);
			CommandManager.Register(MetricsSortDescCommandName, _mnuMetricsSortDesc, null);
			CommandManager.Register(MetricsGradientCommandName, _mnuMetricsGradient, null);
			CommandManager.Register(MetricsRemoveCommandName, _mnuMetricsRemove, null);
			CommandManager.Register(MetricsRemoveColumnCommandName, _mnuMetricsRemoveColumn, null);

			CommandManager.SetHostElement(this);

			// Wire events

			CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
			CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
			CommandManager.AddLayoutRequestedHandler(commandManager_CommandIsToggled);
			CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

			// Called last, so RequestAll is answered by the handlers attached just above.
			UpdateCommands();
		}

		/// <summary>
		/// Called on load and whenever one of the context menus opens, so item states match the
		/// table at that moment.
		/// </summary>
		public virtual void UpdateCommands()
		{
			CommandManager.RequestAll();
		}

		void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
		{
			// Only the two single-column removal commands depend on the table. Every other command
			// name gets true.
			switch (e.GetMessage())
			{
				case ColumnsRemoveColumnCommandName:
					e.SetIsHandled(CanRemoveColumn);
					break;
				case MetricsRemoveColumnCommandName:
					e.SetIsHandled(CanRemoveMetricColumn);
					break;
				default:
					e.SetIsHandled(true);
					break;
			}
		}

		void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
		{
			// Mirrors the handler above through SetProceed. The single-column removals follow
			// CanRemoveColumn and CanRemoveMetricColumn, and every other name gets true.
			switch (e.GetMessage())
			{
				case ColumnsRemoveColumnCommandName:
					e.SetProceed(CanRemoveColumn);
					break;
				case MetricsRemoveColumnCommandName:
					e.SetProceed(CanRemoveMetricColumn);
					break;
				default:
					e.SetProceed(true);
					break;
			}
		}

		void commandManager_CommandIsToggled(object sender, MessageEventArgs e)
		{
			// An aggregation item gets true only when the current metric uses that aggregation, so
			// a metric set to Avg marks only the Avg item. If the table or the metric is null, the
			// lifted comparison of null with an enum value is false.
			switch (e.GetMessage())
			{
				case MetricsAggregationSumCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.Sum);
					break;
				case MetricsAggregationCountCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.Count);
					break;
				case MetricsAggregationCountDistinctCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.CountDistinct);
					break;
				case MetricsAggregationMinCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.Min);
					break;
				case MetricsAggregationMaxCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.Max);
					break;
				case MetricsAggregationAnyCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.Any);
					break;
				case MetricsAggregationAvgCommandName:
					e.SetHandled(CrossTableCore?.Metric?.Aggregation == PivotAggregation.Avg);
					break;
				case MetricsSortAscCommandName:
					// True only when rows are sorted by this metric's column, with its
					// aggregation, in ascending order. A null SortRows counts as false.
					e.SetHandled((CrossTableCore?.SortRows ?? false) &&
					              CrossTableCore?.RowsSortColumn == CrossTableCore?.Metric?.ColumnName &&
					              CrossTableCore?.RowsSortAggregation == CrossTableCore?.Metric?.Aggregation &&
					              CrossTableCore?.RowsSortOrder == SortOrder.Ascending);
					break;
				case MetricsSortDescCommandName:
					e.SetHandled((CrossTableCore?.SortRows ?? false) &&
					              CrossTableCore?.RowsSortColumn == CrossTableCore?.Metric?.ColumnName &&
					              CrossTableCore?.RowsSortAggregation == CrossTableCore?.Metric?.Aggregation &&
					              CrossTableCore?.RowsSortOrder == SortOrder.Descending);
					break;

				default:
					// The removal and gradient commands have no checked state and report false.
					e.SetHandled(false);
					break;
			}
		}

		/// <summary>
		/// async void so that the gradient case can await the view. Every other case runs
		/// synchronously, and a name that matches no case does nothing.
		/// </summary>
		async void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
		{
			switch (e.GetName())
			{
				case ColumnsRemoveCommandName:
					ClearColumns();
					break;

				case ColumnsRemoveColumnCommandName:
					RemoveColumn();
					break;
				case RowsRemoveCommandName:
					// Removes the selected row chip's field. With no selection, the null tag makes
					// Remove return at once.
					Remove(pnlRows.GetSelectedItem()?.Tag as ColumnBinding);
					break;
				case MetricsAggregationSumCommandName:
					SetMetricAggregation(PivotAggregation.Sum);
					break;
				case MetricsAggregationCountCommandName:
					SetMetricAggregation(PivotAggregation.Count);
					break;
				case MetricsAggregationCountDistinctCommandName:
					SetMetricAggregation(PivotAggregation.CountDistinct);
					break;
				case MetricsAggregationMinCommandName:
					SetMetricAggregation(PivotAggregation.Min);
					break;
				case MetricsAggregationMaxCommandName:
					SetMetricAggregation(PivotAggregation.Max);
					break;
				case MetricsAggregationAnyCommandName:
					SetMetricAggregation(PivotAggregation.Any);
					break;
				case MetricsAggregationAvgCommandName:
					SetMetricAggregation(PivotAggregation.Avg);
					break;
				case MetricsSortAscCommandName:
					SortRowsByMetric(SortOrder.Ascending);
					break;
				case MetricsSortDescCommandName:
					SortRowsByMetric(SortOrder.Descending);
					break;
				case MetricsGradientCommandName:
					// Needs CrossTableCoreControl, which is set by Initialize.
					await CrossTableCoreControl.UpdateGradientAsync();
					break;
				case MetricsRemoveCommandName:
					ClearMetrics();
					break;
				case MetricsRemoveColumnCommandName:
					RemoveMetric();
					break;

			}
		}

		void InitializeContextMenu()
		{
			// These resource keys, and the item names looked up below, must match the XAML.
			_mnuRows = (ContextMenu)FindResource("mnuRows");
			_mnuColumns = (ContextMenu)FindResource("mnuColumns");
			_mnuMetrics = (ContextMenu)FindResource("mnuMetrics");

			_mnuColumnsRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuColumns, "mnuColumnsRemove");
			_mnuColumnsRemoveColumn = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuColumns, "mnuColumnsRemoveColumn");
			_mnuRowsRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuRows, "mnuRowsRemove");
			_mnuMetricsAggregationSum = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationSum");
			_mnuMetricsAggregationCount = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationCount");
			_mnuMetricsAggregationCountDistinct = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationCountDistinct");
			_mnuMetricsAggregationMin = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationMin");
			_mnuMetricsAggregationMax = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationMax");
			_mnuMetricsAggregationAny = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationAny");
			_mnuMetricsAggregationAvg = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsAggregationAvg");
			_mnuMetricsSortAsc = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsSortAsc");
			_mnuMetricsSortDesc = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsSortDesc");
			_mnuMetricsGradient = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsGradient");
			_mnuMetricsRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsRemove");
			_mnuMetricsRemoveColumn = (MenuItem)LogicalTreeHelper.FindLogicalNode(_mnuMetrics, "mnuMetricsRemoveColumn");
		}

		#endregion

		void mnuSeries_Opened(object sender, RoutedEventArgs e)
		{
			// Re-queries every command state before the menu is shown.
			UpdateCommands();
		}
		#endregion

		public void Initialize(CrossTableView ctlCore)
		{
			CrossTableCoreControl = ctlCore;

			// Each panel gets the view as its drop target.
			pnlRows.SetDropTarget(ctlCore);
			pnlColumns.SetDropTarget(ctlCore);
			pnlMetrics.SetDropTarget(ctlCore);

			Refresh();
		}

		public void Refresh()
		{
			// With no table, the panels are left as they were rather than cleared.
			if (CrossTableCore == null)
			{
				return;
			}

			// Each panel is cleared and refilled. The rows panel gets one chip per row, and the
			// other two get a single chip for the current selection.
			pnlRows.ResetItems();

			if (!CollectionUtil.IsListNullOrEmpty(CrossTableCore.Rows))
			{
				foreach (var row in CrossTableCore.Rows)
				{
					// The row's name is used for both text arguments. The ColumnBinding tag has
					// type Row and no aggregation, and Remove later reads it back.
					pnlRows.AddItem(row.Name, row.Name, null, new ColumnBinding(row.Name, ColumnDataType.Row, null), false, _mnuRows, null, null);
				}
			}

			pnlColumns.ResetItems();

			if (!CollectionUtil.IsListNullOrEmpty(CrossTableCore.Columns))
			{
				var columnName = CrossTableCore.Column;
				var missing = IsMissingColumn(columnName);

				// The single column chip holds the whole Columns list and the dataset's field
				// names. Its handler writes the user's choice back into SelectedColumnIndex.
				pnlColumns.AddItem(columnName, columnName, null, new ColumnBinding(columnName, ColumnDataType.Column, null), missing, _mnuColumns, CrossTableCore.Columns, AvailableColumnNames)
					.AddChangedHandler(columnItem_SelectionChanged);
			}

			pnlMetrics.ResetItems();

			if (!CollectionUtil.IsListNullOrEmpty(CrossTableCore.Metrics))
			{
				// The code reads Metric here without a null check and relies on it being set
				// whenever Metrics is non-empty.
				var name = CrossTableCore.Metric.ListDisplayName;
				var columnName = CrossTableCore.Metric.ColumnName;
				var aggregation = CrossTableCore.Metric.Aggregation;
				var missing = IsMissingColumn(columnName);

				// IsMissingMetric is passed so that the chip can flag list entries whose column is
				// absent from the dataset.
				pnlMetrics.AddItem(name, name, null, new ColumnBinding(columnName, ColumnDataType.Metric, aggregation), missing, _mnuMetrics, CrossTableCore.Metrics, IsMissingMetric)
					.AddChangedHandler(metricItem_SelectionChanged);
			}
		}

		#region Missing column detection

		private IEnumerable<string> AvailableColumnNames
		{
			get
			{
				// Null when the view has no metric dataset. IsMissingColumn then returns false, so
				// no chip is flagged.
				IEnumerable<string> availableColumns = null;

				if (CrossTableCoreControl.GetMetricDataset() != null)
				{
					availableColumns = CrossTableCoreControl.GetMetricDataset().FieldNames;
				}

				return availableColumns;
			}
		}

		private bool IsMissingColumn(string columnName)
		{
			// Reads AvailableColumnNames twice, which queries the view's dataset each time. For
			// example, with fields {"Region","Sales"}, "Cost" is missing and "Sales" is not. With
			// no dataset, nothing is missing.
			return AvailableColumnNames != null && !AvailableColumnNames.Contains(columnName);
		}

		private bool IsMissingMetric(object metric)
		{
			// Anything that is not a CrossTableMetric, null included, counts as not missing.
			var metr = metric as CrossTableMetric;
			return metr != null && (AvailableColumnNames != null && !AvailableColumnNames.Contains(metr.ColumnName));
		}

		#endregion

		void columnItem_SelectionChanged(object sender, EventArgs e)
		{
			var legend = (ItemChipControl)sender;

			// The chip's selected index is written back to the table, then Column is read back to
			// re-flag the chip and LegendChanged is raised.
			CrossTableCore.SelectedColumnIndex = legend.GetSelectedIndex();
			var columnName = CrossTableCore.Column;
			legend.IsMissing = IsMissingColumn(columnName);

			OnLegendChanged();
		}

		void metricItem_SelectionChanged(object sender, EventArgs e)
		{
			var legend = (ItemChipControl)sender;

			// The same write-back for the metric chip, using Metric.ColumnName for the missing
			// check.
			CrossTableCore.SelectedMetricIndex = legend.GetSelectedIndex();
			var columnName = CrossTableCore.Metric.ColumnName;
			legend.IsMissing = IsMissingColumn(columnName);

			OnLegendChanged();
		}

		#region Item Selection

		/// <summary>
		/// Raised when the selected legend item is changed
		/// </summary>
		public event ObjectEventHandler<ColumnBinding> SelectionChanged;

		/// <summary>
		/// Raised when the legend content is changed
		/// </summary>
		public event ObjectEventHandler<List<DataGridColumn>> LegendChanged;

		void pnlRows_SelectionChanged(object sender, EventArgs e)
		{
			// The three panels behave as one selection: choosing in one clears the other two.
			// SelectedTag is updated before the event is raised, so handlers can read it.
			pnlColumns.DeselectAll();
			pnlMetrics.DeselectAll();

			SelectedTag = pnlRows.GetSelectedItem()?.Tag as ColumnBinding;

			OnSelectionChanged(new ObjectEventArgs<ColumnBinding>(SelectedTag));
		}

		void pnlRows_LegendChanged(object sender, ObjectEventArgs<List<DataGridColumn>> e)
		{
			// Forwards the panel's event data unchanged, column list included.
			OnLegendChanged(e);
		}

		void pnlColumns_SelectionChanged(object sender, EventArgs e)
		{
			pnlRows.DeselectAll();
			pnlMetrics.DeselectAll();

			SelectedTag = pnlColumns.GetSelectedItem()?.Tag as ColumnBinding;

			OnSelectionChanged(new ObjectEventArgs<ColumnBinding>(SelectedTag));
		}

		void pnlColumns_LegendChanged(object sender, ObjectEventArgs<List<DataGridColumn>> e)
		{
			OnLegendChanged(e);
		}

		void pnlMetrics_SelectionChanged(object sender, EventArgs e)
		{
			pnlRows.DeselectAll();
			pnlColumns.DeselectAll();

			SelectedTag = pnlMetrics.GetSelectedItem()?.Tag as ColumnBinding;

			OnSelectionChanged(new ObjectEventArgs<ColumnBinding>(SelectedTag));
		}

		void pnlMetrics_LegendChanged(object sender, ObjectEventArgs<List<DataGridColumn>> e)
		{
			OnLegendChanged(e);
		}

		/// <summary>
		/// Raises the SelectionChanged event
		/// </summary>
		/// <param name="e">Event data</param>
		protected virtual void OnSelectionChanged(ObjectEventArgs<ColumnBinding> e)
		{
			SelectionChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Raises the LegendChanged event
		/// </summary>
		/// <param name="e">Event data</param>
		protected void OnLegendChanged(ObjectEventArgs<List<DataGridColumn>> e)
		{
			LegendChanged?.Invoke(this, e);
		}

		protected void OnLegendChanged()
		{
			// Edits made by this control raise LegendChanged with a null list. Events that come
			// from a panel carry that panel's columns instead.
			OnLegendChanged(new ObjectEventArgs<List<DataGridColumn>>(null));
		}

		#endregion

		#region Context Menu

		void mnuColumns_Opened(object sender, RoutedEventArgs e)
		{
			UpdateCommands();

			// The header is set after UpdateCommands. It is left empty when the column can't be
			// removed, the same case in which the visibility handler hides the item.
			// ContractsUtil.ColumnName formats the column name.
			_mnuColumnsRemoveColumn.Header = CanRemoveColumn ? "Remove column " + ContractsUtil.ColumnName(CrossTableCore.Column) : string.Empty;
		}

		void mnuMetrics_Opened(object sender, RoutedEventArgs e)
		{
			UpdateCommands();

			// The same header logic for the current metric's column.
			_mnuMetricsRemoveColumn.Header = CanRemoveMetricColumn ? "Remove column " + ContractsUtil.ColumnName(CrossTableCore.Metric.ColumnName) : string.Empty;
		}

		private void RemoveRow(string columnName)
		{
			CrossTableCore.Rows.Remove(columnName);
			OnLegendChanged();
		}

		private void RemoveColumn()
		{
			// Removes the table's currently selected column, not a column named by the caller.
			CrossTableCore.Columns.Remove(CrossTableCore.Column);
			OnLegendChanged();
		}

		private void RemoveMetric()
		{
			CrossTableCore.Metrics.Remove(CrossTableCore.Metric);
			OnLegendChanged();
		}

		void ClearMetrics()
		{
			// Empties the list. A later Refresh then shows no metric chip.
			CrossTableCore.Metrics.Clear();
			OnLegendChanged();
		}

		private void ClearColumns()
		{
			CrossTableCore.Columns.Clear();
			OnLegendChanged();
		}

		public void Remove(ColumnBinding tag)
		{
			if (tag == null)
			{
				return;
			}

			// The tag's type picks the list. Only the Row case uses tag.ColumnName. The Column and
			// Metric cases remove the table's current selection, and any other type is ignored.
			switch (tag.GetDataType())
			{
				case ColumnDataType.Row:
					RemoveRow(tag.ColumnName);
					break;

				case ColumnDataType.Column:
					RemoveColumn();
					break;

				case ColumnDataType.Metric:
					RemoveMetric();
					break;
			}
		}

		public MenuItem InsertRowsMenu(int index, string text, Action<string> handler)
		{
			// The handler gets the panel's column name at click time, not at insert time. The
			// index counts the XAML items too.
			return InsertMenuItem(_mnuRows, index, text, (s, e) =>
			{
				handler?.Invoke(pnlRows.GetColumnName());
			});
		}

		public MenuItem InsertColumnsMenu(int index, string text, Action<string> handler)
		{
			return InsertMenuItem(_mnuColumns, index, text, (s, e) =>
			{
				handler?.Invoke(pnlColumns.GetColumnName());
			});
		}

		public MenuItem InsertMetricsMenu(int index, string text, Action<string> handler)
		{
			return InsertMenuItem(_mnuMetrics, index, text, (s, e) =>
			{
				handler?.Invoke(pnlMetrics.GetColumnName());
			});
		}

		static MenuItem InsertMenuItem(ContextMenu menu, int index, string text, RoutedEventHandler click)
		{
			var item = ControlFactory.CreateMenuItem(text, click, null, null, null);
			// Items.Insert throws if index is greater than the current item count.
			menu.Items.Insert(index, item);
			return item;
		}

		public void InsertRowsMenuSeparator(int index)
		{
			// The same index rules as InsertRowsMenu.
			_mnuRows.Items.Insert(index, new Separator());
		}

		public void InsertColumnsMenuSeparator(int index)
		{
			_mnuColumns.Items.Insert(index, new Separator());
		}

		public void InsertMetricsMenuSeparator(int index)
		{
			_mnuMetrics.Items.Insert(index, new Separator());
		}

		#endregion

		#region Legend Changed

		public string SelectedRowColumnName
		{
			get
			{
				// Read from the panel on each access, so it reflects the current chip selection.
				return pnlRows.GetColumnName();
			}
		}

		public string SelectedColumnName
		{
			get
			{
				return pnlColumns.GetColumnName();
			}
		}

		public string SelectedMetricColumnName
		{
			get
			{
				return pnlMetrics.GetColumnName();
			}
		}

		public void UnselectAll()
		{
			// SelectedTag is cleared directly, and SelectionChanged is not raised here.
			pnlColumns.DeselectAll();
			pnlRows.DeselectAll();
			pnlMetrics.DeselectAll();

			SelectedTag = null;
		}

		/// <summary>
		/// Callback function for testing whether data grid columns can be dropped onto the columns panel
		/// </summary>
		public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToColumnsPanelCallback
		{
			// Stored in the panel. This control keeps no copy of the callback.
			get { return pnlColumns.GetColumnFilter(); }
			set { pnlColumns.SetColumnFilter(value); }
		}


		/// <summary>
		/// Callback function for testing whether data grid columns can be dropped onto the rows panel
		/// </summary>
		public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToRowsPanelCallback
		{
			get { return pnlRows.GetColumnFilter(); }
			set { pnlRows.SetColumnFilter(value); }
		}


		/// <summary>
		/// Callback function for testing whether data grid columns can be dropped onto the metrics panel
		/// </summary>
		public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToMetricsPanelCallback
		{
			get { return pnlMetrics.GetColumnFilter(); }
			set { pnlMetrics.SetColumnFilter(value); }
		}


		/// <summary>
		/// Callback function for dropping data grid columns onto one of the panels
		/// </summary>
		public Action<List<DataGridColumn>> DropDataGridColumnsCallback
		{
			// The setter installs one action on all three panels. The getter reads only the
			// columns panel.
			get { return pnlColumns.GetColumnAction(); }
			set
			{
				pnlColumns.SetColumnAction(value);
				pnlRows.SetColumnAction(value);
				pnlMetrics.SetColumnAction(value);
			}
		}

		void SetMetricAggregation(PivotAggregation aggregation)
		{
			// Does nothing when there is no current metric. The change is made through the view,
			// not by setting the metric's Aggregation directly.
			if (CrossTableCore.Metric != null)
			{
				CrossTableCoreControl.ChangeAggregation(CrossTableCore.Metric, aggregation);
			}
		}

		void SortRowsByMetric(SortOrder sortOrder)
		{
			// Likewise does nothing without a current metric. The view applies the sort for that
			// metric and order.
			if (CrossTableCore.Metric != null)
			{
				CrossTableCoreControl.SortByMetric(CrossTableCore.Metric, sortOrder);
			}
		}

		#endregion
	}

	#endregion
}
