/*
 * Lets the user browse a database schema in a tree, write SQL in an editor, run it asynchronously,
 * and view the results and a running log in two grids. SetConnector builds a reader and a
 * dispatcher from a connector. The reader serves synchronous schema lookups and the SQL dialect;
 * the dispatcher runs and cancels queries. The "Tables and Views" node and each table node fill
 * lazily when expanded, using a placeholder child. ExecuteQueryAsync stores its DbDataset in
 * queryResult, which the cell, resize and saved-column methods read; saved column widths flow into
 * new grid columns and back on resize. Exceptions are passed to ErrorRaised or MessageRaised
 * rather than propagated.
 */
namespace Editors
{
	using Morph.FSContracts;
	using Morph.CSContracts;
	using Morph.CSContracts.Queries;
	using Morph.Controls;
	using Morph.CSContracts.Util;
	using Morph.CSContracts.Parameters;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Input;
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Threading;
	using Microsoft.FSharp.Core;
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.DataConnectors.DataReaders;
	using DataGridColumn = Morph.Controls.DataGridColumn;

	internal sealed partial class DataBrowserView : UserControl
	{
		#region Instance Fields
		/// <summary>
		/// Holds the last query result, or null after a failure or cancel. Every reader of this
		/// field checks both it and its Dataset for null.
		/// </summary>
		private DbDataset queryResult;

		/// <summary>
		/// SetConnector assigns the reader and the dispatcher together, so they are either both set
		/// or both null.
		/// </summary>
		private DataReaderBase reader;
		private DataReaderDispatcher dispatcher;

		/// <summary>
		/// Created on the first ResetTablesNode call and kept afterwards; later calls only replace
		/// its children.
		/// </summary>
		private TreeViewItem tablesNode;

		/// <summary>
		/// Each entry is (timestamp, isError, message). A row index in logGrid is an index into
		/// this list, so the two must be cleared and grown together.
		/// </summary>
		private List<Tuple<DateTime, bool, string>> logEntries = new List<Tuple<DateTime, bool, string>>();

		/// <summary>
		/// Column widths keyed by column name, supplied from outside through SetSavedColumns. While
		/// this is null, widths are neither restored nor recorded.
		/// </summary>
		private QueryColumnCollection savedColumns;

		private Brush headerBrush;

		private Brush selectedRowBrush;

		/// <summary>
		/// Freezing makes the resource brushes unmodifiable, so they can be shared by every cell
		/// tuple returned from GetResultCell.
		/// </summary>
		private void LoadBrushes()
		{
			this.headerBrush = (Brush)this.FindResource("TableHeaderBkgBrush");
			this.headerBrush.Freeze();
			this.selectedRowBrush = (Brush)this.FindResource("TableSelectedRowBkgBrush");
			this.selectedRowBrush.Freeze();
		}

		/// <summary>
		/// GetLogCell maps column index 0 to Date, 1 to Result and any other index to Message.
		/// </summary>
		private void InitLogGrid()
		{
			this.logGrid.Columns.Add(new DataGridColumn("Date", 120.0));
			this.logGrid.Columns.Add(new DataGridColumn("Result", 50.0));
			this.logGrid.Columns.Add(new DataGridColumn("Message", 350.0));
			this.logGrid.gud(new Func<int, int, Tuple<string, TextAlignment, Brush, Brush>>(this.GetLogCell));
		}
		#endregion

		#region Constructors
		/// <summary>
		/// InitializeComponent must run first because the later steps use named elements. Any
		/// failure during construction is routed to ErrorRaised.
		/// </summary>
		public DataBrowserView()
		{
			try
			{
				this.InitializeComponent();
				resultGrid.gud(new Func<int, int, Tuple<string, TextAlignment, Brush, Brush>>(this.GetResultCell));
				resultGrid.gud(new Action<int, int>(this.OnResultColumnResized));
				this.LoadBrushes();
				this.InitLogGrid();
				this.LoadParameters();
				
				// Passes the root grid's children, a callback that forwards to OnStateChanged, and
				// a string array to ConversionHelper.cil.
				ConversionHelper.cil(this.rootGrid.Children, delegate(EventArgs e)
				{
					this.OnStateChanged(e);
				}, new string[]
				{
					"l1iI1iI1i1ilI"
				});
			}
			catch (Exception e) { this.ReportException(e); }
		}

