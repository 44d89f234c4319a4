/*
 * Provides a window for building or writing a SQL query against a database data connector. A
 * two-position toggle switches between a visual builder control (ctlQuery) and a custom-SQL panel
 * (pnlQuery). Commands are registered by name with a ShortcutManager; three handlers decide each
 * command's enabled flag, its visibility and its action, and most actions forward to whichever
 * control matches the current query type. The Query property holds the document being edited, and
 * _isQueryChanged tracks unsaved edits for Save, the title asterisk and the save prompt. Static
 * methods open the window modelessly, through an add-connector dialog when needed, or modally,
 * handing the query back by ref; loading always pairs LoadQuery with ShowQuery.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Parameters;
using Morph.Util;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Queries
{
    // Morph.ExceptionEventArgs (of 013) would hide the event data that ErrorOccurredHandler carries.
    using ExceptionEventArgs = global::ExceptionEventArgs;

    /// <summary>
    /// Interaction logic for QueryWindow.xaml
    /// </summary>
    internal partial class QueryWindow : Window
    {
        #region Constants

        public const int DefaultWidth = 1070;
        public const int DefaultHeight = 600;

        /// <summary>
        /// These names are the keys shared by registration, the enable switch, the visibility
        /// switch and the execute switch, so a name must match in all four places. A name missing
        /// from a switch falls to its default branch, which enables and shows the command.
        /// </summary>
        public const string NewCommandName = "New";
        public const string OpenCommandName = "Open";
        public const string SaveCommandName = "Save";
        public const string SaveAsCommandName = "SaveAs";
        public const string AutoPreviewCommandName = "AutoPreview";
        public const string RunCommandName = "Run";
        public const string FitColumnsCommandName = "FitColumns";
        public const string ViewSqlCommandName = "ViewSql";
        public const string ParametersCommandName = "Parameters";
        public const string ErrorDetailsCommandName = "ErrorDetails";
        public const string CopyMessageCommandName = "CopyMessage";
        public const string CloseMessageCommandName = "CloseMessage";
        public const string ImportCommandName = "Import";
        public const string CloseCommandName = "Close";
        public const string AcceptCommandName = "Accept";
        public const string CancelCommandName = "Cancel";

        #endregion

        #region Members

        /// <summary>
        /// Holds every command registration. It is emptied through Clear3 when the window closes.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        /// <summary>
        /// The connector resolved from ctlDataConnector's current selection by SetDataConnector. It
        /// is null when nothing resolves or the lookup threw, and it gates IsDataConnectorSelected
        /// and the documentation link.
        /// </summary>
        private DbDataConnectorBase _dataConnector;

        private Query _query;
        /// <summary>
        /// Set to true by the edit handlers. It is reset by the Query setter, by a successful save
        /// and by OpenQuery. It drives the Save command, the title asterisk and PromptSaveQuery.
        /// </summary>
        private bool _isQueryChanged;
        /// <summary>
        /// Rebuilt for the new query each time Query is assigned. ParametersProvider picks this one
        /// only when the query uses embedded parameters.
        /// </summary>
        private QueryParameterEditor _queryParametersProvider;
        /// <summary>
        /// Rebuilt from the module each time Module is assigned. ParametersProvider uses it when
        /// the query does not use embedded parameters.
        /// </summary>
        private ModelParameterUpdater _moduleParametersProvider;

        /// <summary>
        /// A snapshot of the UI's query state, taken by SaveDatasetComparisonQuery after a run
        /// completes with a dataset. CreateImportAction passes the previewed dataset on only when
        /// the current query equals this snapshot.
        /// </summary>
        private Query _datasetComparisonQuery;

        // Setting
        private CSContracts.Module _module;
        private CSContracts.MetaDataset _metaDataset;

        /// <summary>
        /// The exception behind the message currently shown, or null for a plain-text message.
        /// CopyMessage and ShowErrorDetails read it.
        /// </summary>
        private Exception _ex;

        #endregion

        #region Constructors

        public QueryWindow()
        {
            // Must run first, because every later line touches named elements from the markup.
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is compared with the enum (0 is QueryBuilder).
            this.tsQueryType.AddItems(System.Enum.GetNames(typeof(CSContracts.SqlQueryType)));

            this.Icon = Global.Icon;

            // for good measure
            this.QueryType = CSContracts.SqlQueryType.QueryBuilder;

            // No connector has been resolved yet, so this hides the run, preview, fit and SQL
            // buttons, the type toggle and both query controls.
            this.SetAvailabilityOfControls();

            // The UpdateCommands call at the end of registration finds Query still null, so only
            // command states are refreshed, not the title.
            this.InitializeCommands();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by ShowQueryDialog. Both the enable handler and the visibility handler use it
        /// to swap Import/Close for Accept/Cancel.
        /// </summary>
        public bool IsDialogMode { get; private set; }

        #endregion

        #region WPF Events

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // note: to read the location we first need to initialize the size, otherwise the Width/Height properties will be empty
            this.ReadSettings();

            // Note: a problem of Screenshot-sharing programs like ShareX occurs because UI rounding configured through scale mechanisms of the OS
            //       will no longer fit perfectly if a maximize action/window dragging is performed. It thereby results in 'lines' around the window because
            //       too much/less white space is wrongly included in the screenshot. However, this effect is resolved by disabling rounding for this window
            if (this.ResizeMode == ResizeMode.CanResizeWithGrip || this.ResizeMode == ResizeMode.CanResize)
            {
                this.UseLayoutRounding = false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The order matters. Running tasks are cancelled before Close disposes the controls'
            // data tables. Handlers are then detached from the global RecentQueriesManager and
            // ClipboardMonitor so they no longer call into this closed window. Any exception is
            // only logged at verbose level, and the steps after it, including base.OnClosed, are
            // skipped.
            try
            {
                // cancel any running query tasks
                DataConnectorRepositoryManager.Cancel();

                this.ctlQuery.CancelAll();
                this.pnlQuery.CancelAll();

                // dispose any query data tables
                this.ctlQuery.Close();
                this.pnlQuery.Close();

                // cleanup the command manager
                this.CommandManager.Clear3();

                Global.RecentQueriesManager.RemoveMenu(this.btnOpen.GetMenu().Items);
                Global.RecentQueriesManager.MenuClick -= this.recentQueriesManager_MenuClick;

                ClipboardMonitor.Instance.ClipboardChanged -= this.clipboardMonitor_ClipboardChanged;

                this.SaveSettings();

                Global.MainWindow.Focus();

                base.OnClosed(e);
            }
            catch (Exception ex)
            {
                Loggers.Ui.Verbose(ex, "UI1722");
            }
        }

        private async void window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is async void, so every failure is caught here and routed to
                // HandleException, which closes the window. If no query was supplied beforehand,
                // NewQuery renders and titles a fresh one. Otherwise the query given through
                // LoadQuery by a static entry point is rendered now, because LoadQuery itself does
                // not render.
                QuickTutorialManager.TryShowTip(ActionItem.QueryWindow, this);

                Global.RecentQueriesManager.AddMenu(this.btnOpen.GetMenu().Items);
                Global.RecentQueriesManager.MenuClick += this.recentQueriesManager_MenuClick;

                this.UpdateCommands();

                // ensure query is always set
                if (this.Query == null)
                {
                    this.NewQuery();
                }
                else
                {
                    await this.ShowQuery();
                    this.UpdateTitle(); // in case we didn't call NewQuery above
                }

                // Subscribed last, once a query is shown, so clipboard changes only reach ctlQuery
                // after its model is set.
                ClipboardMonitor.Instance.ClipboardChanged += this.clipboardMonitor_ClipboardChanged;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private void clipboardMonitor_ClipboardChanged(object sender, EventArgs e)
        {
            // Lets ctlQuery re-evaluate its own control availability whenever the clipboard
            // content changes.
            this.ctlQuery.SetAvailabilityOfControls();
        }

        #endregion

        #region Commands

        private void InitializeCommands()
        {
            // Only Run gets a key gesture (F5). Open is registered through an ElementHandlerBinder
            // instead of the name/element/gesture overload.
            this.CommandManager.Register(NewCommandName, this.btnNew, null);
            this.CommandManager.Register(new ElementHandlerBinder(OpenCommandName, this.btnOpen, null));
            this.CommandManager.Register(SaveCommandName, this.btnSave, null);
            this.CommandManager.Register(SaveAsCommandName, this.btnSaveAs, null);
            this.CommandManager.Register(AutoPreviewCommandName, this.btnAutoPreview, null);
            this.CommandManager.Register(RunCommandName, this.btnRun, new KeyGesture(Key.F5));
            this.CommandManager.Register(FitColumnsCommandName, this.btnFitColumns, null);
            this.CommandManager.Register(ViewSqlCommandName, this.btnViewSql, null);
            this.CommandManager.Register(ParametersCommandName, this.btnParameters, null);
            this.CommandManager.Register(ErrorDetailsCommandName, this.btnErrorDetails, null);
            this.CommandManager.Register(CopyMessageCommandName, this.btnCopyMessage, null);
            this.CommandManager.Register(CloseMessageCommandName, this.btnCloseMessage, null);
            this.CommandManager.Register(ImportCommandName, this.btnImport, null);
            this.CommandManager.Register(CloseCommandName, this.btnClose, null);
            this.CommandManager.Register(AcceptCommandName, this.btnOk, null);
            this.CommandManager.Register(CancelCommandName, this.btnCancel, null);
            // The three handlers below answer, per command name, the SetIsHandled flag, the
            // SetProceed flag and the action to run. RequestAll in UpdateCommands re-queries them.
            this.CommandManager.SetHostElement(this);
            this.CommandManager.AddDiagramRequestedHandler(this.commandManager_CommandCanExecute);
            this.CommandManager.AddDependencyRequestedHandler(this.commandManager_CommandIsVisible);
            this.CommandManager.AddTriggeredHandler(this.commandManager_CommandExecuted);
            this.UpdateCommands();
        }

        public virtual void UpdateCommands()
        {
            // Called from the constructor before any query exists, which is why the title update
            // is guarded.
            this.CommandManager.RequestAll();
            // The title's unsaved-changes marker follows the same flag as Save.
            if (this.Query != null)
            {
                this.UpdateTitle();
            }
        }

        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            // Save is enabled only while there are unsaved changes. AutoPreview is enabled only in
            // QueryBuilder mode. Copy and Close message are enabled only while the message border
            // is visible. ViewSql and Parameters fall to the default branch and are always
            // enabled.
            try
            {
                switch (e.GetMessage())
                {
                    case NewCommandName:
                    case OpenCommandName:
                        e.SetIsHandled(true);
                        break;
                    case SaveCommandName:
                        e.SetIsHandled(this._isQueryChanged);
                        break;
                    case SaveAsCommandName:
                        e.SetIsHandled(true);
                        break;
                    case AutoPreviewCommandName:
                        e.SetIsHandled(this.CanToggleAutoPreview);
                        break;
                    case RunCommandName:
                    case FitColumnsCommandName:
                    case ErrorDetailsCommandName:
                        e.SetIsHandled(true);
                        break;
                    case CopyMessageCommandName:
                        e.SetIsHandled(this.CanCopyMessage);
                        break;
                    case CloseMessageCommandName:
                        e.SetIsHandled(this.CanCloseMessage);
                        break;
                    case ImportCommandName:
                    case CloseCommandName:
                        e.SetIsHandled(!this.IsDialogMode);
                        break;
                    case AcceptCommandName:
                    case CancelCommandName:
                        e.SetIsHandled(this.IsDialogMode);
                        break;
                    default:
                        e.SetIsHandled(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            // Only the mode-dependent pairs vary. For example, in dialog mode Import and Close are
            // hidden while Accept and Cancel are shown, and the reverse holds for a modeless
            // window.
            switch (e.GetMessage())
            {
                case ImportCommandName:
                case CloseCommandName:
                    e.SetProceed(!this.IsDialogMode);
                    break;
                case AcceptCommandName:
                case CancelCommandName:
                    e.SetProceed(this.IsDialogMode);
                    break;
                default:
                    e.SetProceed(true);
                    break;
            }
        }

        private async void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            try
            {
                // Only Open is awaited here. Cancel and Close both just close the window; in
                // dialog mode that leaves DialogResult unset, so ShowQueryDialog does not copy the
                // query back.
                switch (e.GetName())
                {
                    case NewCommandName:
                        this.NewQuery();
                        break;
                    case OpenCommandName:
                        await this.OpenQuery();
                        break;
                    case SaveCommandName:
                        this.SaveQuery(false);
                        break;
                    case SaveAsCommandName:
                        this.SaveQuery(true);
                        break;
                    case AutoPreviewCommandName:
                        this.ToggleAutoPreview();
                        break;
                    case RunCommandName:
                        this.Run();
                        break;
                    case FitColumnsCommandName:
                        this.FitColumns();
                        break;
                    case ViewSqlCommandName:
                        this.ViewSql();
                        break;
                    case ParametersCommandName:
                        this.EditParameters();
                        break;
                    case ErrorDetailsCommandName:
                        this.ShowErrorDetails();
                        break;
                    case CopyMessageCommandName:
                        this.CopyMessage();
                        break;
                    case CloseMessageCommandName:
                        this.CloseMessage();
                        break;
                    case ImportCommandName:
                        this.Import();
                        break;
                    case AcceptCommandName:
                        this.Accept();
                        break;
                    case CancelCommandName:
                    case CloseCommandName:
                        this.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        #endregion

        #region Command Methods

        private async void NewQuery()
        {
            // Proceeds only when PromptSaveQuery allows the current query to be replaced.
            if (this.PromptSaveQuery())
            {
                Loggers.Ui.Debug("Creating new query");
                this.Query = new Query();
                // A new query takes its auto-preview setting from the user preference, and
                // AutoSelectConnector is asked to fill its connector definition with a database
                // connector.
                this.Query.Model.AutoPreview = Global.Configuration.Preferences.GetEnableAutoPreviewOnQueryConnectorBuilderByDefault();
                ConnectorSelection.AutoSelectConnector<DbDataConnectorBase>(this.Query.DataConnectorDefinition, true);
                // initialize visual dividers to similar size
                this.ctlQuery.FiltersAreaHeight = (this.rowQuery.ActualHeight / 2).ToString();
                this.pnlQuery.QueryAreaHeight = (this.rowQuery.ActualHeight / 2).ToString();
                // render everything
                await this.ShowQuery();
                this.UpdateTitle();
                this.UpdateCommands();
                this.UpdateControls();
            }
        }

        private bool PromptSaveQuery()
        {
            // Returns true when the current query may be replaced: there is no query or there are
            // no unsaved changes. Yes returns the save result, so a failed validation or a
            // cancelled save dialog stops the caller. No returns true and discards the edits. Any
            // other result returns false.
            if (this.Query == null || !this._isQueryChanged)
            {
                return true;
            }

            var result = MessageDialogs.ConfirmYesNoCancel("DLGUI325", this);

            if (result == true)
            {
                return this.SaveQuery(false);
            }
            else if (result == false)
            {
                return true;
            }

            return false;
        }

        public async Task<bool> OpenQuery()
        {
            if (this.PromptSaveQuery())
            {
                // A null file name means the open dialog was dismissed, in which case nothing is
                // loaded.
                var fileName = FileDialogService.ShowOpenFile("DLGUI320", "DLGUI322", "DLGUI321", null, true, this);

                if (fileName != null)
                {
                    // ShowQuery runs only after a successful load. On failure, LoadQuery has
                    // already swapped in an empty Query.
                    if (this.LoadQuery(fileName))
                    {
                        await this.ShowQuery();
                    }
                }

                this._isQueryChanged = false;
                this.UpdateCommands();
            }

            return false;
        }

        public bool SaveQuery(bool showDialog)
        {
            try
            {
                // dialog requested, or non-existing filename
                if (!this.ApplyChanges(this.Query))
                {
                    return false;
                }

                // An existing FilePath is reused for a plain Save. Save As, or a query that has
                // never been saved, shows the dialog seeded with the current path.
                string fileName = (!showDialog && !string.IsNullOrEmpty(this.Query.FilePath)) ? this.Query.FilePath : FileDialogService.ShowSaveFile("DLGUI323", "DLGUI322", "DLGUI321", this.Query.FilePath, true, this);

                // user cancels the dialog
                if (fileName == null)
                {
                    return false;
                }

                Loggers.Ui.Debug("Saving query" + (showDialog ? " as " : string.Empty) + fileName);
                Mouse.OverrideCursor = Cursors.Wait;
                // Before SaveFile writes the query, ProjectPath records the current project's
                // path.
                this.Query.ProjectPath = Global.Project.FilePath; // association with current project
                this.Query.SaveFile(fileName);
                this._isQueryChanged = false;
                Mouse.OverrideCursor = null;
                Global.RecentQueriesManager.Add(fileName);
                this.UpdateTitle();
                this.UpdateCommands();
                this.UpdateControls();

                return true;
            }
            catch (Exception ex)
            {
                // The wait cursor is also cleared here, because SaveFile may throw while it is
                // set.
                Mouse.OverrideCursor = null;
                Loggers.Ui.Error(ex, "DLGUI324");
                MessageDialogs.ShowError("DLGUI326" + ex.Message, this);
                return false;
            }
        }

        public bool LoadQuery(string fileName, bool promptSave = false)
        {
            try
            {
                // Only the recent-files menu passes promptSave=true. OpenQuery has already
                // prompted before calling this.
                if (promptSave && !this.PromptSaveQuery())
                {
                    return false;
                }

                Loggers.Ui.Debug("QueryWindow.LoadQuery - {0}", fileName);
                // Warnings gathered while reading the file are shown in a conversion report, but
                // the load still succeeds.
                var query = Query.ReadFile(fileName, out var warnings);
                this.Query = query;
                Global.RecentQueriesManager.Add(fileName);
                if (!CollectionUtil.IsListNullOrEmpty(warnings))
                {
                    ConversionReportWindow.ShowConversionReportWindow(warnings, this);
                }
                return true;
            }
            catch (Exception ex)
            {
                Loggers.Ui.Error(ex, "DLGUI325");
                Global.RecentQueriesManager.Remove(fileName);
                MessageDialogs.ShowError("DLGUI329" + ex.Message, this);
                // A failed load leaves an empty Query, so later code that reads Query still has an
                // object. The file is also dropped from the recent list.
                this.Query = new Query();
                return false;
            }
            finally
            {
                // Runs on every path, including the early return after a declined prompt. The
                // caller must still call ShowQuery to render the loaded query.
                this.UpdateTitle();
                this.UpdateCommands();
                this.UpdateControls();
            }
        }

        public bool LoadQuery(Query query)
        {
            try
            {
                // Keeps the passed object itself as Query, without cloning it. Rendering happens
                // later in window_Loaded through ShowQuery.
                this.Query = query;
                this._isQueryChanged = false;
                return true;
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("DLGUI330" + ex.Message, this);
                this.Query = new Query();
                return false;
            }
            finally
            {
                this.UpdateTitle();
                this.UpdateCommands();
                this.UpdateControls();
            }
        }

        private bool ApplyChanges(Query query, bool validate = true, bool requireRowsParameter = true)
        {
            try
            {
                // requireRowsParameter reaches Validate as its strict flag, and only the builder
                // uses it. SaveDatasetComparisonQuery passes false.
                if (validate && !this.Validate(requireRowsParameter))
                {
                    return false;
                }

                // update change to the query
                // note: do not clone, we want to keep the same reference to keep track of the changed property
                query.DataConnectorDefinition = this.DataConnectorDefinition;
                query.QueryType = this.QueryType;
                // Only the active mode's control writes into the query. The content stored for the
                // other mode stays as it was.
                if (query.QueryType == CSContracts.SqlQueryType.QueryBuilder)
                {
                    this.ctlQuery.UpdateModel(query.Model, false);
                }
                else
                {
                    this.pnlQuery.ApplyChanges(query);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while copying is shown and reported as false, so Save, Accept and
                // Import stop.
                MessageDialogs.ShowError("DLGUI333" + ex.Message, this);
                return false;
            }
        }

        private bool Validate(bool strict)
        {
            // first set of validations
            if (!this.ctlDataConnector.ValidateRequired(null))
            {
                return false;
            }

            // next set of validations
            if (this.QueryType == CSContracts.SqlQueryType.CustomSql)
            {
                return this.pnlQuery.Validate();
            }

            return this.ctlQuery.Validate(strict);
        }

        private async Task ShowQuery()
        {
            // don't trigger automatic query type switch
            this.tsQueryType.SelectionChanged -= this.tsQueryType_SelectedIndexChanged;
            this.QueryType = this.Query.QueryType;
            this.tsQueryType.SelectionChanged += this.tsQueryType_SelectedIndexChanged;

            this.ctlDataConnector.SelectionChanged -= this.ctlDataConnector_SelectionChanged;
            // The control receives a clone, so edits in it reach the query only through
            // ApplyChanges, via DataConnectorDefinition.
            this.ctlDataConnector.Initialize("DLGUI334", Global.Project, this.Query.DataConnectorDefinition.Clone());
            this.ctlDataConnector.SelectionChanged += this.ctlDataConnector_SelectionChanged;

            // Both PropertyChanged handlers stay detached while the connector, model, columns and
            // statement are pushed in, so loading is not recorded as an edit. SetDataConnector may
            // still switch the type to CustomSql for an OTHER_SQL connector.
            this.ctlQuery.PropertyChanged -= this.ctlQuery_PropertyChanged;
            this.pnlQuery.PropertyChanged -= this.pnlQuery_PropertyChanged;
            await this.SetDataConnector(true);
            await this.ctlQuery.SetModel(this.Query.Model.Clone());
            this.pnlQuery.Clear();
            this.pnlQuery.QueryColumns = this.Query.Columns.Clone();
            this.pnlQuery.Statement = this.Query.Statement; // must be done here, above clear method can remove statement
            this.ctlQuery.PropertyChanged += this.ctlQuery_PropertyChanged;
            this.pnlQuery.PropertyChanged += this.pnlQuery_PropertyChanged;
        }

        private void Run()
        {
            // The button's label doubles as the run state. HandleRunQueryStarted sets it to
            // CTRUI08 and HandleRunQueryCompleted sets it back to CTRUI09, so a label equal to
            // CTRUI09 means nothing is running.
            if (this.btnRun.Text == Localizer.Localize("CTRUI09"))
            {
                this.RunQuery();
            }
            else
            {
                this.StopQuery();
            }
        }
        private void RunQuery()
        {
            if (this.QueryType == CSContracts.SqlQueryType.QueryBuilder)
            {
                this.ctlQuery.RunQuery();
            }
            else
            {
                this.pnlQuery.RunQuery();
            }
        }
        private void StopQuery()
        {
            if (this.QueryType == CSContracts.SqlQueryType.QueryBuilder)
            {
                this.ctlQuery.StopQuery();
            }
            else
            {
                this.pnlQuery.StopQuery();
            }
        }

        /// <summary>
        /// Auto preview belongs to the builder model, so it is offered only in QueryBuilder mode.
        /// </summary>
        private bool CanToggleAutoPreview { get { return this.QueryType == CSContracts.SqlQueryType.QueryBuilder; } }
        private void ToggleAutoPreview()
        {
            // The flag is flipped directly on Query.Model and pushed into ctlQuery. UpdateControls
            // then swaps the button image to match.
            this.Query.Model.AutoPreview = !this.Query.Model.AutoPreview;
            this.ctlQuery.SetAutoPreview(this.Query.Model.AutoPreview);
            this.UpdateCommands();
            this.UpdateControls();
        }

        private void FitColumns()
        {
            if (this.QueryType == CSContracts.SqlQueryType.CustomSql)
            {
                this.pnlQuery.FitColumns();
            }
            else
            {
                this.ctlQuery.FitColumns();
            }
        }

        private void ViewSql()
        {
            if (this.QueryType == CSContracts.SqlQueryType.CustomSql)
            {
                this.pnlQuery.ViewSql();
            }
            else
            {
                this.ctlQuery.ViewSql();
            }
        }

        private void EditParameters()
        {
            // The dialog edits whichever provider ParametersProvider selects for the current
            // query.
            ParametersDialog.ShowParametersDialog(this.ParametersProvider);
        }

        private async void recentQueriesManager_MenuClick(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
        {
            try
            {
                // ignore if dropdown already closed
                if (this.btnOpen.GetMenu().Items.Contains(e.Object.Item1))
                {
                    if (this.LoadQuery(e.Object.Item2, true))
                    {
                        await this.ShowQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Re-resolves the connector and reloads the active query control before the query
                // is marked as changed.
                await this.SetDataConnector();
                // Called with (true, false). CreateImportAction calls it with (false, true).
                this.ctlDataConnector.SetLastAndRecent(true, false);
                this._isQueryChanged = true;
                this.UpdateCommands();
                this.SetAvailabilityOfControls();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ExceptionEventArgs e)
        {
            // An error while fetching shared connectors shows its message, together with the
            // exception for copying and details. A later success clears the message.
            this.ShowMessage(e.GetException());
        }

        private void ctlDataConnector_GetSharedDataConnectorsSuccess(object sender, EventArgs e)
        {
            this.ShowMessage(string.Empty);
        }

        private void SetAvailabilityOfControls()
        {
            // Every query element requires a resolved connector. For an ODBC connector whose
            // dialect is OTHER_SQL, the type toggle is hidden and lblOtherSqlMessage is shown
            // instead. Because SetDataConnector forces CustomSql in that case, pnlQuery is the
            // control that appears.
            WpfUtil.SetVisibility(this.IsDataConnectorSelected, new UIElement[] { this.btnAutoPreview });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected, new UIElement[] { this.btnRun });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected, new UIElement[] { this.btnFitColumns });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected, new UIElement[] { this.btnViewSql });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected && !this.IsOtherSqlConnectorSelected, new UIElement[] { this.tbQueryType });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected && !this.IsOtherSqlConnectorSelected, new UIElement[] { this.tsQueryType });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected && this.IsOtherSqlConnectorSelected, new UIElement[] { this.lblOtherSqlMessage });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected && this.QueryType == CSContracts.SqlQueryType.QueryBuilder, new UIElement[] { this.ctlQuery });
            WpfUtil.SetVisibility(this.IsDataConnectorSelected && this.QueryType == CSContracts.SqlQueryType.CustomSql, new UIElement[] { this.pnlQuery });
        }

        private void SetUpDocumentationLink()
        {
            // Visibility follows DocumentationLink.HasValue, while the text follows a non-empty
            // Url. An empty Label falls back to DefaultLabel.
            WpfUtil.SetVisibility(this._dataConnector != null && this._dataConnector.DocumentationLink.HasValue, new UIElement[] { this.lnkDocumentation });
            // this will also reset the label text
            if (this._dataConnector != null && !string.IsNullOrEmpty(this._dataConnector.DocumentationLink.Url))
            {
                this.lnkDocumentation.LinkText = string.IsNullOrEmpty(this._dataConnector.DocumentationLink.Label) ? this._dataConnector.DocumentationLink.DefaultLabel : _dataConnector.DocumentationLink.Label;
                this.lnkDocumentation.ToolTip = this._dataConnector.DocumentationLink.Url;
            }
            else
            {
                this.lnkDocumentation.LinkText = string.Empty;
                this.lnkDocumentation.ToolTip = null;
            }
        }

        /// <summary>
        /// Both parts are needed: a selection whose connector failed to resolve leaves
        /// _dataConnector null and counts as not selected.
        /// </summary>
        private bool IsDataConnectorSelected { get { return this.ctlDataConnector.HasSelection && this._dataConnector != null; } }
        private bool IsOtherSqlConnectorSelected
        {
            get
            {
                if (!this.IsDataConnectorSelected) return false;
                if (this._dataConnector is OdbcDataConnector odbcDataConnector)
                {
                    // Only ODBC connectors whose dialect ClassName is exactly "OTHER_SQL" qualify.
                    // Every other connector type returns false.
                    return (odbcDataConnector.SqlDialectType.ClassName == "OTHER_SQL");
                }
                return false;
            }
        }

        private async Task SetDataConnector(bool isLoadingQuery = false)
        {
            try
            {
                try
                {
                    // A lookup failure is shown as a message and leaves the connector null. The
                    // finally block still loads the active control, which then receives that null
                    // connector.
                    this._dataConnector = this.ctlDataConnector.GetDataConnector<DbDataConnectorBase>();
                }
                catch (Exception ex)
                {
                    this._dataConnector = null;
                    ShowMessage(ex);
                }
            }
            finally
            {
                // An OTHER_SQL connector forces the type to CustomSql before the control is
                // chosen, so the builder is never used for it.
                if (this.IsOtherSqlConnectorSelected)
                {
                    this.QueryType = CSContracts.SqlQueryType.CustomSql;
                }

                // make sure control is loaded regardless of possible error
                if (this.QueryType == CSContracts.SqlQueryType.CustomSql)
                {
                    this.pnlQuery.SetDataConnector(this._dataConnector);
                }
                else
                {
                    // isLoadingQuery is passed only to the builder. ShowQuery sets it to true and
                    // selection changes leave it false.
                    await this.ctlQuery.SetDataConnector(this._dataConnector, isLoadingQuery);
                }

                this.UpdateCommands();
                this.SetAvailabilityOfControls();
                this.SetUpDocumentationLink();
            }
        }

        private void pnlQuery_PropertyChanged(object sender, EventArgs e)
        {
            // Any edit in the custom-SQL panel marks the query changed and refreshes Save and the
            // title.
            this._isQueryChanged = true;
            this.UpdateCommands();
        }

        private void pnlQuery_ErrorOccurred(object sender, StringEventArgs e)
        {
            this.ShowMessage(e.Value);
        }

        private void pnlQuery_ErrorResolved(object sender, EventArgs e)
        {
            this.ShowMessage(string.Empty);
        }

        private void pnlQuery_OperationException(object sender, ExceptionEventArgs2 e)
        {
            // GetDetails becomes the operation name in HandleException's report, and the window
            // then closes.
            this.HandleException(e.GetException(), e.GetDetails());
        }

        private void pnlQuery_RunQueryStarted(object sender, EventArgs e)
        {
            this.HandleRunQueryStarted();
        }

        private void pnlQuery_RunQueryCompleted(object sender, EventArgs e)
        {
            this.HandleRunQueryCompleted();
        }

        private void ctlQuery_QueryChangedExplicit(object sender, EventArgs e)
        {
            // important to exactly catch changes in query
            this._isQueryChanged = true;
            this.UpdateCommands();
        }

        private void ctlQuery_PropertyChanged(object sender, EventArgs e)
        {
            // less exact than above events
            this._isQueryChanged = true;
            this.UpdateCommands();
        }

        private void ctlQuery_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            this.ShowMessage(e.GetException());
        }

        private void ctlQuery_ErrorResolved(object sender, EventArgs e)
        {
            this.ShowMessage(string.Empty);
        }

        private void ctlQuery_RunQueryStarted(object sender, EventArgs e)
        {
            this.HandleRunQueryStarted();
        }

        private void ctlQuery_RunQueryCompleted(object sender, EventArgs e)
        {
            this.HandleRunQueryCompleted();
        }

        private void ctlQuery_OperationException(object sender, ExceptionEventArgs2 e)
        {
            this.HandleException(e.GetException(), e.GetDetails());
        }

        private async void tsQueryType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // important and useful to clear error message and stop currently running queries if any
            try
            {
                this.ShowMessage(string.Empty);
                // QueryType already reflects the new selection, so switching to CustomSql stops
                // the builder (the previous mode) and switching back stops the panel.
                if (this.QueryType == CSContracts.SqlQueryType.CustomSql)
                {
                    this.ctlQuery.StopQuery();
                }
                else
                {
                    this.pnlQuery.StopQuery();
                }
                // Loads the connector into the newly active control. It may also force CustomSql
                // again for an OTHER_SQL connector.
                await this.SetDataConnector();
                if (this.QueryType == CSContracts.SqlQueryType.CustomSql)
                {
                    // Only a switch to custom SQL carries the builder's statement over. Switching
                    // back to the builder does not convert SQL.
                    this.pnlQuery.SwitchToDataTab();
                    this.SwitchVisualToCustom();
                }
                this._isQueryChanged = true;
                this.UpdateCommands();
                this.SetAvailabilityOfControls();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private void lnkDocumentation_Click(object sender, RoutedEventArgs e)
        {
            // Opens the link only when the connector has a non-empty URL, matching the check in
            // SetUpDocumentationLink.
            if (this._dataConnector != null && !String.IsNullOrEmpty(this._dataConnector.DocumentationLink.Url))
            {
                ProcessLauncher.OpenTarget(this._dataConnector.DocumentationLink.Url, this);
            }
        }

        private void HandleRunQueryStarted()
        {
            // Embedded parameters are pushed into the provider only when the query uses them and
            // has at least one.
            if (this.Query.UseEmbeddedParameters && !CollectionUtil.IsListNullOrEmpty(this.Query.Parameters))
            {
                this.ParametersProvider.SetParameters(this.Query.Parameters);
            }

            this.btnRun.Text = Localizer.Localize("CTRUI08");
            this.btnRun.Image = ResourceLoader.GetImage("Stop.png");
            WpfUtil.Refresh(this.btnRun);
        }

        private void HandleRunQueryCompleted()
        {
            this.btnRun.Text = Localizer.Localize("CTRUI09");
            this.btnRun.Image = ResourceLoader.GetImage("Run.png");
            WpfUtil.Refresh(this.btnRun);
            // Each completed run refreshes the snapshot that CreateImportAction compares against.
            this.SaveDatasetComparisonQuery();
        }

        /// <summary>
        /// The asterisk is appended only when there are unsaved changes. DLGUI315 is
        /// used when the query has no file name.
        /// </summary>
        private void UpdateTitle()
        {
            var name = (string.IsNullOrEmpty(this.Query.FileName) ? "DLGUI315" : this.Query.FileName) + (this._isQueryChanged ? "*" : string.Empty);
            // For example, a query with FileName "sales" and unsaved changes produces "sales*",
            // which is inserted into the localized DLGUI309 format string.
            this.Title = string.Format(Localizer.Localize("DLGUI309"), name);
        }

        private void UpdateControls()
        {
            // Returns early when there is no query or no model, as happens before the first query
            // is set.
            if (this.Query?.Model == null)
            {
                return;
            }

            if (this.QueryType == CSContracts.SqlQueryType.QueryBuilder)
            {
                this.btnAutoPreview.Image = this.Query.Model.AutoPreview ? ResourceLoader.GetImage("AutoPreview.png") : ResourceLoader.GetImage("NoAutoPreview.png");
            }
            else
            {
                // Outside builder mode the button always shows the enabled image, regardless of
                // the model's flag.
                this.btnAutoPreview.Image = ResourceLoader.GetImage("AutoPreview.png");
            }
        }

        private void Import()
        {
            // The main window is switched to the workflow editor only after the import action is
            // created. A failed validation keeps this window open.
            if (this.CreateImportAction())
            {
                // change to workflow mode if necessary
                Global.MainWindow.AppMode = AppMode.WorkflowEditor;
                Global.WorkflowAppControl.HideHomeScreen(true);

                this.Close();
            }
        }

        private void Accept()
        {
            // DialogResult true is what ShowQueryDialog checks before copying Query back to its
            // caller.
            if (this.ApplyChanges(this.Query))
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private bool CreateImportAction()
        {
            // Validates and copies the UI into Query first, so the action is built from the
            // on-screen state.
            if (!this.ApplyChanges(this.Query))
            {
                return false;
            }

            // set a default name to help the user with inserting visual queries in the workflow
            var name = this.QueryType == CSContracts.SqlQueryType.QueryBuilder && this.Query.Model.TableName.Type == TypifiedTextType.Text ? this.Query.Model.TableName.Value : string.Format(Localizer.Localize("WFAUI71"), this.Query.DataConnectorDefinition.Name);

            // needed to pass on project
            this.ctlDataConnector.SetLastAndRecent(false, true);

            FSContracts.Dataset saveDataset = null;

            // only pass the data set if the currently loaded query was not modified from the meta object query
            if (this._query.Equals(this._datasetComparisonQuery))
            {
                if (this.QueryType == CSContracts.SqlQueryType.QueryBuilder)
                {
                    // should only use the locally loaded copy when data completely fits within preview mode; otherwise the copy is irrelevant since we must read directly from source
                    if (this.ctlQuery.Dataset != null && this.ctlQuery.Dataset.Length < this._datasetComparisonQuery.Model.PreviewRows)
                    {
                        saveDataset = this.ctlQuery.Dataset;
                    }
                }
                else
                {
                    // In custom-SQL mode the panel's dataset is passed whenever the query matches,
                    // with no row check.
                    saveDataset = this.pnlQuery.Dataset;
                }
            }

            ActionAccelerator.AddImportSqlAction(this.Query, name, saveDataset);

            return true;
        }

        private void SwitchVisualToCustom()
        {
            // GetStatement is called with false, and the statement is used only when it succeeds
            // and is non-empty.
            if (this.ctlQuery.GetStatement(out var statement, false))
            {
                // ignore empty queries
                if (!string.IsNullOrEmpty(statement))
                {
                    // A differing, non-empty statement already in the panel is overwritten only if
                    // the user confirms. An empty panel is overwritten without asking.
                    if (!string.IsNullOrEmpty(this.pnlQuery.Statement) && this.pnlQuery.Statement != statement && !MessageDialogs.ConfirmYesNo(Localizer.Localize("DLGUI452"), this))
                    {
                        return;
                    }

                    this.pnlQuery.Statement = statement;
                    // The carried-over statement runs immediately, so the panel shows data after
                    // the switch.
                    this.pnlQuery.RunQuery();
                }
            }
        }

        private void HandleException(Exception ex, string operation = null)
        {
            // A null operation concatenates as an empty string, leaving just the prefix. Every
            // error routed here also closes the window, without going through the save prompt.
            Global.HandleException(ex, "While performing the operation " + operation, null);
            this.Close();
        }

        #endregion

        #region Properties

        /// <summary>
        /// ApplyChanges assigns this definition to the query by reference.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition { get { return this.ctlDataConnector.DataConnectorDefinition; } }
        /// <summary>
        /// The two query modes map onto toggle positions: index 0 means QueryBuilder (visual builder)
        /// and any other index means CustomSql. Setting any other value selects index 1, so
        /// the setter and getter round-trip only for these two types.
        /// </summary>
        public CSContracts.SqlQueryType QueryType { get { return this.tsQueryType.SelectedIndex != 0 ? CSContracts.SqlQueryType.CustomSql : CSContracts.SqlQueryType.QueryBuilder; } set { this.tsQueryType.SelectedIndex = value != CSContracts.SqlQueryType.QueryBuilder ? 1 : 0; } }

        public Query Query
        {
            get
            {
                return this._query;
            }
            set
            {
                this._query = value;
                this._isQueryChanged = false;
                // The value must not be null, because ParametersProvider reads its
                // UseEmbeddedParameters below. Each assignment resets the unsaved flag and rebinds
                // all three controls to the new provider.
                this._queryParametersProvider = new QueryParameterEditor(this._query);
                this.ctlDataConnector.ParametersProvider = this.ParametersProvider;
                this.ctlQuery.ParametersProvider = this.ParametersProvider;
                this.pnlQuery.ParametersProvider = this.ParametersProvider;

            }
        }

        /// <summary>
        /// Selects the query-owned editor when the query embeds its parameters, and otherwise the
        /// module's updater created in the Module setter.
        /// </summary>
        private ParameterEditorBase ParametersProvider { get { return this.Query.UseEmbeddedParameters ? this._queryParametersProvider : this._moduleParametersProvider; } }

        private void SaveDatasetComparisonQuery()
        {
            // No snapshot is taken when the active control holds no dataset, so the previous
            // snapshot stays in place.
            var dataset = this.QueryType == CSContracts.SqlQueryType.QueryBuilder ? this.ctlQuery.Dataset : this.pnlQuery.Dataset;

            if (dataset != null)
            {
                this._datasetComparisonQuery = new Query();
                // Validation runs without requiring the rows parameter, and the result is not
                // checked. If validation fails, the snapshot stays a new Query with nothing copied
                // into it.
                this.ApplyChanges(this._datasetComparisonQuery, true, false);
            }
        }

        public CSContracts.Module Module
        {
            get
            {
                return this._module;
            }
            set
            {
                // Also rebuilds the module parameters provider. The static entry points set Module
                // before any query is loaded.
                this._module = value;
                this.ctlQuery.Module = this._module;
                this._moduleParametersProvider = new ModelParameterUpdater(this._module);
            }
        }

        public CSContracts.MetaDataset MetaDataset
        {
            get
            {
                return this._metaDataset;
            }
            set
            {
                // Passed to both query controls, so either mode can use it.
                this._metaDataset = value;
                this.ctlQuery.MetaDataset = this._metaDataset;
                this.pnlQuery.MetaDataset = this._metaDataset;
            }
        }

        #endregion

        #region Message Methods

        private void ShowMessage(string message)
        {
            ShowMessage(message, null);
        }

        private void ShowMessage(Exception ex)
        {
            ShowMessage(ex.Message, ex);
        }
        /// <summary>
        /// An empty or whitespace message hides the message border. The details button appears only
        /// when the message is visible and the exception has an InnerException.
        /// ShowMessage(string.Empty) also clears the stored exception.
        /// </summary>
        private void ShowMessage(string message, Exception exception)
        {
            this.tbMessage.Text = message;
            this._ex = exception;
            WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(message), new UIElement[] { this.bdrMessage });
            WpfUtil.SetVisibility(this.CanShowErrorDetails, new UIElement[] { this.btnErrorDetails });
        }

        private bool CanCopyMessage { get { return this.bdrMessage.Visibility == Visibility.Visible; } }
        private void CopyMessage()
        {
            string message;
            // Without an exception the plain message text is copied. Otherwise the copied text is
            // an Error built with the current project's location.
            if (_ex == null)
            {
                message = this.tbMessage.Text;
            }
            else
            {
                Error error = new Error(_ex, Location.Of(Global.Project));
                message = error.ToString();
            }
            ClipboardHelper.Copy(message, this); // prefer only copying the error message; not showing error details window
        }

        private bool CanCloseMessage { get { return this.CanCopyMessage; } }
        private void CloseMessage()
        {
            // Only the border is hidden. The text and _ex stay in place until the next
            // ShowMessage.
            WpfUtil.SetVisibility(false, new UIElement[] { this.bdrMessage });
        }

        private bool CanShowErrorDetails { get { return this.bdrMessage.Visibility == Visibility.Visible && this._ex != null && this._ex.InnerException != null; } }
        private void ShowErrorDetails()
        {
            if (this._ex != null)
            {
                // Unlike CopyMessage, this Error is built without a location.
                var error = new Error(this._ex, null);
                Morph.Errors.ErrorsDialog.ShowErrorsDialog(error, Global.Project, Global.TempPath, false, this);
            }
        }

        #endregion

        #region Settings

        private void ReadSettings()
        {
            var config = Global.Configuration.QueryWindowConfiguration;
            this.WindowState = config.GetWindowState();
            ConfigurationUtil.ReadWindowLocationAndSize(this, config.GetLocation());
            // The getters named ...Folder supply the four splitter sizes. SaveSettings writes the
            // same four through the matching setters, so each pairing must stay the same in both
            // methods.
            this.ctlQuery.ObjectsAreaWidth = config.GetProjectFolder();
            this.ctlQuery.FiltersAreaHeight = config.GetConfigFolder();
            this.pnlQuery.ObjectsAreaWidth = config.GetLogFolder();
            this.pnlQuery.QueryAreaHeight = config.GetOutputFolder();
        }

        private void SaveSettings()
        {
            var config = Global.Configuration.QueryWindowConfiguration;
            // Location and size are written after the window state, so they describe the window as
            // it is when it closes.
            config.SetWindowState(this.WindowState == WindowState.Maximized ? WindowState.Normal : this.WindowState); // do not save maximize state
            ConfigurationUtil.SaveWindowLocationAndSize(this, config.GetLocation());
            config.SetProjectFolder(this.ctlQuery.ObjectsAreaWidth);
            config.SetConfigFolder(this.ctlQuery.FiltersAreaHeight);
            config.SetLogFolder(this.pnlQuery.ObjectsAreaWidth);
            config.SetOutputFolder(this.pnlQuery.QueryAreaHeight);
        }

        #endregion

        #region Public Static Methods

        public static QueryWindow ShowQueryWindow(string dataConnectorName, bool isDataConnectorShared, bool useEmbeddedParameters, Window owner = null)
        {
            // The add-connector path is taken only when the project holds no database connectors,
            // the shared repository holds none, and no connector name was given.
            if (CollectionUtil.IsEnumerableNullOrEmpty(Global.Project.DataConnectors.OfType<DbDataConnectorBase>()) && CollectionUtil.IsEnumerableNullOrEmpty(DataConnectorRepositoryManager.SafeGetDataConnectorCollection().OfType<DbDataConnectorBase>()) && string.IsNullOrEmpty(dataConnectorName))
            {
                return ShowQueryWindowInAddConnectorMode("DLGUI310", owner);
            }

            // The window is modeless. LoadQuery seeds a new query from the name and flags, and
            // window_Loaded renders it once the window is shown.
            var window = new QueryWindow { ShowActivated = true, Module = Global.Module };
            window.Owner = owner ?? Global.MainWindow;
            window.LoadQuery(new Query(dataConnectorName, isDataConnectorShared, useEmbeddedParameters));
            WindowHelper.OffsetWindowFromOwner(window, 300, 100);
            window.Show();
            DispatcherUtils.DoEvents();
            return window;
        }

        public static QueryWindow ShowQueryWindowInAddConnectorMode(string message = "", Window owner = null)
        {
            // Returns null, without a window, when the password check fails or the add-connector
            // dialog is dismissed.
            if (!DataConnectorRepositoryManager.CheckPassword(owner))
            {
                return null;
            }

            var dataConnector = AddDataConnectorDialog.ShowDialog(DataConnectorRegistry.GetConnectorsByCategory("DLGUI305"), message, owner);
            if (dataConnector == null)
            {
                return null;
            }

            var window = new QueryWindow { Module = Global.Module };
            window.Owner = owner ?? Global.MainWindow;
            // The new query uses the added connector's name with isDataConnectorShared true and
            // useEmbeddedParameters false.
            window.LoadQuery(new Query(dataConnector.Name, true, false));
            WindowHelper.OffsetWindowFromOwner(window, 300, 100);
            window.Show();
            DispatcherUtils.DoEvents();
            return window;
        }

        public static bool ShowQueryDialog(ref Query query, CSContracts.Module module, CSContracts.MetaDataset metaDataset = null, Window owner = null)
        {
            // IsDialogMode set here switches the window to Accept/Cancel commands.
            var window = new QueryWindow
            {
                Module = module,
                MetaDataset = metaDataset,
                Owner = owner ?? Global.MainWindow,
                IsDialogMode = true
            };
            // LoadQuery keeps the caller's object as Query, so Save or Accept apply their changes
            // into that same object. The ref assignment matters when New or Open replaced it with
            // a different one.
            window.LoadQuery(query);
            var result = window.ShowDialog() == true;
            if (result)
            {
                query = window.Query;
            }

            return result;
        }

        #endregion
    }
}
