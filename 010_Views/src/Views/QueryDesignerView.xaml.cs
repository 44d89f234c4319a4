/*
 * A WPF user control for working with a database query: the user browses a schema tree, writes SQL
 * in an editor, runs it asynchronously and reads the results and a message log. SetConnector
 * replaces the reader and dispatcher pair together and resets the "Tables and Views" node. That
 * node, and each table under it, loads its children only on first expand. ExecuteQueryAsync sends
 * the editor text through the dispatcher and keeps the returned dataset in a field, which the
 * results grid's format callback reads cell by cell; stored column widths are applied by column
 * name. Log entries go into an in-memory list that the log grid reads by row index, and most
 * exceptions are caught locally and raised as ErrorOccurred or StatusMessage events instead of
 * being rethrown.
 */
namespace Views
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  using Morph.Client.Util;
  using Morph.CSContracts;
  using Morph.CSContracts.DataConnectors;
  using Morph.CSContracts.DataConnectors.DataReaders;
  using Morph.CSContracts.Parameters;
  using Morph.CSContracts.Queries;
  using Morph.CSContracts.Util;
  using Morph.DataDrivers.Database;
  using Morph.FSContracts;
  using DataGridColumn = Morph.Controls.DataGridColumn;
  using Query = Morph.CSContracts.Queries.Query;

  using Window = System.Windows.Window;

  /// <summary>
  /// Interaction logic for QueryDesignerView.xaml
  /// </summary>
  internal sealed partial class QueryDesignerView : UserControl
  {
    /// <summary>
    /// Holds the last query result. ExecuteQueryAsync sets it and failure or cancel clear it;
    /// StringFormatFunction, FilterColumns and the width handler all read it, so it has to match
    /// what the results grid shows.
    /// </summary>
    private DbDataset dataset = null;

    /// <summary>
    /// Synchronous reader used for schema lookups and for the SQL dialect that wraps names.
    /// SetConnector replaces it together with drd, and it is null when there is no connector or
    /// creating the reader failed.
    /// </summary>
    private DataReaderBase dr = null;

    /// <summary>
    /// Dispatcher that runs, cancels and generates SQL for queries. The query methods treat null as
    /// having no connection and check it first.
    /// </summary>
    private DataReaderDispatcher drd = null;

    /// <summary>
    /// The "Tables and Views" node is created once and reused; its children are rebuilt on every
    /// connector change.
    /// </summary>
    private TreeViewItem defaultView = null;

    /// <summary>
    /// Width settings keyed by column name and supplied from outside. When this is null, widths
    /// fall back to defaults and width changes are not recorded.
    /// </summary>
    private QueryColumnCollection columns = null;

    /// <summary>
    /// Backs the log grid: time, whether the entry is an error, and the message text. The grid's
    /// row index is used directly as an index into this list.
    /// </summary>
    private List<Tuple<DateTime, bool, string>> logList = new List<Tuple<DateTime, bool, string>>();

    /// <summary>
    /// Both brushes are frozen once at startup and then passed to CellFormatter for every result
    /// cell.
    /// </summary>
    private Brush watermarkBackgroundBrush = null;

    private Brush watermarkForegroundBrush = null;

    public QueryDesignerView()
    {
      try
      {
        this.InitializeComponent();

        this.resultsGrid.SetViewModelFormatFunction(this.StringFormatFunction);
        // Maps a grid column index to the dataset field at the same index. This works only because
        // ExecuteQueryAsync adds grid columns in field order; widths are remembered only when a
        // column collection has been set.
        this.resultsGrid.SetColumnWidthChangedHandler((colIndex, width) =>
        {
          try
          {
            if (this.GetSelectedColumns() == null || this.dataset == null || this.dataset.Dataset == null)
            {
              return;
            }

            var field = this.dataset.Dataset.Fields[colIndex];
            if (field == null)
            {
              return;
            }

            this.GetSelectedColumns().AddOrUpdate(field.Name, width);
          }
          catch (Exception ex)
          {
            this.ReportError(ex, null);
          }
        });
        this.InitializeWatermarkTextColors();
        this.InitializeLogMessageGridColumns();
        this.InitializeTreeView();
        // OnLoaded raises this class's own Loaded event, which hides the base UserControl event,
        // and is handed to CellFormatter.BindChildren with the main grid's children.
        CellFormatter.BindChildren(this.mainGrid.Children, this.OnLoaded, new string[] { StringTable.GetString(-891147926) });
      }
      catch (Exception e)
      {
        this.ReportError(e, null);
      }
    }

    /// <summary>
    /// Hides UserControl.Loaded, so subscribers receive it only when OnLoaded is called.
    /// </summary>
    public new event EventHandler Loaded;

    public event EventHandler QueryStarting;

    public event EventHandler QueryCancelled;

    public event SelectionChangedHandler StatusMessage;

    public event EventHandler TreeRefreshed;

    public event ErrorEventHandler ErrorOccurred;

    /// <summary>
    /// Returns the stored collection itself, so the AddOrUpdate calls in the width handler change
    /// the caller's object.
    /// </summary>
    public QueryColumnCollection GetSelectedColumns()
    {
      return columns;
    }

    public void SetSelectedColumns(QueryColumnCollection columns)
    {
      this.columns = columns;
    }

    /// <summary>
    /// Keeps the values of the elements when the main window size changes.
    /// </summary>
    private void UserControlSizeChanged(object sender, SizeChangedEventArgs e)
    {
      try
      {
        // The left pane may only take the width left after the splitter column and the right
        // pane's minimum. For example, a width of 1000 with a middle column of 5 and a right
        // minimum of 200 gives a maximum of 795.
        var leftMaxWidth = (e.NewSize.Width - this.middleColumn.ActualWidth) - this.rightColumn.MinWidth;
        this.leftColumn.MaxWidth = leftMaxWidth;

        // When the current layout no longer fits, the left pane is shrunk to that maximum so the
        // right pane keeps its minimum width.
        if (e.NewSize.Width < (this.leftColumn.ActualWidth + this.middleColumn.ActualWidth + this.rightColumn.MinWidth))
        {
          this.leftColumn.Width = new GridLength(leftMaxWidth);
        }

        // Same rule for rows, but clamped at 0. For example, a height of 400 with a middle row of
        // 5 and a bottom minimum of 500 gives 0 instead of -105.
        var topMaxHeight = Math.Max(0, (e.NewSize.Height - this.middleRow.ActualHeight) - this.bottomRow.MinHeight);
        this.topRow.MaxHeight = topMaxHeight;

        if (e.NewSize.Height < (this.topRow.ActualHeight + this.middleRow.ActualHeight + this.bottomRow.MinHeight))
        {
          this.topRow.Height = new GridLength(topMaxHeight);
        }
      }
      catch (Exception e2)
      {
        this.ReportError(e2, null);
      }
    }

    private void InitializeTreeView()
    {
      // The parameters node is added only when the project has parameters. Each child keeps its
      // Parameter in the tag, which EventSetter_OnHandler uses to recognise parameter drags.
      if (AppContext.GetCurrentProject().Parameters.Any())
      {
        var param = this.schemaTree.CreateItem("Available Parameters", null, null, false, null);
        this.schemaTree.Items.Add(param);
        foreach (Parameter p in AppContext.GetCurrentProject().Parameters)
        {
          param.Items.Add(this.schemaTree.CreateItem(p.Name, null, p, false, null));
        }
      }
    }

    public void SetConnector(DbDataConnectorBase connector)
    {
      // An unchanged connection keeps the current tree and results as they are. Otherwise any
      // async work on the old dispatcher is cancelled before it is replaced.
      if (dr != null && dr.Connector.AreConnectionSettingsEqual(connector))
      {
        return;
      }

      if (drd != null && drd.IsAsyncOperationInProgress())
      {
        drd.CancelAll();
      }

      try
      {
        if (connector != null)
        {
          dr = DataAccessorsFactory.CreateReader(connector);
          drd = new DataReaderDispatcher(connector);
        }
        else
        {
          dr = null;
          drd = null;
        }
      }
      catch (Exception ex)
      {
        // On failure both fields become null, so later actions report a lost connection instead of
        // using a half-built pair.
        dr = null;
        drd = null;
        this.ReportError(ex, null);
      }

      // Results are cleared and the tree is reset whether or not creation succeeded.
      this.resultsGrid.ClearResultsWithMessage(true, true);
      this.resultsGrid.SetStatus("Ready");

      this.InitializeQueryTreeView();
    }

    private void InitializeQueryTreeView()
    {
      if (defaultView == null)
      {
        defaultView = this.schemaTree.CreateItem("Tables and Views", null, null, false, null);
        defaultView.Expanded += this.BindDefaultViewTables;
        this.schemaTree.Items.Add(defaultView);
      }

      // Collapsing the node and putting back the placeholder makes the next expand reload the
      // tables through the new reader.
      defaultView.Items.Clear();
      defaultView.IsExpanded = false;

      // just adding a null child item to make the tree node expandable... Filling it in the expand event, for performance reasons
      defaultView.Items.Add(new TreeViewItem { Header = string.Empty });
    }

    private void BindDefaultViewTables(object sender, RoutedEventArgs e)
    {
      try
      {
        // Children are cleared and loaded only while IsEmptyItem holds for the node, which is the
        // state InitializeQueryTreeView leaves it in.
        if (this.schemaTree.IsEmptyItem(defaultView))
        {
          defaultView.Items.Clear();
          if (dr == null)
          {
            throw new Exception(Constants.MORPH_LOST_DB_CONNECTION_MESSAGE);
          }

          Mouse.OverrideCursor = Cursors.Wait;

          // Runs synchronously on the UI thread under a wait cursor, and with
          // CancellationToken.None the load cannot be cancelled. Tables are sorted by full name.
          var cols = dr.GetFilteredTablesAndViews(CancellationToken.None).OrderBy(t => t.FullName);
          foreach (var dbTable in cols)
          {
            TreeViewItem tbl = this.schemaTree.CreateItem(dbTable.FullName, null, dbTable, false, null);
            // Each table node gets its own handler that loads its columns in the same lazy way.
            // The handler reads dr when it runs, so after a connector change it uses the new
            // reader.
            tbl.Expanded += (a, b) =>
            {
              try
              {
                TreeViewItem tview = (TreeViewItem)a;
                if (this.schemaTree.IsEmptyItem(tview))
                {
                  tview.Items.Clear();
                  if (dr == null)
                  {
                    throw new Exception(Constants.MORPH_LOST_DB_CONNECTION_MESSAGE);
                  }

                  Mouse.OverrideCursor = Cursors.Wait;

                  var ccols = dr.GetColumns((DbTable)tview.Tag, CancellationToken.None).OrderBy(c => c.Name);
                  foreach (var dbColumn in ccols)
                  {
                    tview.Items.Add(this.schemaTree.CreateItem(dbColumn.Name, null, dbColumn, false, null));
                  }

                  Mouse.OverrideCursor = null;
                }

                this.NotifyTreeRefreshed();
              }
              catch (Exception ecs)
              {
                // The wait cursor is reset here because an exception skips the normal reset.
                Mouse.OverrideCursor = null;
                this.ReportStatus(Constants.MORPH_EXPAND_TREE_VIEWITEM_ERROR + ecs.Message);
              }

              // Marking the event handled stops Expanded, a bubbling routed event, from reaching
              // the parent node's BindDefaultViewTables handler.
              b.Handled = true;
            };

            tbl.Items.Add(new TreeViewItem { Header = string.Empty });
            defaultView.Items.Add(tbl);
          }

          Mouse.OverrideCursor = null;
        }

        this.NotifyTreeRefreshed();
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        this.ReportStatus(Constants.MORPH_EXPAND_TREE_VIEW_FAILED + ex.Message);
      }

      e.Handled = true;
    }

    private void DbTreeDoubleClick(object sender, ConnectorSelectedEventArgs e)
    {
      try
      {
        TreeViewItem tvi = (TreeViewItem)e.GetItem();
        if (tvi == null)
        {
          return;
        }

        // Only items whose parent is tagged with a DbTable, which are column nodes, insert their
        // wrapped name; double-clicking a table or parameter node does nothing.
        var p = tvi.Parent as TreeViewItem;
        if (p != null && p.Tag is DbTable)
        {
          this.sqlEditor.InsertText(dr.SqlDialect.WrapName(tvi.Tag.ToString()));
        }
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    private void EventSetter_OnHandler(object sender, ConnectorSelectedEventArgs e)
    {
      try
      {
        TreeViewItem tvi = (TreeViewItem)this.schemaTree.SelectedItem;

        // A parameter is dragged as its ToString text. Tables use the dialect's table-name
        // wrapping and columns its plain name wrapping; a null dr or an empty selection throws and
        // is reported.
        if (tvi.Tag is Parameter)
        {
          DragDrop.DoDragDrop(this.schemaTree, tvi.Tag.ToString(), DragDropEffects.Move);
        }
        else if (tvi.Tag is DbTable)
        {
          DragDrop.DoDragDrop(this.schemaTree, dr.SqlDialect.WrapDbTableName((DbTable)tvi.Tag), DragDropEffects.Move);
        }
        else if (tvi.Tag is DbColumn)
        {
          DragDrop.DoDragDrop(this.schemaTree, dr.SqlDialect.WrapName(tvi.Tag.ToString()), DragDropEffects.Move);
        }
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    /// <summary>
    /// This is async void, so callers cannot await it and every outcome goes to the log and events.
    /// Because the lost-connection throw is inside the try, finally still hides the busy overlay
    /// and raises QueryCancelled, even though QueryStarting was never raised.
    /// </summary>
    public async void ExecuteQueryAsync()
    {
      try
      {
        string initMessage = string.Empty;

        this.resultsGrid.ClearResultsWithMessage(true, true);

        if (drd == null)
        {
          throw new Exception(Constants.MORPH_LOST_DB_CONNECTION_MESSAGE);
        }
        
        var parameters = AppContext.GetCurrentProject().Parameters;

        this.SetWorkUnderwayState();

        this.OnQueryStarting(EventArgs.Empty);

        var startDate = DateTime.Now;
        // The measured time covers the whole awaited call, including fetching the rows.
        this.dataset = await this.drd.RunQueryAsync(new Query(this.GetSql()), parameters);

        // A result with no fields counts as "no results", and the log tab is then shown.
        bool isDatasetNotNullOrEmpty = this.dataset != null && this.dataset.Dataset != null && !CollectionUtil.IsListNullOrEmpty(this.dataset.Dataset.Fields);

        List<int> missingColumnWidth = new List<int>();
        if (isDatasetNotNullOrEmpty)
        {
          // The message gets the row count and the elapsed seconds rounded to two places; 2345 ms
          // becomes 2.35.
          double executionTimeMilliseconds = (DateTime.Now - startDate).TotalMilliseconds;
          initMessage = string.Format(
            Constants.MORPH_TIME_ELAPSED_INFO,
            this.dataset.Dataset.Length,
            Math.Round(executionTimeMilliseconds / 1000, 2));

          for (int i = 0; i < this.dataset.Dataset.Fields.Length; i++)
          {
            var colName = this.dataset.Dataset.Fields[i].Name;

            DataGridColumn dgc = new DataGridColumn(colName);

            // Uses the stored width when a setting exists for the column name; otherwise the index
            // is queued for a default width.
            if (this.GetSelectedColumns() != null && this.GetSelectedColumns().Contains(colName))
            {
              dgc.Width = this.GetSelectedColumns()[colName].Width;
            }
            else
            {
              missingColumnWidth.Add(i);
            }

            this.resultsGrid.GetViewModelColumns().Add(dgc);
          }

          this.resultsGrid.SetViewModelCount(this.dataset.Dataset.Length);
        }
        else
        {
          initMessage = Constants.MORPH_EXECUTE_QUERY_SUCCESS_WITHOUT_RESULTS;
        }

        // Runs after all columns have been added, so each queued index refers to an existing grid
        // column, and each one is set to 300. The list stays empty when there are no results.
        for (int i = 0; i < missingColumnWidth.Count; i++)
        {
          this.resultsGrid.SetColumnWidth(missingColumnWidth[i], 300);
        }

        this.resultsGrid.SetViewModelItemSource(true);
        // Successful queries that return fields stay on the query tab; results without fields
        // switch to the log tab.
        this.WriteNotification(initMessage, false, !isDatasetNotNullOrEmpty);
      }
      catch (Exception exec)
      {
        this.WriteNotification(exec.Message, true, true);

        // Clearing the dataset makes StringFormatFunction return empty cells until the next
        // successful run.
        this.dataset = null;
        this.resultsGrid.ClearResultsWithMessage(true, true);
      }
      finally
      {
        this.SetReadyState();
        this.OnQueryCancelled(EventArgs.Empty);
      }
    }

    public void CancelQuery()
    {
      try
      {
        if (drd == null)
        {
          return;
        }

        // Cancels only the running query, then clears the result state and raises QueryCancelled
        // directly.
        drd.CancelRunQuery();
        this.dataset = null;
        this.SetReadyState();
        this.resultsGrid.ClearResultsWithMessage(true, true);

        this.OnQueryCancelled(EventArgs.Empty);
      }
      catch (Exception e)
      {
        this.ReportError(e, null);
      }
    }
    
    public void CancelAllQueries()
    {
      try
      {
        if (drd == null)
        {
          return;
        }

        // Unlike CancelQuery, this leaves the dataset, busy overlay and results grid as they are.
        drd.CancelAll();
      }
      catch (Exception e)
      {
        this.ReportError(e, null);
      }
    }

    private void SetWorkUnderwayState()
    {
      WpfUtil.SetVisibility(true, this.busyBorder);
      // Z-index 1 puts the overlay above its sibling panels that keep the default of 0.
      Panel.SetZIndex(this.busyBorder, 1);
      this.busyIndicator.StartGifAnimation();
    }

    private void SetReadyState()
    {
      WpfUtil.SetVisibility(false, this.busyBorder);
      this.busyIndicator.StopGifAnimation();
    }

    public void ClearSql()
    {
      this.sqlEditor.ClearText();
    }

    public void ResetQueryView()
    {
      this.ClearSql();
      this.resultsGrid.ClearResultsWithMessage(true, true);
      // logList is not cleared here, so the next WriteNotification sets the count back to the full
      // list and shows the earlier entries again.
      this.logGrid.ClearResultsWithMessage(false, true);
    }

    public void ShowQueryTab()
    {
      this.tabControl.SelectedItem = this.queryTab;
    }

    public Dataset GetDataset()
    {
      if (this.dataset == null)
      {
        return null;
      }

      return this.dataset.Dataset;
    }

    private void ControlExceptionHandler(object sender, ErrorEventArgs e)
    {
      this.ReportError(e.GetException(), e.GetMessage());
    }

    /// <summary>
    /// Called by the results grid for each cell. It reads the column type from dataset.Columns and,
    /// for DateTime and Number, passes the matching format constraint to CellFormatter.
    /// </summary>
    private Tuple<string, TextAlignment, Brush, Brush> StringFormatFunction(int colIndex, int rowIndex)
    {
      try
      {
        if (this.dataset == null || this.dataset.Dataset == null)
        {
          return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
        }

        var colType = this.dataset.Columns[colIndex].Value;

        // Types other than DateTime and Number keep this zero value.
        ColumnFormat colFormatConstraint = 0;

        if (colType == DbColumnType.DateTime)
        {
          colFormatConstraint = ColumnFormat.ColumnContains_DateTime;
        }
        else if (colType == DbColumnType.Number)
        {
          colFormatConstraint = ColumnFormat.ColumnContains_Numeric;
        }
        
        return CellFormatter.StringFormat(this.dataset.Dataset, colFormatConstraint, colIndex, rowIndex, this.watermarkBackgroundBrush, this.watermarkForegroundBrush);
      }
      catch (Exception e)
      {
        this.ReportError(e, null);

        return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
      }
    }

    public bool HasSql()
    {
      return this.sqlEditor.ValidateNotEmpty(Constants.SPLIT_MULTI_STATEMENT, false, null);
    }

    public string GetSql()
    {
      return this.sqlEditor.GetText();
    }

    public void SetSql(string txt)
    {
      this.sqlEditor.SetText(txt);
    }

    public void ShowSqlDialog()
    {
      if (this.drd == null)
      {
        return;
      }

      // The third argument is true and the current project parameters are passed in. The popup is
      // owned by the nearest parent Window; without a dispatcher the method returns silently.
      string sql = this.drd.GenerateSql(new Query(this.GetSql()), AppContext.GetCurrentProject().Parameters, true);

      SqlDialogHelper.ShowLargeTextPopup(sql, Constants.MORPH_SQL_CHECKER, false, WpfUtil.FindParentByType<System.Windows.Window>(this));
    }

    public void ResetScroll()
    {
      this.resultsGrid.ScrollToRow(0);
    }

    /// <summary>
    /// A change to the statement resets the schema tree, so it reloads on the next expand.
    /// </summary>
    private void VariableSqlStatementChanged(object sender, RoutedEventArgs e)
    {
      try
      {
        this.InitializeQueryTreeView();
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    public string GetColumnWidth()
    {
      // Used for layout persistence: the left width and top height are converted to and from
      // strings, and a null or empty value leaves the layout unchanged.
      return ConnectorBindingHelper.ToCommaSeparatedString(this.leftColumn.Width);
    }

    public void SetColumnWidth(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        this.leftColumn.Width = ConnectorBindingHelper.ToGridLength(value);
      }
    }

    public string GetRowHeight()
    {
      return ConnectorBindingHelper.ToCommaSeparatedString(this.topRow.Height);
    }

    public void SetRowHeight(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        this.topRow.Height = ConnectorBindingHelper.ToGridLength(value);
      }
    }

    public QueryColumnCollection FilterColumns()
    {
      // Without a usable dataset, or with no stored settings, the stored collection is returned as
      // is (possibly null).
      if (this.dataset == null || this.dataset.Dataset == null
        || this.dataset.Dataset.Fields.Length == 0 || CollectionUtil.IsListNullOrEmpty(this.GetSelectedColumns()))
      {
        return this.GetSelectedColumns();
      }

      // Otherwise a new collection is built with only the settings whose names are current field
      // names, in the stored order. Stored A, B, C with fields B, D gives B.
      var result = new QueryColumnCollection();
      var lookupDataset = new HashSet<string>(this.dataset.Dataset.FieldNames);
      foreach (var dc in this.GetSelectedColumns())
      {
        if (lookupDataset.Contains(dc.Name))
        {
          result.Add(dc);
        }
      }

      return result;
    }

    private void InitializeWatermarkTextColors()
    {
      // FindResource throws for a missing key, and the constructor's catch reports it. Freezing
      // makes the brushes read-only for reuse on every cell.
      this.watermarkBackgroundBrush = (Brush)this.FindResource("WatermarkTableRow");
      this.watermarkBackgroundBrush.Freeze();
      this.watermarkForegroundBrush = (Brush)this.FindResource("RedTheme");
      this.watermarkForegroundBrush.Freeze();
    }

    private void InitializeLogMessageGridColumns()
    {
      this.logGrid.GetViewModelColumns().Add(new DataGridColumn("Time", 120));
      this.logGrid.GetViewModelColumns().Add(new DataGridColumn("Error", 50));
      this.logGrid.GetViewModelColumns().Add(new DataGridColumn("Message", 350));
      // Column 0 shows the time, column 1 shows Error or Info, and any other index shows the
      // message. Error rows get Brushes.Red in the last tuple slot.
      this.logGrid.SetViewModelFormatFunction((e, v) =>
      {
        try
        {
          string res = string.Empty;
          if (e == 0)
          {
            res = this.logList[v].Item1.ToString();
          }
          else if (e == 1)
          {
            res = this.logList[v].Item2 ? "Error" : "Info";
          }
          else
          {
            res = this.logList[v].Item3;
          }

          return new Tuple<string, TextAlignment, Brush, Brush>(res, TextAlignment.Left, null, this.logList[v].Item2 ? Brushes.Red : null);
        }
        catch (Exception ex)
        {
          this.ReportError(ex, null);
          return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
        }
      });
    }

    private void WriteNotification(string message, bool isError, bool switchToTab)
    {
      // The tab is switched first, and DoEvents processes pending UI work before the log grid is
      // updated.
      this.tabControl.SelectedItem = switchToTab ? this.logTab : this.queryTab;
      WpfUtil.DoEvents();

      this.logList.Add(new Tuple<DateTime, bool, string>(DateTime.Now, isError, message));
      // The count is reset to the full list length and the source rebound so the new row appears.
      this.logGrid.SetViewModelCount(this.logList.Count);
      this.logGrid.SetStateFromAsHierarchyModel(this.logGrid.GetFirstViewModelItem());
      this.logGrid.SetViewModelItemSource(true);
    }

    private void MenuItemResultsCopyClick(object sender, RoutedEventArgs e)
    {
      try
      {
        this.resultsGrid.CopySelectedCells();
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    private void MenuItemViewCurrentLogMessageExtendedInfoClick(object sender, RoutedEventArgs e)
    {
      try
      {
        int index = this.logGrid.GetCurrentViewModelItemIndex();
        var item = this.logList[index];
        // Copies the current log row to the clipboard as tab-separated time, kind and message. An
        // invalid index is caught and reported.
        CellFormatter.CopyToClipboard(item.Item1.ToString() + "\t" + (item.Item2 ? "Error" : "Info") + "\t" + this.logList[index].Item3);
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    private void MenuItemClientLogClearClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The list and the grid are cleared together so the grid's row indices stay valid for
        // logList.
        this.logList.Clear();
        this.logGrid.ClearResultsWithMessage(false, true);
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    protected void OnLoaded(EventArgs e)
    {
      // Copying the delegate before the null check means an unsubscribe between the check and the
      // call cannot leave a null to invoke.
      var handler = this.Loaded;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void OnQueryStarting(EventArgs e)
    {
      var handler = this.QueryStarting;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void OnQueryCancelled(EventArgs e)
    {
      var handler = this.QueryCancelled;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void OnStatusMessage(ConnectorErrorEventArgs e)
    {
      var handler = this.StatusMessage;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void ReportStatus(string message)
    {
      // Wraps a plain message in ConnectorErrorEventArgs for StatusMessage subscribers.
      this.OnStatusMessage(new ConnectorErrorEventArgs(message));
    }

    protected void OnTreeRefreshed(EventArgs e)
    {
      var handler = this.TreeRefreshed;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void NotifyTreeRefreshed()
    {
      this.OnTreeRefreshed(EventArgs.Empty);
    }

    protected void OnErrorOccurred(ErrorEventArgs e)
    {
      var handler = this.ErrorOccurred;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void ReportError(Exception exception, string message)
    {
      // The message may be null; most callers pass only the exception.
      this.OnErrorOccurred(new ErrorEventArgs(exception, message));
    }
  }
}
