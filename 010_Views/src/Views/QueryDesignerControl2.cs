/*
 * Lets a user write SQL against a database connector, browse parameters, tables, views and columns
 * in a tree, run the query asynchronously and view the rows in a grid alongside a message log.
 * SetConnector builds two objects from the connector: a reader used only for schema metadata and a
 * dispatcher used to run and translate queries. It then resets the tree, whose table and column
 * nodes load their children the first time they are expanded. LoadDataAsync sends the editor text
 * and the application parameters through the dispatcher and keeps the result in queryResult; the
 * grid then pulls each cell through GetResultCell, and widths come from, and are saved back to,
 * the query column collection. Most handlers catch exceptions and forward them: schema loading and
 * connector failures go out through ErrorRaised, other failures through MessageRaised, and query
 * failures are written to the log.
 */
namespace Views
{
	using Morph.Controls;
	using Morph.Controls.DataGrid;
	using Morph.CSContracts;
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.DataConnectors.DataReaders;
	using Morph.CSContracts.Parameters;
	using Morph.CSContracts.Queries;
	using Morph.CSContracts.Util;
	using Morph.DataDrivers.Database;
	using Morph.FSContracts;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
	
	/// <summary>
	/// QueryDesignerControl2.xaml 的交互逻辑
	/// </summary>
	internal sealed partial class QueryDesignerControl2 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{
		
		#region 字段
		
		/// <summary>
		/// Result of the last query; it is null before any query and after a cancel or a failed
		/// run. GetResultCell, the column resize handler, GetDataset and GetFilteredQueryColumns
		/// all read it.
		/// </summary>
		private DbDataset queryResult;
		// 只作为数据源结构元数据使用
		private DataReaderBase dataReader;
		/// <summary>
		/// Runs queries and SQL translation. SetConnector creates it together with dataReader, and
		/// both are null when there is no usable connector.
		/// </summary>
		private DataReaderDispatcher dispatcher;
		/// <summary>
		/// Root node for tables and views. It is created once and reused, and only its children are
		/// rebuilt.
		/// </summary>
		private TreeViewItem tablesNode;
		/// <summary>
		/// Width settings keyed by field name, supplied from outside through SetQueryColumns. It
		/// may be null, and then widths are neither restored nor recorded.
		/// </summary>
		private QueryColumnCollection queryColumns;
		/// <summary>
		/// Each entry is a timestamp, an error flag and a message. Row i of logGrid shows entry i,
		/// so the list and the grid's row count must change together.
		/// </summary>
		private List<Tuple<DateTime, bool, string>> outputLog = new List<Tuple<DateTime, bool, string>>();
		/// <summary>
		/// Both brushes are loaded and frozen in LoadBrushes, then handed to the cell formatter for
		/// every result cell.
		/// </summary>
		private Brush foregroundBrush;
		private Brush backgroundBrush;
		
		#endregion

		#region 事件
		
		/// <summary>
		/// Raised through OnContentReady, which the constructor attaches as the change handler for
		/// the children of rootGrid.
		/// </summary>
		public event EventHandler ContentReady;
        /// <summary>
        /// 当开始执行查询时发生
        /// </summary>
        public event EventHandler QueryStarted;
        /// <summary>
        /// 当查询执行结束或取消时发生
        /// </summary>
        public event EventHandler QueryFinished;
        /// <summary>
        /// 当加载数据库对象出错时发生
        /// </summary>
        public event ErrorEventHandler ErrorRaised;
        /// <summary>
        /// 当数据库对象树展开处理完成后发生
        /// </summary>
        public event EventHandler ActionCompleted;
        /// <summary>
        /// 给外界中继日志
        /// </summary>
        public event ErrorEventHandler2 MessageRaised;
		
		#endregion
		
		#region “ctor”实例构造

