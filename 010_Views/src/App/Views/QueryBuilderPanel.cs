/*
 * Lets a user build a single-table SQL select query and see a live preview of its results. It
 * keeps a SqlQueryModel and fetches column and expression types through a DataReaderDispatcher.
 * From those types it builds a QueryItemCollection, which it shares with the source items,
 * expression, WHERE/HAVING and preview panes, and it writes the user's choices back into the
 * model. The usual order is ApplyConnectorAsync, then LoadModelAsync, then table changes. Each
 * table change runs LoadColumnTypesAsync, then RebuildItems (CreateItems then BindItems), then
 * RefreshPreview, which calls BuildModel and RunPreviewAsync. The isLoading flag stops refreshes,
 * item storing and item resets while a model is being loaded. Drag, drop and pick actions from the
 * other panes go to whichever condition editor GetActiveConditionPane returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.FSContracts;
using Morph.Queries;

namespace App.Views
{
  internal sealed partial class QueryBuilderPanel : UserControl
  {
    /// <summary>
    /// Cleared at the start of every LoadColumnTypesAsync and set only after both columns and
    /// expression types have loaded; BuildModel copies it into the model.
    /// </summary>
    private bool areColumnTypesValid;
    private Module module;
    private DbDataConnectorBase connector;
    private DataReaderDispatcher dispatcher;
    /// <summary>
    /// Columns of the selected table as last loaded; CreateItems turns each into an item, and it is
    /// empty (never null) after a reset or a failed load.
    /// </summary>
    private List<DbColumn> columns;
    /// <summary>
    /// Expression types keyed by expression name, from the dispatcher; CreateItems uses them to
    /// type expression items.
    /// </summary>
    private Dictionary<string, DbColumnType> expressionTypes;
    /// <summary>
    /// Result types of aggregated items keyed by item name; rebuilt by LoadAggregatedTypes and read
    /// by CreateItems and UpdateAggregations.
    /// </summary>
    private Dictionary<string, DbColumnType> aggregatedTypes;
    private SqlQueryModel queryModel;
    /// <summary>
    /// True only while LoadModelAsync runs; handlers check it so that loading control values does
    /// not clear the model's select items, store items or start previews.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Replaced as a whole by CreateItems; the PropertyChanged subscription is moved to each new
    /// instance and detached from the old one.
    /// </summary>
    private QueryItemCollection items;
    /// <summary>
    /// Cache of item collections keyed by connector and table, written by StoreItems and read back
    /// by TryRestoreItems.
    /// </summary>
    private ItemStore itemStore = new ItemStore();
    private ParameterProvider dataSourceContext;
    private MetaDataset metaDataset;

    public event EventHandler QueryChanged;

    public event EventHandler Refreshed;

    public event EventHandler QueryStarted;

    public event EventHandler QueryCancelled;

    public event ErrorEventHandler ExceptionRaised;

    public event EventHandler ColumnsChanged;

    public event ErrorEventHandler2 ErrorRaised;

    /// <summary>
    /// Exceptions here are reported through ErrorRaised rather than thrown, so the control is still
    /// created even if some wiring fails.
    /// </summary>
    public QueryBuilderPanel()
    {
      try
      {
        InitializeComponent();
        RowLimitInput.RestoreValue();
        ExpressionPane.tsl(false);
        // These callbacks are evaluated each time they are called, so the answer follows whichever
        // condition tab and mode are active at that moment.
        ExpressionPane.tsc(new Func<QueryBuilderItem, bool>(IsItemAccepted));
        SourceItemsPane.tos(new Func<QueryBuilderItem, bool>(IsItemAccepted));
        SourceItemsPane.tou(new Func<DbColumnType, bool>(IsColumnTypeAccepted));
        SourceItemsPane.tow(new Action(ReloadItems));
        // Both mode selectors get the same two-entry list, and the selected index is cast straight
        // to QueryConditionType by GetWhereConditionType and GetHavingConditionType.
        WhereModeSelector.adrg(new string[2]
        {
          StringLookup.beh(-1811322897),
          StringLookup.beh(-1811323108)
        });
        HavingModeSelector.adrg(new string[2]
        {
          StringLookup.beh(-1811322897),
          StringLookup.beh(-1811323108)
        });
        // Both condition editors are handed the same three controls.
        WhereEditor.aait(new Control[3]{ SourceItemsPane, PreviewGrid, ExpressionPane });
        HavingEditor.aait(new Control[3]{ SourceItemsPane, PreviewGrid, ExpressionPane });
        PreviewGrid.vtt(new Func<QueryBuilderItem, bool>(IsItemAccepted));
        PreviewGrid.vtv(new Func<DbColumnType, bool>(IsColumnTypeAccepted));
        UpdateVisibility();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    public bool AreColumnTypesValid()
    {
      return areColumnTypesValid;
    }

    private void SetColumnTypesValid(bool value)
    {
      areColumnTypesValid = value;
    }

    public Module GetModule()
    {
      return module;
    }

    public void SetModule(Module value)
    {
      module = value;
    }

    /// <summary>
    /// Callers cannot await this async void method, and its exceptions are not caught here. It
    /// replaces the connector and dispatcher, re-feeds the SQL dialect to every pane, then reloads
    /// the table list and rebuilds items.
    /// </summary>
    public async void ApplyConnectorAsync(DbDataConnectorBase dataConnector, bool refreshAll)
    {
      // Pending work on the old dispatcher is cancelled before it is disposed, so nothing is still
      // reading from the old one once it is replaced.
      CancelAllOperations();
      connector = dataConnector;
      if (dispatcher != null && dispatcher.IsAsyncOperationInProgress())
        dispatcher.CancelAll();
      dispatcher?.Dispose();
      PreviewGrid.vuf();
      if (connector == null)
      {
        dispatcher = null;
      }
      else
      {
        try
        {
          dispatcher = new DataReaderDispatcher(connector);
        }
        catch (Exception)
        {
          // If the dispatcher cannot be built it stays null, so the panes receive a null dialect
          // and the loaders below return early.
          dispatcher = null;
        }
      }
      SourceItemsPane.too(dispatcher?.SqlDialect);
      ExpressionPane.tsa(dispatcher?.SqlDialect);
      WhereEditor.gay(dispatcher);
      HavingEditor.gay(dispatcher);
      PreviewGrid.vtp(dispatcher?.SqlDialect);
      SourceItemsPane.tpe();
      // IsAggregationSupported answers true when there is no dispatcher.
      SourceItemsPane.toq(IsAggregationSupported());
      PreviewGrid.vtr(IsAggregationSupported());
      // With refreshAll only the table selector reloads; otherwise column types load at the same
      // time as the table list.
      if (refreshAll)
        await TableSelector.abkw(connector, dispatcher);
      else
        await Task.WhenAll(new Task[2]{ TableSelector.abkw(connector, dispatcher), LoadColumnTypesAsync() });
      // Runs after both tasks so that CreateItems sees the freshly loaded columns.
      RebuildItems();
    }

    /// <summary>
    /// Resets the caches first, so an early return, cancellation or failure leaves CreateItems with
    /// empty lists. Columns load first, then expression types; aggregated types are computed only
    /// after both succeed. Cancellation is swallowed and leaves the validity flag false. The
    /// finally block always re-enables the editors and hands the columns, possibly empty, to the
    /// expression pane.
    /// </summary>
    private async Task LoadColumnTypesAsync()
    {
      SetColumnTypesValid(false);
      columns = new List<DbColumn>();
      expressionTypes = new Dictionary<string, DbColumnType>();
      try
      {
        // Needs a model, a dispatcher and a non-empty table; otherwise it returns with empty
        // caches, and the finally block still runs.
        if (queryModel == null || dispatcher == null || GetSelectedTable() == null || GetSelectedTable().IsEmpty)
          return;
        // A column or expression-type fetch still running from an earlier call is cancelled before
        // new ones start.
        if (dispatcher.IsGetColumnsInProgress())
          dispatcher.CancelGetColumns(false);
        if (dispatcher.IsGetExpressionTypesInProgress())
          dispatcher.CancelGetExpressionTypes(false);
        SourceItemsPane.tpc();
        // aaiu on the editors is paired with aaiv in the finally block, so every path that reaches
        // this point calls both.
        WhereEditor.aaiu();
        HavingEditor.aaiu();
        columns = await dispatcher.GetColumnsAsync(GetSelectedTable(), false, 0);
        // Dereferences dataSourceContext, so SetDataSourceContext must be called before a table is
        // loaded.
        expressionTypes = await dispatcher.GetExpressionTypesAsync(queryModel, dataSourceContext.__n5ce9b2097550f887c6b03b96(), false, 0);
        SetColumnTypesValid(true);
        LoadAggregatedTypes();
        OnColumnsChanged();
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        SourceItemsPane.tpd();
        // The new exception carries the original message after a lookup prefix and uses the
        // original's inner exception, not the original itself, as its inner exception.
        OnExceptionRaised(new Exception(StringLookup.beh(-1811322987) + ex.Message, ex.InnerException));
      }
      finally
      {
        SourceItemsPane.tpd();
        ExpressionPane.trx(columns);
        WhereEditor.aaiv();
        HavingEditor.aaiv();
      }
    }

    /// <summary>
    /// Lighter reload used after expression edits: only expressionTypes is replaced. Columns,
    /// aggregated types and the validity flag are left as they are.
    /// </summary>
    private async Task LoadExpressionTypesAsync()
    {
      expressionTypes = new Dictionary<string, DbColumnType>();
      if (queryModel == null || dispatcher == null || GetSelectedTable() == null || GetSelectedTable().IsEmpty)
        return;
      try
      {
        if (dispatcher.IsGetExpressionTypesInProgress())
          dispatcher.CancelGetExpressionTypes(false);
        WhereEditor.aaiu();
        HavingEditor.aaiu();
        expressionTypes = await dispatcher.GetExpressionTypesAsync(queryModel, dataSourceContext.__n5ce9b2097550f887c6b03b96(), false, 0);
        OnColumnsChanged();
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        SourceItemsPane.tpd();
        OnExceptionRaised(new Exception(StringLookup.beh(-1811322918) + ex.Message, ex.InnerException));
      }
      finally
      {
        WhereEditor.aaiv();
        HavingEditor.aaiv();
      }
    }

    /// <summary>
    /// Synchronous. On failure the dictionary stays empty because the assignment only happens on
    /// success, and the error is reported rather than thrown.
    /// </summary>
    private void LoadAggregatedTypes()
    {
      aggregatedTypes = new Dictionary<string, DbColumnType>();
      if (queryModel == null || dispatcher == null || GetSelectedTable() == null || GetSelectedTable().IsEmpty)
        return;
      try
      {
        aggregatedTypes = dispatcher.GetAggregatedColumnTypes(queryModel);
      }
      catch (Exception ex)
      {
        OnExceptionRaised(new Exception(StringLookup.beh(-1811323123) + ex.Message, ex.InnerException));
      }
    }

    /// <summary>
    /// Trims the text. If it equals the keyword alone (ignoring case) the result is empty;
    /// otherwise every leading copy of keyword plus the lookup suffix is removed. For example, the
    /// keyword by itself padded with spaces gives "", and the prefix repeated twice before a
    /// condition is stripped twice, leaving only the condition.
    /// </summary>
    public string StripConditionPrefix(string keyword, string text)
    {
      string str = keyword + StringLookup.beh(-1811190822);
      text = text.Trim();
      if (StringUtil.AreStringsEqualCaseInsensitive(text, keyword))
        text = string.Empty;
      else
      {
        while (text.StartsWith(str, StringComparison.InvariantCultureIgnoreCase))
          text = text.Substring(str.Length).Trim();
      }
      return text;
    }

    /// <summary>
    /// Recomputes every visibility from current state, so it can be called after any change. A null
    /// items collection hides the aggregate notice and the reorder button.
    /// </summary>
    public void UpdateVisibility()
    {
      WpfUtil.SetVisibility(GetSelectedTable() != null, (UIElement) SourceItemsPane, (UIElement) ExpressionPane, (UIElement) PreviewContainer);
      WpfUtil.SetVisibility(!GetSelectAllRows(), (UIElement) RowLimitInput, (UIElement) RowLimitLabel);
      WpfUtil.SetVisibility(GetWhereConditionType() == QueryConditionType.Simple, (UIElement) WhereEmptyNotice);
      WpfUtil.SetVisibility(items != null && items.HasAggregations, (UIElement) AggregateNotice);
      WpfUtil.SetVisibility(items != null && items.CanReorder, (UIElement) ReorderButton);
      ExpressionPane.tsi();
      WhereEditor.__n8e6ebf980b0a23994745656c();
      HavingEditor.__n8e6ebf980b0a23994745656c();
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: the table selector, the source pane, then
    /// the row limit, which is checked only when rows are limited and validateRowLimit is true. The
    /// editors in Simple mode then get aaiq before true is returned.
    /// </summary>
    public bool ValidateInputs(bool validateRowLimit)
    {
      if (!TableSelector.abkp(StringLookup.beh(-1811199340), (Window) null))
        return false;
      if (!SourceItemsPane.tpf() || !GetSelectAllRows() && (validateRowLimit && !RowLimitInput.Validate(StringLookup.beh(-1811323047), null)))
        return false;
      if (GetWhereConditionType() == QueryConditionType.Simple)
        WhereEditor.aaiq();
      if (GetHavingConditionType() == QueryConditionType.Simple)
        HavingEditor.aaiq();
      return true;
    }

    /// <summary>
    /// Needs a table value and, when rows are limited, a row-limit number; generating SQL is
    /// refused otherwise.
    /// </summary>
    private bool CanGenerateSql()
    {
      if (TableSelector.abkr() == null || !TableSelector.abkr().HasValue)
        return false;
      if (!GetSelectAllRows() && (RowLimitInput.TypifiedNumber == null || !RowLimitInput.TypifiedNumber.HasValue))
        return false;
      return true;
    }

    /// <summary>
    /// Panes learn the new table first. Outside a load, the model's select items are cleared, so
    /// CreateItems will include every column; a stored collection is restored if one exists. Column
    /// types are then reloaded and items rebuilt against the new columns.
    /// </summary>
    private async void OnTableChanged(object sender, EventArgs e)
    {
      try
      {
        ExpressionPane.trv(GetSelectedTable());
        WhereEditor.gaw(GetSelectedTable());
        HavingEditor.gaw(GetSelectedTable());
        if (!isLoading)
        {
          columns = new List<DbColumn>();
          queryModel.SelectItems.Clear();
          if (!TryRestoreItems())
            RebuildItems();
        }
        UpdateVisibility();
        SourceItemsPane.tpe();
        await LoadColumnTypesAsync();
        RebuildItems();
        CheckTableExists();
      }
      catch (Exception ex)
      {
        // Errors from the async steps are caught here as well, because the awaits are inside the
        // try.
        OnErrorRaised(ex, null);
      }
    }

    private void OnRefreshRequested(object sender, EventArgs e)
    {
      RefreshPreview();
    }

    private void OnColumnsLoaded(object sender, EventArgs e)
    {
      WhereEditor.aaiv();
      HavingEditor.aaiv();
      UpdateVisibility();
      OnColumnsChanged();
    }

    /// <summary>
    /// Re-enables the editors just as the success path does, then reports the failure with a lookup
    /// prefix.
    /// </summary>
    private void OnColumnsLoadFailed(object sender, ExceptionEventArgs e)
    {
      WhereEditor.aaiv();
      HavingEditor.aaiv();
      UpdateVisibility();
      OnExceptionRaised(new Exception(StringLookup.beh(-1811323016) + e.gqg().Message, e.gqg().InnerException));
    }

    private void OnOptionClicked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (isLoading)
          return;
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnRowLimitChanged(object sender, EventArgs e)
    {
      try
      {
        if (isLoading)
          return;
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnAllRowsClicked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (isLoading)
          return;
        UpdateVisibility();
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewRowsSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (!IsInitialized || isLoading)
          return;
        // Maps the combo index to a row count; for example index 2 gives 10000. SetPreviewRows
        // then finds that count in SqlQueryModel.PreviewRowsValues to set the index again.
        SetPreviewRows(HelperUtil.Choose<int>(PreviewRowsCombo.SelectedIndex, new int[4]{ 100, 1000, 10000, 100000 }));
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    /// <summary>
    /// Lets items.epx run on the current collection, then refreshes visibility and the preview.
    /// </summary>
    private void OnResetItemsClicked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (items == null)
          return;
        items.epx();
        UpdateVisibility();
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    /// <summary>
    /// The dialog works on the list of included items; only when it returns true is the list passed
    /// back through items.epu and the preview rerun.
    /// </summary>
    private void OnReorderClicked(object sender, RoutedEventArgs e)
    {
      List<QueryBuilderItem> list = items.IncludedItems;
      if (!ItemSelectionDialog<QueryBuilderItem>.fob(list, StringLookup.beh(-1811324784), null, StringLookup.beh(-1811198369), new Func<QueryBuilderItem, ImageSource>(GetItemImage), new Func<QueryBuilderItem, string>(GetItemTypeName), Window.GetWindow((DependencyObject) this)))
        return;
      items.epu(list);
      RefreshPreview();
    }

    /// <summary>
    /// Items with an aggregation show the aggregated image and type name, so the reorder dialog
    /// shows the type the query will actually return.
    /// </summary>
    private ImageSource GetItemImage(QueryBuilderItem item)
    {
      if (!item.HasAggregation)
        return item.Image;
      return item.AggregatedImage;
    }

    private string GetItemTypeName(QueryBuilderItem item)
    {
      if (!item.HasAggregation)
        return item.ColumnTypeName;
      return item.AggregatedTypeName;
    }

    /// <summary>
    /// Given to SourceItemsPane as a callback in the constructor; it reloads types, rebuilds items
    /// and reruns the preview.
    /// </summary>
    private async void ReloadItems()
    {
      await LoadColumnTypesAsync();
      RebuildItems();
      RefreshPreview();
    }

    /// <summary>
    /// Reports only when the table is a text expression that has a value but resolves to an empty
    /// table, and the selector is not already flagging it as missing.
    /// </summary>
    private void CheckTableExists()
    {
      if (TableSelector.abkr().Type != TypifiedTextType.TextExpression || !TableSelector.abkr().HasValue || !GetSelectedTable().IsEmpty || TableSelector.IsMissing)
        return;
      OnExceptionRaised(new Exception(StringLookup.beh(-1811324753)));
    }

    private DbTable GetSelectedTable()
    {
      return TableSelector.abkt();
    }

    /// <summary>
    /// The checkbox holds the opposite of this flag, and SetSelectAllRows writes the negation, so
    /// the two stay consistent.
    /// </summary>
    private bool GetSelectAllRows()
    {
      return !AllRowsCheckBox.IsChecked.Value;
    }

    private void SetSelectAllRows(bool value)
    {
      AllRowsCheckBox.IsChecked = new bool?(!value);
    }

    private TypifiedNumber GetRowLimit()
    {
      return RowLimitInput.TypifiedNumber;
    }

    private void SetRowLimit(TypifiedNumber value)
    {
      RowLimitInput.TypifiedNumber = value;
    }

    public int GetPreviewRows()
    {
      // Same index-to-count mapping as OnPreviewRowsSelectionChanged: 0→100, 1→1000, 2→10000,
      // 3→100000.
      return HelperUtil.Choose<int>(PreviewRowsCombo.SelectedIndex, new int[4]{ 100, 1000, 10000, 100000 });
    }

    public void SetPreviewRows(int rows)
    {
      PreviewRowsCombo.SelectedIndex = Array.IndexOf<int>(SqlQueryModel.PreviewRowsValues, rows);
    }

    public string GetColumnPaneWidth()
    {
      return ConfigurationUtil.GridLengthToString(LeftColumn.Width);
    }

    /// <summary>
    /// The string is parsed by ConfigurationUtil, which applies the result through
    /// ApplyColumnPaneWidth.
    /// </summary>
    public void SetColumnPaneWidth(string value)
    {
      ConfigurationUtil.SetGridLengthFromString(value, new Action<GridLength>(ApplyColumnPaneWidth));
    }

    public string GetRowPaneHeight()
    {
      return ConfigurationUtil.GridLengthToString(WhereRow.Height);
    }

    public void SetRowPaneHeight(string value)
    {
      ConfigurationUtil.SetGridLengthFromString(value, new Action<GridLength>(ApplyRowPaneHeight));
    }

    private void ApplyColumnPaneWidth(GridLength length)
    {
      LeftColumn.Width = length;
    }

    private void ApplyRowPaneHeight(GridLength length)
    {
      WhereRow.Height = length;
    }

    /// <summary>
    /// Uses WHERE when its tab is selected and HAVING otherwise. It returns null when that clause
    /// is in Advanced mode, so callers using ?. ignore drops and picks, and the acceptance checks
    /// answer false.
    /// </summary>
    private IConditionPane GetActiveConditionPane()
    {
      if (ConditionTabs.SelectedItem == WhereTab)
      {
        if (GetWhereConditionType() != QueryConditionType.Simple)
          return null;
        return WhereEditor;
      }
      if (GetHavingConditionType() != QueryConditionType.Simple)
        return null;
      return HavingEditor;
    }

    private bool IsItemAccepted(QueryBuilderItem item)
    {
      return GetActiveConditionPane()?.__n65c78447bb5c5733275bb42a(item) ?? false;
    }

    private bool IsColumnTypeAccepted(DbColumnType columnType)
    {
      return GetActiveConditionPane()?.gaz(columnType) ?? false;
    }

    /// <summary>
    /// Without a dispatcher aggregation is treated as supported.
    /// </summary>
    private bool IsAggregationSupported()
    {
      if (dispatcher == null)
        return true;
      return dispatcher.IsColumnAggregationSupported();
    }

    /// <summary>
    /// With no table the grid is cleared. With AutoPreview off nothing happens. Otherwise the
    /// shared queryModel is rebuilt for preview and run, so queryModel must be set whenever a table
    /// is selected.
    /// </summary>
    private void RefreshPreview()
    {
      if (GetSelectedTable() == null)
      {
        PreviewGrid.vuf();
      }
      else
      {
        if (!queryModel.AutoPreview)
          return;
        BuildModel(queryModel, true);
        RunPreviewAsync(queryModel);
      }
    }

    /// <summary>
    /// An explicit preview: it ignores AutoPreview and skips the row-limit check, because
    /// BuildModel caps the rows for preview anyway.
    /// </summary>
    public void PreviewQuery()
    {
      if (!ValidateInputs(false))
        return;
      BuildModel(queryModel, true);
      RunPreviewAsync(queryModel);
    }

    /// <summary>
    /// Any earlier run is cancelled first, and the query runs on a clone, so later edits to the
    /// model do not affect it. With no select items the grid is bound with a null dataset and the
    /// row count is blanked. QueryCancelled is raised on success too, marking that the run has
    /// ended; a cancelled run raises nothing here.
    /// </summary>
    private async void RunPreviewAsync(SqlQueryModel query)
    {
      if (dispatcher == null || query == null)
        return;
      try
      {
        dispatcher?.CancelRunQuery();
        PreviewGrid.vvb();
        OnQueryStarted(EventArgs.Empty);
        Dataset dataset = null;
        if (query.SelectItems.Any<SqlSelectItem>())
          dataset = (await dispatcher.RunQueryAsync(new Query(query.Clone()), dataSourceContext.__n5ce9b2097550f887c6b03b96(), GetMetaDataset(), 0)).Dataset;
        PreviewGrid.vui(items);
        PreviewGrid.vuj(dataset);
        PreviewGrid.vvc();
        // Shows the returned row count, formatted by a lookup string and wrapped in parentheses.
        RowCountLabel.Text = dataset != null ? StringUtil.InParentheses(string.Format(StringLookup.beh(-1811323291), (object) dataset.Length)) : string.Empty;
        OnQueryCancelled(EventArgs.Empty);
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        // On failure the grid is cleared and shows the error message instead of throwing.
        PreviewGrid.vvc();
        PreviewGrid.vuf();
        PreviewGrid.vuh(ex.Message);
        RowCountLabel.Text = string.Empty;
        OnQueryCancelled(EventArgs.Empty);
      }
      finally
      {
        UpdateVisibility();
      }
    }

    /// <summary>
    /// Cancels only the running query, clears the grid and raises QueryCancelled itself, since the
    /// cancelled run raises nothing.
    /// </summary>
    public void CancelQuery()
    {
      if (dispatcher == null)
        return;
      dispatcher.CancelRunQuery();
      PreviewGrid.vvc();
      PreviewGrid.vuf();
      OnQueryCancelled(EventArgs.Empty);
    }

    public void CancelAllOperations()
    {
      if (dispatcher == null)
        return;
      dispatcher.CancelAll();
    }

    /// <summary>
    /// A null model is stored and the method returns before isLoading is set. Otherwise every
    /// control is filled from the model while isLoading is true. The table, columns and items are
    /// then loaded, and only after that is the flag cleared, so StoreItems and preview refreshes
    /// are skipped during the load.
    /// </summary>
    public async void LoadModelAsync(SqlQueryModel model)
    {
      queryModel = model;
      if (queryModel == null)
        return;
      // ActionValueFormatter.cft and cfs bracket the load, both called with OnRefreshed and the
      // root grid's children.
      ActionValueFormatter.cft(RootGrid.Children, new Action<EventArgs>(OnRefreshed), Array.Empty<string>());
      isLoading = true;
      // Resolves the table name through the data source context, which must already be set.
      DbTable table = new DbTable(queryModel.TableName.SafeGetTextValue(GetDataSourceContext().__n5ce9b2097550f887c6b03b96(), (MetaDataset) null));
      SetWhereConditionType(queryModel.WhereConditionType);
      WhereTextBox.Text = queryModel.Where;
      WhereEditor.gau(queryModel);
      WhereEditor.aaih(queryModel.WhereConditionTree);
      WhereEditor.gaw(table);
      WhereEditor.aaip();
      SetSelectAllRows(queryModel.SelectAllRows);
      SetRowLimit(queryModel.Rows.Clone());
      SetPreviewRows(queryModel.PreviewRows);
      DistinctCheckBox.IsChecked = new bool?(queryModel.UseDistinct);
      SetHavingConditionType(queryModel.HavingConditionType);
      HavingTextBox.Text = queryModel.Having;
      HavingEditor.gau(queryModel);
      HavingEditor.aaih(queryModel.HavingConditionTree);
      HavingEditor.gaw(table);
      HavingEditor.aaip();
      ExpressionPane.trv(table);
      ExpressionPane.trr(queryModel.Expressions);
      ExpressionPane.tsl(!CollectionUtil.IsListNullOrEmpty((IList) queryModel.Expressions));
      SourceItemsPane.tpe();
      // OnTableChanged is detached while the selector is set from the model; otherwise the change
      // would clear the model's select items and discard the saved column selection.
      TableSelector.dje_zPMT4AY2C_ejd -= new EventHandler(OnTableChanged);
      await Task.WhenAll(new Task[2]{ TableSelector.abks(queryModel.TableName), LoadColumnTypesAsync() });
      TableSelector.dje_zPMT4AY2C_ejd += new EventHandler(OnTableChanged);
      RebuildItems();
      CheckTableExists();
      isLoading = false;
      ActionValueFormatter.cfs(RootGrid.Children, new Action<EventArgs>(OnRefreshed), Array.Empty<string>());
      UpdateVisibility();
    }

    /// <summary>
    /// Writes the control state into the model and does nothing when items is null. Included items
    /// become select items in ModelOrdinal order. Each clause is stored either as text in Advanced
    /// mode or as a tree in Simple mode, and the other form is emptied. forPreview controls whether
    /// the row count is capped by the preview size.
    /// </summary>
    public void BuildModel(SqlQueryModel model, bool forPreview)
    {
      if (items == null)
        return;
      model.TableName = TableSelector.abkr();
      model.SelectItems.Clear();
      foreach (QueryBuilderItem item in items.OrderBy<QueryBuilderItem, int>(item => item.ModelOrdinal))
      {
        if (item.IsIncluded)
          model.SelectItems.Add(new SqlSelectItem(item.Type, item.Name, item.ColumnWidth, item.SortOrder, item.Aggregation, item.ColumnType));
      }
      model.Expressions = ExpressionPane.trq();
      model.WhereConditionType = GetWhereConditionType();
      if (GetWhereConditionType() == QueryConditionType.Advanced)
      {
        // Advanced text is stored without its leading clause keyword, so a typed keyword is not
        // repeated in the generated SQL.
        model.Where = StripConditionPrefix(StringLookup.beh(-1811324673), WhereTextBox.Text);
        model.WhereConditionTree = new ConditionTree();
      }
      else
      {
        model.WhereConditionTree = WhereEditor.aaig();
        model.Where = string.Empty;
      }
      model.PreviewRows = GetPreviewRows();
      // Resolved before the reset below, so within this call a reset limit is still null here and
      // the preview branch falls through to the raw TypifiedNumber, which now holds 100.
      int? safeIntValue = GetRowLimit().SafeGetIntValue(GetDataSourceContext().__n5ce9b2097550f887c6b03b96(), null);
      // An integer limit that does not resolve is reset to 100 in the input itself, and the input
      // is redrawn.
      if (!safeIntValue.HasValue && GetRowLimit().Type == TypifiedNumberType.IntNumber)
      {
        GetRowLimit().IntNumberValue = new int?(100);
        RowLimitInput.RefreshNumber();
      }
      if (forPreview)
      {
        // Caps the preview. For example, with 1000 preview rows a limit of 250 gives 250, a limit
        // of 5000 gives 1000, and all rows gives 1000; a negative or unresolved limit passes
        // through unchanged.
        if (GetSelectAllRows())
          model.Rows = new TypifiedNumber(model.PreviewRows);
        else if (safeIntValue.HasValue && safeIntValue.Value >= 0)
          model.Rows = new TypifiedNumber(safeIntValue.Value < model.PreviewRows ? safeIntValue.Value : model.PreviewRows);
        else
          model.Rows = GetRowLimit();
        model.SelectAllRows = false;
      }
      else
      {
        model.SelectAllRows = GetSelectAllRows();
        // When all rows are selected the model keeps whatever Rows value it already had.
        if (!GetSelectAllRows())
          model.Rows = GetRowLimit();
      }
      model.UseDistinct = DistinctCheckBox.IsChecked.Value;
      model.HavingConditionType = GetHavingConditionType();
      if (GetHavingConditionType() == QueryConditionType.Advanced)
      {
        model.Having = StripConditionPrefix(StringLookup.beh(-1811324685), HavingTextBox.Text);
        model.HavingConditionTree = new ConditionTree();
      }
      else
      {
        model.HavingConditionTree = HavingEditor.aaig();
        model.Having = string.Empty;
      }
      model.AreColumnAndExpressionTypesValid = AreColumnTypesValid();
    }

    /// <summary>
    /// Two property names trigger UpdateAggregations and a third reruns the preview. Refreshed is
    /// raised for every change.
    /// </summary>
    private void OnItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (HelperUtil.IsOneOf((object) e.PropertyName, new object[2]
      {
        StringLookup.beh(-1811324704),
        StringLookup.beh(-1811204204)
      }))
        UpdateAggregations();
      else if (e.PropertyName == StringLookup.beh(-1811324911))
        RefreshPreview();
      OnRefreshed(EventArgs.Empty);
    }

    /// <summary>
    /// The order matters: BindItems needs the new collection that CreateItems has just built.
    /// </summary>
    private void RebuildItems()
    {
      CreateItems();
      BindItems();
    }

    /// <summary>
    /// Builds one item per table column, per model column missing from the table, and per
    /// expression. Items are keyed by name and type, so a column and an expression may share a
    /// name. A second column with the same name, or a duplicate expression name, makes
    /// Dictionary.Add throw ArgumentException. Without a dispatcher or a model the collection is
    /// empty.
    /// </summary>
    private void CreateItems()
    {
      if (dispatcher == null || queryModel == null)
      {
        items = new QueryItemCollection();
      }
      else
      {
        Dictionary<Tuple<string, SqlSelectItemType>, QueryBuilderItem> dictionary = new Dictionary<Tuple<string, SqlSelectItemType>, QueryBuilderItem>();
        int num1 = 1;
        if (!CollectionUtil.IsListNullOrEmpty((IList) columns))
        {
          foreach (DbColumn dbColumn in columns)
          {
            QueryBuilderItem queryBuilderItem = new QueryBuilderItem()
            {
              Name = dbColumn.Name,
              ColumnType = dbColumn.DataType,
              ColumnNativeType = dbColumn.NativeType,
              Ordinal = num1++
            };
            // Columns in the model keep the model's position and settings. If the model selects
            // other columns, this one is excluded. If the model selects nothing, all columns are
            // included in table order. For example, with columns A, B, C and a model selecting C
            // then A, C gets ModelOrdinal 0, A gets 1, and B is excluded.
            SqlSelectItem sqlSelectItem = queryModel.SelectItems.FindColumn(dbColumn.Name);
            if (sqlSelectItem != null)
            {
              queryBuilderItem.ModelOrdinal = queryModel.SelectItems.IndexOf(sqlSelectItem);
              queryBuilderItem.IsIncluded = true;
              queryBuilderItem.SortOrder = sqlSelectItem.SortOrder;
              queryBuilderItem.Aggregation = sqlSelectItem.Aggregation;
              queryBuilderItem.ColumnWidth = sqlSelectItem.ColumnWidth;
            }
            else if (queryModel.SelectItems.Count > 0)
              queryBuilderItem.IsIncluded = false;
            else
            {
              // Ordinal starts at 1 while IndexOf gives 0-based positions, so this branch uses
              // table order only when the model has no select items to compete with.
              queryBuilderItem.ModelOrdinal = queryBuilderItem.Ordinal;
              queryBuilderItem.IsIncluded = true;
            }
            if (aggregatedTypes != null && aggregatedTypes.ContainsKey(queryBuilderItem.Name))
              queryBuilderItem.AggregatedType = aggregatedTypes[queryBuilderItem.Name];
            dictionary.Add(new Tuple<string, SqlSelectItemType>(queryBuilderItem.Name, SqlSelectItemType.Column), queryBuilderItem);
          }
        }
        // Model columns not found in the table become IsMissing items that stay included, so a
        // saved selection is not silently dropped.
        foreach (SqlSelectItem column in queryModel.SelectItems.Columns)
        {
          if (!dictionary.ContainsKey(new Tuple<string, SqlSelectItemType>(column.Name, SqlSelectItemType.Column)))
          {
            QueryBuilderItem queryBuilderItem = new QueryBuilderItem()
            {
              Name = column.Name,
              IsIncluded = true,
              IsMissing = true,
              Ordinal = num1++,
              SortOrder = column.SortOrder,
              Aggregation = column.Aggregation,
              ColumnWidth = column.ColumnWidth,
              ModelOrdinal = queryModel.SelectItems.IndexOf(column)
            };
            dictionary.Add(new Tuple<string, SqlSelectItemType>(queryBuilderItem.Name, SqlSelectItemType.Column), queryBuilderItem);
          }
        }
        // Expressions are numbered separately, again starting at 1; an expression is included only
        // if the model already selects it.
        int num2 = 1;
        foreach (SqlExpression expression in queryModel.Expressions)
        {
          SqlSelectItem sqlSelectItem = queryModel.SelectItems.FindExpression(expression.Name);
          QueryBuilderItem queryBuilderItem = new QueryBuilderItem()
          {
            Name = expression.Name,
            Type = SqlSelectItemType.Expression,
            Expression = expression.Expression,
            Ordinal = num2++
          };
          if (expressionTypes != null && expressionTypes.ContainsKey(queryBuilderItem.Name))
            queryBuilderItem.ColumnType = expressionTypes[queryBuilderItem.Name];
          if (aggregatedTypes != null && aggregatedTypes.ContainsKey(queryBuilderItem.Name))
            queryBuilderItem.AggregatedType = aggregatedTypes[queryBuilderItem.Name];
          if (sqlSelectItem != null)
          {
            queryBuilderItem.ModelOrdinal = queryModel.SelectItems.IndexOf(sqlSelectItem);
            queryBuilderItem.IsIncluded = true;
            queryBuilderItem.SortOrder = sqlSelectItem.SortOrder;
            queryBuilderItem.Aggregation = sqlSelectItem.Aggregation;
            queryBuilderItem.ColumnWidth = sqlSelectItem.ColumnWidth;
          }
          else
            queryBuilderItem.IsIncluded = false;
          dictionary.Add(new Tuple<string, SqlSelectItemType>(queryBuilderItem.Name, SqlSelectItemType.Expression), queryBuilderItem);
        }
        // Detaches from the old collection so it no longer triggers UpdateAggregations or previews
        // once it is replaced.
        if (items != null)
          items.PropertyChanged -= new PropertyChangedEventHandler(OnItemsPropertyChanged);
        items = new QueryItemCollection((IEnumerable<QueryBuilderItem>) Enumerable.OrderBy<QueryBuilderItem, int>((IEnumerable<QueryBuilderItem>) dictionary.Values, new Func<QueryBuilderItem, int>(item =>
        {
          return item.ModelOrdinal;
        })));
        items.PropertyChanged += new PropertyChangedEventHandler(OnItemsPropertyChanged);
      }
    }

    /// <summary>
    /// Hands the same collection to every pane so all of them edit shared items, stores it for this
    /// table, then reruns the preview.
    /// </summary>
    private void BindItems()
    {
      SourceItemsPane.toz(items);
      SourceItemsPane.tpb();
      ExpressionPane.tsm(items);
      WhereEditor.gbc(items);
      HavingEditor.gbc(items);
      PreviewGrid.vui(items);
      StoreItems();
      RefreshPreview();
    }

    /// <summary>
    /// Writes the current aggregations into the shared model (non-preview form) so the dispatcher
    /// can compute result types from them. Any item without a computed type is reset to Unknown
    /// rather than keeping an old value.
    /// </summary>
    private void UpdateAggregations()
    {
      BuildModel(queryModel, false);
      LoadAggregatedTypes();
      foreach (QueryBuilderItem queryBuilderItem in items)
      {
        if (aggregatedTypes != null && aggregatedTypes.ContainsKey(queryBuilderItem.Name))
          queryBuilderItem.AggregatedType = aggregatedTypes[queryBuilderItem.Name];
        else
          queryBuilderItem.AggregatedType = DbColumnType.Unknown;
      }
      HavingEditor.gba();
      UpdateVisibility();
      RefreshPreview();
    }

    /// <summary>
    /// The lookup key is the connector name, its shared flag, and the table's schema and name. It
    /// returns true only when the store has a collection for that key.
    /// </summary>
    private bool TryRestoreItems()
    {
      if (connector != null && GetSelectedTable() != null)
      {
        items = itemStore.eja(connector.Name, connector.IsShared, GetSelectedTable().Schema, GetSelectedTable().Name);
        return items != null;
      }
      return false;
    }

    /// <summary>
    /// Skipped while loading, so filling controls from a model does not overwrite the stored
    /// collection.
    /// </summary>
    private void StoreItems()
    {
      if (isLoading || connector == null || GetSelectedTable() == null)
        return;
      itemStore.ejb(connector.Name, connector.IsShared, GetSelectedTable().Schema, GetSelectedTable().Name, items);
    }

    /// <summary>
    /// On switching to Advanced, the editor's condition is first copied into the text box. The
    /// handler is detached around the selector write so any change event that write raises does not
    /// re-enter it.
    /// </summary>
    private void OnWhereModeChanged(object sender, EventArgs e)
    {
      try
      {
        if (GetWhereConditionType() == QueryConditionType.Advanced)
          SyncWhereTextFromEditor();
        WhereModeSelector.dje_zUENQQF2SLFYXD4Q_ejd -= new EventHandler(OnWhereModeChanged);
        SetWhereConditionType((QueryConditionType) WhereModeSelector.adrs());
        WhereModeSelector.dje_zUENQQF2SLFYXD4Q_ejd += new EventHandler(OnWhereModeChanged);
        UpdateVisibility();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnWhereInputChanged(object sender, EventArgs e)
    {
      OnQueryChanged(e);
    }

    /// <summary>
    /// Refreshed is always raised; the preview reruns only when WhereEditor.aaii returns true.
    /// </summary>
    private void OnWhereConditionChanged(object sender, EventArgs e)
    {
      try
      {
        OnRefreshed(EventArgs.Empty);
        if (!WhereEditor.aaii())
          return;
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnWhereEditorError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e);
    }

    private void OnWhereTextError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e.GetException(), e.GetMessage());
    }

    /// <summary>
    /// Takes the editor's text only when afhl succeeds and the text is non-empty. If the box
    /// already holds different non-empty text, the confirmation through ErrorReporter.jqu must
    /// return true before it is overwritten.
    /// </summary>
    private void SyncWhereTextFromEditor()
    {
      string newText;
      if (!WhereEditor.afhl(out newText) || string.IsNullOrEmpty(newText))
        return;
      if (!string.IsNullOrEmpty(WhereTextBox.Text) && WhereTextBox.Text != newText && !ErrorReporter.jqu(StringLookup.beh(-1811324927), (DependencyObject) this))
        return;
      WhereTextBox.Text = newText;
    }

    public QueryConditionType GetWhereConditionType()
    {
      return (QueryConditionType) WhereModeSelector.adrs();
    }

    /// <summary>
    /// The selector index is the enum's integer value. Simple mode shows the editor; Advanced shows
    /// the text box, its border and its label.
    /// </summary>
    public void SetWhereConditionType(QueryConditionType type)
    {
      WhereModeSelector.adrt((int) type);
      WpfUtil.SetVisibility(type == QueryConditionType.Simple, (UIElement) WhereEditor);
      WpfUtil.SetVisibility(type == QueryConditionType.Advanced, (UIElement) WhereTextBorder, (UIElement) WhereTextBox, (UIElement) WhereTextLabel);
    }

    private void OnHelpClicked(object sender, RoutedEventArgs e)
    {
      try
      {
        HelpWindow.jir(StringLookup.beh(-1811324836), StringLookup.beh(-1811324805), 3, 730.0, 485.0, null, Window.GetWindow((DependencyObject) this));
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    /// <summary>
    /// Same sequence as OnWhereModeChanged, applied to the HAVING selector and editor.
    /// </summary>
    private void OnHavingModeChanged(object sender, EventArgs e)
    {
      try
      {
        if (GetHavingConditionType() == QueryConditionType.Advanced)
          SyncHavingTextFromEditor();
        HavingModeSelector.dje_zUENQQF2SLFYXD4Q_ejd -= new EventHandler(OnHavingModeChanged);
        SetHavingConditionType((QueryConditionType) HavingModeSelector.adrs());
        HavingModeSelector.dje_zUENQQF2SLFYXD4Q_ejd += new EventHandler(OnHavingModeChanged);
        UpdateVisibility();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnHavingTextError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e.GetException(), e.GetMessage());
    }

    private void OnHavingConditionChanged(object sender, EventArgs e)
    {
      try
      {
        OnRefreshed(EventArgs.Empty);
        if (!HavingEditor.aaii())
          return;
        RefreshPreview();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnHavingInputChanged(object sender, EventArgs e)
    {
      OnQueryChanged(e);
    }

    private void OnHavingEditorError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e);
    }

    /// <summary>
    /// Same overwrite rule as SyncWhereTextFromEditor, with the text taken from HavingEditor.rqg.
    /// </summary>
    private void SyncHavingTextFromEditor()
    {
      string newText;
      if (!HavingEditor.rqg(out newText) || string.IsNullOrEmpty(newText))
        return;
      if (!string.IsNullOrEmpty(HavingTextBox.Text) && HavingTextBox.Text != newText && !ErrorReporter.jqu(StringLookup.beh(-1811324927), (DependencyObject) this))
        return;
      HavingTextBox.Text = newText;
    }

    public QueryConditionType GetHavingConditionType()
    {
      return (QueryConditionType) HavingModeSelector.adrs();
    }

    public void SetHavingConditionType(QueryConditionType type)
    {
      HavingModeSelector.adrt((int) type);
      WpfUtil.SetVisibility(type == QueryConditionType.Simple, (UIElement) HavingEditor);
      WpfUtil.SetVisibility(type == QueryConditionType.Advanced, (UIElement) HavingTextBorder, (UIElement) HavingTextBox, (UIElement) HavingTextLabel);
    }

    /// <summary>
    /// Paired with OnItemsUpdated: unsubscribing during a bulk update stops each item change from
    /// triggering UpdateAggregations or a preview, and one refresh follows at the end.
    /// </summary>
    private void OnItemsUpdating(object sender, EventArgs e)
    {
      if (items == null)
        return;
      items.PropertyChanged -= new PropertyChangedEventHandler(OnItemsPropertyChanged);
    }

    private void OnItemsUpdated(object sender, EventArgs e)
    {
      if (items != null)
        items.PropertyChanged += new PropertyChangedEventHandler(OnItemsPropertyChanged);
      UpdateVisibility();
      if (!isLoading)
        RefreshPreview();
      OnRefreshed(EventArgs.Empty);
    }

    /// <summary>
    /// Source-pane inserts go to the active condition editor and are dropped when that clause is in
    /// Advanced mode.
    /// </summary>
    private void OnSourceItemInserted(object sender, ObjectEventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.__n81dedc75d69c2619e4150ae7((QueryBuilderItem) e.Object);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnSourceItemPicked(object sender, ObjectEventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.gbd((QueryBuilderItem) e.Object);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnSourceItemsError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e);
    }

    private void OnExpressionsRefreshed(object sender, EventArgs e)
    {
      RefreshPreview();
    }

    private void OnExpressionDragStarted(object sender, EventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.aair();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnExpressionDragEnded(object sender, EventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.aais();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    /// <summary>
    /// New expressions need their types before CreateItems can type them.
    /// </summary>
    private async void OnExpressionAdded(object sender, ObjectEventArgs<SqlExpression> e)
    {
      await LoadExpressionTypesAsync();
      RebuildItems();
    }

    /// <summary>
    /// A rename is applied to the Simple editors and to the model's select items before the
    /// rebuild, so CreateItems finds the expression under its new name and keeps it included.
    /// </summary>
    private async void OnExpressionRenamed(object sender, ObjectEventArgs<Tuple<SqlExpression, string>> e)
    {
      string newName = e.Object.Item1.Name;
      string oldName = e.Object.Item2;
      if (newName != oldName)
      {
        if (GetWhereConditionType() == QueryConditionType.Simple)
          WhereEditor.aaio(oldName, newName);
        if (GetHavingConditionType() == QueryConditionType.Simple)
          HavingEditor.aaio(oldName, newName);
        queryModel.SelectItems.RenameExpression(oldName, newName);
      }
      await LoadExpressionTypesAsync();
      RebuildItems();
    }

    private async void OnExpressionTextChanged(object sender, StringEventArgs e)
    {
      await LoadExpressionTypesAsync();
      RebuildItems();
    }

    /// <summary>
    /// Expanded the row is 110 high with a minimum of 90; collapsed it is 30 with no minimum. The
    /// splitter works only when expanded.
    /// </summary>
    private void OnExpressionPaneToggled(object sender, EventArgs e)
    {
      if (ExpressionPane.tsk())
      {
        ExpressionRow.Height = new GridLength(110.0);
        ExpressionRow.MinHeight = 90.0;
      }
      else
      {
        ExpressionRow.Height = new GridLength(30.0);
        ExpressionRow.MinHeight = 0.0;
      }
      PaneSplitter.IsEnabled = ExpressionPane.tsk();
    }

    /// <summary>
    /// The drag carries the expression in parentheses as text and the item itself under a lookup
    /// format. The active editor is bracketed with aair and aais around DragDrop.DoDragDrop, which
    /// blocks until the drag ends.
    /// </summary>
    private void OnExpressionMouseMove(object sender, MouseEventArgs e)
    {
      try
      {
        QueryBuilderItem queryBuilderItem = ExpressionPane.tsn();
        if (queryBuilderItem == null)
          return;
        DataObject data = new DataObject();
        data.SetData((object) StringUtil.InParentheses(queryBuilderItem.Expression));
        data.SetData(StringLookup.beh(-1811169586), (object) queryBuilderItem);
        GetActiveConditionPane()?.aair();
        DragDrop.DoDragDrop((DependencyObject) ExpressionPane, (object) data, DragDropEffects.Move);
        GetActiveConditionPane()?.aais();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnExpressionPaneError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e);
    }

    private void OnExpressionItemInserted(object sender, ObjectEventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.__n81dedc75d69c2619e4150ae7((QueryBuilderItem) e.Object);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnExpressionItemPicked(object sender, ObjectEventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.gbd((QueryBuilderItem) e.Object);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnExpressionsChanged(object sender, EventArgs e)
    {
      try
      {
        SourceItemsPane.tpb();
        UpdateVisibility();
        if (!isLoading)
          RefreshPreview();
        OnRefreshed(EventArgs.Empty);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewDragStarted(object sender, EventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.aair();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewDragEnded(object sender, EventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.aais();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewItemInserted(object sender, ObjectEventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.__n81dedc75d69c2619e4150ae7((QueryBuilderItem) e.Object);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewItemPicked(object sender, ObjectEventArgs e)
    {
      try
      {
        GetActiveConditionPane()?.gbd((QueryBuilderItem) e.Object);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    /// <summary>
    /// Passes the grid's item and cell value to the active editor with true; the excluded handler
    /// below passes false.
    /// </summary>
    private void OnPreviewValueIncluded(object sender, ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
    {
      try
      {
        GetActiveConditionPane()?.__ne484942ab0735361fa55e879(e.Object.Item1, e.Object.Item2, true);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewValueExcluded(object sender, ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
    {
      try
      {
        GetActiveConditionPane()?.__ne484942ab0735361fa55e879(e.Object.Item1, e.Object.Item2, false);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    private void OnPreviewError(object sender, ErrorEventArgs e)
    {
      OnErrorRaised(e);
    }

    public void ClearPreview()
    {
      PreviewGrid.vue();
    }

    public Dataset GetPreviewDataset()
    {
      return PreviewGrid.vtm();
    }

    /// <summary>
    /// Nothing is shown when generation fails; TryGenerateSql has already reported the error.
    /// </summary>
    public void ExportSql()
    {
      string script;
      if (!TryGenerateSql(out script, true))
        return;
      SqlDialogHelper.acso(script, StringLookup.beh(-1811324830), false, Window.GetWindow((DependencyObject) this));
    }

    /// <summary>
    /// Builds a fresh non-preview model, so the shared queryModel is untouched, though BuildModel
    /// can still reset an unresolved integer row limit in the input to 100. Generation errors are
    /// shown through ErrorReporter.jqt and give false with an empty string.
    /// </summary>
    public bool TryGenerateSql(out string sql, bool forExport)
    {
      sql = string.Empty;
      if (dispatcher == null)
        return false;
      if (!CanGenerateSql())
        return false;
      if (GetSelectedTable() == null || GetSelectedTable().IsEmpty)
        return false;
      try
      {
        SqlQueryModel model = new SqlQueryModel();
        BuildModel(model, false);
        sql = dispatcher.GenerateSql(new Query(model), dataSourceContext.__n5ce9b2097550f887c6b03b96(), GetMetaDataset(), forExport);
        return true;
      }
      catch (Exception ex)
      {
        ErrorReporter.jqt(ex.Message, (DependencyObject) this);
        return false;
      }
    }

    public ParameterProvider GetDataSourceContext()
    {
      return dataSourceContext;
    }

    /// <summary>
    /// Pushes the context to every child that resolves parameters. The loaders, LoadModelAsync and
    /// TryGenerateSql dereference it, so it must be set first.
    /// </summary>
    public void SetDataSourceContext(ParameterProvider value)
    {
      dataSourceContext = value;
      WhereEditor.aahu(value);
      HavingEditor.aahu(value);
      TableSelector.abkv(value);
      ExpressionPane.trt(value);
      RowLimitInput.SetParametersProvider(value);
    }

    public MetaDataset GetMetaDataset()
    {
      return metaDataset;
    }

    /// <summary>
    /// Stored for RunPreviewAsync and TryGenerateSql, and passed to both condition editors.
    /// </summary>
    public void SetMetaDataset(MetaDataset value)
    {
      metaDataset = value;
      WhereEditor.aahr(metaDataset);
      HavingEditor.aahr(metaDataset);
    }

    /// <summary>
    /// Cancels and disposes the dispatcher only when an async operation is still running at unload.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      try
      {
        if (dispatcher == null || !dispatcher.IsAsyncOperationInProgress())
          return;
        dispatcher.CancelAll();
        dispatcher.Dispose();
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    /// <summary>
    /// Keeps the right column and the HAVING row at least at their minimum sizes. For example, a
    /// width of 800 with a 5-pixel splitter and a right minimum of 300 caps the left column at 495;
    /// if the left column was 600, then 600+5+300 exceeds 800 and it is set to 495. The height cap
    /// is floored at 0.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      try
      {
        double maxWidth = e.NewSize.Width - SplitterColumn.ActualWidth - RightColumn.MinWidth;
        LeftColumn.MaxWidth = maxWidth;
        if (e.NewSize.Width < LeftColumn.ActualWidth + SplitterColumn.ActualWidth + RightColumn.MinWidth)
          LeftColumn.Width = new GridLength(maxWidth);
        double maxHeight = Math.Max(0, e.NewSize.Height - SplitterRow.ActualHeight - HavingRow.MinHeight);
        WhereRow.MaxHeight = maxHeight;
        if (e.NewSize.Height >= WhereRow.ActualHeight + SplitterRow.ActualHeight + HavingRow.MinHeight)
          return;
        WhereRow.Height = new GridLength(maxHeight);
      }
      catch (Exception ex)
      {
        OnErrorRaised(ex, null);
      }
    }

    protected void OnQueryChanged(EventArgs e)
    {
      QueryChanged?.Invoke(this, e);
    }

    protected void OnRefreshed(EventArgs e)
    {
      Refreshed?.Invoke(this, e);
    }

    protected void OnQueryStarted(EventArgs e)
    {
      QueryStarted?.Invoke(this, e);
    }

    protected void OnQueryCancelled(EventArgs e)
    {
      QueryCancelled?.Invoke(this, e);
    }

    /// <summary>
    /// Two overloads: one forwards existing args, the other wraps a bare exception in new
    /// ExceptionEventArgs.
    /// </summary>
    protected void OnExceptionRaised(ExceptionEventArgs e)
    {
      ExceptionRaised?.Invoke(this, e);
    }

    protected void OnExceptionRaised(Exception e)
    {
      ExceptionRaised?.Invoke(this, new ExceptionEventArgs(e));
    }

    protected void OnColumnsChanged(EventArgs e)
    {
      ColumnsChanged?.Invoke(this, e);
    }

    protected void OnColumnsChanged()
    {
      OnColumnsChanged(EventArgs.Empty);
    }

    protected void OnErrorRaised(ErrorEventArgs e)
    {
      ErrorRaised?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps an exception and an optional message, with null meaning none, into ErrorEventArgs for
    /// ErrorRaised.
    /// </summary>
    protected void OnErrorRaised(Exception e, string message)
    {
      OnErrorRaised(new ErrorEventArgs(e, message));
    }
  }
}
