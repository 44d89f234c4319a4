/*
 * Hosts a WPF editor for a single-table SQL select query. It offers a table picker, a column list,
 * computed expressions, WHERE and HAVING conditions (either built visually or typed as text) and a
 * preview grid. When the connector or table changes, column and expression types are fetched
 * through the data reader dispatcher. They are then merged with the current query model into one
 * item collection, which every child control shares and which is cached per connector and table.
 * Edits in the children raise events here. The handlers copy the control state into the model with
 * UpdateModel and, when auto preview is on, run a capped preview query. The model, the item
 * collection and the _isShowingModel guard are shared by almost every method, and
 * ParametersProvider has to be set before any model update or query, because those paths call its
 * GetParameters.
 */
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.Queries.Helpers;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Morph.Queries
{
  // Morph.ExceptionEventArgs (of 013) would hide the event data that ErrorOccurredHandler carries.
  using ExceptionEventArgs = global::ExceptionEventArgs;

  /// Interaction logic for QueryBuilder.xaml
  partial class QueryBuilder : UserControl
  {
    /// <summary>
    /// Connector whose name and IsShared flag, together with the table's schema and name, form the
    /// key for cached items in _session.
    /// </summary>
    private DbDataConnectorBase _dataConnector;
    /// <summary>
    /// Runs all metadata and data requests asynchronously. Every path that uses it returns early or
    /// does nothing while it is null.
    /// </summary>
    private DataReaderDispatcher _dataReaderDispatcher;
    /// <summary>
    /// Columns of the selected table from the last metadata fetch. It is reset to an empty list
    /// before each fetch, so a failed or cancelled fetch leaves it empty rather than stale.
    /// </summary>
    private List<DbColumn> _columns;

    /// <summary>
    /// Result types keyed by expression name, copied onto expression items when the item collection
    /// is rebuilt.
    /// </summary>
    private Dictionary<string, DbColumnType> _expressionTypes;
    /// <summary>
    /// Types that aggregated columns and expressions produce, keyed by item name. Items with no
    /// entry get no aggregated type at build time and Other after an include or aggregation change.
    /// </summary>
    private Dictionary<string, DbColumnType> _aggregatedTypes;

    private const string WhereKeyword = "where";
    private const string HavingKeyword = "having";

    /// <summary>
    /// Watches the children of the root grid and reports changes through OnPropertyChanged. It is
    /// kept in a field for the control's lifetime.
    /// </summary>
    private readonly AppControlWatcher _propertyChangedHandler;
    private SqlQueryModel _model;
    /// <summary>
    /// While true, change handlers skip auto-running the query, the session cache is not written,
    /// and connector or table changes keep the current model's select items instead of clearing
    /// them.
    /// </summary>
    private bool _isShowingModel;
    /// <summary>
    /// Single collection instance handed to the column list, expressions, both condition builders
    /// and the result grid. Replacing it must go through SetQueryBuilderItems so that all of them
    /// see the new instance.
    /// </summary>
    private QueryBuilderItemCollection _items;
    private ParameterEditorBase _parametersProvider;
    private MetaDataset _metaDataset;
    /// <summary>
    /// Per-control cache of item collections keyed by connector and table. Going back to a table
    /// restores its earlier column choices.
    /// </summary>
    private readonly ResultCache _session = new();

    public QueryBuilder()
    {
      try
      {
        InitializeComponent();

        numRows.SelectNextType();
        ctlExpressions.ShowExpressions = false;

        // These callbacks let the child controls ask this control, at drag or menu time, whether
        // the active filter tab can take a condition for an item or a column type.
        ctlExpressions.CanAddConditionsCallback = CanAddConditions;
        ctlColumns.CanAddConditionsCallback = CanAddConditions;
        ctlColumns.IsColumnTypeSupportedInFilterCallback = IsColumnTypeSupportedInFilter;
        ctlColumns.RefreshCallback = RefreshColumns;

        // Item order sets the QueryConditionType values: Visual (ConditionBuilder) first, then Custom.
        tsWhereConditionType.AddItems(new[] {
          Localizer.Localize("Visual"),
          Localizer.Localize("Custom") });
        tsHavingConditionType.AddItems(new[] {
          Localizer.Localize("Visual"),
          Localizer.Localize("Custom") });

        // Dragging from the columns list, the result grid or the expressions panel can drop into
        // either condition builder.
        ctlWhere.SetOutsideDragControls(ctlColumns, grdQuery, ctlExpressions);
        ctlHaving.SetOutsideDragControls(ctlColumns, grdQuery, ctlExpressions);

        grdQuery.CanAddConditionsCallback = CanAddConditions;
        grdQuery.IsColumnTypeSupportedInFilterCallback = IsColumnTypeSupportedInFilter;

        _propertyChangedHandler = new AppControlWatcher(grid.Children, OnPropertyChanged, Array.Empty<string>());

        // The table is not chosen yet, so this hides the column, expression and right-hand areas
        // until a table exists.
        SetAvailabilityOfControls();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    public bool AreColumnAndExpressionTypesRetrieved { get; private set; }
    public Module Module { get; set; }

    private DbTable DbTable => ctlTableName.Table;

    #region control events

    /// <summary>
    /// Keeps the left objects column and the filter row small enough that the splitter and the
    /// minimum widths of the right column and results row stay visible.
    /// </summary>
    private void control_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      try
      {
        // For example, a new width of 800 with a 5-wide splitter and a right-column minimum of 300
        // caps the objects column at 495. Max clamps the result to zero when the window is
        // narrower than the fixed parts.
        var objectsAreaMaxWidth = Math.Max(0, e.NewSize.Width - colSplitter.ActualWidth - colRight.MinWidth);

        colObjects.MaxWidth = objectsAreaMaxWidth;
        // The cap alone does not shrink a column that is already wider than it, so the width is
        // forced down to the cap when the sum overflows the new size.
        if (e.NewSize.Width < colObjects.ActualWidth + colSplitter.ActualWidth + colRight.MinWidth)
          colObjects.Width = new GridLength(objectsAreaMaxWidth);

        // The same calculation as for the width, applied vertically to the filter row above the
        // results.
        var conditionAreaMaxHeight = Math.Max(0, e.NewSize.Height - rowSplitterRight.ActualHeight - rowResults.MinHeight);

        rowFilters.MaxHeight = conditionAreaMaxHeight;
        if (e.NewSize.Height < rowFilters.ActualHeight + rowSplitterRight.ActualHeight + rowResults.MinHeight)
          rowFilters.Height = new GridLength(conditionAreaMaxHeight);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    /// <summary>
    /// Stops background requests when the control leaves the visual tree so that their results do
    /// not arrive at a control that is gone.
    /// </summary>
    private void control_Unloaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // The dispatcher is cancelled and disposed only when some operation is in progress at
        // unload time.
        if (_dataReaderDispatcher != null && _dataReaderDispatcher.IsAsyncOperationInProgress())
        {
          _dataReaderDispatcher.CancelAll();
          _dataReaderDispatcher.Dispose();
        }
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    #endregion

    #region driver accessible methods

    /// <summary>
    /// Attaches a connector and refreshes everything that depends on it. The sequence matches
    /// ctlTableName_SelectionChanged. The items are built twice: first from the session cache or
    /// the bare model so the UI updates at once, then again after the column and expression types
    /// arrive. The isLoadingQuery argument is not read here.
    /// </summary>
    public async Task SetDataConnector(DbDataConnectorBase dataConnector, bool isLoadingQuery)
    {
      _dataConnector = dataConnector;
      ctlExpressions.DbTable = DbTable;
      ctlWhere.SetDbTable(DbTable);
      ctlHaving.SetDbTable(DbTable);

      if (!_isShowingModel)
      {
        // The model's select items are cleared, so a table without cached items is rebuilt with
        // every column included (see InitializeQueryBuilderItems).
        _columns = [];
        _model.SelectItems.Clear();
        // On a cache hit the cached items are copied back into the model, so the model's select
        // list follows the items the user chose earlier for this table.
        if (!GetSessionItems())
          InitializeAndSetQueryBuilderItems();
        else
          UpdateModel(_model, false);
      }
      SetAvailabilityOfControls();

      ctlColumns.ClearFilter();

      // The fetch replaces _columns and the type dictionaries, so the items must be rebuilt
      // afterwards to pick up real column types.
      await ShowColumnsAndExpressions();

      InitializeAndSetQueryBuilderItems();
      CheckEmptyTableNameParameter();
    }

    public void Close()
    {
      ctlWhere.Close();
      ctlHaving.Close();
    }

    /// <summary>
    /// Gets structural information about selected query table columns and expressions: name, type.
    /// </summary>

    private async Task ShowColumnsAndExpressions()
    {
      // The flag and both collections are reset before the guard below, so an early return leaves
      // empty metadata and a false flag. SetModel/UpdateModel copy that flag into
      // AreColumnAndExpressionTypesValid.
      AreColumnAndExpressionTypesRetrieved = false;
      _columns = [];
      _expressionTypes = [];

      try
      {
        if (_model == null || _dataReaderDispatcher == null || DbTable == null || DbTable.IsEmpty)
          return;

        // Cancelling an in-flight request keeps an older table's columns or types from landing
        // after this newer request.
        if (_dataReaderDispatcher.IsGetColumnsInProgress())
          _dataReaderDispatcher.CancelGetColumns();

        if (_dataReaderDispatcher.IsGetExpressionTypesInProgress())
          _dataReaderDispatcher.CancelGetExpressionTypes();

        ctlColumns.StartRefreshButtonAnimation();

        // Adding conditions is blocked while column types are unknown. The finally block
        // re-enables it on success, failure and cancellation alike.
        ctlWhere.DisallowAddCondition();
        ctlHaving.DisallowAddCondition();

        // ConfigureAwait(true) resumes on the UI thread, which is required because control
        // properties are set after each await.
        var columns = await _dataReaderDispatcher.GetColumnsAsync(DbTable).ConfigureAwait(true);
        _columns = columns;

        // Expression types depend on the model's expressions and on parameter values, so they are
        // fetched after the columns, using the current parameters.
        var types = await _dataReaderDispatcher.GetExpressionTypesAsync(_model, _parametersProvider.GetParameters())
          .ConfigureAwait(true);

        _expressionTypes = types;

        AreColumnAndExpressionTypesRetrieved = true;
        // Aggregated types are computed only after a successful fetch, because they need the same
        // model and table.
        GetAggregatedTypes();

        // Clears any earlier metadata error shown by the host. A cancellation falls into the empty
        // catch below and raises neither this nor an error.
        OnErrorResolved();
      }
      catch (OperationCanceledException) { }
      catch (Exception ex)
      {
        ctlColumns.StopRefreshButtonAnimation();
        // The reported exception takes ex's message with a prefix and ex's inner exception, not ex
        // itself, so ex's own stack trace is not carried over.
        OnErrorOccurred(new Exception("Columns retrieval:\n" + ex.Message, ex.InnerException));
      }
      finally
      {
        ctlColumns.StopRefreshButtonAnimation();
        // The expressions panel receives whatever _columns holds at this point, which is an empty
        // list after a failure or cancellation.
        ctlExpressions.Columns = _columns;
        ctlWhere.AllowAddCondition();
        ctlHaving.AllowAddCondition();
      }
    }

    /// <summary>
    /// A lighter version of ShowColumnsAndExpressions for when only the expressions changed: the
    /// table columns are kept, and only the expression types are fetched again.
    /// </summary>
    private async Task UpdateExpressionTypes()
    {
      // Cleared before the guard, so with no model, dispatcher or table, expression items end up
      // with no known type.
      _expressionTypes = [];

      if (_model == null || _dataReaderDispatcher == null || DbTable == null || DbTable.IsEmpty)
        return;

      try
      {
        if (_dataReaderDispatcher.IsGetExpressionTypesInProgress())
          _dataReaderDispatcher.CancelGetExpressionTypes();

        ctlWhere.DisallowAddCondition();
        ctlHaving.DisallowAddCondition();

        var types = await _dataReaderDispatcher.GetExpressionTypesAsync(_model, _parametersProvider.GetParameters())
          .ConfigureAwait(true);

        _expressionTypes = types;

        OnErrorResolved();
      }
      catch (OperationCanceledException) { }
      catch (Exception ex)
      {
        ctlColumns.StopRefreshButtonAnimation();
        OnErrorOccurred(new Exception("Expression types retrieval:\n" + ex.Message, ex.InnerException));
      }
      finally
      {
        ctlWhere.AllowAddCondition();
        ctlHaving.AllowAddCondition();
      }
    }

    /// <summary>
    /// A synchronous request to the dispatcher for the result types that the model's aggregations
    /// produce. A failure is reported and leaves an empty dictionary, never null.
    /// </summary>
    private void GetAggregatedTypes()
    {
      _aggregatedTypes = [];

      if (_model == null || _dataReaderDispatcher == null || DbTable == null || DbTable.IsEmpty)
        return;

      try
      {
        _aggregatedTypes = _dataReaderDispatcher.GetAggregatedColumnTypes(_model);
      }
      catch (Exception ex)
      {
        OnErrorOccurred(new Exception("Aggregated column types retrieval:\n" + ex.Message, ex.InnerException));
      }
    }

    /// <summary>
    /// Strips a leading keyword the user may have typed into a custom condition box. Example with
    /// keyword "where": "  WHERE where a = 1 " is trimmed to "WHERE where a = 1", loses "WHERE "
    /// and then "where " without regard to case, and returns "a = 1". The text "where" alone
    /// returns empty. "whereabouts = 1" is kept as is, because the keyword must be followed by a
    /// space. A tab after the keyword is not stripped.
    /// </summary>
    public string RemoveLeadingKeyword(string keyword, string text)
    {
      var keywordWithSpace = keyword + " ";
      text = text.Trim();

      // A bare keyword would not match the "keyword + space" loop below, so it needs its own
      // check.
      if (StringUtil.AreStringsEqualCaseInsensitive(text, keyword))
        return string.Empty;
      
      while (text.StartsWith(keywordWithSpace, StringComparison.InvariantCultureIgnoreCase))
        text = text[keywordWithSpace.Length..].Trim();

      return text;
    }

    /// <summary>
    /// Recomputes visibility from the current state: a table present, a row limit in use, visual
    /// WHERE mode, and whether items have aggregations or can be reordered. A null _items hides the
    /// last two controls.
    /// </summary>
    public void SetAvailabilityOfControls()
    {
      WpfUtil.SetVisibility(DbTable != null, ctlColumns, ctlExpressions, gridRight);
      WpfUtil.SetVisibility(!SelectAllRows, numRows, tbRows);
      WpfUtil.SetVisibility(WhereConditionType == QueryConditionType.ConditionBuilder, lnkConditionEditorInfo);
      WpfUtil.SetVisibility(_items != null && _items.HasAggregations, lnkRemoveAggregations);
      WpfUtil.SetVisibility(_items != null && _items.CanReorder, btnReorder);

      ctlExpressions.SetAvailabilityOfControls();

      ctlWhere.UpdateControls();
      ctlHaving.UpdateControls();
    }

    public void SetAutoPreview(bool autoPreview)
    {
      // Writes to _model directly, so it must not be called before a model is set.
      _model.AutoPreview = autoPreview;
    }

    public bool Validate(bool strict)
    {
      if (!ctlTableName.Validate(ctlTableName.Name, null)) return false;
      if (!ctlColumns.ValidateRequired()) return false;
      // strict affects only the row-count field. A non-strict call accepts an empty row count
      // without showing a message.
      if (!SelectAllRows)
        if (strict && !numRows.Validate("'Top rows' field", null)) return false;

      // The visual builders are validated for their own feedback. Their result does not change
      // this method's return value, which depends only on the table, the required columns and the
      // row count.
      if (WhereConditionType == QueryConditionType.ConditionBuilder)
        ctlWhere.Validate();

      if (HavingConditionType == QueryConditionType.ConditionBuilder)
        ctlHaving.Validate();

      return true;
    }

    /// <summary>
    /// Checks the same minimum as Validate without showing messages. GetStatement uses it, so the
    /// SQL view quietly produces nothing when the table name or a required row count is missing.
    /// </summary>
    private bool ValidateSilent()
    {
      if (ctlTableName.GetTypifiedText() == null || !ctlTableName.GetTypifiedText().HasValue)
        return false;

      if (!SelectAllRows)
        if (numRows.TypifiedNumber == null || !numRows.TypifiedNumber.HasValue)
          return false;

      return true;
    }

    /// <summary>
    /// Runs the same refresh sequence as SetDataConnector for a newly picked table. This is an
    /// async void event handler, so it catches everything itself: an exception escaping here could
    /// not be observed by any caller.
    /// </summary>
    private async void ctlTableName_SelectionChanged(object sender, EventArgs e)
    {
      try
      {
        ctlExpressions.DbTable = DbTable;
        ctlWhere.SetDbTable(DbTable);
        ctlHaving.SetDbTable(DbTable);

        if (!_isShowingModel)
        {
          _columns = [];
          _model.SelectItems.Clear();
          if (!GetSessionItems())
            InitializeAndSetQueryBuilderItems();
          else
            UpdateModel(_model, false);
        }
        SetAvailabilityOfControls();

        ctlColumns.ClearFilter();

        await ShowColumnsAndExpressions();

        InitializeAndSetQueryBuilderItems();
        CheckEmptyTableNameParameter();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    /// <summary>
    /// A refresh of the table name control re-runs the preview with the current state.
    /// </summary>
    private void ctlTableName_Refreshed(object sender, EventArgs e)
    {
      AutoRunQuery();
    }

    /// <summary>
    /// Adding conditions is re-enabled once the table list loads, whether it loaded or failed, so
    /// the builders are never left locked.
    /// </summary>
    private void ctlTableName_ShowTablesSuccess(object sender, EventArgs e)
    {
      ctlWhere.AllowAddCondition();
      ctlHaving.AllowAddCondition();
      SetAvailabilityOfControls();
      OnErrorResolved();
    }

    private void ctlTableName_ShowTablesException(object sender, ExceptionEventArgs e)
    {
      ctlWhere.AllowAddCondition();
      ctlHaving.AllowAddCondition();
      SetAvailabilityOfControls();
      OnErrorOccurred(new Exception("Data retrieval:\n" + e.GetException().Message, e.GetException().InnerException));
    }

    private void chkRemoveDuplicatingRows_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (!_isShowingModel)
          AutoRunQuery();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void numRows_ValueOrTypeChanged(object sender, EventArgs e)
    {
      try
      {
        if (!_isShowingModel) 
          AutoRunQuery();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void chkTopRows_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (!_isShowingModel)
        {
          SetAvailabilityOfControls();
          AutoRunQuery();
        }
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    /// <summary>
    /// IsInitialized guards against the SelectionChanged event that fires while the XAML is still
    /// loading, before the other controls exist.
    /// </summary>
    private void cboPreview_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (!IsInitialized || _isShowingModel)
          return;

        // Preview sizes by list position, the same mapping the PreviewRows getter uses: the first
        // entry is 100 rows and the fourth is 100000.
        PreviewRows = HelperUtil.Choose(
          cboPreview.SelectedIndex,
          100,
          1000,
          10000,
          100000);

        AutoRunQuery();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    #region columns

    /// <summary>
    /// Clears every aggregation at once. The aggregation count changes, so availability is
    /// refreshed before the query re-runs.
    /// </summary>
    private void lnkRemoveAggregations_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (_items != null)
        {
          _items.ClearAggregations();
          SetAvailabilityOfControls();

          AutoRunQuery();
        }
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    /// <summary>
    /// Only the included items are reordered. Renumbering their ModelOrdinal sets the column order
    /// that UpdateModel writes to the model's select items. The query re-runs only when the dialog
    /// returns true.
    /// </summary>
    private void btnReorder_Click(object sender, RoutedEventArgs e)
    {
      var toOrder = _items.IncludedItems;
      if (ListReorderDialog<QueryBuilderItem>.ReorderItems(toOrder, "Order of selected columns:", null, "Selected Columns", GetImage, GetImageToolTip, Window.GetWindow(this)))
      {
        QueryBuilderItemCollection.RenumberModelOrdinals(toOrder);
        AutoRunQuery();
      }
    }

    /// <summary>
    /// Aggregated items show the icon and type name of the aggregate result rather than those of
    /// the underlying column, for example a text column counted with COUNT.
    /// </summary>
    private ImageSource GetImage(QueryBuilderItem item)
    {
      return !item.HasAggregation ? item.Image : item.AggregatedImage;
    }

    private string GetImageToolTip(QueryBuilderItem item)
    {
      return !item.HasAggregation ? item.ColumnTypeName : item.AggregatedTypeName;
    }

    /// <summary>
    /// Refresh callback for the columns list. It fetches metadata again, rebuilds the items and
    /// re-runs the preview in that order, because each step uses the output of the one before.
    /// </summary>
    private async void RefreshColumns()
    {
      try
      {
        await ShowColumnsAndExpressions();
        InitializeAndSetQueryBuilderItems();
        AutoRunQuery();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    #endregion

    #endregion

    #region Queryable actions

    private void CheckEmptyTableNameParameter()
    {
      // This is the case of a table name given as a parameter that has a value but resolves to an
      // empty table and is not marked missing. It is reported as an error instead of silently
      // showing no columns.
      if (ctlTableName.GetTypifiedText().Type == TypifiedTextType.Parameter && ctlTableName.GetTypifiedText().HasValue && DbTable.IsEmpty && !ctlTableName.IsMissing)
        OnErrorOccurred(new Exception(Localizer.Localize("Insert a table name.")));
    }

    /// <summary>
    /// Inverted view of the "top rows" checkbox. Reading it assumes IsChecked is never null,
    /// because .Value is used directly.
    /// </summary>
    private bool SelectAllRows
    {
      get { return !chkTopRows.IsChecked.Value; }
      set { chkTopRows.IsChecked = !value; }
    }

    private TypifiedNumber Rows
    {
      get { return numRows.TypifiedNumber; }
      set { numRows.TypifiedNumber = value; }
    }

    /// <summary>
    /// Gets or sets the selected preview rows value. 100, 1000, 10000, 100000.
    /// </summary>

    public int PreviewRows
    {
      get
      {
        return HelperUtil.Choose(
          cboPreview.SelectedIndex,
          100,
          1000,
          10000,
          100000);
      }
      // Array.IndexOf returns -1 for a value not in SqlQueryModel.PreviewRowsValues, which leaves
      // the combo box with no selection.
      set { cboPreview.SelectedIndex = Array.IndexOf(SqlQueryModel.PreviewRowsValues, value); }
    }

    /// <summary>
    /// Stores the splitter position as a string so the host can save it and restore it later.
    /// </summary>
    public string ObjectsAreaWidth
    {
      get { return ConfigurationUtil.GridLengthToString(colObjects.Width); }
      set
      {
        ConfigurationUtil.SetGridLengthFromString(value, delegate (GridLength gridLength)
        {
          colObjects.Width = gridLength;
        });
      }
    }

    public string FiltersAreaHeight
    {
      get { return ConfigurationUtil.GridLengthToString(rowFilters.Height); }
      set
      {
        ConfigurationUtil.SetGridLengthFromString(value, delegate (GridLength gridLength)
        {
          rowFilters.Height = gridLength;
        });
      }
    }

    /// <summary>
    /// Chooses the builder on the visible filter tab. It is null when that tab is in Custom text
    /// mode, and every add, filter, drag and keep/remove request is then dropped through the ?.
    /// calls.
    /// </summary>
    private ConditionBuilderBase ActiveConditionBuilder
    {
      get
      {
        if (tabFilters.SelectedItem == tbiFilter)
          return WhereConditionType != QueryConditionType.ConditionBuilder ? null : ctlWhere;
        return HavingConditionType != QueryConditionType.ConditionBuilder ? null : ctlHaving;
      }
    }

    private bool CanAddConditions(QueryBuilderItem item)
    {
      return ActiveConditionBuilder != null && ActiveConditionBuilder.IsItemSupported(item);
    }

    private bool IsColumnTypeSupportedInFilter(DbColumnType type)
    {
      return ActiveConditionBuilder != null && ActiveConditionBuilder.IsSupportedColumnType(type);
    }

    /// <summary>
    /// Gets whether column aggregation statements are supported.
    /// </summary>

    private bool IsColumnAggregationSupported
    {
      // With no dispatcher yet, aggregation is treated as supported.
      get
      {
        if (_dataReaderDispatcher == null)
          return true;

        return _dataReaderDispatcher.IsColumnAggregationSupported();
      }
    }
    #endregion

    #region Query results
    /// <summary>
    /// The preview runs only with auto preview enabled. Without a table the grid is cleared
    /// whatever that setting is.
    /// </summary>
    private void AutoRunQuery()
    {
      if (DbTable == null)
      {
        grdQuery.Clear();
        return;
      }

      if (_model.AutoPreview)
      {
        // Passing true caps the row limit at the preview size in _model before it is sent.
        UpdateModel(_model, true);
        RunQueryInternal(_model);
      }
    }

    /// <summary>
    /// Does not strict check for required TopNum textbox. - in order to avoid messages when opening form with SelectAllRows = false.
    /// </summary>

    public void RunQuery()
    {
      if (!Validate(false))
        return;

      UpdateModel(_model, true);
      RunQueryInternal(_model);
    }

    /// <summary>
    /// This is async void, so every failure is handled here. A failed query is shown as the grid's
    /// no-data message, not raised through ErrorOccurred.
    /// </summary>
    private async void RunQueryInternal(SqlQueryModel model)
    {
      if (_dataReaderDispatcher == null || model == null)
        return;

      try
      {
        grdQuery.ShowProgress();
        OnRunQueryStarted(EventArgs.Empty);

        // Stays null when nothing is selected, so an empty selection shows an empty grid without
        // contacting the database.
        FSContracts.Dataset dataset = null;

        if (model.SelectItems.Any())
        {
          // The clone keeps later edits to _model, made while the await is pending, out of the
          // query that is already running.
          var result = await _dataReaderDispatcher.RunQueryAsync(
            new Query(model.Clone()), _parametersProvider.GetParameters(), MetaDataset).ConfigureAwait(true);
          dataset = result.Dataset;
        }

        // Items are set again before the data arrives, because the collection may have been
        // rebuilt while the query ran.
        grdQuery.SetItems(_items);
        grdQuery.ShowData(dataset);

        grdQuery.HideProgress();
        tbRowCount.Text = dataset != null 
          ? StringUtil.InParentheses(string.Format(Localizer.Localize("{0} rows"), dataset.Length)) 
          : string.Empty;

        OnRunQueryCompleted(EventArgs.Empty);
      }
      catch (OperationCanceledException) { }
      catch (Exception ex)
      {
        grdQuery.HideProgress();
        grdQuery.Clear();
        grdQuery.NoDataMessage = ex.Message;

        tbRowCount.Text = string.Empty;

        OnRunQueryCompleted(EventArgs.Empty);
      }
      finally
      {
        SetAvailabilityOfControls();
      }
    }

    /// <summary>
    /// Cancels only the running query, not metadata requests, and leaves the grid empty.
    /// </summary>
    public void StopQuery()
    {
      if (_dataReaderDispatcher == null)
        return;

      _dataReaderDispatcher.CancelRunQuery();
      grdQuery.HideProgress();
      grdQuery.Clear();

      OnRunQueryCompleted(EventArgs.Empty);
    }

    public void CancelAll()
    {
      _dataReaderDispatcher?.CancelAll();
    }

    #endregion

    #region model

    /// <summary>
    /// Copies the control's current state into the given model. It writes the same fields
    /// UpdateModel writes with usePreviewRows false, then fetches expression types again and
    /// rebuilds the items. Nothing happens while _items is null.
    /// </summary>
    public async Task SetModel(SqlQueryModel model)
    {
      if (_items != null)
      {
        model.TableName = ctlTableName.GetTypifiedText();

        model.SelectItems.Clear();
        // The select items follow the user's column order (ModelOrdinal), not the table order, and
        // excluded items are skipped.
        foreach (var item in _items.OrderBy(b => b.ModelOrdinal))
          if (item.IsIncluded)
            model.SelectItems.Add(new SqlSelectItem(item.Type, item.Name, item.ColumnWidth, item.SortOrder, item.Aggregation, item.ColumnType));

        model.Expressions = ctlExpressions.Expressions;

        model.WhereConditionType = WhereConditionType;

        if (WhereConditionType == QueryConditionType.Custom)
        {
          model.Where = RemoveLeadingKeyword(WhereKeyword, txtWhere.Text);
          model.WhereConditionTree = new ConditionTree();
        }
        else
        {
          model.WhereConditionTree = ctlWhere.ConditionTree;
          model.Where = string.Empty;
        }

        model.PreviewRows = PreviewRows;

        // If the row field holds a plain number that cannot be read as an int, the field is reset
        // to 100 and redrawn. A parameter that cannot be resolved is left alone.
        var rowsIntNumberValue = Rows.SafeGetIntValue(ParametersProvider.GetParameters());
        if (!rowsIntNumberValue.HasValue && Rows.Type == TypifiedNumberType.Number)
        {
          Rows.IntNumberValue = 100;
          numRows.Refresh();
        }

        model.SelectAllRows = SelectAllRows;
        // With "all rows" selected the model's Rows is left as it was, not cleared.
        if (!SelectAllRows)
          model.Rows = Rows;

        model.UseDistinct = chkRemoveDuplicatingRows.IsChecked.Value;

        model.HavingConditionType = HavingConditionType;

        if (HavingConditionType == QueryConditionType.Custom)
        {
          model.Having = RemoveLeadingKeyword(HavingKeyword, txtHaving.Text);
          model.HavingConditionTree = new ConditionTree();
        }
        else
        {
          model.HavingConditionTree = ctlHaving.ConditionTree;
          model.Having = string.Empty;
        }

        model.AreColumnAndExpressionTypesValid = AreColumnAndExpressionTypesRetrieved;

        await UpdateExpressionTypes();
        InitializeAndSetQueryBuilderItems();
      }
    }

    /// <summary>
    /// Copies all control state into the model: table, ordered select items, expressions,
    /// conditions, row limit, distinct, and the type-validity flag. With usePreviewRows true the
    /// row limit is capped at the preview size and SelectAllRows is forced to false. With false the
    /// real limit is written, which is how GetStatement produces the full SQL.
    /// </summary>
    public void UpdateModel(SqlQueryModel model, bool usePreviewRows)
    {
      if (_items != null)
      {
        model.TableName = ctlTableName.GetTypifiedText();

        model.SelectItems.Clear();
        foreach (var item in _items.OrderBy(b => b.ModelOrdinal))
          if (item.IsIncluded)
            model.SelectItems.Add(new SqlSelectItem(item.Type, item.Name, item.ColumnWidth, item.SortOrder, item.Aggregation, item.ColumnType));

        model.Expressions = ctlExpressions.Expressions;

        model.WhereConditionType = WhereConditionType;

        if (WhereConditionType == QueryConditionType.Custom)
        {
          // Custom and visual conditions are exclusive: the unused one is emptied, so the model
          // never carries both forms.
          model.Where = RemoveLeadingKeyword(WhereKeyword, txtWhere.Text);
          model.WhereConditionTree = new ConditionTree();
        }
        else
        {
          model.WhereConditionTree = ctlWhere.ConditionTree;
          model.Where = string.Empty;
        }

        model.PreviewRows = PreviewRows;

        var rowsIntNumberValue = Rows.SafeGetIntValue(ParametersProvider.GetParameters());
        if (!rowsIntNumberValue.HasValue && Rows.Type == TypifiedNumberType.Number)
        {
          Rows.IntNumberValue = 100;
          numRows.Refresh();
        }

        // Worked example with a preview of 1000: with all rows selected the limit becomes 1000;
        // with top 50 it stays 50; with top 5000 it becomes 1000. A negative number or an
        // unresolved parameter is passed through unchanged.
        if (usePreviewRows)
        {
          if (SelectAllRows)
            model.Rows = new TypifiedNumber(model.PreviewRows);
          else
          {
            if (rowsIntNumberValue.HasValue && rowsIntNumberValue.Value >= 0)
              model.Rows = new TypifiedNumber(rowsIntNumberValue.Value < model.PreviewRows ? rowsIntNumberValue.Value : model.PreviewRows);
            else
              model.Rows = Rows;
          }

          model.SelectAllRows = false;
        }
        else
        {
          model.SelectAllRows = SelectAllRows;

          if (!SelectAllRows)
            model.Rows = Rows;
        }

        model.UseDistinct = chkRemoveDuplicatingRows.IsChecked.Value;

        model.HavingConditionType = HavingConditionType;

        if (HavingConditionType == QueryConditionType.Custom)
        {
          model.Having = RemoveLeadingKeyword(HavingKeyword, txtHaving.Text);
          model.HavingConditionTree = new ConditionTree();
        }
        else
        {
          model.HavingConditionTree = ctlHaving.ConditionTree;
          model.Having = string.Empty;
        }

        model.AreColumnAndExpressionTypesValid = AreColumnAndExpressionTypesRetrieved;
      }
    }

    /// <summary>
    /// Changes to inclusion or aggregation alter the query's shape and the aggregated types. A sort
    /// change needs only a re-run. Every item change is reported to the host.
    /// </summary>
    private void items_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (HelperUtil.IsOneOf(e.PropertyName, nameof(QueryBuilderItem.IsIncluded), nameof(QueryBuilderItem.Aggregation)))
        HandleItemIncludedOrAggregationChanged();
      else if (e.PropertyName == nameof(QueryBuilderItem.SortOrder))
        AutoRunQuery();

      OnPropertyChanged(EventArgs.Empty);
    }

    private void InitializeAndSetQueryBuilderItems()
    {
      InitializeQueryBuilderItems();
      SetQueryBuilderItems();
    }

    /// <summary>
    /// Builds the item collection from three sources: the table's columns, model select items that
    /// name columns no longer in the table, and the model's expressions. Items are keyed by name
    /// and kind, so a column and an expression may share a name. Two columns with the same name in
    /// _columns would make Dictionary.Add throw. Example: columns A, B, C with the model selecting
    /// C then A gives C at ModelOrdinal 0, A at 1, and B excluded.
    /// </summary>
    private void InitializeQueryBuilderItems()
    {
      if (_dataReaderDispatcher == null || _model == null)
      {
        // Without a dispatcher or model the controls still get an empty, non-null collection.
        _items = new QueryBuilderItemCollection();
        return;
      }

      var items = new Dictionary<Tuple<string, SqlSelectItemType>, QueryBuilderItem>();

      QueryBuilderItem b;
      // Ordinals count table columns from 1, and missing columns continue the same count.
      // Expressions restart at 1 further down.
      var ordinal = 1;
      if (!CollectionUtil.IsListNullOrEmpty(_columns))
        foreach (var column in _columns)
        {
          b = new QueryBuilderItem
          {
            Name = column.Name,
            ColumnType = column.DataType,
            ColumnNativeType = column.NativeType,
            Ordinal = ordinal++
          };

          var field = _model.SelectItems.FindColumn(column.Name);
          if (field != null)
          {
            // ModelOrdinal is the 0-based position in the model's select list, so the later
            // OrderBy keeps the saved column order.
            b.ModelOrdinal = _model.SelectItems.IndexOf(field);
            b.IsIncluded = true;
            b.SortOrder = field.SortOrder;
            b.Aggregation = field.Aggregation;
            b.ColumnWidth = field.ColumnWidth;
          }
          else
          {
            // A model with some selections excludes the columns it does not name. A model with no
            // selections includes every column in table order, the default for a new table.
            if (_model.SelectItems.Count > 0)
              b.IsIncluded = false;
            else
            {
              // Here ModelOrdinal starts at 1 (taken from Ordinal) instead of 0, but this branch
              // only runs when nothing else has a model position, so the order is unaffected.
              b.ModelOrdinal = b.Ordinal;
              b.IsIncluded = true;
            }
          }
          if (_aggregatedTypes != null && _aggregatedTypes.ContainsKey(b.Name))
            b.AggregatedType = _aggregatedTypes[b.Name];

          items.Add(new Tuple<string, SqlSelectItemType>(b.Name, SqlSelectItemType.Column), b);
        }

      // Columns the model selects but the table no longer has are kept as included, missing items
      // rather than dropped, so the user sees them and the saved query is not silently changed.
      foreach (var sqlSelectItem in _model.SelectItems.Columns)
      {
        if (!items.ContainsKey(new Tuple<string, SqlSelectItemType>(sqlSelectItem.Name, SqlSelectItemType.Column)))
        {
          b = new QueryBuilderItem
          {
            Name = sqlSelectItem.Name,
            IsIncluded = true,
            IsMissing = true,
            Ordinal = ordinal++,
            SortOrder = sqlSelectItem.SortOrder,
            Aggregation = sqlSelectItem.Aggregation,
            ColumnWidth = sqlSelectItem.ColumnWidth,
            ModelOrdinal = _model.SelectItems.IndexOf(sqlSelectItem)
          };

          items.Add(new Tuple<string, SqlSelectItemType>(b.Name, SqlSelectItemType.Column), b);
        }
      }

      ordinal = 1;
      foreach (var expression in _model.Expressions)
      {
        var field = _model.SelectItems.FindExpression(expression.Name);

        b = new QueryBuilderItem
        {
          Name = expression.Name,
          Type = SqlSelectItemType.Expression,
          Expression = expression.Expression,
          Ordinal = ordinal++
        };

        if (_expressionTypes != null && _expressionTypes.ContainsKey(b.Name))
          b.ColumnType = _expressionTypes[b.Name];

        if (_aggregatedTypes != null && _aggregatedTypes.ContainsKey(b.Name))
          b.AggregatedType = _aggregatedTypes[b.Name];

        if (field != null)
        {
          b.ModelOrdinal = _model.SelectItems.IndexOf(field);
          b.IsIncluded = true;
          b.SortOrder = field.SortOrder;
          b.Aggregation = field.Aggregation;
          b.ColumnWidth = field.ColumnWidth;
        }
        else
          b.IsIncluded = false;

        items.Add(new Tuple<string, SqlSelectItemType>(b.Name, SqlSelectItemType.Expression), b);
      }

      // The handler is detached from the old collection so that its events no longer reach this
      // control after the replacement.
      if (_items != null)
        _items.PropertyChanged -= items_PropertyChanged;
      _items = new QueryBuilderItemCollection(items.Values.OrderBy(b => b.ModelOrdinal));
      _items.PropertyChanged += items_PropertyChanged;
    }

    /// <summary>
    /// Hands the same collection to every child, stores it in the session cache for the current
    /// table, and auto-runs the preview. The columns view is refreshed explicitly because only the
    /// collection reference changed.
    /// </summary>
    private void SetQueryBuilderItems()
    {
      ctlColumns.QueryBuilderItems = _items;
      ctlColumns.RefreshView();

      ctlExpressions.QueryBuilderItems = _items;

      ctlWhere.SetFilterArea(_items);
      ctlHaving.SetFilterArea(_items);

      grdQuery.SetItems(_items);

      PutSessionItems();
      AutoRunQuery();
    }

    /// <summary>
    /// The model is brought up to date first, because aggregated types are computed from the
    /// model's select items and aggregations. Items with no aggregated entry are reset to Other so
    /// that an old aggregated type does not linger.
    /// </summary>
    private void HandleItemIncludedOrAggregationChanged()
    {
      UpdateModel(_model, false);

      GetAggregatedTypes();
      foreach (var item in _items)
        if (_aggregatedTypes != null && _aggregatedTypes.ContainsKey(item.Name))
          item.AggregatedType = _aggregatedTypes[item.Name];
        else
          item.AggregatedType = DbColumnType.Other;

      // HAVING can only refer to aggregated items, so its available columns and commands follow
      // the new aggregations.
      ctlHaving.SetHavingAvailabilityOfColumns();
      ctlHaving.UpdateCommands();

      SetAvailabilityOfControls();
      AutoRunQuery();
    }

    private bool GetSessionItems()
    {
      // _items is overwritten even on a cache miss, when it becomes null. Both callers then
      // rebuild it through InitializeAndSetQueryBuilderItems.
      if (_dataConnector != null && DbTable != null)
      {
        _items = _session.Find(
          _dataConnector.Name, _dataConnector.IsShared, DbTable.Schema, DbTable.Name);
        return _items != null;
      }

      return false;
    }

    private void PutSessionItems()
    {
      // Writes are skipped while a model is being shown, so loading a saved query does not change
      // the cache.
      if (!_isShowingModel && _dataConnector != null && DbTable != null)
      {
        _session.Store(
          _dataConnector.Name, _dataConnector.IsShared, DbTable.Schema, DbTable.Name, _items);
      }
    }

    #endregion

    #region condition where

    /// <summary>
    /// SelectionChanged has already moved the index, so WhereConditionType already returns the new
    /// mode here. Switching to Custom first carries the visual condition over as text.
    /// </summary>
    private void tsWhereConditionType_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        if (WhereConditionType == QueryConditionType.Custom)
          SwitchWhereFromVisualToCustom();

        // Setting WhereConditionType writes SelectedIndex again, which would re-enter this
        // handler. It is detached around the assignment, which exists to apply the visibility
        // changes in the setter.
        tsWhereConditionType.SelectionChanged -= tsWhereConditionType_SelectedIndexChanged;
        WhereConditionType = (QueryConditionType)tsWhereConditionType.SelectedIndex;
        tsWhereConditionType.SelectionChanged += tsWhereConditionType_SelectedIndexChanged;

        SetAvailabilityOfControls();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlWhere_DataChangedExplicit(object sender, EventArgs e)
    {
      OnQueryChangedExplicit(e);
    }

    /// <summary>
    /// Changes are always reported to the host, but the preview re-runs only when the visual
    /// condition is valid, so half-built conditions do not send failing queries.
    /// </summary>
    private void ctlWhere_ModelChanged(object sender, EventArgs e)
    {
      try
      {
        OnPropertyChanged(EventArgs.Empty);
        if (ctlWhere.IsValid)
          AutoRunQuery();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlWhere_PreFilterValuesChanged(object sender, EventArgs e) { }

    private void ctlWhere_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e);
    }

    private void txtWhere_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e.GetException(), e.GetDetails());
    }

    /// <summary>
    /// Switch on the request to switch, if User already started writting its custom condition.
    /// </summary>

    private void SwitchWhereFromVisualToCustom()
    {
      // Only a non-empty generated condition replaces the text. Existing different text is
      // overwritten only after the user confirms. Declining keeps the old text, and the mode still
      // changes to Custom in the caller.
      if (ctlWhere.TryGenerateWhere(out var condition) && !string.IsNullOrEmpty(condition))
      {
        if (!string.IsNullOrEmpty(txtWhere.Text) && txtWhere.Text != condition)
          if (!MessageDialogs.ConfirmYesNo(Localizer.Localize("This will be lost when switched. Do you want to continue?"), this))
            return;

        txtWhere.Text = condition;
      }
    }

    public QueryConditionType WhereConditionType
    {
      // The cast relies on the item order set in the constructor.
      get { return (QueryConditionType)tsWhereConditionType.SelectedIndex; }
      set
      {
        tsWhereConditionType.SelectedIndex = (int)value;
        // The visual builder and the text box with its border and label are shown exclusively,
        // according to the mode.
        WpfUtil.SetVisibility(value == QueryConditionType.ConditionBuilder, ctlWhere);
        WpfUtil.SetVisibility(value == QueryConditionType.Custom, bdrWhere, txtWhere, tbWhere);
      }
    }

    private void lnkConditionEditorInfo_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ValueEntryDialog.ShowModal(
        "Transact SQL Conditions Editor",
        "Transact-SQL Conditional Expressions Editor",
        3, 730, 485, null, Window.GetWindow(this));
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    #endregion

    #region condition having

    private void tsHavingConditionType_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        // The same flow as for WHERE: the index has already changed, so the text is generated when
        // the new mode is Custom, and the handler is detached while the setter re-applies the
        // index.
        if (HavingConditionType == QueryConditionType.Custom)
          SwitchHavingFromVisualToCustom();

        tsHavingConditionType.SelectionChanged -= tsHavingConditionType_SelectedIndexChanged;
        HavingConditionType = (QueryConditionType)tsHavingConditionType.SelectedIndex;
        tsHavingConditionType.SelectionChanged += tsHavingConditionType_SelectedIndexChanged;

        SetAvailabilityOfControls();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void txtHaving_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e.GetException(), e.GetDetails());
    }

    private void ctlHaving_ModelChanged(object sender, EventArgs e)
    {
      try
      {
        OnPropertyChanged(EventArgs.Empty);
        if (ctlHaving.IsValid)
          AutoRunQuery();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlHaving_PreFilterValuesChanged(object sender, EventArgs e) { }
    private void ctlHaving_DataChangedExplicit(object sender, EventArgs e)
    {
      OnQueryChangedExplicit(e);
    }

    private void ctlHaving_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e);
    }

    /// <summary>
    /// Switch on the request to switch, if User already started writting its custom condition.
    /// </summary>

    private void SwitchHavingFromVisualToCustom()
    {
      // If HAVING text exists and differs from the generated condition, the user must confirm
      // before it is overwritten. Declining keeps the typed text.
      if (ctlHaving.TryGenerateHaving(out var condition) && !string.IsNullOrEmpty(condition))
      {
        if (!string.IsNullOrEmpty(txtHaving.Text) && txtHaving.Text != condition)
          if (!MessageDialogs.ConfirmYesNo(Localizer.Localize("This will be lost when switched. Do you want to continue?"), this))
            return;

        txtHaving.Text = condition;
      }
    }

    public QueryConditionType HavingConditionType
    {
      get { return (QueryConditionType)tsHavingConditionType.SelectedIndex; }
      set
      {
        tsHavingConditionType.SelectedIndex = (int)value;
        WpfUtil.SetVisibility(value == QueryConditionType.ConditionBuilder, ctlHaving);
        WpfUtil.SetVisibility(value == QueryConditionType.Custom, bdrHaving, txtHaving, tbHaving);
      }
    }
    #endregion

    #region columns events
    /// <summary>
    /// The handler is detached for bulk select or deselect, so that many item changes do not each
    /// rebuild the model and run a query. The completed handler reattaches it and runs once.
    /// </summary>
    private void ctlColumns_SelectUnselectStarted(object sender, EventArgs e)
    {
      if (_items != null)
        _items.PropertyChanged -= items_PropertyChanged;
    }

    /// <summary>
    /// Must pair with SelectUnselectStarted, because reattaching without the earlier detach would
    /// subscribe the handler twice.
    /// </summary>
    private void ctlColumns_SelectUnselectCompleted(object sender, EventArgs e)
    {
      if (_items != null)
        _items.PropertyChanged += items_PropertyChanged;

      SetAvailabilityOfControls();
      if (!_isShowingModel)
        AutoRunQuery();

      OnPropertyChanged(EventArgs.Empty);
    }

    private void ctlColumns_AddConditionRequest(object sender, ObjectEventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.AddConditionFor((QueryBuilderItem)e.Object);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlColumns_FilterColumnRequest(object sender, ObjectEventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.ShowInConditionDialog((QueryBuilderItem)e.Object);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlColumns_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e);
    }

    private void ctlColumns_ColumnsRetrieved(object sender, EventArgs e)
    {
      AutoRunQuery();
    }

    private void ctlColumns_DragStarting(object sender, EventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.PrepareToExternalDragDrop();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlColumns_DragCompleted(object sender, EventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.UpdateAfterDragDrop();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }
    #endregion

    #region expressions events
    private async void ctlExpressions_ExpressionAdded(object sender, ObjectEventArgs<SqlExpression> e)
    {
      await UpdateExpressionTypes();
      InitializeAndSetQueryBuilderItems();
    }

    /// <summary>
    /// Item1 is the updated expression and Item2 its previous name. After a rename, both visual
    /// builders and the model's select items are moved to the new name before the types are fetched
    /// again. Otherwise the rebuild would not find the expression in the select items and would
    /// mark it excluded.
    /// </summary>
    private async void ctlExpressions_ExpressionChanged(object sender, ObjectEventArgs<Tuple<SqlExpression, string>> e)
    {
      // The user is allowed to type in new names for the expression. Conditions are then defunct. So update Conditions here.
      if (e.Object.Item1.Name != e.Object.Item2)
      {
        if (WhereConditionType == QueryConditionType.ConditionBuilder)
          ctlWhere.RenameExpression(e.Object.Item2, e.Object.Item1.Name);

        if (HavingConditionType == QueryConditionType.ConditionBuilder)
          ctlHaving.RenameExpression(e.Object.Item2, e.Object.Item1.Name);

        _model.SelectItems.RenameExpression(e.Object.Item2, e.Object.Item1.Name);
      }

      await UpdateExpressionTypes();
      InitializeAndSetQueryBuilderItems();
    }

    private async void ctlExpressions_ExpressionDeleted(object sender, StringEventArgs e)
    {
      await UpdateExpressionTypes();
      InitializeAndSetQueryBuilderItems();
    }

    /// <summary>
    /// An expanded panel gets 110 height with a 90 minimum. A collapsed one keeps 30 for its header
    /// with no minimum, and the splitter is disabled so it cannot be dragged open.
    /// </summary>
    private void ctlExpressions_ShowExpressionsChanged(object sender, EventArgs e)
    {
      if (ctlExpressions.ShowExpressions)
      {
        rowExpressions.Height = new GridLength(110);
        rowExpressions.MinHeight = 90;
      }
      else
      {
        rowExpressions.Height = new GridLength(30);
        rowExpressions.MinHeight = 0;
      }

      splExpressions.IsEnabled = ctlExpressions.ShowExpressions;
    }

    /// <summary>
    /// Starts a drag of the selected expression. The drag data carries the parenthesized expression
    /// text for text targets and the item itself under the builder format for condition builders.
    /// </summary>
    private void ctlExpressions_BigMouseMove(object sender, MouseEventArgs e)
    {
      try
      {
        var item = ctlExpressions.SelectedQueryBuilderItem;
        if (item != null)
        {
          var data = new DataObject();
          data.SetData(StringUtil.InParentheses(item.Expression));
          data.SetData(BuilderConstants.QueryBuilderItemFormat, item);

          ActiveConditionBuilder?.PrepareToExternalDragDrop();
          // DoDragDrop blocks until the drop ends, so the builder's post-drop update runs after
          // the drop has been handled.
          DragDrop.DoDragDrop(ctlExpressions, data, DragDropEffects.Move);
          ActiveConditionBuilder?.UpdateAfterDragDrop();
        }
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlExpressions_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e);
    }

    private void ctlExpressions_AddConditionRequest(object sender, ObjectEventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.AddConditionFor((QueryBuilderItem)e.Object);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void ctlExpressions_FilterColumnRequest(object sender, ObjectEventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.ShowInConditionDialog((QueryBuilderItem)e.Object);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }
    #endregion

    #region Query events
    /// <summary>
    /// Grid-side changes such as sorting, widths or inclusion are mirrored in the columns list,
    /// then the preview re-runs unless a model is being shown.
    /// </summary>
    private void grdQuery_PropertyChanged(object sender, EventArgs e)
    {
      try
      {
        ctlColumns.RefreshView();
        SetAvailabilityOfControls();

        if (!_isShowingModel)
          AutoRunQuery();

        OnPropertyChanged(EventArgs.Empty);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void grdQuery_ColumnDragStarting(object sender, EventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.PrepareToExternalDragDrop();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void grdQuery_ColumnDragCompleted(object sender, EventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.UpdateAfterDragDrop();
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void grdQuery_AddConditionRequest(object sender, ObjectEventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.AddConditionFor((QueryBuilderItem)e.Object);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }
    
    private void grdQuery_FilterColumnRequest(object sender, ObjectEventArgs e)
    {
      try
      {
        ActiveConditionBuilder?.ShowInConditionDialog((QueryBuilderItem)e.Object);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }
    
    /// <summary>
    /// The bool passed picks keep (true) or remove (false) for the clicked cell value in the active
    /// visual builder.
    /// </summary>
    private void grdQuery_KeepValueRequest(object sender, ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
    {
      try
      {
        ActiveConditionBuilder?.KeepRemoveValue(e.Object.Item1, e.Object.Item2, true);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }
    
    private void grdQuery_RemoveValueRequest(object sender, ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
    {
      try
      {
        ActiveConditionBuilder?.KeepRemoveValue(e.Object.Item1, e.Object.Item2, false);
      }
      catch (Exception ex)
      {
        OnOperationException(ex);
      }
    }

    private void grdQuery_OperationException(object sender, ExceptionEventArgs2 e)
    {
      OnOperationException(e);
    }

    #endregion

    public void FitColumns()
    {
      grdQuery.FitColumns();
    }

    public FSContracts.Dataset Dataset
    {
      get { return grdQuery.Dataset; }
    }

    /// <summary>
    /// Shows the SQL with parameter values inserted. When GetStatement fails, no dialog opens.
    /// </summary>
    public void ViewSql()
    {
      if (GetStatement(out var sql, true))
        CopyTextDialog.ShowDialog(
          sql, Localizer.Localize("SQL Statement"), false, Window.GetWindow(this));
    }

    /// <summary>
    /// Use <see cref="ValidateSilent"/> to check whether all necessary properties are set in OUT: sql.
    /// </summary>

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public bool GetStatement(out string sql, bool insertParameters)
    {
      // sql is empty whenever false is returned.
      sql = string.Empty;
      if (_dataReaderDispatcher == null)
        return false;

      if (!ValidateSilent())
        return false;

      if (DbTable == null || DbTable.IsEmpty)
        return false;

      try
      {
        // A fresh model leaves _model untouched, and passing false writes the real row limit
        // instead of the preview cap, so the SQL matches the saved query.
        var model = new SqlQueryModel();
        UpdateModel(model, false);

        sql = _dataReaderDispatcher.GenerateSql(new Query(model),
          _parametersProvider.GetParameters(), MetaDataset, insertParameters);

        return true;
      }
      catch (Exception ex)
      {
        // Generation errors are shown to the user here and turned into false, instead of being
        // raised to the caller.
        MessageDialogs.ShowError(ex.Message, this);
        return false;
      }
    }

    #region IParameterProvider Members

    /// <summary>
    /// Fans the provider out to every child that resolves parameters. The condition builders, table
    /// name, expressions and row count must all use the same provider as the model updates in this
    /// control.
    /// </summary>
    public ParameterEditorBase ParametersProvider
    {
      get { return _parametersProvider; }
      set
      {
        _parametersProvider = value;

        ctlWhere.ParametersProvider = value;
        ctlHaving.ParametersProvider = value;
        ctlTableName.SetParametersProvider(value);
        ctlExpressions.ParametersProvider = value;
        numRows.SetParametersProvider(value);
      }
    }

    #endregion

    /// <summary>
    /// The condition builders receive the same metadata that queries and SQL generation use.
    /// </summary>
    public MetaDataset MetaDataset
    {
      get { return _metaDataset; }
      set
      {
        _metaDataset = value;
        ctlWhere.MetaDataset = _metaDataset;
        ctlHaving.MetaDataset = _metaDataset;
      }
    }

    public event EventHandler? QueryChangedExplicit;
    public event EventHandler? PropertyChanged;
    public event EventHandler? RunQueryStarted;
    public event EventHandler? RunQueryCompleted;
    public event ErrorOccurredHandler? ErrorOccurred;
    public event EventHandler? ErrorResolved;
    public event ErrorEventHandler? OperationException;

    protected virtual void OnQueryChangedExplicit(EventArgs e)
    {
      QueryChangedExplicit?.Invoke(this, e);
    }

    protected virtual void OnPropertyChanged(EventArgs e)
    {
      PropertyChanged?.Invoke(this, e);
    }

    protected virtual void OnRunQueryStarted(EventArgs e)
    {
      RunQueryStarted?.Invoke(this, e);
    }

    protected virtual void OnRunQueryCompleted(EventArgs e)
    {
      RunQueryCompleted?.Invoke(this, e);
    }

    protected virtual void OnErrorOccurred(ExceptionEventArgs e)
    {
      ErrorOccurred?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps a bare exception in the event data that ErrorOccurred subscribers expect.
    /// </summary>
    protected virtual void OnErrorOccurred(Exception ex)
    {
      ErrorOccurred?.Invoke(this, new ExceptionEventArgs(ex));
    }

    protected virtual void OnErrorResolved(EventArgs e)
    {
      ErrorResolved?.Invoke(this, e);
    }

    protected virtual void OnErrorResolved()
    {
      OnErrorResolved(EventArgs.Empty);
    }

    protected virtual void OnOperationException(ExceptionEventArgs2 e)
    {
      OperationException?.Invoke(this, e);
    }

    /// <summary>
    /// operation is passed on as the detail text of the event data. It is null when the caller does
    /// not describe the operation.
    /// </summary>
    protected virtual void OnOperationException(Exception ex, string? operation = null)
    {
      OnOperationException(new ExceptionEventArgs2(ex, operation));
    }
  }
}