		/// <summary>
		/// 构造
		/// </summary>
		public QueryDesignerControl2()
        {
            // The whole setup runs in one try block, so a failure part way through leaves the
            // control partly initialised and is reported only through MessageRaised.
            try
            {
                InitializeComponent();
                // The grid holds no data of its own; it asks GetResultCell for the text and
                // colours of each visible cell.
                resultGrid.SetCellProvider(GetResultCell);
                // The grid reports a resize by column index. This maps the index to the field at
                // the same position, which relies on LoadDataAsync adding grid columns in field
                // order. The width is then stored under the field name so a later result with the
                // same field name reuses it.
                resultGrid.SetColumnResizedHandler((int index, int width) =>
                {
                    try
                    {
                        // With no collection there is nowhere to store the width, and with no
                        // result there is no field name to store it under.
                        if (GetQueryColumns() == null) { return; }
                        if (queryResult == null || queryResult.Dataset == null) { return; }
                        Field field = queryResult.Dataset.Fields[index];
                        if (field == null) { return; }
                        GetQueryColumns().AddOrUpdate(field.Name, width);
                    }
                    catch (Exception ex) { ReportError(ex, null); }
                });
                // Brushes are loaded before any cell can be drawn. The parameters root is added
                // here, before SetConnector adds the tables node, so parameters appear above the
                // tables in the tree.
                LoadBrushes();
                SetupLogGrid();
                FillParameters();
                ActionStyles.AttachChangeHandlers(rootGrid.Children, OnContentReady, new string[] { StringTable.Lookup(1419719813) });
            }
            catch (Exception ex) { ReportError(ex, null); }
        }
		#endregion

		#region 属性

		/// <summary>
		/// 【C#】
        /// 获取选择的列集
		/// </summary>
		/// <returns>列集合</returns>
		public QueryColumnCollection GetQueryColumns()
		{
			return queryColumns;
		}

        /// <summary>
		/// 【C#】
        /// 设置选择的列集
		/// </summary>
        /// <param name="columns">列集合</param>
		public void SetQueryColumns(QueryColumnCollection columns)
		{
			queryColumns = columns;
		}

		#endregion

		#region “methods”类方法
		
		/// <summary>
        /// 填充参数
		/// </summary>
		private void FillParameters()
        {
            // The Parameters branch is added only when at least one parameter exists. The tree
            // shows the parameters present when this runs.
            if (AppServices.GetDefault().Parameters.Any())
            {
                TreeViewItem parametersRoot = schemaTree.CreateTreeItem(StringTable.Lookup(1419719456), null, null, false, null);
                schemaTree.Items.Add(parametersRoot);
                foreach (Parameter parameter in AppServices.GetDefault().Parameters)
                {
                    // The Parameter is stored as the node's Tag, and the drag handler uses the Tag
                    // to decide what text to drop.
                    parametersRoot.Items.Add(schemaTree.CreateTreeItem(parameter.Name, null, parameter, false, null));
                }
            }
        }

        /// <summary>
        /// 填充SQL语法的数据集
        /// </summary>
        /// <param name="databaseConnector">数据集公共语法</param>
        public void SetConnector(DbDataConnectorBase databaseConnector)
        {
            // A connector with the same connection settings as the current reader's keeps the
            // existing tree and results untouched. When no reader exists yet, this check is
            // skipped and everything is rebuilt.
            if (dataReader != null && dataReader.Connector.AreConnectionSettingsEqual(databaseConnector)) { return; }
            // Pending work is cancelled before the old dispatcher is disposed.
            if (dispatcher != null && dispatcher.IsAsyncOperationInProgress()) { dispatcher.CancelAll(); }
            dispatcher?.Dispose();
            try
            {
                // A null connector clears both objects. Later expansions and queries then fail
                // with the missing-connection message.
                if (databaseConnector != null)
                {
                    dataReader = DataAccessorsFactory.CreateReader(databaseConnector);
                    dispatcher = new DataReaderDispatcher(databaseConnector);
                }
                else
                {
                    dataReader = null;
                    dispatcher = null;
                }
            }
            catch (Exception ex)
            {
                // A creation failure also leaves both objects null and raises ErrorRaised. The
                // method still goes on to reset the grid and the tree below.
                dataReader = null;
                dispatcher = null;
                ReportException(ex);
            }
            // The old results are cleared in every outcome, because they belong to the previous
            // connection.
            resultGrid.Reset(true, true);
            resultGrid.SetEmptyText(StringTable.Lookup(1419659632));
            // This collapses the tables node and restores its placeholder, so the next expansion
            // reads from the new reader.
            FillTables();
        }