		public QueryColumnCollection GetSavedColumns()
		{
			return this.savedColumns;
		}
		#endregion

		#region Methods
		public void SetSavedColumns(QueryColumnCollection e)
		{
			this.savedColumns = e;
		}

		/// <summary>
		/// Stops the tree column and top row from squeezing the content column and bottom row below
		/// their minimums. Example: width 800, splitter 5, content MinWidth 300 gives a tree
		/// MaxWidth of 495. A tree currently 600 wide fails 800 &lt; 905, so it is set to 495. The
		/// height limit is clamped at 0.
		/// </summary>
		private void OnSizeChanged(object e, SizeChangedEventArgs v)
		{
			try
			{
				double num = v.NewSize.Width - this.splitterColumn.ActualWidth - this.contentColumn.MinWidth;
				this.treeColumn.MaxWidth = num;
				bool flag = v.NewSize.Width < this.treeColumn.ActualWidth + this.splitterColumn.ActualWidth + this.contentColumn.MinWidth;
				if (flag)
				{
					this.treeColumn.Width = new GridLength(num);
				}
				num = Math.Max(0, v.NewSize.Height - this.splitterRow.ActualHeight - this.bottomRow.MinHeight);
				this.topRow.MaxHeight = num;
				bool flag2 = v.NewSize.Height < this.topRow.ActualHeight + this.splitterRow.ActualHeight + this.bottomRow.MinHeight;
				if (flag2)
				{
					this.topRow.Height = new GridLength(num);
				}
			}
			catch (Exception ds) { this.ReportException(ds); }
		}

		/// <summary>
		/// Adds a "Parameters" node only when at least one parameter exists. Each child's Tag is
		/// its Parameter, which OnSchemaItemDrag relies on.
		/// </summary>
		private void LoadParameters()
		{
			bool flag = Enumerable.Any<Parameter>(AppActions.iij().Parameters);
			if (flag)
			{
				TreeViewItem treeViewItem = this.schemaTree.gnc("Parameters", null, null, false, null);
				this.schemaTree.Items.Add(treeViewItem);
				foreach (Parameter current in AppActions.iij().Parameters)
				{
					treeViewItem.Items.Add(this.schemaTree.gnc(current.Name, null, current, false, null));
				}
			}
		}

		/// <summary>
		/// When the current reader's connector has equal settings, nothing is rebuilt, so the tree
		/// and results survive. Otherwise, running async work is cancelled before replacement. A
		/// null connector, or a creation failure, leaves both reader and dispatcher null. The grid
		/// and tree are reset in either case.
		/// </summary>
		public void SetConnector(DbDataConnectorBase e)
		{
			bool flag = this.reader != null && this.reader.Connector.AreConnectionSettingsEqual(e);
			if (!flag)
			{
				bool flag2 = this.dispatcher != null && this.dispatcher.IsAsyncOperationInProgress();
				if (flag2)
				{
					this.dispatcher.CancelAll();
				}
				try
				{
					bool flag3 = e != null;
					if (flag3)
					{
						this.reader = DataAccessorsFactory.CreateReader(e);
						this.dispatcher = DataAccessorsFactory.CreateReaderDispatcher(e);
					}
					else
					{
						this.reader = null;
						this.dispatcher = null;
					}
				}
				catch (Exception ex)
				{
					this.reader = null;
					this.dispatcher = null;
					this.ReportException(ex);
				}
				this.resultGrid.gud(true, true);
				this.resultGrid.gue("Load a table or a view");
				this.ResetTablesNode();
			}
		}

