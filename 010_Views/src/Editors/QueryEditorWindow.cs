/*
 * Hosts a window for building a database query, either through a visual query builder or as
 * hand-written SQL, and keeps one current Query object in step with those two editors. Loading
 * (new, open, recent file, passed-in object) fills the Query and then RefreshView pushes it into
 * the connector picker and editors; saving, OK and import go the other way through StoreUiToQuery,
 * which validates and copies editor state back into a Query. A snapshot taken after every load or
 * save, together with a dirty flag, decides whether there are unsaved changes. Routed commands,
 * editor events and the connector picker drive everything else, and errors are forwarded to a
 * replaceable delegate chain.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    internal sealed partial class QueryEditorWindow : Window
    {
        /// <summary>
        /// The query being edited; replaced on new, open and failed open, and read back by
        /// EditQuery when the dialog is accepted.
        /// </summary>
        private Query query;

        /// <summary>
        /// Baseline snapshot taken right after each new, open, load or save; IsModified compares
        /// the live query against it with Equals.
        /// </summary>
        private Query savedQuery;

        /// <summary>
        /// State of the UI captured when the last preview finished; ImportQuery compares it with
        /// the current query to decide whether the preview data can be handed on.
        /// </summary>
        private Query previewQuery;

        /// <summary>
        /// When set, OnLoaded swaps in the OK/Cancel buttons and the connector button's enabled
        /// state is left alone in LoadConnectors and OnConnectorCreated.
        /// </summary>
        private bool isReadOnly;

        /// <summary>
        /// Set by builder edits and cleared only when a new snapshot is taken, so it keeps
        /// IsModified true even when Equals would report no difference.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Connector resolved by RefreshConnector from the picker; null when none is active or
        /// resolving failed, which hides the editors and toolbar.
        /// </summary>
        private DbDataConnectorBase dataConnector;

        /// <summary>
        /// Multicast error handler chain, changed only through AddErrorHandler/RemoveErrorHandler
        /// and invoked by RaiseError.
        /// </summary>
        private ErrorHandler<Exception> errorRaised;

        public QueryEditorWindow()
        {
            // Order matters: the selector items must exist before SelectIndex(0), and
            // UpdateControlVisibility runs while dataConnector is still null, so the toolbar and
            // both editors start hidden until a connector is resolved.
            this.InitializeComponent();
            this.Icon = AppActions.GetAppIcon();
            this.NoConnectorsPanel.SetConnectorTypes(ConnectorRegistry.GetConnectorTypes());
            // The first item stands for the query builder and the second for custom SQL;
            // GetQueryType and SetQueryType rely on exactly this index order.
            this.QueryTypeSelectorBox.AddItem(ResourceStrings.Get(-272380656), null, null, null, null);
            this.QueryTypeSelectorBox.AddItem(ResourceStrings.Get(-272380667), null, null, null, null);
            this.QueryTypeSelectorBox.SelectIndex(0);
            this.UpdateControlVisibility();
            this.SetKeyboardShortcuts();
        }

        /// <summary>
        /// The commands are static, so one instance and its input gestures are shared by every
        /// editor window; each is matched in the handlers below by its Name.
        /// </summary>
        public static RoutedCommand AutoPreviewCommand = new RoutedCommand(ResourceStrings.Get(-272383434), typeof(MainWindow));

        public static RoutedCommand TogglePreviewCommand = new RoutedCommand(ResourceStrings.Get(-272383452), typeof(MainWindow));

        public static RoutedCommand ExpandAllCommand = new RoutedCommand(ResourceStrings.Get(-272383727), typeof(MainWindow));

        public static RoutedCommand CollapseAllCommand = new RoutedCommand(ResourceStrings.Get(-272485920), typeof(MainWindow));

        public static RoutedCommand HideStatusCommand = new RoutedCommand(ResourceStrings.Get(-272485994), typeof(MainWindow));

        public Query GetQuery()
        {
            return this.query;
        }

        private void SetQuery(Query value)
        {
            this.query = value;
        }

        public bool IsReadOnly()
        {
            return this.isReadOnly;
        }

        private void SetReadOnly(bool value)
        {
            this.isReadOnly = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dropdown menu must be created before its Items are registered with the
                // recent-files list, and OnClosed unregisters the same collection.
                this.RecentFilesButton.SetDropdownMenu(new ContextMenu());
                AppActions.GetRecentFiles().Register(this.RecentFilesButton.GetDropdownMenu().Items);
                // The recent-files service calls this handler for a selected entry;
                // OnRecentFileSelected filters out menu items that belong to other windows.
                AppActions.GetRecentFiles().Register(new ErrorHandler<Tuple<MenuItem, string>>(this.OnRecentFileSelected));
                if (this.IsReadOnly())
                {
                    this.ShowConfirmButtons();
                }

                // A query set before showing (by OpenFile, LoadQueryObject or the text factory) is
                // only refreshed into the UI; otherwise a fresh query is created, which also takes
                // the baseline snapshot.
                if (this.GetQuery() == null)
                {
                    this.NewQuery();
                }
                else
                {
                    this.RefreshView();
                    this.UpdateTitle();
                }

                // Lets the builder update its paste availability whenever the clipboard changes;
                // removed again in OnClosed so the main window does not keep this window alive.
                AppActions.GetMainWindow().GetClipboardMonitor().ClipboardChanged += new EventHandler(this.OnClipboardChanged);
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops running queries and detaches every external registration made in OnLoaded,
            // then returns focus to the main window; any exception is swallowed so closing cannot
            // fail.
            try
            {
                this.QueryBuilder.Shutdown();
                this.SqlEditor.CancelAllOperations();
                AppActions.GetRecentFiles().Unregister(this.RecentFilesButton.GetDropdownMenu().Items);
                AppActions.GetRecentFiles().Unregister(new ErrorHandler<Tuple<MenuItem, string>>(this.OnRecentFileSelected));
                AppActions.GetMainWindow().GetClipboardMonitor().ClipboardChanged -= new EventHandler(this.OnClipboardChanged);
                AppActions.GetMainWindow().Focus();
                base.OnClosed(e);
            }
            catch (Exception)
            {
            }
        }

        private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Before initialization the handler leaves CanExecute at its default false, so no
                // command is enabled while the template is still being built.
                if (!this.IsInitialized)
                {
                    return;
                }

                string commandName = ((RoutedCommand)e.Command).Name;
                // New, Open and Save As need at least one connector; Save additionally needs
                // unsaved changes; auto-preview is only offered in builder mode; hiding the status
                // needs a visible message. Commands not listed, such as Collapse All, fall through
                // to true.
                if (commandName == ResourceStrings.Get(-272382099))
                {
                    e.CanExecute = !this.HasNoConnectors();
                }
                else if (commandName == ResourceStrings.Get(-272432154))
                {
                    e.CanExecute = !this.HasNoConnectors();
                }
                else if (commandName == ResourceStrings.Get(-272382091))
                {
                    e.CanExecute = this.IsModified();
                }
                else if (commandName == ResourceStrings.Get(-272382088))
                {
                    e.CanExecute = !this.HasNoConnectors();
                }
                else if (commandName == ResourceStrings.Get(-272383434))
                {
                    e.CanExecute = this.CanAutoPreview();
                }
                else if (commandName == ResourceStrings.Get(-272383452))
                {
                    e.CanExecute = true;
                }
                else if (commandName == ResourceStrings.Get(-272383727))
                {
                    e.CanExecute = true;
                }
                else if (commandName == ResourceStrings.Get(-272485994))
                {
                    e.CanExecute = this.IsMessageVisible();
                }
                else
                {
                    e.CanExecute = true;
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string commandName = ((RoutedCommand)e.Command).Name;
                if (commandName == ResourceStrings.Get(-272382099))
                {
                    this.NewQuery();
                }
                else if (commandName == ResourceStrings.Get(-272432154))
                {
                    this.OpenQuery();
                }
                else if (commandName == ResourceStrings.Get(-272382091))
                {
                    this.SaveQuery(false);
                }
                else if (commandName == ResourceStrings.Get(-272382088))
                {
                    this.SaveQuery(true);
                }
                else if (commandName == ResourceStrings.Get(-272383434))
                {
                    this.ToggleAutoPreview();
                }
                else if (commandName == ResourceStrings.Get(-272383452))
                {
                    this.TogglePreview();
                }
                else if (commandName == ResourceStrings.Get(-272383727))
                {
                    this.ExpandAll();
                }
                else if (commandName == ResourceStrings.Get(-272485920))
                {
                    this.CollapseAll();
                }
                else if (commandName == ResourceStrings.Get(-272485994))
                {
                    this.HideMessage();
                }

                // Forces WPF to re-run OnCommandCanExecute now, since an executed command may
                // change modification state, message visibility or query type.
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void SetKeyboardShortcuts()
        {
            // The gesture list lives on the shared static command, so without this guard every new
            // window would add another F5 binding.
            if (QueryEditorWindow.TogglePreviewCommand.InputGestures.Count == 0)
            {
                QueryEditorWindow.TogglePreviewCommand.InputGestures.Add(new KeyGesture(Key.F5));
            }
        }

        private void NewQuery()
        {
            // A cancelled prompt or a failed save aborts creation and keeps the current query.
            if (!this.ConfirmDiscardChanges())
            {
                return;
            }

            ErrorLogger.LogNewQuery();
            this.SetQuery(new Query());

            // Pre-selects the application's default connector, if any, by name and shared flag;
            // LoadConnectors later binds the picker to this definition.
            if (AppActions.HasDefaultConnector())
            {
                this.GetQuery().DataConnectorDefinition.Name = AppActions.GetDefaultConnectorName();
                this.GetQuery().DataConnectorDefinition.IsShared = AppActions.IsDefaultConnectorShared();
            }

            // Splits the content row evenly between the builder's condition area and the SQL
            // editor's query row; for example an ActualHeight of 600 gives the string "300" for
            // both.
            this.QueryBuilder.SetConditionAreaHeight((this.ContentRow.ActualHeight / 2.0d).ToString());
            this.SqlEditor.SetRowHeight((this.ContentRow.ActualHeight / 2.0d).ToString());

            // The snapshot is taken after the defaults are applied, so a new query with a default
            // connector does not count as modified.
            this.savedQuery = this.GetQuery().Clone();
            this.isDirty = false;

            this.RefreshView();
            this.UpdateTitle();
            this.UpdateAutoPreviewImage();
        }

        /// <summary>
        /// Returns true when it is fine to replace the current query: nothing loaded, nothing
        /// modified, the user chose Yes and the save succeeded, or the user chose No. Cancel (a
        /// null answer) returns false.
        /// </summary>
        private bool ConfirmDiscardChanges()
        {
            if (this.GetQuery() == null)
            {
                return true;
            }

            if (!this.IsModified())
            {
                return true;
            }

            bool? answer = MessageBoxUtil.YesNoCancelMessageBox(ResourceStrings.Get(-272486015), null);
            if (answer == true)
            {
                return this.SaveQuery(false);
            }

            if (answer == false)
            {
                return true;
            }

            return false;
        }

        public bool OpenQuery()
        {
            if (!this.ConfirmDiscardChanges())
            {
                return false;
            }

            string fileName = FileSystemUtil.ShowOpenFileDialog(ResourceStrings.Get(-272486334), ResourceStrings.Get(-272486285), ResourceStrings.Get(-272486304), null, null);
            // OpenFile is told not to confirm again because the prompt already ran above;
            // RefreshView is needed here because OpenFile only loads the query and sizes, not the
            // editors.
            if (fileName != null && this.OpenFile(fileName, false))
            {
                this.RefreshView();
                return true;
            }

            return false;
        }

        public bool SaveQuery(bool saveAs)
        {
            try
            {
                // Validation failure stops the save before any dialog appears; StoreUiToQuery has
                // already shown its own message.
                if (!this.StoreUiToQuery(this.GetQuery()))
                {
                    return false;
                }

                string filePath = null;

                // Save reuses the existing path; Save As, or a query never saved before, shows the
                // dialog pre-filled with the current path.
                if (!saveAs && !string.IsNullOrEmpty(this.GetQuery().FilePath))
                {
                    filePath = this.GetQuery().FilePath;
                }
                else
                {
                    filePath = FileSystemUtil.ShowSaveFileDialog(ResourceStrings.Get(-272486391), ResourceStrings.Get(-272486285), ResourceStrings.Get(-272486304), this.GetQuery().FilePath, true, null);
                }

                // If they did not select a filename, or did not choose ok, return false.
                if (filePath == null)
                {
                    return false;
                }

                ErrorLogger.Log(this.GetQuery(), filePath, saveAs);

                // The wait cursor is cleared on success below and in the catch block, so a failing
                // save does not leave it stuck.
                Mouse.OverrideCursor = Cursors.Wait;

                // Update the project path before saving.
                this.GetQuery().ProjectPath = AppActions.GetProject().FilePath;

                // Save the file.
                this.GetQuery().SaveFile(filePath);

                // The snapshot is only refreshed after SaveFile returns; if SaveFile throws, the
                // old baseline stays and the query still counts as modified.
                this.savedQuery = this.GetQuery().Clone();
                this.isDirty = false;

                Mouse.OverrideCursor = null;

                AppActions.GetRecentFiles().Register(filePath);

                this.UpdateTitle();
                this.UpdateAutoPreviewImage();

                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.Log(ex, null);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272486363) + ex.Message, null);
                return false;
            }
        }

        public bool OpenFile(string filePath, bool confirmDiscard)
        {
            try
            {
                // Confirmation is optional because callers that already asked (OpenQuery) or that
                // open before the window is shown pass false.
                if (confirmDiscard && !this.ConfirmDiscardChanges())
                {
                    return false;
                }

                ErrorLogger.LogOpen(filePath);

                // Setup the new query.
                this.SetQuery(new Query());

                // Read the new query.
                List<string> errors = this.GetQuery().ReadFile(filePath);

                // Taking the snapshot right after reading makes the file's contents the baseline,
                // so an untouched opened file is not modified.
                this.savedQuery = this.GetQuery().Clone();
                this.isDirty = false;

                // Restore window settings.
                WindowPlacement.Restore(this, this.GetQuery().WindowWidth, this.GetQuery().WindowHeight);

                // Only the layout of the editor matching the saved query type is restored; the
                // other editor keeps its current sizes.
                if (this.GetQuery().QueryType == SqlQueryType.QueryBuilderUi)
                {
                    this.QueryBuilder.SetObjectsAreaWidth(this.GetQuery().QueryBuilderObjectsAreaWidth);
                    this.QueryBuilder.SetConditionAreaHeight(this.GetQuery().QueryBuilderConditionAreaHeight);
                }
                else
                {
                    this.SqlEditor.SetColumnWidth(this.GetQuery().CustomSqlObjectsAreaWidth);
                    this.SqlEditor.SetRowHeight(this.GetQuery().CustomSqlQueryAreaHeight);
                }

                // Save this file as the most recently used.
                AppActions.GetRecentFiles().Register(filePath);

                if (!CollectionUtil.IsListNullOrEmpty(errors))
                {
                    WarningsDialog.ShowMessages(errors);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, null);
                // A file that cannot be opened is removed from the recent list so it is not
                // offered again.
                AppActions.GetRecentFiles().Unregister(filePath);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272486158) + ex.Message, null);
                this.SetQuery(new Query());
                this.savedQuery = this.GetQuery().Clone();
                this.isDirty = false;
                return false;
            }
            finally
            {
                // Runs on success and failure alike so the title and auto-preview icon always
                // match whichever query ended up installed.
                this.UpdateTitle();
                this.UpdateAutoPreviewImage();
            }
        }

        /// <summary>
        /// Installs an in-memory query object instead of reading a file: it takes the snapshot and
        /// restores window and pane sizes, but leaves isDirty and the recent-files list unchanged
        /// and does not refresh the editors, which OnLoaded does later.
        /// </summary>
        public bool LoadQueryObject(Query query)
        {
            try
            {
                this.SetQuery(query);

                this.savedQuery = this.GetQuery().Clone();

                // Restore window settings.
                WindowPlacement.Restore(this, this.GetQuery().WindowWidth, this.GetQuery().WindowHeight);

                if (this.GetQuery().QueryType == SqlQueryType.QueryBuilderUi)
                {
                    this.QueryBuilder.SetObjectsAreaWidth(this.GetQuery().QueryBuilderObjectsAreaWidth);
                    this.QueryBuilder.SetConditionAreaHeight(this.GetQuery().QueryBuilderConditionAreaHeight);
                }
                else
                {
                    this.SqlEditor.SetColumnWidth(this.GetQuery().CustomSqlObjectsAreaWidth);
                    this.SqlEditor.SetRowHeight(this.GetQuery().CustomSqlQueryAreaHeight);
                }

                return true;
            }
            catch (Exception ex)
            {
                // On failure an empty query and a matching snapshot replace the passed object, so
                // the window still has something to work with.
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272486264) + ex.Message, null);
                this.SetQuery(new Query());
                this.savedQuery = this.GetQuery().Clone();
                return false;
            }
            finally
            {
                this.UpdateTitle();
                this.UpdateAutoPreviewImage();
            }
        }

        /// <summary>
        /// Copies the UI state into the given query, which may be the current query or the separate
        /// previewQuery; returns false without changing it when validation fails, or after showing
        /// a message if copying throws partway.
        /// </summary>
        private bool StoreUiToQuery(Query query)
        {
            try
            {
                if (!this.ValidateQuery())
                {
                    return false;
                }

                // Serialize all data to the Query.
                query.DataConnectorDefinition = this.GetDataConnectorDefinition();
                query.QueryType = this.GetQueryType();

                if (query.QueryType == SqlQueryType.QueryBuilderUi)
                {
                    // The builder model is stored as a Clone together with a flag saying whether
                    // the builder currently considers its column and expression types valid.
                    query.Model = this.QueryBuilder.GetModel(false).Clone();
                    query.Model.AreColumnAndExpressionTypesValid = this.QueryBuilder.HasValidColumnTypes();
                }
                else
                {
                    // In custom SQL mode only the text and the editor's valid saved columns are
                    // stored; the builder model on the query is left as it was.
                    query.Statement = this.SqlEditor.GetSqlText();
                    query.Columns = this.SqlEditor.GetValidSavedColumns();
                }

                // Window sizes are truncated to whole pixels, for example a width of 812.6 is
                // stored as 812.
                query.WindowWidth = (int)this.Width;
                query.WindowHeight = (int)this.Height;

                // Serialize ui.
                if (query.QueryType == SqlQueryType.QueryBuilderUi)
                {
                    query.QueryBuilderObjectsAreaWidth = this.QueryBuilder.GetObjectsAreaWidth();
                    query.QueryBuilderConditionAreaHeight = this.QueryBuilder.GetConditionAreaHeight();
                }
                else
                {
                    query.CustomSqlObjectsAreaWidth = this.SqlEditor.GetColumnWidth();
                    query.CustomSqlQueryAreaHeight = this.SqlEditor.GetRowHeight();
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272484538) + ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Custom SQL is validated by letting the SQL editor try to apply the statement; builder
        /// mode defers to the builder's own check.
        /// </summary>
        private bool ValidateQuery()
        {
            if (this.GetQueryType() == SqlQueryType.CustomSql)
            {
                return this.SqlEditor.TryApplySql();
            }
            return this.QueryBuilder.Validate();
        }

        private bool HasNoConnectors()
        {
            // The no-connectors panel's visibility is the single source of this state;
            // LoadConnectors shows it and OnConnectorCreated hides it.
            return this.NoConnectorsPanel.IsVisible;
        }

        private bool IsModified()
        {
            // Modified means the dirty flag is set, or both snapshot and query exist and differ;
            // with a null snapshot, as after ShowQueryEditorWithText, only the dirty flag counts.
            return this.isDirty || (this.savedQuery != null && this.GetQuery() != null && !this.savedQuery.Equals(this.GetQuery()));
        }

        private void RefreshView()
        {
            // The selector handler is detached while the stored type is applied, so loading a
            // query does not trigger the cancel, connector reset and SQL copy done in
            // OnQueryTypeChanged.
            this.QueryTypeSelectorBox.SelectedIndexChanged -= new EventHandler(this.OnQueryTypeChanged);
            this.SetQueryType(this.GetQuery().QueryType);
            this.QueryTypeSelectorBox.SelectedIndexChanged += new EventHandler(this.OnQueryTypeChanged);
            this.LoadConnectors();

            // With no connectors the editors are not filled at all; OnConnectorCreated calls
            // RefreshView again once one exists.
            if (!this.HasNoConnectors())
            {
                // Passing false keeps the model just loaded from the query instead of resetting it
                // for the connector.
                this.RefreshConnector(false);
                this.SqlEditor.ResetResults();
                this.SqlEditor.SetSqlText(this.GetQuery().Statement);
                this.SqlEditor.SetSavedColumns(this.GetQuery().Columns.Clone());
                this.QueryBuilder.SetModel(this.GetQuery().Model);
            }
        }

        private void TogglePreview()
        {
            // The idle label is the one set by the query-finished handlers, so a match means
            // nothing is running and a preview starts; any other label means a query is running
            // and it is cancelled.
            if (this.PreviewToggleImage.Label == ResourceStrings.Get(-272484485))
            {
                this.RunPreview();
                return;
            }

            this.StopPreview();
        }

        private void RunPreview()
        {
            if (this.GetQueryType() == SqlQueryType.QueryBuilderUi)
            {
                this.QueryBuilder.RunPreview();
                return;
            }

            this.SqlEditor.ExecuteQueryAsync();
        }

        private void StopPreview()
        {
            if (this.GetQueryType() == SqlQueryType.QueryBuilderUi)
            {
                this.QueryBuilder.CancelQuery();
                return;
            }

            this.SqlEditor.CancelQuery();
        }

        private bool CanAutoPreview()
        {
            return this.GetQueryType() == SqlQueryType.QueryBuilderUi;
        }

        private void ToggleAutoPreview()
        {
            // Auto-preview is a setting on the builder model, so toggling it changes the query and
            // can make it compare as modified.
            this.GetQuery().Model.AutoPreview = !this.GetQuery().Model.AutoPreview;
            this.UpdateAutoPreviewImage();
        }

        private void ExpandAll()
        {
            // In custom SQL mode the Expand All command scrolls the SQL editor to its first row
            // instead of expanding builder nodes.
            if (this.GetQueryType() == SqlQueryType.CustomSql)
            {
                this.SqlEditor.ScrollToFirstRow();
                return;
            }

            this.QueryBuilder.ExpandAll();
        }

        private void CollapseAll()
        {
            // In custom SQL mode the Collapse All command shows the editor's generated SQL instead
            // of collapsing builder nodes.
            if (this.GetQueryType() == SqlQueryType.CustomSql)
            {
                this.SqlEditor.ShowGeneratedSql();
                return;
            }

            this.QueryBuilder.CollapseAll();
        }

        private void OnRecentFileSelected(object sender, ErrorEventArgs<Tuple<MenuItem, string>> e)
        {
            try
            {
                // The recent-files service notifies every registered window; only the window whose
                // dropdown owns the clicked menu item acts on it.
                if (!this.RecentFilesButton.GetDropdownMenu().Items.Contains(e.GetValue().Item1))
                {
                    return;
                }

                // OpenFile asks about unsaved changes first; the view is refreshed only when the
                // file actually loaded.
                if (this.OpenFile(e.GetValue().Item2, true))
                {
                    this.RefreshView();
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void OnConnectorChanged(object sender, EventArgs e)
        {
            try
            {
                // A connector chosen by the user resets the builder model, since the old one
                // refers to the previous connector's objects.
                this.RefreshConnector(true);
                this.ConnectorPicker.ApplyConnector(true, false);
                this.UpdateControlVisibility();
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void OnConnectorMessage(object sender, FormatChangedEventArgs e)
        {
            this.ShowMessage(ResourceStrings.Get(-272404974) + e.Value);
        }

        private void UpdateControlVisibility()
        {
            // The toolbar needs both a selection in the picker and a successfully resolved
            // connector; exactly one of the two editors is shown, chosen by the query type.
            bool hasConnector = this.ConnectorPicker.HasConnector() && this.dataConnector != null;

            WpfUtil.SetVisibility(hasConnector, new UIElement[] { this.ConnectorLabel, this.QueryTypeSelectorBox, this.AutoPreviewImage, this.PreviewToggleImage, this.RunIcon, this.ClearIcon });

            WpfUtil.SetVisibility(hasConnector && this.GetQueryType() == SqlQueryType.QueryBuilderUi, new UIElement[] { this.QueryBuilder });

            WpfUtil.SetVisibility(hasConnector && this.GetQueryType() == SqlQueryType.CustomSql, new UIElement[] { this.SqlEditor });
        }

        private void CapturePreviewQuery()
        {
            // A capture is only taken when the active editor actually holds preview data.
            Dataset preview = this.GetQueryType() == SqlQueryType.QueryBuilderUi ? this.QueryBuilder.GetPreviewDataset() : this.SqlEditor.GetDataset();
            if (preview != null)
            {
                this.previewQuery = new Query();
                // The return value is ignored; if validation fails previewQuery stays a fresh,
                // empty query.
                this.StoreUiToQuery(this.previewQuery);
            }
        }

        private void RefreshConnector(bool resetModel)
        {
            try
            {
                // Resolving the active connector may throw; the error is shown in the message bar
                // and the editors then receive a null connector.
                this.dataConnector = this.ConnectorPicker.FocusActiveControl<DbDataConnectorBase>();
            }
            catch (Exception ex)
            {
                this.dataConnector = null;
                this.ShowMessage(ex.Message);
            }
            finally
            {
                // Runs whether or not resolution succeeded, so the active editor never keeps a
                // connector that the picker no longer reflects.
                if (this.GetQueryType() == SqlQueryType.CustomSql)
                {
                    this.SqlEditor.SetConnector(this.dataConnector);
                }
                else
                {
                    // The builder also needs to know whether the connector is shared, and whether
                    // to discard its model when the connector changes.
                    this.QueryBuilder.SetConnector(this.dataConnector, this.ConnectorPicker.GetDefinition().IsShared, resetModel);
                }

                this.UpdateControlVisibility();
            }
        }

        private void OnConnectorCreated(object sender, ItemEventArgs e)
        {
            try
            {
                // Undoes the disabled state LoadConnectors sets when no connectors exist, since
                // one has just been created.
                WpfUtil.SetVisibility(false, new UIElement[] { this.NoConnectorsPanel });
                this.ShowMessage(string.Empty);

                if (!this.IsReadOnly())
                {
                    this.ConnectorButton.IsEnabled = true;
                }

                WpfUtil.EnableControls(true, new UIElement[] { this.RecentFilesButton, this.OkButton });

                DbDataConnectorBase dataConnector = (DbDataConnectorBase)e.GetItem();

                AppActions.Report(dataConnector.Name, true);

                // A query without a chosen connector adopts the newly created one, so RefreshView
                // below binds the picker to it.
                if (string.IsNullOrEmpty(this.GetQuery().DataConnectorDefinition.Name))
                {
                    this.GetQuery().DataConnectorDefinition = new DataConnectorDefinition(dataConnector.Name, true, DataConnectorDefinitionType.SendWithReportIfYourRemote);
                }

                this.RefreshView();
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void OnConnectorEditorError(object sender, ErrorEventArgs<Exception> e)
        {
            this.RaiseError(e);
        }

        private void OnBuilderStateChanged(object sender, EventArgs e)
        {
            // Builder state changes can affect command availability, so CanExecute is
            // re-evaluated.
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnBuilderMessage(object sender, FormatChangedEventArgs e)
        {
            this.ShowMessage(e.Value);
        }

        private void OnBuilderMessageCleared(object sender, EventArgs e)
        {
            this.ShowMessage(string.Empty);
        }

        private void OnBuilderError(object sender, ErrorEventArgs<Exception> e)
        {
            this.RaiseError(e);
        }

        private void OnBuilderQueryStarted(object sender, EventArgs e)
        {
            // While a query runs, the toggle shows its running label and image, which makes
            // TogglePreview cancel instead of run.
            this.PreviewToggleImage.Label = ResourceStrings.Get(-272484501);
            this.PreviewToggleImage.Image = AppActions.GetImage(ResourceStrings.Get(-272484604));
        }

        private void OnBuilderQueryFinished(object sender, EventArgs e)
        {
            this.PreviewToggleImage.Label = ResourceStrings.Get(-272484485);
            this.PreviewToggleImage.Image = AppActions.GetImage(ResourceStrings.Get(-272484553));
            // After each run the UI state is recorded so ImportQuery can tell whether the preview
            // still matches the query.
            this.CapturePreviewQuery();
        }

        private void OnBuilderModified(object sender, EventArgs e)
        {
            // Builder edits are tracked by flag because Equals on the query may not see changes
            // that live only in the builder until StoreUiToQuery runs.
            this.isDirty = true;
        }

        private void OnSqlStateChanged(object sender, EventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnSqlMessage(object sender, FormatChangedEventArgs e)
        {
            this.ShowMessage(e.Value);
        }

        private void OnSqlMessageCleared(object sender, EventArgs e)
        {
            this.ShowMessage(string.Empty);
        }

        private void OnSqlQueryStarted(object sender, EventArgs e)
        {
            this.PreviewToggleImage.Label = ResourceStrings.Get(-272484501);
            this.PreviewToggleImage.Image = AppActions.GetImage(ResourceStrings.Get(-272484604));
        }

        private void OnSqlQueryFinished(object sender, EventArgs e)
        {
            this.PreviewToggleImage.Label = ResourceStrings.Get(-272484485);
            this.PreviewToggleImage.Image = AppActions.GetImage(ResourceStrings.Get(-272484553));
            this.CapturePreviewQuery();
        }

        private void OnSqlError(object sender, ErrorEventArgs<Exception> e)
        {
            this.RaiseError(e);
        }

        private void OnQueryTypeChanged(object sender, EventArgs e)
        {
            try
            {
                // GetQueryType already returns the newly selected type, so the editor being left
                // is the one whose running query gets cancelled.
                if (this.GetQueryType() == SqlQueryType.CustomSql)
                {
                    this.QueryBuilder.CancelQuery();
                }
                else
                {
                    this.SqlEditor.CancelQuery();
                }

                // The connector is handed to the newly active editor and the builder model is
                // reset, as for a user connector change.
                this.RefreshConnector(true);

                if (this.GetQueryType() == SqlQueryType.CustomSql)
                {
                    this.SqlEditor.ShowQueryTab();
                    // Switching to SQL offers the builder's generated SQL to the SQL editor.
                    this.CopyBuilderSqlToEditor();
                }

                this.UpdateControlVisibility();
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        public DataConnectorDefinition GetDataConnectorDefinition()
        {
            return this.ConnectorPicker.GetDefinition();
        }

        public SqlQueryType GetQueryType()
        {
            // Index 0 is the builder; every other index, including none selected, is treated as
            // custom SQL.
            if (this.QueryTypeSelectorBox.GetSelectedIndex() != 0)
            {
                return SqlQueryType.CustomSql;
            }
            return SqlQueryType.QueryBuilderUi;
        }

        public void SetQueryType(SqlQueryType value)
        {
            this.QueryTypeSelectorBox.SelectIndex(value == SqlQueryType.QueryBuilderUi ? 0 : 1);
        }

        private void LoadConnectors()
        {
            try
            {
                // Refreshes the shared connectors from the server connection; any failure is
                // ignored and the previously loaded shared connectors stay in use.
                AppActions.GetProject().SharedDataConnectors = AppActions.GetServerConnection().GetDataConnectorCollection();
            }
            catch
            {
            }

            // Only database connectors count: if neither the project nor the shared list has one,
            // the no-connectors panel is shown and the recent-files and OK buttons are disabled.
            if (CollectionUtil.IsEnumerableNullOrEmpty(AppActions.GetProject().DataConnectors.OfType<DbDataConnectorBase>()) && CollectionUtil.IsEnumerableNullOrEmpty(AppActions.GetProject().SharedDataConnectors.OfType<DbDataConnectorBase>()))
            {
                WpfUtil.SetVisibility(true, new UIElement[] { this.NoConnectorsPanel });

                if (!this.IsReadOnly())
                {
                    this.ConnectorButton.IsEnabled = false;
                }

                WpfUtil.EnableControls(false, new UIElement[] { this.RecentFilesButton, this.OkButton });
                return;
            }

            // The picker's Changed handler is detached during Bind so binding to the stored
            // definition does not count as a user change and reset the model.
            this.ConnectorPicker.Changed -= new EventHandler(this.OnConnectorChanged);
            // The picker is bound to a clone of the query's definition; the query only picks up
            // the picker's definition again in StoreUiToQuery.
            this.ConnectorPicker.Bind<DbDataConnectorBase>(AppActions.GetProject(), this.GetQuery().DataConnectorDefinition.Clone());
            this.ConnectorPicker.Changed += new EventHandler(this.OnConnectorChanged);
            this.UpdateControlVisibility();
        }

        private void UpdateTitle()
        {
            // An unsaved query gets a fixed placeholder name instead of a file name before the
            // title suffixes are appended.
            string fileName = (string.IsNullOrEmpty(this.GetQuery().FileName) ? ResourceStrings.Get(-272382331) : this.GetQuery().FileName) + ResourceStrings.Get(-272400304);
            this.Title = fileName + ResourceStrings.Get(-272484575);
        }

        private void UpdateAutoPreviewImage()
        {
            // In builder mode the icon reflects the model's auto-preview flag; in custom SQL mode
            // it always shows the same image as the enabled state.
            if (this.GetQueryType() == SqlQueryType.QueryBuilderUi)
            {
                this.AutoPreviewImage.Image = this.GetQuery().Model.AutoPreview ? AppActions.GetImage(ResourceStrings.Get(-272382200)) : AppActions.GetImage(ResourceStrings.Get(-272382185));
                return;
            }

            this.AutoPreviewImage.Image = AppActions.GetImage(ResourceStrings.Get(-272382200));
        }

        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ImportQuery();
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // OK only closes the dialog when the UI could be validated and stored, so EditQuery
            // never receives an unvalidated query.
            if (!this.StoreUiToQuery(this.GetQuery()))
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        public void ShowConfirmButtons()
        {
            // The dialog form swaps the connector and Close buttons for OK and Cancel.
            WpfUtil.SetVisibility(false, new UIElement[] { this.ConnectorButton, this.CloseButton });
            WpfUtil.SetVisibility(true, new UIElement[] { this.OkButton, this.CancelButton });
        }

        private void ImportQuery()
        {
            // The current UI state is stored first so the imported query and the comparison below
            // reflect exactly what is on screen.
            if (!this.StoreUiToQuery(this.GetQuery()))
            {
                return;
            }

            // Builder queries are named after the model's table; custom SQL queries are named
            // after the connector plus a fixed suffix.
            string name = this.GetQueryType() == SqlQueryType.QueryBuilderUi ? this.GetQuery().Model.TableName : this.GetQuery().DataConnectorDefinition.Name + ResourceStrings.Get(-272484387);

            this.ConnectorPicker.ApplyConnector(false, true);

            Dataset preview = null;
            // The preview is handed over only when the query has not changed since that preview
            // ran, ignoring visual settings such as window and pane sizes.
            if (this.GetQuery().EqualsWithoutVisualSettings(this.previewQuery))
            {
                if (this.GetQueryType() == SqlQueryType.QueryBuilderUi)
                {
                    // Builder preview data is reused only when Length stays below the model's
                    // PreviewRows; for example with PreviewRows 100, a Length of 40 is passed on,
                    // while a Length of 100 leaves preview null.
                    if (this.QueryBuilder.GetPreviewDataset() != null && this.QueryBuilder.GetPreviewDataset().Length < this.previewQuery.Model.PreviewRows)
                    {
                        preview = this.QueryBuilder.GetPreviewDataset();
                    }
                }
                else
                {
                    preview = this.SqlEditor.GetDataset();
                }
            }

            // The workspace receives the query, its name and either the reusable preview data or
            // null, after which this window closes.
            AppActions.GetWorkspace().ImportQuery(this.GetQuery(), name, preview);
            Close();
        }

        private void CopyBuilderSqlToEditor()
        {
            string sql;
            // Nothing is copied when the builder cannot produce SQL or produces an empty string.
            if (this.QueryBuilder.TryGetSql(out sql, false) && !string.IsNullOrEmpty(sql))
            {
                // The user is only asked when the SQL editor already holds different, non-empty
                // text; declining keeps that text and runs nothing.
                if (!string.IsNullOrEmpty(this.SqlEditor.GetSqlText()) && this.SqlEditor.GetSqlText() != sql && !MessageBoxUtil.YesNoMessageBox(ResourceStrings.Get(-272380500), null))
                {
                    return;
                }

                this.SqlEditor.SetSqlText(sql);
                // The copied SQL is run right away so the SQL editor shows results for it.
                this.SqlEditor.ExecuteQueryAsync();
            }
        }

        private void ShowMessage(string message)
        {
            this.ErrorText.Text = message;
            // Blank or whitespace-only text hides the message bar, which is how the
            // cleared-message handlers clear it.
            WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(message), new UIElement[] { this.ErrorBorder });
        }

        private void OnCopyMessageClick(object sender, RoutedEventArgs e)
        {
            ConversionHelper.CopyToClipboard(this.ErrorText.Text);
        }

        private bool IsMessageVisible()
        {
            return this.ErrorBorder.Visibility == Visibility.Visible;
        }

        private void HideMessage()
        {
            // Hides the bar without clearing its text, so the copy button still copies the last
            // message.
            WpfUtil.SetVisibility(false, new UIElement[] { this.ErrorBorder });
        }

        /// <summary>
        /// Adds the handler with a compare-and-swap loop: if another thread changed the chain
        /// between the read and the swap, the combine is retried on the newer chain until the swap
        /// succeeds.
        /// </summary>
        public void AddErrorHandler(ErrorHandler<Exception> handler)
        {
            ErrorHandler<Exception> current = this.errorRaised;
            ErrorHandler<Exception> previous;
            do
            {
                previous = current;
                ErrorHandler<Exception> combined = (ErrorHandler<Exception>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.errorRaised, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same retry loop as AddErrorHandler, but removing the handler; removing one that was
        /// never added leaves the chain as it was.
        /// </summary>
        public void RemoveErrorHandler(ErrorHandler<Exception> handler)
        {
            ErrorHandler<Exception> current = this.errorRaised;
            ErrorHandler<Exception> previous;
            do
            {
                previous = current;
                ErrorHandler<Exception> remaining = (ErrorHandler<Exception>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.errorRaised, remaining, previous);
            }
            while (current != previous);
        }

        protected void RaiseError(ErrorEventArgs<Exception> e)
        {
            // The chain is read once into a local, so a handler removed concurrently cannot turn
            // it null between the check and the call; with no handlers the error is dropped.
            ErrorHandler<Exception> handler = this.errorRaised;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void RaiseException(Exception ex)
        {
            this.RaiseError(new ErrorEventArgs<Exception>(ex));
        }

        /// <summary>
        /// Opens a non-modal editor, either empty at a default size or loaded from a file; OpenFile
        /// runs before Show so OnLoaded finds a query and only refreshes the view.
        /// </summary>
        public static QueryEditorWindow ShowQueryEditor(string filePath, Window owner)
        {
            QueryEditorWindow editor = new QueryEditorWindow();
            editor.Owner = owner ?? AppActions.GetMainWindow();

            if (string.IsNullOrEmpty(filePath))
            {
                ConversionHelper.SetDefaultSize(editor, 300, 100);
            }
            else
            {
                editor.OpenFile(filePath, false);
            }

            editor.Show();
            // The error handler is attached only after Show and DoEvents have returned, so errors
            // raised before that point reach no subscriber.
            WpfUtil.DoEvents();
            // The handler delegate is created on first use and cached in a static field, so every
            // window opened this way shares the same instance.
            editor.AddErrorHandler(ErrorHandlers.NewWindowErrorHandler ?? (ErrorHandlers.NewWindowErrorHandler = new ErrorHandler<Exception>(ErrorHandlers.Instance.HandleNewWindowError)));
            return editor;
        }

        public static QueryEditorWindow ShowQueryEditorWithText(string text, bool option, Window owner)
        {
            QueryEditorWindow editor = new QueryEditorWindow() { Owner = owner ?? AppActions.GetMainWindow() };
            ConversionHelper.SetDefaultSize(editor, 300, 100);
            // No snapshot is taken here, so savedQuery stays null and IsModified depends only on
            // the dirty flag.
            editor.SetQuery(new Query(text, option));
            editor.Show();
            WpfUtil.DoEvents();
            editor.AddErrorHandler(ErrorHandlers.ShowErrorHandler ?? (ErrorHandlers.ShowErrorHandler = new ErrorHandler<Exception>(ErrorHandlers.Instance.HandleShowError)));
            return editor;
        }

        /// <summary>
        /// Shows a modal editor for an in-memory query and returns true only when OK stored a valid
        /// query; the edited query is then written back through the ref parameter, otherwise the
        /// caller's reference is left unchanged.
        /// </summary>
        public static bool EditQuery(ref Query query, Window owner)
        {
            QueryEditorWindow editor = new QueryEditorWindow();
            editor.Owner = owner ?? AppActions.GetMainWindow();

            if (query != null)
            {
                editor.SetQuery(query);
                // LoadQueryObject sets a copy of the query, then takes the snapshot and restores
                // sizes.
                editor.LoadQueryObject(query.Clone());
            }
            else
            {
                ConversionHelper.SetDefaultSize(editor, 300, 100);
            }

            // Marks the window as a dialog before showing it, so OnLoaded swaps in the OK and
            // Cancel buttons.
            editor.SetReadOnly(true);
            editor.AddErrorHandler(ErrorHandlers.DialogErrorHandler ?? (ErrorHandlers.DialogErrorHandler = new ErrorHandler<Exception>(ErrorHandlers.Instance.HandleDialogError)));

            bool accepted = editor.ShowDialog() == true;
            if (accepted)
            {
                query = editor.GetQuery();
            }

            return accepted;
        }

        public static void ReportFatalError(QueryEditorWindow editor, Exception ex)
        {
            // Reports the exception with a fixed message and then closes the given editor.
            AppActions.Report(ex, ResourceStrings.Get(-272484404));
            editor.Close();
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            // The builder re-checks whether pasting is possible after every clipboard change seen
            // by the main window's monitor.
            this.QueryBuilder.RefreshPasteState();
        }

        [Serializable]
        private sealed partial class ErrorHandlers
        {
            public static ErrorHandler<Exception> NewWindowErrorHandler;

            public static ErrorHandler<Exception> ShowErrorHandler;

            public static ErrorHandler<Exception> DialogErrorHandler;

            public static readonly ErrorHandlers Instance = new ErrorHandlers();
        }
    }
}