        /// <summary>
        /// 填写数据库表和视图
        /// </summary>
        private void FillTables()
        {
            // The node and its Expanded handler are created only on the first call. Later calls
            // reuse them, so repeated refreshes do not stack handlers.
            if (tablesNode == null)
            {
                // 初始化数据库表节点
                tablesNode = schemaTree.CreateTreeItem(StringTable.Lookup(1419719830), null, null, false, null);
                tablesNode.Expanded += (sender, e) =>
                {
                    try
                    {
                        // Loading happens only while the tree reports the node as empty.
                        // FillTables leaves one blank placeholder child so the node shows an
                        // expander before anything is loaded, and later expansions skip the
                        // database call.
                        if (schemaTree.IsEmptyNode(tablesNode))
                        {
                            tablesNode.Items.Clear();
                            // This exception is thrown inside the try block so that it reaches the
                            // catch below and is reported with the loading prefix.
                            if (dataReader == null) { throw new Exception(StringTable.Lookup(1419719705)); }
                            Mouse.OverrideCursor = Cursors.Wait;
                            // The load runs synchronously on the UI thread and cannot be
                            // cancelled, so the wait cursor is shown until it returns. Items are
                            // sorted by full name.
                            foreach (DbTable item in dataReader.GetFilteredTablesAndViews(CancellationToken.None).OrderBy(i => i.FullName))
                            {
                                TreeViewItem itemNode = schemaTree.CreateTreeItem(item.FullName, null, item, false, null);
                                itemNode.Expanded += TableNode_Expanded;
                                // Every table gets a blank placeholder child so it can be
                                // expanded, and its columns are then loaded lazily by
                                // TableNode_Expanded.
                                itemNode.Items.Add(new TreeViewItem() { Header = string.Empty });
                                tablesNode.Items.Add(itemNode);
                            }
                            Mouse.OverrideCursor = null;
                        }
                        NotifyActionCompleted();
                    }
                    catch (Exception ex)
                    {
                        Mouse.OverrideCursor = null;
                        // The new exception carries a prefixed message and the original's inner
                        // exception, not the original exception itself.
                        ReportException(new Exception(StringTable.Lookup(1419718866) + ex.Message, ex.InnerException));
                    }
                    // Expanded is a bubbling routed event; marking it handled stops it from
                    // reaching parent items.
                    e.Handled = true;
                };
                schemaTree.Items.Add(tablesNode);
            }
            // The node is collapsed and given a fresh placeholder so it reloads on its next
            // expansion.
            tablesNode.Items.Clear();
            tablesNode.IsExpanded = false;
            tablesNode.Items.Add(new TreeViewItem() { Header = string.Empty });
        }