		/// <summary>
		/// The empty placeholder child gives the node an expander so that Expanded can fire.
		/// Collapsing the node means the next expansion loads the list afresh.
		/// </summary>
		private void ResetTablesNode()
		{
			bool flag = this.tablesNode == null;
			if (flag)
			{
				this.tablesNode = this.schemaTree.gnc("Tables and Views", null, null, false, null);
				this.tablesNode.Expanded += new RoutedEventHandler(this.OnTablesNodeExpanded);
				this.schemaTree.Items.Add(this.tablesNode);
			}
			this.tablesNode.Items.Clear();
			this.tablesNode.IsExpanded = false;
			this.tablesNode.Items.Add(new TreeViewItem
			{
				Header = string.Empty
			});
		}

		/// <summary>
		/// Loading happens only when schemaTree.gnc accepts the node. The placeholder is then
		/// removed and tables are read synchronously and sorted by FullName; each gets its own
		/// placeholder and expand handler. Errors reset the cursor and go to MessageRaised. Setting
		/// Handled stops the routed Expanded event from bubbling further up the tree.
		/// </summary>
		private void OnTablesNodeExpanded(object e, RoutedEventArgs v)
		{
			try
			{
				bool flag = this.schemaTree.gnc(this.tablesNode);
				if (flag)
				{
					this.tablesNode.Items.Clear();
					bool flag2 = this.reader == null;
					if (flag2)
					{
						throw new Exception("Connector is not initialized");
					}
					Mouse.OverrideCursor = Cursors.Wait;
					foreach (DbTable current in Enumerable.OrderBy<DbTable, string>(this.reader.GetFilteredTablesAndViews(CancellationToken.None), (DbTable o) => o.FullName))
					{
						TreeViewItem treeViewItem = this.schemaTree.gnc(current.FullName, null, current, false, null);
						treeViewItem.Expanded += new RoutedEventHandler(this.OnTableNodeExpanded);
						treeViewItem.Items.Add(new TreeViewItem
						{
							Header = string.Empty
						});
						this.tablesNode.Items.Add(treeViewItem);
					}
					Mouse.OverrideCursor = null;
				}
				this.NotifyUpdated();
			}
			catch (Exception ds)
			{
				Mouse.OverrideCursor = null;
				this.RaiseMessage("Error reading database schema: " + ds.Message);
			}
			v.Handled = true;
		}

		/// <summary>
		/// Same lazy pattern for a single table node. Its Tag is the DbTable assigned in
		/// OnTablesNodeExpanded; columns are sorted by name and tagged with their DbColumn. Handled
		/// must be set here, or the event would bubble to the tables node's handler.
		/// </summary>
		private void OnTableNodeExpanded(object e, RoutedEventArgs v)
		{
			try
			{
				TreeViewItem treeViewItem = (TreeViewItem)e;
				bool flag = this.schemaTree.gnc(treeViewItem);
				if (flag)
				{
					treeViewItem.Items.Clear();
					bool flag2 = this.reader == null;
					if (flag2)
					{
						throw new Exception("Connector is not initialized");
					}
					Mouse.OverrideCursor = Cursors.Wait;
					foreach (DbColumn current in Enumerable.OrderBy<DbColumn, string>(this.reader.GetColumns((DbTable)treeViewItem.Tag, CancellationToken.None), (DbColumn o) => o.Name))
					{
						treeViewItem.Items.Add(this.schemaTree.gnc(current.Name, null, current, false, null));
					}
					Mouse.OverrideCursor = null;
				}
				this.NotifyUpdated();
			}
			catch (Exception ds)
			{
				Mouse.OverrideCursor = null;
				this.RaiseMessage("Error reading database schema: " + ds.Message);
			}
			v.Handled = true;
		}

