/*
 * Runs SQL statements against a database connector and shows the results, all inside one WPF
 * panel. A tree lists the current parameters, and the tables and views with their columns, which
 * load only when a node is first expanded. SetDataConnector must run first: it builds the reader,
 * which supplies the SQL dialect used to wrap names, and the dispatcher, which handles async
 * metadata loads, query runs, SQL generation and cancellation. RunQuery passes the editor text,
 * the provider's parameters and MetaDataset to the dispatcher, loads the returned dataset into
 * grdQuery, restores saved column widths from QueryColumns and logs the outcome to the messages
 * grid. Column resizes flow back into QueryColumns, and ApplyChanges copies the statement and the
 * widths that still match result fields into a Query. Most failures are reported through the
 * OperationException and ErrorOccurred events instead of being thrown.
 */
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.FSContracts;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;

namespace Morph.Queries
{
    /// <summary>
    /// Interaction logic for QueryPanel.xaml
    /// </summary>
    internal partial class QueryPanel : UserControl
    {
        #region Fields

        /// <summary>
        /// Result of the latest successful RunQuery. It is null before any run, after a failed run
        /// and after StopQuery. GetCellFormat, HandleColumnResized, Dataset and
        /// GetNotOrphanQueryColumns all read it.
        /// </summary>
        DbDataset _dbDataset = null;
        /// <summary>
        /// Built from the current connector together with _dataReaderDispatcher and cleared
        /// together with it. It supplies SqlDialect for name wrapping and acts as the connected
        /// check in the tree expansion handlers.
        /// </summary>
        DataReaderBase _dataReader = null;
        /// <summary>
        /// Does the async table and column loading, query runs, SQL generation and cancellation for
        /// the current connector.
        /// </summary>
        DataReaderDispatcher _dataReaderDispatcher = null;
        /// <summary>
        /// Message log behind grdMessages, holding time, error flag and text; a grid row index is
        /// the index into this list.
        /// </summary>
        readonly List<Tuple<DateTime, bool, string>> _messages = new List<Tuple<DateTime, bool, string>>();
        TreeViewItem _tviTables = null;
        /// <summary>
        /// Set only in the constructor; Close detaches it.
        /// </summary>
        readonly AppControlWatcher _propertyChangedHandler = null;
        /// <summary>
        /// Source of query parameters. Set it through ParametersProvider so that the change handler
        /// moves with it.
        /// </summary>
        ParameterEditorBase _parametersProvider = null;
        /// <summary>
        /// Exists only while the provider has at least one parameter; InitializeParameters creates
        /// and removes it.
        /// </summary>
        TreeViewItem _tviParameters = null;
        #endregion
        #region Properties

        /// <summary>
        /// Columns
        /// </summary>
        public QueryColumnCollection QueryColumns { get; set; } = new QueryColumnCollection();
        #endregion
        #region Constructors