        /// <summary>
        /// 填充数据库表中的列
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件参数</param>
        private void TableNode_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // FillTables stored the DbTable as this node's Tag, and the cast on the next lines
                // relies on it.
                var tableNode = (TreeViewItem)sender;
                if (schemaTree.IsEmptyNode(tableNode))
                {
                    tableNode.Items.Clear();
                    if (dataReader == null) { throw new Exception(StringTable.Lookup(1419719705)); }
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Columns are sorted by name, and each node keeps its DbColumn as its Tag.
                    foreach (DbColumn column in dataReader.GetColumns((DbTable)tableNode.Tag, CancellationToken.None).OrderBy(i => i.Name))
                    {
                        tableNode.Items.Add(schemaTree.CreateTreeItem(column.Name, null, column, false, null));
                    }
                    Mouse.OverrideCursor = null;
                }
                NotifyActionCompleted();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ReportException(new Exception(StringTable.Lookup(1419719841) + ex.Message, ex.InnerException));
            }
            // Without this the event would bubble up to the tables node, and that node's Expanded
            // handler would run again.
            e.Handled = true;
        }

        /// <summary>
        /// 当数据库对象树中的项目双击的时候发生，用于添加到编辑器文本中
        /// </summary>
        /// <param name="sender">周知</param>
        /// <param name="e">周知</param>
        private void SchemaTree_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            try
            {
                var tableNode = (TreeViewItem)e.Object;
                if (tableNode == null) { return; }
                // Only column nodes, whose parent is tagged with a DbTable, insert text.
                // Double-clicking a table, a parameter or a root node does nothing.
                if (tableNode.Parent is TreeViewItem
                    && ((TreeViewItem)tableNode.Parent).Tag is DbTable)
                {
                    // The column name is taken from the Tag's ToString and quoted by the current
                    // dialect.
                    sqlEditor.InsertText(dataReader.SqlDialect.WrapName(tableNode.Tag.ToString()));
                }
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 当表数据库对象树中项目双击并托动后发生，用于添加到编辑器文本中
        /// </summary>
        /// <param name="sender">周知</param>
        /// <param name="e">周知</param>
        private void SchemaTree_ItemDrag(object sender, ObjectEventArgs e)
        {
            try
            {
                // The dragged node is taken from the tree's selection, not from the event
                // arguments.
                var node = (TreeViewItem)schemaTree.SelectedItem;
                // The dropped text depends on the Tag: a parameter as its plain text, a table
                // through the dialect's table-name wrapping, and a column through name wrapping.
                // Untagged root nodes start no drag.
                if (node.Tag is Parameter)
                {
                    DragDrop.DoDragDrop(schemaTree, node.Tag.ToString(), DragDropEffects.Move);
                }
                else if (node.Tag is DbTable)
                {
                    DragDrop.DoDragDrop(schemaTree, dataReader.SqlDialect.WrapDbTableName((DbTable)node.Tag), DragDropEffects.Move);
                }
                else if (node.Tag is DbColumn)
                {
                    DragDrop.DoDragDrop(schemaTree, dataReader.SqlDialect.WrapName(node.Tag.ToString()), DragDropEffects.Move);
                }
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public async void LoadDataAsync()
        {
            try
            {
                // Previous results are cleared before the dispatcher check, so a missing
                // connection still empties the grid.
                resultGrid.Reset(true, true);
                if (dispatcher == null) { throw new Exception(StringTable.Lookup(1419719705)); }
                ParameterCollection p = AppServices.GetDefault().Parameters;
                // The overlay and QueryStarted come before the await. The finally block always
                // undoes them, even when the query fails.
                ShowLoading();
                OnQueryStarted(EventArgs.Empty);
                // The wall-clock time is measured around the whole dispatcher call.
                DateTime startTime = DateTime.Now;
                queryResult = await dispatcher.RunQueryAsync(new Query(GetSqlText()), p);
                // A result counts as a success only if it has a dataset with at least one field. A
                // result with no fields goes down the failure branch and switches to the log tab.
                bool succeeded = queryResult != null && queryResult.Dataset != null && !CollectionUtil.IsListNullOrEmpty(queryResult.Dataset.Fields);
                string message = string.Empty;
                List<int> columnWidthIndexes = new List<int>();
                if (succeeded)
                {
                    double elapsedMilliseconds = (DateTime.Now - startTime).TotalMilliseconds;
                    // The elapsed time is shown in seconds rounded to two decimals; for example,
                    // 1534 ms gives 1.53.
                    message = string.Format(StringTable.Lookup(1419719889), queryResult.Dataset.Length, Math.Round(elapsedMilliseconds / 1000, 2));
                    // Columns are added in field order so grid index i matches Fields[i].
                    // GetResultCell and the resize handler both depend on this.
                    for (int i = 0; i < queryResult.Dataset.Fields.Length; i++)
                    {
                        string name = queryResult.Dataset.Fields[i].Name;
                        DataGridColumn column = new DataGridColumn(name);
                        // A saved width is reused when the collection has an entry with this field
                        // name. Otherwise the index is queued to receive the default width.
                        if (GetQueryColumns() != null && GetQueryColumns().Contains(name))
                        {
                            column.Width = GetQueryColumns()[name].Width;
                        }
                        else
                        {
                            columnWidthIndexes.Add(i);
                        }
                        resultGrid.GetColumns().Add(column);
                    }
                    resultGrid.SetRowCount(queryResult.Dataset.Length);
                }
                else
                {
                    message = StringTable.Lookup(1419719931);
                }
                // Queued columns get a width of 300 after the row count is set. After a failure
                // the list is empty and nothing changes.
                for (int i = 0; i < columnWidthIndexes.Count; i++)
                {
                    resultGrid.SetColumnWidth(columnWidthIndexes[i], 300);
                }
                resultGrid.Refresh(true);
                // Passing !succeeded as the toggle means a success shows the results tab and a
                // failure shows the log tab.
                AppendOutput(message, false, !succeeded);
            }
            catch (Exception ex)
            {
                // Any exception, including the missing-connection one, is logged as an error row
                // and clears the stored result.
                AppendOutput(ex.Message, true, true);
                queryResult = null;
                resultGrid.Reset(true, true);
            }
            finally
            {
                HideLoading();
                OnQueryFinished(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 取消执行
        /// </summary>
        public void CancelQuery()
        {
            try
            {
                if (dispatcher == null) { return; }
                // This cancels only the running query, whereas CancelAllOperations cancels every
                // operation the dispatcher has in progress. Both this method and the finally block
                // of LoadDataAsync raise QueryFinished.
                dispatcher.CancelRunQuery();
                queryResult = null;
                HideLoading();
                resultGrid.Reset(true, true);
                OnQueryFinished(EventArgs.Empty);
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 取消所有查询
        /// </summary>
        public void CancelAllOperations()
        {
            try
            {
                if (dispatcher == null) { return; }
                dispatcher.CancelAll();
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 显示加载状态
        /// </summary>
        private void ShowLoading()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { loadingOverlay });
            // A Z-index of 1 places the overlay above the other children of its panel.
            Panel.SetZIndex(loadingOverlay, 1);
            loadingIndicator.StartAnimation();
        }

        /// <summary>
        /// 隐藏加载状态
        /// </summary>
        private void HideLoading()
        {
            WpfUtil.SetVisibility(false, new UIElement[] { loadingOverlay });
            loadingIndicator.StopAnimation();
        }

        /// <summary>
        /// 清除SQL脚本
        /// </summary>
        public void ResetEditor()
        {
            sqlEditor.ClearText();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void ResetQuery()
        {
            // The editor, result grid and log are cleared, but queryResult is left as it is, so
            // GetDataset still returns the previous result.
            ResetEditor();
            resultGrid.Reset(true, true);
            outputLog.Clear();
            logGrid.Reset(false, true);
        }

        /// <summary>
        /// 转到结果页
        /// </summary>
        public void SelectResultsTab()
        {
            resultTabs.SelectedItem = resultsTab;
        }

        /// <summary>
        /// 获取本次执行的结果数据集
        /// </summary>
        /// <returns>数据集</returns>
        public Dataset GetDataset()
        {
            // Returns null before any query and after a cancel or a failed run.
            return queryResult?.Dataset;
        }

        /// <summary>
        /// 中继子控件的信息
        /// </summary>
        /// <param name="sender">周知</param>
        /// <param name="e">周知</param>
        private void SqlEditor_MessageRaised(object sender, ErrorEventArgs2 e)
        {
            ReportError(e.GetException(), e.GetMessage());
        }

        /// <summary>
        /// 填充单元格内容
        /// </summary>
        /// <param name="column">列号</param>
        /// <param name="row">行号</param>
        /// <returns></returns>
        private Tuple<string, TextAlignment, Brush, Brush> GetResultCell(int column, int row)
        {
            try
            {
                // The grid can ask for cells before any query or after a reset, and these cases
                // get an empty left-aligned cell.
                if (queryResult == null || queryResult.Dataset == null) { return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null); }
                // Date and DateTime columns get their matching display format; every other column
                // type is shown unformatted.
                DbColumnType type = queryResult.Columns[column].Value;
                ColumnFormat format = ColumnFormat.None;
                if (type == DbColumnType.Date) { format = ColumnFormat.Date; }
                else if (type == DbColumnType.DateTime) { format = ColumnFormat.DateTime; }
                return ContractsUtil.GetCellTextAndAlignmentColorWithFormat(queryResult.Dataset, format, column, row, foregroundBrush, backgroundBrush);
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
                return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
            }
        }

        /// <summary>
        /// 校验SQL
        /// </summary>
        /// <returns>是否通过</returns>
        public bool ValidateSql()
        {
            return sqlEditor.Validate(StringTable.Lookup(1419647466), false, null);
        }

        /// <summary>
        /// 获取SQL
        /// </summary>
        /// <returns>SQL</returns>
        public string GetSqlText()
        {
            return sqlEditor.GetText();
        }

        /// <summary>
        /// 设置SQL
        /// </summary>
        /// <param name="sql">SQL</param>
        public void SetSqlText(string sql)
        {
            sqlEditor.SetText(sql);
        }

        /// <summary>
        /// 翻译执行的查询并显示预览
        /// </summary>
        public void ShowGeneratedSql()
        {
            if (dispatcher == null) { return; }
            // The preview uses the same parameters as execution. The dialog's owner is the nearest
            // parent Window.
            TextDisplayDialog.ShowTextDialog(dispatcher.GenerateSql(new Query(GetSqlText()), AppServices.GetDefault().Parameters, true), StringTable.Lookup(1419718926), false, WpfUtil.FindParentByType<Window>(this));
        }

        /// <summary>
        /// 选中结果表格的第一行
        /// </summary>
        public void SelectFirstResultRow()
        {
            resultGrid.SelectRow(0);
        }

        /// <summary>
        /// 重新加载数据库对象树
        /// </summary>
        /// <param name="sender">周知</param>
        /// <param name="e">周知</param>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // This only resets the tables node; the reader is not rebuilt, so the next expansion
            // reloads from the same connection.
            try { FillTables(); }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 获取左侧对象树的宽度
        /// </summary>
        public string GetColumnWidthText()
        {
            // The width is returned as text so it can be stored and later restored through
            // SetColumnWidthText.
            return WindowPlacement.GridLengthToText(leftColumn.Width);
        }

        /// <summary>
        /// 设置左侧对象树的宽度
        /// </summary>
        /// <param name="width">内容</param>
        public void SetColumnWidthText(string width)
        {
            // A null or empty saved value keeps the current width.
            if (!string.IsNullOrEmpty(width)) { leftColumn.Width = WindowPlacement.TextToGridLength(width); }
        }

        /// <summary>
        /// 获取编辑器窗口高度
        /// </summary>
        public string GetRowHeightText()
        {
            return WindowPlacement.GridLengthToText(topRow.Height);
        }

        /// <summary>
        /// 设置编辑器窗口高度
        /// </summary>
        /// <param name="height">内容</param>
        public void SetRowHeightText(string height)
        {
            if (!string.IsNullOrEmpty(height)) { topRow.Height = WindowPlacement.TextToGridLength(height); }
        }

        /// <summary>
        /// 获取选择列
        /// </summary>
        /// <returns>列集合</returns>
        public QueryColumnCollection GetFilteredQueryColumns()
        {
            // The full collection, which may be null, is returned unchanged when there is no
            // result with fields or no saved columns. Otherwise only entries whose names appear in
            // the current result are kept, in the collection's order; for example, saved A, B, C
            // with result fields B, C, D gives B, C.
            if (queryResult == null || queryResult.Dataset == null || !queryResult.Dataset.Fields.Any() || CollectionUtil.IsListNullOrEmpty(GetQueryColumns())) { return GetQueryColumns(); }
            QueryColumnCollection columns = new QueryColumnCollection();
            HashSet<string> names = new HashSet<string>(queryResult.Dataset.FieldNames);
            foreach (QueryColumn item in GetQueryColumns())
            {
                if (names.Contains(item.Name)) { columns.Add(item); }
            }
            return columns;
        }

        /// <summary>
        /// 设置前景色和背景色
        /// </summary>
        private void LoadBrushes()
        {
            // FindResource throws when a key cannot be found. Freezing makes each brush
            // unmodifiable.
            foregroundBrush = (Brush)FindResource(StringTable.Lookup(1419682224));
            foregroundBrush.Freeze();
            backgroundBrush = (Brush)FindResource(StringTable.Lookup(1419682372));
            backgroundBrush.Freeze();
        }

        /// <summary>
        /// 设置数据表格
        /// </summary>
        private void SetupLogGrid()
        {
            // The log has three columns, for the timestamp, the error flag and the message, with
            // widths 120, 50 and 350.
            logGrid.GetColumns().Add(new DataGridColumn(StringTable.Lookup(1419720008), 120));
            logGrid.GetColumns().Add(new DataGridColumn(StringTable.Lookup(1419672330), 50));
            logGrid.GetColumns().Add(new DataGridColumn(StringTable.Lookup(1419690158), 350));
            logGrid.SetCellProvider((column, row) =>
            {
                try
                {
                    string text = string.Empty;
                    // Column 0 shows the timestamp's default text, column 1 one of two labels
                    // chosen by the error flag, and any other column the message. Error rows get
                    // Brushes.Red in the last brush slot.
                    if (column == 0) { text = outputLog[row].Item1.ToString(); }
                    else if (column == 1) { text = outputLog[row].Item2 ? StringTable.Lookup(1419672468) : StringTable.Lookup(1419682729); }
                    else { text = outputLog[row].Item3; }
                    return new Tuple<string, TextAlignment, Brush, Brush>(text, TextAlignment.Left, null, outputLog[row].Item2 ? Brushes.Red : null);
                }
                catch (Exception ex)
                {
                    ReportError(ex, null);
                    return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                }
            });
        }

        /// <summary>
        /// 显示输出
        /// </summary>
        /// <param name="text">输出内容</param>
        /// <param name="error">是否异常</param>
        /// <param name="toggle">是否切换输出页面</param>
        private void AppendOutput(string text, bool error, bool toggle)
        {
            // The tab is switched before the entry is added, so a failure brings the log into
            // view.
            resultTabs.SelectedItem = toggle ? logTab : resultsTab;
            WpfUtil.DoEvents();
            outputLog.Add(new Tuple<DateTime, bool, string>(DateTime.Now, error, text));
            // The row count is updated before scrolling so that the new last row exists when the
            // grid scrolls to it.
            logGrid.SetRowCount(outputLog.Count);
            logGrid.ScrollToRow(logGrid.GetRowCount() - 1);
            logGrid.Refresh(true);
        }

        /// <summary>
        /// 复制选中行
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件参数</param>
        private void CopyLogRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A selected index outside the log makes the list access throw, and the catch
                // below reports it.
                int index = logGrid.GetSelectedRow();
                Tuple<DateTime, bool, string> output = outputLog[index];
                // The timestamp, the flag label and the message are joined with the same separator
                // string.
                ActionStyles.CopyText(output.Item1.ToString() + StringTable.Lookup(1419645050) + (output.Item2 ? StringTable.Lookup(1419672468) : StringTable.Lookup(1419682729)) + StringTable.Lookup(1419645050) + outputLog[index].Item3);
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 清空输出
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件参数</param>
        private void ClearLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list and the grid are cleared together so the row count stays in step with
                // outputLog.
                outputLog.Clear();
                logGrid.Reset(false, true);
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        /// <summary>
        /// 复制结果表格的选中内容
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件参数</param>
        private void ResultGridCopy_Click(object sender, RoutedEventArgs e)
        {
            GridCommands.CopySelection(resultGrid);
        }

        /// <summary>
        /// 尺寸变化时限制对象树宽度和编辑器高度
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件参数</param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The tree may grow only to what is left after the splitter and the minimum width
                // of the right column. For example, a width of 800 with a splitter of 5 and a
                // minimum of 200 gives a maximum of 595, and a wider tree is shrunk to 595.
                double maxWidth = e.NewSize.Width - middleColumn.ActualWidth - rightColumn.MinWidth;
                leftColumn.MaxWidth = maxWidth;
                if (e.NewSize.Width < leftColumn.ActualWidth + middleColumn.ActualWidth + rightColumn.MinWidth)
                {
                    leftColumn.Width = new GridLength(maxWidth);
                }
                // The height limit is clamped at zero so a very short control still gets a valid
                // MaxHeight.
                double maxHeight = Math.Max(0, e.NewSize.Height - middleRow.ActualHeight - bottomRow.MinHeight);
                topRow.MaxHeight = maxHeight;
                if (e.NewSize.Height < topRow.ActualHeight + middleRow.ActualHeight + bottomRow.MinHeight)
                {
                    topRow.Height = new GridLength(maxHeight);
                }
            }
            catch (Exception ex) { ReportError(ex, null); }
        }

        protected void OnContentReady(EventArgs e)
        {
            ContentReady?.Invoke(this, e);
        }

        protected void OnQueryStarted(EventArgs e)
        {
            QueryStarted?.Invoke(this, e);
        }

        protected void OnQueryFinished(EventArgs e)
        {
            QueryFinished?.Invoke(this, e);
        }

        protected void OnErrorRaised(ErrorEventArgs e)
        {
            ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the exception for ErrorRaised, which is used for connector and schema loading
        /// failures.
        /// </summary>
        protected void ReportException(Exception ex)
        {
            OnErrorRaised(new ErrorEventArgs(ex));
        }

        protected void OnActionCompleted(EventArgs e)
        {
            ActionCompleted?.Invoke(this, e);
        }

        protected void NotifyActionCompleted()
        {
            OnActionCompleted(EventArgs.Empty);
        }

        protected void OnMessageRaised(ErrorEventArgs2 e)
        {
            MessageRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Relays an exception, an optional message or both through MessageRaised. Most handlers
        /// use this, and so does the editor relay in SqlEditor_MessageRaised.
        /// </summary>
        protected void ReportError(Exception ex, string message)
        {
            OnMessageRaised(new ErrorEventArgs2(ex, message));
        }

		#endregion
    }
}