		/// <summary>
		/// Acts only on items whose parent carries a DbTable, which are column nodes. The column
		/// name is wrapped by the dialect and passed to the editor through fyd.
		/// </summary>
		private void OnSchemaItemDoubleClick(object e, ItemEventArgs v)
		{
			try
			{
				TreeViewItem treeViewItem = (TreeViewItem)v.btl();
				bool flag = treeViewItem == null;
				if (!flag)
				{
					bool flag2 = treeViewItem.Parent is TreeViewItem && ((TreeViewItem)treeViewItem.Parent).Tag is DbTable;
					if (flag2)
					{
						this.sqlEditor.fyd(this.reader.SqlDialect.WrapName(treeViewItem.Tag.ToString()));
					}
				}
			}
			catch (Exception e2) { this.ReportException(e2); }
		}

		/// <summary>
		/// The drag text depends on the Tag. A parameter is dragged as its plain text, a table is
		/// wrapped with WrapDbTableName, and a column with WrapName. Group nodes start no drag.
		/// </summary>
		private void OnSchemaItemDrag(object e, ItemEventArgs v)
		{
			try
			{
				TreeViewItem treeViewItem = (TreeViewItem)this.schemaTree.SelectedItem;
				bool flag = treeViewItem.Tag is Parameter;
				if (flag)
				{
					DragDrop.DoDragDrop(this.schemaTree, treeViewItem.Tag.ToString(), DragDropEffects.Move);
				}
				else
				{
					bool flag2 = treeViewItem.Tag is DbTable;
					if (flag2)
					{
						DragDrop.DoDragDrop(this.schemaTree, this.reader.SqlDialect.WrapDbTableName((DbTable)treeViewItem.Tag), DragDropEffects.Move);
					}
					else
					{
						bool flag3 = treeViewItem.Tag is DbColumn;
						if (flag3)
						{
							DragDrop.DoDragDrop(this.schemaTree, this.reader.SqlDialect.WrapName(treeViewItem.Tag.ToString()), DragDropEffects.Move);
						}
					}
				}
			}
			catch (Exception e2) { this.ReportException(e2); }
		}