        /// <summary>
        /// Exceptions here go to OnOperationException, but no outside code can have subscribed yet
        /// during construction, so they raise nothing.
        /// </summary>
        public QueryPanel()
        {
            try
            {
                InitializeComponent();

                // Assigning through the property rather than the field hooks parameters_Changed
                // and builds the Parameters node at once.
                ParametersProvider = ModelParameterUpdater.GetInstance();

                //set col formats provider
                grdQuery.SetFormatProvider(GetCellFormat);

                //column resized handler
                grdQuery.SetCellActivatedAction(HandleColumnResized);

                //initialize messages grid
                InitializeMessageGrid();

                //property changed handler
                _propertyChangedHandler = new AppControlWatcher(
                    grid.Children,
                    OnPropertyChanged,
                    new[] {
                        ResourceStrings.ResolveString(548415097),
                    });
                // Attach runs only after the watcher is fully built; Close calls Detach.
                _propertyChangedHandler.Attach();
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Dataset
        /// </summary>
        public MetaDataset MetaDataset { get; set; }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Keeps the right column and the results row at least at their minimum sizes when the
        /// control shrinks. Example: width 800, splitter 5 and colRight.MinWidth 200 give a maximum
        /// of 595 for the objects column; if that column is 650 wide, then 650+5+200=855 exceeds
        /// 800, so it is set to 595.
        /// </summary>
        void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double objects_dimension = e.NewSize.Width - colSplitter.ActualWidth - colRight.MinWidth;
                colObjects.MaxWidth = objects_dimension;
                if (e.NewSize.Width < colObjects.ActualWidth + colSplitter.ActualWidth + colRight.MinWidth)
                {
                    colObjects.Width = new GridLength(objects_dimension);
                }
                // The height limit is clamped at 0, so a very short control yields a zero-height
                // query row rather than a negative value.
                double queryresult_dimension = Math.Max(0, e.NewSize.Height - rowSplitterRight.ActualHeight - rowResults.MinHeight);
                rowQuery.MaxHeight = queryresult_dimension;
                if (e.NewSize.Height < rowQuery.ActualHeight + rowSplitterRight.ActualHeight + rowResults.MinHeight)
                {
                    rowQuery.Height = new GridLength(queryresult_dimension);
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Sets data connector
        /// </summary>
        /// <param name="dataConnector">Data connector</param>
        public void SetDataConnector(DbDataConnectorBase dataConnector)
        {
            // When the connection settings are unchanged, the reader, dispatcher, tree and grid
            // are all kept as they are.
            if (_dataReader != null && _dataReader.Connector.AreConnectionSettingsEqual(dataConnector))
            {
                return;
            }

            // Cancels the pending async work of the dispatcher that is about to be replaced.
            if (_dataReaderDispatcher != null && _dataReaderDispatcher.IsAsyncOperationInProgress())
            {
                _dataReaderDispatcher.CancelAll();
            }

            try
            {
                if (dataConnector != null)
                {
                    _dataReader = DataAccessorsFactory.CreateReader(dataConnector);
                    _dataReaderDispatcher = new DataReaderDispatcher(dataConnector);
                }
                else
                {
                    // A null connector puts the panel into a disconnected state; expanding the
                    // tree then reports "DataReader is null".
                    _dataReader = null;
                    _dataReaderDispatcher = null;
                }
            }
            catch (Exception ex)
            {
                // A construction failure leaves both members null and is reported through
                // ErrorOccurred rather than thrown; the grid and tree are still reset below.
                _dataReader = null;
                _dataReaderDispatcher = null;
                OnErrorOccurred(ex.Message);
            }

            // Every path except the early return clears the previous results and the search text.
            grdQuery.ClearGrid();
            grdQuery.SetSearchText(string.Empty);

            InitializeTreeView();
        }

        /// <summary>
        /// Resets the Tables node to one empty-header placeholder child so that it can be expanded;
        /// the real children load in tviTables_Expanded.
        /// </summary>
        void InitializeTreeView()
        {
            if (_tviTables == null)
            {
                _tviTables = tvwItems.CreateImageItem("Tables", null, null, false, null, false);
                _tviTables.Expanded += tviTables_Expanded;
                tvwItems.Items.Add(_tviTables);
            }
            _tviTables.Items.Clear();
            _tviTables.IsExpanded = false;
            _tviTables.Items.Add(new TreeViewItem { Header = string.Empty });
        }

        /// <summary>
        /// Loads tables and views on the first expand, sorted by FullName. Each table node gets its
        /// own placeholder and expand handler, so its columns also load lazily.
        /// </summary>
        async void tviTables_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tvwItems.HasNoContent(_tviTables))
                {
                    _tviTables.Items.Clear();
                    // Checks the reader but uses the dispatcher; SetDataConnector always sets or
                    // clears the two together.
                    if (_dataReader == null)
                    {
                        OnErrorOccurred("DataReader is null");
                        return;
                    }

                    // The wait cursor is reset both on success and in the catch.
                    Mouse.OverrideCursor = Cursors.Wait;
                    List<DbTable> tables = await _dataReaderDispatcher.GetTablesAndViewsAsync();
                    foreach (DbTable table in tables.OrderBy(b => b.FullName))
                    {
                        TreeViewItem tvi = tvwItems.CreateImageItem(table.FullName, null, table, false, null, false);
                        tvi.Expanded += tviTable_Expanded;
                        tvi.Items.Add(new TreeViewItem { Header = string.Empty });
                        _tviTables.Items.Add(tvi);
                    }
                    Mouse.OverrideCursor = null;
                }
                // Raised even when the node already had content and nothing was loaded.
                OnErrorResolved();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                _tviTables.Items.Clear();
                // On failure the children are replaced by a single error item that carries the
                // exception.
                _tviTables.Items.Add(tvwItems.CreateErrorItem("[failed load tables information]", ex));
            }
            // Expanded is a bubbling routed event, so marking it handled keeps it from reaching
            // handlers on ancestor items.
            e.Handled = true;
        }

