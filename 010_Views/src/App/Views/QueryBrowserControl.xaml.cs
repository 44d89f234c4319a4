/*
 * Hosts a SQL query browser with a tree of parameters, tables or views and their columns, an SQL
 * editor, a result grid and a log grid. SetConnector builds a reader, which fills the tree lazily
 * as nodes expand, and a dispatcher, which runs the editor's statement asynchronously and keeps
 * the result in dbDataset. Column widths flow both ways through queryColumns: stored widths are
 * applied to matching result fields, and width changes reported by the grid are written back. A
 * ParameterProvider supplies query parameters, and its change notifications rebuild the parameters
 * node. Failures are reported through the ExceptionRaised and ErrorRaised events or as log rows,
 * not thrown to callers.
 */
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;
using Morph.Queries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using S = Morph.CSContracts.Strings.Strings;

namespace App.Views
{
  // <summary>
  // Select query control used in the database connector UI.
  // </summary>
  internal sealed partial class QueryBrowserControl : UserControl
  {
    #region Private members

    /// <summary>
    /// Query columns to use.
    /// </summary>
    private QueryColumnCollection queryColumns = new QueryColumnCollection();

    /// <summary>
    /// Meta dataset if meta data is attached. Otherwise null.
    /// </summary>
    private MetaDataset metaDataset;

    /// <summary>
    /// Database reader to use.
    /// </summary>
    private DataReaderBase reader;

    /// <summary>
    /// Database data reader dispatcher to use.
    /// </summary>
    private DataReaderDispatcher dispatcher;

    /// <summary>
    /// Database dataset to use.
    /// </summary>
    private DbDataset dbDataset;

    /// <summary>
    /// Tree view item that represent tables and views root item.
    /// </summary>
    private TreeViewItem tablesRootItem;

    /// <summary>
    /// Tree view item that represent parameters root item.
    /// </summary>
    private TreeViewItem parametersRootItem;

    /// <summary>
    /// Attached parameter source.
    /// </summary>
    private ParameterProvider parameterProvider;

    /// <summary>
    /// Log items: time, error flag and message.
    /// </summary>
    private List<Tuple<DateTime, bool, string>> logItems = new List<Tuple<DateTime, bool, string>>();

    #endregion Private members

