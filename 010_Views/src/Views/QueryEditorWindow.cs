/*
 * A WPF window for building a database query against a selected data connector, either in a visual
 * query builder or as typed SQL in a custom editor; which one is in use is decided by the index of
 * queryTypeSwitch. The Query held in query is the working model, and initialQuery is a clone taken
 * at new, open and save that acts as the baseline for spotting unsaved changes, together with
 * forceModified. Data goes from a file or a caller into query, into the controls through
 * InitializeObjectsFromQuery, and back out through RetrieveQueryFromWindow before the query is
 * saved, returned from the dialog or handed to the main view as a preview. Routed commands are
 * matched by name in CommandCanExecute and CommandExecute. Errors are either shown inline or
 * raised through errorRaised, which the static openers wire to CloseWithError so that a reported
 * error closes the window.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
  internal sealed partial class QueryEditorWindow : Window
  {
    /// <summary>
    /// The working query. It stays null until a loader or opener sets it, and OnLoaded creates a
    /// default query if it is still null at that point.
    /// </summary>
    private Query query = null;

    //The state of query when the dialog is opened or last time saved
    private Query initialQuery = null;
    //The state of query when the preview was last loaded
    private Query previewedQuery = null;
    /// <summary>
    /// Set only by EditQueryDialog before ShowDialog. When true, OnLoaded swaps the connector and
    /// close buttons for OK and Cancel, and connectorButton is no longer enabled or disabled by the
    /// empty-state logic.
    /// </summary>
    private bool dialogMode = false;
    /// <summary>
    /// True when no database connectors exist, or when the window is opened through OpenNewEditor.
    /// While true, the new, open and save-as commands are disabled, and the designers stay behind
    /// loadingOverlay until OnConnectorCreated clears the flag.
    /// </summary>
    private bool emptyState = false;
    /// <summary>
    /// Set by OnQueryBuilderModified and makes QueryIsEdited true whatever the baseline comparison
    /// says. It is reset at every point where initialQuery is taken again.
    /// </summary>
    private bool forceModified = false;
    /// <summary>
    /// The connector read from the picker by RefreshDataConnector. It is null when reading fails,
    /// and IsDataConnectorSelected requires both this field and a picker selection.
    /// </summary>
    private DbDataConnectorBase currentDataConnector = null;

    /// <summary>
    /// The exception behind the inline error text, or null when a plain message is shown.
    /// ShowDetails and the details button depend on it.
    /// </summary>
    private Exception currentException = null;

    /// <summary>
    /// Subscribers are added and removed through AddErrorHandler and RemoveErrorHandler, and
    /// OnErrorRaised invokes them.
    /// </summary>
    private ErrorEventHandler2 errorRaised = null;
    /// <summary>
    /// These routed commands are static, so every window instance shares them. CommandExecute tells
    /// them apart by their Name.
    /// </summary>
    public static RoutedCommand ToggleAutoPreviewCommand = new RoutedCommand(StringTable.Lookup(1419723521), typeof(MainWindow));
    public static RoutedCommand RefreshCommand = new RoutedCommand(StringTable.Lookup(1419723539), typeof(MainWindow));
    public static RoutedCommand AddRowCommand = new RoutedCommand(StringTable.Lookup(1419723777), typeof(MainWindow));
    public static RoutedCommand RemoveRowCommand = new RoutedCommand(StringTable.Lookup(1419719945), typeof(MainWindow));
    public static RoutedCommand ShowErrorDetailsCommand = new RoutedCommand(StringTable.Lookup(1419719963), typeof(MainWindow));
    public static RoutedCommand ShowDetailsCommand = new RoutedCommand(StringTable.Lookup(1419719976), typeof(MainWindow));
    public static RoutedCommand DismissErrorCommand = new RoutedCommand(StringTable.Lookup(1419719998), typeof(MainWindow));


    #region Constructor

    /// <summary>
    /// Runs before any query is known. Index 0 on the switch selects query builder mode, and
    /// because no connector is selected yet, SetVisibilityOfObjects hides the toolbar and both
    /// designers.
    /// </summary>
    public QueryEditorWindow()
    {
      InitializeComponent();
      this.Icon = AppServices.GetWindowIcon();
      loadingOverlay.SetDescriptors(ConnectorCatalog.GetDescriptors());
      queryTypeSwitch.SetSelectedIndex(0);
      SetVisibilityOfObjects();

      // Must run after the static commands exist. It adds the F5 gesture to RefreshCommand.
      ImportCommands();      
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the query.
    /// </summary>
    public Query GetQuery()
    {
      // Can be null before the window loads. After OK in EditQueryDialog, this is the edited query
      // that is handed back to the caller.
      return query;
    }

    /// <summary>
    /// Only swaps the reference. Callers are responsible for resetting initialQuery, forceModified
    /// and the controls.
    /// </summary>
    private void SetQuery(Query value)
    {
      query = value;
    }

    public bool IsDialogMode()
    {
      return dialogMode;
    }

    private void SetDialogMode(bool value)
    {
      dialogMode = value;
    }

    public bool IsEmptyState()
    {
      return emptyState;
    }

    private void SetEmptyState(bool value)
    {
      emptyState = value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// A query may already be set before Show, by LoadFromFile, LoadQuery or OpenEditorWithQuery.
    /// In that case the controls are filled from it; otherwise a fresh default query is created.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // The recent-files menu items and click handler attached here are detached again in
        // OnClosed.
        AppServices.GetRecentFiles().AttachMenuItems(dataConnectorsMenu.GetMenu().Items);
        AppServices.GetRecentFiles().AddClickHandler(new ObjectEventHandler<Tuple<MenuItem, string>>(MenuItemClickEvent));
        if (IsDialogMode())
        {
          ShowDialogButtons();
        }

        // The query is null when the window comes from OpenEditor without a file, from
        // OpenNewEditor, or from EditQueryDialog with a null query.
        if (GetQuery() == null)
        {
          SetDefaultQuery();
        }
        else
        {
          InitializeObjectsFromQuery();
          // Only this branch needs the call, because SetDefaultQuery updates the title itself.
          UpdateTitle();
        }

        // The subscription is removed in OnClosed; otherwise the main window's monitor would keep
        // a reference to this window after it closes.
        AppServices.GetMainWindow().GetClipboardMonitor().ClipboardChanged += OnClipboardChanged;
      }
      catch (Exception ex)
      {
        ReportError(ex, null);
      }
    }

    private void OnClipboardChanged(object sender, EventArgs e)
    {
      queryBuilder.UpdateControlVisibility();
    }

    private void InitializeObjectsFromQuery()
    {
      // The handler is unhooked while the switch is set from the query. Otherwise
      // OnQueryTypeChanged would cancel queries, preview with auto-preview and possibly ask about
      // copying generated SQL.
      queryTypeSwitch.SelectionChanged -= OnQueryTypeChanged;
      SetQueryType(GetQuery().QueryType);
      queryTypeSwitch.SelectionChanged += OnQueryTypeChanged;

      // This call can set emptyState, so the check below has to come after it.
      InitializeDataConnectors();
      
      if (!IsEmptyState())
      {
        // Passing false means a freshly loaded query is not previewed automatically.
        RefreshDataConnector(false);
        // Both editors are loaded, whichever mode is active, so switching mode later still shows
        // the query's content.
        customSqlEditor.ResetQuery();
        customSqlEditor.SetSqlText(GetQuery().Statement);
        customSqlEditor.SetQueryColumns(GetQuery().Columns.Clone());
        queryBuilder.LoadQueryModel(GetQuery().Model);
      }
    }

    /// <summary>
    /// Called when the Window is closed.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      // Stops any running query in both designers, then undoes the recent-files and clipboard
      // hooks made in OnLoaded.
      try
      {      
        this.queryBuilder.CancelAllOperations();
        this.customSqlEditor.CancelAllOperations();

        AppServices.GetRecentFiles().DetachMenuItems(dataConnectorsMenu.GetMenu().Items);
        AppServices.GetRecentFiles().RemoveClickHandler(new ObjectEventHandler<Tuple<MenuItem, string>>(MenuItemClickEvent));

        AppServices.GetMainWindow().GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged;

        //Makes sure the old window gets focus after this window is closed
        AppServices.GetMainWindow().Focus();
        base.OnClosed(e);
      }
      catch (Exception)
      {
      }
    }
    
    #region Commands

    /// <summary>
    /// Before initialization the method returns without setting CanExecute, which leaves the
    /// command disabled.
    /// </summary>
    private void CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      try
      {
        if (!this.IsInitialized)
        {
          return;
        }

        string commandName = ((RoutedCommand)e.Command).Name;
        // The first four names come from the string table and do not belong to the static commands
        // declared here. New, open and save-as are disabled in the empty state.
        if (commandName == StringTable.Lookup(1419724414))
        {
          e.CanExecute = !IsEmptyState();
        }
        else if (commandName == StringTable.Lookup(1419658039))
        {
          e.CanExecute = !IsEmptyState();
        }
        else if (commandName == StringTable.Lookup(1419724390))
        {
          //Can only save if something has changed.
          e.CanExecute = QueryIsEdited();
        }
        else if (commandName == StringTable.Lookup(1419724403))
        {
          e.CanExecute = !IsEmptyState();
        }
        else if (commandName == ToggleAutoPreviewCommand.Name)
        {
          e.CanExecute = CanToggleAutoPreview();
        }
        else if (commandName == ShowDetailsCommand.Name)
        {
          e.CanExecute = IsErrorShown();
        }
        else if (commandName == DismissErrorCommand.Name)
        {
          e.CanExecute = ShowingDetailsAvailable();
        }
        else
        {
          // Every command not matched above, such as Refresh, AddRow, RemoveRow and
          // ShowErrorDetails, is always enabled.
          e.CanExecute = true;
        }
      }
      catch (Exception ex)
      {
        ReportError(ex, null);        
      }
    }

    private void CommandExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // Dispatch works by command name. SaveQuery(false) reuses the query's file path when it
        // has one, while SaveQuery(true) always asks for a file.
        string commandName = ((RoutedCommand)e.Command).Name;
        if (commandName == StringTable.Lookup(1419724414))
        {
          SetDefaultQuery();
        }
        else if (commandName == StringTable.Lookup(1419658039))
        {
          OpenQuery();
        }
        else if (commandName == StringTable.Lookup(1419724390))
        {
          SaveQuery(false);
        }
        else if (commandName == StringTable.Lookup(1419724403))
        {
          SaveQuery(true);
        }
        else if (commandName == ToggleAutoPreviewCommand.Name)
        {
          ToggleAutoPreview();
        }
        else if (commandName == RefreshCommand.Name)
        {
          // RefreshCommand acts as a toggle: it runs a query or cancels the running one, depending
          // on the mode button's label.
          RunOrCancelQuery();
        }
        else if (commandName == AddRowCommand.Name)
        {
          AddRow();
        }
        else if (commandName == RemoveRowCommand.Name)
        {
          ShowGeneratedSql();
        }
        else if (commandName == ShowErrorDetailsCommand.Name)
        {
          ShowDetailsAsMessageBox();
        }
        else if (commandName == ShowDetailsCommand.Name)
        {
          ShowDetails();
        }
        else if (commandName == DismissErrorCommand.Name)
        {
          HideDetails();
        }

        // Asks WPF to re-evaluate CanExecute after every command, so that Save, for example,
        // reflects the new edited state.
        CommandManager.InvalidateRequerySuggested();
      }
      catch (Exception ex)
      {
        ReportError(ex, null);        
      }
    }
    
    private void ImportCommands()
    {
      // RefreshCommand is static and shared, so the count check stops every new window from adding
      // another F5 gesture.
      if (QueryEditorWindow.RefreshCommand.InputGestures.Count == 0)
      {
        QueryEditorWindow.RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5));
      }
    }

    #endregion

    /// <summary>
    /// Sets the default query.
    /// </summary>
    private void SetDefaultQuery()
    {
      // Stops here if the user cancels the prompt, or chooses to save and the save fails or is
      // cancelled.
      if (!SaveExistingQuery())
      {
        return;
      }

      ActivityLog.LogNewQuery();
      SetQuery(new Query());
      // The new query's connector definition is refreshed only when connectors are available.
      if (!IsEmptyState())
      {
        RefreshService.Refresh<DbDataConnectorBase>(GetQuery().DataConnectorDefinition, true);
      }

      // Splits the available query area in half. For example, an ActualHeight of 400 gives "200"
      // as the top pane and row height text.
      queryBuilder.SetTopPaneHeight((queryRow.ActualHeight / 2d).ToString());
      customSqlEditor.SetRowHeightText((queryRow.ActualHeight / 2d).ToString());

      // The baseline is taken from the fresh query, so a new query does not count as edited.
      initialQuery = GetQuery().Clone();
      forceModified = false;

      InitializeObjectsFromQuery();
      UpdateTitle();
      UpdateStyle();
    }

    /// <summary>
    /// Asks the user whether to save unsaved changes.
    /// </summary>
    /// <returns>A value indicating whether the current action may go on.</returns>
    private bool SaveExistingQuery()
    {
      // With no query there is nothing to lose, and an unchanged query needs no prompt.
      if (GetQuery() == null)
      {
        return true;
      }

      if (!QueryIsEdited())
      {
        return true;
      }

      bool? answer = MessageService.AskYesNoCancel(StringTable.Lookup(1419720147), null);
      if (answer == true)
      {
        // Yes saves, and the current action goes on only if the save succeeded. No discards the
        // changes. Cancel, or a null answer, stops the action.
        return SaveQuery(false);
      }
      if (answer == false)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Opens the Query.
    /// </summary>
    /// <returns></returns>
    public bool OpenQuery()
    {
      // The user is asked about unsaved changes here, which is why LoadFromFile is called with
      // askToSaveChanges false.
      if (!SaveExistingQuery())
      {
        return false;
      }

      string fileName = FileDialogs2.AskOpenFile(StringTable.Lookup(1419720082), StringTable.Lookup(1419720097), StringTable.Lookup(1419720108), null, true, null);
      if (fileName != null && LoadFromFile(fileName, false))
      {
        // LoadFromFile only applies window and pane sizes, so the loaded content is pushed into
        // the controls here.
        InitializeObjectsFromQuery();
        return true;
      }
            
      return false;
    }

    /// <summary>
    /// Saves the Query to the current file or to a user defined file.
    /// If content is not saved in a file then the user will be asked to specify the file.
    /// </summary>
    public bool SaveQuery(bool saveAs)
    {
      try
      {
        // Copies the current state of the controls into the query. This fails when the custom SQL
        // does not validate or the builder cannot run its query.
        if (!RetrieveQueryFromWindow(GetQuery()))
        {
          return false;
        }

        string fileName = null;
        // The existing path is reused unless this is Save As or the query has never been saved.
        if (!saveAs && !String.IsNullOrEmpty(GetQuery().FilePath))
        {
          fileName = GetQuery().FilePath;
        }
        else
        {
          fileName = FileDialogs2.AskSaveFile(StringTable.Lookup(1419720283), StringTable.Lookup(1419720097), StringTable.Lookup(1419720108), GetQuery().FilePath, true, null);
        }

        // A null file name means the user cancelled the file dialog.
        if (fileName == null)
        {
          return false;
        }

        ActivityLog.LogSave(GetQuery(), fileName, saveAs);

        Mouse.OverrideCursor = Cursors.Wait;
        // Before writing, the query records the file path of the default application document as
        // its ProjectPath.
        GetQuery().ProjectPath = AppServices.GetDefault().FilePath;
        GetQuery().SaveFile(fileName);

        //Store the saved query to detect changes the next time on save or closing
        initialQuery = GetQuery().Clone();
        forceModified = false;

        // The wait cursor is cleared here on success and again in the catch block on failure.
        Mouse.OverrideCursor = null;

        AppServices.GetRecentFiles().Add(fileName);

        UpdateTitle();
        UpdateStyle();
        return true;
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        ActivityLog.LogError(ex, null);
        MessageService.ShowError(StringTable.Lookup(1419720303) + ex.Message, null);
        return false;
      }
    }

    /// <summary>
    /// Opens a query file to the window.
    /// </summary>
    /// <returns>A value indicating whether the user got the query from a file.</returns>
    public bool LoadFromFile(string fileName, bool askToSaveChanges)
    {
      try
      {      
        // Replaces the query with a new one filled from the file. On failure the window falls back
        // to an empty query with a fresh baseline. The finally block updates the title and style
        // on both paths.
        if (askToSaveChanges && !SaveExistingQuery())
        {
          return false;
        }

        ActivityLog.LogOpen(fileName);
        SetQuery(new Query());

        // ReadFile may return warnings, which are shown to the user after the load succeeds.
        List<string> warnings = GetQuery().ReadFile(fileName);
        initialQuery = GetQuery().Clone();
        forceModified = false;

        // Restores the saved window size, and only the pane layout of the mode the query was saved
        // in.
        WindowPlacement.Apply(this, GetQuery().WindowWidth, GetQuery().WindowHeight);
        if (GetQuery().QueryType == SqlQueryType.QueryBuilderMode)
        {
          queryBuilder.SetLeftPaneWidth(GetQuery().QueryBuilderObjectsAreaWidth);
          queryBuilder.SetTopPaneHeight(GetQuery().QueryBuilderConditionAreaHeight);
        }
        else
        { 
          customSqlEditor.SetColumnWidthText(GetQuery().CustomSqlObjectsAreaWidth);          
          customSqlEditor.SetRowHeightText(GetQuery().CustomSqlQueryAreaHeight);
        }
        AppServices.GetRecentFiles().Add(fileName);
             
        if (!CollectionUtil.IsListNullOrEmpty(warnings))
        {
          WarningListDialog.ShowLines(warnings);
        }

        return true;
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        
        // A file that fails to open is dropped from the recent-files list.
        AppServices.GetRecentFiles().Remove(fileName);
        MessageService.ShowError(StringTable.Lookup(1419720226) + ex.Message, null);

        SetQuery(new Query());
        initialQuery = GetQuery().Clone();
        forceModified = false;

        return false;
      }
      finally
      {
        UpdateTitle();
        UpdateStyle();        
      }        
    }

    /// <summary>
    /// Opens a query to the window.
    /// </summary>
    /// <returns>A value indicating whether the query could be shown.</returns>
    public bool LoadQuery(Query query)
    {
      try
      {
        // Does the same as LoadFromFile but with an in-memory query: there is no prompt to save,
        // no activity log entry and no recent-files update.
        SetQuery(query);
        initialQuery = GetQuery().Clone();
        forceModified = false;

        WindowPlacement.Apply(this, GetQuery().WindowWidth, GetQuery().WindowHeight);
        if (GetQuery().QueryType == SqlQueryType.QueryBuilderMode)
        {
          queryBuilder.SetLeftPaneWidth(GetQuery().QueryBuilderObjectsAreaWidth);
          queryBuilder.SetTopPaneHeight(GetQuery().QueryBuilderConditionAreaHeight);
        }
        else
        {
          customSqlEditor.SetColumnWidthText(GetQuery().CustomSqlObjectsAreaWidth);
          customSqlEditor.SetRowHeightText(GetQuery().CustomSqlQueryAreaHeight);
        }        
        
        return true;
      }
      catch (Exception ex)
      {
        MessageService.ShowError(StringTable.Lookup(1419720404) + ex.Message, null);

        SetQuery(new Query());
        initialQuery = GetQuery().Clone();
        forceModified = false;

        return false;
      }
      finally
      {
        UpdateTitle();
        UpdateStyle();
      }
    }

    /// <summary>
    /// Writes into the query it is given, which is not always this.query; StorePreviewedQuery
    /// passes a new one. Only the active mode's content and layout are written, so the other mode's
    /// fields keep their previous values. Any failure is shown as a message and the method returns
    /// false.
    /// </summary>
    private bool RetrieveQueryFromWindow(Query query)
    {
      try
      {
        if (!QueryCanBeRetreived())
        {
          return false;
        }

        query.DataConnectorDefinition = GetConnectorDefinition();
        query.QueryType = GetQueryType();
        if (query.QueryType == SqlQueryType.QueryBuilderMode)
        {
          // The query's Model is replaced with a clone of the model the builder produces.
          query.Model = queryBuilder.BuildQueryModel(false).Clone();
          query.Model.AreColumnAndExpressionTypesValid = queryBuilder.AreColumnsValid();
        }
        else
        {
          query.Statement = customSqlEditor.GetSqlText();
          query.Columns = customSqlEditor.GetFilteredQueryColumns();
        }        
        // The cast to int truncates the window size; for example, 812.6 becomes 812.
        query.WindowWidth = (int)this.Width;
        query.WindowHeight = (int)this.Height;
        if (query.QueryType == SqlQueryType.QueryBuilderMode)
        {
          query.QueryBuilderObjectsAreaWidth = queryBuilder.GetLeftPaneWidth();
          query.QueryBuilderConditionAreaHeight = queryBuilder.GetTopPaneHeight();
        }
        else
        {          
          query.CustomSqlObjectsAreaWidth = customSqlEditor.GetColumnWidthText();          
          query.CustomSqlQueryAreaHeight = customSqlEditor.GetRowHeightText();
        }
        return true;
      }
      catch (Exception ex)
      {        
        MessageService.ShowError(StringTable.Lookup(1419720334) + ex.Message, null);
        return false;
      }
    }
    
    private bool QueryCanBeRetreived()
    {      
      // Custom SQL must pass validation, while builder mode requires that the builder can run its
      // query.
      if (GetQueryType() == SqlQueryType.CustomSqlMode)
      {
        return customSqlEditor.ValidateSql();
      }
      return queryBuilder.CanRunQuery();
    }

    #region Check for things that have changed

    /// <summary>
    /// Determines whether the user has done unsaved changed to the query.
    /// </summary>
    /// <returns>
    /// A value indicating whether the user has done unsaved changed to the query.
    /// </returns>
    private bool QueryIsEdited()
    {
      // forceModified is set by the builder's Modified event and cleared with the baseline at
      // new, open and save. Without it, edits are detected by comparing against that baseline.
      return forceModified ||
             this.initialQuery != null &&
             GetQuery() != null &&
             !this.initialQuery.Equals(GetQuery());                       
    }

    #endregion

    #region Query execution

    /// <summary>
    /// The mode button's label is set by the QueryStarted and QueryFinished handlers. When it shows
    /// the finished-state text, nothing is running, so a query starts; otherwise the running query
    /// is cancelled.
    /// </summary>
    private void RunOrCancelQuery()
    {
      if (modeToggle.LabelText == StringTable.Lookup(1419720361))
      {
        RunQuery();
        return;
      }
      CancelQuery();
    }

    /// <summary>
    /// The builder previews only if it allows it. The custom SQL editor loads asynchronously, and
    /// its Finished event later restores the label.
    /// </summary>
    private void RunQuery()
    {
      if (GetQueryType() == SqlQueryType.QueryBuilderMode)
      {
        queryBuilder.PreviewIfAllowed();
        return;
      }
      customSqlEditor.LoadDataAsync();
    }

    private void CancelQuery()
    {
      if (GetQueryType() == SqlQueryType.QueryBuilderMode)
      {
        queryBuilder.CancelRunningQuery();
        return;
      }
      customSqlEditor.CancelQuery();
    }

    /// <summary>
    /// Auto-preview is a builder-only setting.
    /// </summary>
    private bool CanToggleAutoPreview()
    {
      return GetQueryType() == SqlQueryType.QueryBuilderMode;
    }

    private void ToggleAutoPreview()
    {
      // The flag lives on the query's model. UpdateStyle swaps the toggle's icon to match.
      GetQuery().Model.AutoPreview = !GetQuery().Model.AutoPreview;
      UpdateStyle();
    }

    private void AddRow()
    {
      if (GetQueryType() == SqlQueryType.CustomSqlMode)
      {
        customSqlEditor.SelectFirstResultRow();
        return;
      }
      queryBuilder.ClearPreview();
    }

    /// <summary>
    /// Forwards to whichever designer is active for the current mode.
    /// </summary>
    private void ShowGeneratedSql()
    {
      if (GetQueryType() == SqlQueryType.CustomSqlMode)
      {
        customSqlEditor.ShowGeneratedSql();
        return;
      }
      queryBuilder.ShowGeneratedSql();
    }

    #endregion

    /// <summary>
    /// The recent-files service is reached through AppServices, and each open window adds its own
    /// handler. The Contains check makes only the window whose menu holds the clicked item react.
    /// </summary>
    private void MenuItemClickEvent(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
    {
      try
      {
        if (!dataConnectorsMenu.GetMenu().Items.Contains(e.Object.Item1))
        {
          return;
        }

        // Passing true means the user is asked about unsaved changes before the file replaces the
        // query.
        if (LoadFromFile(e.Object.Item2, true))
        {
          InitializeObjectsFromQuery();
        }
      }
      catch (Exception ex)
      {
        ReportError(ex, null);        
      }
    }

    private void OnDataConnectorChanged(object sender, EventArgs e)
    {
      try
      {
        // A connector chosen by the user may auto-preview, unlike one restored from a loaded
        // query.
        RefreshDataConnector(true);
        connectorPicker.Refresh(true, false);
        SetVisibilityOfObjects();
      }
      catch (Exception ex)
      {
        ReportError(ex, null);
      }
    }

    private void OnConnectorStatusChanged(object sender, ValueChangedEventArgs e)
    {
      ShowMessage(StringTable.Lookup(1419661881) + e.Value);
    }

    /// <summary>
    /// Determines which parts of the window should be visible.
    /// </summary>
    private void SetVisibilityOfObjects()
    {
      // The toolbar buttons need a selected connector.
      WpfUtil.SetVisibility(IsDataConnectorSelected(), new UIElement[] { previewToggle, modeToggle, refreshButton, helpButton });

      // An unsupported dialect hides the query-type switch and shows sqlDialectPanel instead. The
      // builder and custom SQL editor then follow the selected mode.
      WpfUtil.SetVisibility(IsDataConnectorSelected() && !IsUnsupportedSqlDialect(), new UIElement[] { placeholderText, queryTypeSwitch });
      WpfUtil.SetVisibility(IsDataConnectorSelected() && IsUnsupportedSqlDialect(), new UIElement[] { sqlDialectPanel });
      WpfUtil.SetVisibility(IsDataConnectorSelected() && GetQueryType() == SqlQueryType.QueryBuilderMode, new UIElement[] { queryBuilder });
      WpfUtil.SetVisibility(IsDataConnectorSelected() && GetQueryType() == SqlQueryType.CustomSqlMode, new UIElement[] { customSqlEditor });
    }

    /// <summary>
    /// After a query finishes with results, the window's state is captured in a separate Query so
    /// that RefreshPreview can tell whether the shown data still matches.
    /// </summary>
    private void StorePreviewedQuery()
    {
      Dataset dataset = GetQueryType() == SqlQueryType.QueryBuilderMode ? queryBuilder.GetResultDataset() : customSqlEditor.GetDataset();
      if (dataset != null)
      {
        previewedQuery = new Query();
        RetrieveQueryFromWindow(previewedQuery);
      }
    }

    private bool IsDataConnectorSelected()
    {      
      // Both conditions are needed, because the picker can have a selection while reading the
      // connector failed and left currentDataConnector null.
      return connectorPicker.HasSelection() && currentDataConnector != null;
    }

    private bool IsUnsupportedSqlDialect()
    {
      if (!IsDataConnectorSelected())
      {
        return false;
      }
      // Only ODBC connectors whose dialect class name matches the string-table entry count as
      // unsupported.
      return currentDataConnector is OdbcDataConnector && ((OdbcDataConnector)currentDataConnector).SqlDialectType.ClassName == StringTable.Lookup(1419720377);      
    }

    /// <summary>
    /// Reads the selected data connector and passes it to the designers.
    /// </summary>
    /// <param name="autoPreview">Whether the query builder may preview automatically.</param>
    private void RefreshDataConnector(bool autoPreview)
    {
      // Reading the selected connector can throw. The finally block still runs, so the designers
      // receive the connector, or null, and the visibility is updated either way.
      try
      {
        currentDataConnector = connectorPicker.GetSelectedConnector<DbDataConnectorBase>();
      }
      catch (Exception ex)
      {         
        currentDataConnector = null;
        ShowException(ex);
      }
      finally
      {
        // A connector with an unsupported dialect forces custom SQL mode before the connector is
        // handed to a designer.
        if (IsUnsupportedSqlDialect())
        {
          SetQueryType(SqlQueryType.CustomSqlMode);
        }

        if (GetQueryType() == SqlQueryType.CustomSqlMode)
        {
          customSqlEditor.SetConnector(currentDataConnector);
        }
        else
        {
          // The builder is also told whether the selected definition is shared, and whether it may
          // preview automatically.
          queryBuilder.SetDataConnector(currentDataConnector, connectorPicker.GetSelectedDefinition().IsShared, autoPreview);
        }
        SetVisibilityOfObjects();
      }
    }

    /// <summary>
    /// Fires when a connector has been created from the overlay. It leaves the empty state,
    /// re-enables the controls, records the connector in recent connectors and then rebuilds the
    /// controls from the query.
    /// </summary>
    private void OnConnectorCreated(object sender, ObjectEventArgs e)
    {
      try
      {
        SetEmptyState(false);
        WpfUtil.SetVisibility(false, new UIElement[] { loadingOverlay });
        ShowMessage(string.Empty);
        if (!IsDialogMode())
        {
          connectorButton.IsEnabled = true;
        }
        WpfUtil.EnableControls(true, new UIElement[] { dataConnectorsMenu, okButton });

        DbDataConnectorBase dataConnector = (DbDataConnectorBase)e.Object;
        RefreshService.Refresh(dataConnector.Name, true);
        AppServices.GetRecentConnectors().Add(dataConnector.Name);
        // A query that already names a connector keeps it; only a query without one gets the new
        // connector.
        if (String.IsNullOrEmpty(GetQuery().DataConnectorDefinition.Name))
        {
          GetQuery().DataConnectorDefinition = new DataConnectorDefinition(dataConnector.Name, true, default(DataConnectorDefinitionType));
        }
        InitializeObjectsFromQuery();
      }
      catch (Exception ex)
      {
        ReportError(ex, null);
      }
    }

    private void OnOverlayErrorRaised(object sender, ErrorEventArgs2 e)
    {
      // Overlay errors go to the errorRaised subscribers, which for windows made by the static
      // openers close the window.
      OnErrorRaised(e);
    }

    #region Custom SQL editor events

    /// <summary>
    /// Lets WPF re-check command availability when the editor's state changes.
    /// </summary>
    private void OnCustomSqlCommandStateChanged(object sender, EventArgs e)
    {
      CommandManager.InvalidateRequerySuggested();
    }

    private void OnCustomSqlErrorOccurred(object sender, ErrorEventArgs e)
    {
      // ErrorOccurred is shown inline, while ErrorRaised is passed on to the subscribers together
      // with the failing statement.
      ShowException(e.GetException());
    }

    private void OnCustomSqlErrorCleared(object sender, EventArgs e)
    {
      ShowMessage(string.Empty);
    }

    private void OnCustomSqlErrorRaised(object sender, ErrorEventArgs2 e)
    {
      ReportError(e.GetException(), e.GetStatement());
    }

    private void OnCustomSqlQueryStarted(object sender, EventArgs e)
    {
      // While a query runs, the mode button turns into a cancel button; RunOrCancelQuery reads
      // this label.
      modeToggle.LabelText = StringTable.Lookup(1419720531);
      modeToggle.Image = AppServices.GetImage(StringTable.Lookup(1419720546));
    }

    private void OnCustomSqlQueryFinished(object sender, EventArgs e)
    {
      modeToggle.LabelText = StringTable.Lookup(1419720361);
      modeToggle.Image = AppServices.GetImage(StringTable.Lookup(1419720567));
      // Restores the run label, then snapshots the query for possible reuse of the preview.
      StorePreviewedQuery();
    }

    #endregion

    #region Query builder events

    private void OnQueryBuilderModified(object sender, EventArgs e)
    {
      // Any builder modification marks the query as edited until the next save, open or new query.
      forceModified = true;
    }

    private void OnQueryBuilderCommandStateChanged(object sender, EventArgs e)
    {
      CommandManager.InvalidateRequerySuggested();
    }

    private void OnQueryBuilderErrorOccurred(object sender, ErrorEventArgs e)
    {
      ShowException(e.GetException());
    }

    private void OnQueryBuilderErrorCleared(object sender, EventArgs e)
    {
      ShowMessage(string.Empty);
    }

    private void OnQueryBuilderQueryStarted(object sender, EventArgs e)
    {
      modeToggle.LabelText = StringTable.Lookup(1419720531);
      modeToggle.Image = AppServices.GetImage(StringTable.Lookup(1419720546));
    }

    private void OnQueryBuilderQueryFinished(object sender, EventArgs e)
    {
      modeToggle.LabelText = StringTable.Lookup(1419720361);
      modeToggle.Image = AppServices.GetImage(StringTable.Lookup(1419720567));
      // Same as the custom SQL handler: restores the run state and snapshots the previewed query.
      StorePreviewedQuery();
    }

    private void OnQueryBuilderErrorRaised(object sender, ErrorEventArgs2 e)
    {
      // Builder errors are passed on without a statement.
      ReportError(e.GetException(), null);
    }

    #endregion

    /// <summary>
    /// Updates various things depending on SQL query type selected.
    /// </summary>
    private void OnQueryTypeChanged(object sender, EventArgs e)
    {
      // Runs after the switch has changed, so GetQueryType already returns the new mode. The query
      // of the mode being left is cancelled. Switching to custom SQL copies the builder's
      // generated SQL into the editor.
      try
      {
        if (GetQueryType() == SqlQueryType.CustomSqlMode)
        {
          queryBuilder.CancelRunningQuery();          
        }
        else
        {
          customSqlEditor.CancelQuery();
        }

        RefreshDataConnector(true);

        if (GetQueryType() == SqlQueryType.CustomSqlMode)
        {
          customSqlEditor.SelectResultsTab();
          CopyGeneratedSql();
        }

        SetVisibilityOfObjects();
      }
      catch (Exception ex)
      {
        ReportError(ex, null);
      }
    }

    public DataConnectorDefinition GetConnectorDefinition()
    {
      return connectorPicker.GetSelectedDefinition();
    }

    /// <summary>
    /// Gets the type of SQL query type.
    /// </summary>
    public SqlQueryType GetQueryType()
    {
      // Any index other than 0 counts as custom SQL mode.
      if (queryTypeSwitch.GetSelectedIndex() != 0)
      {
        return SqlQueryType.CustomSqlMode;
      }
      return SqlQueryType.QueryBuilderMode;
    }

    /// <summary>
    /// Changes the SQL query type in the GUI. The type variable will be returned when calling GetQueryType.
    /// </summary>    
    public void SetQueryType(SqlQueryType queryType)
    {      
      // Maps back to the switch index: builder mode is 0 and custom SQL is 1.
      queryTypeSwitch.SetSelectedIndex(queryType == SqlQueryType.QueryBuilderMode ? 0 : 1);      
    }

    #region DataSource

    private void InitializeDataConnectors()
    {
      try
      {
        // If fetching the shared connectors fails, the error is ignored and the previously held
        // collection is used.
        AppServices.GetDefault().SharedDataConnectors = AppServices.GetSharedConnectorService().GetDataConnectorCollection();
      }
      catch
      {
      }

      // True only when neither the local nor the shared collection contains a database connector.
      bool noDataConnectors = CollectionUtil.IsEnumerableNullOrEmpty<DbDataConnectorBase>(AppServices.GetDefault().DataConnectors.OfType<DbDataConnectorBase>()) && CollectionUtil.IsEnumerableNullOrEmpty<DbDataConnectorBase>(AppServices.GetDefault().SharedDataConnectors.OfType<DbDataConnectorBase>());
      if (noDataConnectors)
      {
        SetEmptyState(true);
      }

      if (IsEmptyState())
      {
        WpfUtil.SetVisibility(true, new UIElement[] { loadingOverlay });
        // The empty state can also come from OpenNewEditor while connectors do exist; in that case
        // the overlay header is cleared instead of set.
        if (noDataConnectors)
        {
          loadingOverlay.SetHeader(StringTable.Lookup(1419720453));
        }
        else
        {
          loadingOverlay.SetHeader(string.Empty);
        }

        if (!IsDialogMode())
        {
          connectorButton.IsEnabled = false;
        }
        WpfUtil.EnableControls(false, new UIElement[] { dataConnectorsMenu, okButton });
        return;
      }

      // The handler is unhooked while the picker is initialized with a clone of the query's
      // connector definition, so setup does not count as a user change.
      connectorPicker.DataConnectorChanged -= OnDataConnectorChanged;
      connectorPicker.Initialize(StringTable.Lookup(1419644558), AppServices.GetDefault(), GetQuery().DataConnectorDefinition.Clone());
      connectorPicker.DataConnectorChanged += OnDataConnectorChanged;
      SetVisibilityOfObjects();
    }

    #endregion

    #region Title

    /// <summary>
    /// Updates the title.
    /// </summary>
    private void UpdateTitle()
    {
      // The title is the file name, or a default name for an unsaved query, followed by two
      // suffixes from the string table.
      string newTitle = (String.IsNullOrEmpty(GetQuery().FileName) ? StringTable.Lookup(1419720941) : GetQuery().FileName) + StringTable.Lookup(1419672092);
      this.Title = newTitle + StringTable.Lookup(1419720663);
    }

    #endregion

    private void UpdateStyle()
    {
      // In builder mode the preview icon reflects AutoPreview; custom SQL mode always shows the
      // same icon.
      if (GetQueryType() == SqlQueryType.QueryBuilderMode)
      {
        previewToggle.Image = GetQuery().Model.AutoPreview ? AppServices.GetImage(StringTable.Lookup(1419724323)) : AppServices.GetImage(StringTable.Lookup(1419724292));
        return;
      }
      previewToggle.Image = AppServices.GetImage(StringTable.Lookup(1419724323));
    }
            
    #region UI eventhandling

    private void OnLoadClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // RefreshPreview hands the preview to the main view and then closes the window. If the
        // query can't be read, the window stays open.
        RefreshPreview();
      }
      catch (Exception ex)
      {
        ReportError(ex, null);        
      }
    }

    private void OnDiscardClick(object sender, RoutedEventArgs e)
    {
      // Closes the window without reading the controls, so any edits are not kept.
      this.Close();
    }

    private void OnPreviewClick(object sender, RoutedEventArgs e)
    {      
      // This is the dialog's OK button. The query is read from the controls first, and if that
      // fails the dialog stays open.
      if (!RetrieveQueryFromWindow(GetQuery()))
      {
        return;
      }
      // EditQueryDialog checks for exactly this true result.
      DialogResult = true;
      this.Close();
    }

    public void ShowDialogButtons()
    {
      // In dialog mode the connector and close buttons are replaced by OK and Cancel.
      WpfUtil.SetVisibility(false, new UIElement[] { connectorButton, closeButton });
      WpfUtil.SetVisibility(true, new UIElement[] { okButton, cancelButton });
    }
    
    private void RefreshPreview()
    {
      if (!RetrieveQueryFromWindow(GetQuery()))
      {
        return;
      }

      // The name handed to the main view is the builder's table name in builder mode, or the
      // connector name plus a suffix in custom SQL mode.
      string dataConnectorName = GetQueryType() == SqlQueryType.QueryBuilderMode ? GetQuery().Model.TableName : GetQuery().DataConnectorDefinition.Name + StringTable.Lookup(1419720683);

      connectorPicker.Refresh(false, true);
      Dataset previewdataset = null;
      //Only reuse the preview if the query is the same as the one that has already been previewed
      if (GetQuery().EqualsWithoutVisualSettings(previewedQuery))
      {
        //Use already previewed data if it holds all rows
        if (GetQueryType() == SqlQueryType.QueryBuilderMode)
        {
          // Builder data is reused only when fewer rows came back than the preview limit, because
          // then it holds every row. For example, 42 rows against a limit of 100 is reused, while
          // 100 rows passes null and the main view loads the data itself.
          if (queryBuilder.GetResultDataset() != null && queryBuilder.GetResultDataset().Length < previewedQuery.Model.PreviewRows)
          {
            previewdataset = queryBuilder.GetResultDataset(); 
          }
        }
        else
        {
          // In custom SQL mode, the editor's dataset is reused whenever the queries match.
          previewdataset = customSqlEditor.GetDataset(); 
        }
      }
      AppServices.GetMainView().ShowQueryResult(GetQuery(), dataConnectorName, previewdataset);
      this.Close();
    }

    private void CopyGeneratedSql()
    {
      string generatedSql;
      // Nothing is copied if the builder cannot generate SQL or produces empty text.
      if (queryBuilder.TryGenerateSql(out generatedSql, false) && !String.IsNullOrEmpty(generatedSql))
      {
        // Existing editor text that differs is overwritten only after the user confirms; if they
        // decline, the text stays as it is.
        if (!String.IsNullOrEmpty(customSqlEditor.GetSqlText()) && customSqlEditor.GetSqlText() != generatedSql && !MessageService.Confirm(StringTable.Lookup(1419719129), null))
        {
          return;
        }
        customSqlEditor.SetSqlText(generatedSql);
        // The copied SQL is run at once, so the results tab shows its data.
        customSqlEditor.LoadDataAsync();
      }
    }

    #endregion

    #region Errors

    private void ShowMessage(string message)
    {
      // An empty or whitespace message hides the error bar. Plain messages have no exception, so
      // the details button is hidden as well.
      errorText.Text = message;
      currentException = null;
      WpfUtil.SetVisibility(!String.IsNullOrWhiteSpace(message), new UIElement[] { errorBorder });
      WpfUtil.SetVisibility(false, new UIElement[] { errorDetailsButton });
    }

    private void ShowException(Exception ex)
    {
      errorText.Text = ex.Message;
      currentException = ex;
      WpfUtil.SetVisibility(!String.IsNullOrWhiteSpace(ex.Message), new UIElement[] { errorBorder });
      // The details button appears only for a visible error whose exception has an inner
      // exception.
      WpfUtil.SetVisibility(ShowingDetailsAsMessageboxOk(), new UIElement[] { errorDetailsButton });
    }

    private bool IsErrorShown()
    {
      return errorBorder.Visibility == Visibility.Visible;
    }

    private void ShowDetails()
    {
      string text = String.Empty;
      if (currentException == null)
      {
        // Without an exception, the plain message text is shown as the details.
        text = errorText.Text;      
      }
      else
      {
        text = new Error(currentException, AppServices.GetDefault(), (ActionBase)null).ToString();
      }
      ActionStyles.ShowText(text);
    }

    private bool ShowingDetailsAvailable()
    {
      return IsErrorShown();
    }

    private void HideDetails()
    {
      WpfUtil.SetVisibility(false, new UIElement[] { errorBorder });
    }

    private bool ShowingDetailsAsMessageboxOk()
    {
      return errorBorder.Visibility == Visibility.Visible && currentException != null && currentException.InnerException != null;
    }

    private void ShowDetailsAsMessageBox()
    {
      if (currentException != null)
      {
        // Does nothing when the shown error has no exception.
        ErrorListDialog.ShowError(new Error(currentException, AppServices.GetDefault(), (ActionBase)null), AppServices.GetDefault(), AppServices.GetCurrentFileName());
      }
    }

    public void AddErrorHandler(ErrorEventHandler2 handler)
    {
      errorRaised += handler;
    }

    public void RemoveErrorHandler(ErrorEventHandler2 handler)
    {
      errorRaised -= handler;
    }

    protected void OnErrorRaised(ErrorEventArgs2 e)
    {
      // With no subscribers, raising the event does nothing.
      errorRaised?.Invoke(this, e);
    }

    /// <summary>
    /// The statement may be null, and builder and window errors pass null.
    /// </summary>
    protected void ReportError(Exception ex, string statement)
    {
      OnErrorRaised(new ErrorEventArgs2(ex, statement));
    }

    #endregion

    #region Opening the window

    /// <summary>
    /// Creates a new query window, loads the file if there is one and shows it.
    /// </summary>
    /// <param name="fileName">Query file name</param>
    /// <param name="owner">The owning window</param>
    public static QueryEditorWindow OpenEditor(string fileName, Window owner)
    {
      // The file is loaded before Show, so OnLoaded finds a non-null query and fills the controls
      // from it.
      QueryEditorWindow window = new QueryEditorWindow();
      window.Owner = owner ?? AppServices.GetMainWindow();

      if (String.IsNullOrEmpty(fileName))
      {
        ActionStyles.CenterWindow(window, 300, 100);
      }
      else
      {
        window.LoadFromFile(fileName, false);        
      }
      
      // The error handler is attached before Show, so errors reported while the window loads
      // also reach it.
      window.AddErrorHandler((sender, e) =>
      {
        CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetStatement());
      });
      window.Show();
      // Pumps pending UI messages before the window is returned to the caller.
      WpfUtil.DoEvents();

      return window;
    }

    /// <summary>
    /// Creates a new query window for the given query file and shows it.
    /// </summary>
    /// <param name="fileName">Query file name</param>
    /// <param name="readOnly">Whether the query is read-only</param>
    /// <param name="owner">The owning window</param>
    public static QueryEditorWindow OpenEditorWithQuery(string fileName, bool readOnly, Window owner)
    {
      QueryEditorWindow window = new QueryEditorWindow();
      window.Owner = owner ?? AppServices.GetMainWindow();
      ActionStyles.CenterWindow(window, 300, 100);

      // The query is only constructed here; OnLoaded finds it non-null and initializes the
      // controls from it.
      window.SetQuery(new Query(fileName, readOnly));

      window.AddErrorHandler((sender, e) =>
      {
        CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetStatement());
      });
      window.Show();
      WpfUtil.DoEvents();

      return window;
    }

    /// <summary>
    /// Creates a new query window that starts by adding a data connector and shows it.
    /// </summary>
    /// <param name="owner">The owning window</param>
    public static QueryEditorWindow OpenNewEditor(Window owner)
    {
      QueryEditorWindow window = new QueryEditorWindow();
      window.Owner = owner ?? AppServices.GetMainWindow();
      ActionStyles.CenterWindow(window, 300, 100);

      // Starts in the empty state, so the overlay for creating a connector is shown;
      // OnConnectorCreated clears the state.
      window.SetEmptyState(true);
      window.AddErrorHandler((sender, e) =>
      {
        CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetStatement());
      });
      window.Show();
      WpfUtil.DoEvents();

      return window;
    }

    /// <summary>
    /// Shows a query window modally to edit the given query.
    /// </summary>
    /// <param name="query">The query to edit; receives the edited query when the user pressed OK</param>
    /// <param name="owner">The owning window</param>
    /// <returns>A value indicating whether the user pressed OK.</returns>
    public static bool EditQueryDialog(ref Query query, Window owner)
    {
      bool isOk = true;
      QueryEditorWindow window = new QueryEditorWindow();      
      window.Owner = owner ?? AppServices.GetMainWindow();
      if (query != null)
      {
        // LoadQuery immediately replaces the reference with a clone, so the window edits the clone
        // and the caller's object stays as it was unless OK is pressed.
        window.SetQuery(query);
        window.LoadQuery(query.Clone());
      }
      else
      {
        ActionStyles.CenterWindow(window, 300, 100);
      }

      // Must be set before ShowDialog, because OnLoaded reads it to show the dialog buttons.
      window.SetDialogMode(true);
      window.AddErrorHandler((sender, e) =>
      {
        CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetStatement());
      });

      bool? dialogResult = window.ShowDialog();
      // Only a true result is accepted. False from Cancel or closing, and null, both leave the
      // caller's query unchanged.
      bool accepted = dialogResult.GetValueOrDefault() == isOk && dialogResult.HasValue;
      if (accepted)
      {
        query = window.GetQuery();
      }

      return accepted;
    }

    public static void CloseWithError(QueryEditorWindow window, Exception ex, string statement)
    {
      // The statement is appended to a string-table prefix; a null statement adds nothing after
      // the prefix. The window is then closed.
      AppServices.ReportException(ex, StringTable.Lookup(1419720692) + statement);
      window.Close();
    }

    #endregion

    #endregion
  }

}