        /// <summary>
        /// Same lazy pattern as tviTables_Expanded, applied to one table's columns. The DbTable
        /// comes from the node's Tag, set when the tables were loaded.
        /// </summary>
        async void tviTable_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)sender;
            try
            {
                if (tvwItems.HasNoContent(tvi))
                {
                    tvi.Items.Clear();
                    if (_dataReader == null)
                    {
                        OnErrorOccurred("DataReader is null");
                        return;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;
                    // Tag holds the DbTable set in tviTables_Expanded; sorting by Name happens
                    // client-side.
                    List<DbColumn> columns = await _dataReaderDispatcher.GetColumnsAsync((DbTable)tvi.Tag);
                    foreach (DbColumn column in columns.OrderBy(b => b.Name))
                    {
                        tvi.Items.Add(tvwItems.CreateImageItem(column.Name, null, column, false, null, false));
                    }
                    Mouse.OverrideCursor = null;
                }
                OnErrorResolved();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                tvi.Items.Clear();
                tvi.Items.Add(tvwItems.CreateErrorItem("[failed load columns information]", ex));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Acts only on column nodes, meaning nodes whose parent's Tag is a DbTable. It inserts the
        /// column name wrapped by the current SQL dialect; table and parameter nodes are ignored.
        /// </summary>
        void tvwItems_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            try
            {
                TreeViewItem tvi = (TreeViewItem)e.Object;
                if (tvi == null)
                {
                    return;
                }

                TreeViewItem tviParent = tvi.Parent as TreeViewItem;
                if (tviParent != null && tviParent.Tag is DbTable)
                {
                    txtQuery.InsertText(_dataReader.SqlDialect.WrapName(tvi.Tag.ToString()));
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        /// <summary>
        /// Starts a drag from the selected node rather than from the event object. Parameters drag
        /// their ToString text, tables drag a dialect-wrapped table name, and columns drag a
        /// dialect-wrapped column name.
        /// </summary>
        void tvwItems_ItemBigMouseMove(object sender, ObjectEventArgs e)
        {
            try
            {
                var idto = (TreeViewItem)tvwItems.SelectedItem;
                if (idto.Tag is Morph.CSContracts.Parameters.ParameterBase)
                {
                    DragDrop.DoDragDrop(tvwItems, idto.Tag.ToString(), DragDropEffects.Move);
                }
                else if (idto.Tag is DbTable)
                {
                    DbTable dbt = idto.Tag as DbTable;
                    if (dbt != null)
                    {
                        DragDrop.DoDragDrop(tvwItems, _dataReader.SqlDialect.WrapDbTableName(dbt), DragDropEffects.Move);
                    }
                }
                else if (idto.Tag is DbColumn)
                {
                    DragDrop.DoDragDrop(tvwItems, _dataReader.SqlDialect.WrapName(idto.Tag.ToString()), DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        /// <summary>
        /// Run query
        /// </summary>
        public async void RunQuery()
        {
            // async void: every failure is caught and logged to the messages grid. The finally
            // block hides progress and raises RunQueryCompleted on every path, including a missing
            // dispatcher.
            try
            {
                grdQuery.ClearGrid();
                if (_dataReaderDispatcher == null)
                {
                    // Thrown so that the catch logs it as an error message and switches to the
                    // messages tab.
                    throw new Exception("DataReader is null");
                }

                // Cancels any earlier run that is still in progress before starting a new one.
                _dataReaderDispatcher.CancelRunQuery();

                ShowProgress();
                OnRunQueryStarted(EventArgs.Empty);

                // The measured time covers the await and the grid loading up to the elapsed
                // calculation.
                DateTime started_at = DateTime.Now;
                _dbDataset = await _dataReaderDispatcher.RunQueryAsync(
                    new Query(Statement),
                    _parametersProvider.GetParameters(),
                    MetaDataset);

                // A result counts as okay only if it has a dataset with at least one field; a
                // field-less result is logged as "0 records fetched." and the messages tab is
                // shown.
                bool okay = _dbDataset != null && _dbDataset.Dataset != null && !CollectionUtil.IsListNullOrEmpty(_dbDataset.Dataset.Fields);

                var orphans = new List<int>();
                string msg = string.Empty;
                if (okay)
                {
                    grdQuery.LoadDataset(_dbDataset.Dataset);

                    //adjust cols width
                    for (int i = 0; i < _dbDataset.Dataset.Fields.Length; i++)
                    {
                        string field_name = _dbDataset.Dataset.Fields[i].Name;
                        // Saved widths are matched by field name. Index i of Fields is used as the
                        // grdQuery.Columns index after LoadDataset.
                        if (QueryColumns != null && QueryColumns.Contains(field_name))
                        {
                            //ok, this query column persists in our record of previously run queries
                            grdQuery.Columns[i].Width = QueryColumns[field_name].Width;
                        }
                        else
                        {
                            // Fields with no saved width are collected for a second pass after the
                            // rows are loaded.
                            orphans.Add(i);
                        }
                    }

                    //process data rows
                    grdQuery.RefreshGrid();

                    //adjust cols width again for orphan cols
                    for (int i = 0; i < orphans.Count; i++)
                    {
                        // Each orphan column index is passed to SetCurrentCell with 300, once the
                        // rows are in the grid.
                        grdQuery.SetCurrentCell(orphans[i], 300);
                    }

                    double msecs = (DateTime.Now - started_at).TotalMilliseconds;
                    // Example: 1234 ms gives Math.Round(1.234, 2) = 1.23, so the text reads "N
                    // record(s) fetched in 1.23 second(s)".
                    msg = $"{_dbDataset.Dataset.Length} record(s) fetched in {Math.Round(msecs / 1000, 2)} second(s)";
                }
                else
                {
                    msg = "0 records fetched.";
                }

                // Success keeps the data tab selected, while an empty result switches to the
                // messages tab.
                AddMessage(msg, false, !okay);
            }
            catch (Exception ex)
            {
                // Logged as an error and shown on the messages tab. Clearing _dbDataset makes
                // Dataset null and makes GetCellFormat return NoFormat.
                AddMessage(ex.Message, true, true);

                _dbDataset = null;
                grdQuery.ClearGrid();
            }
            finally
            {
                HideProgress();

                OnRunQueryCompleted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops query
        /// </summary>
        public void StopQuery()
        {
            // Cancels only the running query, not metadata loads, then clears the results and
            // raises RunQueryCompleted itself.
            try
            {
                if (_dataReaderDispatcher == null)
                {
                    return;
                }

                _dataReaderDispatcher.CancelRunQuery();

                _dbDataset = null;

                HideProgress();
                grdQuery.ClearGrid();

                OnRunQueryCompleted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        /// <summary>
        /// Cancels all operations
        /// </summary>
        public void CancelAll()
        {
            try
            {
                // Unlike StopQuery, this cancels every dispatcher operation and leaves the grid
                // untouched.
                _dataReaderDispatcher?.CancelAll();
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        void ShowProgress()
        {
            WpfUtil.SetVisibility(true, bdrProgress);

            //set progress zindex
            Panel.SetZIndex(bdrProgress, 1);

            //run progress
            imgRunProgress.Run();
        }

        void HideProgress()
        {
            WpfUtil.SetVisibility(false, bdrProgress);
            imgRunProgress.Stop();
        }

        /// <summary>
        /// Clears query
        /// </summary>
        public void ClearStatement()
        {
            txtQuery.ClearText();
        }

        /// <summary>
        /// Clears
        /// </summary>
        public void Clear()
        {
            // Clears the editor and result grid and refreshes the messages grid; unlike
            // mnuClearMessages_Click, it leaves _messages intact.
            ClearStatement();
            grdQuery.ClearGrid();

            grdMessages.ApplyOptions(false, true);
        }

        /// <summary>
        /// Closes panel
        /// </summary>
        public void Close()
        {
            // Unhooks from the provider so that parameter changes stop rebuilding this panel's
            // tree.
            if (_parametersProvider != null)
            {
                _parametersProvider.RemoveChangeHandler(parameters_Changed);
            }

            _propertyChangedHandler?.Detach();
        }

        /// <summary>
        /// Switches to data tab
        /// </summary>
        public void SwitchToDataTab()
        {
            tabControl.SelectedItem = tbiData;
        }

        /// <summary>
        /// Dataset
        /// </summary>
        public Dataset Dataset
        {
            get
            {
                // Null until a run succeeds, and again after a failure or StopQuery.
                return _dbDataset?.Dataset;
            }
        }
        #endregion
        #region Event Handlers

        void txtQuery_OperationException(object sender, ExceptionEventArgs2 e)
        {
            OnOperationException(e.GetException(), e.GetDetails());
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Gets the format for column col from that field's MetaColumn; row is ignored. An
        /// out-of-range column is caught, reported and answered with NoFormat.
        /// </summary>
        ColumnFormat GetCellFormat(int col, int row)
        {
            try
            {
                if (_dbDataset?.Dataset == null)
                {
                    return ColumnFormat.NoFormat;
                }

                return _dbDataset.Dataset.Fields[col].MetaColumn.Format;
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
                return ColumnFormat.NoFormat;
            }
        }

        /// <summary>
        /// Records the new width under the field's name, so the next RunQuery restores it and
        /// ApplyChanges persists it.
        /// </summary>
        void HandleColumnResized(int col, int newWidth)
        {
            try
            {
                if (QueryColumns == null || _dbDataset == null || _dbDataset.Dataset == null)
                {
                    return;
                }

                Field field = _dbDataset.Dataset.Fields[col];
                if (field == null)
                {
                    return;
                }

                QueryColumns.AddOrUpdate(field.Name, newWidth);
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        /// <summary>
        /// Validates control
        /// </summary>
        /// <returns>True, if control is ok</returns>
        public bool Validate()
        {
            // Checks the editor text using the "EnterQuery" key.
            return this.txtQuery.ValidateText("EnterQuery", false, null);
        }
        #endregion
        #region Properties

        /// <summary>
        /// Statement
        /// </summary>
        public string Statement { get => txtQuery.Text; set => txtQuery.Text = value; }
        #endregion
        #region Public Methods

        /// <summary>
        /// Views SQL
        /// </summary>
        public void ViewSql()
        {
            // Does nothing without a connector. Otherwise it shows the SQL the dispatcher builds
            // from the same statement, parameters and MetaDataset that RunQuery would use.
            if (_dataReaderDispatcher == null)
            {
                return;
            }

            CopyTextDialog.ShowDialog(
                _dataReaderDispatcher.GenerateSql(new Query(Statement), _parametersProvider.GetParameters(), MetaDataset, true),
                Localizer.Localize("Sql"),
                false,
                Window.GetWindow(this));
        }

        /// <summary>
        /// Fit columns
        /// </summary>
        public void FitColumns()
        {
            // Passes 1000 to the grid's SetCurrentRow.
            grdQuery.SetCurrentRow(1000);
        }

        /// <summary>
        /// Applies changes
        /// </summary>
        public void ApplyChanges(Query query)
        {
            // query must be non-null; only the columns that still match current result fields are
            // written.
            query.Statement = Statement;
            query.Columns = GetNotOrphanQueryColumns();
        }

        void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeTreeView();
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        /// <summary>
        /// Gets or sets objects area width
        /// </summary>
        public string ObjectsAreaWidth
        {
            get
            {
                // Widths are stored as strings through ConfigurationUtil; the setter applies a
                // value only through the callback.
                return ConfigurationUtil.GridLengthToString(colObjects.Width);
            }
            set
            {
                ConfigurationUtil.SetGridLengthFromString(value, (gridLength) =>
                {
                    colObjects.Width = gridLength;
                });
            }
        }

        /// <summary>
        /// Gets or sets query area height
        /// </summary>
        public string QueryAreaHeight
        {
            get
            {
                return ConfigurationUtil.GridLengthToString(rowQuery.Height);
            }
            set
            {
                ConfigurationUtil.SetGridLengthFromString(value, (gridLength) =>
                {
                    rowQuery.Height = gridLength;
                });
            }
        }

        /// <summary>
        /// Gets not orphan query columns
        /// </summary>
        /// <returns>Not orphan query columns</returns>
        public QueryColumnCollection GetNotOrphanQueryColumns()
        {
            // Returns QueryColumns itself, not a copy, when there are no results or nothing is
            // saved.
            if (_dbDataset == null || _dbDataset.Dataset == null || _dbDataset.Dataset.Fields.Length == 0 || CollectionUtil.IsListNullOrEmpty(QueryColumns))
            {
                return QueryColumns;
            }

            // Otherwise keeps saved columns whose Name is a current field, in QueryColumns order.
            // Example: saved A, B, C with fields B, C, D gives B, C.
            QueryColumnCollection res = new QueryColumnCollection();
            HashSet<string> field_names = new HashSet<string>();
            foreach (string fieldName in _dbDataset.Dataset.FieldNames)
            {
                field_names.Add(fieldName);
            }
            HashSet<string> fieldNames = field_names;
            foreach (QueryColumn col in QueryColumns)
            {
                if (fieldNames.Contains(col.Name))
                {
                    res.Add(col);
                }
            }
            return res;
        }

        /// <summary>
        /// Gets or sets parameters provider
        /// </summary>
        public ParameterEditorBase ParametersProvider
        {
            get
            {
                return _parametersProvider;
            }
            set
            {
                // Removes the handler from the old provider before the swap, so it stops
                // triggering rebuilds. Null is accepted and removes the Parameters node.
                if (_parametersProvider != null)
                {
                    _parametersProvider.RemoveChangeHandler(parameters_Changed);
                }

                _parametersProvider = value;

                if (_parametersProvider != null)
                {
                    _parametersProvider.AddChangeHandler(parameters_Changed);
                }

                InitializeParameters();
            }
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Any change to the provider's parameters rebuilds the Parameters node from scratch.
        /// </summary>
        void parameters_Changed(object sender, EventArgs e)
        {
            InitializeParameters();
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// The Parameters node is inserted at index 0, above Tables, and is rebuilt on each call.
        /// It is removed when there is no provider or no parameters.
        /// </summary>
        void InitializeParameters()
        {
            if (_parametersProvider != null && !CollectionUtil.IsListNullOrEmpty(_parametersProvider.GetParameters()))
            {
                if (_tviParameters == null)
                {
                    _tviParameters = tvwItems.CreateImageItem("Parameters", null, null, false, null, false);
                    tvwItems.Items.Insert(0, _tviParameters);
                }
                _tviParameters.Items.Clear();

                foreach (Morph.CSContracts.Parameters.ParameterBase p in _parametersProvider.GetParameters())
                {
                    _tviParameters.Items.Add(tvwItems.CreateImageItem(p.Name, null, p, false, null, false));
                }
            }
            else
            {
                if (_tviParameters != null)
                {
                    tvwItems.Items.Remove(_tviParameters);
                    _tviParameters = null;
                }
            }
        }
        #endregion
        #region Messages

        /// <summary>
        /// Initializes message grid
        /// </summary>
        void InitializeMessageGrid()
        {
            // The three columns match the time, error flag and text items of each _messages tuple.
            this.grdMessages.Columns.Add(new Morph.Controls.DataGrid.DataGridColumn("Message Time", 120));
            this.grdMessages.Columns.Add(new Morph.Controls.DataGrid.DataGridColumn("Is Error?", 50));
            this.grdMessages.Columns.Add(new Morph.Controls.DataGrid.DataGridColumn("Message Text", 350));
            grdMessages.SetCellStyleProvider(GetMessageCellTextAlignmentColor);
        }

        /// <summary>
        /// Switches tab first and lets the dispatcher process pending UI work, then grows the grid
        /// to the list's count and scrolls to the newest row.
        /// </summary>
        void AddMessage(string text, bool isError, bool switchToMessagesTab)
        {
            //show messages tab
            this.tabControl.SelectedItem = (switchToMessagesTab ? this.tbiMessages : this.tbiData);
            DispatcherUtils.DoEvents();

            this._messages.Add(new Tuple<DateTime, bool, string>(DateTime.Now, isError, text));
            this.grdMessages.SetRowCount(this._messages.Count);
            this.grdMessages.ScrollToRow(this.grdMessages.GetRowCount() - 1);

            this.grdMessages.Refresh();
        }

        /// <summary>
        /// Column 0 shows the time, column 1 shows "Yep" or "Nope", and any other column shows the
        /// text. Error rows carry Red as the last brush; other rows carry null.
        /// </summary>
        Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetMessageCellTextAlignmentColor(int col, int row)
        {
            try
            {
                string res = string.Empty;
                if (col == 0)
                {
                    res = this._messages[row].Item1.ToString();
                }
                else if (col == 1)
                {
                    res = this._messages[row].Item2 ? "Yep" : "Nope";
                }
                else
                {
                    res = this._messages[row].Item3;
                }

                return new Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(res, System.Windows.TextAlignment.Left, null, this._messages[row].Item2 ? System.Windows.Media.Brushes.Red : null);
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
                return new Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(string.Empty, System.Windows.TextAlignment.Left, null, null);
            }
        }

        /// <summary>
        /// The index comes from GetHeaderRowCount, and -1 aborts. Otherwise it copies "time |
        /// Yep/Nope | text" to the clipboard.
        /// </summary>
        void CopyMessage()
        {
            try
            {
                var idx = this.grdMessages.GetHeaderRowCount();
                if (idx == -1)
                {
                    return;
                }

                Tuple<DateTime, bool, string> msg = this._messages[idx];
                ClipboardHelper.Copy(msg.Item1.ToString() + " | " + (msg.Item2 ? "Yep" : "Nope") + " | " + this._messages[idx].Item3, this);
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        void grdMessages_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Control must be the only modifier, so Ctrl+Shift+C is not intercepted.
            if (e.Key == System.Windows.Input.Key.C && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
            {
                this.CopyMessage();
                e.Handled = true;
            }
        }

        void mnuCopyMessage_Click(object sender, RoutedEventArgs e)
        {
            this.CopyMessage();
        }

        void mnuClearMessages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empties the list first, then has the grid apply its options.
                this._messages.Clear();
                this.grdMessages.ApplyOptions(false, true);
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Property changed
        /// </summary>
        public event EventHandler PropertyChanged;
        /// <summary>
        /// Raised by the AppControlWatcher created in the constructor.
        /// </summary>
        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Run query started
        /// </summary>
        public event EventHandler RunQueryStarted;
        protected virtual void OnRunQueryStarted(EventArgs e)
        {
            RunQueryStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Run query completed
        /// </summary>
        public event EventHandler RunQueryCompleted;
        protected virtual void OnRunQueryCompleted(EventArgs e)
        {
            RunQueryCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Error occurred
        /// </summary>
        public event StringEventHandler ErrorOccurred;
        protected virtual void OnErrorOccurred(StringEventArgs e)
        {
            ErrorOccurred?.Invoke(this, e);
        }
        /// <summary>
        /// Convenience overload that wraps the text in StringEventArgs.
        /// </summary>
        protected virtual void OnErrorOccurred(string msg)
        {
            OnErrorOccurred(new StringEventArgs(msg));
        }

        /// <summary>
        /// Error resolved
        /// </summary>
        public event EventHandler ErrorResolved;
        protected virtual void OnErrorResolved(EventArgs e)
        {
            ErrorResolved?.Invoke(this, e);
        }
        protected virtual void OnErrorResolved()
        {
            OnErrorResolved(EventArgs.Empty);
        }

        /// <summary>
        /// Operation exception
        /// </summary>
        public event ErrorEventHandler OperationException;
        protected virtual void OnOperationException(ExceptionEventArgs2 e)
        {
            OperationException?.Invoke(this, e);
        }
        /// <summary>
        /// operation is optional detail passed on with the exception.
        /// </summary>
        protected virtual void OnOperationException(Exception ex, string operation = null)
        {
            OnOperationException(new ExceptionEventArgs2(ex, operation));
        }
        #endregion
    }
}