    // <summary>
    // Create new instance.
    // </summary>
    public QueryBrowserControl()
      : base()
    {
      // Any failure during setup is routed to OnExceptionRaised instead of escaping the
      // constructor.
      try
      {
        InitializeComponent();

        // Attaching the provider builds the parameters node in treeView, so this must come after
        // InitializeComponent has created the tree.
        this.SetParameterSource(ConnectorParameterProvider.Create());

        // Each column's display format comes from the database type of column i in the latest
        // result; String is used when there is no result or the lookup fails.
        this.resultGrid.SetColumnFormatProvider(
          (int i, int j) =>
          {
            try
            {
              if (this.dbDataset == null || this.dbDataset.Dataset == null)
              {
                return ColumnFormat.String;
              }

              return QueryBuilderItem.GetColumnFormatByDbColumnType(this.dbDataset.Columns[i].Value);
            }
            catch (Exception e)
            {
              this.OnExceptionRaised(e, null);
              return ColumnFormat.String;
            }
          });

        // Width changes in the result grid are recorded into queryColumns by RunCellFormating.
        this.resultGrid.SetColumnWidthChangedHandler(RunCellFormating);
        this.InitLogGrid();
        // OnReady is handed to InvokeWhenLoaded with the main grid's children, so the Ready event
        // is raised through that callback rather than directly here.
        ActionValueFormatter.InvokeWhenLoaded(this.mainGrid.Children, new Action<EventArgs>(this.OnReady), new string[] { "104 c" });
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    /// <summary>
    /// Gets collection of selected query columns.
    /// </summary>
    /// <returns>Collection of columns.</returns>
    public QueryColumnCollection GetQueryColumns()
    {
      return this.queryColumns;
    }

    /// <summary>
    /// Sets the value of a columns collection.
    /// Note that query editor does NOT perform deep copy of the
    /// referenced collection.
    /// </summary>
    /// <param name="value">New columns collection.</param>
    public void SetQueryColumns(QueryColumnCollection value)
    {
      this.queryColumns = value;
    }

    /// <summary>
    /// Gets attched meta dataset.
    /// If meta is not attached null will be returned.
    /// </summary>
    /// <returns>Meta dataset or null.</returns>
    public MetaDataset GetMetaDataset()
    {
      return this.metaDataset;
    }

    /// <summary>
    /// Sets attched meta dataset.
    /// </summary>
    public void SetMetaDataset(MetaDataset value)
    {
      this.metaDataset = value;
    }

    /// <summary>
    /// Sets the data connector to use.
    /// </summary>
    /// <param name="value">Database data connector.</param>
    public void SetConnector(DbDataConnectorBase value)
    {
      // A connector with the same connection settings keeps the current reader, dispatcher, tree
      // and results untouched.
      if (this.reader != null && this.reader.Connector.AreConnectionSettingsEqual(value))
      {
        return;
      }

      // Work still running on the old dispatcher is cancelled before the dispatcher is replaced.
      if (this.dispatcher != null && this.dispatcher.IsAsyncOperationInProgress())
      {
        this.dispatcher.CancelAll();
      }

      // If creating either object fails, both are reset to null, so later actions report S.U or do
      // nothing instead of using a half-built pair.
      try
      {
        if (value != null)
        {
          this.reader = DataAccessorsFactory.CreateReader(value);
          this.dispatcher = new DataReaderDispatcher(value);
        }
        else
        {
          this.reader = null;
          this.dispatcher = null;
        }
      }
      catch
      {
        this.reader = null;
        this.dispatcher = null;
      }

      // Results and the tables node are reset so that tables are fetched again from the new reader
      // on the next expansion.
      this.resultGrid.Clear();
      this.resultGrid.SetEmptyMessage(S.W);
      ResetTablesRoot();
    }

    /// <summary>
    /// Creates the tables node only once and afterwards just empties it, collapses it and gives it
    /// a single placeholder child.
    /// </summary>
    private void ResetTablesRoot()
    {
      if (this.tablesRootItem == null)
      {
        this.tablesRootItem = this.treeView.CreateItem(S.T, null, null, false, null, null);
        this.tablesRootItem.Expanded += new RoutedEventHandler(this.OnTablesRootExpanded);
        this.treeView.Items.Add(this.tablesRootItem);
      }

      this.tablesRootItem.Items.Clear();
      this.tablesRootItem.IsExpanded = false;
      // The empty placeholder makes the collapsed node expandable, so expanding it raises Expanded
      // and triggers OnTablesRootExpanded.
      this.tablesRootItem.Items.Add(new TreeViewItem()
      {
        Header = string.Empty
      });
    }

    private void OnTablesRootExpanded(object s, RoutedEventArgs e)
    {
      try
      {
        // Loading happens only when the tree reports the node needs it, so collapsing and
        // expanding again does not query the database again.
        if (this.treeView.NeedsLoading(tablesRootItem))
        {
          this.tablesRootItem.Items.Clear();
          if (this.reader == null)
          {
            this.OnErrorRaised(S.U);
            return;
          }

          Mouse.OverrideCursor = Cursors.Wait;
          {
            // The fetch runs synchronously on the UI thread without cancellation; tables are
            // sorted by FullName and each node keeps its DbTable in Tag and gets its own
            // placeholder child.
            foreach (DbTable table in this.reader.GetFilteredTablesAndViews(System.Threading.CancellationToken.None).OrderBy(item => item.FullName))
            {
              TreeViewItem item = this.treeView.CreateItem(table.FullName, null, table, false, null, null);
              item.Expanded += new RoutedEventHandler(this.OnTableItemExpanded);
              item.Items.Add(new TreeViewItem() { Header = string.Empty });
              this.tablesRootItem.Items.Add(item);
            }
          }

          Mouse.OverrideCursor = null;
        }

        this.OnRefreshed();
      }
      catch (Exception ex)
      {
        // On failure the wait cursor is cleared and the node's children are replaced by one error
        // item built from the exception.
        Mouse.OverrideCursor = null;

        this.tablesRootItem.Items.Clear();
        this.tablesRootItem.Items.Add(this.treeView.CreateErrorItem(S.V, ex));
      }

      // Expanded is a routed event that bubbles, so marking it handled keeps it from reaching
      // handlers on enclosing items.
      e.Handled = true;
    }

    private void OnTableItemExpanded(object s, RoutedEventArgs e)
    {
      // The sender is a table node created in OnTablesRootExpanded, whose Tag holds the DbTable
      // passed to GetColumns.
      TreeViewItem item = (TreeViewItem)s;

      try
      {
        if (this.treeView.NeedsLoading(item))
        {
          item.Items.Clear();
          if (this.reader == null)
          {
            this.OnErrorRaised(S.U);
            return;
          }

          Mouse.OverrideCursor = Cursors.Wait;
          {
            foreach (DbColumn column in this.reader.GetColumns((DbTable)item.Tag, System.Threading.CancellationToken.None).OrderBy(col => col.Name))
            {
              item.Items.Add(this.treeView.CreateItem(column.Name, null, column, false, null, null));
            }
          }

          Mouse.OverrideCursor = null;
        }

        this.OnRefreshed();
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;

        item.Items.Clear();
        item.Items.Add(this.treeView.CreateErrorItem(S.X, ex));
      }

      // Marking the event handled keeps a table node's expansion from bubbling up to the tables
      // node's Expanded handler.
      e.Handled = true;
    }

    private void OnTreeItemDoubleClick(object s, ObjectEventArgs e)
    {
      try
      {
        TreeViewItem item = (TreeViewItem)e.Object;
        if (item == null)
        {
          return;
        }

        // Only nodes whose parent is tagged with a DbTable, which means column nodes, insert text;
        // the tag's string form is wrapped by the reader's SQL dialect.
        TreeViewItem pItem = item.Parent as TreeViewItem;
        if (pItem != null && pItem.Tag is DbTable)
        {
          this.sqlEditor.InsertText(this.reader.SqlDialect.WrapName(item.Tag.ToString()));
        }
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    /// <summary>
    /// The drag payload is a string: a parameter's string form, a table name wrapped by
    /// WrapDbTableName, or a column name wrapped by WrapName.
    /// </summary>
    private void OnTreeItemDrag(object s, ObjectEventArgs e)
    {
      try
      {
        TreeViewItem item = (TreeViewItem)this.treeView.SelectedItem;

        if (item.Tag is ParameterBase)
        {
          DragDrop.DoDragDrop(this.treeView, item.Tag.ToString(), DragDropEffects.Move);
        }
        else
        {
          DbTable dbTable = item.Tag as DbTable;
          if (dbTable != null)
          {
            DragDrop.DoDragDrop(this.treeView, this.reader.SqlDialect.WrapDbTableName(dbTable), DragDropEffects.Move);
          }
          else if (item.Tag is DbColumn)
          {
            DragDrop.DoDragDrop(this.treeView, this.reader.SqlDialect.WrapName(item.Tag.ToString()), DragDropEffects.Move);
          }
        }
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    /// <summary>
    /// Runes the specified SQL query.
    /// </summary>
    public async void ExecuteQueryAsync()
    {
      // Because the method is async void, callers cannot await it or catch its exceptions, so
      // every failure is caught below and written to the log.
      try
      {
        this.resultGrid.Clear();
        if (this.dispatcher == null)
        {
          throw new Exception(S.U);
        }

        // Any earlier query on the dispatcher is cancelled before the overlay is shown and the new
        // one starts.
        this.dispatcher.CancelRunQuery();
        this.ShowLoadingOverlay();
        this.OnQueryStarted(EventArgs.Empty);

        DateTime start = DateTime.Now;
        {
          this.dbDataset = await this.dispatcher.RunQueryAsync(new Query(this.GetSqlText()), this.parameterProvider.GetParameters(), this.GetMetaDataset(), 0);
        }

        // A result counts as non-empty only when the dataset exists and has at least one field.
        bool isResultLtGt0 = this.dbDataset != null && this.dbDataset.Dataset != null &&
                             !CollectionUtil.IsListNullOrEmpty(this.dbDataset.Dataset.Fields);

        List<int> fieldIndices_formatingHandlers = new List<int>();
        string resMsg = string.Empty;
        if (isResultLtGt0)
        {
          this.resultGrid.SetDataset(this.dbDataset.Dataset);

          // Configure columns.
          for (int i = 0; i < this.dbDataset.Dataset.Fields.Length; i++)
          {
            string fieldName = this.dbDataset.Dataset.Fields[i].Name;
            // Fields named in queryColumns get their stored width; the other indices are collected
            // and sized with FitColumn after BeginColumnSizing.
            if (this.GetQueryColumns() != null && this.GetQueryColumns().Contains(fieldName))
            {
              // Load width.
              this.resultGrid.GetColumns()[i].Width = this.GetQueryColumns()[fieldName].Width;
            }
            else
            {
              // Collect fields without width setting specified!
              fieldIndices_formatingHandlers.Add(i);
            }
          }

          this.resultGrid.BeginColumnSizing();
          for (int i = 0; i < fieldIndices_formatingHandlers.Count; i++)
          {
            this.resultGrid.FitColumn(fieldIndices_formatingHandlers[i], 300);
          }

          // Elapsed time is shown in seconds rounded to two decimals, so 1234.5 ms is shown as
          // 1.23.
          double elapsedMs = (DateTime.Now - start).TotalMilliseconds;
          resMsg = string.Format(S.aae, this.dbDataset.Dataset.Length, Math.Round(elapsedMs / 1000.0, 2));
        }
        else
        {
          resMsg = S.ag;
        }

        // The last argument selects the tab: a result with fields shows the query tab, while an
        // empty result switches to the log tab.
        this.AddLogItem(resMsg, false, !isResultLtGt0);
      }
      catch (Exception ex)
      {
        // A failure is logged as an error, switches to the log tab and discards the previous
        // result.
        this.AddLogItem(ex.Message, true, true);
        this.dbDataset = null;
        this.resultGrid.Clear();
      }
      finally
      {
        // Runs on success and on failure, so the overlay is hidden and QueryCompleted is raised in
        // both cases.
        this.HideLoadingOverlay();
        this.OnQueryCompleted(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Stop currently running query.
    /// </summary>
    public void CancelQuery()
    {
      try
      {
        if (this.dispatcher == null)
        {
          return;
        }

        // Unlike ExecuteQueryAsync's own cleanup, this drops the result, hides the overlay and
        // raises QueryCompleted right away.
        this.dispatcher.CancelRunQuery();
        this.dbDataset = null;
        this.HideLoadingOverlay();
        this.resultGrid.Clear();
        this.OnQueryCompleted(EventArgs.Empty);
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    /// <summary>
    /// Cancel all tasks that might be currently executed.
    /// </summary>
    public void CancelAllQueries()
    {
      try
      {
        if (this.dispatcher == null)
        {
          return;
        }

        // Cancels everything on the dispatcher without touching the result grid, overlay or
        // events.
        this.dispatcher.CancelAll();
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    private void ShowLoadingOverlay()
    {
      WpfUtil.SetVisibility(true, this.loadingOverlay);
      // The overlay is lifted to Z index 1 so that it is drawn above its sibling panels while the
      // spinner runs.
      Panel.SetZIndex(this.loadingOverlay, 1);
      this.progressSpinner.Start();
    }

    private void HideLoadingOverlay()
    {
      WpfUtil.SetVisibility(false, this.loadingOverlay);
      this.progressSpinner.Stop();
    }

    /// <summary>
    /// Clear the SQL editor.
    /// </summary>
    public void ClearSqlEditor()
    {
      this.sqlEditor.ClearText();
    }

    /// <summary>
    /// Clear query comand editor control.
    /// </summary>
    public void ResetResults()
    {
      // Empties the editor, result grid and log, but keeps dbDataset, queryColumns and the tree
      // unchanged.
      this.ClearSqlEditor();
      this.resultGrid.Clear();
      this.logItems.Clear();
      this.logGrid.ClearRows(false, true);
    }

    /// <summary>
    /// Stops listening to changes of the attached parameter source.
    /// </summary>
    public void DetachParameterSource()
    {
      if (this.parameterProvider != null)
      {
        // A new delegate works for removal because delegates compare equal by target and method;
        // the provider field itself stays set.
        this.parameterProvider.RemoveChangedHandler(new EventHandler(this.RunNameInfoChanged));
      }
    }

    /// <summary>
    /// Selects the query result tab.
    /// </summary>
    public void ShowQueryTab()
    {
      this.tabControl.SelectedItem = this.queryTab;
    }

    /// <summary>
    /// Gets the dataset of the last query result.
    /// </summary>
    public Dataset GetDataset()
    {
      if (this.dbDataset == null)
      {
        return null;
      }

      return this.dbDataset.Dataset;
    }

    private void OnChildExceptionRaised(object sender, ErrorEventArgs e)
    {
      // Forwards a child control's error together with its tag info through this control's
      // ExceptionRaised.
      this.OnExceptionRaised(e.GetException(), e.GetTagInfo());
    }

    /// <summary>
    /// Registered as the result grid's width-changed handler; it looks up the field at the first
    /// argument and stores the second argument under that field's name in queryColumns.
    /// </summary>
    private void RunCellFormating(int row, int column)
    {
      try
      {
        if (this.queryColumns == null || this.dbDataset == null || this.dbDataset.Dataset == null)
        {
          return;
        }

        Field field = this.dbDataset.Dataset.Fields[row];
        if (field == null)
        {
          return;
        }

        this.queryColumns.AddOrUpdate(field.Name, column);
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    /// <summary>
    /// Checks the statement in the SQL editor.
    /// </summary>
    /// <returns>True if success, false otherwise.</returns>
    public bool ValidateStatement()
    {
      // The result is whether ContainsText finds an opening brace in the editor text.
      return this.sqlEditor.ContainsText("{", false, null);
    }

    /// <summary>
    /// Gets the sql editor text.
    /// </summary>
    /// <returns></returns>
    public string GetSqlText()
    {
      return this.sqlEditor.Text;
    }

    /// <summary>
    /// Sets the sql editor text.
    /// </summary>
    /// <param name="text"></param>
    public void SetSqlText(string text)
    {
      this.sqlEditor.Text = text;
    }

    /// <summary>
    /// Display sql.
    /// </summary>
    public void GenerateSql()
    {
      // Without a dispatcher there is nothing to generate from, so no dialog is shown.
      if (this.dispatcher == null)
      {
        return;
      }

      // Uses the same statement, parameters and meta dataset as ExecuteQueryAsync and shows the
      // produced SQL in a dialog owned by this control's window.
      SqlDialogHelper.Show(this.dispatcher.GenerateSql(new Query(this.GetSqlText()), this.parameterProvider.GetParameters(), this.GetMetaDataset(), true),
                  S.cbn,
                  false,
                  Window.GetWindow(this));
    }

    /// <summary>
    /// Sets the fetch limit of the result grid.
    /// </summary>
    public void SetFetchLimit()
    {
      // The result grid's row limit is always set to the fixed value 1000.
      this.resultGrid.SetRowLimit(1000);
    }

    /// <summary>
    /// Fill query.
    /// </summary>
    public void ApplyToQuery(Query query)
    {
      // Columns are filtered by GetSelectedColumns, so only stored columns present in the latest
      // result are kept when a result exists.
      query.Statement = this.GetSqlText();
      query.Columns = this.GetSelectedColumns();
    }

    private void OnRefreshClick(object sender, RoutedEventArgs e)
    {
      try
      {
        this.ResetTablesRoot();
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    /// <summary>
    /// Gets left pane width.
    /// </summary>
    public string GetLeftPaneWidth()
    {
      // Returns the left column width as a string that SetLeftPaneWidth can parse back through
      // ConfigurationUtil.
      return ConfigurationUtil.GridLengthToString(this.leftColumn.Width);
    }

    /// <summary>
    /// Set left pane width from string.
    /// </summary>
    public void SetLeftPaneWidth(string value)
    {
      ConfigurationUtil.SetGridLengthFromString(value, item => this.leftColumn.Width = item);
    }

    /// <summary>
    /// Gets query height.
    /// </summary>
    public string GetTopPaneHeight()
    {
      return ConfigurationUtil.GridLengthToString(this.topRow.Height);
    }

    /// <summary>
    /// Set user query height from string.
    /// </summary>
    public void SetTopPaneHeight(string value)
    {
      // Parsing is done by ConfigurationUtil, which passes the parsed length to SetTopRowHeight.
      ConfigurationUtil.SetGridLengthFromString(value, this.SetTopRowHeight);
    }

    public QueryColumnCollection GetSelectedColumns()
    {
      // Filtering applies only when there is a result with fields and stored columns exist; for
      // example stored A, B and C with result fields A and C give A and C.
      if (this.dbDataset != null && this.dbDataset.Dataset != null && this.dbDataset.Dataset.Fields.Length > 0 && !CollectionUtil.IsListNullOrEmpty(this.queryColumns))
      {
        QueryColumnCollection result = new QueryColumnCollection();

        HashSet<string> fieldNames = new HashSet<string>(this.dbDataset.Dataset.FieldNames);
        foreach (var item in this.queryColumns)
        {
          if (fieldNames.Contains(item.Name))
          {
            result.Add(item);
          }
        }

        return result;
      }
      else
      {
        // Returns the stored collection itself, not a copy, and it may be null.
        return this.queryColumns;
      }
    }

    /// <summary>
    /// Gets attached parameter source.
    /// This property might return null.
    /// </summary>
    public ParameterProvider GetParameterSource()
    {
      return this.parameterProvider;
    }

    /// <summary>
    /// Sets attached parameter source.
    /// It is fine to pass null.
    /// </summary>
    /// <param name="value">Parameter source.</param>
    public void SetParameterSource(ParameterProvider value)
    {
      // The old provider is unsubscribed before the new one is subscribed, so only the current
      // provider can trigger a rebuild.
      if (this.parameterProvider != null)
      {
        this.parameterProvider.RemoveChangedHandler(new EventHandler(this.RunNameInfoChanged));
      }

      this.parameterProvider = value;

      if (this.parameterProvider != null)
      {
        this.parameterProvider.AddChangedHandler(new EventHandler(this.RunNameInfoChanged));
      }

      // Passing null is allowed: the rebuild then removes the parameters node.
      this.RefreshParametersRoot();
    }

    private void RefreshParametersRoot()
    {
      // The node exists only while the provider has at least one parameter; it is inserted at
      // index 0 so it sits above the tables node.
      if (this.parameterProvider != null && !CollectionUtil.IsListNullOrEmpty(this.parameterProvider.GetParameters()))
      {
        if (this.parametersRootItem == null)
        {
          this.parametersRootItem = this.treeView.CreateItem(S.Z, null, null, false, null, null);
          this.treeView.Items.Insert(0, this.parametersRootItem);
        }

        // Child nodes are rebuilt from scratch on every change, each keeping its ParameterBase in
        // Tag so dragging can recognise it.
        this.parametersRootItem.Items.Clear();
        foreach (ParameterBase parameter in this.parameterProvider.GetParameters())
        {
          this.parametersRootItem.Items.Add(this.treeView.CreateItem(parameter.Name, null, parameter, false, null, null));
        }
      }
      else if (this.parametersRootItem != null)
      {
        this.treeView.Items.Remove(this.parametersRootItem);
        this.parametersRootItem = null;
      }
    }

    private void RunNameInfoChanged(object sender, EventArgs e)
    {
      // Raised by the attached provider whenever its parameters change.
      this.RefreshParametersRoot();
    }

    /// <summary>
    /// The three columns match the tuple items in logItems: time, error flag and message, with
    /// widths 120, 50 and 350.
    /// </summary>
    private void InitLogGrid()
    {
      this.logGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn(S.bb, 120));
      this.logGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn(S.cc, 50));
      this.logGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn(S.bk, 350));

      // Rows are not stored in the grid; cell text and colours are produced on demand by
      // ProcessLogItems.
      this.logGrid.SetCellProvider(ProcessLogItems);
    }

    private void AddLogItem(string message, bool isError, bool workflow)
    {
      // The workflow flag picks the log tab when true and the query tab otherwise, and pending
      // dispatcher work is processed before the row is added.
      this.tabControl.SelectedItem = workflow ? this.logTab : this.queryTab;
      WpfUtil.DoEvents();

      this.logItems.Add(Tuple.Create(DateTime.Now, isError, message));
      // The row count follows the list size, and the grid then scrolls to the newest row, which is
      // the last index.
      this.logGrid.SetRowCount(this.logItems.Count);
      this.logGrid.ScrollToRow(this.logGrid.GetRowCount() - 1);
      this.logGrid.Refresh();
    }

    /// <summary>
    /// Column 0 shows the time, column 1 the error flag text, and any other column the message;
    /// error rows get a red brush as the last tuple item.
    /// </summary>
    private Tuple<string, TextAlignment, Brush, Brush> ProcessLogItems(int col, int row)
    {
      try
      {
        string valueAsString = string.Empty;
        if (col == 0)
        {
          valueAsString = this.logItems[row].Item1.ToString();
        }
        else if (col == 1)
        {
          valueAsString = this.logItems[row].Item2 ? S.m : S.ah;
        }
        else
        {
          valueAsString = this.logItems[row].Item3;
        }

        return new Tuple<string, TextAlignment, Brush, Brush>(
            valueAsString,
            TextAlignment.Left,
            null,
            this.logItems[row].Item2 ? Brushes.Red : null);
      }
      catch (Exception ex)
      {
        // A failing lookup yields an empty, uncoloured cell instead of breaking the grid's
        // rendering.
        this.OnExceptionRaised(ex, null);

        return new Tuple<string, TextAlignment, Brush, Brush>(
            string.Empty,
            TextAlignment.Left,
            null,
            null);
      }
    }

    private void CopySelectedLogItem()
    {
      try
      {
        int index = this.logGrid.GetSelectedIndex();
        // An index of -1 means no row is selected, so nothing is copied.
        if (index == -1)
        {
          return;
        }

        var item = this.logItems[index];
        // The clipboard gets one tab-separated line with time, flag text and message, in the same
        // order as the grid columns.
        ClipboardService.SetText(item.Item1.ToString() + "\t" + (item.Item2 ? S.m : S.ah) + "\t" + this.logItems[index].Item3);
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    private void OnLogGridKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Only Ctrl+C with no other modifier copies; marking the event handled stops further
      // processing of the key.
      if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
      {
        this.CopySelectedLogItem();
        e.Handled = true;
      }
    }

    private void OnCopyLogItemClick(object sender, RoutedEventArgs e)
    {
      this.CopySelectedLogItem();
    }

    /// <summary>
    /// Ready comes from the constructor's load callback; QueryStarted and QueryCompleted bracket
    /// ExecuteQueryAsync, and CancelQuery also raises QueryCompleted.
    /// </summary>
    public event EventHandler Ready;

    public event EventHandler QueryStarted;

    public event EventHandler QueryCompleted;

    public event StringEventHandler ErrorRaised;

    public event EventHandler Refreshed;

    public event ErrorEventHandler2 ExceptionRaised;

    protected void OnReady(EventArgs e)
    {
      if (this.Ready != null)
      {
        this.Ready(this, e);
      }
    }

    protected void OnQueryStarted(EventArgs e)
    {
      if (this.QueryStarted != null)
      {
        this.QueryStarted(this, e);
      }
    }

    protected void OnQueryCompleted(EventArgs e)
    {
      if (this.QueryCompleted != null)
      {
        this.QueryCompleted(this, e);
      }
    }

    protected void OnErrorRaised(StringEventArgs e)
    {
      if (this.ErrorRaised != null)
      {
        this.ErrorRaised(this, e);
      }
    }

    protected void OnErrorRaised(string value)
    {
      // Wraps a plain message, such as the missing-reader text, into StringEventArgs for
      // ErrorRaised.
      this.OnErrorRaised(new StringEventArgs(value));
    }

    protected void OnRefreshed(EventArgs e)
    {
      if (this.Refreshed != null)
      {
        this.Refreshed(this, e);
      }
    }

    protected void OnRefreshed()
    {
      this.OnRefreshed(EventArgs.Empty);
    }

    protected void OnExceptionRaised(ErrorEventArgs e)
    {
      if (this.ExceptionRaised != null)
      {
        this.ExceptionRaised(this, e);
      }
    }

    protected void OnExceptionRaised(Exception e, string value)
    {
      // Wraps the exception and optional tag info into ErrorEventArgs for ExceptionRaised.
      this.OnExceptionRaised(new ErrorEventArgs(e, value));
    }

    private void OnSizeChanged(object s, SizeChangedEventArgs e)
    {
      try
      {
        // The left pane may use what remains after the splitter and the right column's minimum;
        // for example 800 - 5 - 200 = 595.
        double maxWidth = e.NewSize.Width - this.splitterColumn.ActualWidth - this.rightColumn.MinWidth;
        this.leftColumn.MaxWidth = maxWidth;
        // If the left pane is currently wider than that room, it is shrunk to the new maximum.
        if (e.NewSize.Width < this.leftColumn.ActualWidth + this.splitterColumn.ActualWidth + this.rightColumn.MinWidth)
        {
          this.leftColumn.Width = new GridLength(maxWidth);
        }

        // The same rule applies vertically to the top row, with the maximum clamped at 0 so it
        // never goes negative.
        double maxHeight = Math.Max(0, e.NewSize.Height - this.splitterRow.ActualHeight - this.bottomRow.MinHeight);
        this.topRow.MaxHeight = maxHeight;
        if (e.NewSize.Height < this.topRow.ActualHeight + this.splitterRow.ActualHeight + this.bottomRow.MinHeight)
        {
          this.topRow.Height = new GridLength(maxHeight);
        }
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    private void OnClearLogClick(object s1, RoutedEventArgs args)
    {
      try
      {
        // The list and the grid rows are cleared together so that row indices stay aligned with
        // logItems.
        this.logItems.Clear();
        this.logGrid.ClearRows(false, true);
      }
      catch (Exception ex)
      {
        this.OnExceptionRaised(ex, null);
      }
    }

    private void SetTopRowHeight(GridLength e)
    {
      // Used as the setter callback for SetTopPaneHeight.
      this.topRow.Height = e;
    }
  }
}
