/*
 * Hosts the window that edits a database query, either as a visual query builder or as a custom
 * SQL editor. A selector index picks which of the two panels is live, and most actions go to that
 * panel. The Query held by the window is replaced through SetQuery, filled back from the controls
 * by ApplySettingsToQuery before it is saved, applied or turned into a dataset, and shown again by
 * RefreshQueryUi. The static openers create the window, call SetModule before LoadQuery, and
 * attach an error handler that reports the error and closes the window. Every exception passed to
 * RaiseError therefore ends the editing session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{

	/// <summary>
	/// Interaction logic for QueryEditorWindow.xaml
	/// </summary>
	internal sealed partial class QueryEditorWindow : Window
	{
		/// <summary>
		/// True only when the window was opened by EditQuery; it makes OnLoaded show the Apply/OK
		/// buttons instead of the run buttons.
		/// </summary>
		private bool isStandalone;
		private DbDataConnectorBase dataConnector;
		private Query query;
		/// <summary>
		/// Unsaved-changes flag. The change handlers set it; SetQuery, LoadQuery(Query) and a
		/// successful SaveQuery clear it. It enables the save command and makes ConfirmSaveChanges
		/// ask the user.
		/// </summary>
		private bool isModified;
		/// <summary>
		/// Rebuilt by SetQuery for each new query. GetParameterProvider returns it only while the
		/// query uses embedded parameters.
		/// </summary>
		private EmbeddedParameters embeddedParameters;
		/// <summary>
		/// Created by SetModule. It is null until then, so SetModule must run before any query that
		/// does not use embedded parameters is set.
		/// </summary>
		private ConnectorParameterProvider moduleParameters;
		/// <summary>
		/// A snapshot of the settings that produced the last preview. CreateDataset compares it
		/// with the current query to decide whether the preview rows can be reused.
		/// </summary>
		private Query previewQuery;
		private Module module;
		private MetaDataset metaDataset;
		/// <summary>
		/// Set only by ShowError(Exception) and cleared by ShowError(string). CopyError,
		/// ReportError and HasErrorDetails depend on it.
		/// </summary>
		private Exception lastException;
		/// <summary>
		/// Despite its name, this holds the error handlers. They are changed by
		/// AddClosed/RemoveClosed and invoked by RaiseError and OnQueryBuilderExceptionRaised.
		/// </summary>
		private ErrorEventHandler2 closed;

		public QueryEditorWindow()
		{
			InitializeComponent();
			Icon = AppShell.ktv();
			// The builder is selected before UpdateControlsVisibility runs, because the visibility
			// rules read the selected query type.
			SetQueryType(SqlQueryType.SimpleQueryBuilder);

			UpdateControlsVisibility();
			RegisterInputGestures();
		}

		#region Commands definition

		/// <summary>
		/// The commands are static, so one instance is shared by every editor window.
		/// OnCommandCanExecute and OnCommandExecuted match a command by comparing its Name with the
		/// same StringLookup keys used here.
		/// </summary>
		public static RoutedCommand TogglePreviewCommand = new RoutedCommand(StringLookup.beh(-1811321289), typeof(MainWindow));
		public static RoutedCommand ToggleExpandCommand = new RoutedCommand(StringLookup.beh(-1811157621), typeof(MainWindow));
		public static RoutedCommand FormatCommand = new RoutedCommand(StringLookup.beh(-1811321307), typeof(MainWindow));
		public static RoutedCommand ArrangeCommand = new RoutedCommand(StringLookup.beh(-1811321258), typeof(MainWindow));
		public static RoutedCommand ShowParametersCommand = new RoutedCommand(StringLookup.beh(-1811203748), typeof(MainWindow));
		public static RoutedCommand ReportErrorCommand = new RoutedCommand(StringLookup.beh(-1811321276), typeof(MainWindow));
		public static RoutedCommand CopyErrorCommand = new RoutedCommand(StringLookup.beh(-1811321225), typeof(MainWindow));
		public static RoutedCommand HideErrorCommand = new RoutedCommand(StringLookup.beh(-1811321247), typeof(MainWindow));

		#endregion Commands definition

		#region Properties

		public bool IsStandalone()
		{
			return isStandalone;
		}

		private void SetStandalone(bool e)
		{
			isStandalone = e;
		}

		#endregion Properties

		#region Initialisation

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Registered here and unregistered in OnClosed with hwz/hxb. Registering without
				// unregistering would leave closed windows attached to the shared AppShell.krh()
				// object.
				AppShell.krh().hwy(queryMenu.GetContextMenu().Items);
				AppShell.krh().hxa(OnRecentFileClicked);

				// Edit in place
				if (IsStandalone())
				{
					ShowRunButtons();
				}

				// Initialize query
				if (GetQuery() == null)
				{
					// A window with no query yet gets a fresh one through NewQuery. A query passed
					// in earlier by LoadQuery is only pushed into the controls here, since
					// LoadQuery(Query) does not call RefreshQueryUi.
					NewQuery();
				}
				else
				{
					RefreshQueryUi();
					UpdateTitle();
				}
				AppShell.krr().ClipboardChanged += OnClipboardChanged;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Each cleanup step sits in one try whose catch swallows everything. An exception in
			// an early step therefore skips the later unregistrations and base.OnClosed.
			try
			{
				// Cancel preview queries, if any
				ConnectorCatalog.fzc();

				// Dispose data sources
				queryBuilderPanel.CancelAllOperations();
				customSqlPanel.CancelAllQueries();
				customSqlPanel.DetachParameterSource();

				AppShell.krh().hwz(queryMenu.GetContextMenu().Items);
				AppShell.krh().hxb(OnRecentFileClicked);
				AppShell.krr().ClipboardChanged -= OnClipboardChanged;
				AppShell.krp().Focus();
				base.OnClosed(e);
			}
			catch (Exception)
			{
			}
		}

		#endregion Initialisation

		#region Commands

		private void OnClipboardChanged(object sender, EventArgs e)
		{
			queryBuilderPanel.UpdateVisibility();
		}

		private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			try
			{
				// CanExecute can be queried before InitializeComponent has finished; in that case
				// CanExecute stays at its default.
				if (!IsInitialized) return;
				switch (((RoutedCommand)e.Command).Name)
				{
					// The first four keys are not used by the static commands here.
					// OnCommandExecuted maps them to new, open, save and save-as. Of these, only
					// save depends on state, through isModified. Arrange and ShowParameters fall
					// through to the default.
					case var expr when expr == StringLookup.beh(-1811320948):
						e.CanExecute = true;
						break;
					case var expr when expr == StringLookup.beh(-1811257961):
						e.CanExecute = true;
						break;
					case var expr when expr == StringLookup.beh(-1811320954):
						e.CanExecute = isModified;
						break;
					case var expr when expr == StringLookup.beh(-1811320903):
						e.CanExecute = true;
						break;
					case var expr when expr == StringLookup.beh(-1811321289):
						e.CanExecute = CanToggleAutoPreview();
						break;
					case var expr when expr == StringLookup.beh(-1811157621):
						e.CanExecute = true;
						break;
					case var expr when expr == StringLookup.beh(-1811321307):
						e.CanExecute = true;
						break;
					case var expr when expr == StringLookup.beh(-1811321276):
						e.CanExecute = true;
						break;
					case var expr when expr == StringLookup.beh(-1811321225):
						e.CanExecute = IsErrorVisible();
						break;
					case var expr when expr == StringLookup.beh(-1811321247):
						e.CanExecute = CanHideError();
						break;
					default:
						e.CanExecute = true;
						break;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Commands with an unknown name fall through with no action. The requery below
				// still runs, so button states follow any change in isModified, error visibility
				// or query type.
				switch (((RoutedCommand)e.Command).Name)
				{
					case var expr when expr == StringLookup.beh(-1811320948):
						NewQuery();
						break;
					case var expr when expr == StringLookup.beh(-1811257961):
						OpenQuery();
						break;
					case var expr when expr == StringLookup.beh(-1811320954):
						SaveQuery(false);
						break;
					case var expr when expr == StringLookup.beh(-1811320903):
						SaveQuery(true);
						break;
					case var expr when expr == StringLookup.beh(-1811321289):
						ToggleAutoPreview();
						break;
					case var expr when expr == StringLookup.beh(-1811157621):
						StartOrCancelPreview();
						break;
					case var expr when expr == StringLookup.beh(-1811321307):
						OnFormat();
						break;
					case var expr when expr == StringLookup.beh(-1811321258):
						OnArrange();
						break;
					case var expr when expr == StringLookup.beh(-1811203748):
						ShowParameters();
						break;
					case var expr when expr == StringLookup.beh(-1811321276):
						ReportError();
						break;
					case var expr when expr == StringLookup.beh(-1811321225):
						CopyError();
						break;
					case var expr when expr == StringLookup.beh(-1811321247):
						HideError();
						break;
				}
				CommandManager.InvalidateRequerySuggested();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void RegisterInputGestures()
		{
			// The gesture collection is static. Without the Count check, each new window would add
			// another F5 gesture.
			if (ToggleExpandCommand.InputGestures.Count == 0) ToggleExpandCommand.InputGestures.Add(new KeyGesture(Key.F5));
		}

		// New
		private void NewQuery()
		{
			// If the user cancels the save prompt, the current query is kept. Otherwise the new
			// query's AutoPreview comes from the user preferences, and both split panes start at
			// half the content row's current height.
			if (!ConfirmSaveChanges()) return;
			ErrorLogger.keo();
			SetQuery(new Query());
			GetQuery().Model.AutoPreview = AppShell.kqv().Preferences.ghe();
			SharedConnectorRegistry.fui<DbDataConnectorBase>(GetQuery().DataConnectorDefinition, true);
			queryBuilderPanel.SetRowPaneHeight((contentRow.ActualHeight / 2).ToString());
			customSqlPanel.SetTopPaneHeight((contentRow.ActualHeight / 2).ToString());
			RefreshQueryUi();
			UpdateTitle();
			UpdateAutoPreviewImage();
		}

		private bool ConfirmSaveChanges()
		{
			// Ask to save query if necessary
			if (GetQuery() == null || !isModified) return true;
			// Three outcomes: true saves first and continues only if the save succeeded, false
			// discards the changes and continues, and null (the dialog was dismissed) stops the
			// caller.
			bool? saveQueryChoice = ErrorReporter.jqv(StringLookup.beh(-1811320914), this);
			if (saveQueryChoice == true) return SaveQuery(false);
			return saveQueryChoice == false;
		}

		// Open
		public bool OpenQuery()
		{
			// Ask to save query if necessary
			if (!ConfirmSaveChanges()) return false;

			// Open a query from a file
			var filePath = FileDialogService.ejg(StringLookup.beh(-1811320849), StringLookup.beh(-1811321064), StringLookup.beh(-1811321075), null, true, this);
			// LoadQuery does not refresh the panels, so the refresh happens here and only after a
			// successful load. A null path means the dialog was cancelled.
			if (filePath != null && LoadQuery(filePath, false))
			{
				RefreshQueryUi();
				return true;
			}

			return false;
		}

		// Save/Save As
		public bool SaveQuery(bool forceSaveDialog)
		{
			// The controls are copied into the query before anything else; if validation fails, no
			// dialog appears. The stored FilePath is reused unless Save As forces the dialog. That
			// path also seeds the dialog, so a new query starts with an empty FilePath.
			try
			{
				if (!ApplySettingsToQuery(GetQuery(), true)) return false;
				string filePath = null;

				// Get query file path
				if (!forceSaveDialog && !string.IsNullOrEmpty(GetQuery().FilePath))
				{
					filePath = GetQuery().FilePath;
				}
				else
				{
					filePath = FileDialogService.ejh(StringLookup.beh(-1811321050), StringLookup.beh(-1811321064), StringLookup.beh(-1811321075), GetQuery().FilePath, true, this);
				}
				// A cancelled save dialog returns null, and the query stays modified.
				if (filePath == null) return false;

				// Save query file
				ErrorLogger.keq(filePath, forceSaveDialog);
				Mouse.OverrideCursor = Cursors.Wait;
				// The project path is stamped onto the query just before writing, using the file
				// path of the object returned by AppShell.ksj().
				GetQuery().ProjectPath = AppShell.ksj().FilePath;
				GetQuery().SaveFile(filePath);
				isModified = false;
				Mouse.OverrideCursor = null;

				// Refresh UI
				AppShell.krh().hwp(filePath);
				UpdateTitle();
				UpdateAutoPreviewImage();
				return true;
			}
			catch (Exception ex)
			{
				// The wait cursor set above has to be cleared on failure too, otherwise it would
				// stay stuck over the whole app.
				Mouse.OverrideCursor = null;
				ErrorLogger.kex(ex, null);
				ErrorReporter.jqt(StringLookup.beh(-1811321006) + ex.Message, this);
				return false;
			}
		}

		// Open query
		public bool LoadQuery(string filePath, bool checkChanges)
		{
			// Loads without refreshing the panels; callers follow a successful load with
			// RefreshQueryUi. Any failure removes the path through hwr, reports the error and
			// leaves an empty Query in place, so the window always keeps a non-null query. The
			// finally block updates the title on every path, including when the save prompt is
			// cancelled.
			try
			{
				// Ask to save query if necessary
				if (checkChanges && !ConfirmSaveChanges()) return false;

				// Open query
				ErrorLogger.kep(filePath);
				List<string> warnings;
				SetQuery(Query.ReadFile(filePath, out warnings));

				// Restore QB or SQL UI settings
				ConfigurationUtil.ReadWindowSize(this, GetQuery().WindowWidth, GetQuery().WindowHeight);
				// Only the splitter sizes of the panel matching the stored query type are
				// restored; the other panel keeps its current layout.
				if (GetQuery().QueryType == SqlQueryType.SimpleQueryBuilder)
				{
					queryBuilderPanel.SetColumnPaneWidth(GetQuery().QueryBuilderObjectsAreaWidth);
					queryBuilderPanel.SetRowPaneHeight(GetQuery().QueryBuilderFiltersAreaHeight);
				}
				else
				{
					customSqlPanel.SetLeftPaneWidth(GetQuery().CustomSqlObjectsAreaWidth);
					customSqlPanel.SetTopPaneHeight(GetQuery().CustomSqlQueryAreaHeight);
				}

				// Refresh UI
				AppShell.krh().hwp(filePath);
				// Warnings from reading a file that still loaded are listed in a separate window,
				// not treated as errors.
				if (!CollectionUtil.IsListNullOrEmpty(warnings)) StringListWindow.acvy(warnings, this);
				return true;
			}
			catch (Exception ex)
			{
				ErrorLogger.kex(ex, null);
				AppShell.krh().hwr(filePath);
				ErrorReporter.jqt(StringLookup.beh(-1811322721) + ex.Message, this);
				SetQuery(new Query());
				return false;
			}
			finally
			{
				UpdateTitle();
				UpdateAutoPreviewImage();
			}
		}

		// Edit-in-place
		public bool LoadQuery(Query q)
		{
			// Used by the static openers. It takes the given Query object itself, not a copy. A
			// null q fails inside SetQuery, because GetParameterProvider reads
			// query.UseEmbeddedParameters; the catch then installs an empty Query.
			try
			{
				// Load query
				SetQuery(q);
				isModified = false;

				// Restore QB or SQL UI settings
				ConfigurationUtil.ReadWindowSize(this, GetQuery().WindowWidth, GetQuery().WindowHeight);
				if (GetQuery().QueryType == SqlQueryType.SimpleQueryBuilder)
				{
					queryBuilderPanel.SetColumnPaneWidth(GetQuery().QueryBuilderObjectsAreaWidth);
					queryBuilderPanel.SetRowPaneHeight(GetQuery().QueryBuilderFiltersAreaHeight);
				}
				else
				{
					customSqlPanel.SetLeftPaneWidth(GetQuery().CustomSqlObjectsAreaWidth);
					customSqlPanel.SetTopPaneHeight(GetQuery().CustomSqlQueryAreaHeight);
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorReporter.jqt(StringLookup.beh(-1811322715) + ex.Message, this);
				SetQuery(new Query());
				return false;
			}
			finally
			{
				UpdateTitle();
				UpdateAutoPreviewImage();
			}
		}

		/// <summary>
		/// Writes the editor state into any Query: the live one before save, apply or dataset
		/// creation, or a new snapshot for previewQuery. checkReport is passed to the active
		/// panel's validation as its strict flag. Invalid input returns false before any field is
		/// changed. Window sizes are truncated to int, so 812.6 becomes 812.
		/// </summary>
		private bool ApplySettingsToQuery(Query query, bool checkReport)
		{
			try
			{
				if (!ValidateQuery(checkReport)) return false;
				query.DataConnectorDefinition = GetConnectorDefinition();
				query.QueryType = GetQueryType();
				// Only the active editor writes its content: the builder fills query.Model, the
				// SQL panel writes its own fields through ApplyToQuery. Content from the inactive
				// editor is left as it was.
				if (query.QueryType == SqlQueryType.SimpleQueryBuilder)
					queryBuilderPanel.BuildModel(query.Model, false);
				else
					customSqlPanel.ApplyToQuery(query);

				query.WindowWidth = (int)Width;
				query.WindowHeight = (int)Height;
				if (query.QueryType == SqlQueryType.SimpleQueryBuilder)
				{
					query.QueryBuilderObjectsAreaWidth = queryBuilderPanel.GetColumnPaneWidth();
					query.QueryBuilderFiltersAreaHeight = queryBuilderPanel.GetRowPaneHeight();
				}
				else
				{
					query.CustomSqlObjectsAreaWidth = customSqlPanel.GetLeftPaneWidth();
					query.CustomSqlQueryAreaHeight = customSqlPanel.GetTopPaneHeight();
				}
				return true;

			}
			catch (Exception ex)
			{
				ErrorReporter.jqt(StringLookup.beh(-1811322637) + ex.Message, this);
				return false;
			}

		}

		private bool ValidateQuery(bool strict)
		{
			// The connector panel check runs first for both query types. A failure there skips the
			// validation of the builder or the SQL statement.
			if (!connectorPanel.acuc(null)) return false;
			if (GetQueryType() == SqlQueryType.SimpleQueryBuilder)
				return queryBuilderPanel.ValidateInputs(strict);
			else
				return customSqlPanel.ValidateStatement();
		}

		#endregion Commands

		#region Query builder UI events

		// Set initial UI
		private void RefreshQueryUi()
		{
			// Update query editor visibility
			queryTypeSelector.dje_zUENQQF2SLFYXD4Q_ejd -= OnQueryTypeChanged;
			// The selector and connector handlers are detached while the values are set from code.
			// Otherwise OnQueryTypeChanged or OnDataConnectorChanged would run, cancel previews
			// and mark a freshly loaded query as modified.
			SetQueryType(GetQuery().QueryType);
			queryTypeSelector.dje_zUENQQF2SLFYXD4Q_ejd += OnQueryTypeChanged;

			// Update data connector
			connectorPanel.dje_zPMT4AY2C_ejd -= OnDataConnectorChanged;
			// The panel receives a Clone of the query's definition. ApplySettingsToQuery reads it
			// back later through GetConnectorDefinition.
			connectorPanel.acty(StringLookup.beh(-1811196708), AppShell.ksj(), GetQuery().DataConnectorDefinition.Clone());
			connectorPanel.dje_zPMT4AY2C_ejd += OnDataConnectorChanged;
			// Update QB UI
			queryBuilderPanel.Refreshed -= OnQueryBuilderRefreshed;
			// Refreshed and Ready both set isModified. They stay detached until the model load has
			// started and the SQL panel has been reset and filled.
			customSqlPanel.Ready -= OnCustomSqlChanged;
			acia(true);
			queryBuilderPanel.LoadModelAsync(GetQuery().Model);
			// Update Custom SQL UI
			customSqlPanel.ResetResults();
			customSqlPanel.SetQueryColumns(GetQuery().Columns.Clone());
			customSqlPanel.SetSqlText(GetQuery().Statement);
			queryBuilderPanel.Refreshed += OnQueryBuilderRefreshed;
			customSqlPanel.Ready += OnCustomSqlChanged;
		}

		private void StartOrCancelPreview()
		{
			// The button text decides the action. OnPreviewFinished restores the text keyed
			// -1811322864, so the next press starts a preview; OnPreviewRunning sets another text,
			// so a press during a run cancels it.
			if (previewButton.Text == StringLookup.beh(-1811322864))
			{
				StartPreview();
			}
			else
			{
				CancelPreview();
			}
		}

		private void StartPreview()
		{
			if (GetQueryType() == SqlQueryType.SimpleQueryBuilder)
				queryBuilderPanel.PreviewQuery();
			else
				customSqlPanel.ExecuteQueryAsync();
		}

		private void CancelPreview()
		{
			if (GetQueryType() == SqlQueryType.SimpleQueryBuilder)
				queryBuilderPanel.CancelQuery();
			else
				customSqlPanel.CancelQuery();
		}

		/// <summary>
		/// Auto-preview exists only for the builder model, so in SQL mode the toggle command is
		/// disabled.
		/// </summary>
		private bool CanToggleAutoPreview()
		{
			return GetQueryType() == SqlQueryType.SimpleQueryBuilder;
		}

		private void ToggleAutoPreview()
		{
			GetQuery().Model.AutoPreview = !GetQuery().Model.AutoPreview;
			UpdateAutoPreviewImage();
		}

		/// <summary>
		/// The format command does different things per mode: in SQL mode it calls SetFetchLimit,
		/// in builder mode ClearPreview.
		/// </summary>
		private void OnFormat()
		{
			if (GetQueryType() == SqlQueryType.CustomSqlEditor)
				customSqlPanel.SetFetchLimit();
			else
				queryBuilderPanel.ClearPreview();
		}

		private void OnArrange()
		{
			if (GetQueryType() == SqlQueryType.CustomSqlEditor)
				customSqlPanel.GenerateSql();
			else
				queryBuilderPanel.ExportSql();
		}

		/// <summary>
		/// The dialog receives whichever provider GetParameterProvider selects for the current
		/// query: embedded or module parameters.
		/// </summary>
		private void ShowParameters()
		{
			ConfigurationRefresher.aiiy(GetParameterProvider());
		}

		// Recent files

		private void OnRecentFileClicked(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
		{
			try
			{
				// The recent-file callback is registered on a shared object. The click is handled
				// only if the menu item belongs to this window's context menu, so other open
				// editors ignore it.
				if (!queryMenu.GetContextMenu().Items.Contains(e.Object.Item1)) return;
				if (LoadQuery(e.Object.Item2, true)) RefreshQueryUi();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		#endregion Query builder UI events

		#region Data flow UI events

		/// <summary>
		/// A connector change is treated as an edit: acia(false) runs first, then the preview is
		/// updated with acue(true, false) and the panels are re-evaluated.
		/// </summary>
		private void OnDataConnectorChanged(object sender, EventArgs e)
		{
			try
			{
				// Save object configuration
				acia(false);

				// Update data preview
				connectorPanel.acue(true, false);
				UpdateControlsVisibility();

				// Mark query as modified
				isModified = true;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		#endregion Data flow UI events

		#region End-user reactions: Preview

		private void OnQueryBuilderErrorRaised(object sender, ExceptionEventArgs e)
		{
			ShowError(e.gqg());
		}

		private void OnQueryBuilderErrorCleared(object sender, EventArgs e)
		{
			ShowError(string.Empty);
		}

		#endregion End-user reactions: Preview

		#region End-user reactions: UI

		// Controls visibility
		private void UpdateControlsVisibility()
		{
			// Nothing but the connector selection is shown until IsConnectorReady. After that, the
			// parameter dialect shows parametersPanel and hides the hint and the type selector,
			// and the selected type shows exactly one of the two editor panels.
			WpfUtil.SetVisibility(IsConnectorReady(), previewToggleButton, previewButton, editButton, saveButton);
			WpfUtil.SetVisibility(IsConnectorReady() && !UsesParameterDialect(), hintText, queryTypeSelector);
			WpfUtil.SetVisibility(IsConnectorReady() && UsesParameterDialect(), parametersPanel);
			WpfUtil.SetVisibility(IsConnectorReady() && GetQueryType() == SqlQueryType.SimpleQueryBuilder, queryBuilderPanel);
			WpfUtil.SetVisibility(IsConnectorReady() && GetQueryType() == SqlQueryType.CustomSqlEditor, customSqlPanel);
		}

		// Documentation
		private void UpdateDocumentationLink()
		{
			// Visibility follows DocumentationLink.HasValue, but the text follows a non-empty Url.
			// An empty Label falls back to DefaultLabel.
			WpfUtil.SetVisibility(dataConnector != null && dataConnector.DocumentationLink.HasValue, documentationLink);
			if (dataConnector != null && !string.IsNullOrEmpty(dataConnector.DocumentationLink.Url))
			{
				documentationLink.LinkText = string.IsNullOrEmpty(dataConnector.DocumentationLink.Label) ? dataConnector.DocumentationLink.DefaultLabel : dataConnector.DocumentationLink.Label;
				documentationLink.ToolTip = dataConnector.DocumentationLink.Url;
			}
			else
			{
				documentationLink.LinkText = string.Empty;
				documentationLink.ToolTip = null;
			}
		}

		private bool IsConnectorReady()
		{
			// Both conditions must hold: acul() on the panel and a non-null dataConnector field.
			return connectorPanel.acul() && dataConnector != null;
		}

		private bool UsesParameterDialect()
		{
			if (!IsConnectorReady()) return false;
			// Only an ODBC connector whose dialect ClassName equals the looked-up string counts;
			// every other connector type returns false.
			var odbcConnector = dataConnector as OdbcDataConnector;
			return odbcConnector != null && odbcConnector.SqlDialectType.ClassName == StringLookup.beh(-1811322880);

		}

		private void OnCustomSqlChanged(object sender, EventArgs e)
		{
			isModified = true;
		}

		// Generated SQL
		private void OnMessageRaised(object sender, StringEventArgs e)
		{
			ShowError(e.Value);
		}

		private void OnMessageCleared(object sender, EventArgs e)
		{
			ShowError(string.Empty);
		}

		#endregion End-user reactions: UI

		#region End-user reactions: UI

		// Exception details
		private void OnQueryBuilderExceptionRaised(object sender, ErrorEventArgs e)
		{
			// Builder exceptions are forwarded as error events. Through the handler attached by
			// the static openers, this reports the error and closes the window.
			closed?.Invoke(this, new ErrorEventArgs(e.GetException(), e.GetMessage()));
		}

		#endregion End-user reactions: UI

		#region Message box events

		// Preview started
		private void OnPreviewStarted(object sender, EventArgs e)
		{
			OnPreviewRunning();
		}

		// Preview completed
		private void OnPreviewCompleted(object sender, EventArgs e)
		{
			OnPreviewFinished();
		}

		private void OnQueryChanged(object sender, EventArgs e)
		{
			isModified = true;
		}

		#endregion Message box events

		#region Custom SQL UI events

		private void OnQueryBuilderRefreshed(object sender, EventArgs e)
		{
			isModified = true;
		}

		// Generated SQL

		private void OnCustomSqlErrorRaised(object sender, ExceptionEventArgs e)
		{
			ShowError(e.gqg());
		}

		private void OnCustomSqlErrorCleared(object sender, EventArgs e)
		{
			ShowError(string.Empty);
		}

		// Preview started
		private void OnCustomSqlPreviewStarted(object sender, EventArgs e)
		{
			OnPreviewRunning();
		}

		private void OnCustomSqlPreviewCompleted(object sender, EventArgs e)
		{
			OnPreviewFinished();
		}

		private void OnCustomSqlExceptionRaised(object sender, ErrorEventArgs e)
		{
			RaiseError(e.GetException(), null);
		}

		#endregion Custom SQL UI events

		#region Window folding

		/// <summary>
		/// The selector already shows the new type when this runs. So in SQL mode the builder's
		/// query is cancelled, and the other way round: the editor being left stops.
		/// </summary>
		private void OnQueryTypeChanged(object sender, EventArgs e)
		{
			try
			{
				// Clear error message
				ShowError(string.Empty);

				// Cancel running preview
				if (GetQueryType() == SqlQueryType.CustomSqlEditor)
				{
					queryBuilderPanel.CancelQuery();
				}
				else
				{
					customSqlPanel.CancelQuery();
				}

				// Save object configuration
				acia(false);
				// When switching to SQL, the query tab is brought up and the SQL generated by the
				// builder is offered to the SQL panel.
				if (GetQueryType() == SqlQueryType.CustomSqlEditor)
				{
					customSqlPanel.ShowQueryTab();
					TransferSqlFromBuilder();
				}

				// Update window controls
				UpdateControlsVisibility();

				// Mark query as modified
				isModified = true;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnDocumentationLinkClick(object sender, RoutedEventArgs e)
		{
			if (dataConnector != null && !string.IsNullOrEmpty(dataConnector.DocumentationLink.Url)) ShellLauncher.ggf(dataConnector.DocumentationLink.Url, null);
		}

		#endregion Window folding

		#region Additional UI actions

		/// <summary>
		/// Before each preview, the query's parameter list is pushed into the provider, but only
		/// for embedded parameters and a non-empty list.
		/// </summary>
		private void OnPreviewRunning()
		{
			// Only update if parameters are defined
			if (GetQuery().UseEmbeddedParameters && !CollectionUtil.IsListNullOrEmpty(GetQuery().Parameters))
				GetParameterProvider().__nf3946a29dd6acfa7b38e504d(GetQuery().Parameters);
			// Update preview button state
			previewButton.Text = StringLookup.beh(-1811322834);
			previewButton.Image = ImageLoader.een(StringLookup.beh(-1811322785));
			WpfUtil.Refresh(previewButton);
		}

		/// <summary>
		/// Restoring the start text here lets StartOrCancelPreview start a preview again; the
		/// snapshot stored afterwards is what CreateDataset compares against.
		/// </summary>
		private void OnPreviewFinished()
		{
			// Update preview button state
			previewButton.Text = StringLookup.beh(-1811322864);
			previewButton.Image = ImageLoader.een(StringLookup.beh(-1811322806));
			WpfUtil.Refresh(previewButton);

			// Remember the previewed query
			StorePreviewQuery();
		}

		/// <summary>
		/// The title is the file name, or a fallback text for an unsaved query, followed by two
		/// fixed suffixes.
		/// </summary>
		private void UpdateTitle()
		{
			string modified = string.IsNullOrEmpty(GetQuery().FileName) ? StringLookup.beh(-1811322764) : GetQuery().FileName;
			modified += StringLookup.beh(-1811162475);
			Title = modified + StringLookup.beh(-1811322773);
		}

		private void UpdateAutoPreviewImage()
		{
			if (GetQueryType() == SqlQueryType.SimpleQueryBuilder)
			{
				// In builder mode the icon reflects Model.AutoPreview. SQL mode always shows the
				// same icon as auto-preview on.
				previewToggleButton.Image = GetQuery().Model.AutoPreview ? ImageLoader.een(StringLookup.beh(-1811322495)) : ImageLoader.een(StringLookup.beh(-1811322473));
			}
			else
			{
				previewToggleButton.Image = ImageLoader.een(StringLookup.beh(-1811322495));
			}
		}

		#endregion Functions

		/// <summary>
		/// Only a dataset created successfully switches the app to the workflow editor, calls
		/// xry(true) and closes this window; a failed validation keeps it open.
		/// </summary>
		private void OnCreateDatasetClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CreateDataset())
				{
					AppShell.krp().SetAppMode(AppMode.WorkflowEditor);
					AppShell.ksf().xry(true);
					Close();
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Invalid settings keep the window open. DialogResult true is what EditQuery reads to copy
		/// the query back to its caller.
		/// </summary>
		private void OnApplyClick(object sender, RoutedEventArgs e)
		{
			if (!ApplySettingsToQuery(GetQuery(), true)) return;
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Standalone editing swaps the run buttons and Cancel for Apply and OK.
		/// </summary>
		public void ShowRunButtons()
		{
			WpfUtil.SetVisibility(false, runButtonsHost, cancelButton);
			WpfUtil.SetVisibility(true, applyButton, okButton);
		}

		/// <summary>
		/// Default name: in builder mode, a table name of type Text is used as is; otherwise the
		/// connector name plus a fixed suffix.
		/// </summary>
		private bool CreateDataset()
		{
			if (!ApplySettingsToQuery(GetQuery(), true)) return false;

			string defaultName = GetQueryType() == SqlQueryType.SimpleQueryBuilder && GetQuery().Model.TableName.Type == TypifiedTextType.Text ?
				GetQuery().Model.TableName.Value : GetQuery().DataConnectorDefinition.Name + StringLookup.beh(-1811322446);

			// Decide if preview cache can be transferred
			connectorPanel.acue(false, true);
			Dataset dataset = null;
			// Preview rows are reused only if the query still equals the snapshot from the last
			// preview, ignoring visual settings. Any other case passes a null dataset to kxd.
			if (GetQuery().EqualsWithoutVisualSettings(previewQuery))
			{
				if (GetQueryType() == SqlQueryType.SimpleQueryBuilder)
				{
					// A builder preview is reused only if it has fewer rows than the preview
					// limit. With PreviewRows 100, a 37-row preview is passed on; a 100-row
					// preview is not.
					if (queryBuilderPanel.GetPreviewDataset() != null && queryBuilderPanel.GetPreviewDataset().Length < previewQuery.Model.PreviewRows) dataset = queryBuilderPanel.GetPreviewDataset();
				}
				else
				{
					dataset = customSqlPanel.GetDataset();
				}
			}

			ColumnFilterService.kxd(GetQuery(), defaultName, dataset);
			return true;
		}

		private void TransferSqlFromBuilder()
		{
			// Nothing happens unless the builder produces a non-empty statement. Differing SQL
			// that is already present is replaced only after the user confirms; identical or empty
			// text is replaced without asking.
			if (queryBuilderPanel.TryGenerateSql(out string statement, false) && !string.IsNullOrEmpty(statement))
			{
				if (!string.IsNullOrEmpty(customSqlPanel.GetSqlText()) && customSqlPanel.GetSqlText() != statement)
				{
					if (!ErrorReporter.jqu(StringLookup.beh(-1811324927), this)) return;
				}
				customSqlPanel.SetSqlText(statement);
				customSqlPanel.ExecuteQueryAsync();
			}
		}

		public DataConnectorDefinition GetConnectorDefinition() => connectorPanel.actu();

		/// <summary>
		/// Selector index 0 is the builder; any other index is treated as custom SQL.
		/// </summary>
		public SqlQueryType GetQueryType() =>
			queryTypeSelector.adrs() == 0 ? SqlQueryType.SimpleQueryBuilder : SqlQueryType.CustomSqlEditor;

		public void SetQueryType(SqlQueryType t) =>
			queryTypeSelector.adrt(t == SqlQueryType.SimpleQueryBuilder ? 0 : 1);

		public Query GetQuery() => query;

		/// <summary>
		/// query has to be assigned before GetParameterProvider runs, because it reads
		/// query.UseEmbeddedParameters. Each call clears isModified and hands the chosen provider
		/// to all three panels.
		/// </summary>
		public void SetQuery(Query q)
		{
			query = q;
			isModified = false;
			embeddedParameters = new EmbeddedParameters(query);
			connectorPanel.acuv(GetParameterProvider());
			queryBuilderPanel.SetDataSourceContext(GetParameterProvider());
			customSqlPanel.SetParameterSource(GetParameterProvider());
		}

		ParameterProvider GetParameterProvider()
		{
			// moduleParameters is null until SetModule has run.
			return query.UseEmbeddedParameters ? (ParameterProvider)embeddedParameters : moduleParameters;
		}

		/// <summary>
		/// A snapshot is taken only when the active panel holds a dataset. The validation is
		/// non-strict and its result is ignored, so a failed validation can still leave a partly
		/// filled snapshot.
		/// </summary>
		private void StorePreviewQuery()
		{
			// Remember the settings of the previewed query
			switch (GetQueryType())
			{
				case SqlQueryType.SimpleQueryBuilder:
					if (queryBuilderPanel.GetPreviewDataset() != null)
					{
						previewQuery = new Query();
						ApplySettingsToQuery(previewQuery, false);
					}
					break;
				case SqlQueryType.CustomSqlEditor:
					if (customSqlPanel.GetDataset() != null)
					{
						previewQuery = new Query();
						ApplySettingsToQuery(previewQuery, false);
					}
					break;
			}
		}

		public Module GetModule() => module;

		/// <summary>
		/// Replaces moduleParameters, but the panels keep the provider SetQuery gave them until the
		/// next SetQuery.
		/// </summary>
		public void SetModule(Module m)
		{
			module = m;
			queryBuilderPanel.SetModule(module);
			moduleParameters = new ConnectorParameterProvider(module);
		}

		public MetaDataset GetMetaDataset() => metaDataset;

		public void SetMetaDataset(MetaDataset m)
		{
			metaDataset = m;
			queryBuilderPanel.SetMetaDataset(metaDataset);
			customSqlPanel.SetMetaDataset(metaDataset);
		}

		// Exception infobox

		private void ShowError(string message)
		{
			// An empty or whitespace message hides the box, so the empty-string calls elsewhere
			// clear the error. It also drops lastException and hides the details button.
			errorText.Text = message;
			lastException = null;
			WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(message), errorBorder);
			WpfUtil.SetVisibility(false, errorDetailsButton);
		}

		private void ShowError(Exception ex)
		{
			errorText.Text = ex.Message;
			lastException = ex;
			WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(ex.Message), errorBorder);
			// Must come after the border visibility is set: HasErrorDetails requires the border to
			// be visible and an inner exception to exist.
			WpfUtil.SetVisibility(HasErrorDetails(), errorDetailsButton);
		}

		private bool IsErrorVisible()
		{
			return errorBorder.Visibility == Visibility.Visible;
		}

		private void CopyError()
		{
			string message;
			// Without a stored exception only the visible text is copied; with one, a formatted
			// Error carrying a location is copied.
			if (lastException == null)
			{
				message = errorText.Text;
			}
			else
			{
				message = new Error(lastException, Location.Of(AppShell.ksj())).ToString();
			}
			ClipboardService.fbc(message);
		}

		private bool CanHideError()
		{
			return IsErrorVisible();
		}

		/// <summary>
		/// Only hides the box; lastException remains, so ReportError still works afterwards.
		/// </summary>
		private void HideError()
		{
			WpfUtil.SetVisibility(false, errorBorder);
		}

		private bool HasErrorDetails()
		{
			return errorBorder.Visibility == Visibility.Visible && lastException != null && lastException.InnerException != null;
		}

		// Exception details
		private void ReportError()
		{
			// Does nothing without a stored exception; text-only messages cannot be reported.
			if (lastException != null) dje_zYUAP3GJL7A8TCZSE2G546JEUATVA_ejd.aikg(new Error(lastException, (Location)null), AppShell.ksj(), AppShell.ksr(), true);
		}

		#region Modal

		public void AddClosed(ErrorEventHandler2 eventHandler)
		{
			ErrorEventHandler2 current = closed;
			// Lock-free update: combine with the value read, then swap it in only if the field
			// still holds that value. If another thread changed it meanwhile, CompareExchange
			// returns the newer delegate and the loop retries with it.
			while (true)
			{
				ErrorEventHandler2 before = current;
				ErrorEventHandler2 after = (ErrorEventHandler2)Delegate.Combine(before, eventHandler);
				current = System.Threading.Interlocked.CompareExchange(ref closed, after, before);
				if (ReferenceEquals(current, before)) break;
			}
		}

		/// <summary>
		/// Same retry loop as AddClosed. Removing a handler that is not attached leaves the field
		/// unchanged.
		/// </summary>
		public void RemoveClosed(ErrorEventHandler2 eventHandler)
		{
			ErrorEventHandler2 current = closed;
			while (true)
			{
				ErrorEventHandler2 before = current;
				ErrorEventHandler2 after = (ErrorEventHandler2)Delegate.Remove(before, eventHandler);
				current = System.Threading.Interlocked.CompareExchange(ref closed, after, before);
				if (ReferenceEquals(current, before)) break;
			}
		}

		// Exception event sender
		protected void RaiseError(ErrorEventArgs e)
		{
			// With no handler attached, errors are dropped silently.
			closed?.Invoke(this, e);
		}

		// Exception event sender
		protected void RaiseError(Exception e, string s)
		{
			RaiseError(new ErrorEventArgs(e, s));
		}

		/// <summary>
		/// If the project and the catalog both lack database connectors and no definition is given,
		/// the connector-choice flow is used instead.
		/// </summary>
		public static QueryEditorWindow OpenQueryEditor(string definition, bool withData, bool checkChanges, Window owner)
		{
			// Check existence of data connectors
			if (CollectionUtil.IsEnumerableNullOrEmpty(AppShell.ksj().DataConnectors.OfType<DbDataConnectorBase>())
				&& CollectionUtil.IsEnumerableNullOrEmpty(ConnectorCatalog.fzg().OfType<DbDataConnectorBase>())
				&& string.IsNullOrEmpty(definition))
				return OpenConnectorQuery(StringLookup.beh(-1811322463), owner);

			var window = new QueryEditorWindow();
			// SetModule has to come before LoadQuery, since SetQuery may hand the panels the
			// module provider it creates.
			window.SetModule(AppShell.ksk());
			window.Owner = owner ?? AppShell.krp();
			window.LoadQuery(new Query(definition, withData, checkChanges));
			ActionValueFormatter.cfx(window, 300, 100);
			// Any error the window raises reports itself and closes this non-modal window.
			// DoEvents lets it render before the caller continues.
			window.AddClosed((sender, e) => CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetMessage()));
			window.Show();
			WpfUtil.DoEvents();
			return window;
		}

		public static QueryEditorWindow OpenConnectorQuery(string containerDescription, Window owner)
		{
			// Let the user choose a data connector to use to create the new dataset
			if (!ConnectorCatalog.fyv(owner)) return null;
			var dataConnector = dje_z2ZPVR8DNQUA8Y63CUXACZE3TPYF8VEGC4Z_ejd.mrs(rb.icd(StringLookup.beh(-1811196708)), containerDescription, owner);
			// A declined gate (fyv) or a cancelled choice returns null and no window is opened.
			if (dataConnector == null) return null;

			// Show query editor window
			var window = new QueryEditorWindow();
			window.SetModule(AppShell.ksk());
			window.Owner = owner ?? AppShell.krp();
			window.LoadQuery(new Query(dataConnector.Name, true, false));
			ActionValueFormatter.cfx(window, 300, 100);
			window.AddClosed((sender, e) => CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetMessage()));
			window.Show();
			WpfUtil.DoEvents();
			return window;
		}

		// Edit a query in a modal window
		public static bool EditQuery(ref Query query, Module m, MetaDataset d, Window owner)
		{
			var window = new QueryEditorWindow();
			window.SetModule(m);
			window.SetMetaDataset(d);
			window.Owner = owner ?? AppShell.krp();
			// Standalone mode makes OnLoaded show Apply/OK. The window edits a clone, so a
			// cancelled dialog leaves the caller's query untouched.
			window.SetStandalone(true);

			// Displays a query window
			window.LoadQuery(query?.Clone());
			window.AddClosed((sender, e) => CloseWithError((QueryEditorWindow)sender, e.GetException(), e.GetMessage()));
			// Only an explicit DialogResult of true, set by OnApplyClick, replaces the caller's
			// reference with the edited query.
			bool result = window.ShowDialog() == true;
			if (result)
			{
				// Save the results
				query = window.GetQuery();
			}
			return result;
		}

		// Display query window exceptions
		public static void CloseWithError(QueryEditorWindow w, Exception ex, string positionDescription)
		{
			// The error is handed to AppShell.ktc with the fixed prefix plus the position text,
			// and then the editor is closed.
			AppShell.ktc(ex, StringLookup.beh(-1811322601) + positionDescription);
			w.Close();
		}

		#endregion Modal
	}
}