		/// <summary>
		/// Being async void, this method catches all its own errors. QueryFinished is raised in
		/// finally, so it fires even when the missing-dispatcher check throws before QueryStarted.
		/// Timing example: 1234 ms gives Math.Round(1.234, 2) = 1.23 seconds. Any result with at
		/// least one field takes the results path, even with 0 rows.
		/// </summary>
		public async void ExecuteQueryAsync()
		{
			try
			{
				this.resultGrid.gud(true, true);
				bool flag2 = this.dispatcher == null;
				if (flag2)
				{
					throw new Exception("Connector is not initialized");
				}
				ParameterCollection parameters = AppActions.iij().Parameters;
				this.ShowLoading();
				this.OnQueryStarted(EventArgs.Empty);
				DateTime now = DateTime.Now;
				this.queryResult = await this.dispatcher.RunQueryAsync(new Morph.CSContracts.Queries.Query(this.GetSqlText()), parameters);
				string detail = string.Empty;
				bool flag3 = this.queryResult != null && this.queryResult.Dataset != null && !CollectionUtil.IsListNullOrEmpty(this.queryResult.Dataset.Fields);
				List<int> list = new List<int>();
				bool flag4 = flag3;
				if (flag4)
				{
					double totalMilliseconds = (DateTime.Now - now).TotalMilliseconds;
					detail = string.Format("{0} row(s) returned in {1} seconds", this.queryResult.Dataset.Length, Math.Round(totalMilliseconds / 1000.0, 2));
					for (int i = 0; i < this.queryResult.Dataset.Fields.Length; i++)
					{
						string name = this.queryResult.Dataset.Fields[i].Name;
						DataGridColumn dataGridColumn = new DataGridColumn(name);
						// Columns with a saved width reuse it; the others are collected and given
						// 300 after all columns are added.
						bool flag5 = this.GetSavedColumns() != null && this.GetSavedColumns().Contains(name);
						if (flag5)
						{
							dataGridColumn.Width = this.GetSavedColumns()[name].Width;
						}
						else
						{
							list.Add(i);
						}
						this.resultGrid.Columns.Add(dataGridColumn);
					}
					this.resultGrid.gug(this.queryResult.Dataset.Length);
				}
				else
				{
					detail = "No rows found";
				}
				for (int i = 0; i < list.Count; i++)
				{
					this.resultGrid.gue(list[i], 300);
				}
				this.resultGrid.gud(true);
				// The log tab is shown only when the result has no fields; otherwise the results
				// tab is shown.
				this.AddLogEntry(detail, false, !flag3);
			}
			catch (Exception ex)
			{
				this.AddLogEntry(ex.Message, true, true);
				this.queryResult = null;
				this.resultGrid.gud(true, true);
			}
			finally
			{
				this.HideLoading();
				this.OnQueryFinished(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clears the result and the overlay and raises QueryFinished right away, without waiting
		/// for the dispatcher.
		/// </summary>
		public void CancelQuery()
		{
			try
			{
				bool flag = this.dispatcher == null;
				if (!flag)
				{
					this.dispatcher.CancelRunQuery();
					this.queryResult = null;
					this.HideLoading();
					this.resultGrid.gud(true, true);
					this.OnQueryFinished(EventArgs.Empty);
				}
			}
			catch (Exception e) { this.ReportException(e); }
		}

		public void CancelAllOperations()
		{
			try
			{
				bool flag = this.dispatcher == null;
				if (!flag)
				{
					this.dispatcher.CancelAll();
				}
			}
			catch (Exception e) { this.ReportException(e); }
		}

		private void ShowLoading()
		{
			WpfUtil.SetVisibility(true, new UIElement[]
			{
				this.loadingOverlay
			});
			// A Z-index of 1 lifts the overlay above siblings that keep the default of 0.
			Panel.SetZIndex(this.loadingOverlay, 1);
			this.loadingIndicator.StartAnimation();
		}

		private void HideLoading()
		{
			WpfUtil.SetVisibility(false, new UIElement[]
			{
				this.loadingOverlay
			});
			this.loadingIndicator.StopAnimation();
		}

		public void ResetSqlEditor()
		{
			this.sqlEditor.jtu();
		}

		public void ResetResults()
		{
			this.ResetSqlEditor();
			this.resultGrid.gud(true, true);
			this.logGrid.gud(false, true);
		}

		public void ShowQueryTab()
		{
			this.resultTabs.SelectedItem = this.resultsTab;
		}

		/// <summary>
		/// Returns null when no query has produced a result.
		/// </summary>
		public Dataset GetDataset()
		{
			bool flag = this.queryResult == null;
			Dataset result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.queryResult.Dataset;
			}
			return result;
		}

		private void OnCopyResultsClick(object e, RoutedEventArgs v)
		{
			try
			{
				this.resultGrid.jzo();
			}
			catch (Exception e2) { this.ReportException(e2); }
		}

		/// <summary>
		/// e is the column index and v the row index. DbDate columns use the DateTime format,
		/// DbTime uses Time, and any other type uses Default. An empty left-aligned cell is
		/// returned when there is no data or an error occurs.
		/// </summary>
		private Tuple<string, TextAlignment, Brush, Brush> GetResultCell(int e, int v)
		{
			try
			{
				bool flag = this.queryResult == null || this.queryResult.Dataset == null;
				Tuple<string, TextAlignment, Brush, Brush> result;
				if (flag)
				{
					result = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
				}
				else
				{
					DbColumnType dbColumnType = this.queryResult.Columns[e].Value;
					ColumnFormat param_DateTime = ColumnFormat.Default;
					bool flag2 = dbColumnType == DbColumnType.DbDate;
					if (flag2)
					{
						param_DateTime = ColumnFormat.DateTime;
					}
					else
					{
						bool flag3 = dbColumnType == DbColumnType.DbTime;
						if (flag3)
						{
							param_DateTime = ColumnFormat.Time;
						}
					}
					result = ConversionHelper.cil(this.queryResult.Dataset, param_DateTime, e, v, this.headerBrush, this.selectedRowBrush);
				}
				return result;
			}
			catch (Exception e2)
			{
				this.ReportException(e2);
			}
			return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
		}

		/// <summary>
		/// e is the column index and v the new width. The width is stored under the field's name so
		/// that later queries returning that column reuse it.
		/// </summary>
		private void OnResultColumnResized(int e, int v)
		{
			try
			{
				bool flag = this.GetSavedColumns() == null || this.queryResult == null || this.queryResult.Dataset == null;
				if (!flag)
				{
					Field field = this.queryResult.Dataset.Fields[e];
					bool flag2 = field == null;
					if (!flag2)
					{
						this.GetSavedColumns().AddOrUpdate(field.Name, v);
					}
				}
			}
			catch (Exception e2) { this.ReportException(e2); }
		}

		public bool TryApplySql()
		{
			return this.sqlEditor.fya(ResourceStrings.ade(-272400444), false, null);
		}

		public string GetSqlText()
		{
			return this.sqlEditor.jtt();
		}

		public void SetSqlText(string e)
		{
			this.sqlEditor.fya(e);
		}

		/// <summary>
		/// Builds SQL from the editor text and the current parameters, then shows it with the
		/// parent Window as owner. Does nothing without a dispatcher.
		/// </summary>
		public void ShowGeneratedSql()
		{
			bool flag = this.dispatcher == null;
			if (!flag)
			{
				FileDialogService.dze(this.dispatcher.GenerateSql(new Morph.CSContracts.Queries.Query(this.GetSqlText()), AppActions.iij().Parameters, true), "Query SQL", true, false, WpfUtil.FindParentByType<Window>(this));
			}
		}

		public void ScrollToFirstRow()
		{
			this.resultGrid.guj(0);
		}

		private void OnRefreshSchemaClick(object e, RoutedEventArgs v)
		{
			try
			{
				this.ResetTablesNode();
			}
			catch (Exception e2) { this.ReportException(e2); }
		}

		/// <summary>
		/// Layout sizes are round-tripped as strings through WindowPlacement.car.
		/// </summary>
		public string GetColumnWidth()
		{
			return WindowPlacement.car(this.treeColumn.Width);
		}

		public void SetColumnWidth(string e)
		{
			// A null or empty value keeps the current width.
			bool flag = !string.IsNullOrEmpty(e);
			if (flag)
			{
				this.treeColumn.Width = WindowPlacement.car(e);
			}
		}

		public string GetRowHeight()
		{
			return WindowPlacement.car(this.topRow.Height);
		}

		public void SetRowHeight(string e)
		{
			bool flag = !string.IsNullOrEmpty(e);
			if (flag)
			{
				this.topRow.Height = WindowPlacement.car(e);
			}
		}

		/// <summary>
		/// Drops saved columns that the current result lacks. Example: saved {Id, Name, Old} with
		/// fields {Id, Name} yields {Id, Name}. Without a result, fields or saved columns,
		/// savedColumns is returned as is, possibly null.
		/// </summary>
		public QueryColumnCollection GetValidSavedColumns()
		{
			bool flag = this.queryResult == null || this.queryResult.Dataset == null || this.queryResult.Dataset.Fields.Length == 0 || CollectionUtil.IsListNullOrEmpty(this.GetSavedColumns());
			QueryColumnCollection result;
			if (flag)
			{
				result = this.GetSavedColumns();
			}
			else
			{
				QueryColumnCollection queryColumnCollection = new QueryColumnCollection();
				HashSet<string> hashSet = new HashSet<string>(this.queryResult.Dataset.FieldNames);
				foreach (QueryColumn current in this.GetSavedColumns())
				{
					bool flag2 = hashSet.Contains(current.Name);
					if (flag2)
					{
						queryColumnCollection.Add(current);
					}
				}
				result = queryColumnCollection;
			}
			return result;
		}

		/// <summary>
		/// Switches tab first; DoEvents lets WPF process pending work before the grid's row count
		/// grows.
		/// </summary>
		private void AddLogEntry(string message, bool isError, bool showLog)
		{
			this.resultTabs.SelectedItem = showLog ? this.logTab : this.resultsTab;
			WpfUtil.DoEvents();
			this.logEntries.Add(new Tuple<DateTime, bool, string>(DateTime.Now, isError, message));
			this.logGrid.gug(this.logEntries.Count);
			this.logGrid.gue(this.logGrid.jzg());
			this.logGrid.gud(true);
		}

		/// <summary>
		/// e is the column index and v the row index. An error entry is shown in red across all
		/// three columns.
		/// </summary>
		private Tuple<string, TextAlignment, Brush, Brush> GetLogCell(int e, int v)
		{
			try
			{
				string text = string.Empty;
				if (e == 0)
				{
					text = this.logEntries[v].Item1.ToString();
				}
				else if (e == 1)
				{
					text = this.logEntries[v].Item2 ? "ERROR" : "OK";
				}
				else
				{
					text = this.logEntries[v].Item3;
				}
				return new Tuple<string, TextAlignment, Brush, Brush>(text, TextAlignment.Left, null, this.logEntries[v].Item2 ? Brushes.Red : null);
			}
			catch (Exception e2)
			{
				this.ReportException(e2);
			}
			return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
		}

		/// <summary>
		/// Copies the selected entry as "timestamp  -  OK  -  message", or ERROR in place of OK.
		/// </summary>
		private void OnCopyLogEntryClick(object e, RoutedEventArgs v)
		{
			try
			{
				int num = this.logGrid.jzq();
				Tuple<DateTime, bool, string> tuple = this.logEntries[num];
				ConversionHelper.iyq(string.Concat(new object[]
				{
					tuple.Item1,
					"  -  ",
					tuple.Item2 ? "ERROR" : "OK",
					"  -  ",
					this.logEntries[num].Item3
				}));
			}
			catch (Exception e2) { this.ReportException(e2); }
		}

		/// <summary>
		/// Clears the list and the grid together so row indices stay aligned with logEntries.
		/// </summary>
		private void OnClearLogClick(object e, RoutedEventArgs v)
		{
			try
			{
				this.logEntries.Clear();
				this.logGrid.gud(false, true);
			}
			catch (Exception e2) { this.ReportException(e2); }
		}
		#endregion
		#region Custom Events
		/// <summary>
		/// Raised through the callback registered in the constructor.
		/// </summary>
		public event EventHandler StateChanged;

		public event EventHandler QueryStarted;

		public event EventHandler QueryFinished;

		/// <summary>
		/// Carries schema-loading errors as text.
		/// </summary>
		public event SearchChangedHandler MessageRaised;

		public event EventHandler Updated;

		/// <summary>
		/// Carries exceptions caught in handlers and public methods.
		/// </summary>
		public event ErrorHandler<Exception> ErrorRaised;

		protected void OnStateChanged(EventArgs e)
		{
			if (this.StateChanged != null) this.StateChanged(this, e);
		}

		protected void OnQueryStarted(EventArgs e)
		{
			if (this.QueryStarted != null) this.QueryStarted(this, e);
		}

		protected void OnQueryFinished(EventArgs e)
		{
			if (this.QueryFinished != null) this.QueryFinished(this, e);
		}

		protected void OnMessageRaised(FormatChangedEventArgs e)
		{
			if (this.MessageRaised != null) this.MessageRaised(this, e);
		}

		protected void RaiseMessage(string e)
		{
			this.OnMessageRaised(new FormatChangedEventArgs(e));
		}

		protected void OnUpdated(EventArgs e)
		{
			if (this.Updated != null) this.Updated(this, e);
		}

		protected void NotifyUpdated()
		{
			this.OnUpdated(EventArgs.Empty);
		}

		protected void OnErrorRaised(ErrorEventArgs<Exception> e)
		{
			if (this.ErrorRaised != null) this.ErrorRaised(this, e);
		}

		/// <summary>
		/// Common sink for caught exceptions; if nobody subscribes to ErrorRaised, the exception is
		/// silently dropped.
		/// </summary>
		protected void ReportException(Exception e)
		{
			this.OnErrorRaised(new ErrorEventArgs<Exception>(e));
		}
		#endregion
	}
}
