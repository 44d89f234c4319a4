/*
 * Implements a WPF window for editing one database query, either in a visual query builder panel
 * or in a custom SQL editor, chosen by a two-item selector where index 0 means builder. The edited
 * query lives in currentQuery, and savedQuery holds a clone taken at each new, load or save so
 * IsModified can compare against it. Routed commands go through OnCanExecuteCommand and
 * OnExecuteCommand, which dispatch by command identity or by name. OnLoaded either starts a new
 * query or refreshes the view from a query set beforehand, and UpdateView pushes the query into
 * the selector, the connector panel, the SQL editor and the builder. Handlers catch exceptions and
 * raise them through errorOccurred. The static entry points attach a handler that reports the
 * error and closes the window.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    internal sealed partial class QueryWindow : Window
    {
        /// <summary>
        /// The window is created with no query; currentQuery stays null until a static factory,
        /// LoadQueryFromFile, or NewQuery in OnLoaded sets it.
        /// </summary>
        public QueryWindow()
        {
            InitializeComponent();

            Icon = AppContext.GetIcon();
            // Tells the no-connector notice whether the user may create a connector from it.
            noConnectorNotice.SetCanCreate(ConnectorFactory.CanCreateConnector());

            // Item order matters, because GetQueryType maps index 0 to QueryBuilder and any other
            // index to CustomSql.
            queryTypeSelector.SetItems(new string[] { StringTable.Get(-891146893), StringTable.Get(-891146944) });
            queryTypeSelector.SetSelectedIndex(0);

            // dataConnector is still null at this point, so UpdateVisibility hides every
            // connector-dependent control until a connector is selected.
            UpdateVisibility();

            // Each new window calls this, but the shared F5 gesture is added only once.
            RegisterGestures();
        }

        #region Commands

        /// <summary>
        /// These commands are static and shared by every QueryWindow. The handlers match them by
        /// their Name string through nameof, so a renamed field must stay in step with the switch
        /// cases.
        /// </summary>
        public static RoutedCommand ToggleAutoPreviewCommand = new RoutedCommand(
            nameof(ToggleAutoPreviewCommand), typeof(MainWindow));

        public static RoutedCommand RefreshCommand = new RoutedCommand(
            nameof(RefreshCommand), typeof(MainWindow));

        public static RoutedCommand ExecuteCommand = new RoutedCommand(
            nameof(ExecuteCommand), typeof(MainWindow));

        /// <summary>
        /// OnCanExecuteCommand has no case for this command, so the default branch enables it.
        /// OnExecuteCommand maps it to ShowSql.
        /// </summary>
        public static RoutedCommand UndoCommand = new RoutedCommand(
            nameof(UndoCommand), typeof(MainWindow));

        public static RoutedCommand CopyErrorCommand = new RoutedCommand(
            nameof(CopyErrorCommand), typeof(MainWindow));

        public static RoutedCommand DismissErrorCommand = new RoutedCommand(
            nameof(DismissErrorCommand), typeof(MainWindow));

        #endregion

        #region Properties

        /// <summary>
        /// The query being edited. SaveQuery, OnOkClick and ImportQuery fill it from the controls
        /// through ApplyToQuery.
        /// </summary>
        private Query currentQuery;
        /// <summary>
        /// Clone snapshot taken after new, load and save. It stays null when a factory sets the
        /// query directly, and IsModified then depends on the flag alone.
        /// </summary>
        private Query savedQuery;
        /// <summary>
        /// Built from the controls when a preview finishes with a result. ImportQuery compares it
        /// with the current query to decide whether the preview dataset can be reused.
        /// </summary>
        private Query previewQuery;
        /// <summary>
        /// Set only by EditQueryDialog before the window is shown. It makes OnLoaded show the
        /// compact button set and stops selectConnectorButton from being enabled or disabled.
        /// </summary>
        private bool isEmbedded;
        /// <summary>
        /// Set by OnBuilderModified and cleared only when savedQuery is retaken.
        /// </summary>
        private bool isModified;
        /// <summary>
        /// The connector resolved from the panel for the active mode. It is null when none is
        /// selected or the lookup threw, and UpdateVisibility hides the editing controls while it
        /// is null.
        /// </summary>
        private DbDataConnectorBase dataConnector;

        /// <summary>
        /// To be raised if some method on the dialog throws an exception.
        /// </summary>
        private ErrorEventHandler errorOccurred;

        /// <summary>
        /// The query that the current window displays.
        /// </summary>
        public Query GetCurrentQuery()
        {
            return currentQuery;
        }

        /// <summary>
        /// Replaces the query without touching savedQuery or isModified; callers that need a clean
        /// state retake the snapshot themselves.
        /// </summary>
        private void SetCurrentQuery(Query value)
        {
            currentQuery = value;
        }

        public bool IsEmbedded()
        {
            return isEmbedded;
        }

        private void SetIsEmbedded(bool value)
        {
            isEmbedded = value;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Runs once the window is laid out, so the editorRow.ActualHeight that NewQuery reads is
        /// already measured.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Attaches the shared recent-files list to this window's objects menu. OnClosed
                // detaches it.
                AppContext.GetRecentFiles().AttachMenu(objectsMenu.GetMenu().Items);

                // OnClosed removes this handler by passing a new delegate for the same method on
                // the same window, which compares equal to this one.
                AppContext.GetRecentFiles().AddFileSelectedHandler(new ItemEventHandler2<Tuple<MenuItem, string>>(OnRecentFileClicked));

                if (IsEmbedded())
                {
                    ShowCompactButtons();
                }

                // Null only when ShowEditor was given no file path. The other factories and
                // LoadQueryFromFile set a query before Show, so those windows just refresh the
                // controls.
                if (GetCurrentQuery() == null)
                {
                    // ConfirmDiscardChanges returns true right away here because there is no
                    // current query yet.
                    NewQuery();
                }
                else
                {
                    UpdateView();
                    UpdateTitle();
                }

                // The clipboard handler is removed in OnClosed.
                AppContext.GetMainWindow().GetClipboardWatcher().ClipboardChanged += OnClipboardChanged;
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// The main window's clipboard watcher fires this, and the builder re-evaluates which of
        /// its controls are enabled.
        /// </summary>
        private void OnClipboardChanged(object sender, EventArgs e)
        {
            queryBuilderPanel.UpdateControlStates();
        }

        /// <summary>
        /// Running builder and editor queries are cancelled first. Then the window unhooks from the
        /// recent-files list and the clipboard watcher, both of which outlive it, and focus goes
        /// back to the main window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                queryBuilderPanel.CancelAllOperations();

                customSqlEditor.CancelAllQueries();

                AppContext.GetRecentFiles().DetachMenu(objectsMenu.GetMenu().Items);

                AppContext.GetRecentFiles().RemoveFileSelectedHandler(new ItemEventHandler2<Tuple<MenuItem, string>>(OnRecentFileClicked));

                AppContext.GetMainWindow().GetClipboardWatcher().ClipboardChanged -= OnClipboardChanged;

                AppContext.GetMainWindow().Focus();

                base.OnClosed(e);
            }
            catch (Exception)
            {
                // Ignore errors that occur during clean up.
            }
        }

        #region Command management

        /// <summary>
        /// WPF can ask for command state before InitializeComponent has finished. The early return
        /// leaves CanExecute at its default false, so no control is touched before it exists.
        /// </summary>
        private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (!IsInitialized)
                {
                    return;
                }

                // ApplicationCommands entries are RoutedUICommand, which derives from
                // RoutedCommand, so the cast holds for both them and the static commands above.
                string commandName = ((RoutedCommand)e.Command).Name;

                // New, Open and Save As are disabled while the no-connector notice is shown. Save
                // depends only on IsModified.
                if (e.Command == ApplicationCommands.New)
                {
                    e.CanExecute = !IsConnectorNoticeVisible();
                }
                else if (e.Command == ApplicationCommands.Open)
                {
                    e.CanExecute = !IsConnectorNoticeVisible();
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    e.CanExecute = IsModified();
                }
                else if (e.Command == ApplicationCommands.SaveAs)
                {
                    e.CanExecute = !IsConnectorNoticeVisible();
                }
                else
                {
                    // Commands with no case, such as UndoCommand, fall to the default branch and
                    // are enabled.
                    switch (commandName)
                    {
                        case nameof(ToggleAutoPreviewCommand):
                            e.CanExecute = IsQueryBuilder();
                            break;

                        case nameof(RefreshCommand):
                            e.CanExecute = true;
                            break;

                        case nameof(ExecuteCommand):
                            e.CanExecute = true;
                            break;

                        case nameof(CopyErrorCommand):
                            e.CanExecute = IsErrorVisible();
                            break;

                        case nameof(DismissErrorCommand):
                            e.CanExecute = CanDismissError();
                            break;

                        default:
                            e.CanExecute = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        private void OnExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string commandName = ((RoutedCommand)e.Command).Name;

                if (e.Command == ApplicationCommands.New)
                {
                    NewQuery();
                }
                else if (e.Command == ApplicationCommands.Open)
                {
                    OpenQuery();
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    SaveQuery(false);
                }
                else if (e.Command == ApplicationCommands.SaveAs)
                {
                    SaveQuery(true);
                }
                else
                {
                    // Dispatch by name. RefreshCommand toggles the preview between start and stop,
                    // ExecuteCommand clears results, and UndoCommand shows the SQL.
                    switch (commandName)
                    {
                        case nameof(ToggleAutoPreviewCommand):
                            ToggleAutoPreview();
                            break;

                        case nameof(RefreshCommand):
                            TogglePreview();
                            break;

                        case nameof(ExecuteCommand):
                            ClearResults();
                            break;

                        case nameof(UndoCommand):
                            ShowSql();
                            break;

                        case nameof(CopyErrorCommand):
                            CopyError();
                            break;

                        case nameof(DismissErrorCommand):
                            DismissError();
                            break;
                    }
                }

                // A command may have changed modification or error state, so WPF is asked to
                // re-run every CanExecute check.
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// F5 then invokes RefreshCommand, which starts or stops the preview through TogglePreview.
        /// </summary>
        private void RegisterGestures()
        {
            // F5 is added to the static command's shared gesture list once, by the first window.
            if (RefreshCommand.InputGestures.Count == 0)
            {
                RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5));
            }
        }

        #endregion

        #region New, open and save query

        /// <summary>
        /// Does nothing if the user cancels at the unsaved-changes prompt or the save that prompt
        /// triggers fails.
        /// </summary>
        private void NewQuery()
        {
            if (!ConfirmDiscardChanges())
                return;

            ActionLogger.LogNewQuery();

            SetCurrentQuery(new Query());

            // Loads the connector named by the new query's default connector definition.
            ConnectorLoader.LoadConnector<DbDataConnectorBase>(GetCurrentQuery().DataConnectorDefinition, true);

            // Both split views start with their upper part at half of the editor row. For example,
            // a 480-pixel row gives "240" to each panel.
            queryBuilderPanel.SetTopRowHeight((editorRow.ActualHeight / 2d).ToString());

            customSqlEditor.SetRowHeight((editorRow.ActualHeight / 2d).ToString());

            // Snapshot first, then clear the flag, so IsModified reports false for the fresh
            // query.
            savedQuery = GetCurrentQuery().Clone();
            isModified = false;

            UpdateView();

            UpdateTitle();

            UpdatePreviewButton();
        }

        /// <summary>
        /// A true result means the caller may proceed. Yes saves to the current file and proceeds
        /// only if that save succeeds. No proceeds without saving. Cancel or closing the prompt
        /// returns false.
        /// </summary>
        private bool ConfirmDiscardChanges()
        {
            if (GetCurrentQuery() == null)
            {
                return true;
            }

            if (!IsModified())
            {
                return true;
            }

            bool? saveChanges = DialogService.AskYesNoCancel(StringTable.Get(-891147823), null);

            // If user wants to save changes
            if (saveChanges == true)
            {
                return SaveQuery(false);
            }

            // If user does not want to save changes
            else if (saveChanges == false)
            {
                return true;
            }

            // User cancelled
            return false;
        }

        /// <summary>
        /// Confirmation is handled here, so LoadQueryFromFile is told not to ask again. It returns
        /// false when the user cancels either the prompt or the file dialog, or when loading fails.
        /// </summary>
        public bool OpenQuery()
        {
            if (!ConfirmDiscardChanges())
                return false;

            string filePath = FileDialog.ShowOpenFileDialog(
                StringTable.Get(-891147886), StringTable.Get(-891148189), StringTable.Get(-891148176), null, null);

            if (filePath != null)
            {
                if (LoadQueryFromFile(filePath, false))
                {
                    // LoadQueryFromFile leaves the controls alone, so the caller refreshes them
                    // from the loaded query.
                    UpdateView();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when validation fails, the user cancels the file dialog, or writing
        /// throws. The snapshot is retaken only after a successful write.
        /// </summary>
        public bool SaveQuery(bool saveAs)
        {
            try
            {
                // Copies the controls into the current query first. If the active mode is not
                // valid, nothing is written.
                if (!ApplyToQuery(GetCurrentQuery()))
                {
                    return false;
                }

                // Save to the same file unless the query has no file yet or
                // the user picked "save as".
                string filePath = null;
                if (!saveAs && !string.IsNullOrEmpty(GetCurrentQuery().FilePath))
                {
                    filePath = GetCurrentQuery().FilePath;
                }
                else
                {
                    // The query's existing path, if any, is passed to the dialog along with the
                    // title and filter entries.
                    filePath = FileDialog.ShowSaveFileDialog(
                        StringTable.Get(-891148247),
                        StringTable.Get(-891148189),
                        StringTable.Get(-891148176),
                        GetCurrentQuery().FilePath,
                        true,
                        null);
                }

                // User cancelled
                if (filePath == null)
                {
                    return false;
                }

                ActionLogger.LogSaveQuery(GetCurrentQuery(), filePath, saveAs);

                // The wait cursor is cleared again after the write or in the catch block, so a
                // failed save does not leave it in place.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Stores the open project's path in the query before writing.
                GetCurrentQuery().ProjectPath = AppContext.GetProject().FilePath;
                GetCurrentQuery().SaveFile(filePath);
                // The clone taken after writing becomes the baseline for IsModified.
                savedQuery = GetCurrentQuery().Clone();
                isModified = false;

                System.Windows.Input.Mouse.OverrideCursor = null;

                AppContext.GetRecentFiles().Add(filePath);
                UpdateTitle();
                UpdatePreviewButton();
                return true;
            }
            catch (Exception ex)
            {
                // Clears the wait cursor, logs the error and shows it, then reports failure to the
                // caller.
                System.Windows.Input.Mouse.OverrideCursor = null;

                ActionLogger.LogError(ex, null);

                DialogService.ShowError(string.Format(StringTable.Get(-891148235), ex.Message), null);

                return false;
            }
        }

        /// <summary>
        /// Reads a query file into a new current query and applies its stored window and split
        /// sizes. It does not refresh the controls; callers run UpdateView on success. On failure
        /// it shows the error and leaves a blank query.
        /// </summary>
        public bool LoadQueryFromFile(string filePath, bool confirmDiscard)
        {
            try
            {
                // Only ask about unsaved changes if requested
                if (confirmDiscard && !ConfirmDiscardChanges())
                {
                    return false;
                }

                ActionLogger.LogOpenQuery(filePath);

                // The query is replaced before reading, so the old query is gone even if ReadFile
                // throws.
                SetCurrentQuery(new Query());
                // ReadFile returns a column list, which is handed to QueryLoader below when it is
                // not empty.
                List<string> columns = GetCurrentQuery().ReadFile(filePath);

                savedQuery = GetCurrentQuery().Clone();
                isModified = false;

                ConnectorBindingHelper.ApplyWindowSize(this, GetCurrentQuery().WindowWidth, GetCurrentQuery().WindowHeight);

                // Only the split sizes of the mode stored in the file are applied; the other panel
                // keeps its current layout.
                if (GetCurrentQuery().QueryType == SqlQueryType.QueryBuilder)
                {
                    queryBuilderPanel.SetLeftColumnWidth(GetCurrentQuery().QueryBuilderObjectsAreaWidth);
                    queryBuilderPanel.SetTopRowHeight(GetCurrentQuery().QueryBuilderConditionAreaHeight);
                }
                else
                {
                    customSqlEditor.SetColumnWidth(GetCurrentQuery().CustomSqlObjectsAreaWidth);
                    customSqlEditor.SetRowHeight(GetCurrentQuery().CustomSqlQueryAreaHeight);
                }

                // Add to recently opened files
                AppContext.GetRecentFiles().Add(filePath);

                if (!CollectionUtil.IsListNullOrEmpty(columns))
                {
                    QueryLoader.LoadColumns(columns);
                }

                return true;
            }
            catch (Exception ex)
            {
                ActionLogger.LogError(ex, null);

                // Remove file in case a missing file caused the error
                AppContext.GetRecentFiles().Remove(filePath);

                DialogService.ShowError(string.Format(StringTable.Get(-891148035), ex.Message), null);

                // Set the query default, because we had to clear it
                SetCurrentQuery(new Query());
                savedQuery = GetCurrentQuery().Clone();
                isModified = false;

                return false;
            }
            finally
            {
                // Runs on both success and failure, so the title and preview image always match
                // whichever query ended up current.
                UpdateTitle();
                UpdatePreviewButton();
            }
        }

        /// <summary>
        /// Uses the given object as the current query without reading a file or touching recent
        /// files. EditQueryDialog passes a clone, so edits do not reach the caller's object unless
        /// the dialog is confirmed.
        /// </summary>
        public bool LoadQuery(Query query)
        {
            try
            {
                SetCurrentQuery(query);

                savedQuery = GetCurrentQuery().Clone();
                isModified = false;

                ConnectorBindingHelper.ApplyWindowSize(this, GetCurrentQuery().WindowWidth, GetCurrentQuery().WindowHeight);

                if (GetCurrentQuery().QueryType == SqlQueryType.QueryBuilder)
                {
                    queryBuilderPanel.SetLeftColumnWidth(GetCurrentQuery().QueryBuilderObjectsAreaWidth);
                    queryBuilderPanel.SetTopRowHeight(GetCurrentQuery().QueryBuilderConditionAreaHeight);
                }
                else
                {
                    customSqlEditor.SetColumnWidth(GetCurrentQuery().CustomSqlObjectsAreaWidth);
                    customSqlEditor.SetRowHeight(GetCurrentQuery().CustomSqlQueryAreaHeight);
                }

                return true;
            }
            catch (Exception ex)
            {
                DialogService.ShowError(string.Format(StringTable.Get(-891148122), ex.Message), null);

                // Set the query default, because we had to clear it
                SetCurrentQuery(new Query());
                savedQuery = GetCurrentQuery().Clone();
                isModified = false;

                return false;
            }
            finally
            {
                UpdateTitle();
                UpdatePreviewButton();
            }
        }

        /// <summary>
        /// Writes the controls' state into the given query. It is used for the current query before
        /// save, OK and import, and for previewQuery after a preview. A false result means
        /// validation failed or an error was shown, and callers abort.
        /// </summary>
        private bool ApplyToQuery(Query query)
        {
            try
            {
                // Fails without a message of its own: custom SQL must have text, and the builder
                // must pass its preview validation.
                if (!IsQueryValid())
                {
                    return false;
                }

                query.DataConnectorDefinition = GetDataConnectorDefinition();

                query.QueryType = GetQueryType();

                // Only the active mode's content is written. The other mode's Model or Statement
                // and Columns keep their earlier values.
                if (query.QueryType == SqlQueryType.QueryBuilder)
                {
                    // Stores a clone, so later builder edits do not reach the stored model.
                    query.Model = queryBuilderPanel.BuildQueryModel(false).Clone();
                    query.Model.AreColumnAndExpressionTypesValid = queryBuilderPanel.GetAreTypesValid();
                }
                else
                {
                    query.Statement = customSqlEditor.GetSql();

                    query.Columns = customSqlEditor.FilterColumns();
                }

                // The casts truncate the window size; for example, a width of 812.6 is stored as
                // 812.
                query.WindowWidth = (int)Width;
                query.WindowHeight = (int)Height;

                if (query.QueryType == SqlQueryType.QueryBuilder)
                {
                    query.QueryBuilderObjectsAreaWidth = queryBuilderPanel.GetLeftColumnWidth();
                    query.QueryBuilderConditionAreaHeight = queryBuilderPanel.GetTopRowHeight();
                }
                else
                {
                    query.CustomSqlObjectsAreaWidth = customSqlEditor.GetColumnWidth();
                    query.CustomSqlQueryAreaHeight = customSqlEditor.GetRowHeight();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception while copying is shown to the user and turned into a false result.
                DialogService.ShowError(string.Format(StringTable.Get(-891152529), ex.Message), null);
                return false;
            }
        }

        /// <summary>
        /// Checks only the active mode, so an empty SQL editor does not block saving a builder
        /// query.
        /// </summary>
        private bool IsQueryValid()
        {
            if (GetQueryType() == SqlQueryType.CustomSql)
            {
                return customSqlEditor.HasSql();
            }

            return queryBuilderPanel.ValidateForPreview();
        }

        #endregion

        #region Misc helpers

        /// <summary>
        /// Check if the notice about missing data connectors is shown.
        /// </summary>
        private bool IsConnectorNoticeVisible()
        {
            return noConnectorNotice.IsVisible;
        }

        /// <summary>
        /// Check if anything in the query or its settings was changed
        /// since it was opened or saved.
        /// </summary>
        private bool IsModified()
        {
            // A change counts as modified either when the builder reported an edit or when the
            // current query no longer equals the snapshot taken at the last load, save or new. The
            // flag is cleared whenever that snapshot is taken.
            return isModified || (savedQuery != null && GetCurrentQuery() != null && !savedQuery.Equals(GetCurrentQuery()));
        }

        /// <summary>
        /// Pushes the current query into every panel. The order matters: the type is set before the
        /// connector panel so SelectDataConnector hands the connector to the right mode.
        /// </summary>
        private void UpdateView()
        {
            // The handler is detached while the type is set from code, so OnQueryTypeChanged does
            // not cancel queries, switch connectors or offer to copy builder SQL.
            queryTypeSelector.SelectedIndexChanged -= OnQueryTypeChanged;
            SetQueryType(GetCurrentQuery().QueryType);
            queryTypeSelector.SelectedIndexChanged += OnQueryTypeChanged;
            InitializeConnectorPanel();

            // When there are no connectors, InitializeConnectorPanel has shown the notice, and the
            // editors are not loaded.
            if (!IsConnectorNoticeVisible())
            {
                // Passes false so the builder gets the connector without a refresh.
                SelectDataConnector(false);
                customSqlEditor.ResetQueryView();
                customSqlEditor.SetSql(GetCurrentQuery().Statement);
                // The editor receives the result of Columns.Clone(), not the query's own list.
                customSqlEditor.SetSelectedColumns(GetCurrentQuery().Columns.Clone());
                queryBuilderPanel.LoadQueryModel(GetCurrentQuery().Model);
            }
        }

        /// <summary>
        /// The button caption serves as the run state. The query-finished handlers set the idle
        /// caption and the query-started handlers set another, so a matching caption starts a
        /// preview and any other caption stops the running one.
        /// </summary>
        private void TogglePreview()
        {
            if (modeToggle.Caption == StringTable.Get(-891152561))
            {
                StartPreview();
                return;
            }

            StopPreview();
        }

        private void StartPreview()
        {
            if (GetQueryType() == SqlQueryType.QueryBuilder)
            {
                queryBuilderPanel.TryPreview();
                return;
            }

            customSqlEditor.ExecuteQueryAsync();
        }

        private void StopPreview()
        {
            if (GetQueryType() == SqlQueryType.QueryBuilder)
            {
                queryBuilderPanel.CancelRunningQuery();
                return;
            }

            customSqlEditor.CancelQuery();
        }

        private bool IsQueryBuilder()
        {
            return GetQueryType() == SqlQueryType.QueryBuilder;
        }

        /// <summary>
        /// Only reachable in builder mode, because OnCanExecuteCommand enables it only there. It
        /// flips the flag on the current query's model directly.
        /// </summary>
        private void ToggleAutoPreview()
        {
            GetCurrentQuery().Model.AutoPreview = !GetCurrentQuery().Model.AutoPreview;
            UpdatePreviewButton();
        }

        /// <summary>
        /// In custom SQL mode this only resets the editor's scroll position; the builder clears its
        /// results.
        /// </summary>
        private void ClearResults()
        {
            if (GetQueryType() == SqlQueryType.CustomSql)
            {
                customSqlEditor.ResetScroll();
                return;
            }

            queryBuilderPanel.ClearResults();
        }

        private void ShowSql()
        {
            if (GetQueryType() == SqlQueryType.CustomSql)
            {
                customSqlEditor.ShowSqlDialog();
                return;
            }

            queryBuilderPanel.ShowGeneratedSql();
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// The recent-files list is shared, so every open window receives each click. The menu
        /// check lets only the window whose menu holds the clicked item load the file.
        /// </summary>
        private void OnRecentFileClicked(object sender, ItemEventArgs<Tuple<MenuItem, string>> e)
        {
            try
            {
                if (!objectsMenu.GetMenu().Items.Contains(e.GetItem().Item1))
                {
                    return;
                }

                // Asks about unsaved changes first, unlike the open path, which confirms before
                // calling.
                if (LoadQueryFromFile(e.GetItem().Item2, true))
                {
                    UpdateView();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Re-resolves the connector for the active mode with a refresh, then refreshes the panel
        /// and the visibility.
        /// </summary>
        private void OnConnectorChanged(object sender, EventArgs e)
        {
            try
            {
                SelectDataConnector(true);
                dataConnectorPanel.Refresh(true, false);
                UpdateVisibility();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        private void OnNoticeError(object sender, ConnectorErrorEventArgs e)
        {
            ShowError(string.Format(StringTable.Get(-891071964), e.Value));
        }

        /// <summary>
        /// The editing controls require both a panel selection and a connector that resolved
        /// without error. For example, if GetSelectedConnector throws, dataConnector is null and
        /// everything stays hidden while the error is shown.
        /// </summary>
        private void UpdateVisibility()
        {
            bool isConnectorSelected = dataConnectorPanel.HasSelection() && dataConnector != null;
            WpfUtil.SetVisibility(isConnectorSelected, connectorLabel, queryTypeSelector, previewToggle, modeToggle, browseToggle, copyToggle);
            WpfUtil.SetVisibility(isConnectorSelected && GetQueryType() == SqlQueryType.QueryBuilder, queryBuilderPanel);
            WpfUtil.SetVisibility(isConnectorSelected && GetQueryType() == SqlQueryType.CustomSql, customSqlEditor);
        }

        /// <summary>
        /// Records the state behind the preview only when the active mode produced a dataset;
        /// otherwise the previous previewQuery is kept.
        /// </summary>
        private void RememberPreviewQuery()
        {
            if ((GetQueryType() == SqlQueryType.QueryBuilder ? queryBuilderPanel.GetResultDataset() : customSqlEditor.GetDataset()) != null)
            {
                previewQuery = new Query();
                ApplyToQuery(previewQuery);
            }
        }

        /// <summary>
        /// The finally block hands the connector to the active mode even when the lookup fails, so
        /// that mode gets null instead of a stale connector. The inactive mode is updated only when
        /// OnQueryTypeChanged calls this again.
        /// </summary>
        private void SelectDataConnector(bool refresh)
        {
            try
            {
                dataConnector = dataConnectorPanel.GetSelectedConnector<DbDataConnectorBase>();
            }
            catch (Exception ex)
            {
                dataConnector = null;
                ShowError(ex.Message);
            }
            finally
            {
                if (GetQueryType() == SqlQueryType.CustomSql)
                {
                    customSqlEditor.SetConnector(dataConnector);
                }
                else
                {
                    queryBuilderPanel.SetDataConnector(dataConnector, dataConnectorPanel.GetDefinition().IsShared, refresh);
                }

                UpdateVisibility();
            }
        }

        /// <summary>
        /// Called after a connector is created from the notice. InitializeConnectorPanel only ever
        /// shows the notice, so it is hidden here, and the controls it disabled are enabled again.
        /// </summary>
        private void OnConnectorCreated(object sender, ConnectorSelectedEventArgs e)
        {
            try
            {
                WpfUtil.SetVisibility(false, noConnectorNotice);
                ShowError(string.Empty);

                if (!IsEmbedded())
                {
                    // Compact mode hides this button, so it is left alone when embedded.
                    selectConnectorButton.IsEnabled = true;
                }

                WpfUtil.EnableControls(true, objectsMenu, okButton);

                DbDataConnectorBase connector = (DbDataConnectorBase)e.GetConnector();
                ConnectorLoader.LoadByName(connector.Name, true);

                // A query with no connector name adopts the new connector as a shared database
                // definition.
                if (string.IsNullOrEmpty(GetCurrentQuery().DataConnectorDefinition.Name))
                {
                    GetCurrentQuery().DataConnectorDefinition = new DataConnectorDefinition(connector.Name, true, DataConnectorDefinitionType.Database);
                }

                // With a connector now available, UpdateView initializes the panel and loads the
                // editors.
                UpdateView();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        private void OnConnectorPanelError(object sender, ErrorEventArgs e)
        {
            // Forwards the error to errorOccurred. Windows opened through the static factories
            // report it and then close.
            RaiseError(e);
        }

        private void OnConnectorPanelStateChanged(object sender, EventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Builder and editor messages are shown in the inline error area, whereas exceptions are
        /// raised through errorOccurred.
        /// </summary>
        private void OnBuilderError(object sender, ConnectorErrorEventArgs e)
        {
            ShowError(e.Value);
        }

        private void OnBuilderErrorCleared(object sender, EventArgs e)
        {
            ShowError(string.Empty);
        }

        private void OnBuilderException(object sender, ErrorEventArgs e)
        {
            ReportException(e.GetException(), e.GetMessage());
        }

        private void OnBuilderQueryStarted(object sender, EventArgs e)
        {
            // Switches the caption away from the idle entry, so the next Refresh stops the query
            // instead of starting a new one.
            modeToggle.Caption = StringTable.Get(-891152545);
            modeToggle.Image = AppContext.GetImage(StringTable.Get(-891152600));
        }

        private void OnBuilderQueryFinished(object sender, EventArgs e)
        {
            modeToggle.Caption = StringTable.Get(-891152561);
            modeToggle.Image = AppContext.GetImage(StringTable.Get(-891152581));
            // Restores the idle caption and image, then records which query produced the result.
            RememberPreviewQuery();
        }

        private void OnBuilderModified(object sender, EventArgs e)
        {
            // Builder edits only set this flag; it is cleared when the snapshot is retaken on new,
            // load or save.
            isModified = true;
        }

        private void OnBuilderStateChanged(object sender, EventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnSqlEditorError(object sender, ConnectorErrorEventArgs e)
        {
            ShowError(e.Value);
        }

        private void OnSqlEditorErrorCleared(object sender, EventArgs e)
        {
            ShowError(string.Empty);
        }

        private void OnSqlEditorQueryStarted(object sender, EventArgs e)
        {
            modeToggle.Caption = StringTable.Get(-891152545);
            modeToggle.Image = AppContext.GetImage(StringTable.Get(-891152600));
        }

        private void OnSqlEditorQueryFinished(object sender, EventArgs e)
        {
            modeToggle.Caption = StringTable.Get(-891152561);
            modeToggle.Image = AppContext.GetImage(StringTable.Get(-891152581));
            RememberPreviewQuery();
        }

        private void OnSqlEditorException(object sender, ErrorEventArgs e)
        {
            // Unlike the builder handler, this passes no message, only the exception.
            ReportException(e.GetException(), null);
        }

        /// <summary>
        /// The selector already holds the new index here, so GetQueryType returns the mode being
        /// entered, and the query in the mode being left is cancelled.
        /// </summary>
        private void OnQueryTypeChanged(object sender, EventArgs e)
        {
            try
            {
                if (GetQueryType() == SqlQueryType.CustomSql)
                {
                    queryBuilderPanel.CancelRunningQuery();
                }
                else
                {
                    customSqlEditor.CancelQuery();
                }

                SelectDataConnector(true);

                if (GetQueryType() == SqlQueryType.CustomSql)
                {
                    customSqlEditor.ShowQueryTab();
                    // Entering custom SQL mode offers the builder's generated SQL to the editor.
                    CopyBuilderSqlToEditor();
                }

                UpdateVisibility();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        public DataConnectorDefinition GetDataConnectorDefinition()
        {
            return dataConnectorPanel.GetDefinition();
        }

        /// <summary>
        /// Any index other than 0 is treated as CustomSql.
        /// </summary>
        public SqlQueryType GetQueryType()
        {
            if (queryTypeSelector.GetSelectedIndex() != 0)
            {
                return SqlQueryType.CustomSql;
            }

            return SqlQueryType.QueryBuilder;
        }

        public void SetQueryType(SqlQueryType queryType)
        {
            queryTypeSelector.SetSelectedIndex(queryType == SqlQueryType.QueryBuilder ? 0 : 1);
        }

        /// <summary>
        /// Shows the no-connector notice when neither the project nor the shared collection holds a
        /// database connector. Otherwise it initializes the connector panel from the current
        /// query's definition.
        /// </summary>
        private void InitializeConnectorPanel()
        {
            try
            {
                // Failures fetching shared connectors from the server are ignored, and the
                // previously loaded shared collection is used.
                AppContext.GetProject().SharedDataConnectors = AppContext.GetServerClient().GetDataConnectorCollection();
            }
            catch { /* ignore */ }

            if (CollectionUtil.IsEnumerableNullOrEmpty<DbDataConnectorBase>(AppContext.GetProject().DataConnectors.OfType<DbDataConnectorBase>()) &&
                CollectionUtil.IsEnumerableNullOrEmpty<DbDataConnectorBase>(AppContext.GetProject().SharedDataConnectors.OfType<DbDataConnectorBase>()))
            {
                WpfUtil.SetVisibility(true, noConnectorNotice);

                if (!IsEmbedded())
                {
                    selectConnectorButton.IsEnabled = false;
                }

                // Returns before initializing the panel, so the panel keeps no selection and the
                // editing controls stay hidden.
                WpfUtil.EnableControls(false, objectsMenu, okButton);
                return;
            }

            // The handler is detached during Initialize so its initial selection does not trigger
            // OnConnectorChanged, and the panel gets a clone of the definition instead of the
            // query's own object.
            dataConnectorPanel.ConnectorChanged -= OnConnectorChanged;
            dataConnectorPanel.Initialize(StringTable.Get(-891070481), AppContext.GetProject(), GetCurrentQuery().DataConnectorDefinition.Clone());
            dataConnectorPanel.ConnectorChanged += OnConnectorChanged;
            UpdateVisibility();
        }

        private void UpdateTitle()
        {
            // Uses a fallback entry when the query has no file name, then appends a suffix entry
            // before formatting the title.
            string fileName = (string.IsNullOrEmpty(GetCurrentQuery().FileName) ? StringTable.Get(-891148951) : GetCurrentQuery().FileName) + StringTable.Get(-891030421);
            Title = string.Format(StringTable.Get(-891152635), fileName);
        }

        private void UpdatePreviewButton()
        {
            // In builder mode the image reflects the AutoPreview flag. Custom SQL mode uses the
            // same image as the builder's auto-preview-on state.
            if (GetQueryType() == SqlQueryType.QueryBuilder)
            {
                previewToggle.Image = GetCurrentQuery().Model.AutoPreview ? AppContext.GetImage(StringTable.Get(-891143998)) : AppContext.GetImage(StringTable.Get(-891143943));
                return;
            }

            previewToggle.Image = AppContext.GetImage(StringTable.Get(-891143998));
        }

        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ImportQuery();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // The dialog stays open when the query cannot be applied.
            if (!ApplyToQuery(GetCurrentQuery()))
            {
                return;
            }

            // EditQueryDialog reads this true result as confirmation. WPF throws
            // InvalidOperationException when DialogResult is set on a window not shown with
            // ShowDialog.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Called from OnLoaded for embedded windows. It swaps the connector-selection and cancel
        /// buttons for OK and dismiss.
        /// </summary>
        public void ShowCompactButtons()
        {
            WpfUtil.SetVisibility(false, selectConnectorButton, cancelButton);
            WpfUtil.SetVisibility(true, okButton, dismissButton);
        }

        #endregion

        #region Active query execution

        /// <summary>
        /// Imports the current query and then closes the window. A preview result is reused instead
        /// of re-running the query when it still matches.
        /// </summary>
        private void ImportQuery()
        {
            if (!ApplyToQuery(GetCurrentQuery()))
            {
                return;
            }

            // Builder queries use the model's table name; custom SQL uses a name formatted from
            // the connector name.
            string tableName = GetQueryType() == SqlQueryType.QueryBuilder
              ? GetCurrentQuery().Model.TableName
              : string.Format(StringTable.Get(-891152404), GetCurrentQuery().DataConnectorDefinition.Name);
            dataConnectorPanel.Refresh(false, true);

            Morph.FSContracts.Dataset dataset = null;
            // The dataset is reused only when the query matches the one behind the last preview in
            // everything except visual settings. A builder result is reused only when it has fewer
            // rows than the preview limit, since a full result may have been cut short. For
            // example, with a limit of 100, 42 rows are reused but 100 are not. Otherwise null is
            // passed to the importer.
            if (GetCurrentQuery().EqualsWithoutVisualSettings(previewQuery))
            {
                if (GetQueryType() == SqlQueryType.QueryBuilder)
                {
                    if (queryBuilderPanel.GetResultDataset() != null && queryBuilderPanel.GetResultDataset().Length < previewQuery.Model.PreviewRows)
                    {
                        dataset = queryBuilderPanel.GetResultDataset();
                    }
                }
                else
                {
                    dataset = customSqlEditor.GetDataset();
                }
            }

            AppContext.GetImporter().ImportQuery(GetCurrentQuery(), tableName, dataset);
            Close();
        }

        /// <summary>
        /// Does nothing if the builder cannot generate SQL or generates an empty string. If the
        /// editor already holds different SQL, the user must agree before it is overwritten.
        /// </summary>
        private void CopyBuilderSqlToEditor()
        {
            string sql;
            if (queryBuilderPanel.TryGenerateSql(out sql, false) && !string.IsNullOrEmpty(sql))
            {
                if (!string.IsNullOrEmpty(customSqlEditor.GetSql()) && customSqlEditor.GetSql() != sql && !DialogService.AskYesNo(StringTable.Get(-891146817), null))
                {
                    return;
                }

                customSqlEditor.SetSql(sql);
                // After the SQL is copied, it is run at once so the editor shows results for it.
                customSqlEditor.ExecuteQueryAsync();
            }
        }

        #endregion

        #region Error display

        /// <summary>
        /// Empty or whitespace text hides the error area, so handlers clear errors by passing
        /// string.Empty.
        /// </summary>
        private void ShowError(string message)
        {
            errorText.Text = message;
            WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(message), errorBorder);
        }

        private bool IsErrorVisible()
        {
            return errorBorder.Visibility == Visibility.Visible;
        }

        private void CopyError()
        {
            CellFormatter.CopyToClipboard(errorText.Text);
        }

        /// <summary>
        /// Dismissing is allowed exactly when copying is: while the error area is visible.
        /// </summary>
        private bool CanDismissError()
        {
            return IsErrorVisible();
        }

        private void DismissError()
        {
            // Only hides the area. The text stays, but CopyErrorCommand is disabled once the area
            // is hidden.
            WpfUtil.SetVisibility(false, errorBorder);
        }

        public void AddErrorHandler(ErrorEventHandler handler)
        {
            errorOccurred += handler;
        }

        public void RemoveErrorHandler(ErrorEventHandler handler)
        {
            errorOccurred -= handler;
        }

        protected void RaiseError(ErrorEventArgs e)
        {
            errorOccurred?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the exception and optional message and raises them through errorOccurred.
        /// </summary>
        protected void ReportException(Exception exception, string message)
        {
            RaiseError(new ErrorEventArgs(exception, message));
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Opens a non-modal query window, loading the query file if a path is given.
        /// </summary>
        public static QueryWindow ShowEditor(string filePath, Window owner)
        {
            QueryWindow dialog = new QueryWindow();
            dialog.Owner = owner ?? AppContext.GetMainWindow();

            if (string.IsNullOrEmpty(filePath))
            {
                CellFormatter.SetDefaultSize(dialog, 300, 100);
            }
            else
            {
                // LoadQueryFromFile shows its own message box on failure and leaves a blank query;
                // the window is still shown.
                dialog.LoadQueryFromFile(filePath, false);
            }

            // The error handler is attached before the window is shown, so errors raised during
            // loading are forwarded.
            dialog.AddErrorHandler(new ErrorEventHandler((object sender, ErrorEventArgs args) =>
            {
                OnEditorError((QueryWindow)sender, args.GetException(), args.GetMessage());
            }));

            dialog.Show();

            WpfUtil.DoEvents();

            return dialog;
        }

        /// <summary>
        /// Opens a non-modal query window for a new query created from the given values.
        /// </summary>
        public static QueryWindow CreateEditorForQuery(string name, bool flag, Window owner)
        {
            QueryWindow dialog = new QueryWindow()
            {
                Owner = owner ?? AppContext.GetMainWindow(),
            };
            CellFormatter.SetDefaultSize(dialog, 300, 100);
            dialog.SetCurrentQuery(new Query(name, flag));

            dialog.AddErrorHandler(new ErrorEventHandler((object sender, ErrorEventArgs args) =>
            {
                OnEditorError((QueryWindow)sender, args.GetException(), args.GetMessage());
            }));

            dialog.Show();

            WpfUtil.DoEvents();

            return dialog;
        }

        /// <summary>
        /// Opens the dialog modally in compact mode for the given query.
        /// </summary>
        /// <param name="query">If the user confirms, this is replaced by the edited query</param>
        /// <returns>True if the user has confirmed the query</returns>
        public static bool EditQueryDialog(ref Query query, Window owner)
        {
            bool confirmed = true;

            QueryWindow dialog = new QueryWindow()
            {
                Owner = owner ?? AppContext.GetMainWindow(),
            };
            if (query != null)
            {
                // LoadQuery then replaces this with a clone, so the dialog edits a copy and the
                // caller's object is untouched unless confirmed.
                dialog.SetCurrentQuery(query);
                dialog.LoadQuery(query.Clone());
            }
            else
            {
                CellFormatter.SetDefaultSize(dialog, 300, 100);
            }

            // Must be set before ShowDialog, because OnLoaded reads it to choose the compact
            // buttons.
            dialog.SetIsEmbedded(true);

            dialog.AddErrorHandler(new ErrorEventHandler((object sender, ErrorEventArgs args) =>
            {
                OnEditorError((QueryWindow)sender, args.GetException(), args.GetMessage());
            }));

            bool? result = dialog.ShowDialog();
            // ShowDialog returns true only after OnOkClick applied the query, and any other close
            // gives false or null.
            bool saved = result == confirmed;
            if (saved)
            {
                // Hands back the dialog's edited clone in place of the original.
                query = dialog.GetCurrentQuery();
            }

            return saved;
        }

        /// <summary>
        /// Reports the exception with a formatted message, then closes the window, which runs
        /// OnClosed cleanup.
        /// </summary>
        public static void OnEditorError(QueryWindow window, Exception exception, string message)
        {
            AppContext.ReportError(exception, string.Format(StringTable.Get(-891152386), message));

            window.Close();
        }

        #endregion
    }
}
